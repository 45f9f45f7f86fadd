/*
 * Republishes the acquisition controller's high-definition processing-complete notification as
 * this class's own evImageProcessingCompleted event, mapping the controller's status onto
 * ImageProcessingResult. A cancel request starts a one-shot 20-second timer and then asks the
 * controller to cancel. Both the controller's completion and the timer's expiry disable the timer
 * before raising the event, and the timer reports CancelTimedOut. Status polls the controller's
 * current ready flag through the same mapping. The constructor subscribes to both sources, and
 * Dispose, Close or the finalizer unsubscribes and releases the timer.
 */
using System;
using System.Timers;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.Utility.Logging;
// The engine's controller as 008 gives it (in process or over WCF), not the engine's own OctManager.
using OctManager = SYLELIN.OctEngine.ConnectionManager.OctManager;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace SYLELIN.SDOCT.Plugins.ScanReview.Internal
{

    /////////////////////////////////////////////////////////////////////
    //  class : ScanProcessor : IDisposable - public 
    //
    //  The following class receives events from the arc core controller,
    //  processes those events (including canceling image processing) 
    //  and raises its own event indicateing image processing status.
    /////////////////////////////////////////////////////////////////////

    public class ScanProcessor : IDisposable { // class public ScanProcessor : IDisposable

        // private members
        private Timer                       _cancelationTimer;
        /// <summary>
        /// Also serves as the disposal marker: Dispose sets it to null, so a non-null value means
        /// the subscriptions and timer are still live.
        /// </summary>
        private IAcquisitionController      _controller;

        // How long we wait for cancelation before giving up.
        // 20 seconds should be plenty - may need to tune this.
        private const int                   kCancelationTimerDuration = 20000;

        ///////////////////////////////////////////////////////////////////////
        //  ImageProcessingCompletedFx - Public      
        ///////////////////////////////////////////////////////////////////////
        public  event ImageProcessingCompletedFx     evImageProcessingCompleted;

        #region Scanprocessor constructor and destructor


        ///////////////////////////////////////////////////////////////////////
        //  ScanProcessor - Default Constructor - Public
        ///////////////////////////////////////////////////////////////////////
        public ScanProcessor() { // ctor ScanProcessor
            // The controller is captured once, and every subscription, cancel request and Status
            // read goes to this same instance.
            _controller = OctManager.OctEngineController;
            // The timer is created idle; its interval and one-shot mode are only set when
            // CancelProcessing starts it.
            _cancelationTimer = new Timer();
            // Subscription must follow both assignments, because RegisterEvents dereferences both
            // _controller and _cancelationTimer.
            RegisterEvents( true );
        }   // ctor ScanProcessor

        ///////////////////////////////////////////////////////////////////////
        // ScanProcessor - Destructor - Public
        ///////////////////////////////////////////////////////////////////////
        ~ScanProcessor() {
            // The finalizer runs the same cleanup; passing false only skips GC.SuppressFinalize.
            Dispose( false );
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        //  Status - read only property - Public
        ///////////////////////////////////////////////////////////////////////
        public ImageProcessingResult Status {
            get {
                // Reads the flag at call time instead of waiting for the event, so it reflects
                // whatever state the controller holds right now.
                return Transform( _controller.AcquisitionData.OctData.EnhancedRasterScanDataReady );
            }
        }

        #region IDispose methods

        ///////////////////////////////////////////////////////////////////////
        //  void Dispose( bool disposing ) - Protected              
        //
        //      disposing = false   - input  - internal use only  
        ///////////////////////////////////////////////////////////////////////
        protected virtual void Dispose( bool disposing ) {
            if ( disposing ) {
                // After explicit disposal the finalizer is suppressed, so cleanup does not run a
                // second time from the finalizer thread.
                GC.SuppressFinalize( this );
            }
            // A second Dispose or Close finds _controller null and does nothing, so repeated
            // disposal is harmless.
            if ( _controller != null ) {
                // Handlers are removed before the fields are nulled, because RegisterEvents needs
                // both references.
                RegisterEvents( false );
                // Stops any pending cancel timeout before the timer is released.
                _cancelationTimer.Enabled = false;
                _cancelationTimer.Dispose();
                _cancelationTimer = null;
                _controller = null;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        //  void Close() - Public              
        ///////////////////////////////////////////////////////////////////////
        public void Close() {
            // Close is only another name for Dispose and takes the same path, including finalizer
            // suppression.
            Dispose();
        }

        ///////////////////////////////////////////////////////////////////////
        //  void Dispose() - Public              
        ///////////////////////////////////////////////////////////////////////
        public void Dispose() {
            Dispose( true );
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        //  void RegisterEvents() - private              
        ///////////////////////////////////////////////////////////////////////
        private void RegisterEvents( bool register ) {
            if ( register ) {
                // HighDefinitionProcessingComplete is the only controller event this class listens
                // to.
                _controller.HighDefinitionProcessingComplete += new EventHandler<ProcessingCompleteEventArgs>( _controller_processingComplete );
                _cancelationTimer.Elapsed += new ElapsedEventHandler( _cancelationTimer_Elapsed );
            } else {
                // Removal with a freshly created delegate still works, because delegate equality
                // compares the target object and the method, not the delegate instance.
                _controller.HighDefinitionProcessingComplete -= new EventHandler<ProcessingCompleteEventArgs>( _controller_processingComplete );
                _cancelationTimer.Elapsed -= new ElapsedEventHandler( _cancelationTimer_Elapsed );
            }
        } // void RegisterEvents

        ///////////////////////////////////////////////////////////////////////
        //  _cancelationTimer_Elapsed - cancelation was not confirmed in time
        ///////////////////////////////////////////////////////////////////////
        private void _cancelationTimer_Elapsed( object sender, ElapsedEventArgs e ) {
            // AutoReset is already false, but the timer is also disabled here, so Enabled stays a
            // true record of whether a timeout is pending.
            _cancelationTimer.Enabled = false;
            // The controller never answered, so there is no exception to pass, and the algorithm
            // version is reported as 0.
            OnImageProcessingCompleted( new ImageProcessingCompletedEventArgs( ImageProcessingResult.CancelTimedOut, null, 0 ) );
        } // private void _cancelationTimer_Elapsed

        ///////////////////////////////////////////////////////////////////////
        //  void _controller_processingComplete( object sender, e.ProcessingCompleteEventArgs )  
        //
        //      object sender               - input
        //      ProcessingCompleteEventArgs e - input 
        //                                                
        //  Handle event from core layer and raise own event.                                              
        ///////////////////////////////////////////////////////////////////////
        private void _controller_processingComplete( object sender, ProcessingCompleteEventArgs e ) {
            // A completion that arrives within the timeout stops the pending timer, so no
            // CancelTimedOut follows it. When no cancel is pending, this does nothing.
            _cancelationTimer.Enabled = false;
            ImageProcessingResult retval = Transform( e.Status );
            // The controller's exception and algorithm version pass through unchanged alongside
            // the mapped status.
            OnImageProcessingCompleted( new ImageProcessingCompletedEventArgs( retval, e.Exception, e.AlgorithmVersion ) );
        } // private void _controller_processingComplete

        ///////////////////////////////////////////////////////////////////////
        //  void OnImageProcessingCompleted( ImageProcessingCompleted e )  
        //  
        //      ImageProcessingCompleted e - input  
        //      
        //  Raises image processing completed event from data                         
        ///////////////////////////////////////////////////////////////////////
        protected virtual void OnImageProcessingCompleted( ImageProcessingCompletedEventArgs e ) {
            Logger.Log.DebugFormat( "Enter({0})", e.Status );
            // With no subscribers, raising the event is a no-op apart from the debug logging.
            if ( evImageProcessingCompleted != null ) {
                evImageProcessingCompleted( this, e );
            }
            Logger.Log.Debug( "Exit" );

        } // protected virtual void OnImageProcessingCompleted

        
        ///////////////////////////////////////////////////////////////////////
        //  void CancelProcessing() - Public  
        //  
        //      Cancel image processing. 
        //      This is a request that can not be completed at the
        //          same time 
        ///////////////////////////////////////////////////////////////////////
        public void CancelProcessing() {
            Logger.Log.Debug( "Enter" );
            // The interval is 20000 ms, so a cancel with no confirmation within 20 seconds yields
            // CancelTimedOut.
            _cancelationTimer.Interval = kCancelationTimerDuration;
            // One-shot mode means Elapsed fires at most once per cancel request.
            _cancelationTimer.AutoReset = false;
            // The timer starts before the cancel request, so even a completion raised during
            // CancelHDProcessing finds a running timer to disable.
            _cancelationTimer.Enabled = true;
            // The controller's completion event, not this call, confirms the cancel; the timer is
            // the fallback when that event never arrives.
            _controller.CancelHDProcessing();
            Logger.Log.Debug( "Exit" );

        } // public void CancelProcessing
        
        
        ///////////////////////////////////////////////////////////////////////
        //  ImageProcessingResult Transform( ProcessingCompleteStatus status )            
        //
        //      ProcessingCompleteStatus status   - input
        //                                                  
        //  Transform input into Image Processing Result                                              
        ///////////////////////////////////////////////////////////////////////
        private static ImageProcessingResult Transform( ProcessingCompleteStatus status ) {
            // Failed is the default, so any status not listed below, such as a value added later,
            // maps to Failed.
            ImageProcessingResult retval = ImageProcessingResult.Failed;
            // Each listed status maps to the same-named result; for example, Canceled maps to
            // Canceled. CancelTimedOut is never produced here, only by the timer handler.
            switch ( status ) {
            case ProcessingCompleteStatus.Failed:
                retval = ImageProcessingResult.Failed;
                break;
            case ProcessingCompleteStatus.None:
                retval = ImageProcessingResult.None;
                break;
            case ProcessingCompleteStatus.Canceled:
                retval = ImageProcessingResult.Canceled;
                break;
            case  ProcessingCompleteStatus.Success:
                retval = ImageProcessingResult.Success;
                break;
            }
            return retval;
        } // private static ImageProcessingResult Transform

    } // class public ScanProcessor : IDisposable
}
