namespace Sylelin.Networking.DicomConfiguration.Core
{
    /// <summary>
    /// A partner AE and the abstract syntaxes it accepted for one service.
    /// </summary>
    public interface IDicomServiceProvider
    {
        string Aet { get; }
        string ProviderName { get; }
        string ProviderTag { get; }
        string ErrorMessage { get; }
        IAbstractSyntax[] AbstractSyntaxes { get; }
    }
}
