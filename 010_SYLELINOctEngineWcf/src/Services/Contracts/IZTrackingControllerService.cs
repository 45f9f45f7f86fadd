/*
 * Controls z-tracking through request-reply WCF operations. It reads and sets tuning values in
 * pairs, runs start, stop, pause and resume commands, selects tracking frames and resets
 * diagnostics. No operation names a controller instance. Only event subscription takes a session
 * id from ISessionService, and a ZTrackingControllerEventType value picks the event.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SYLELIN.OctEngine.Wcf.Services.Data.EventTypes;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract]
    public interface IZTrackingControllerService
    {
        [OperationContract]
        bool GetIsTracking();
        [OperationContract]
        int GetZArmSpeedMsPerStep();
        /// <summary>
        /// The SOAP action defaults to the method name, spelling included, so renaming this
        /// operation changes the wire contract and existing clients stop matching it.
        /// </summary>
        [OperationContract]
        void SetZArmSpeeedMsPerStep(int value);
        [OperationContract]
        int GetAdjustmentThreshold();
        [OperationContract]
        void SetAdjustmentThreshold(int value);
        [OperationContract]
        int GetAdjustmentWindowTop();
        [OperationContract]
        void SetAdjustmentWindowTop(int value);
        [OperationContract]
        int GetAdjustmentWindowBottom();
        [OperationContract]
        void SetAdjustmentWindowBottom(int value);
        [OperationContract]
        string GetAlgorithmVersion();
        [OperationContract]
        float GetZArmCountsPerMicron();
        [OperationContract]
        void SetZArmCountsPerMicron(float value);
        [OperationContract]
        float GetSensitivityFactor();
        [OperationContract]
        bool GetIgnoreZMovement();
        [OperationContract]
        void SetIgnoreZMovement(bool value);
        [OperationContract]
        void StartAlignmentTracking();
        [OperationContract]
        void StopAlignmentTracking();
        [OperationContract]
        void Pause();
        [OperationContract]
        void Resume(bool updateTarget);
        [OperationContract]
        void SetTrackingFramesListToUse(List<int> framesToUseForTracking);
        [OperationContract]
        void SetTrackingFramesToUse(int frameToUseForTracking);
        [OperationContract]
        void UpdateTarget();
        [OperationContract]
        void SetSensitivityFactor(float sensitivityFactor);
        [OperationContract]
        void ResetDiagnostics();
        /// <summary>
        /// The data contract serializer sends ZTrackingControllerEventType values by member name,
        /// so renaming a member breaks clients that still use the old name.
        /// </summary>
        [OperationContract]
        void SubscribeEvent(int sessionId, ZTrackingControllerEventType eventType);
        [OperationContract]
        void UnsubscribeEvent(int sessionId, ZTrackingControllerEventType eventType);
    }
}
