/*
 * Draws the outline of a cube scan's area as a light-blue rectangle centred in a parent control.
 * The logical extent gives the control's size in millimetres, which fixes the pixel-per-millimetre
 * scale on each axis. The cube's width and height, in the same units, are scaled by it into the
 * rectangle's size. Draw recomputes everything from the parent's current size, so resizing the
 * control or setting LogicalExtent takes effect on the next draw.
 */
using SYLELIN.SYLELINGraphics.GraphicsLib;
using System.Drawing;
using System.Windows.Forms;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{
    internal class CubeScanOverlay : GraphicElement
    {
        private SizeF _logicalExtent;
        private static Pen whitePen = new Pen(Color.White);
        private static Pen[] scanPatternPen = new Pen[]
        {
            Pens.Yellow,
            Pens.LightGreen,
            Pens.Cyan,
            Pens.Magenta,
            Pens.Orange,
            Pens.Blue,
        };

        private float _width;
        private float _height;

        public CubeScanOverlay(Control parent, SizeF logicalExtent, float width, float height)
            : base(parent)
        {
            // PenWidth defaults to 2 and sets the width of the rectangle's pen, which is created
            // anew on each draw.
            this.PenWidth = 2;
            _logicalExtent = logicalExtent;
            _width = width;
            _height = height;
        }

        public SizeF LogicalExtent
        {
            get { return _logicalExtent; }
            set { _logicalExtent = value; }
        }

        /// <summary>
        /// The base element draws first, and the rectangle is drawn on top.
        /// </summary>
        public override void Draw(Graphics g)
        {
            base.Draw(g);

            int centerX = (int)(Parent.Width / 2);
            int centerY = (int)(Parent.Height / 2);

            using (Pen bluePen = new Pen(Color.LightBlue, PenWidth))
            {
                DrawSimpleCube(g, bluePen, LogicalExtent, Parent.Size, centerX, centerY, _width, _height);
            }
        }

        public int PenWidth { get; set; }

        private static void DrawSimpleCube(Graphics g, Pen pen, SizeF extentMm, Size extentPx, float offsetX, float offsetY, float width, float height)
        {
            // A zero extent dimension gives an infinite or NaN scale here, because float division
            // does not throw.
            float xPixelsPerMm = extentPx.Width / extentMm.Width;
            float yPixelsPerMm = extentPx.Height / extentMm.Height;

            Rectangle rect = ComputeCubeBoundingRectangle(extentPx, width, height, xPixelsPerMm, yPixelsPerMm);

            g.DrawRectangle(pen, rect);
        }

        /// <summary>
        /// Centres the rectangle on the control. With a 400 x 300 control, a 6 x 6 mm extent and a
        /// 3 x 3 mm cube, the scale is about 66.7 x 50 px/mm, which gives a 200 x 150 rectangle at
        /// (100, 75). Half-sizes and full sizes are truncated separately, so the right or bottom
        /// edge can shift by a pixel.
        /// </summary>
        private static Rectangle ComputeCubeBoundingRectangle(SizeF Parent, float width, float height, float xPixelsPerMm, float yPixelsPerMm)
        {
            int centerX = (int)(Parent.Width / 2.0f);
            int centerY = (int)(Parent.Height / 2.0f);
            
            // Compute width/height in pixels
            int cWidth = (int)(width / 2.0f * xPixelsPerMm);
            int cHeight = (int)(height / 2.0f * yPixelsPerMm);
            int rWidth = (int)(width * xPixelsPerMm);
            int rHeight = (int)(height * yPixelsPerMm);

            Rectangle rect = new Rectangle(centerX - cWidth, centerY - cHeight,
                       rWidth, rHeight);
            return rect;
        }
        private static void DrawFancyCube(Graphics g, float _length, float _height, int _centerX, int _centerY, float xPixelsPerMm, float yPixelsPerMm)
        {
            float cubeScanPixelsWide = _length * xPixelsPerMm;
            float cubeScanPixelsHigh = _height * yPixelsPerMm;

            PointF upperLeft = new PointF(_centerX - cubeScanPixelsWide / 2.0f, _centerY - cubeScanPixelsHigh / 2.0f);
            Rectangle rectCenter = new Rectangle((int)upperLeft.X, (int)upperLeft.Y, (int)cubeScanPixelsWide, (int)cubeScanPixelsHigh);

            g.DrawLine(scanPatternPen[0], rectCenter.X, rectCenter.Y, rectCenter.Right, rectCenter.Top);              //top
            g.DrawLine(scanPatternPen[5], rectCenter.X, rectCenter.Bottom, rectCenter.Right, rectCenter.Bottom);        //bottom
            g.DrawLine(scanPatternPen[3], _centerX, rectCenter.Y + 1, _centerX, rectCenter.Y + rectCenter.Height);      //vertical middle
            g.DrawLine(scanPatternPen[2], rectCenter.X, _centerY, rectCenter.X + rectCenter.Width, _centerY);           //horizontal middle

            whitePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            g.DrawLine(whitePen, rectCenter.X, rectCenter.Y, rectCenter.X, rectCenter.Bottom);                          //left edge (dashed white)
            g.DrawLine(whitePen, rectCenter.Right, rectCenter.Top, rectCenter.Right, rectCenter.Bottom);                //right edge (dashed white)
        }
    }
}
