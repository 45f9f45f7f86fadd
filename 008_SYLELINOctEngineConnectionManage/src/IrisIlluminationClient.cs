/*
 * Exposes the iris illumination device to client code by turning each property read and
 * SetIntensity into a call on the client session's IrisIlluminationProxyWrapper. Nothing is cached
 * locally, so every read is a fresh remote query.
 */
using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class IrisIlluminationClient : BaseClientInstance, IIrisIllumination
    {
        public IrisIlluminationClient(ClientSession _clientSession) : base(_clientSession, InstanceType.IrisIllumination)
        {
        }

        /// <summary>
        /// Always 0; the proxy calls in this class take no instance id.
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
            throw new NotImplementedException();
        }

        // Accessors
        #region Accessors

        public int CurrentIntensity
        {
            // Two reads in a row may return different values, because each read asks the service
            // again.
            get
            {
                return this.ClientSession.IrisIlluminationProxyWrapper.GetCurrentIntensity();
            }
        }

        public int IntensitySetpoint
        {
            get
            {
                return this.ClientSession.IrisIlluminationProxyWrapper.GetIntensitySetpoint();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.ClientSession.IrisIlluminationProxyWrapper.GetIsEnabled();
            }
            set
            {
                Helpers.NotImplemented(this, new StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The maximum and minimum intensity are each read with a separate call; they are not
        /// fetched together.
        /// </summary>
        public int MaximumIntensity
        {
            get
            {
                return this.ClientSession.IrisIlluminationProxyWrapper.GetMaximumIntensity();
            }
        }

        public int MinimumIntensity
        {
            get
            {
                return this.ClientSession.IrisIlluminationProxyWrapper.GetMinimumIntensity();
            }
        }

        #endregion Accessors

        /// <summary>
        /// The value is passed on as given; it is not checked here against MinimumIntensity or
        /// MaximumIntensity.
        /// </summary>
        public void SetIntensity(int value)
        {
            this.ClientSession.IrisIlluminationProxyWrapper.SetIntensity(value);
        }
    }
}
