/*
 * Checks the high-resolution stopwatch against a sleep and the signal-strength bar of the quality
 * indicator. CountCells renders the control to a bitmap and counts the cells of one colour along
 * its middle row.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SYLELIN.SDOCT.CorecoTracking.Tests
{
    public class CorecoTrackingTests
    {
        [Fact]
        public void StopWatchMeasuresAnInterval()
        {
            var watch = new HiResStopWatch();
            Thread.Sleep(50);
            double ms = watch.GetTimeMS();
            // The wide range allows for timer granularity and for a sleep that runs late.
            Assert.InRange(ms, 45, 1000);
        }

        [Fact]
        public void IndicatorFillsTheStrengthBarInTheColourOfItsLevel()
        {
            Assert.Equal(0, CountCells(Color.LawnGreen, 2) + CountCells(Color.Yellow, 0));
            // In these cases, value n fills n + 1 cells in a single colour: yellow at 2, red at 1
            // and lawn green at 7.
            Assert.Equal(3, CountCells(Color.Yellow, 2));
            Assert.Equal(2, CountCells(Color.Red, 1));
            Assert.Equal(8, CountCells(Color.LawnGreen, 7));
        }

        /// <summary>
        /// Each maximal run of pixels in exactly the given colour counts as one cell; a middle row
        /// of filled, filled, empty, filled pixels gives 2.
        /// </summary>
        static int CountCells(Color colour, int value)
        {
            // The fixed width gives the same cell layout in every call.
            using (var indicator = new QualityIndicator { Width = 236 })
            using (var bitmap = new Bitmap(indicator.Width, indicator.Height))
            {
                indicator.SignalStrengthValue = value;
                indicator.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                int cells = 0;
                bool inCell = false;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    bool filled = bitmap.GetPixel(x, bitmap.Height / 2).ToArgb() == colour.ToArgb();
                    if (filled && !inCell) cells++;
                    inCell = filled;
                }
                return cells;
            }
        }
    }
}
