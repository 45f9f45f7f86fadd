/*
 * Builds a WCF binding and endpoint address from a named client endpoint in any configuration
 * file, and caches the result. GetBinding looks in a static dictionary keyed by path and name,
 * under a lock. Only on a miss does it call ReadBinding, which opens the file, finds the endpoint,
 * creates the binding type it names and applies the matching binding configuration.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility.CustomChannelFactory
{
    /// <summary>
    /// Reads a client endpoint (address and configured binding) by name from a configuration file
    /// given by path, the client-side mirror of WcfServiceHost.
    /// </summary>
    internal static class ClientEndpointConfiguration
    {
        // Each proxy call may make a new factory; the file is read once per endpoint.
        private static readonly System.Collections.Generic.Dictionary<string, Tuple<Binding, EndpointAddress>> _endpoints = new System.Collections.Generic.Dictionary<string, Tuple<Binding, EndpointAddress>>();

        internal static Binding GetBinding(string endpointConfigurationName, string configurationPath, out EndpointAddress address)
        {
            // Path and name together form the key: path a.config and name x give a.config|x. The
            // same endpoint name in two files is therefore cached twice.
            string key = configurationPath + "|" + endpointConfigurationName;
            Tuple<Binding, EndpointAddress> endpoint;
            // The file is read while the lock is held, so two first calls for one key read it only
            // once. A read that throws adds nothing, and the next call tries again.
            lock (_endpoints)
            {
                if (!_endpoints.TryGetValue(key, out endpoint))
                {
                    Binding binding = ReadBinding(endpointConfigurationName, configurationPath, out address);
                    endpoint = Tuple.Create(binding, address);
                    _endpoints.Add(key, endpoint);
                }
            }
            address = endpoint.Item2;
            // Every caller of a given key receives the same Binding object.
            return endpoint.Item1;
        }

        private static Binding ReadBinding(string endpointConfigurationName, string configurationPath, out EndpointAddress address)
        {
            // A relative path is taken from the application's folder.
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configurationPath) };
            // When configurationPath is absolute it is used as given, because Path.Combine then
            // ignores the base folder.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);

            // The first endpoint with the requested name wins.
            foreach (ChannelEndpointElement endpoint in serviceModel.Client.Endpoints)
            {
                if (endpoint.Name != endpointConfigurationName)
                {
                    continue;
                }
                address = new EndpointAddress(endpoint.Address);
                BindingCollectionElement bindingCollection = serviceModel.Bindings[endpoint.Binding];
                // The binding collection gives the binding type, for example NetTcpBinding for
                // netTcpBinding. The type is created with its default constructor, so any property
                // the configuration does not set keeps its default.
                var binding = (Binding)Activator.CreateInstance(bindingCollection.BindingType);
                foreach (IBindingConfigurationElement bindingConfiguration in bindingCollection.ConfiguredBindings)
                {
                    // Only the configuration whose name equals the endpoint's bindingConfiguration
                    // is applied. If none matches, the binding keeps its defaults.
                    if (bindingConfiguration.Name == endpoint.BindingConfiguration)
                    {
                        bindingConfiguration.ApplyConfiguration(binding);
                    }
                }
                return binding;
            }
            // This line is reached only when no endpoint in the file carries the requested name.
            throw new InvalidOperationException("No client endpoint named '" + endpointConfigurationName + "' in '" + configurationPath + "'.");
        }
    }
}
