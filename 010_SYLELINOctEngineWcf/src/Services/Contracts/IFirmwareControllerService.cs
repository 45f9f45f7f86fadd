/*
 * Declares a WCF contract for the firmware controller: enabling it, starting and stopping pinging,
 * and reading calibration values, version strings, initialization and self-test state, and
 * fixation field-of-view scales. No operation takes an instance id, so every call addresses a
 * single controller. Event subscriptions are keyed by session id and event type.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract]
    public interface IFirmwareControllerService
    {
        [OperationContract]
        void Enable(bool isEnabled);

        [OperationContract]
        void StartPing();

        /// <summary>
        /// StopPing and StopPingingOnly are separate operations, so callers must pick the one they
        /// need.
        /// </summary>
        [OperationContract]
        void StopPing();

        [OperationContract]
        void StopPingingOnly();

        [OperationContract]
        FirmwareCalibrationData GetCalibrationValues();
        
        [OperationContract]
        string GetFirmwareVersion();

        [OperationContract]
        string GetFpgaVersion();

        [OperationContract]
        bool GetIsInitialized();

        [OperationContract]
        bool GetIsNull();

        [OperationContract]
        string GetFirmwareSelfTestError();

        [OperationContract]
        string GetFirmwareSelfTestWarning();

        /// <summary>
        /// Both scale getters return float?, so a caller must handle a null result for X and Y.
        /// </summary>
        [OperationContract]
        float? GetFixationFOVScaleX();

        [OperationContract]
        float? GetFixationFOVScaleY();

        [OperationContract]
        void SubscribeEvent(int sessionId, FirmwareControllerEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, FirmwareControllerEventType eventType);
    }
}
