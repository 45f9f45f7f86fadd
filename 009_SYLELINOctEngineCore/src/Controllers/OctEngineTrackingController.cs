/*
 * Couples the base OCT engine controller to an LSO tracking component so that scans can be steered
 * and checked against eye movement. Initialize builds and configures the tracker and subscribes to
 * its events. From then on, every fundus frame and every reconstructed OCT frame is passed to the
 * tracker, and the tracker's callbacks are raised again as this controller's events, with quality
 * values scaled by 1/10. Acquire decides whether a scan starts in tracking mode, and
 * OnPatternAcquireComplete uses that choice to copy the tracker's results into the acquisition
 * data. Any member that touches the tracker needs Initialize to have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using SYLELIN.OctEngine.Core.Services;

namespace SYLELIN.OctEngine.Core.Controllers
{
    class OctEngineTrackingController : OctEngineController, IAcquisitionTrackingController
    {
        #region Constructors/Destructors/Initialize
        internal OctEngineTrackingController(OctEngineConfiguration octConfig, SYLELIN.OctEngine.Core.Devices.IOctCamera octCamera, SYLELIN.OctEngine.Core.Devices.IFundusCamera fundusCamera)
            : base(octConfig, octCamera, fundusCamera)
        {
        }

        /// <summary>
        /// Runs the base initialization first and keeps its test results, then sets up the tracker.
        /// If tracker setup throws, the exception is swallowed when the base already reported test
        /// results, so the caller sees those results. It is rethrown only when that list is empty.
        /// </summary>
        public override List<SYLELIN.OctEngine.Core.Diagnostics.TestResult> Initialize()
        {
            List<SYLELIN.OctEngine.Core.Diagnostics.TestResult> testResults = base.Initialize();


            try
            {
                _tracker = new SYLELIN.SDOCT.CorecoTracking.LSOTracking();

                // Scan geometry and the snap timeout are read through the diagnostics view of the
                // engine controller that the manager currently holds, not from this instance's own
                // fields.
                var scanWidthDeg = ((IDiagnosticsController)OctManager.OctEngineController).CameraController.FundusCamera.ScanWidthDegrees;
                var scanHeightDeg = ((IDiagnosticsController)OctManager.OctEngineController).CameraController.FundusCamera.ScanHeightDegrees;
                var timeout = ((IDiagnosticsController)OctManager.OctEngineController).CameraController.SystemParameters.OCT.SnapTimeoutTrackingMs;

                // 10000 ms is subtracted from the configured snap timeout, and at least 5000 ms
                // must remain. For example, 15000 gives 5000 and passes, 12000 gives 2000 and
                // throws, and a missing value defaults to 10000, which gives 0 and throws.
                var trackingTimeout = !timeout.HasValue ? 10000 : timeout.Value;
                trackingTimeout = (trackingTimeout - 10000);
                if(trackingTimeout < 5000)
                {
                    throw new InvalidDataException("SnapTimeoutTrackingMs must be at least 15000 ms.");
                }
                
                double micronsPerPixX;
                double micronsPerPixY;
                // Index 0 is passed. The two values written per axis are then inverted before they
                // reach the tracker, so a returned 2.0 becomes 0.5.
                OctManager.SystemParameters.GetOctMillimetersPerDegree(0, out micronsPerPixX, out micronsPerPixY);
                var mmsPerPixX = (1 / micronsPerPixX);
                var mmsPerPixY = (1/ micronsPerPixY);

                // The algorithm parameter file path is made absolute, so the tracker does not
                // depend on the process working directory to resolve a relative configured path.
                var algorithmParams = Path.GetFullPath(_octConfiguration.FileAlgorithmParameters);

                // The rescan error threshold is read through the base getter at this point. Later
                // changes reach the tracker through the TrackingRescanErrorThreshold setter
                // override.
                _tracker.Initialize(scanWidthDeg,
                                    scanHeightDeg,
                                    mmsPerPixX,
                                    mmsPerPixY,
                                    algorithmParams,
                                    trackingTimeout,
                                    ((IDiagnosticsController)this).TrackingRescanErrorThreshold);

                // Starts the tracker from a zero scan offset with repeat tracking off.
                // SetScanPatternOffsets and RepeatTrackingOn update these later.
                _tracker.UpdateScanPosition(0, 0);
                _tracker.RepeatTrackingOff();
                // Subscriptions are made only after the tracker is fully configured, so no
                // callback runs against a half-initialized tracker.
                RegisterEvents(true);

                // Copies the Z-tracking option from the system parameters into the tracker. After
                // this, ZTrackingEnabled can override it at run time.
                if (!CameraController.SystemParameters.OCT.EnableZTracking)
                {
                    _tracker.EnableZTracking = false;
                }
                else
                {
                    _tracker.EnableZTracking = true;
                }

                // Removes the temperature log, so LogGalvoTemperature appends only entries written
                // since this initialization.
                System.IO.File.Delete(FileUtilities.GetExecutingFolder() + @"\GalvoTemperatures.txt");  
            }
            catch(Exception)
            {
                if (testResults.Count > 0)
                    return testResults;

                throw;
            }
            
            return testResults;
        }

        /// <summary>
        /// Passing true attaches the five tracker event handlers and the OCT camera frame feed.
        /// Passing false detaches the five tracker handlers. Dispose calls it with false, and only
        /// when the tracker exists.
        /// </summary>
        protected void RegisterEvents(bool register)
        {
            if (register)
            {
                // register to tracking events
                _tracker.ImageProcessed += OnTrackerImageProcessed;
                _tracker.ZStatusReady += OnTrackerZStatusReady;
                _tracker.FrameQualityFactorAvailable += OnTrackerFrameQualityFactorAvailable;
                _tracker.FundusEyeMovement += OnTrackerFundusEyeMovement;
                _tracker.LogMessage += _tracker_LogEvent;

                // register to acquired frames
                _octCamera.FrameReconstructed += OnFrameReconstructed;
            }
            else
            {    
                _tracker.ImageProcessed -= OnTrackerImageProcessed;
                _tracker.ZStatusReady -= OnTrackerZStatusReady;
                _tracker.FrameQualityFactorAvailable -= OnTrackerFrameQualityFactorAvailable;
                _tracker.FundusEyeMovement -= OnTrackerFundusEyeMovement;
                _tracker.LogMessage -= _tracker_LogEvent;
            }
        }

        /// <summary>
        /// Passes each reconstructed OCT frame straight to the tracker, together with its slice
        /// index, time stamp and frame type.
        /// </summary>
        private void OnFrameReconstructed(object sender, FrameReconstructedEventArgs args)
        {          
            _tracker.ProcessFrameAcquired(args.FrameWidth, args.FrameHeight, args.SliceIndex, args.Frame, args.TimeStamp, args.FrameType);
        }

        /// <summary>
        /// Passes every fundus frame to the tracker, tracking or not. The extra moving flag is
        /// worked out only while tracking, and it is false otherwise.
        /// </summary>
        protected override void OnFundusCameraImageAcquired(object sender, SYLELIN.OctEngine.Core.Devices.AcquiredImageEventArgs e)
        {
            var isHomed = false;

            if (_isTracking)
            {
                // If no reference-arm motor is registered, the flag stays false and no motion is
                // reported.
                _firmware.Motors.TryGetValue(SYLELIN.OctEngine.Core.Devices.MotorType.ReferenceArm, out var refArmMotor);

                if (refArmMotor != null)
                {
                    // The ref arm motor's isMoving status that is supplied to the SDOCT code is true if the reference arm is moving.
                    // Special logic is needed because the move commands are sent to the hardware but not actually used
                    // by the hardware in tracking mode.  The motion continues until the hardware receives a specific message
                    // identifying the current scanpattern or until the LSO algorithm detects a fovea and moves the fovea 
                    // the optimal location and distance from the LSO.
                    //
                    // If SDOCT is informed by the isHomed flag that the reference arm motor is moving on this frame,
                    // SDOCT sets the Z status to bad.  The Z status being bad makes the isInterlaceScanGood() 
                    // return false and thus the scan is discarded.
                    //
                    var isMoving = refArmMotor.IsMoving;

                    // The moving state is stretched by one frame. If the arm moves on frame n and
                    // stops before frame n+1, the flag is true for both n and n+1 and goes false
                    // again at n+2.
                    isHomed = _refArmWasMovingOnPriorLsoFrame || isMoving;

                    // Saves the current state for the next frame. Starting or resuming tracking,
                    // and Acquire, reset it, so motion from an earlier session is not carried
                    // over.
                    _refArmWasMovingOnPriorLsoFrame = isMoving;
                }

            }

            // inform LSO processing algorithm as soon as a frame is available
            // the FundusCameraLSO performes the Lock on thread.
            _tracker.ProcessLsoFrame(e.FrameData.Width, e.FrameData.Height, e.FrameData.PixelData,
                                                  e.TimeStamp, e.BlockIndex, e.TableIndex, e.Trash, isHomed);          

            //  optional : process the image for the listeners
            base.OnFundusCameraImageAcquired(sender, e);

        }

        /// <summary>
        /// Always updates the base offsets. The tracker gets the new position only while repeat
        /// tracking is off, because with repeat tracking on the position comes from the repeat
        /// alignment instead.
        /// </summary>
        public override void SetScanPatternOffsets(double xOffsetMm, double yOffsetMm)
        {
            base.SetScanPatternOffsets(xOffsetMm, yOffsetMm);

            if (_tracker != null && !_tracker.IsRepeatTrackingOn)
            {
                _tracker.UpdateScanPosition(xOffsetMm, yOffsetMm);
            }
        }

        #endregion Constructors/Destructors/Initialize

        #region Data Members

        /// <summary>
        /// True while alignment or acquisition tracking is active. Acquire, the stop and pause
        /// methods, and the pattern-complete handler change it, and fundus frame handling and
        /// repeat tracking check it.
        /// </summary>
        private bool _isTracking;
        private bool _repeatTrackingEnabled;
        /// <summary>
        /// Restarted in Acquire just before the camera is started. OnPatternAcquireComplete reads
        /// it to get the scan duration.
        /// </summary>
        private readonly Stopwatch _snapTimer = new Stopwatch();
        private long _scanDuration;
        
        /// <summary>
        /// Records which branch Acquire took. OnPatternAcquireComplete relies on it to decide
        /// whether to stop the tracker and collect tracking results.
        /// </summary>
        private bool _scanStartedInTrackingMode = false;

        private SYLELIN.SDOCT.CorecoTracking.LSOTracking _tracker;
        /// <summary>
        /// Set only while StartAlignmentTracking switches repeat tracking off for a moment, so that
        /// this internal toggle raises no TrackingRepeatTrackingChanged event.
        /// </summary>
        private bool _suppressRepeatTrackingChangeEvent;
        /// <summary>
        /// Holds the reference-arm motion state from the previous fundus frame, so
        /// OnFundusCameraImageAcquired can report motion for one extra frame.
        /// </summary>
        private bool _refArmWasMovingOnPriorLsoFrame = false;
        #endregion Data Members

        #region Events
        public event EventHandler<TrackingStatusEventArgs> TrackingStatusReady;
        public event EventHandler<TrackingStatusEventArgs> TrackingZStatusReady;
        public event EventHandler<TrackingFrameQualityEventArgs> TrackingFrameQualityReady;
        public event EventHandler<TrackingTransformationsEventArgs> TrackingFundusEyeMovement;
        public event EventHandler<EventArgs> TrackingAcquisitionStarted;
        public event EventHandler<TrackingRepeatStatusEventArgs> TrackingRepeatTrackingChanged;
        public event EventHandler<TrackingStateEventArgs> TrackingStateChanged;
        public event EventHandler<EventArgs> AcquisitionStarted;

        #endregion

        #region Public Properties and Private Backing Store

        public float RepeatFundusQuality { get; set; }
        public RepeatFundusQualityStatus RepeatFundusQualityStatus { get; set; }

        #endregion

        #region Acquire

        /// <summary>
        /// There are two paths. While tracking, the tracker is switched to acquisition mode before
        /// the OCT camera starts. Otherwise the base acquisition runs. In both paths the snap timer
        /// restarts right before acquisition, so the measured duration leaves out the setup time.
        /// </summary>
        public void Acquire()
        {
            _isAcquiring = true;

            if (AcquisitionStarted != null)
            {
                // Raised before the branch is chosen, so subscribers are notified whether or not
                // tracking is active.
                AcquisitionStarted(this, null);
            }

            if (_isTracking)
            {
                _scanStartedInTrackingMode = true;

                Logger.Log(this, LogEntryType.Info, "Acquire", "Acquire with tracking begin");
                PreAcquisitionSetup(true);

                Stopwatch timer1 = Stopwatch.StartNew();
                Stopwatch timeBetweenStopAndAcquire = Stopwatch.StartNew();
                _refArmWasMovingOnPriorLsoFrame = false;
                // _isTracking takes the tracker's result. If acquisition mode fails to start,
                // tracking counts as stopped, but the OCT camera still acquires, and
                // _scanStartedInTrackingMode stays true.
                _isTracking = _tracker.StartAcquisitionMode();
                
                Logger.Log(this, LogEntryType.Info, "Acquire()", "TIME to StartAcquisitionMode: " + timer1.ElapsedMilliseconds);
                timer1.Restart();

                // TrackingAcquisitionStarted is raised only if the tracker actually entered
                // acquisition mode.
                if (TrackingAcquisitionStarted != null && _isTracking)
                {
                    TrackingAcquisitionStarted(this, null);
                }

                Logger.Log(this, LogEntryType.Info, "Acquire()", "TIME to Raise Tracking AcquisitionStarted: " + timer1.ElapsedMilliseconds);
               
                timer1.Restart();
                _snapTimer.Restart();
                _octCamera.Acquire();
                Logger.Log(this, LogEntryType.Info, "Acquire()", "TIME to call Acquire(): " + timer1.ElapsedMilliseconds);
                Logger.Log(this, LogEntryType.Info, "Acquire()", "TIME between calling Stop and Acquire(): " + timeBetweenStopAndAcquire.ElapsedMilliseconds);
            }    
            else
            {
                _scanStartedInTrackingMode = false;
                _snapTimer.Restart();
                base.Acquire();
            }

        }
        #endregion Acquire

        #region Tracking Methods

        public void RotateFundusImage(double rotationDegrees, double centerX, double centerY, byte[] frameArray)
        {
            // rotate the data directly in c++ dll, so the thread context does not have to mess with the pictures
            _tracker.RotateFundusImage(rotationDegrees, centerX, centerY, frameArray);
        }

	    /// <summary>
	    /// Turns on the tracker's tracking flag when needed and starts alignment tracking. If
	    /// repeat tracking was on, it is switched off without raising an event for the duration of
	    /// the start. It is switched back on only after _isTracking is true, because the
	    /// EnableRepeatTracking setter calls RepeatTrackingOn only while tracking.
	    /// </summary>
	    public void StartAlignmentTracking()
	    {
           if (!_tracker.TrackingEnabled)
		    {
                _tracker.TrackingEnabled = true;
		    }
           
           var repeatWasOn = EnableRepeatTracking;

            if ( repeatWasOn )
            {
                // With the flag set, RepeatTrackingOff still stops repeat tracking in the tracker
                // and resets the engine offsets, but raises no change event. The flag is cleared
                // right away, so re-enabling it further down does raise the event.
                _suppressRepeatTrackingChangeEvent = true;
                EnableRepeatTracking = false;
                _suppressRepeatTrackingChangeEvent = false;
            }

            _refArmWasMovingOnPriorLsoFrame = false;

		    // The prior-frame motion flag was cleared just before this call, so the first LSO
		    // frame of the new session reports only the motion it sees itself.
		    _tracker.StartAlignmentTracking();
            
            _isTracking = true;

            if (repeatWasOn)
            {
                // Re-enabling goes through the setter while _isTracking is already true, so
                // RepeatTrackingOn runs and subscribers receive a repeat-on event.
                EnableRepeatTracking = true;
            }

            if (TrackingStateChanged != null)
            {
                TrackingStateChanged(this, new TrackingStateEventArgs(true));
            }
	    }

	    /// <summary>
	    /// Clears _isTracking before stopping the tracker, so fundus frames that arrive during the
	    /// stop are no longer checked for motor motion. Subscribers then get
	    /// TrackingStateChanged(false).
	    /// </summary>
	    public void StopTracking()
        {
            OctTracing.WriteLine(TraceLevel.Verbose, "Stop Tracking Called.");
            _isTracking = false;
            _tracker.Stop();

            if (TrackingStateChanged != null)
            {
                TrackingStateChanged(this, new TrackingStateEventArgs(false));
            }
        }

        /// <summary>
        /// Unlike StopTracking, this raises no state event, and the tracker is left ready to
        /// resume.
        /// </summary>
        public void PauseAlignmentTracking()
	    {
            OctTracing.WriteLine(TraceLevel.Verbose, "Pause Alignment Tracking Called.");

            _isTracking = false; 

            // prepare for Alignment Tracking but do not start
            _tracker.PauseAlignmentTracking();
	    }

        /// <summary>
        /// Clears the carried-over motion flag and sets _isTracking before the tracker resumes, so
        /// the first frames after resuming take the motion check. No state event is raised here.
        /// </summary>
        public void ResumeAlignmentTracking()
        {
            OctTracing.WriteLine(TraceLevel.Verbose, "Resume Alignment Tracking Called.");

            _refArmWasMovingOnPriorLsoFrame = false;
            
            _isTracking = true;

            _tracker.ResumeAlignmentTracking();
            
        }

        /// <summary>
        /// The tracker aborts before _isTracking is cleared, which is the reverse of StopTracking's
        /// order. Afterwards subscribers receive TrackingStateChanged(false).
        /// </summary>
        public void AbortAcquisitionTracking()
        {
            OctTracing.WriteLine(TraceLevel.Verbose, "Abort tracking Called.");

            _tracker.AbortAcquisitionTracking();

            _isTracking = false;

            if (TrackingStateChanged != null)
            {
                TrackingStateChanged(this, new TrackingStateEventArgs(false));
            }

        }

        /// <summary>
        /// The setter always stores the value. True switches the tracker to repeat mode only while
        /// tracking; otherwise the request is held until StartAlignmentTracking turns it on. False
        /// always calls RepeatTrackingOff.
        /// </summary>
        public bool EnableRepeatTracking
	    {
		    get
		    {
			    return _repeatTrackingEnabled;
		    }
		    set
		    {
			    _repeatTrackingEnabled = value;

                if ( _repeatTrackingEnabled && _isTracking)
                {
                    RepeatTrackingOn();
                }
                else if (!_repeatTrackingEnabled)
                {
                    RepeatTrackingOff();
                }
		    }
	    }

        /// <summary>
        /// Can be called directly, whatever _isTracking is. It sets the flag, switches the tracker,
        /// and raises the change event unless the event is suppressed.
        /// </summary>
        public void RepeatTrackingOn()
        {
            _repeatTrackingEnabled = true;
            _tracker.RepeatTrackingOn();

            if ( TrackingRepeatTrackingChanged != null && !_suppressRepeatTrackingChangeEvent)
            {
                TrackingRepeatTrackingChanged( this, new TrackingRepeatStatusEventArgs( true ));
            }
        }

        /// <summary>
        /// After leaving repeat mode, the engine scan pattern is realigned to the offsets the OCT
        /// camera is currently using. Through SetScanPatternOffsets, that also passes those offsets
        /// to the tracker.
        /// </summary>
        public void RepeatTrackingOff()
        {
            _repeatTrackingEnabled = false;
            _tracker.RepeatTrackingOff();

            SetOctEngineScanPatternToCurrentOctCameraOffsets();

            if (TrackingRepeatTrackingChanged != null && !_suppressRepeatTrackingChangeEvent)
            {
                TrackingRepeatTrackingChanged(this, new TrackingRepeatStatusEventArgs(false));
            }
        }
 
        #endregion Tracking Methods

        #region RepeatTracking

        /// <summary>
        /// Loads a saved repeat scan into the base controller and then into the tracker. If there
        /// is no repeat settings object or no fundus camera, the method returns early with quality
        /// 0 and status Bad, and the stored properties are left as they were.
        /// </summary>
        public void SetRepeatScan(RepeatScanSettings repeat, out float repeatFundusQuality, out RepeatFundusQualityStatus repeatFundusQualityStatus,
            bool isLsoInAcquisitionOrientation = false)
        {
            repeatFundusQuality = 0;
            repeatFundusQualityStatus = RepeatFundusQualityStatus.Bad;

            SetRepeatScan(repeat);

            if (repeat == null)
            {
                return;
            }
            if (!OctConfiguration.IsFundusCameraSupported)
            {
                return;
            }
            
            // The millimetre offsets are multiplied by 1000 before they go to the tracker. For
            // example, 0.25 mm becomes 250.
            var offsetX = repeat.ScanPatternSettings.XOffsetMM * 1000;
            var offsetY = repeat.ScanPatternSettings.YOffsetMM * 1000;
            float rotationRadians;

            if (repeat.TrackingSettings != null)
            {
                // Degrees become radians. For example, 90° becomes about 1.5708. Without tracking
                // settings, the rotation is zero.
                rotationRadians = (float)(repeat.TrackingSettings.RotationDegrees * Math.PI / 180.0);
            }
            else
            {
                rotationRadians = 0;
            }

            SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality repeatFundusQualityCore;

            byte[] repeatImage;

            // A stored fundus image is rotated by 270° to match the LSO's acquisition orientation,
            // unless the caller says it is already in that orientation.
            if (isLsoInAcquisitionOrientation == true)
            {
                repeatImage = repeat.FundusImage.PixelData;
            }
            else
            {
                repeatImage = Core.Services.Imaging.RotateFlipImage(
                    repeat.FundusImage.PixelData,
                    repeat.FundusImage.Width, 
                    repeat.FundusImage.Height, 
                    RotateFlipType.Rotate270FlipNone);
            }

            _tracker.SetupRepeatTracking(repeatImage, offsetX, offsetY, rotationRadians, out repeatFundusQuality,
                                         out repeatFundusQualityCore);

            // The tracker's three-way quality enum is mapped to the engine's status. Any value
            // other than Good or IncorrectSize counts as Bad.
            if (repeatFundusQualityCore == SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality.Good)
            {
                repeatFundusQualityStatus = RepeatFundusQualityStatus.Good;
            }
            else if (repeatFundusQualityCore == SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality.IncorrectSize)
            {
                repeatFundusQualityStatus = RepeatFundusQualityStatus.IncorrectSize;
            }
            else
            {
                repeatFundusQualityStatus = RepeatFundusQualityStatus.Bad;
            }

            // The raw quality is scaled down by 10 before it is returned and stored. For example,
            // 72 becomes 7.2, the same scale FundusQuality uses.
            repeatFundusQuality = repeatFundusQuality/10.0F;
            RepeatFundusQuality = repeatFundusQuality;
            RepeatFundusQualityStatus = repeatFundusQualityStatus;
        }

        /// <summary>
        /// Does the same work as SetRepeatScan, but takes explicit offsets and rotation and uses
        /// the pixel data as given, without reorienting it or updating the base repeat settings.
        /// For example, 1.2 mm and 30° reach the tracker as 1200 and about 0.5236.
        /// </summary>
        public void SetRepeatFundusForTracking(FundusScanData fundusScanData, double offsetXMm, double offsetYMm, double rotationDegrees, out float repeatFundusQuality, out RepeatFundusQualityStatus repeatFundusQualityStatus)
        {
            var offsetX = offsetXMm * 1000;
            var offsetY = offsetYMm * 1000;
            float rotationRadians = (float)(rotationDegrees * Math.PI / 180.0);

            SDOCT.CorecoTracking.RepeatFundusQuality repeatFundusQualityCore;

            byte[] repeatImage = fundusScanData.PixelData;

            _tracker.SetupRepeatTracking(repeatImage, offsetX, offsetY, rotationRadians, out repeatFundusQuality, out repeatFundusQualityCore);

            if (repeatFundusQualityCore == SDOCT.CorecoTracking.RepeatFundusQuality.Good)
            {
                repeatFundusQualityStatus = SYLELIN.OctEngine.Core.RepeatFundusQualityStatus.Good;
            }
            else if (repeatFundusQualityCore == SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality.IncorrectSize)
            {
                repeatFundusQualityStatus = SYLELIN.OctEngine.Core.RepeatFundusQualityStatus.IncorrectSize;
            }
            else
            {
                repeatFundusQualityStatus = SYLELIN.OctEngine.Core.RepeatFundusQualityStatus.Bad;
            }

            repeatFundusQuality = repeatFundusQuality / 10.0F;
            RepeatFundusQuality = repeatFundusQuality;
            RepeatFundusQualityStatus = repeatFundusQualityStatus;
        }

        public bool IsRepeatTrackingOn 
        { 
            get { return _tracker.IsRepeatTrackingOn; }
        }

        public byte[] RepeatImage
        {
            get
            {
                return _tracker.RepeatImage;
            }
        }

        public int RepeatImageWidth
        {
            get { return _tracker.RepeatImageWidth; }
        }

        public int RepeatImageHeight
        {
            get { return _tracker.RepeatImageHeight; }
        }

        /// <summary>
        /// Checks a candidate repeat image against the tracker without loading it. If the image is
        /// rotated, its width and height are swapped to match: a 640×480 frame is verified as
        /// 480×640. The returned quality is the tracker's raw value, without the 1/10 scaling
        /// SetRepeatScan applies, and the stored properties do not change.
        /// </summary>
        public void VerifyRepeatImage(byte[] repeatImage, int frameWidth, int frameHeight, out float repeatFundusQuality, out RepeatFundusQualityStatus repeatFundusQualityStatus, bool isLsoInAcquisitionOrientation = true)
        {
            byte[] repeatImageTmp;
            int repeatImageWidth = frameWidth;
            int repeatImageHeight = frameHeight;
            if (isLsoInAcquisitionOrientation == true)
            {
                repeatImageTmp = repeatImage;            
            }
            else
            {
                repeatImageTmp = Core.Services.Imaging.RotateFlipImage(
                    repeatImage,
                    frameWidth,
                    frameHeight,
                    RotateFlipType.Rotate270FlipNone);
                repeatImageWidth = frameHeight;
                repeatImageHeight = frameWidth;
            }

            SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality repeatFundusQualityCore;
            
            _tracker.VerifyRepeatImage(repeatImageTmp, repeatImageWidth, repeatImageHeight, out repeatFundusQuality, out repeatFundusQualityCore);
            
            // IncorrectSize is checked first, then Good, and anything else is reported as Bad.
            if (repeatFundusQualityCore == SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality.IncorrectSize)
            {
                repeatFundusQualityStatus = RepeatFundusQualityStatus.IncorrectSize;
                return;
            }
            if (repeatFundusQualityCore == SYLELIN.SDOCT.CorecoTracking.RepeatFundusQuality.Good)
            {
            	repeatFundusQualityStatus = RepeatFundusQualityStatus.Good;
                return;
            }
            repeatFundusQualityStatus = RepeatFundusQualityStatus.Bad;
        }

        #endregion RepeatTracking

        #region ZTracking

        /// <summary>
        /// Reads and writes the tracker directly. A value set here replaces the one Initialize
        /// copied from the system parameters.
        /// </summary>
        public bool ZTrackingEnabled
	    {
		    get
		    {
			    return _tracker.EnableZTracking;
		    }
		    set
		    {
			    _tracker.EnableZTracking = value;
		    }
	    }

        /// <summary>
        /// Returns the tracker's slice count per block as an int.
        /// </summary>
        public int FramesPerPerBlock
        {
            get
            {
                return (int)_tracker.SliceNumberPerBlock;
            }
        }

        public bool TrackingAlgorithmException
        {
            get { return _tracker.TrackingAlgorithmException; }
        }

        /// <summary>
        /// Returns true if the frame provided is considered to be a z-Frame. Call this method on the slice numbers of 
        /// the acquisition block.
        /// </summary>
        /// <param name="frameNumber">slice number of actual block</param>
        /// <returns>true if the frame number is considered to be a z-frame with the current z-tracking options.</returns>
        public bool IsTrackedZFrame(int frameNumber)
        {
            return _tracker.IsTrackedZFrame(frameNumber);
        }

        #endregion

        /// <summary>
        /// Tracking is stopped around the base depth-mode change and restarted afterwards only if
        /// it was active. So subscribers see TrackingStateChanged(false) and then (true), and any
        /// held repeat-tracking request is applied again by StartAlignmentTracking.
        /// </summary>
        public override void SetEnhancedDepthMode(bool enhancedDepthMode)
        {
            var refArmMotorIsMoving = _isTracking;

            if (_isTracking)
            {
                StopTracking();
            }

            base.SetEnhancedDepthMode(enhancedDepthMode);

            if (refArmMotorIsMoving)
            {
                StartAlignmentTracking();
            }
        }
        #region Properties

        public bool ScanTracked
        {
	        get 
	        { 
               return _tracker.ScanTracked;	
	        }
        }

        public bool AcquisitionTrackingInProgress
        {
            get
            {
                return _tracker.AcqusitionTrackingInProgress;
            }
        }

        public bool IsTracking
        {
            get
            {
                return _isTracking;
            }
        }

        /// <summary>
        /// The tracker's quality for the current reference frame, divided by 10. A raw 85 reads as
        /// 8.5.
        /// </summary>
        public double FundusQuality
        {
            get
            {
                return _tracker.CurrentReferenceFrameQuality / 10.0f;
            }
        }

        /// <summary>
        /// Copies the tracker's initial offsets into a new engine TrackingTransformation on each
        /// read. The tracker's InitialOffsets is read once for each field.
        /// </summary>
        public TrackingTransformation InitialOffsets
        {
            get
            {
                var xOffsetMm = _tracker.InitialOffsets.XOffsetMm;
                var yOffsetMm = _tracker.InitialOffsets.YOffsetMm;
                var rotationDegrees = _tracker.InitialOffsets.RotationDegrees;
                var centerOfRotationXMm = _tracker.InitialOffsets.CenterOfRotationXMm;
                var centerOfRotationYMm = _tracker.InitialOffsets.CenterOfRotationYMm;

                return new TrackingTransformation(xOffsetMm, yOffsetMm, rotationDegrees, centerOfRotationXMm, centerOfRotationYMm);
            }
        }

        /// <summary>
        /// The repeat transformation carries no centre of rotation, so both centre coordinates are
        /// set to zero.
        /// </summary>
        public TrackingTransformation RepeatSettings
        {
            get
            {
                var repeatXOffsetMm = _tracker.RepeatXOffsetMm;
                var repeatYOffsetMm = _tracker.RepeatYOffsetMm;
                var repeatRotationDegrees = _tracker.RepeatRotationDegrees;

                return new TrackingTransformation(repeatXOffsetMm, repeatYOffsetMm, repeatRotationDegrees, 0, 0);                
            }
        }

        public byte[] GetReferenceFrame()
        {
            return _tracker.GetReferenceFrame();
        }
        #endregion Properties

        #region AcquisitionTracker Event Ouputs

        /// <summary>
        /// Copies the three galvo temperatures into the acquisition data, rounded to whole numbers,
        /// and appends the unrounded values to a text log. Math.Round uses banker's rounding by
        /// default, so 36.5 gives 36 and 37.5 gives 38.
        /// </summary>
        void LogGalvoTemperature()
        {
            var XGalvoTemperature = OctManager.FirmwareController.XGalvo.Temperature;
            var YGalvoTemperature = OctManager.FirmwareController.YGalvo.Temperature;
            var LGalvoTemperature = OctManager.FirmwareController.LGalvo.Temperature;

            var x = (int)Math.Round(XGalvoTemperature);
            var y = (int)Math.Round(YGalvoTemperature);
            var l = (int)Math.Round(LGalvoTemperature);
            
            OctManager.OctEngineController.AcquisitionData.XGalvoTemperature = x;
            OctManager.OctEngineController.AcquisitionData.YGalvoTemperature = y;
            OctManager.OctEngineController.AcquisitionData.LGalvoTemperature = l;
                      
            string _temperatures = DateTime.Now + "\t X Temp: " + XGalvoTemperature + "\t Y Temp: " + YGalvoTemperature + "\t L Temp: " + LGalvoTemperature + "\r\n";

            // Appends to the file that Initialize deleted, so it collects one line per completed
            // pattern since the last initialization.
            System.IO.File.AppendAllText(FileUtilities.GetExecutingFolder() + @"\GalvoTemperatures.txt", _temperatures);
        }


        /// <summary>
        /// Handles pattern completion in three ways: failure, a tracked scan that reported
        /// ScanTracked, and the base handling for everything else. The two tracking-aware paths
        /// each raise AcquireComplete themselves after switching the galvo table back to scan
        /// processing. The last path leaves both steps to the base method.
        /// </summary>
        protected override void OnPatternAcquireComplete(object sender, AcquireCompleteEventArgs e)
        {
            if (OctManager.OctEngineController.OctConfiguration.IsFundusCameraSupported)
            {
                LogGalvoTemperature();
            }

            // The snap timer is restarted in Acquire; in tracking mode it keeps running across
            // patterns so the duration covers the whole tracked scan.
            _scanDuration = _snapTimer.ElapsedMilliseconds;
            // Outside tracking mode, the timer is reset here so that the next Acquire starts from
            // zero.
            if (!_scanStartedInTrackingMode)
            {
                _snapTimer.Reset();
            }
            OctTracing.WriteLine(TraceLevel.Info, "OctEngineTrackingController: PatternComplete");

            // On failure, tracking is cleared and the engine is stopped. The tracker is stopped
            // only if this scan started in tracking mode. The status is then forced to Failed
            // before completion is reported.
            if (e.Status != AcquireCompleteStatus.Success)
            {
                OctTracing.WriteLine(TraceLevel.Warning, "! Acquisition Failed ! ");

                // acquisitions failure in core -> cancel tracking
                _isTracking = false;
                Stop();

                if (_scanStartedInTrackingMode)
                { 
                    _tracker.Stop();
                }

                e.Status = AcquireCompleteStatus.Failed;

                _octCamera.ActivateTable(SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex.ScanProcessing);
                RaiseAcquireComplete(sender, e);
            }
            else if (_scanStartedInTrackingMode && _tracker.ScanTracked)
            {
                _isTracking = false;
                
                Stop();

                // Stopping the tracker returns the final transformation. Its offsets become the
                // new scan pattern offsets further down.
                var trackingTransformation = _tracker.Stop();

                try
                {

                    if (e.Status == AcquireCompleteStatus.Success)
                    {
                        // A new TrackingData object replaces whatever the previous acquisition
                        // stored.
                        _acquisitionData.TrackingData = new TrackingData();

                        // extract result of tracking 
                        if (_tracker.ScanAborted)
                        {
                            AcquisitionData.TrackingData.ScanTracked = false;
                            AcquisitionData.TrackingData.ScanAborted = true;
                        }
                        else if (_tracker.ScanForcedToComplete)
                        {
                            AcquisitionData.TrackingData.ScanTracked = false;
                            AcquisitionData.TrackingData.ScanAborted = false;
                        }
                        else
                        {
                            AcquisitionData.TrackingData.ScanAborted = false;
                            AcquisitionData.TrackingData.ScanTracked = true;
                        }

                        AcquisitionData.TrackingData.FundusTransformation.RotationDegrees = trackingTransformation.RotationDegrees;
                        AcquisitionData.TrackingData.FundusTransformation.CenterOfRotationXMm = trackingTransformation.CenterOfRotationXMm;
                        AcquisitionData.TrackingData.FundusTransformation.CenterOfRotationYMm = trackingTransformation.CenterOfRotationYMm;
                        // Only rotation and the centre of rotation are stored for the fundus. The
                        // translation is set to zero here, and the tracked offsets go into the
                        // scan pattern settings instead.
                        AcquisitionData.TrackingData.FundusTransformation.XOffsetMm = 0;
                        AcquisitionData.TrackingData.FundusTransformation.YOffsetMm = 0;                    

                        AcquisitionData.TrackingData.TrackingFundusQuality = _tracker.CurrentReferenceFrameQuality/10.0f;
                        AcquisitionData.TrackingData.AverageAccuracy = _tracker.AverageAccuracy;
                        AcquisitionData.TrackingData.ReferencedImage = _tracker.GetReferenceFrame();
                        AcquisitionData.TrackingData.ScanDurationMs = _scanDuration;
                        AcquisitionData.TrackingData.TimeStamps = _tracker.GetOctTimeStamps();
                        // Fixation data is skipped for aborted scans. Otherwise the tracker's
                        // array is converted element by element, with null entries kept.
                        AcquisitionData.TrackingData.FixationInformation =  _tracker.ScanAborted ? null : ConvertCorecoTrackingTrasnformation(_tracker.GetFixationInformation() );                    

                        // The acquired data is gathered after TrackingData is filled in and before
                        // the scan pattern settings are overwritten with the tracked or current
                        // offsets.
                        GatherAcquiredData();

                        // set the scan pattern offsets to tracked transform
                        if (_tracker.IsRepeatTrackingOn)
                        {
                            //apply the new rotated coordinates to saved data
                            AcquisitionData.OctData.ScanPatternSettings.XOffsetMM = trackingTransformation.XOffsetMm;
                            AcquisitionData.OctData.ScanPatternSettings.YOffsetMM = trackingTransformation.YOffsetMm;
                            AcquisitionData.OctData.ScanPatternSettings.Rotation = ScanPatternSettings.Rotation;
                        }
                        else
                        {
                            // Without repeat tracking, the saved offsets are the engine's current
                            // pattern offsets. In both cases the rotation comes from the engine's
                            // settings.
                            AcquisitionData.OctData.ScanPatternSettings.XOffsetMM = ScanPatternSettings.XOffsetMM;
                            AcquisitionData.OctData.ScanPatternSettings.YOffsetMM = ScanPatternSettings.YOffsetMM;
                            AcquisitionData.OctData.ScanPatternSettings.Rotation = ScanPatternSettings.Rotation;
                        }

                        // The fundus data in this format gets the reference frame unchanged.
                        AcquisitionData.FundusDataCirrusFormat.PixelData = AcquisitionData.TrackingData.ReferencedImage;

                        // The reference frame is rotated by 90° for the standard fundus data.
                        // Height is passed where width is expected, because the reference frame is
                        // stored in the rotated orientation.
                        AcquisitionData.FundusData.PixelData = SYLELIN.OctEngine.Core.Services.Imaging.RotateFlipImage(
                            AcquisitionData.TrackingData.ReferencedImage, 
                            AcquisitionData.FundusData.FrameHeight, 
                            AcquisitionData.FundusData.FrameWidth, 
                            RotateFlipType.Rotate90FlipNone);

                        // Updates the offsets on the tracking controller that the manager holds.
                        // Repeat tracking may still be on at this point, in which case only the
                        // base offsets change and the tracker is not told.
                        OctManager.OctEngineTrackingController.SetScanPatternOffsets(trackingTransformation.XOffsetMm, trackingTransformation.YOffsetMm);

                        // Saving the debug images has its own try block, so a write error only
                        // produces a trace message and the acquisition still succeeds.
                        try
                        {    
                            var pathBase = Core.Services.FileUtilities.GetExecutingFolder();

                            if (_tracker.GetReferenceFrame() != null)
                            {
                                File.WriteAllBytes(pathBase + @"\ReferenceImage.bin", _tracker.GetReferenceFrame());
                            }

                            if (_tracker.RepeatImage != null)
                            {
                                File.WriteAllBytes(pathBase + @"\RepeatImage.bin", _tracker.RepeatImage);
                            }
                        }
                        catch(Exception)
                        {
                            System.Diagnostics.Trace.Write("Could not save the reference or repeat images.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any earlier exception already on the event args is kept, and the status is
                    // forced to Failed.
                    if (e.Exception == null)
                    {
                        e.Exception = ex;
                    }

                    e.Status = AcquireCompleteStatus.Failed;
                }
                finally
                {
                    // The finally block makes sure the galvo table is switched back and
                    // AcquireComplete is raised exactly once on this path, even if collecting the
                    // tracking data threw.
                    _octCamera.ActivateTable(SYLELIN.SDOCT.CorecoBridge.GalvoTableIndex.ScanProcessing);
                    RaiseAcquireComplete(sender, e);
                }
            }
            else
            {
                // Non-tracked completions still get an empty TrackingData before the base handling
                // runs, so consumers never see the previous scan's tracking data.
                _acquisitionData.TrackingData = new TrackingData();
                base.OnPatternAcquireComplete(sender, e);
            }
        }

        #endregion eof AcquisitionTracker Event Outputs

        #region LSOTracker Event Outputs
        /// <summary>
        /// Tracker log messages are written at Warning when they carry an exception, with the
        /// exception text appended, and at Info otherwise.
        /// </summary>
        void _tracker_LogEvent(object sender, SYLELIN.SDOCT.CorecoTracking.LogMessageEventArg e)
        {
            if (e.Exception != null)
            {
                Logger.Log(this, LogEntryType.Warning, " ERROR LSLO Tracking", e.Message + "\n\r" + e.Exception);
            }
            else
            {
                Logger.Log(this, LogEntryType.Info, "LSLO Tracking", e.Message);
            }
        }

        /// <summary>
        /// Turns the tracker's three transformations into engine transformations: current to
        /// reference, repeat to reference, and the current galvo settings. The conversion runs only
        /// when someone is subscribed.
        /// </summary>
        void OnTrackerFundusEyeMovement(object sender, SYLELIN.SDOCT.CorecoTracking.FundusTransformations e)
        {
            if (TrackingFundusEyeMovement != null)
            {
                TrackingTransformationsEventArgs eventArgs = new TrackingTransformationsEventArgs();
                eventArgs.FundusTransformation = new TrackingTransformation(e.CurrentToReference.XOffsetMm,
                                                                            e.CurrentToReference.YOffsetMm,
                                                                            e.CurrentToReference.RotationDegrees,
                                                                            e.CurrentToReference.CenterOfRotationXMm,
                                                                            e.CurrentToReference.CenterOfRotationYMm);
                eventArgs.RepeatFundusTransformation = new TrackingTransformation(e.RepeatToReference.XOffsetMm,
                                                                                  e.RepeatToReference.YOffsetMm,
                                                                                  e.RepeatToReference.RotationDegrees,
                                                                                  e.RepeatToReference.CenterOfRotationXMm,
                                                                                  e.RepeatToReference.CenterOfRotationYMm);
                eventArgs.CurrentGalvoSettings = new TrackingTransformation(e.CurrentGalvoSettings.XOffsetMm,
                                                                            e.CurrentGalvoSettings.YOffsetMm,
                                                                            e.CurrentGalvoSettings.RotationDegrees,
                                                                            e.CurrentGalvoSettings.CenterOfRotationXMm,
                                                                            e.CurrentGalvoSettings.CenterOfRotationYMm);

                TrackingFundusEyeMovement(this, eventArgs);
            }
        }
        
        void OnTrackerFrameQualityFactorAvailable(object sender, SYLELIN.SDOCT.CorecoTracking.FrameQualityFactor e)
        {
            if (TrackingFrameQualityReady != null)
            {
                // The frame quality is scaled by 1/10 to the same range as FundusQuality. For
                // example, 64 becomes 6.4.
                var frameQuality = e.FrameQuality / 10.0d;
                TrackingFrameQualityReady(this, new TrackingFrameQualityEventArgs(frameQuality));
            }
        }

        /// <summary>
        /// Forwards each processed image as a tracking status with its completion percentage. While
        /// Z tracking is off, it also sends a Z status of good with 0 percent, so Z-status
        /// subscribers get an update with every image.
        /// </summary>
        void OnTrackerImageProcessed(object sender, SYLELIN.SDOCT.CorecoTracking.ImageQualityEventArgs e)
        {
            if (TrackingStatusReady != null)
            {
                TrackingStatusReady(this, new TrackingStatusEventArgs(e.Good, e.ScanCompletePercent));
            }

            if (!_tracker.EnableZTracking && TrackingZStatusReady != null)
            {
                TrackingZStatusReady(this, new TrackingStatusEventArgs(true, 0));
            }

        }

        /// <summary>
        /// Forwards real Z status from the tracker. This fires only when the tracker reports Z
        /// status, and the completion percentage is always 0.
        /// </summary>
        void OnTrackerZStatusReady(object sender, SYLELIN.SDOCT.CorecoTracking.ZStatus e)
        {
            if (TrackingZStatusReady != null)
            {
                TrackingZStatusReady(this, new TrackingStatusEventArgs(e.Good, 0));
            }
        }
        #endregion LSOTracker Event Outputs

        #region Helper Methods

        /// <summary>
        /// Reads the offsets currently set on the OCT camera and applies them through the engine
        /// controller that the manager holds. For this class, that also updates the tracker, since
        /// repeat tracking is already off when RepeatTrackingOff calls this.
        /// </summary>
        void SetOctEngineScanPatternToCurrentOctCameraOffsets()
        {
            double xOffsetMm;
            double yOffsetMm;
            ((IDiagnosticsController)OctManager.OctEngineController).CameraController.OctCamera.GetPatternOffsetMM(out xOffsetMm, out yOffsetMm);
            
            OctManager.OctEngineController.SetScanPatternOffsets(xOffsetMm, yOffsetMm);
        }

        /// <summary>
        /// Builds an array of the same length with null entries kept in place, so the index of each
        /// fixation entry stays the same. The input array must not be null, because its Length is
        /// read first.
        /// </summary>
        static Core.TrackingTransformation[] ConvertCorecoTrackingTrasnformation( SYLELIN.SDOCT.CorecoTracking.TrackingTransformation[] corecoTransformations )
        {
            int i = 0;

            var trackingTransformations = new Core.TrackingTransformation[corecoTransformations.Length];
            foreach (var t in corecoTransformations)
            {
                if (t == null)
                {
                    trackingTransformations[i] = null;
                }
                else
                {
                    trackingTransformations[i] = new TrackingTransformation(t.XOffsetMm, t.YOffsetMm, t.RotationDegrees, t.CenterOfRotationXMm, t.CenterOfRotationYMm);
                }
                ++i;
            }

            return trackingTransformations;
        }

        #endregion Helper Methods

        #region Tracking Settings

        /// <summary>
        /// Only the setter is overridden, so reads come from the base. A new value is stored in the
        /// base and also sent to the tracker if it exists; before Initialize, the tracker gets the
        /// stored value when it is created.
        /// </summary>
        public override float TrackingRescanErrorThreshold
        {
            set
            {
                base.TrackingRescanErrorThreshold = value;

                if ( _tracker != null )
                {
                    _tracker.UpdateTrackingRescanErrorThreshold(value);
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the tracker event handlers before the base is disposed, and skips this when
        /// Initialize never created the tracker.
        /// </summary>
        public override void Dispose()
        {
            // disable events (the tracker exists only after Initialize)

            if (_tracker != null) RegisterEvents(false);

            base.Dispose();
        }

        #endregion IDisposable Members
    }
}
