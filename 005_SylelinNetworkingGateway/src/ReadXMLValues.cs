/*
 * Parses a configuration XML string once, in the constructor, and keeps the application entity
 * title and port of four DICOM services for read-only access. ReadXml finds the forum and DICOM
 * elements, then each service section, and hands every section it finds to a loader that copies
 * the text of its title and port child elements into fields. Sections or children absent from the
 * XML leave their values null. Nothing is validated or converted, so a port stays the string as
 * written.
 */
using System.Xml;

namespace Sylelin.Networking.Gateway
{
    public class ReadXmlValues : IReadXmlValues
    {
        #region Private Variables

        /// <summary>
        /// These XPath expressions begin with //, so each matches its element at any depth in the
        /// document, whatever node the query starts from.
        /// </summary>
        private const string _forumConfiguration = @"//forumConfiguration";
        private const string _dicomConfiguration = @"//dicomConfiguration";
        private const string _dicomModalityWorklistConfiguration = @"//dicomModalityWorklistConfiguration";
        private const string _dicomQueryConfiguration = @"//dicomQueryConfiguration";
        private const string _dicomRetrieveConfiguration = @"//dicomRetrieveConfiguration";
        private const string _dicomStorageConfiguration = @"//dicomStorageConfiguration";

        /// <summary>
        /// Child element names read from each service section.
        /// </summary>
        private const string _applicationEntityTitle = @"applicationEntityTitle";
        private const string _port = @"port";

        /// <summary>
        /// Set only by the loaders during construction; null if the XML lacks the matching element.
        /// </summary>
        private string _dicomModalityWorkListConfigurationAETitle;
        private string _dicomModalityWorkListConfigurationPort;
        private string _dicomQueryConfigurationAETitle;
        private string _dicomQueryConfigurationPort;
        private string _dicomRetrieveConfigurationAETitle;
        private string _dicomRetrieveConfigurationPort;
        private string _dicomStorageConfigurationAETitle;
        private string _dicomStorageConfigurationPort;

        #endregion

        #region Constructors

        /// <summary>
        /// Parsing happens here, so malformed XML makes construction throw an XmlException from
        /// LoadXml.
        /// </summary>
        public ReadXmlValues(string xmlString)
        {
            ReadXml(xmlString);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Values come back as stored; a port written as 104 is returned as the string "104".
        /// </summary>
        public string DicomModalityWorkListConfigurationAETitle
        {
            get { return _dicomModalityWorkListConfigurationAETitle; }
        }

        public string DicomModalityWorkListConfigurationPort
        {
            get { return _dicomModalityWorkListConfigurationPort; }
        }

        public string DicomQueryConfigurationAETitle
        {
            get { return _dicomQueryConfigurationAETitle; }
        }

        public string DicomQueryConfigurationPort
        {
            get { return _dicomQueryConfigurationPort; }
        }

        public string DicomRetrieveConfigurationAETitle
        {
            get { return _dicomRetrieveConfigurationAETitle; }
        }

        public string DicomRetrieveConfigurationPort
        {
            get { return _dicomRetrieveConfigurationPort; }
        }

        public string DicomStorageConfigurationAETitle
        {
            get { return _dicomStorageConfigurationAETitle; }
        }

        public string DicomStorageConfigurationPort
        {
            get { return _dicomStorageConfigurationPort; }
        }
        #endregion

        #region Private Methods

        private void ReadXml(string xmlString)
        {
            XmlDocument doc = new XmlDocument();

            doc.LoadXml(xmlString);

            // Without a forumConfiguration element nothing is read, and all values stay null.
            XmlNode fConfigXmlNode = doc.SelectSingleNode(_forumConfiguration);

            if (fConfigXmlNode != null)
            {
                // The DICOM element must exist, but it only gates the section lookups, which start
                // from the forum node instead.
                XmlNode dicomConfigXmlNode = fConfigXmlNode.SelectSingleNode(_dicomConfiguration);

                if (dicomConfigXmlNode != null)
                {
                    // Because the path starts with //, this finds the first such element anywhere
                    // in the document, not just under the forum node. The four sections are looked
                    // up independently, so one missing section does not stop the rest.
                    XmlNode dicomModalityWorklistConfigurationNode =
                        fConfigXmlNode.SelectSingleNode(_dicomModalityWorklistConfiguration);

                    if (dicomModalityWorklistConfigurationNode != null)
                    {
                        LoadDicomModalityWorkListConfiguration(dicomModalityWorklistConfigurationNode);
                    }


                    XmlNode dicomQueryConfigurationNode = fConfigXmlNode.SelectSingleNode(_dicomQueryConfiguration);

                    if (dicomQueryConfigurationNode != null)
                    {
                        LoadDicomQueryConfiguration(dicomQueryConfigurationNode);
                    }


                    XmlNode dicomRetrieveConfigurationNode =
                        fConfigXmlNode.SelectSingleNode(_dicomRetrieveConfiguration);

                    if (dicomRetrieveConfigurationNode != null)
                    {
                        LoadDicomRetrieveConfiguration(dicomRetrieveConfigurationNode);
                    }


                    XmlNode dicomStorageConfigurationNode =
                        fConfigXmlNode.SelectSingleNode(_dicomStorageConfiguration);

                    if (dicomStorageConfigurationNode != null)
                    {
                        LoadDicomStorageConfiguration(dicomStorageConfigurationNode);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the title and port text of the worklist section. The node indexer returns the
        /// first child element with that name, or null, which leaves the field as it was. An
        /// element that is present but empty yields an empty string, and InnerText joins the text
        /// of all its descendants.
        /// </summary>
        private void LoadDicomModalityWorkListConfiguration(XmlNode dicomModalityWorklistNode)
        {
            if (dicomModalityWorklistNode[_applicationEntityTitle] != null)
            {
                _dicomModalityWorkListConfigurationAETitle =
                    dicomModalityWorklistNode[_applicationEntityTitle].InnerText;
            }

            if (dicomModalityWorklistNode[_port] != null)
            {
                _dicomModalityWorkListConfigurationPort = dicomModalityWorklistNode[_port].InnerText;
            }
        }

        /// <summary>
        /// Same pattern as the worklist loader, for the query section's fields.
        /// </summary>
        private void LoadDicomQueryConfiguration(XmlNode dicomQueryConfigurationNode)
        {
            if (dicomQueryConfigurationNode[_applicationEntityTitle] != null)
            {
                _dicomQueryConfigurationAETitle = dicomQueryConfigurationNode[_applicationEntityTitle].InnerText;
            }

            if (dicomQueryConfigurationNode[_port] != null)
            {
                _dicomQueryConfigurationPort = dicomQueryConfigurationNode[_port].InnerText;
            }
        }

        /// <summary>
        /// Same pattern for the retrieve section.
        /// </summary>
        private void LoadDicomRetrieveConfiguration(XmlNode dicomRetrieveConfigurationNode)
        {
            if (dicomRetrieveConfigurationNode[_applicationEntityTitle] != null)
            {
                _dicomRetrieveConfigurationAETitle = dicomRetrieveConfigurationNode[_applicationEntityTitle].InnerText;
            }

            if (dicomRetrieveConfigurationNode[_port] != null)
            {
                _dicomRetrieveConfigurationPort = dicomRetrieveConfigurationNode[_port].InnerText;
            }
        }

        /// <summary>
        /// Same pattern for the storage section.
        /// </summary>
        private void LoadDicomStorageConfiguration(XmlNode dicomStorageConfigurationNode)
        {
            if (dicomStorageConfigurationNode[_applicationEntityTitle] != null)
            {
                _dicomStorageConfigurationAETitle = dicomStorageConfigurationNode[_applicationEntityTitle].InnerText;
            }

            if (dicomStorageConfigurationNode[_port] != null)
            {
                _dicomStorageConfigurationPort = dicomStorageConfigurationNode[_port].InnerText;
            }
        }


        #endregion

    }
}
