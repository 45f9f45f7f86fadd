/*
 * Converts between the application's scan and eye enums and the engine's pattern and eye-site
 * enums. Scan to pattern is a direct dictionary lookup. Pattern to scan searches the same
 * dictionary by value, so it is not an inverse: HDSpotlightMesh becomes Raster, and Raster comes
 * back as whichever Raster scan the search reaches first.
 */
using System.Collections.Generic;
using SYLELIN.OctEngine.Core;
using SYLELIN.SDOCT.Acquisition.InfoModel;
using SYLELIN.SDOCT.Common.InfoModel;

namespace SYLELIN.SDOCT.Acquisition.OCTAcquisition
{
    /// <summary>
    /// Maps the application's scans to the engine's pattern types. Several scans share a pattern,
    /// so a pattern maps back to the first scan (in ScanID order) that uses it.
    /// </summary>
    public static class OCTEngineInterop
    {
        /// <summary>
        /// Several scans share each pattern type, and both None and Undefined map to
        /// PatternType.None.
        /// </summary>
        private static readonly Dictionary<ScanID, PatternType> Patterns = new Dictionary<ScanID, PatternType>
        {
            { ScanID.None, PatternType.None },
            { ScanID.Undefined, PatternType.None },
            { ScanID.MacularCombo200x200, PatternType.Cube },
            { ScanID.MacularCombo512x128, PatternType.Cube },
            { ScanID.Raster5Line, PatternType.Raster },
            { ScanID.RasterHighDef, PatternType.EnhancedRaster },
            { ScanID.OpticDiscCube200x200, PatternType.Cube },
            { ScanID.AnteriorSegmentCombo, PatternType.Cube },
            { ScanID.AnteriorSegmentRaster, PatternType.Raster },
            { ScanID.AnteriorChamber, PatternType.Line },
            { ScanID.HDAngle, PatternType.HighDefinition },
            { ScanID.HDCornea, PatternType.HighDefinition },
            { ScanID.Pachymetry, PatternType.Line },
            { ScanID.HDSpotlightSingle, PatternType.HighDefinition },
            { ScanID.HDSpotlightRaster, PatternType.EnhancedRaster },
            { ScanID.HDSpotlightMesh, PatternType.Raster },
            { ScanID.HDSpotlightRadial, PatternType.HighDefinition },
            { ScanID.WideAngleToAngle, PatternType.Line },
            { ScanID.WideFieldEnface, PatternType.Volume },
            { ScanID.ZoomEnface, PatternType.Volume },
            { ScanID.Angio6mm350x350, PatternType.Volume },
            { ScanID.Angio3mm245x245, PatternType.Volume },
            { ScanID.Angio8mm350x350, PatternType.Volume },
        };

        public static PatternType TransformToPatternType(ScanID scanID)
        {
            PatternType pattern;
            // A scan missing from the table gives PatternType.None, the same as None and
            // Undefined, so callers cannot tell an unmapped scan from an empty one.
            return Patterns.TryGetValue(scanID, out pattern) ? pattern : PatternType.None;
        }

        /// <summary>The first scan using the pattern; Undefined for a pattern no scan uses.</summary>
        public static ScanID TransformToScanID(PatternType patternType)
        {
            // Walks the table linearly and returns the first entry the enumeration yields with
            // that value; it falls through to Undefined when no entry has the pattern.
            foreach (KeyValuePair<ScanID, PatternType> entry in Patterns)
                if (entry.Value == patternType) return entry.Key;
            return ScanID.Undefined;
        }
    }

    public static class ScanPatternInterop
    {
        public static EyeSite EyeSiteTransform(Eye eye)
        {
            // Any eye value other than OD and OS maps to EyeSite.Undefined.
            switch (eye)
            {
                case Eye.OD: return EyeSite.OD;
                case Eye.OS: return EyeSite.OS;
                default: return EyeSite.Undefined;
            }
        }
    }
}
