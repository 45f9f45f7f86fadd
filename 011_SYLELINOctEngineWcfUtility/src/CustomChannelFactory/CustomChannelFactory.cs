/*
 * Builds WCF client channel factories whose binding and address are read from a client
 * configuration file at a given path instead of the application's own configuration. Each public
 * constructor first builds an EndpointSettings, which calls ClientEndpointConfiguration.GetBinding
 * once and keeps both results. It then hands them to the base constructor, and once the base has
 * built Endpoint, WcfServiceHost.PrepareContract runs on its contract.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SYLELIN.OctEngine.Wcf.Utility.CustomChannelFactory
{
    /// <summary>
    /// A ChannelFactory whose endpoint comes from a client configuration file given by path rather than
    /// from the application's own configuration.
    /// </summary>
    public class CustomChannelFactory<T> : ChannelFactory<T>
    {
        /// <summary>
        /// Chaining through the private constructor lets one EndpointSettings object feed both base
        /// arguments, since a base call cannot hold a local; GetBinding therefore runs once, not
        /// once per argument.
        /// </summary>
        public CustomChannelFactory(string endpointConfigurationName, string configurationPath)
            : this(new EndpointSettings(endpointConfigurationName, configurationPath))
        {
        }

        private CustomChannelFactory(EndpointSettings settings)
            : base(settings.Binding, settings.Address)
        {
            WcfServiceHost.PrepareContract(Endpoint.Contract);
        }
    }

    /// <summary>
    /// The same for duplex contracts, with the callback instance context.
    /// </summary>
    public class CustomDuplexChannelFactory<T> : DuplexChannelFactory<T>
    {
        public CustomDuplexChannelFactory(InstanceContext callbackInstance, string endpointConfigurationName, string configurationPath)
            : this(callbackInstance, new EndpointSettings(endpointConfigurationName, configurationPath))
        {
        }

        private CustomDuplexChannelFactory(InstanceContext callbackInstance, EndpointSettings settings)
            : base(callbackInstance, settings.Binding, settings.Address)
        {
            WcfServiceHost.PrepareContract(Endpoint.Contract);
        }
    }

    internal sealed class EndpointSettings
    {
        internal EndpointSettings(string endpointConfigurationName, string configurationPath)
        {
            EndpointAddress address;
            Binding = ClientEndpointConfiguration.GetBinding(endpointConfigurationName, configurationPath, out address);
            Address = address;
        }

        internal Binding Binding { get; private set; }

        internal EndpointAddress Address { get; private set; }
    }
}
