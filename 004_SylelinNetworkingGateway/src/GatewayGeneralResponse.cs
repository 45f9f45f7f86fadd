/*
 * Wraps a response message held as an XML document and exposes its header and response fields as
 * string properties. Each property maps to a fixed XPath under the msg prefix, and reads or writes
 * it through the inherited GetDomValue and SetDomValue helpers. Derived types pass their own
 * template to the protected constructor, while the public constructor uses the header-only
 * resource template.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.Xml;

    public class GatewayGeneralResponse : BaseXmlDataHandler
    {
        #region XML Tag

        // Version
        private const string VERSION = "//msg:SYLELIN-XML/msg:Header/msg:sylelin_xml_version";

        // SYLELIN Command
        private const string SYLELIN_COMMAND = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:sylelin_command";
        
        // Message ID
        private const string MESSAGE_ID = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:message_id";

        // Message ID Being Responded To
        private const string MESSAGE_ID_BEEN_RESPONDED_TO = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:message_id_being_responded_to";

        // Status.
        private const string STATUS = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:status";

        // Error Comment.
        private const string ERROR_COMMENT = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:error_comment";

        // DICOM Status.
        private const string DICOM_STATUS = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:dicom_status";

        // DICOM Comment.
        private const string DICOM_COMMENT = "//msg:SYLELIN-XML/msg:Response/msg:Command/msg:dicom_comment";
        #endregion

        /// <summary>
        /// Starts from the header-only template embedded in the assembly resources.
        /// </summary>
        public GatewayGeneralResponse()
            : this(Sylelin.Networking.Gateway.Properties.Resources.HeaderOnly)
        {
        }

        /// <summary>
        /// The order matters here. The document is parsed first, then the prefixes used by the
        /// XPath constants are registered against its name table, and only then are the message ids
        /// written through msg: paths that need this manager. Both ids start as "0". An invalid
        /// xmlSource makes LoadXml throw, and no object is created.
        /// </summary>
        protected GatewayGeneralResponse(string xmlSource)
        {
            this._doc = new XmlDocument();
            this._doc.LoadXml(xmlSource);
            this._namespace = new XmlNamespaceManager(this._doc.NameTable);
            this._namespace.AddNamespace("msg", "http://www.dranovel.zenlelio.com/sylelin-xml/Message");
            this._namespace.AddNamespace("pio", "http://www.dranovel.zenlelio.com/sylelin-xml/ExtendedInformationObject");
            this._namespace.AddNamespace("sio", "http://www.dranovel.zenlelio.com/sylelin-xml/StandardInformationObject");
            this._namespace.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            this.MessageId = "0";
            this.MessageIdBeenRespondedTo = "0";
        }

        // Get the XML data.
        public string SylelinXmlData
        {
            get
            {
                // Serializes the live document, so the result reflects every value set through the
                // properties.
                return this._doc.InnerXml;
            }
        }

        // Get and set an XML Version.
        public string Version
        {
            get { return this.GetDomValue(VERSION); }
            set { this.SetDomValue(VERSION, value); }
        }

        // Get and set SYLELIN Command
        public string SylelinCommand
        {
            get
            {
                return this.GetDomValue(SYLELIN_COMMAND);
            }
            set
            {
                this.SetDomValue(SYLELIN_COMMAND, value);
            }
        }

        // Get and set Message ID
        public string MessageId
        {
            get
            {
                return this.GetDomValue(MESSAGE_ID);
            }
            set
            {
                this.SetDomValue(MESSAGE_ID, value);
            }
        }

        // Get and set Message ID Being Responded To
        public string MessageIdBeenRespondedTo
        {
            get
            {
                return this.GetDomValue(MESSAGE_ID_BEEN_RESPONDED_TO);
            }
            set
            {
                this.SetDomValue(MESSAGE_ID_BEEN_RESPONDED_TO, value);
            }
        }

        // Get and set an Error Status.
        public string Status
        {
            // Kept as plain text. No numeric parsing of the status happens here.
            get { return this.GetDomValue(STATUS); }
            set { this.SetDomValue(STATUS, value); }
        }

        // Get and set an Error Comment.
        public string ErrorComment
        {
            get { return this.GetDomValue(ERROR_COMMENT); }
            set { this.SetDomValue(ERROR_COMMENT, value); }
        }

        // Get and set an DICOM Status.
        public string DicomStatus
        {
            get { return this.GetDomValue(DICOM_STATUS); }
            set { this.SetDomValue(DICOM_STATUS, value); }
        }

        // Get and set an DICOM Comment.
        public string DicomComment
        {
            get { return this.GetDomValue(DICOM_COMMENT); }
            set { this.SetDomValue(DICOM_COMMENT, value); }
        }
    }
}
