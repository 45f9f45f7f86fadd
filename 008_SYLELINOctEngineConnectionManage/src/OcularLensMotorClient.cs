/*
 * Exposes an ocular lens motor through a client session: every member forwards to
 * ClientSession.MotorProxyWrapper with the _instanceId held by the base MotorClient, so each read
 * or command makes its own proxy call and nothing is cached here.
 */
using System;
using System.Diagnostics;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.ConnectionManager
{
    internal class OcularLensMotorClient : MotorClient, IOcularLensMotor
    {
        /// <summary>
        /// Hands the session and instance id to MotorClient, which supplies them to every later
        /// proxy call.
        /// </summary>
        internal OcularLensMotorClient( ClientSession clientSession, MotorInstanceId instanceId )
            : base( clientSession, instanceId )
        {
        }

        /// <summary>
        /// The offset is passed along unchanged with the homing request, with no range check in
        /// this class.
        /// </summary>
        public void DoHomingSequence( int offsetPositionAfterHome )
        {
            ClientSession.MotorProxyWrapper.DoHomingSequence( _instanceId, offsetPositionAfterHome );
        }

        public float GetPositionDiopters()
        {
            return ClientSession.MotorProxyWrapper.GetPositionDiopters( _instanceId );
        }

        /// <summary>
        /// Read through a separate proxy call from GetPositionDiopters, so the two values come from
        /// two distinct requests.
        /// </summary>
        public float GetPositionDioptersSetpoint()
        {
            return ClientSession.MotorProxyWrapper.GetPositionDioptersSetpoint( _instanceId );
        }

        public bool LockEnable
        {
            get
            {
                return ClientSession.MotorProxyWrapper.GetLockEnable( _instanceId );
            }
            set
            {
                Helpers.NotImplemented( this, new StackFrame().GetMethod().Name );
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This limit and MinimumDiopters are fetched again on every read, and SetPositionDiopters
        /// does not compare against them.
        /// </summary>
        public float MaximumDiopters
        {
            get
            {
                return ClientSession.MotorProxyWrapper.GetMaximumDiopters( _instanceId );
            }
        }

        public float MinimumDiopters
        {
            get
            {
                return ClientSession.MotorProxyWrapper.GetMinimumDiopters( _instanceId );
            }
        }

        /// <summary>
        /// The requested diopters are forwarded as given, with no clamping applied here.
        /// </summary>
        public void SetPositionDiopters( float diopters )
        {
            ClientSession.MotorProxyWrapper.SetPositionDiopters( _instanceId, diopters );
        }
    }
}
