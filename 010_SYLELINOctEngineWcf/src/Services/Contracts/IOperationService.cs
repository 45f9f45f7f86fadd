/*
 * Declares a WCF contract for starting, stopping and resetting operations and for reading whether
 * one is supported or enabled. Every operation takes an OperationInstanceId that picks which
 * operation is meant. Event subscriptions carry that id too, so each one applies to a single
 * operation.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IOperationService
    {
        #region IOperationService Members

        [OperationContract]
        void Start(OperationInstanceId instanceId);

        /// <summary>
        /// Works like Start but also passes a minimum and a maximum motor position as int values.
        /// </summary>
        [OperationContract]
        void StartUsingRange(OperationInstanceId instanceId, int minimumMotorPosition, int maximumMotorPosition);

        [OperationContract]
        void StopRemote(OperationInstanceId instanceId);

        [OperationContract]
        void Reset(OperationInstanceId instanceId);

        [OperationContract]
        bool GetIsSupported(OperationInstanceId instanceId);

        [OperationContract]
        bool GetIsEnabled(OperationInstanceId instanceId);

        /// <summary>
        /// A Get/Set pair for the post-operation setup flag of the chosen operation.
        /// </summary>
        [OperationContract]
        bool GetDoPostOperationSetup(OperationInstanceId instanceId);

        [OperationContract]
        void SetDoPostOperationSetup(OperationInstanceId instanceId, bool doPostOperationSetup);

        [OperationContract]
        void SubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, OperationInstanceId instanceId, OperationEventType operationEventType);

        #endregion
    }
}
