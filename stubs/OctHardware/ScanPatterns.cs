// Stand-in for SYLELIN.SDOCT.ScanPatterns, the OCT scanner's library that turns a scan pattern's geometry into
// galvo tables (mirror positions per A-scan) for the frame grabber.
using System;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.SDOCT.ScanPatterns
{
    public static class ScanPatternGenerator
    {
        /// <summary>
        /// A raster: `lines` parallel lines of `length` mm, `spacing` mm apart, each sampled by aScans A-scans and
        /// repeated `repeats` times, rotated by angle degrees about the center, scaled, mirrored/swapped and offset.
        /// </summary>
        public static GalvoTable Raster(string name, double length, double spacing, int lines, int aScans, int repeats, double angleDegrees,
            double xOffsetMm, double yOffsetMm, double xScale, double yScale, bool mirrorX, bool mirrorY, bool swapXY)
        {
            if (lines <= 0 || aScans <= 0 || repeats <= 0) throw new ArgumentOutOfRangeException("lines", "A raster needs lines, A-scans and repeats.");
            int frames = lines * repeats;
            var x = new double[frames * aScans];
            var y = new double[frames * aScans];
            double a = angleDegrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            for (int f = 0; f < frames; f++)
            {
                int line = f / repeats;
                double v = lines == 1 ? 0 : (line - (lines - 1) / 2.0) * spacing;
                for (int i = 0; i < aScans; i++)
                {
                    double u = aScans == 1 ? 0 : (i / (double)(aScans - 1) - 0.5) * length;
                    double px = (u * cos - v * sin) * xScale, py = (u * sin + v * cos) * yScale;
                    if (mirrorX) px = -px;
                    if (mirrorY) py = -py;
                    if (swapXY) { var t = px; px = py; py = t; }
                    x[f * aScans + i] = px + xOffsetMm;
                    y[f * aScans + i] = py + yOffsetMm;
                }
            }
            return new GalvoTable(name, aScans, frames, x, y);
        }
    }
}
