using System.Text;
using System.Xml;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway.Properties;
using System.Collections.Generic;


namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Represents the element containing a partner node with available services.
    /// </summary>
    public class VerificationResponseItem : IDicomServiceProvider
    {
        #region Constants

        private const string PARTNER_AET = "sio:partner_aet";
        private const string SERVICE = "sio:service";
        private const string ERRORMSG = "sio:error_message";
        private const string RESULT_SEQUENCE = "sio:result_sequence";
        private const string SEPARATOR = "----------------------------------------------";

        #endregion
        #region Private Variables

        /// <summary>
        /// Represents the AE title of the partner node.
        /// </summary>
        private string _aet;

        /// <summary>
        /// Represents the name of the service provided by the partner node.
        /// </summary>
        private string _providerTag;

        /// <summary>
        /// An error message if occured.
        /// </summary>
        private string _errorMsg;

        /// <summary>
        /// Provides information to take care of namespaces before
        /// parsing xml documents. 
        /// </summary>
        private XmlNamespaceManager _namespace;

        /// <summary>
        /// Represents the  xml data.
        /// </summary>
        private XmlNode _theRoot;

        /// <summary>
        /// Services provided by the partner node.
        /// </summary>
        private List<ResultSequenceItem> _services;

        #endregion

        /// <summary>
        /// Represents the element containing a partner node with available services.
        /// </summary>
        /// <param name="theRoot"> Represents the  xml data.</param>
        /// <param name="nameSpace">Provides information to take care of namespaces before parsing xml documents. </param>
        public VerificationResponseItem(XmlNode theRoot, XmlNamespaceManager nameSpace)
        {
            _theRoot = theRoot;
            _namespace = nameSpace;
            _services = new List<ResultSequenceItem>();

            ParseResponseItemNode(); //parse the xml data.
        }

        #region Public properties

        /// <summary>
        /// Gets the name of the partner node.
        /// </summary>
        public string Aet => _aet;

        /// <summary>
        /// Gets the display name of the service provided.
        /// </summary>
        public string ProviderName => Resources.ResourceManager.GetString(_providerTag.Replace('-', '_'));

        /// <summary>
        /// Gets a list of the available abstract syntax for the provided service.
        /// </summary>
        public IAbstractSyntax[] AbstractSyntaxes
        {
            get
            {
                var list = AvailableServices;
                var items = new IAbstractSyntax[list.Length];
                for (var index = 0; index < list.Length; index++) items[index] = list[index];
                return items;
            }
        }

        /// <summary>
        /// Gets the name of the service provided.
        /// </summary>
        public string ProviderTag => _providerTag;

        /// <summary>
        /// Gets the error message, if any.
        /// </summary>
        public string ErrorMessage => _errorMsg;

        /// <summary>
        /// The available services provided by the partner node.
        /// </summary>
        public ResultSequenceItem[] AvailableServices => _services.ToArray();

        #endregion

        /// <summary>
        /// Returns a human-readable string form of the
        /// object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The resource format string receives the display name as {0} and the AE title as {1}.
            sb.AppendFormat(Resources.OffersFollowingOptions,
                ProviderName, Aet);

            // "<NONE>" is shown when every result was filtered out or no result sequence was
            // present, followed by the partner's error when there is one.
            if (_services.Count == 0)
            {
                sb.Append(System.Environment.NewLine);
                sb.Append(VerificationResponseItem.SEPARATOR);
                sb.Append(System.Environment.NewLine);
                sb.Append("<NONE>");
                if (_errorMsg != null)
                {
                    sb.Append(System.Environment.NewLine);
                    sb.Append(_errorMsg);
                }
            }
            else
            {
                foreach (ResultSequenceItem item in AvailableServices)
                {
                    sb.Append(System.Environment.NewLine);
                    sb.Append(VerificationResponseItem.SEPARATOR);
                    sb.Append(System.Environment.NewLine);
                    sb.Append(item.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses the xml data.
        /// </summary>
        private void ParseResponseItemNode()
        {
            // Partner AET and service elements are required; if either is missing this line or the
            // next throws.
            _aet = _theRoot.SelectSingleNode(PARTNER_AET, _namespace).InnerText;
            // The raw tag, e.g. "PPS-Manager", is kept as sent; ProviderName swaps '-' for '_' to
            // form the resource key "PPS_Manager".
            _providerTag = _theRoot.SelectSingleNode(SERVICE, _namespace).InnerText;

            XmlNode errorNode = _theRoot.SelectSingleNode(ERRORMSG, _namespace);

            // The error message is optional and stays null when absent.
            if (errorNode != null)
                _errorMsg = _theRoot.SelectSingleNode(ERRORMSG, _namespace).InnerText;

            XmlNode resultSequenceNode = _theRoot.SelectSingleNode(RESULT_SEQUENCE, _namespace);
            // A partner that answered only with an error may have no result sequence; the item
            // then offers no services.
            if (resultSequenceNode == null)
            {
                return;
            }
            XmlNodeList nodes = resultSequenceNode.ChildNodes;

            foreach (XmlNode node in nodes)
            {
                // The first child of each result holds the abstract syntax UID; only UIDs listed
                // for this service tag are kept.
                if (TagServiceFilter.Accepted(_providerTag, node.FirstChild.InnerText))
                {
                    _services.Add(new ResultSequenceItem(node, _namespace));
                }
            }
        }
    }
}
