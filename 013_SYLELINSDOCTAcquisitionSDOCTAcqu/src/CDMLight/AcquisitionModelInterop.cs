using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Acquisition.SDOCTAcquisition;
using SYLELIN.SDOCT.ProtocolManagement;

namespace SYLELIN.SDOCT.CDMLight
{
    /// <summary>Scan geometry of an acquisition in mm, for drawing its pattern.</summary>
    public static class AcquisitionModelInterop
    {
        public static void GetCubeScanSize(AcquisitionModel acquisitionModel, out float length, out float width)
        {
            AcquisitionProtocol protocol = acquisitionModel.Frodoscan.Parameters.AcquisitionProtocol;
            length = protocol.LengthMm;
            width = protocol.WidthMm;
        }

        /// <summary>The definition's parallel lines, SpacingMm apart and centred on the scan, all at its rotation.</summary>
        public static ScanLineItemList CreateRepresentativeRasterScanLineItems(IScanDefinition scanDefinition, AcquisitionModel acquisitionModel)
        {
            AcquisitionProtocol protocol = scanDefinition.FrodoScan.Parameters.AcquisitionProtocol;
            var items = new ScanLineItemList();
            for (int i = 0; i < protocol.LineCount; i++)
                items.Add(new ScanLineItem(protocol.LengthMm, (i - (protocol.LineCount - 1) / 2f) * protocol.SpacingMm, protocol.RotationDegrees));
            return items;
        }

        /// <summary>The definition's lines through the scan centre, spread evenly over 180 degrees.</summary>
        public static ScanLineItemList CreateRepresentativeRadialScanLineItems(IScanDefinition scanDefinition, AcquisitionModel acquisitionModel)
        {
            AcquisitionProtocol protocol = scanDefinition.FrodoScan.Parameters.AcquisitionProtocol;
            var items = new ScanLineItemList();
            for (int i = 0; i < protocol.LineCount; i++)
                items.Add(new ScanLineItem(protocol.LengthMm, 0f, protocol.RotationDegrees + i * 180f / protocol.LineCount));
            return items;
        }
    }
}
