/*
 * Names five image-setting change kinds: mono and color brightness and contrast, and gamma.
 */
namespace SYLELIN.OctEngine.Wcf.Services.Data
{
    public enum ImageSettingsEventType
    {
        BrightnessMonoChanged,
        ContrastMonoChanged,
        BrightnessColorChanged,
        ContrastColorChanged,
        GammaChanged
    }
}
