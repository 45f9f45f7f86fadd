namespace Sylelin.Networking.Gateway.Debug
{
    /// <summary>
    /// NimConfigurationControl imports this namespace but uses none of its types; this empty type
    /// only makes the namespace exist so the using directive compiles.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
