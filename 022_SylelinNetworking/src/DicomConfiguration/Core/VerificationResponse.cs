using System;
using Sylelin.Networking.Gateway;

namespace Sylelin.Networking.DicomConfiguration.Core
{
    /// <summary>
    /// Represents the Gateway verification response.
    /// </summary>
    public class VerificationResponse : IVerificationResponse
    {
        /// <summary>
        /// May be null when parsing failed; every member below guards against that.
        /// </summary>
        private VerificationResponseImpl _response;

        
        /// <summary>
        /// Represents the Gateway verification response.
        /// </summary>
        /// <param name="response">An instance of VerificationResponseImpl.</param>
        public VerificationResponse(VerificationResponseImpl response)
        {
            _response = response;
        }

        /// <summary>
        /// Exposes the parsed gateway response behind this wrapper; may return null.
        /// </summary>
        public VerificationResponseImpl GetImplementation()
        {
            return _response;
        }

        #region Public members

        #region IGatewayGeneralResponse Members
        /// <summary>
        /// Gets the status message of the command.
        /// The following statuses are available:
        /// 0 - success,
        /// -1000 (INVALID_VIEW) - Gateway web service view id is not set
        /// -1001 (NO_ENTRIES) - Gateway web service returned empty item list
        /// -1002 (INVALID_KEY) - Gateway web service unique key is not set
        /// -1003  (NO_ENTRY_FOUND) - Gateway web service returned empty entry
        /// -2001 (INVALID_XML) - Input xml is invalid
        /// -2002 (INSERT_OPERATION_FAIL) - A database error occurs while performing insert operation
        /// -2003 (FAIL) - Command execution failure.
        /// </summary>
        public string Status => _response == null ? "-2003" : _response.Status;

        /// <summary>
        /// Gets a human-readable comment for the error,
        /// or null if no detailed information is available.
        /// </summary>
        public string ErrorComment => _response == null ? String.Empty : _response.ErrorComment;

        /// <summary>
        /// Gets the DICOM server network response status code,
        /// or -2003 if not available (i.e. Gateway significant error).
        /// </summary>
        public string DicomStatus => _response == null ? "-2003" : _response.DicomStatus;

        /// <summary>
        /// Gets the human readable comment for the server network problems,
        /// or null if no detailed information is available.
        /// </summary>
        public string DicomComment => _response == null ? String.Empty : _response.DicomComment;
        #endregion
        #region IVerificationResponse Members

        /// <summary>
        /// Provides MWL service
        /// </summary>
        public bool MwlProviderAvailable => (_response != null) 
                                            && (_response.MwlProvider != null) 
                                            && (_response.MwlProvider.AvailableServices.Length > 0);
        /// <summary>
        /// Provides storage service
        /// </summary>
        public bool StorageProviderAvailable => (_response != null) 
                                                && (_response.StorageProvider != null) 
                                                && (_response.StorageProvider.AvailableServices.Length > 0);
        /// <summary>
        /// Provides storage commitment service
        /// </summary>
        public bool StorageCommitProviderAvailable => (_response != null) 
                                                      && (_response.StorageCommitProvider != null)
                                                      && (_response.StorageCommitProvider.AvailableServices.Length > 0);
        /// <summary>
        /// Provides query service
        /// </summary>
        public bool QueryProviderAvailable => (_response != null) 
                                              && (_response.QueryProvider != null) 
                                              && (_response.QueryProvider.AvailableServices.Length > 0);
        /// <summary>
        /// Provides retrieve service
        /// </summary>
        public bool RetrieveProviderAvailable => (_response != null)
                                                 && (_response.RetrieveProvider != null)
                                                 && (_response.RetrieveProvider.AvailableServices.Length > 0);
        /// <summary>
        /// Modality worklist provider
        /// </summary>
        public IDicomServiceProvider MwlProvider => (_response == null) ? null : _response.MwlProvider;

        /// <summary>
        /// Storage service provider
        /// </summary>
        public IDicomServiceProvider StorageProvider => (_response == null) ? null : _response.StorageProvider;

        /// <summary>
        /// Storage commitment service provider
        /// </summary>
        public IDicomServiceProvider StorageCommitProvider => (_response == null) ? null : _response.StorageCommitProvider;

        /// <summary>
        /// Query service provider
        /// </summary>
        public IDicomServiceProvider QueryProvider => (_response == null) ? null : _response.QueryProvider;

        /// <summary>
        /// Retrieve service provider
        /// </summary>
        public IDicomServiceProvider RetrieveProvider => (_response == null) ? null : _response.RetrieveProvider;

        /// <summary>
        /// Represents all DICOM service providers
        /// </summary>
        public IDicomServiceProvider[] Providers
            =>  (_response == null)
                    ? new VerificationResponseItem[] {}
                    : new[] { MwlProvider, StorageProvider, StorageCommitProvider, QueryProvider, RetrieveProvider };

        #endregion

        #endregion
    }
}
