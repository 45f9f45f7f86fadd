/*
 * Removes a session's subscription to one firmware controller event type. The removal runs through
 * ExecuteOperation under the calling method's name, which is taken from the stack frame.
 */
using System.Diagnostics;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services.Service
{
    public partial class FirmwareControllerService
    {
        public void UnsubscribeEvent(int sessionId, FirmwareControllerEventType eventType)
        {
            ServiceOperation serviceOperation = new ServiceOperation(
                () =>
                {
                    // The firmware controller is a single instance, registered under id 0.
                    SessionIndex.Instance.GetSession(sessionId).EventListener.UnsubscribeEvent(InstanceType.FirmwareController, 0, (int)eventType);
                });

            ExecuteOperation(serviceOperation, new StackFrame().GetMethod().Name);
        }
    }
}
