/*
 * Extends the graphics image view for OCT images so that a color-mode change keeps brightness and
 * contrast on the right scale. On each mode event it converts the current levels between the color
 * and monochrome scales when crossing between them, and sets the active plane indicator color. It
 * then passes the levels and the mode change to the image. It remembers the last mode that was not
 * Bi_Monochrome.
 */
using SYLELIN.SYLELINGraphics.Views;
using SYLELIN.SDOCT.AppServices;
using System.Drawing;
using System.Windows.Forms;
using Image = SYLELIN.SYLELINGraphics.GraphicsLib.Image;
using ImageColorMode = SYLELIN.SYLELINGraphics.GraphicsLib.Image.ImageColorMode;

namespace SYLELIN.SDOCT.GraphicsEX
{
    public class ImageView_OCT : ImageView
    {
        public ImageView_OCT()
        {
            // Starting from Bi_Monochrome makes the first switch to any mode convert the levels.
            ColorModePrev = ImageColorMode.Bi_Monochrome;
        }

        public void CatchCMChangedEvent(object sender, bool bcolor)
        {
            double brightness, contrast;
            brightness = GraphicsImage.Brightness;
            contrast = GraphicsImage.Contrast;
            if (GraphicsImage.ColorMode == ImageColorMode.Color)
            {
                if (ColorModePrev != ImageColorMode.Color)
                {
                    // Levels are truncated to int before conversion. Repeated Color events skip
                    // this, so the levels are not converted twice.
                    brightness = OCTColor.WhiteLevel_MonochromeToColor((int)brightness);
                    contrast = OCTColor.BlackLevel_MonochromeToColor((int)contrast);
                }
                ActivePlaneIndicator.RectangleColor = ActivePlaneIndicator.ForegroundColor = Color.White;
            }
            else if (GraphicsImage.ColorMode == ImageColorMode.Color_Monochrome)
            {
                if (ColorModePrev == ImageColorMode.Color || ColorModePrev == ImageColorMode.Bi_Monochrome)
                {
                    brightness = OCTColor.WhiteLevel_ColorToMonochrome((int)brightness);
                    contrast = OCTColor.BlackLevel_ColorToMonochrome((int)contrast);
                }
                ActivePlaneIndicator.RectangleColor = ActivePlaneIndicator.ForegroundColor = Color.Black;
            }
            else if (GraphicsImage.ColorMode == ImageColorMode.Monochrome)
            {
                // Bi_Monochrome is treated like Color here, so its levels are taken as being on
                // the color scale.
                if (ColorModePrev == ImageColorMode.Color || ColorModePrev == ImageColorMode.Bi_Monochrome)
                {
                    brightness = OCTColor.WhiteLevel_ColorToMonochrome((int)brightness);
                    contrast = OCTColor.BlackLevel_ColorToMonochrome((int)contrast);
                }
                ActivePlaneIndicator.RectangleColor = ActivePlaneIndicator.ForegroundColor = Color.White;
            }

            // The converted levels are applied before the mode change is forwarded.
            GraphicsImage.CatchBCChangeEvent(sender, brightness, contrast); 
            GraphicsImage.CatchCMChangedEvent(sender, bcolor);
            
            // The mode is read after forwarding. Bi_Monochrome is never stored, so the previous
            // mode keeps the last Color, Color_Monochrome or Monochrome state.
            if (GraphicsImage.ColorMode != ImageColorMode.Bi_Monochrome)
            {
                ColorModePrev = GraphicsImage.ColorMode;
            }
        }

        public override void AddToContextMenu(ContextMenuStrip mnuStrip)
        {
            base.AddToContextMenu(mnuStrip);
        }

    }

    public class Image_OCT : Image
    {

        public Image_OCT(Control parent)
            : base(parent)
        {

        }
    }
}
