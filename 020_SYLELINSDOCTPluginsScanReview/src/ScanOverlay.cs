using SYLELIN.SYLELINGraphics.GraphicsLib;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{
    /// <summary>
    /// This class can be used to draw a pattern of scan lines within a UI control.  The relationship between 
    /// the control's size and the size of the scan area in mm must be defined so that the scan line positions
    /// such as the scan start coordinates and length can be mapped to screen or other UI coordinate system.
    /// </summary>
    internal class ScanOverlay : GraphicElement
    {
        private ScanLineItemList _scanLines;
        private SizeF _logicalExtent;

        public ScanOverlay(Control parent, ScanLineItemList scanLines, SizeF logicalExtent)
            : base(parent)
        {
            this.PenWidth = 2;
            _scanLines = scanLines;
            _logicalExtent = logicalExtent;
        }

        public SizeF LogicalExtent
        {
            get { return _logicalExtent; }
            set { _logicalExtent = value; }
        }

        public override void Draw(Graphics g)
        {
            base.Draw(g);
           
            SizeF ScanArea = new SizeF(Parent.Width, Parent.Height);
            DrawScanLines(g, _scanLines, _logicalExtent, ScanArea, 0.0f, 0.0f, 0, PenWidth);    
        }

        public int PenWidth { get; set; }

       
        /// <summary>
        /// Each line is centred on the control, shifted vertically by its OffsetY and rotated by
        /// its Rotation in degrees.
        /// </summary>
        private static void DrawScanLines(Graphics g, ScanLineItemList lines, SizeF extentMm, SizeF extentPx,
          float offsetX, float offsetY, float rotation, int penWidth)
        {
            PointF centerOfScan = new PointF(extentPx.Width / 2f, extentPx.Height / 2f);

            // scale from MM's to pixcels
            float xPixelsPerMm = extentPx.Width / extentMm.Width;
            float yPixelsPerMm = extentPx.Height / extentMm.Height;


            // Set the anti-alias smoothing flag on
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen p = new Pen(Color.LightBlue, penWidth))
            {
                for (int i = 0; i < lines.Count; ++i)
                {
                    ScanLineItem item = lines[i];
                    float halfLength = item.Length / 2f;
                    float distanceX1 = -halfLength + offsetX;
                    float distanceX2 = +halfLength + offsetX;
                    float distanceY1 = item.OffsetY;

                    float distanceY2 = item.OffsetY;
                    

                    // Coordinates are relative to the scan centre; the translation below moves
                    // them onto the control.
                    PointF source = new PointF(distanceX1 * xPixelsPerMm, distanceY1 * yPixelsPerMm);
                    PointF dest = new PointF(distanceX2 * xPixelsPerMm, distanceY2 * yPixelsPerMm);

                    g.TranslateTransform(centerOfScan.X, centerOfScan.Y);
                    // Negative angle because the Y axis points down on screen, so a positive
                    // rotation is drawn counter-clockwise.
                    g.RotateTransform(-item.Rotation);
                    g.DrawLine(p, source.X, source.Y, dest.X, dest.Y);
                    // Reset per line so rotations do not accumulate from one line to the next.
                    g.ResetTransform();
                }
            }
            g.ResetTransform();
        }
    }
}
