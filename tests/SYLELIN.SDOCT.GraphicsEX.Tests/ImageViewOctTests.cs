/*
 * Switches ImageView_OCT's colour mode through its context menu and checks what each switch does.
 * Brightness and contrast of 200 and 30 are remapped to 160 and 10 on entering Color, and are not
 * remapped again when the same mode is clicked twice. Color Monochrome brings back 200 and 30 and
 * recolours the active-plane indicator.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ImageColorMode = SYLELIN.SYLELINGraphics.GraphicsLib.Image.ImageColorMode;

namespace SYLELIN.SDOCT.GraphicsEX.Tests
{
    public class ImageViewOctTests
    {
        [Fact]
        public void ColourModeChangesRemapLevelsOnceAndRecolourTheIndicator()
        {
            var view = new ImageView_OCT();
            // The view's own handler has to be subscribed to its ColorModeChanged event before
            // mode changes are handled.
            view.ColorModeChanged += view.CatchCMChangedEvent;
            var menu = new ContextMenuStrip();
            view.AddToContextMenu(menu);
            // Finds a menu item by its text; Single throws if the text is missing or appears
            // twice.
            ToolStripItem Item(string text) => menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
            // Starts from a brightness of 200 and a contrast of 30 while the view is monochrome.
            view.GraphicsImage.CatchBCChangeEvent(view, 200, 30);

            Item("Color").PerformClick();
            Assert.Equal(new[] { 160.0, 10.0 }, new[] { view.GraphicsImage.Brightness, view.GraphicsImage.Contrast });
            Assert.True(view.GraphicsImage.ShowColor);
            Item("Color").PerformClick();
            // A second click on Color leaves 160 in place, so the levels are remapped once per
            // change of mode.
            Assert.Equal(160.0, view.GraphicsImage.Brightness);

            Item("Color Monochrome").PerformClick();
            Assert.Equal(new[] { 200.0, 30.0 }, new[] { view.GraphicsImage.Brightness, view.GraphicsImage.Contrast });
            Assert.Equal(Color.Black, view.ActivePlaneIndicator.RectangleColor);
            Item("Monochrome").PerformClick();
            // Moving from Color Monochrome to Monochrome leaves the levels at 200.
            Assert.Equal(200.0, view.GraphicsImage.Brightness);
            Assert.Equal(Color.White, view.ActivePlaneIndicator.ForegroundColor);
            Assert.Equal(ImageColorMode.Monochrome, view.ColorModePrev);
        }
    }
}
