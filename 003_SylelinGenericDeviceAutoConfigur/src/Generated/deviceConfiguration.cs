/*
 * XmlSerializer types that mirror the deviceConfiguration schema: a root with an optional DICOM
 * section and an optional meta-information section, all in one XML namespace.
 */
namespace Sylelin.GenericDevice.AutoConfiguration.Generated
{
    using System.Xml.Serialization;

    /// <summary>XmlSerializer type of the DeviceConfiguration schema (xsd.exe style).</summary>
    [XmlType(AnonymousType = true, Namespace = Namespace)]
    [XmlRoot(Namespace = Namespace, IsNullable = false)]
    public class deviceConfiguration
    {
        /// <summary>
        /// Used by the root and by both section types, so the whole document serializes in this one
        /// namespace.
        /// </summary>
        public const string Namespace = "http://schemas.vendor.example/autoconfig/2012/deviceConfiguration";

        public deviceConfigurationDicomConfiguration dicomConfiguration;

        public deviceConfigurationMetaInformation metaInformation;
    }

    /// <summary>
    /// Marked anonymous, so these map to the schema's inline element types rather than to named
    /// types.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = deviceConfiguration.Namespace)]
    public class deviceConfigurationDicomConfiguration
    {
        public string applicationEntityTitle;

        public string autoconfigUID;

        public string modality;

        /// <summary>
        /// port is a value type, so it is always written; a port that was never set serializes as
        /// 0.
        /// </summary>
        public int port;

        public string stationName;
    }

    [XmlType(AnonymousType = true, Namespace = deviceConfiguration.Namespace)]
    public class deviceConfigurationMetaInformation
    {
        public string productName;

        public string serialNumber;

        public string softwareVersion;
    }
}
