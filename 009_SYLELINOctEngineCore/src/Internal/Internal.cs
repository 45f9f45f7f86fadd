using SYLELIN.OctEngine.Core.OctSystem;

namespace SYLELIN.OctEngine.Core.Internal
{
    /// <summary>A scan pattern as the OCT camera loads it.</summary>
    public interface IOctScanPattern
    {
        PatternType PatternType { get; }
        ScanPatternSettings Settings { get; }
    }

    /// <summary>The camera setup a scan pattern runs with.</summary>
    public interface IOctScanSetup
    {
        int CameraMode { get; }
    }

    public class OCTScannerSettings : IOCTScannerSettings
    {
        public OCTScannerSettings(double xScale, double yScale, double angleDegrees, double xOffsetMm, double yOffsetMm, bool mirrorX, bool mirrorY, bool swapXY)
        {
            XScale = xScale; YScale = yScale; AngleDegrees = angleDegrees; XOffsetMm = xOffsetMm; YOffsetMm = yOffsetMm; MirrorX = mirrorX; MirrorY = mirrorY; SwapXY = swapXY;
        }
        public double XScale { get; private set; }
        public double YScale { get; private set; }
        public double AngleDegrees { get; private set; }
        public double XOffsetMm { get; private set; }
        public double YOffsetMm { get; private set; }
        public bool MirrorX { get; private set; }
        public bool MirrorY { get; private set; }
        public bool SwapXY { get; private set; }
    }

    class ScanSettings : IScanSettings
    {
        public ScanSettings(int aScans, int pixels, int bScans, double widthMm, double heightMm, double depthMm)
        { AScansPerBScan = aScans; PixelsPerAScan = pixels; NumberOfBScans = bScans; WidthMm = widthMm; HeightMm = heightMm; DepthMm = depthMm; }
        public int AScansPerBScan { get; private set; }
        public int PixelsPerAScan { get; private set; }
        public int NumberOfBScans { get; private set; }
        public double WidthMm { get; private set; }
        public double HeightMm { get; private set; }
        public double DepthMm { get; private set; }
    }

    class ScanPatternProperties : IScanPatternProperties
    {
        public ScanPatternProperties(PatternType type, double length, double spacing, double angle, int lines)
        { PatternType = type; LengthMm = length; SpacingMm = spacing; AngleDegrees = angle; NumberOfRasterLines = lines; }
        public PatternType PatternType { get; private set; }
        public double LengthMm { get; private set; }
        public double SpacingMm { get; private set; }
        public double AngleDegrees { get; private set; }
        public int NumberOfRasterLines { get; private set; }
    }
}

namespace SYLELIN.OctEngine.Core
{
    /// <summary>OCT reconstruction properties.</summary>
    public class ScanProperties
    {
        public double AxialScaleFactor { get; set; }
        public double DispersionCoefficient1 { get; set; }
        public double DispersionCoefficient2 { get; set; }
        public bool EnhancedDepth { get; set; }
    }
}

namespace SYLELIN.OctEngine.Core.Devices
{
    /// <summary>Status of a device controller board.</summary>
    public interface IControllerStatus
    {
        bool IsConnected { get; }
    }

    /// <summary>The instrument's power supply.</summary>
    public interface IPowerSupply
    {
        double Voltage { get; }
    }
}
