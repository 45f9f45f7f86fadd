using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Configuration;

namespace SYLELIN.OctEngine.Wcf.Utility
{
    // ServiceHost cannot load configurations that are stored outside of the same folder as the executable
    // Therefore, have to translate it manually
    internal class WcfServiceHost: ServiceHost
    {
        Type _type;
        private static string _configurationPath = "";
        private static object _syncRoot = new object();
        internal static object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }
        public static void SetConfigurationPath(string configurationPath)
        {
            _configurationPath = configurationPath;
        }
        public WcfServiceHost(Type serviceType)
            : base(serviceType)
        {
            _type = serviceType;
        }
        protected override void ApplyConfiguration()
        {
            LoadConfiguration();
        }
        private void LoadConfiguration()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = _configurationPath;
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ServiceElement serviceElement = GetServiceConfiguration(configuration);
            LoadConfigurationSection(serviceElement);
        }
        private ServiceElement GetServiceConfiguration(System.Configuration.Configuration configuration)
        {
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);
            // Mono leaves ConfigurationName empty until after ApplyConfiguration; its default is the service type's full name
            // (_type is not yet set: the base constructor calls ApplyConfiguration).
            string configurationName = string.IsNullOrEmpty(Description.ConfigurationName) ? Description.ServiceType.FullName : Description.ConfigurationName;
            foreach (ServiceElement serviceElement in serviceModel.Services.Services)
                if (serviceElement.Name == configurationName)
                    return serviceElement;
            return null;
        }

        protected override void OnClosing()
        {
            base.OnClosing();
        }
        protected override void OnFaulted()
        {
            base.OnFaulted();
        }
    }
}
