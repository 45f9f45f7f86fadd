using System.Collections.Generic;
using System.Text;
using System.Xml;
using Sylelin.Networking.Gateway.Properties;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Represents the Gateway Verification response.
    /// </summary>
    public class VerificationResponseImpl : GatewayGeneralResponse
    {
        #region Constants

        /// <summary>
        /// The verification UID.
        /// </summary>
        public const string VERIFICATION_UID = "1.2.840.10008.1.1";

        /// <summary>
        /// The xml separator.
        /// </summary>
        private const string SEPARATOR = "==============================================================";

        #endregion
        #region Private variables

        /// <summary>
        /// A collection of services as response items.
        /// </summary>
        private List<VerificationResponseItem> _availableResponses;

        #endregion

        /// <summary>
        /// Initializes a new instance of VerificationResponseImpl.
        /// </summary>
        /// <param name="xmlSource">The xml data.</param>
        public VerificationResponseImpl(string xmlSource)
            : base(xmlSource)
        {
            // One VerificationResponseItem per partner/service entry; the base class is expected
            // to have loaded _doc and _namespace before this body runs.
            XmlNodeList nodes =
                _doc.SelectNodes(SioXmlService.VERIFICATION_RESPONSE_SEQUENCE_ITEM_NODE_PATH, 
                    _namespace);
            // Built after the query so an empty result still leaves an empty, not null, list.
            _availableResponses = new List<VerificationResponseItem>();

            foreach (XmlNode node in nodes)
                _availableResponses.Add(new VerificationResponseItem(node, _namespace));
        }

        /// <summary>
        /// Gets the Modality Worklist Provider.
        /// </summary>
        public VerificationResponseItem MwlProvider => GetProviderByTag(XmlServiceNameTags.TagMWL);

        /// <summary>
        /// Gets the Storage Provider.
        /// </summary>
        public VerificationResponseItem StorageProvider => GetProviderByTag(XmlServiceNameTags.TagStorage);

        /// <summary>
        /// Gets the Storage Commit provider.
        /// </summary>
        public VerificationResponseItem StorageCommitProvider
            => GetProviderByTag(XmlServiceNameTags.TagStorageCommit);

        /// <summary>
        /// Gets the Query provider. 
        /// </summary>
        public VerificationResponseItem QueryProvider => GetProviderByTag(XmlServiceNameTags.TagQuery);

        /// <summary>
        /// Gets the Retrieve provider.
        /// </summary>
        public VerificationResponseItem RetrieveProvider => GetProviderByTag(XmlServiceNameTags.TagRetrieve);

        /// <summary>
        /// Gets the PPS Manager provider
        /// </summary>
        public VerificationResponseItem MppsProvider => GetProviderByTag(XmlServiceNameTags.TagPpsManager);

        #region Public methods

        /// <summary>
        /// Gives a human-readable string form of the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder(Resources.AvailableServices);

            foreach (VerificationResponseItem item in _availableResponses)
            {
                // PPS-Manager entries are left out of the summary text, though still reachable
                // through MppsProvider.
                if (item.ProviderTag != XmlServiceNameTags.TagPpsManager)
                {
                    sb.Append(System.Environment.NewLine);
                    sb.Append(VerificationResponseImpl.SEPARATOR);
                    sb.Append(System.Environment.NewLine);
                    sb.Append(item.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets a com-accessible proxy to service providers. 
        /// </summary>
        /// <param name="tag">Represents an accessible service.</param>
        /// <returns>A com-accessible proxy to service providers.</returns>
        private VerificationResponseItem GetProviderByTag(string tag)
        {
            // Returns the first item with the tag; later entries for the same service are never
            // returned.
            foreach (VerificationResponseItem item in _availableResponses)
                if (item.ProviderTag == tag)
                    return item;

            // Null means the response held no entry for this service tag.
            return null;
        }

        #endregion
    }
}
