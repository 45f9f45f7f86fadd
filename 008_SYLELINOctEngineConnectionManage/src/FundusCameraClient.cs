/*
 * Connects the client side of a fundus camera to a server session. The base class is given the
 * session and InstanceType.FundusCamera. The constructor then creates an SldClient bound to the
 * same session and to SldInstanceId.FundusCameraSld. That SldClient is kept for the life of the
 * object and handed out through Sld, so callers reach the fundus camera's SLD through this object
 * and don't build a client of their own. InstanceId is fixed at 0 for every fundus camera client.
 */
using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Services;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class FundusCameraClient : BaseClientInstance, IFundusCamera
    {
        /// <summary>
        /// Assigned once, in the constructor through InitialzieInstances, and never replaced. Sld
        /// therefore returns the same SldClient for the whole life of this object.
        /// </summary>
        private SldClient _sld;


        /// <summary>
        /// The base constructor runs before InitialzieInstances, so anything it sets up for
        /// ClientSession is in place when the SLD client is built.
        /// </summary>
        public FundusCameraClient(ClientSession clientSession)
            : base(clientSession, InstanceType.FundusCamera)
        {
            InitialzieInstances();
        }

        /// <summary>
        /// Fixed at 0 whatever the session is. ImageSettingsClient is different: it derives its id
        /// by casting its instance enum.
        /// </summary>
        internal override int InstanceId
        {
            get
            {
                return 0;
            }
        }

        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public void Initialize(string cameraConfigFile, string galvoFile)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public FrameData LastAcquiredFundusImage()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public double ScanHeightMm
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public double ScanWidthMm
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public void Acquire()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public event EventHandler<AcquisitionErrorEventArgs> AcquisitionError
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public void Dispose()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public event EventHandler<AcquiredImageEventArgs> ImageAcquired
        {
            add
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
            remove
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public bool IsAcquiring
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public bool IsEnabled
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public bool IsSupported
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public void Reset()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Exposes the SldClient typed as ISld. The constructor always assigns it, so it is set
        /// from construction on.
        /// </summary>
        public ISld Sld
        {
            get { return _sld; }
        }

        public void Start()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        public void Stop()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called only from the constructor. Passing SldInstanceId.FundusCameraSld ties this SLD
        /// client to that SLD instance id within the same session.
        /// </summary>
        private void InitialzieInstances()
        {
            _sld = new SldClient(this.ClientSession, SldInstanceId.FundusCameraSld);

        }

        public int FrameHeight
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public int FrameWidth
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public double ScanHeightDegrees
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        public double ScanWidthDegrees
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotSupportedException();
            }
        }

        bool ICamera.Stop()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotSupportedException();
        }
    }
}
