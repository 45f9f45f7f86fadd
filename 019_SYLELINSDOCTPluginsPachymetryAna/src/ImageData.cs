using System;
using System.IO;
using SYLELIN.SDOCT.Analysis.Data;

namespace SYLELIN.SDOCT.DataManagement.Model
{
    /// <summary>
    /// An anterior scan cube (bScanCount B-scans of aScanLength rows by aScansPerBScan A-scans,
    /// 8-bit) read from a file, with the segmenter that analyses it. surfaceThreshold and
    /// smoothingWidth are handed to the segmenter.
    /// </summary>
    public class ImageData : IDisposable
    {
        private byte[] _cube;

        public ImageData(string fileName, int aScansPerBScan, int aScanLength, int bScanCount, int scanWidthUm, int scanHeightUm, int scanDepthUm,
            byte[] pixelData, int surfaceThreshold, int smoothingWidth)
        {
            // The callers give Windows paths; read them with this system's separator.
            _cube = pixelData ?? File.ReadAllBytes(fileName.Replace('\\', Path.DirectorySeparatorChar));
            if (_cube.Length != (long)aScansPerBScan * aScanLength * bScanCount)
                throw new InvalidDataException(fileName + " does not hold " + bScanCount + " B-scans of " + aScansPerBScan + " x " + aScanLength + " bytes.");
            AScansPerBScan = aScansPerBScan;
            AScanLength = aScanLength;
            BScanCount = bScanCount;
            AnteriorAnalysisSegmenter = new AnteriorAnalysisSegmenter(_cube, aScansPerBScan, aScanLength, bScanCount, scanWidthUm, scanDepthUm, surfaceThreshold, smoothingWidth);
        }

        public int AScansPerBScan { get; private set; }
        public int AScanLength { get; private set; }
        public int BScanCount { get; private set; }
        public AnteriorAnalysisSegmenter AnteriorAnalysisSegmenter { get; private set; }

        public byte[] GetBScan(int index)
        {
            int size = AScansPerBScan * AScanLength;
            var bScan = new byte[size];
            Buffer.BlockCopy(_cube, index * size, bScan, 0, size);
            return bScan;
        }

        public void Dispose()
        {
            _cube = null;
            AnteriorAnalysisSegmenter = null;
        }
    }
}
