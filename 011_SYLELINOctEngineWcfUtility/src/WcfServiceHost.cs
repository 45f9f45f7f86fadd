/*
 * A ServiceHost that takes its service settings from a configuration file named through the static
 * SetConfigurationPath, instead of the application's own configuration. During construction, the
 * base class calls ApplyConfiguration. The override opens the mapped file, finds the service
 * element whose name matches the description's configuration name and loads it, then runs
 * PrepareContract on every endpoint's contract. Since the path is static and read during
 * construction, callers set it and build the host while holding SyncRoot.
 * KnownTypesSerializerBehavior passes an operation's known types on to each serializer it creates.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Configuration;
using System.Runtime.Serialization;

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
        /// <summary>
        /// The path is shared by all hosts and read only while a host is being constructed.
        /// Changing it afterwards has no effect on hosts that already exist.
        /// </summary>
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
            foreach (ServiceEndpoint endpoint in Description.Endpoints)
                PrepareContract(endpoint.Contract);
        }

        /// <summary>
        /// Readies a contract for Mono's WCF; the host and the client channels both call it. It declares the ExceptionDetail
        /// fault that the services throw on every two-way operation (Mono sends and reads a fault's reason only for a
        /// declared fault), and hands an operation's known types to its serializer (Mono's formatter reads them only for
        /// asynchronous operations).
        /// </summary>
        internal static void PrepareContract(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                // The fault is added only for two-way operations that lack one, so calling this
                // again on the same contract does not duplicate it. For example, namespace "ns/",
                // contract "Calc" and operation "Add" give the action "ns/CalcAdd" plus
                // "ExceptionDetailFault" after a slash: "ns/Calc/AddExceptionDetailFault".
                if (!operation.IsOneWay && !operation.Faults.Any(fault => fault.DetailType == typeof(ExceptionDetail)))
                    operation.Faults.Add(new FaultDescription(contract.Namespace + contract.Name + "/" + operation.Name + "ExceptionDetailFault")
                        { DetailType = typeof(ExceptionDetail), Name = "ExceptionDetailFault", Namespace = contract.Namespace });
                // KeyedByTypeCollection.Find<T> also matches derived types. A behavior added on an
                // earlier call is therefore found, and no second one is attached.
                if (operation.KnownTypes.Count > 0 && operation.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)
                    operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        private sealed class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription _operation;

            internal KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
            {
                _operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, System.Collections.Generic.IList<Type> knownTypes)
            {
                // The operation's known types are appended to whatever list the caller supplies,
                // and the combined list goes to the base serializer factory.
                return base.CreateSerializer(type, name, ns, knownTypes.Concat(_operation.KnownTypes).ToList());
            }
        }

        private void LoadConfiguration()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = _configurationPath;
            // The file at the static path is opened as if it were an executable's configuration,
            // so its system.serviceModel section can be read.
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
            // The match is an exact, case-sensitive string comparison. When no service element
            // matches, null is handed to LoadConfigurationSection.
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
