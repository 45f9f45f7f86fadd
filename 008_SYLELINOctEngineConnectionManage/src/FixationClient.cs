/*
 * Implements the firmware bridge Fixation abstraction on top of a ClientSession. Only the
 * FixationFOVScaleX and FixationFOVScaleY getters return data, and each read goes to the session's
 * AcquisitionControllerProxyWrapper with nothing cached. Every other getter and every setter calls
 * Helpers.NotImplemented with this instance and the current accessor's name, then throws
 * NotImplementedException.
 */
using SYLELIN.SDOCT.FirmwareBridge;
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;
using System;
using System.Diagnostics;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class FixationClient : Fixation
    {
        /// <summary>
        /// The FOV getters reach the acquisition controller through this session, so it must be
        /// non-null before either getter is read.
        /// </summary>
        private ClientSession _clientSession;

        /// <summary>
        /// Stores the session without validation; a null session only surfaces as a
        /// NullReferenceException when a FOV getter dereferences it.
        /// </summary>
        public FixationClient(ClientSession clientSession)
        {
            _clientSession = clientSession;
        }

        public override int? BacklightIntensityOff
        {
            get
            {
                // new StackFrame() describes the accessor currently running, so GetMethod().Name
                // yields a name such as get_BacklightIntensityOff that identifies the unsupported
                // member to Helpers.NotImplemented.
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                // Callers get an exception rather than a null value, so code that probes this
                // property must be ready to catch NotImplementedException.
                throw new NotImplementedException();
            }
            set
            {
                // For a setter the reported name takes the form set_BacklightIntensityOff, and the
                // assigned value is never stored.
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override int? BacklightIntensityOn
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override int? BlinkPeriodMillisec
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The chin coordination and chin-to-pixel scale properties follow the same pattern and
        /// throw on both read and write.
        /// </summary>
        public override float? ChinFixCoordinationVelocity
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override float? ChinXMillimeterPerFixationXPixel
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override float? ChinYMillimeterPerFixationYPixel
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Reading either display dimension throws as well, so FOV scale is the only geometry this
        /// class reports.
        /// </summary>
        public override int? FixationDisplayHeightPixels
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override int? FixationDisplayWidthPixels
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override float? FixationFOVScaleX
        {
            get
            {
                // The nullable result from the wrapper is returned unchanged, so a null from the
                // acquisition controller reaches the caller as null.
                return _clientSession.AcquisitionControllerProxyWrapper.GetFixationFOVScaleX();
            }
            set
            {
                // FOV scale is read-only here: an assignment throws instead of being forwarded to
                // the acquisition controller.
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override float? FixationFOVScaleY
        {
            get
            {
                // Takes the same path as FixationFOVScaleX but uses the Y accessor of the wrapper.
                return _clientSession.AcquisitionControllerProxyWrapper.GetFixationFOVScaleY();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The slew step size and slew velocity settings throw on both read and write.
        /// </summary>
        public override int? SlewStepSizePixelsPerStep
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override int? SlewVelocityMillisecPerStep
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
    }
}
