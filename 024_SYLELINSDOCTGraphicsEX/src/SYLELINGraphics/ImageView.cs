using System;
using System.Windows.Forms;
using SYLELIN.SYLELINGraphics.GraphicsLib;
using ImageColorMode = SYLELIN.SYLELINGraphics.GraphicsLib.Image.ImageColorMode;

namespace SYLELIN.SYLELINGraphics.Views
{
    /// <summary>
    /// A control showing one image. Its context menu switches the colour mode: the image takes the
    /// mode and ColorModeChanged tells the host (true for Color), which passes it on to the view's
    /// handler.
    /// </summary>
    public class ImageView : UserControl
    {
        public ImageView()
        {
            GraphicsImage = new GraphicsLib.Image(this);
            ActivePlaneIndicator = new ActivePlaneIndicator();
        }

        public event EventHandler<bool> ColorModeChanged;

        public GraphicsLib.Image GraphicsImage { get; private set; }

        public ActivePlaneIndicator ActivePlaneIndicator { get; private set; }

        /// <summary>The colour mode the view last converted its levels for.</summary>
        public ImageColorMode ColorModePrev { get; protected set; }

        public virtual void AddToContextMenu(ContextMenuStrip mnuStrip)
        {
            AddColorModeItem(mnuStrip, "Color", ImageColorMode.Color);
            AddColorModeItem(mnuStrip, "Color Monochrome", ImageColorMode.Color_Monochrome);
            AddColorModeItem(mnuStrip, "Monochrome", ImageColorMode.Monochrome);
        }

        private void AddColorModeItem(ContextMenuStrip mnuStrip, string text, ImageColorMode mode)
        {
            mnuStrip.Items.Add(text, null, (sender, e) =>
            {
                GraphicsImage.ColorMode = mode;
                var handler = ColorModeChanged;
                if (handler != null) handler(this, mode == ImageColorMode.Color);
            });
        }
    }
}
