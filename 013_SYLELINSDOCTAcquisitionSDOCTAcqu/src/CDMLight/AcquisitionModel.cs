using System;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.ProtocolManagement;

namespace SYLELIN.SDOCT.CDMLight
{
    /// <summary>One acquired scan: the eye, the scan type it was acquired with, when, and its pixels.</summary>
    [Serializable]
    public class AcquisitionModel
    {
        public AcquisitionModel(Eye eye, FrodoScanType frodoscan, DateTime acquisitionDate, byte[] pixelData)
        {
            Eye = eye;
            Frodoscan = frodoscan;
            AcquisitionDate = acquisitionDate;
            PixelData = pixelData;
        }

        public Eye Eye { get; private set; }
        public FrodoScanType Frodoscan { get; private set; }
        public DateTime AcquisitionDate { get; private set; }
        public byte[] PixelData { get; private set; }
    }
}
