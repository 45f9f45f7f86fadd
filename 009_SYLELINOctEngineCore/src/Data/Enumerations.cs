namespace SYLELIN.OctEngine.Core
{
    /// <summary>The engine implementations OctManager.Create can build.</summary>
    public enum OctControllerType { Undefined = 0, OctExotics, OctUltraExotics, Dev, ZOptics }

    /// <summary>Scan (acquisition) pattern types.</summary>
    public enum PatternType { None = 0, Line, Raster, EnhancedRaster, Cube, HighDefinition, Volume }

    /// <summary>Alignment patterns shown while the operator aligns the eye.</summary>
    public enum AlignmentPatternType { None = 0, Normal, Fast, Optimization, NoLoReFo }

    /// <summary>Low resolution fundus (en-face from OCT) mode.</summary>
    public enum LoReFoScanType { None = 0, Normal, Fast }

    public enum AlignmentOverlayType { None = 0, Circle, Cross }
    public enum Eye { Unknown = 0, OD, OS }
    public enum ScanCategory { Unknown = 0, Posterior, Anterior }
    public enum RepeatOverlayImageType { None = 0, Fundus, LoReFo, OctEnface }
    public enum ProcessingCompleteStatus { None = 0, Success, Failed, Canceled }
    public enum RepeatFundusQualityStatus { Bad = 0, Good, IncorrectSize }
    public enum AcquireCompleteStatus { Success = 0, Failed, Canceled }

    public static class Converter
    {
        /// <summary>True for the pattern types that are made of raster lines.</summary>
        public static bool IsRaster(PatternType patternType)
        {
            return patternType == PatternType.Line || patternType == PatternType.Raster || patternType == PatternType.EnhancedRaster
                || patternType == PatternType.HighDefinition;
        }
    }
}
