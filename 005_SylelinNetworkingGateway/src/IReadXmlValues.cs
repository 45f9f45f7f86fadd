/*
 * Gives read-only access to parsed configuration: an application entity title and a port, both raw
 * strings, for each of four DICOM services (worklist, query, retrieve, storage).
 */
namespace Sylelin.Networking.Gateway
{
    public interface IReadXmlValues
    {
        string DicomModalityWorkListConfigurationAETitle { get; }
        string DicomModalityWorkListConfigurationPort { get; }
        string DicomQueryConfigurationAETitle { get; }
        string DicomQueryConfigurationPort { get; }
        string DicomRetrieveConfigurationAETitle { get; }
        string DicomRetrieveConfigurationPort { get; }
        string DicomStorageConfigurationAETitle { get; }
        string DicomStorageConfigurationPort { get; }
    }
}
