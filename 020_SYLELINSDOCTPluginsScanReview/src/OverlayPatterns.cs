/*
 * Builds the on-screen overlay for the current scan pattern. Cube scans become a CubeScanOverlay
 * sized from the acquisition model's cube dimensions. Raster and radial scans become a ScanOverlay
 * that draws representative scan lines derived from the scan definition and model. Each overlay
 * gets the caller's parent control and logical extent in millimetres.
 */
using SYLELIN.SYLELINGraphics.GraphicsLib;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.SDOCT.CDMLight;
using System.Windows.Forms;
using System.Drawing;

namespace SYLELIN.SDOCT.Plugins.ScanReview
{
    internal static class OverlayPatterns
    {
        public static GraphicElement CreateCubeScanOverlay(IScanDefinition currentScanDef, AcquisitionModel acquisitionModel, 
            Control parent, SizeF logicalExtent)
        {
            // The two sizes read from the model become the rectangle's horizontal and vertical
            // extent, in that order. The scan definition is not used for cubes.
            float length;
            float width;
            AcquisitionModelInterop.GetCubeScanSize(acquisitionModel, out length, out width);
            GraphicElement element = new CubeScanOverlay(parent, logicalExtent, length, width);
            return element;
        }
        public static GraphicElement CreateRasterScanOverlay(IScanDefinition currentScanDef, AcquisitionModel acquisitionModel,
            Control parent, SizeF logicalExtent)
        {
            ScanLineItemList items = AcquisitionModelInterop.CreateRepresentativeRasterScanLineItems(currentScanDef, acquisitionModel);
            GraphicElement element = new ScanOverlay(parent, items, logicalExtent);

            return element;
        }

        public static GraphicElement CreateRadialScanOverlay(IScanDefinition currentScanDef, AcquisitionModel acquisitionModel, 
            Control parent, SizeF logicalExtent)
        {
            ScanLineItemList items = AcquisitionModelInterop.CreateRepresentativeRadialScanLineItems(currentScanDef, acquisitionModel);
            GraphicElement element = new ScanOverlay(parent, items, logicalExtent);

            return element;
        }
    }
}
