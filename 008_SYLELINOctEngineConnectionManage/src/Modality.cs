namespace Sylelin.Oct.Analysis.VolumeProcessing
{
    /// <summary>
    /// The imaging modality whose algorithm parameters OctEngineControllerClient.LoadAlgorithmParameters would load.
    /// The type belongs to the OCT analysis code (namespace Sylelin.Oct.Analysis), which does not define it anywhere in
    /// this tree; no caller names a value, so it is declared here without members until that code provides it.
    /// </summary>
    public enum Modality
    {
    }
}
