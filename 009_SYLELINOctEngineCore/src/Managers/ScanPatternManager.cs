/*
 * Derives scan geometry and galvo tables for OCT patterns. Geometry maps a pattern type and its
 * settings to A-scans per line, line count and repeats. AcquisitionTable and AlignmentTable feed
 * those numbers into ScanPatternGenerator.Raster, together with spacing, rotation, offsets,
 * scaling and mirroring. A mesh is built from two rasters, the second turned by 90 degrees, and
 * joined into one table.
 */
using System;
using SYLELIN.SDOCT.CorecoBridge;
using SYLELIN.SDOCT.ScanPatterns;

namespace SYLELIN.OctEngine.Core.Managers
{
    /// <summary>How many A-scans, lines and repeats each pattern type scans.</summary>
    static class ScanPatternManager
    {
        public const int Depth = 256;              // pixels per A-scan

        public static void Geometry(PatternType type, ScanPatternSettings settings, out int aScans, out int lines, out int repeats)
        {
            // Every type scans each line once unless its case sets more; Line, Cube and Volume
            // keep this value.
            repeats = 1;
            switch (type)
            {
                case PatternType.Line: aScans = 512; lines = 1; break;
                case PatternType.HighDefinition: aScans = 512; lines = 1; repeats = 8; break;
                // A setting of 0 or below still yields one line, so 0 alignment raster lines gives
                // 256 A-scans x 1 line x 4 repeats.
                case PatternType.EnhancedRaster: aScans = 256; lines = Math.Max(1, settings.NumberOfAlignmentRasterLines); repeats = 4; break;
                case PatternType.Cube:
                case PatternType.Volume: aScans = 128; lines = 64; break;
                // Any type not listed above takes the acquisition line count, which is also held
                // to at least 1.
                default: aScans = 256; lines = Math.Max(1, settings.NumberOfAcquisitionRasterLines); break;
            }
        }

        /// <summary>The acquisition galvo table of a pattern; a mesh adds the same lines turned by 90 degrees.</summary>
        public static GalvoTable AcquisitionTable(PatternType type, ScanPatternSettings s, double xScale, double yScale, bool mirrorX, bool mirrorY, bool swapXY, bool mesh)
        {
            int aScans, lines, repeats;
            Geometry(type, s, out aScans, out lines, out repeats);
            // Cube and Volume spread their 64 lines evenly over the scan length. Every other type
            // uses the configured acquisition spacing.
            double spacing = type == PatternType.Cube || type == PatternType.Volume ? s.Length / lines : s.AcquisitionSpacing;
            // The caller's scale is multiplied by the settings' acquisition scale. The table name
            // reads, for example, "Cube mesh acquisition" for a Cube mesh.
            Func<double, GalvoTable> raster = angle => ScanPatternGenerator.Raster(type + (mesh ? " mesh" : "") + " acquisition", s.Length, spacing, lines, aScans, repeats,
                angle, s.XOffsetMM, s.YOffsetMM, xScale * s.XScaleAcquisition, yScale * s.YScaleAcquisition, mirrorX, mirrorY, swapXY);
            var table = raster(s.Rotation);
            if (!mesh) return table;
            var turned = raster(s.Rotation + 90);
            // The turned raster shares every argument but the angle, so the mesh holds the same
            // lines in both directions. The first table's points come first in X and Y, and frames
            // per volume is doubled to count both halves.
            return new GalvoTable(table.Name, aScans, table.FramesPerVolume * 2, Concat(table.X, turned.X), Concat(table.Y, turned.Y));
        }

        static double[] Concat(double[] a, double[] b)
        {
            var r = new double[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        /// <summary>The alignment table: the alignment raster lines, or 64 (normal) / 32 (fast) lines when a LoReFo image is built.</summary>
        public static GalvoTable AlignmentTable(AlignmentPatternType type, LoReFoScanType loReFo, ScanPatternSettings s, double xScale, double yScale, bool mirrorX, bool mirrorY, bool swapXY)
        {
            // LoReFo Normal and Fast fix the line count at 64 and 32. For any other value the
            // alignment raster lines are used, at least 1.
            int lines = loReFo == LoReFoScanType.Normal ? 64 : loReFo == LoReFoScanType.Fast ? 32 : Math.Max(1, s.NumberOfAlignmentRasterLines);
            // Without LoReFo the configured alignment spacing is used. With it the lines fill the
            // length, so Normal divides Length by 64.
            double spacing = loReFo == LoReFoScanType.None ? s.AlignmentSpacing : s.Length / lines;
            // Alignment always uses 256 A-scans and one repeat. It takes the caller's scale alone,
            // without the settings' acquisition scale.
            return ScanPatternGenerator.Raster(type + " alignment", s.Length, spacing, lines, 256, 1, s.Rotation, s.XOffsetMM, s.YOffsetMM, xScale, yScale, mirrorX, mirrorY, swapXY);
        }
    }
}
