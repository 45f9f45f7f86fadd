namespace SYLELIN.SDOCT.Acquisition.InfoModel
{
    /// <summary>
    /// One frame of the iris camera, taken when an acquisition starts; the acquisition context only
    /// carries it along.
    /// </summary>
    public class IrisImageFrame
    {
    }
}
