namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;

    public interface IRestClient
    {
        /// <summary>Returns the autoconfiguration text at the given URI, or null when it cannot be downloaded.</summary>
        string TryDownloadAutoConfiguration(Uri uri);
    }
}
