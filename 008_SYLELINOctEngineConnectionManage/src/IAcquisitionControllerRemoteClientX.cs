/*
 * Interface with three parameterless write-back calls and two per-axis fixation scale getters
 * whose float? results may be null.
 */
namespace SYLELIN.OctEngine.ConnectionManager
{
    public interface IAcquisitionControllerRemoteClientX
    {
        void WriteBackOctImageSettings();
        void WriteBackFundusImageSettings();
        void WriteBackOctConfiguration();

        float? GetFixationFOVScaleX();
        float? GetFixationFOVScaleY();
    }
}
