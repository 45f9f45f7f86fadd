namespace Sylelin.Networking.DicomConfiguration.Core
{
    /// <summary>
    /// A transfer syntax UID with its human-readable name.
    /// </summary>
    public interface ITransferSyntax
    {
        string Uid { get; }
        string Name { get; }
    }
}
