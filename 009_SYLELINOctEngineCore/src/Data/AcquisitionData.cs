/*
 * Defines the serializable records an acquisition leaves behind and the event arguments the fundus
 * tracker reports with. AcquisitionData is the root: its constructor creates the pattern data, the
 * fundus and LoReFo images, the motor-position map and the tracking data. After that, a new record
 * has no null members except ExternalFundusData and the scan-data slots inside OctPatternData.
 * OctPatternData keeps its display values in one ImageSettings object, and TrackingData holds one
 * TrackingTransformation for the scan plus an array of them in FixationInformation. All records
 * are DataContract types, so only members marked DataMember travel when one is serialized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Core
{
    /// <summary>The OCT data of one acquired pattern: the scan data of each kind and their display settings.</summary>
    [DataContract]
    public class OctPatternData
    {
        /// <summary>
        /// Backing store of the five display properties below. Those properties carry no
        /// DataMember, so brightness, contrast and gamma are serialized only through this object.
        /// Setting Gamma to zero or less throws from ImageSettings and leaves the old value.
        /// </summary>
        [DataMember] ImageSettings _settings = new ImageSettings();

        /// <summary>
        /// Kept apart from AcquisitionData.PatternType; setting either one does not change the
        /// other.
        /// </summary>
        [DataMember] public virtual PatternType PatternType { get; set; }
        [DataMember] public virtual ScanPatternSettings ScanPatternSettings { get; set; }
        [DataMember] public virtual double SignalStrength { get; set; }
        [DataMember] public virtual int[] CorrectionVector { get; set; }
        [DataMember] public virtual int[] CorrectionVector2 { get; set; }
        [DataMember] public virtual ProcessingCompleteStatus FoveaFindResults { get; set; }
        [DataMember] public virtual ProcessingCompleteStatus EnhancedRasterScanDataReady { get; set; }
        [DataMember] public virtual PointF FoveaLocation { get; set; }

        public virtual double BrightnessColorMode { get { return _settings.BrightnessColorMode; } set { _settings.BrightnessColorMode = value; } }
        public virtual double BrightnessMono { get { return _settings.BrightnessMono; } set { _settings.BrightnessMono = value; } }
        public virtual double ContrastColorMode { get { return _settings.ContrastColorMode; } set { _settings.ContrastColorMode = value; } }
        public virtual double ContrastMono { get { return _settings.ContrastMono; } set { _settings.ContrastMono = value; } }
        public virtual double Gamma { get { return _settings.Gamma; } set { _settings.Gamma = value; } }

        /// <summary>
        /// Each scan-data slot starts null, and nothing in this class fills one or checks which are
        /// set, so readers must test for null.
        /// </summary>
        [DataMember] public virtual OctScanData OctScanData { get; set; }
        [DataMember] public virtual RasterScanData RasterScanData { get; set; }
        [DataMember] public virtual CubeScanData CubeScanData { get; set; }
        [DataMember] public virtual EnhancedRasterScanData EnhancedRasterScanData { get; set; }
        [DataMember] public virtual CorrectedScanData CorrectedScanData { get; set; }
        [DataMember] public virtual MotionCorrectionScanData MotionCorrectionScanData { get; set; }
        [DataMember] public virtual NoiseScanData NoiseScanData { get; set; }
        [DataMember] public virtual OctEnfaceScanData OctEnfaceScanData { get; set; }
        [DataMember] public virtual HorizontalHighDefinitionScanData HorizontalHighDefinitionScanData { get; set; }
        [DataMember] public virtual VerticalHighDefinitionScanData VerticalHighDefinitionScanData { get; set; }
    }

    /// <summary>Everything one acquisition produced: OCT data, fundus images, device positions, eye and date.</summary>
    [DataContract]
    public class AcquisitionData
    {
        // The constructor fills these fields, not the virtual properties, so that a subclass that overrides them
        // (the remote client's AcquisitionDataClient) is not called before its own constructor has run.
        DateTime _acquisitionDate;
        /// <summary>
        /// Created empty by the constructor and keyed by MotorType, so each motor has at most one
        /// position; the setter replaces the whole map and accepts null.
        /// </summary>
        Dictionary<MotorType, int> _motorPositions;
        OctPatternData _octData;
        FundusScanData _fundusData, _fundusDataCirrusFormat;
        LoReFoScanData _loReFoData, _loReFoDataCirrusFormat;

        public AcquisitionData()
        {
            _octData = new OctPatternData();
            _fundusData = new FundusScanData();
            _fundusDataCirrusFormat = new FundusScanData();
            _loReFoData = new LoReFoScanData();
            _loReFoDataCirrusFormat = new LoReFoScanData();
            _motorPositions = new Dictionary<MotorType, int>();
            TrackingData = new TrackingData();
            // Local clock time when a record is built; deserialization or the setter replaces it
            // with the stored date.
            _acquisitionDate = DateTime.Now;
        }

        [DataMember] public virtual DateTime AcquisitionDate { get { return _acquisitionDate; } set { _acquisitionDate = value; } }
        [DataMember] public virtual bool EnhancedDepth { get; set; }
        [DataMember] public virtual Eye Eye { get; set; }
        [DataMember] public virtual System.Windows.Point FixationPosition { get; set; }
        [DataMember] public virtual int OcluarLensPosition { get; set; }
        [DataMember] public virtual PatternType PatternType { get; set; }
        [DataMember] public virtual int ReferenceArmOffsetForEnhancedDepth { get; set; }
        [DataMember] public virtual Dictionary<MotorType, int> MotorPositions { get { return _motorPositions; } set { _motorPositions = value; } }
        [DataMember] public virtual OctPatternData OctData { get { return _octData; } set { _octData = value; } }
        [DataMember] public virtual FundusScanData FundusData { get { return _fundusData; } set { _fundusData = value; } }
        [DataMember] public virtual FundusScanData FundusDataCirrusFormat { get { return _fundusDataCirrusFormat; } set { _fundusDataCirrusFormat = value; } }
        /// <summary>
        /// Unlike the other image data, this property has no backing field and the constructor
        /// never sets it, so it is null until assigned.
        /// </summary>
        [DataMember] public virtual FundusScanData ExternalFundusData { get; set; }
        [DataMember] public virtual LoReFoScanData LoReFoData { get { return _loReFoData; } set { _loReFoData = value; } }
        [DataMember] public virtual LoReFoScanData LoReFoDataCirrusFormat { get { return _loReFoDataCirrusFormat; } set { _loReFoDataCirrusFormat = value; } }
        /// <summary>
        /// Not virtual, so the constructor sets it directly; a new record's TrackingData already
        /// holds an all-zero FundusTransformation.
        /// </summary>
        [DataMember] public TrackingData TrackingData { get; set; }
        [DataMember] public int XGalvoTemperature { get; set; }
        [DataMember] public int YGalvoTemperature { get; set; }
        [DataMember] public int LGalvoTemperature { get; set; }
    }

    /// <summary>Eye position and rotation found by the fundus tracker.</summary>
    [DataContract]
    public class TrackingTransformation
    {
        public TrackingTransformation() { }
        /// <summary>
        /// Parameters follow the property order: X offset, Y offset, rotation, then the rotation
        /// centre's X and Y, with offsets and centre in millimetres and rotation in degrees. The
        /// parameterless constructor leaves all five at zero, which means no shift and no rotation.
        /// </summary>
        public TrackingTransformation(double xOffsetMm, double yOffsetMm, double rotationDegrees, double centerOfRotationXMm, double centerOfRotationYMm)
        {
            XOffsetMm = xOffsetMm; YOffsetMm = yOffsetMm; RotationDegrees = rotationDegrees; CenterOfRotationXMm = centerOfRotationXMm; CenterOfRotationYMm = centerOfRotationYMm;
        }
        [DataMember] public double XOffsetMm { get; set; }
        [DataMember] public double YOffsetMm { get; set; }
        [DataMember] public double RotationDegrees { get; set; }
        [DataMember] public double CenterOfRotationXMm { get; set; }
        [DataMember] public double CenterOfRotationYMm { get; set; }
    }

    /// <summary>The fundus tracker's results of a tracked acquisition.</summary>
    [DataContract]
    public class TrackingData
    {
        /// <summary>
        /// Only FundusTransformation is created here; ReferencedImage, TimeStamps and
        /// FixationInformation stay null until filled, and the flags and numbers start at false and
        /// zero.
        /// </summary>
        public TrackingData() { FundusTransformation = new TrackingTransformation(); }
        [DataMember] public bool ScanTracked { get; set; }
        [DataMember] public bool ScanAborted { get; set; }
        [DataMember] public TrackingTransformation FundusTransformation { get; set; }
        [DataMember] public double TrackingFundusQuality { get; set; }
        [DataMember] public double AverageAccuracy { get; set; }
        [DataMember] public byte[] ReferencedImage { get; set; }
        [DataMember] public long ScanDurationMs { get; set; }
        [DataMember] public double[] TimeStamps { get; set; }
        [DataMember] public TrackingTransformation[] FixationInformation { get; set; }
    }

    public class TrackingStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Stores both values as given; ScanCompletePercent is not range-checked.
        /// </summary>
        public TrackingStatusEventArgs(bool good, int scanCompletePercent) { Good = good; ScanCompletePercent = scanCompletePercent; }
        public bool Good { get; private set; }
        public int ScanCompletePercent { get; private set; }
    }

    public class TrackingFrameQualityEventArgs : EventArgs
    {
        public TrackingFrameQualityEventArgs(double frameQuality) { FrameQuality = frameQuality; }
        public double FrameQuality { get; private set; }
    }

    public class TrackingTransformationsEventArgs : EventArgs
    {
        /// <summary>
        /// There is no constructor, so each of the three transformations is null until the raiser
        /// sets it, and handlers must allow for a missing one.
        /// </summary>
        public TrackingTransformation FundusTransformation { get; set; }
        public TrackingTransformation RepeatFundusTransformation { get; set; }
        public TrackingTransformation CurrentGalvoSettings { get; set; }
    }

    public class TrackingRepeatStatusEventArgs : EventArgs
    {
        public TrackingRepeatStatusEventArgs(bool repeatTrackingOn) { RepeatTrackingOn = repeatTrackingOn; }
        public bool RepeatTrackingOn { get; private set; }
    }

    public class TrackingStateEventArgs : EventArgs
    {
        public TrackingStateEventArgs(bool isTracking) { IsTracking = isTracking; }
        public bool IsTracking { get; private set; }
    }
}
