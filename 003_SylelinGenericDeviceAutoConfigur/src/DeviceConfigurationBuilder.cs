/*
 * Collects the DICOM and meta-information sections into the XmlSerializer type deviceConfiguration
 * and turns that into an XElement. Each Add call replaces the whole section it sets, so the last
 * call wins. A section that was never added stays null, and the serializer writes no element for
 * it. BuildDeviceConfigurationXml reads the current state and can be called any number of times.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using Sylelin.GenericDevice.AutoConfiguration.Generated;

    /// <summary>Builds the device configuration XML that the announcer's REST service publishes.</summary>
    public class DeviceConfigurationBuilder
    {
        private readonly deviceConfiguration configuration = new deviceConfiguration();

        public void AddDicomConfiguration(string stationName, string applicationEntityTitle, int port, string modality)
        {
            // autoconfigUID is not set here, so it stays null and produces no element.
            this.configuration.dicomConfiguration = new deviceConfigurationDicomConfiguration
            {
                stationName = stationName,
                applicationEntityTitle = applicationEntityTitle,
                port = port,
                modality = modality,
            };
        }

        public void AddMetaInformation(string productName, string softwareVersion, string serialNumber)
        {
            this.configuration.metaInformation = new deviceConfigurationMetaInformation
            {
                productName = productName,
                softwareVersion = softwareVersion,
                serialNumber = serialNumber,
            };
        }

        /// <summary>
        /// The XML without namespaces, root &lt;deviceConfiguration&gt;; the announcer adds the schema namespace when it
        /// validates it.
        /// </summary>
        public XElement BuildDeviceConfigurationXml()
        {
            var writer = new StringWriter();
            // Serializing to a string and parsing it back gives an XElement whose names carry the
            // schema namespace, plus the namespace declarations the serializer adds.
            new XmlSerializer(typeof(deviceConfiguration)).Serialize(writer, this.configuration);
            var xml = XElement.Parse(writer.ToString());
            // Every element is renamed to its local name, which drops the namespace. The
            // declaration attributes are removed as well, or the output would still declare
            // namespaces that no element uses.
            foreach (var element in xml.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
                element.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            }

            return xml;
        }
    }
}
