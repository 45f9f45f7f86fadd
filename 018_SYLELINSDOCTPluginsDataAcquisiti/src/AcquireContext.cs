/*
 * Holds the state of one scan: the iris frame and the eye detected at the start, the eye and lens
 * recorded at completion, the lens position, a tracking flag and a cancel flag. A caller builds
 * one of the two subclasses, calls SetupUI to disable scan selection during the scan, and later
 * calls RestoreUI to enable it again. Both calls act on the UI object passed to the constructor.
 * The normal variant forwards user messages to its manual control operation and disposes of that
 * operation on completion. The tracking variant also disables the navigation bar during the scan
 * and enables it again afterwards.
 */
using System;

namespace SYLELIN.SDOCT.Plugins.DataAcquisition
{
    #region AcquireContext
    internal class AcquireContext
    {
        private SYLELIN.SDOCT.Common.InfoModel.EyeSite _initialDetectedEye;
        private SYLELIN.SDOCT.Common.InfoModel.EyeSite _completionDetectedEye;
        private SYLELIN.SDOCT.Common.InfoModel.ExternalLens _completionDetectedLens;
        private SYLELIN.SDOCT.Acquisition.InfoModel.IrisImageFrame _irisFrame;
        private bool _canceled;
        private IAcquisitionUI _ui;

        /// <summary>
        /// The constructor is protected, so only subclasses can create a context. The completion
        /// eye and lens stay Undefined until SetCompletionInfo is called.
        /// </summary>
        protected AcquireContext(IAcquisitionUI ui, SYLELIN.SDOCT.Acquisition.InfoModel.IrisImageFrame irisFrame, SYLELIN.SDOCT.Common.InfoModel.EyeSite initialDetectedEye)
        {
            _ui = ui;
            _initialDetectedEye = initialDetectedEye;
            _completionDetectedEye = SYLELIN.SDOCT.Common.InfoModel.EyeSite.Undefined;
            _completionDetectedLens = SYLELIN.SDOCT.Common.InfoModel.ExternalLens.Undefined;
            _irisFrame = irisFrame;
        }
        public SYLELIN.SDOCT.Common.InfoModel.EyeSite InitialDetectedEye
        {
            get { return _initialDetectedEye; }
        }

        public SYLELIN.SDOCT.Common.InfoModel.EyeSite CompletionDetectedEye
        {
            get { return _completionDetectedEye; }
        }

        public SYLELIN.SDOCT.Common.InfoModel.ExternalLens CompletionDetectedLens
        {
            get { return _completionDetectedLens; }
        }

        public SYLELIN.SDOCT.Acquisition.InfoModel.IrisImageFrame IrisFrame
        {
            get { return _irisFrame; }
        }

        public float OcularLensPos { get; set; }
        public bool Canceled
        {
            get { return _canceled; }
        }

        /// <summary>
        /// Nothing in this class clears the flag, so once a context is canceled it stays canceled.
        /// </summary>
        public void Cancel()
        {
            _canceled = true;
        }

        /// <summary>
        /// Both values are overwritten on every call, so a later call replaces the result of an
        /// earlier one.
        /// </summary>
        public void SetCompletionInfo(SYLELIN.SDOCT.Common.InfoModel.EyeSite detectedEyeSite, SYLELIN.SDOCT.Common.InfoModel.ExternalLens detectedLens)
        {
            _completionDetectedEye = detectedEyeSite;
            _completionDetectedLens = detectedLens;
        }

        /// <summary>
        /// The base version does nothing, so messages are dropped unless a subclass overrides this
        /// method.
        /// </summary>
        public virtual void SetUserMessage(System.String message)
        {
        }

        public virtual void CompleteAndDispose()
        {
        }

        /// <summary>
        /// The public method calls the virtual overload, so any steps a subclass adds run as well;
        /// RestoreUI dispatches the same way to undo them.
        /// </summary>
        public void SetupUI()
        {
            SetupUI(_ui);
        }

        public void RestoreUI()
        {
            RestoreUI(_ui);
        }

        public bool ScanStartedWithTracking { get; set; }

        protected virtual void SetupUI(IAcquisitionUI ui)
        {
            ui.EnableScanSelection(false);
        }

        protected virtual void RestoreUI(IAcquisitionUI ui)
        {
            ui.EnableScanSelection(true);
        }
    }
    #endregion AcquireContext

    #region NormalAcquisitionContext
    internal class NormalAcquisitionContext : AcquireContext
    {
        private ManualControlOperation _manualControlOperation;

        public NormalAcquisitionContext(IAcquisitionUI ui, ManualControlOperation manualControlOperation, SYLELIN.SDOCT.Acquisition.InfoModel.IrisImageFrame irisFrame, SYLELIN.SDOCT.Common.InfoModel.EyeSite initialEye)
            : base(ui, irisFrame, initialEye)
        {
            _manualControlOperation = manualControlOperation;
        }
        public override void SetUserMessage(System.String message)
        {
            // With no manual control operation, the message is silently ignored.
            if (_manualControlOperation != null)
            {
                _manualControlOperation.SetUserMessage(message);
            }
        }
        public override void CompleteAndDispose()
        {
            base.CompleteAndDispose();
            if (_manualControlOperation != null)
            {
                // The field is passed by ref so the static method can replace it. The null check
                // skips the call when no operation was supplied.
                ManualControlOperation.CompleteAndDispose(ref _manualControlOperation);
            }
        }
    }
    #endregion NormalAcquisitionContext

    #region TrackingAcquisitionContext
    internal class TrackingAcquisitionContext : AcquireContext
    {
        private AcquisitionDisplayState _displayState;

        public TrackingAcquisitionContext(IAcquisitionUI ui, AcquisitionDisplayState displayState, SYLELIN.SDOCT.Acquisition.InfoModel.IrisImageFrame irisFrame, SYLELIN.SDOCT.Common.InfoModel.EyeSite initialEye)
            : base(ui, irisFrame, initialEye)
        {
            _displayState = displayState;
        }

        public override void CompleteAndDispose()
        {
            base.CompleteAndDispose();
        }

        protected override void SetupUI(IAcquisitionUI ui)
        {
            base.SetupUI(ui);

            // The base step runs first, so scan selection is disabled before the navigation bar.
            // RestoreUI enables them again in the same order.
            ui.EnableNavigationBar(false);
        }

        protected override void RestoreUI(IAcquisitionUI ui)
        {
            base.RestoreUI(ui);
            ui.EnableNavigationBar(true);
        }
    }
    #endregion TrackingAcquisitionContext
}
