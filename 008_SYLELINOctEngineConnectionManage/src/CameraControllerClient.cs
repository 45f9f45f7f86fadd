/*
 * Exposes the camera controller to clients over a ClientSession. The base constructor registers it
 * as the CameraController instance. The constructor then builds one fundus camera client and one
 * OCT camera client, which the two camera properties return unchanged. The version, serial-number
 * and frame-rate properties each make a fresh call through the session's `OctCameraProxyWrapper`,
 * with nothing cached.
 */
#pragma warning disable 1591
using System;

using SYLELIN.OctEngine.Core;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.SDOCT.CorecoBridge;
using System.Diagnostics;

namespace SYLELIN.OctEngine.ConnectionManager
{
    /// <summary>
    /// The Camera Controller controls and processes the Coreco Imaging Cameras
    /// </summary>
    public class CameraControllerClient : BaseClientInstance, ICameraController
    {
        /// <summary>
        /// Both camera clients are created once in InitialzieInstances and never replaced, so
        /// callers always get the same objects.
        /// </summary>
        FundusCameraClient _fundusCamera;
        OctCameraClient _octCamera;

        public CameraControllerClient(ClientSession clientSession)
            : base(clientSession, InstanceType.CameraController)
        {
            // Runs after the base constructor has set and registered the session, so ClientSession
            // is available when the camera clients are built.
            InitialzieInstances();
        }
        /// <summary>
        /// Fixed at 0, so ProcessEventLogEntry in the base class only forwards CameraController
        /// events whose InstanceId is 0.
        /// </summary>
        internal override int InstanceId { get { return 0; } }

        protected override void OnInstanceEvent(EventRecord eventRecord) 
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public CorecoCalibration CalibrationValues
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each read is a separate remote call, even though it is a camera-controller property
        /// routed through the OCT camera proxy wrapper.
        /// </summary>
        public string CameraDriverVersion { get { return this.ClientSession.OctCameraProxyWrapper.GetCameraDriverVersion(); } }

        public string CameraFpgaVersion { get { return this.ClientSession.OctCameraProxyWrapper.CameraFpgaVersion(); } }

        public string CameraSerialNumber { get { return this.ClientSession.OctCameraProxyWrapper.CameraSerialNumber(); } }
        public void Dispose()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public void Enable()
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public IFundusCamera FundusCamera
        {
            get
            {
                return _fundusCamera;
            }
        }
        private void InitialzieInstances()
        {
            _fundusCamera = new FundusCameraClient(this.ClientSession);
            _octCamera = new OctCameraClient(this.ClientSession);
        }

        public void Initialize(OctEngineConfiguration octConfig)
        {
            Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public IOctCamera OctCamera
        {
            get
            {
                return _octCamera;
            }
        }

        public CorecoBoardParameters SystemParameters
        {
            get
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }


        public string CameraApiVersion { get { return this.ClientSession.OctCameraProxyWrapper.CameraApiVersion(); } }

        public int DisplayEveryNthFrame { get { return this.ClientSession.OctCameraProxyWrapper.DisplayEveryNthFrame(); } }

        public string SaperaVersion { get { return this.ClientSession.OctCameraProxyWrapper.SaperaVersion(); } }
    
    }
}
#pragma warning restore 1591
