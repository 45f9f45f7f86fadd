/*
 * Contracts and event payloads for the instrument hardware: motors, lenses, chinrest, fixation
 * target, iris illumination, SLD, galvo and cameras. Motors work in integer counts and report the
 * end of a move through MoveComplete, giving both the requested and the actual position. ICamera
 * holds the common start, acquire, stop and reset cycle, which IFundusCamera and IOctCamera
 * extend; OctCamera and FundusCamera implement the two camera interfaces.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SYLELIN.SDOCT.CorecoBridge;

namespace SYLELIN.OctEngine.Core.Devices
{
    /// <summary>
    /// Values count up from None = 0 in declaration order, so inserting or reordering a member
    /// changes the number of every member after it.
    /// </summary>
    public enum MotorType
    {
        None = 0, ReferenceArm, Polarization1, Polarization2, LightSource, Chinrest, FundusCamera, Lens, OcularLens, CornealLens,
        BeamTranslator, FocusMotor, FundusMotor, ArenaTranslator, ArenaLift, CHINREST_X, CHINREST_Y, CHINREST_Z, SA, SensorArm, SampleArm
    }

    public enum MotorMoveCompleteStatus { Success = 0, Failed, Stopped }
    public enum ChinrestDirection { Left, Right, Up, Down, Forward, Back }
    /// <summary>Which eye the chinrest's eye sensor sees in front of the instrument.</summary>
    public enum EyeSensor { Unknown = 0, LeftEye, RightEye }
    /// <summary>
    /// Moving is a third state besides Out and In, for a lens that is between positions.
    /// </summary>
    public enum LensPosition { Out = 0, In, Moving }
    /// <summary>
    /// The enum shares its name with the AcquisitionError events and with the property of the same
    /// name in AcquisitionErrorEventArgs, which has this enum type.
    /// </summary>
    public enum AcquisitionError { None = 0, Timeout, FrameLost, HardwareFailure }

    /// <summary>
    /// All four values are set only by the constructor, so a move's outcome cannot change after the
    /// event is raised.
    /// </summary>
    public class MotorMoveCompleteEventArgs : EventArgs
    {
        public MotorMoveCompleteEventArgs(MotorMoveCompleteStatus status, Exception exception, int actualPosition, int requestedPosition)
        { Status = status; Exception = exception; ActualPosition = actualPosition; RequestedPosition = requestedPosition; }
        public MotorMoveCompleteStatus Status { get; private set; }
        public int RequestedPosition { get; private set; }
        public int ActualPosition { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class MotorPositionEventArgs : EventArgs
    {
        public MotorPositionEventArgs(int position) { Position = position; }
        /// <summary>
        /// The one-argument constructor leaves MotorType at None.
        /// </summary>
        public MotorPositionEventArgs(int position, MotorType motorType) { Position = position; MotorType = motorType; }
        public int Position { get; private set; }
        public MotorType MotorType { get; private set; }
    }

    /// <summary>
    /// FrameData and TimeStamp are fixed at construction, while BlockIndex, TableIndex and Trash
    /// are set by object initializers. OctCamera sets only TableIndex; FundusCamera sets all three.
    /// </summary>
    public class AcquiredImageEventArgs : EventArgs
    {
        public AcquiredImageEventArgs(FrameData frameData, uint timeStamp) { FrameData = frameData; TimeStamp = timeStamp; }
        public FrameData FrameData { get; private set; }
        public uint TimeStamp { get; private set; }
        public int BlockIndex { get; set; }
        public int TableIndex { get; set; }
        public bool Trash { get; set; }
    }

    public class AcquisitionErrorEventArgs : EventArgs
    {
        public AcquisitionErrorEventArgs(AcquisitionError acquisitionError, string errorMessage) { AcquisitionError = acquisitionError; ErrorMessage = errorMessage; }
        public AcquisitionError AcquisitionError { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    /// <summary>
    /// Positions, limits, defaults and steps are all integer counts; WaitForMoveComplete takes its
    /// timeout in milliseconds and returns a bool.
    /// </summary>
    public interface IMotor : IDisposable
    {
        MotorType MotorType { get; }
        bool IsHome { get; }
        bool IsMoveComplete { get; }
        bool IsMoving { get; }
        event EventHandler<MotorMoveCompleteEventArgs> MoveComplete;
        event EventHandler<MotorPositionEventArgs> PositionChanged;
        void FindHome();
        int GetDefault();
        int GetMaximum();
        int GetMinimum();
        int GetPosition();
        int GetPositionSetpoint();
        void IncrementMinus(int step);
        void IncrementPlus(int step);
        void JogMinus();
        void JogPlus();
        void SetPosition(int pos);
        void Stop();
        bool WaitForMoveComplete(int timeoutms);
    }

    /// <summary>
    /// Adds float diopter versions of the position getters and setter alongside the integer counts
    /// inherited from IMotor.
    /// </summary>
    public interface IOcularLensMotor : IMotor
    {
        float MaximumDiopters { get; }
        float MinimumDiopters { get; }
        bool LockEnable { get; set; }
        void DoHomingSequence(int offsetPositionAfterHome);
        float GetPositionDiopters();
        float GetPositionDioptersSetpoint();
        void SetPositionDiopters(float diopters);
    }

    public interface ICornealLens : IMotor
    {
        event EventHandler<EventArgs> HomeFailStateDetected;
        LensPosition LensPosition { get; }
        int PositionInSetpoint { get; }
        int PositionOutSetpoint { get; }
        /// <summary>
        /// Overloads IMotor.SetPosition(int), so an integer argument chooses the count version and
        /// a LensPosition chooses this one.
        /// </summary>
        void SetPosition(LensPosition pos);
    }

    public interface IChinrest : IDisposable
    {
        EyeSensor EyeSensorStatus { get; }
        event EventHandler<DataChangedEventArgs<EyeSensor>> EyeSensorStatusChanged;
        event EventHandler<MotorMoveCompleteEventArgs> HomeComplete;
        bool IsHoming { get; }
        bool IsMoving { get; }
        /// <summary>
        /// The chinrest exposes one IMotor per axis; the MoveTo overloads take float coordinates
        /// and a wait flag.
        /// </summary>
        IMotor XMotor { get; }
        IMotor YMotor { get; }
        IMotor ZMotor { get; }
        void FindHome();
        void Jog(ChinrestDirection direction);
        void MoveIncremental(ChinrestDirection direction, int counts);
        void MoveTo(float x, float y, float z, bool wait);
        void MoveTo(float x, float y, bool wait);
        void Stop();
    }

    public interface IFixationDevice
    {
        event EventHandler<EventArgs> FixationEnableChanged;
        event EventHandler<LocationEventArgs> FixationOffsetChanged;
        bool IsOn { get; }
        Point LocationActual { get; }
        Point LocationSetpoint { get; }
        bool LockEnable { get; set; }
        void BacklightOff();
        void BacklightOn();
        void Off(bool suppressChangeEvent);
        void Off();
        void On();
        /// <summary>
        /// Takes a feature position in percent and returns a Point; SlewToLocation is likewise
        /// given percentages.
        /// </summary>
        Point SetLocationRelativeToFeaturePosition(Point featurePositionPercent);
        void SlewToLocation(double xPercent, double yPercent, bool sendChangeEvent);
    }

    public interface IIrisIllumination
    {
        int CurrentIntensity { get; }
        int IntensitySetpoint { get; }
        bool IsEnabled { get; }
        int MaximumIntensity { get; }
        int MinimumIntensity { get; }
        void SetIntensity(int value);
    }

    public interface ISld
    {
        double CurrentActual { get; }
        double CurrentSetPoint { get; }
        bool Enable { get; set; }
        bool IsSafetyDisableJumperRemoved { get; }
        double Power { get; }
        /// <summary>
        /// Both cameras read SldOff and call On before they start grabbing.
        /// </summary>
        bool SldOff { get; }
        bool SldSafe { get; }
        double Temperature { get; }
        void On();
        void Off();
        void SetCurrent(double current);
    }

    public interface IGalvo
    {
        double Temperature { get; }
    }

    public interface ICamera : IDisposable
    {
        event EventHandler<AcquisitionErrorEventArgs> AcquisitionError;
        event EventHandler<AcquiredImageEventArgs> ImageAcquired;
        bool IsAcquiring { get; }
        bool IsEnabled { get; }
        bool IsSupported { get; }
        ISld Sld { get; }
        void Acquire();
        void Reset();
        void Start();
        /// <summary>
        /// Returns a bool: OctCamera returns whether scanning or an acquisition was running,
        /// FundusCamera whether it was grabbing.
        /// </summary>
        bool Stop();
    }

    public interface IFundusCamera : ICamera
    {
        int FrameHeight { get; }
        int FrameWidth { get; }
        double ScanHeightDegrees { get; }
        double ScanWidthDegrees { get; }
        double ScanHeightMm { get; }
        double ScanWidthMm { get; }
        FrameData LastAcquiredFundusImage();
    }

    public interface IOctCamera : ICamera
    {
        event EventHandler<EventArgs> Started;
        event EventHandler<FrameReconstructedEventArgs> FrameReconstructed;
        event EventHandler<AcquireCompleteEventArgs> PatternAcquireComplete;
        event EventHandler<AcquiredImageEventArgs> LoReFoImageAcquired;
        event EventHandler ScanningFinished;
        event EventHandler<ProcessingCompleteEventArgs> HighDefinitionProcessingComplete;
        GalvoTableIndex CurrentGalvoTableIndex { get; }
        string CurrentGalvoTableName { get; }
        double DispersionCoefficient1 { get; }
        double DispersionCoefficient1EnhancedDepth { get; }
        double DispersionCoefficient2 { get; }
        double DispersionCoefficient2OpticalDelta { get; }
        double AxialScaleFactor { get; }
        double OpticalScaleX { get; }
        double OpticalScaleY { get; }
        FrameData LastLoReFoImage { get; }
        double LoReFoHeightMm { get; }
        double LoReFoWidthMm { get; }
        bool MirrorScanX { get; set; }
        bool MirrorScanY { get; set; }
        bool SwapXY { get; set; }
        bool SldReady { get; }
        bool UsingEnhancedDepth { get; }
        PatternType CurrentAcquisitionType { get; }
        AlignmentPatternType CurrentAlignmentType { get; }
        OctPatternData OctPatternData { get; }
        /// <summary>
        /// OctCamera also clears its partial LoReFo image when the alignment table is activated
        /// through this method.
        /// </summary>
        void ActivateTable(GalvoTableIndex galvoTable);
        void CancelHDAveraging();
        void ClearLastLoReFo();
        void GetPatternOffsetMM(out double xMm, out double yMm);
        void SetPatternOffsetMM(double xOffsetMm, double yOffsetMm);
        void ConfigureOctOpticalScales(double scaleX, double scaleY);
        void ConfigureOctReconstruction(bool enhancedDepth, double dispersionCoefficient2OpticalDelta, double axialScaleFactor);
        void PrepareForAcquisition(bool isTracking, bool dumpRawDataToFile);
    }
}
