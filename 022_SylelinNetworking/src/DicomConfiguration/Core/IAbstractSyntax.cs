namespace Sylelin.Networking.DicomConfiguration.Core
{
    /// <summary>
    /// An accepted SOP class (abstract syntax) with its accepted transfer syntaxes.
    /// </summary>
    public interface IAbstractSyntax
    {
        string Uid { get; }
        string Name { get; }
        ITransferSyntax[] TransferSyntaxes { get; }
    }
}
