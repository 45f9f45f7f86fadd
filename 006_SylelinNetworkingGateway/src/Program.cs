using System.ServiceProcess;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Starts the gateway service (on Linux through mono-service).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new GatewayService());
        }
    }
}
