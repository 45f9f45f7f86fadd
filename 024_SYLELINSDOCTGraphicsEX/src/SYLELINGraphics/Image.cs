using System.Drawing;
using System.Windows.Forms;

namespace SYLELIN.SYLELINGraphics.GraphicsLib
{
    /// <summary>
    /// The image shown in a view, with its display levels: Brightness (white level) and Contrast
    /// (black level), 0-255, and its colour mode. Every change repaints the parent control.
    /// </summary>
    public class Image
    {
        public enum ImageColorMode
        {
            Bi_Monochrome,
            Color,
            Color_Monochrome,
            Monochrome,
        }

        public Image(Control parent)
        {
            Parent = parent;
            Brightness = 255;
            Contrast = 0;
            ColorMode = ImageColorMode.Monochrome;
        }

        public Control Parent { get; private set; }
        public double Brightness { get; private set; }
        public double Contrast { get; private set; }
        public ImageColorMode ColorMode { get; set; }

        /// <summary>Whether the colour palette is used (set by CatchCMChangedEvent).</summary>
        public bool ShowColor { get; private set; }

        public void CatchBCChangeEvent(object sender, double brightness, double contrast)
        {
            Brightness = brightness;
            Contrast = contrast;
            if (Parent != null) Parent.Invalidate();
        }

        public void CatchCMChangedEvent(object sender, bool bcolor)
        {
            ShowColor = bcolor;
            if (Parent != null) Parent.Invalidate();
        }
    }

    /// <summary>The frame marking the active plane of a view, and the colour of its text.</summary>
    public class ActivePlaneIndicator
    {
        public ActivePlaneIndicator()
        {
            RectangleColor = ForegroundColor = Color.White;
        }

        public Color RectangleColor { get; set; }
        public Color ForegroundColor { get; set; }
    }
}
