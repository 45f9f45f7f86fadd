namespace SYLELIN.SDOCT.Common.InfoModel
{
    /// <summary>The eye a scan belongs to: right (OD) or left (OS).</summary>
    public enum EyeSite
    {
        Undefined,
        OD,
        OS,
    }

    /// <summary>The external lens detected on the scanner at the end of an acquisition.</summary>
    public enum ExternalLens
    {
        Undefined,
    }
}
