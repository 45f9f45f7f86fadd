/*
 * Declares the data shapes for scan patterns, scanner geometry, scan sizes, reconstruction
 * settings and device status; none of them has behavior of its own. The DataContract classes take
 * every value in their constructor and expose it through private setters. Their DataMember
 * attributes let DataContractSerializer write and restore those properties.
 */
using System.Runtime.Serialization;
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

    [DataContract]
    public class OCTScannerSettings : IOCTScannerSettings
    {
        /// <summary>
        /// Stores the eight values exactly as given, without validation: scales, rotation in
        /// degrees, offsets in mm, and the mirror and swap flags.
        /// </summary>
        public OCTScannerSettings(double xScale, double yScale, double angleDegrees, double xOffsetMm, double yOffsetMm, bool mirrorX, bool mirrorY, bool swapXY)
        {
            XScale = xScale; YScale = yScale; AngleDegrees = angleDegrees; XOffsetMm = xOffsetMm; YOffsetMm = yOffsetMm; MirrorX = mirrorX; MirrorY = mirrorY; SwapXY = swapXY;
        }
        [DataMember] public double XScale { get; private set; }
        [DataMember] public double YScale { get; private set; }
        [DataMember] public double AngleDegrees { get; private set; }
        [DataMember] public double XOffsetMm { get; private set; }
        [DataMember] public double YOffsetMm { get; private set; }
        [DataMember] public bool MirrorX { get; private set; }
        [DataMember] public bool MirrorY { get; private set; }
        [DataMember] public bool SwapXY { get; private set; }
    }

    [DataContract]
    public class ScanSettings : IScanSettings
    {
        /// <summary>
        /// Arguments are, in order, A-scans per B-scan, pixels per A-scan, B-scan count, then
        /// width, height and depth in mm. They are stored unchecked, so zero or negative counts
        /// pass through.
        /// </summary>
        public ScanSettings(int aScans, int pixels, int bScans, double widthMm, double heightMm, double depthMm)
        { AScansPerBScan = aScans; PixelsPerAScan = pixels; NumberOfBScans = bScans; WidthMm = widthMm; HeightMm = heightMm; DepthMm = depthMm; }
        [DataMember] public int AScansPerBScan { get; private set; }
        [DataMember] public int PixelsPerAScan { get; private set; }
        [DataMember] public int NumberOfBScans { get; private set; }
        [DataMember] public double WidthMm { get; private set; }
        [DataMember] public double HeightMm { get; private set; }
        [DataMember] public double DepthMm { get; private set; }
    }

    [DataContract]
    public class ScanPatternProperties : IScanPatternProperties
    {
        /// <summary>
        /// The short parameter names map to LengthMm, SpacingMm, AngleDegrees and
        /// NumberOfRasterLines.
        /// </summary>
        public ScanPatternProperties(PatternType type, double length, double spacing, double angle, int lines)
        { PatternType = type; LengthMm = length; SpacingMm = spacing; AngleDegrees = angle; NumberOfRasterLines = lines; }
        [DataMember] public PatternType PatternType { get; private set; }
        [DataMember] public double LengthMm { get; private set; }
        [DataMember] public double SpacingMm { get; private set; }
        [DataMember] public double AngleDegrees { get; private set; }
        [DataMember] public int NumberOfRasterLines { get; private set; }
    }
}

namespace SYLELIN.OctEngine.Core
{
    /// <summary>OCT reconstruction properties.</summary>
    public class ScanProperties
    {
        /// <summary>
        /// Unlike the classes above, these have public setters and no constructor, so every value
        /// starts at 0 or false until assigned.
        /// </summary>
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
        /// <summary>
        /// Reports only whether the board is connected.
        /// </summary>
        bool IsConnected { get; }
    }

    /// <summary>The instrument's power supply.</summary>
    public interface IPowerSupply
    {
        double Voltage { get; }
    }
}
