/*
 * Adapts the ISld device interface to remote calls. Each property read and each method forwards to
 * ClientSession.SldProxyWrapper with the instance id given at construction, and nothing is cached
 * here. OnInstanceEvent calls Helpers.NotImplemented and then throws NotImplementedException.
 */
using System;
using System.Diagnostics;

using SYLELIN.OctEngine.Core.Devices;

using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    class SldClient : BaseClientInstance, ISld
    {
        SldInstanceId _instanceId;

        public SldClient(ClientSession _clientSession,
                           SldInstanceId instanceId)
            : base(_clientSession, InstanceType.Sld)
        {
            // The base receives InstanceType.Sld, and this id is passed with every wrapper call.
            _instanceId = instanceId;
        }

        internal override int InstanceId
        {
            // Exposes the enum id to the base class as its underlying integer value.
            get { return (int)_instanceId; }
        }

        protected override void OnInstanceEvent(EventRecord eventRecord)
        {
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public double CurrentActual
        {
            get { return ClientSession.SldProxyWrapper.GetCurrentActual(_instanceId); }
        }

        public double CurrentSetPoint
        {
            get { return ClientSession.SldProxyWrapper.GetCurrentSetpoint(_instanceId); }
        }

        public bool Enable
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetEnable(_instanceId);
            }
            set
            {
                // The value goes straight to the wrapper's SetEnable. The getter asks again rather
                // than returning the last value set.
                ClientSession.SldProxyWrapper.SetEnable(_instanceId, value);
            }
        }

        public bool IsSafetyDisableJumperRemoved
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetIsSafetyDisableJumperRemoved(_instanceId);
            }
        }

        public void Off()
        {
            ClientSession.SldProxyWrapper.Off(_instanceId);
        }

        public void On()
        {
            // On maps to the wrapper's OnRemote, while Off maps to the wrapper's method of the
            // same name.
            ClientSession.SldProxyWrapper.OnRemote(_instanceId);
        }

        public double Power
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetPower(_instanceId);
            }
        }

        public void SetCurrent(double current)
        {
            // The current is passed through unchanged; no range check is made here.
            ClientSession.SldProxyWrapper.SetCurrent(_instanceId, current);
        }

        public bool SldOff
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetSldOff(_instanceId);
            }
        }

        public bool SldSafe
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetSldSafe(_instanceId);
            }
        }

        public double Temperature
        {
            get
            {
                return ClientSession.SldProxyWrapper.GetTemperature(_instanceId);
            }
        }
    }
}
