namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;

    /// <summary>The running HTTP host of RestService; Dispose stops it.</summary>
    public interface IRestServiceHost : IDisposable
    {
        int Port { get; }
    }
}
