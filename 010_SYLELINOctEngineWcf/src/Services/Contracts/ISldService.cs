/*
 * Exposes request-reply WCF operations on an SLD instance named by an SldInstanceId. They switch
 * it off or on remotely, set its current and enable state, and read its current, power,
 * temperature and safety flags.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;
using SYLELIN.OctEngine.Wcf.Utility;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ISldService
    {
        /// <summary>
        /// No operation here is IsOneWay, so even void commands such as Off block the caller until
        /// the host replies or the call faults.
        /// </summary>
        [OperationContract]
        void Off(SldInstanceId instanceId);
        [OperationContract]
        void OnRemote(SldInstanceId instanceId);
        [OperationContract]
        void SetCurrent(SldInstanceId instanceId, double current);
        [OperationContract]
        double GetCurrentActual(SldInstanceId instanceId);
        [OperationContract]
        double GetCurrentSetpoint(SldInstanceId instanceId);
        [OperationContract]
        bool GetEnable(SldInstanceId instanceId);
        [OperationContract]
        void SetEnable(SldInstanceId instanceId, bool enable);
        [OperationContract]
        bool GetIsSafetyDisableJumperRemoved(SldInstanceId instanceId);
        [OperationContract]
        double GetPower(SldInstanceId instanceId);
        [OperationContract]
        bool GetSldOff(SldInstanceId instanceId);
        [OperationContract]
        bool GetSldSafe(SldInstanceId instanceId);
        [OperationContract]
        double GetTemperature(SldInstanceId instanceId);
    }
}
