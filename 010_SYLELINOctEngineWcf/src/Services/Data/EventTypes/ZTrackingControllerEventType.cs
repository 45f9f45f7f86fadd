/*
 * Picks which z-tracking controller event a session subscribes to through SubscribeEvent.
 */
namespace SYLELIN.OctEngine.Wcf.Services.Data.EventTypes
{
    public enum ZTrackingControllerEventType
    {
        ZStatusReady,
        ZTrackingStarted,
        ZTrackingStopped,
        ZTrackingTrace,
        ZDiagnosticsReady,
    }
}
