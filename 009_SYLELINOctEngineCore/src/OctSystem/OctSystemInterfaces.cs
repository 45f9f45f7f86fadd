using System;

namespace SYLELIN.OctEngine.Core.OctSystem
{
    /// <summary>Sampling of an acquisition: A-scans per B-scan, pixels per A-scan, B-scans, and the physical size.</summary>
    public interface IScanSettings
    {
        int AScansPerBScan { get; }
        int PixelsPerAScan { get; }
        int NumberOfBScans { get; }
        double WidthMm { get; }
        double HeightMm { get; }
        double DepthMm { get; }
    }

    /// <summary>The scan pattern's geometry.</summary>
    public interface IScanPatternProperties
    {
        PatternType PatternType { get; }
        double LengthMm { get; }
        double SpacingMm { get; }
        double AngleDegrees { get; }
        int NumberOfRasterLines { get; }
    }

    /// <summary>A set of reconstructed OCT frames.</summary>
    public interface IOCTFrameCollection
    {
        int Count { get; }
        int FrameWidth { get; }
        int FrameHeight { get; }
        byte[] GetFrame(int index);
    }

    /// <summary>Galvo scanner settings of a pattern.</summary>
    public interface IOCTScannerSettings
    {
        double XScale { get; }
        double YScale { get; }
        double AngleDegrees { get; }
        double XOffsetMm { get; }
        double YOffsetMm { get; }
        bool MirrorX { get; }
        bool MirrorY { get; }
        bool SwapXY { get; }
    }
}
