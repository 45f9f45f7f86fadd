/*
 * Data holders for scan geometry, alignment choices, repeat-scan state and raw frames, plus
 * ScanDefinition in the enclosing namespace. Only ScanPatternSettings and FrameData carry
 * DataContract, so only their DataMember properties take part in contract serialization.
 * RepeatScanSettings bundles a ScanPatternSettings, several FrameData images with their
 * ImageSettings, and a TrackingSettings. ScanDefinition ties a PatternType to its acquisition
 * files, alignment pattern and overlay.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>Geometry of the scan pattern: line length, spacing, rotation, offsets and scales.</summary>
    [DataContract]
    public class ScanPatternSettings
    {
        /// <summary>
        /// Defaults are Length 6, both spacings 0.25 and both acquisition scales 1; rotation,
        /// offsets, raster line counts and default widths and heights stay 0. A
        /// DataContractSerializer does not run constructors, so a member missing from the
        /// serialized data reads back as 0, not as these defaults.
        /// </summary>
        public ScanPatternSettings() { Length = 6; AlignmentSpacing = 0.25; AcquisitionSpacing = 0.25; XScaleAcquisition = 1; YScaleAcquisition = 1; }

        /// <summary>
        /// Each argument goes unchanged into the property of the same name, with no range checks.
        /// Rotation and the two raster line counts are whole numbers, and everything else is
        /// double.
        /// </summary>
        public ScanPatternSettings(double length, int rotation, double alignmentSpacing, double acquisitionSpacing, double xOffsetMM, double yOffsetMM,
            double xScaleAcquisition, double yScaleAcquisition, int numberOfAlignmentRasterLines, int numberOfAcquisitionRasterLines,
            double defaultPatternWidthMMAcquisition, double defaultPatternWidthMMAlignment, double defaultPatternHeightMMAcquisition, double defaultPatternHeightMMAlignment)
        {
            Length = length; Rotation = rotation; AlignmentSpacing = alignmentSpacing; AcquisitionSpacing = acquisitionSpacing;
            XOffsetMM = xOffsetMM; YOffsetMM = yOffsetMM; XScaleAcquisition = xScaleAcquisition; YScaleAcquisition = yScaleAcquisition;
            NumberOfAlignmentRasterLines = numberOfAlignmentRasterLines; NumberOfAcquisitionRasterLines = numberOfAcquisitionRasterLines;
            DefaultPatternWidthMMAcquisition = defaultPatternWidthMMAcquisition; DefaultPatternWidthMMAlignment = defaultPatternWidthMMAlignment;
            DefaultPatternHeightMMAcquisition = defaultPatternHeightMMAcquisition; DefaultPatternHeightMMAlignment = defaultPatternHeightMMAlignment;
        }

        /// <summary>
        /// Every property is an int or a double, so the shallow MemberwiseClone gives a fully
        /// independent copy: changing the clone never changes the source.
        /// </summary>
        public ScanPatternSettings Clone() { return (ScanPatternSettings)MemberwiseClone(); }

        [DataMember] public double Length { get; set; }
        [DataMember] public int Rotation { get; set; }
        [DataMember] public double AlignmentSpacing { get; set; }
        [DataMember] public double AcquisitionSpacing { get; set; }
        [DataMember] public double XOffsetMM { get; set; }
        [DataMember] public double YOffsetMM { get; set; }
        [DataMember] public double XScaleAcquisition { get; set; }
        [DataMember] public double YScaleAcquisition { get; set; }
        [DataMember] public int NumberOfAlignmentRasterLines { get; set; }
        [DataMember] public int NumberOfAcquisitionRasterLines { get; set; }
        [DataMember] public double DefaultPatternWidthMMAcquisition { get; set; }
        [DataMember] public double DefaultPatternWidthMMAlignment { get; set; }
        [DataMember] public double DefaultPatternHeightMMAcquisition { get; set; }
        [DataMember] public double DefaultPatternHeightMMAlignment { get; set; }
    }

    /// <summary>
    /// No constructor, so the overlay starts hidden (Show false), with zero radii and offsets and
    /// the default AlignmentOverlayType.
    /// </summary>
    public class AlignmentOverlayDefinition
    {
        public AlignmentOverlayType AlignmentOverlayType { get; set; }
        public double Radius1 { get; set; }
        public double Radius2 { get; set; }
        public bool Show { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }

    /// <summary>
    /// Holds the pattern file names for each camera variant and mode, plus the camera mode number
    /// used with each. All strings are null until set.
    /// </summary>
    public class AlignmentPatternDefinition
    {
        public AlignmentPatternType AlignmentPatternType { get; set; }
        public string LoReFoFastPatternFile_E2VCamera { get; set; }
        public string LoReFoNormalPatternFile_E2VCamera { get; set; }
        public string LoReFoFastPatternFile_PanoptesCamera { get; set; }
        public string LoReFoNormalPatternFile_PanoptesCamera { get; set; }
        public string OptimizationPatternFile { get; set; }
        public string NoLoReFoPatternFile { get; set; }
        public int CameraModeLoReFo { get; set; }
        public int CameraModeNoLoReFo { get; set; }
        public int CameraModeOptimization { get; set; }
    }

    public class TrackingSettings
    {
        public double RotationDegrees { get; set; }
    }

    /// <summary>The settings of an earlier acquisition that a repeat scan reproduces.</summary>
    public class RepeatScanSettings
    {
        /// <summary>
        /// Chin and motor positions are stored as integers. Every reference-typed property here
        /// starts null, so readers must handle an unset image, settings object or scan pattern.
        /// </summary>
        public int ChinXPosition { get; set; }
        public int ChinYPosition { get; set; }
        public int ChinZPosition { get; set; }
        public Point FixationPosition { get; set; }
        public FrameData FundusImage { get; set; }
        public ImageSettings FundusImageSettings { get; set; }
        public FrameData LoReFoImage { get; set; }
        public ImageSettings LoReFoImageSettings { get; set; }
        public FrameData OctEnfaceImage { get; set; }
        public ImageSettings OctImageSettings { get; set; }
        public int OcularLensPosition { get; set; }
        public double OverlayImageDisplayHeightMm { get; set; }
        public double OverlayImageDisplayWidthMm { get; set; }
        public ImageSettings OverlayImageSettings { get; set; }
        public int Polarization1Position { get; set; }
        public int Polarization2Position { get; set; }
        public int ReferenceArmOffsetForEnhancedDepth { get; set; }
        public int ReferenceArmPosition { get; set; }
        public RepeatOverlayImageType RepeatOverlayImageType { get; set; }
        public ScanPatternSettings ScanPatternSettings { get; set; }
        public PatternType PatternType { get; set; }
        public TrackingSettings TrackingSettings { get; set; }
    }

    /// <summary>One frame of pixels (8 bit, row major).</summary>
    [DataContract]
    public class FrameData
    {
        public FrameData() { }
        /// <summary>
        /// Stores the caller's array itself, not a copy, so the caller and this FrameData share the
        /// pixels. Nothing checks that the length equals Width × Height.
        /// </summary>
        public FrameData(int width, int height, int frame, byte[] pixelData) { Width = width; Height = height; Frame = frame; PixelData = pixelData; }
        [DataMember] public byte[] PixelData { get; set; }
        [DataMember] public int Frame { get; set; }
        [DataMember] public int Width { get; set; }
        [DataMember] public int Height { get; set; }
    }
}

// ScanDefinition sits in SYLELIN.OctEngine: the engine's callers (SYLELIN.OctEngine.Wcf.*, .ConnectionManager) find it as
// a member of an enclosing namespace, and code outside SYLELIN.OctEngine that imports SYLELIN.OctEngine.Core beside its
// own ScanDefinition (020 ScanReviewInfo) stays unambiguous.
namespace SYLELIN.OctEngine
{
    using SYLELIN.OctEngine.Core;

    /// <summary>What a scan type is: its acquisition pattern file, alignment pattern and overlay.</summary>
    public class ScanDefinition
    {
        /// <summary>
        /// Only AlignmentPattern is created here; AlignmentOverlay stays null until assigned.
        /// AlignmentOverlayType and AlignmentPatternType are separate from the types inside those
        /// objects, and nothing here keeps the two in step.
        /// </summary>
        public ScanDefinition(PatternType type) { Type = type; AlignmentPattern = new AlignmentPatternDefinition(); }
        public PatternType Type { get; set; }
        public string AcquisitionFile { get; set; }
        public string AcquisitionFile_Panoptes { get; set; }
        public AlignmentOverlayDefinition AlignmentOverlay { get; set; }
        public AlignmentOverlayType AlignmentOverlayType { get; set; }
        public AlignmentPatternDefinition AlignmentPattern { get; set; }
        public AlignmentPatternType AlignmentPatternType { get; set; }
        public ScanCategory Category { get; set; }
        public Point FixationPosition { get; set; }
        public bool IsAnterior { get; set; }
        public int CameraMode { get; set; }
        public bool UseHighPower { get; set; }
    }
}
