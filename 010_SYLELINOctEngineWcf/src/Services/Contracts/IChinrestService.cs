/*
 * Declares a WCF contract for the chinrest: homing, jogging, stepped and absolute moves, stopping,
 * and reading eye-sensor, homing and moving state. No operation takes an instance id, so every
 * call addresses a single chinrest.
 */
using System.ServiceModel;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Contracts
{
    [ServiceContract]
    public interface IChinrestService
    {
        [OperationContract]
        void FindHome();

        [OperationContract]
        void Jog(ChinrestDirection direction);

        [OperationContract]
        void MoveIncremental(ChinrestDirection direction, int counts);

        [OperationContract]
        void MoveTo(float pointX, float pointY, float pointZ, bool wait);

        [OperationContract]
        void StopRemote();

        [OperationContract]
        EyeSensor GetEyeSensorStatus();

        [OperationContract]
        bool GetIsHoming();

        [OperationContract]
        bool GetIsMoving();

        /// <summary>
        /// Unsubscribe takes the same session id and event type as Subscribe, so undoing a
        /// subscription repeats its arguments.
        /// </summary>
        [OperationContract]
        void SubscribeEvent(int sessionId, ChinrestEventType eventType);

        [OperationContract]
        void UnsubscribeEvent(int sessionId, ChinrestEventType eventType);
    }
}
