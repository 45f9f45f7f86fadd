using System.Collections.Generic;
using System.Text;
using System.Xml;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway.Properties;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Represents a service provided in the verification response 
    /// </summary>
    public class ResultSequenceItem : IAbstractSyntax
    {
        #region Constants

        /// <summary>
        /// XPath step relative to the item node; the "sio" prefix must be registered in the
        /// namespace manager passed to the constructor, or the lookup finds nothing.
        /// </summary>
        private const string TRANSFER_SYNTAX_SEQUENCE = "sio:transfer_syntax_sequence";

        #endregion

        #region Private variables

        /// <summary>
        /// Represents Uid/Name pair of the service provided.
        /// </summary>
        private UidNamePair _service;

        /// <summary>
        /// A Uid/Name pair list of transfer syntax formats available
        /// for the service.
        /// </summary>
        private List<UidNamePair> _syntaxItems;

        /// <summary>
        /// Represents the xml data.
        /// </summary>
        private XmlNode _theRoot;

        /// <summary>
        /// Provides information to take care of namespaces before
        /// parsing xml documents. 
        /// </summary>
        private XmlNamespaceManager _namespace;

        #endregion

        /// <summary>
        /// Represents a service provided in the verification response.
        /// </summary>
        /// <param name="theRoot">Represents the xml data.</param>
        /// <param name="nameSpace">Provides information to take care of namespaces before parsing xml documents.</param>
        public ResultSequenceItem(XmlNode theRoot, XmlNamespaceManager nameSpace)
        {
            // The node and namespace manager are kept so the parse below can resolve prefixed
            // names; the object is fully built once the constructor returns.
            _theRoot = theRoot;
            _namespace = nameSpace;

            _syntaxItems = new List<UidNamePair>();

            // Parsing runs in the constructor, so a malformed node throws here and no partly
            // filled item is ever returned.
            ParseResultItemNode();
        }

        #region Public properties

        /// <summary>
        /// Gets the name of the service provided.
        /// </summary>
        public string Name => _service.Name;

        /// <summary>
        /// Gets the UID of the service provided.
        /// </summary>
        public string Uid => _service.Uid;

        /// <summary>
        /// Gets the available transfer syntax formats of the service provided.
        /// </summary>
        public ITransferSyntax[] TransferSyntaxes
        {
            get
            {
                // SyntaxItems copies the list each time, so callers can alter the returned array
                // without touching this item.
                UidNamePair[] list = SyntaxItems;
                ITransferSyntax[] items = new ITransferSyntax[list.Length];
                for (int index = 0; index < list.Length; index++) items[index] = list[index];
                return items;
            }
        }

        /// <summary>
        /// Each call builds a new array; cache the result when iterating repeatedly.
        /// </summary>
        public UidNamePair[] SyntaxItems => _syntaxItems.ToArray();

        #endregion

        /// <summary>
        /// Gets a human-readable string form of the
        /// service Uids and names.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Indent of three spaces nests this block under the partner heading; format names
            // eight spaces deeper below.
            sb.Append("   " + Name);
            sb.Append(System.Environment.NewLine);
            sb.Append("   " + Resources.AVAILABLE_SYNTAX_FORMATS);

            foreach (UidNamePair item in SyntaxItems)
            {
                sb.Append(System.Environment.NewLine);
                sb.Append("        " + item.Name);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses the xml data.
        /// </summary>
        private void ParseResultItemNode()
        {
            // The first child is taken to hold the service UID, so element order in the response
            // matters; an item with no children throws a NullReferenceException.
            string uid = _theRoot.FirstChild.InnerText;

            _service = new UidNamePair(uid);

            // If the transfer syntax sequence is absent, SelectSingleNode returns null and the
            // next line throws.
            XmlNode tsSequenceNode = _theRoot.SelectSingleNode(TRANSFER_SYNTAX_SEQUENCE, _namespace);
            XmlNodeList tsNodes = tsSequenceNode.ChildNodes;
            foreach (XmlNode tsItem in tsNodes)
            {
                // Each syntax item's first child is read as its UID; unknown UIDs are kept and
                // only resolved to a placeholder name when Name is read.
                _syntaxItems.Add(new UidNamePair(tsItem.FirstChild.InnerText));
            }
        }
    }
}
