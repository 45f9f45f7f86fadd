// Reads the gateway configuration, optionally points the Storage partner somewhere else, and runs a verification.
// Usage: GatewayConfiguratorClient.exe [storageAE storageHost storagePort]
using System;
using System.Threading;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway;

/// <summary>
/// Reads the configuration and, when asked, writes it back through static calls, sleeping 500 ms
/// after each call. It then opens a configuration channel for the verification and always
/// disconnects it. A finished run returns 0, and any exception along the way returns 1.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        try
        {
            IConfigurableData data = ConfiguratorClientCommunicator.GetConfiguration();
            Console.WriteLine("Local AE {0}:{1}, Storage {2}@{3}:{4}", data.LocalNimAE, data.LocalNimPort, data.StorageAE, data.StorageIP, data.StoragePort);

            // The service takes its configurator port back a few ms after a client leaves.
            Thread.Sleep(500);
            // Only exactly three arguments change the configuration; any other count skips
            // straight to verification. A port that is not an integer makes int.Parse throw before
            // SetConfiguration, so nothing is saved and the exit code is 1.
            if (args.Length == 3)
            {
                data.StorageAE = args[0];
                data.StorageIP = args[1];
                data.StoragePort = int.Parse(args[2]);
                ConfiguratorClientCommunicator.SetConfiguration(data);
                Console.WriteLine("Saved Storage {0}@{1}:{2}", args[0], args[1], args[2]);
                Thread.Sleep(500);
            }

            ServiceInfoConfig info;
            ConfiguratorClientCommunicator comm = ConfiguratorClientCommunicator.OpenConfigurationChannel(out info);
            try
            {
                IVerificationResponse response = VerificationRunner.Execute(comm, 60);
                Console.WriteLine("Verification status {0}: MWL {1}, Storage {2}, Storage Commitment {3}, Query {4}, Retrieve {5}",
                    response.Status, response.MwlProviderAvailable, response.StorageProviderAvailable,
                    response.StorageCommitProviderAvailable, response.QueryProviderAvailable, response.RetrieveProviderAvailable);
                Console.WriteLine(((VerificationResponse)response).GetImplementation());
            }
            finally
            {
                // This also runs when the verification throws, so the channel is closed before the
                // catch below reports the error.
                comm.DisconnectFromServer();
            }
            return 0;
        }
        catch (Exception ex)
        {
            // Exception.Data gives null for a missing key, so an error without a GatewayErrorCode
            // prints an empty code.
            Console.Error.WriteLine("{0} (gateway code {1})", ex.Message, ex.Data["GatewayErrorCode"]);
            return 1;
        }
    }
}
