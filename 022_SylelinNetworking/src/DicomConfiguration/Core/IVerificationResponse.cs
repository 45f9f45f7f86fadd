namespace Sylelin.Networking.DicomConfiguration.Core
{
    /// <summary>
    /// The Gateway verification response: the general command status and, per DICOM service,
    /// whether a partner offered it.
    /// </summary>
    public interface IVerificationResponse
    {
        string Status { get; }
        string ErrorComment { get; }
        string DicomStatus { get; }
        string DicomComment { get; }

        bool MwlProviderAvailable { get; }
        bool StorageProviderAvailable { get; }
        bool StorageCommitProviderAvailable { get; }
        bool QueryProviderAvailable { get; }
        bool RetrieveProviderAvailable { get; }

        IDicomServiceProvider MwlProvider { get; }
        IDicomServiceProvider StorageProvider { get; }
        IDicomServiceProvider StorageCommitProvider { get; }
        IDicomServiceProvider QueryProvider { get; }
        IDicomServiceProvider RetrieveProvider { get; }
        IDicomServiceProvider[] Providers { get; }
    }
}
