// Stand-in for the anterior segment analysis algorithm (corneal segmentation and pachymetry) that the
// scanner's analysis library provides. It finds the corneal surfaces in each B-scan as the first and last rows
// at or above a brightness threshold and measures the thickness between them; it is no clinical algorithm.
using System;

namespace SYLELIN.SDOCT.Analysis.Data
{
    /// <summary>
    /// Works on a radial pachymetry cube: bScanCount meridians spread over 180 degrees, each
    /// aScansPerBScan A-scans across scanWidthUm centred on the apex, each A-scan aScanLength rows
    /// over scanDepthUm.
    /// </summary>
    public class AnteriorAnalysisSegmenter
    {
        private readonly byte[] _cube;
        private readonly int _width, _depth, _bScans, _widthUm, _depthUm, _threshold, _smoothing;

        public AnteriorAnalysisSegmenter(byte[] cube, int aScansPerBScan, int aScanLength, int bScanCount,
            int scanWidthUm, int scanDepthUm, int surfaceThreshold, int smoothingWidth)
        {
            _cube = cube;
            _width = aScansPerBScan;
            _depth = aScanLength;
            _bScans = bScanCount;
            _widthUm = scanWidthUm;
            _depthUm = scanDepthUm;
            _threshold = surfaceThreshold;
            _smoothing = Math.Max(1, smoothingWidth);
        }

        /// <summary>
        /// Fills map with the corneal thickness in µm at each radius (mm) on each half-meridian:
        /// entry h * radiuses.Length + k is radius k on half-meridian h, where h &lt; bScanCount is
        /// the right half of B-scan h and the others the left half of B-scan h - bScanCount.
        /// NaN where no cornea is found.
        /// </summary>
        public void PerformAnteriorPachymentryAnalysis(float[] radiuses, ref float[] map)
        {
            int size = 2 * _bScans * radiuses.Length;
            if (map == null || map.Length != size) map = new float[size];
            float pixelsPerMm = _width / (_widthUm / 1000f);
            for (int h = 0; h < 2 * _bScans; h++)
            {
                int frame = h % _bScans;
                int sign = h < _bScans ? 1 : -1;
                for (int k = 0; k < radiuses.Length; k++)
                {
                    int x = (int)Math.Round(_width / 2f + sign * radiuses[k] * pixelsPerMm);
                    map[h * radiuses.Length + k] = ThicknessAround(frame, Math.Min(_width - 1, Math.Max(0, x)));
                }
            }
        }

        private float ThicknessAround(int frame, int x)
        {
            double sum = 0;
            int count = 0;
            for (int c = Math.Max(0, x - _smoothing / 2); c <= Math.Min(_width - 1, x + _smoothing / 2); c++)
            {
                int top = -1, bottom = -1;
                for (int y = 0; y < _depth; y++)
                {
                    if (_cube[(frame * _depth + y) * _width + c] < _threshold) continue;
                    if (top < 0) top = y;
                    bottom = y;
                }
                if (top < 0) continue;
                sum += (bottom - top + 1) * (double)_depthUm / _depth;
                count++;
            }
            return count == 0 ? float.NaN : (float)(sum / count);
        }
    }
}
