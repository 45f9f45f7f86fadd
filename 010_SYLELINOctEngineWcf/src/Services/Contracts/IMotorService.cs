/*
 * Declares a WCF contract for the motors. Every operation takes a MotorInstanceId that picks which
 * motor is meant. Positions travel as int counts with default, minimum and maximum, and some
 * motors also expose float diopter values and an in/out lens position. Moves can be absolute,
 * stepped or jogged, and callers can poll their state or block on WaitForMoveComplete. Event
 * subscriptions are keyed by session id, motor and event type.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using System.Xml.Serialization;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IMotorService
    {        
        [OperationContract]
        void FindHome(MotorInstanceId instanceId);

        [OperationContract]
        int GetDefault(MotorInstanceId instanceId);

        [OperationContract]
        int GetMaximum(MotorInstanceId instanceId);

        [OperationContract]
        int GetMinimum(MotorInstanceId instanceId);

        /// <summary>
        /// GetPosition and GetPositionSetpoint read separately, so the actual position can lag the
        /// setpoint during a move.
        /// </summary>
        [OperationContract]
        int GetPosition(MotorInstanceId instanceId);

        [OperationContract]
        int GetPositionSetpoint(MotorInstanceId instanceId);

        /// <summary>
        /// The step amount is an int count passed separately from the direction, which is chosen by
        /// calling Minus or Plus.
        /// </summary>
        [OperationContract]
        void IncrementMinus(MotorInstanceId instanceId, int stepAmount);

        [OperationContract]
        void IncrementPlus(MotorInstanceId instanceId, int stepAmount);

        [OperationContract]
        void JogMinus(MotorInstanceId instanceId);

        [OperationContract]
        void JogPlus(MotorInstanceId instanceId);

        [OperationContract]
        void SetPosition(MotorInstanceId instanceId, int pos);

        [OperationContract]
        void StopRemote(MotorInstanceId instanceId);

        /// <summary>
        /// Returns a bool and takes a timeout in milliseconds. Under WCF's default request-reply,
        /// the client call stays blocked for as long as the service takes to answer, so the
        /// client's send timeout must exceed timeoutMS.
        /// </summary>
        [OperationContract]
        bool WaitForMoveComplete(MotorInstanceId instanceId, int timeoutMS);

        // Properties

        [OperationContract]
        bool GetIsHome(MotorInstanceId instanceId);

        [OperationContract]
        bool GetIsMoveComplete(MotorInstanceId instanceId);

        [OperationContract]
        bool GetIsMoving(MotorInstanceId instanceId);

        [OperationContract]
        MotorType GetMotorType(MotorInstanceId instanceId);

        [OperationContract]
        void SubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, MotorInstanceId instanceId, MotorEventType eventType);

        [OperationContract]
        bool GetLockEnable(MotorInstanceId instanceId);

        /// <summary>
        /// The diopter operations use float while the count operations use int, so the two scales
        /// are set through different calls.
        /// </summary>
        [OperationContract]
        float GetMaximumDiopters(MotorInstanceId instanceId);

        [OperationContract]
        float GetMinimumDiopters(MotorInstanceId instanceId);

        [OperationContract]
        void SetPositionDiopters(MotorInstanceId instanceId, float diopters);

        [OperationContract]
        float GetPositionDioptersSetpoint(MotorInstanceId instanceId);

        [OperationContract]
        float GetPositionDiopters(MotorInstanceId instanceId);

        /// <summary>
        /// Takes an offset position applied after homing, separate from FindHome, which takes only
        /// the motor id.
        /// </summary>
        [OperationContract]
        void DoHomingSequence(MotorInstanceId instanceId, int offsetPositionAfterHome);

        /// <summary>
        /// Lens position has its own in and out setpoints, read as int counts through
        /// GetPositionInSetpoint and GetPositionOutSetpoint.
        /// </summary>
        [OperationContract]
        LensPosition GetLensPosition(MotorInstanceId instanceId);

        [OperationContract]
        int GetPositionInSetpoint(MotorInstanceId instanceId);

        [OperationContract]
        int GetPositionOutSetpoint(MotorInstanceId instanceId);

        [OperationContract]
        void SetLensPosition(MotorInstanceId instanceId, LensPosition pos);
    }
}
