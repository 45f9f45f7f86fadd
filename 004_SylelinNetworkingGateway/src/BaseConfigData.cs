/*
 * Wraps one XML configuration file in namespace-qualified XPath accessors for DICOM peer endpoints
 * and gateway timeouts. The constructor prepares an empty document and a namespace manager, Load
 * fills the document from a file, the properties read or overwrite node text in that in-memory
 * document, and Save writes it back out. Nothing reaches disk until Save is called. Every accessor
 * depends on the lookup helpers inherited from BaseXmlDataHandler, and Loaded reports whether a
 * load has succeeded.
 */
using System;
using System.Text;
using System.Xml;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    public abstract class BaseConfigData : BaseXmlDataHandler
    {
        #region XML tags

        /// <summary>
        /// Every XPath uses the nim prefix, which only resolves through the namespace manager set
        /// up in the constructor. The DICOM endpoint paths sit under config/DICOM while the timeout
        /// settings sit under config/NIM, so a file needs both branches for every property to find
        /// its node.
        /// </summary>
        private const string TagNimAE = "//nim:config/nim:DICOM/nim:NIM/nim:AE";
        private const string TagNimPort = "//nim:config/nim:DICOM/nim:NIM/nim:Port";
        private const string TagMwlAE = "//nim:config/nim:DICOM/nim:MWL/nim:AE";
        private const string TagMwlIP = "//nim:config/nim:DICOM/nim:MWL/nim:IP";
        private const string TagMwlPort = "//nim:config/nim:DICOM/nim:MWL/nim:Port";
        private const string TagStorageAE = "//nim:config/nim:DICOM/nim:Storage/nim:AE";
        private const string TagStorageIP = "//nim:config/nim:DICOM/nim:Storage/nim:IP";
        private const string TagStoragePort = "//nim:config/nim:DICOM/nim:Storage/nim:Port";
        private const string TagStorageCommitmentAE = "//nim:config/nim:DICOM/nim:StorageCommitment/nim:AE";
        private const string TagStorageCommitmentIP = "//nim:config/nim:DICOM/nim:StorageCommitment/nim:IP";
        private const string TagStorageCommitmentPort = "//nim:config/nim:DICOM/nim:StorageCommitment/nim:Port";
        private const string TagQueryAE = "//nim:config/nim:DICOM/nim:Query/nim:AE";
        private const string TagQueryIP = "//nim:config/nim:DICOM/nim:Query/nim:IP";
        private const string TagQueryPort = "//nim:config/nim:DICOM/nim:Query/nim:Port";
        private const string TagRetrieveAE = "//nim:config/nim:DICOM/nim:Retrieve/nim:AE";
        private const string TagRetrieveIP = "//nim:config/nim:DICOM/nim:Retrieve/nim:IP";
        private const string TagRetrievePort = "//nim:config/nim:DICOM/nim:Retrieve/nim:Port";
        private const string TagPpsManagerAE = "//nim:config/nim:DICOM/nim:PPSManager/nim:AE";
        private const string TagPpsManagerIP = "//nim:config/nim:DICOM/nim:PPSManager/nim:IP";
        private const string TagPpsManagerPort = "//nim:config/nim:DICOM/nim:PPSManager/nim:Port";
        private const string TagMaxQueryResp = "//nim:config/nim:NIM/nim:max-values-query-responses";
        private const string TagMaxAssocIdleTime = "//nim:config/nim:NIM/nim:max-association-idle-time";
        private const string TagDimseRspTimeout = "//nim:config/nim:NIM/nim:dimse-rsp-timeout";
        private const string TagNetworkTimeout = "//nim:config/nim:NIM/nim:network-timeout";
        private const string TagDisableExtendedNegotiation = "//nim:config/nim:NIM/nim:disable-extended-negotiation";
        #endregion
       
        /// <summary>
        /// _path is the default target of both Load() and Save(); Load(string) does not change it,
        /// so a document loaded from another source is still saved to the constructor path by
        /// Save().
        /// </summary>
        protected string _path;
        protected bool _loaded;
        protected UTF8Encoding _theEncoder;

        // c_tor
        public BaseConfigData(string path)
        {
            // Rejecting a null or empty path here guarantees that Load() and Save() always have a
            // default target; the error is logged before it is thrown.
            if (path == null || path == string.Empty)
            {
                Logger.Log.Error("Xml Repository path is empty or null");
                throw new ArgumentException("Xml Repository path is empty or null");
            }

            // The encoder writes no byte-order mark and throws on invalid characters instead of
            // substituting them, so Save returns false rather than writing altered text.
            _theEncoder = new UTF8Encoding(false, true);
            _path = path;
            _doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            _doc.XmlResolver = null;
            _namespace = new XmlNamespaceManager(_doc.NameTable);
            // The prefix registered here must match the one used in every tag constant above.
            _namespace.AddNamespace("nim", "http://www.dranovel.zenlelio.com/nim");
        }

        public void Load()
        {
            Load(_path);
        }

        /// <summary>
        /// On success _loaded becomes true; on any failure the exception is logged and swallowed
        /// and _loaded is not set, so callers must check Loaded rather than wait for an exception.
        /// </summary>
        public void Load(string source)
        {
            try
            {
                _doc.Load(source);
                _loaded = true;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(string.Format("Cannot load the document from {0}", source), ex);
                _doc = null;
            }
        }

        /// <summary>
        /// Virtual, so a derived class may replace the default save; the overload that takes a path
        /// is not virtual.
        /// </summary>
        public virtual bool Save()
        {
            return Save(_path);
        }

        /// <summary>
        /// Writes the whole document indented through the strict UTF-8 encoder and returns true
        /// only when writing and closing both succeed; any exception is logged and the writer is
        /// closed before false is returned.
        /// </summary>
        public bool Save(string path)
        {
            XmlTextWriter textWriter = null;
            try
            {
                textWriter = new XmlTextWriter(path, _theEncoder);
                textWriter.Formatting = Formatting.Indented;
                _doc.Save(textWriter);
                textWriter.Close();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(string.Format("Cannot save the document into {0}", path), ex);
                if (textWriter != null)
                {
                    textWriter.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// True after at least one successful Load; nothing in this class resets it.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
        }

        /// <summary>
        /// Each string property reads the text of its node through GetDomValue, which yields an
        /// empty string when the node is missing, and writes through SetDomValue, which only logs
        /// when it is missing. Ports and timeouts are kept as unvalidated text, so callers must
        /// parse them.
        /// </summary>
        public string LocalNimAE
        {
            get { return GetDomValue(TagNimAE); }
            set { SetDomValue(TagNimAE, value); }
        }

        public string LocalNimPort
        {
            get { return GetDomValue(TagNimPort); }
            set { SetDomValue(TagNimPort, value); }
        }

        public string MwlAE
        {
            get { return GetDomValue(TagMwlAE); }
            set { SetDomValue(TagMwlAE, value); }
        }

        public string MwlIP
        {
            get { return GetDomValue(TagMwlIP); }
            set { SetDomValue(TagMwlIP, value); }
        }

        public string MwlPort
        {
            get { return GetDomValue(TagMwlPort); }
            set { SetDomValue(TagMwlPort, value); }
        }

        public string StorageAE
        {
            get { return GetDomValue(TagStorageAE); }
            set { SetDomValue(TagStorageAE, value); }
        }

        public string StorageIP
        {
            get { return GetDomValue(TagStorageIP); }
            set { SetDomValue(TagStorageIP, value); }
        }

        public string StoragePort
        {
            get { return GetDomValue(TagStoragePort); }
            set { SetDomValue(TagStoragePort, value); }
        }

        public string StorageCommitmentAE
        {
            get { return GetDomValue(TagStorageCommitmentAE); }
            set { SetDomValue(TagStorageCommitmentAE, value); }
        }

        public string StorageCommitmentIP
        {
            get { return GetDomValue(TagStorageCommitmentIP); }
            set { SetDomValue(TagStorageCommitmentIP, value); }
        }

        public string StorageCommitmentPort
        {
            get { return GetDomValue(TagStorageCommitmentPort); }
            set { SetDomValue(TagStorageCommitmentPort, value); }
        }

        public string QueryAE
        {
            get { return GetDomValue(TagQueryAE); }
            set { SetDomValue(TagQueryAE, value); }
        }

        public string QueryIP
        {
            get { return GetDomValue(TagQueryIP); }
            set { SetDomValue(TagQueryIP, value); }
        }

        public string QueryPort
        {
            get { return GetDomValue(TagQueryPort); }
            set { SetDomValue(TagQueryPort, value); }
        }

        public string RetrieveAE
        {
            get { return GetDomValue(TagRetrieveAE); }
            set { SetDomValue(TagRetrieveAE, value); }
        }

        public string RetrieveIP
        {
            get { return GetDomValue(TagRetrieveIP); }
            set { SetDomValue(TagRetrieveIP, value); }
        }

        public string RetrievePort
        {
            get { return GetDomValue(TagRetrievePort); }
            set { SetDomValue(TagRetrievePort, value); }
        }

        public string PPSManagerAE
        {
            get { return GetDomValue(TagPpsManagerAE); }
            set { SetDomValue(TagPpsManagerAE, value); }
        }

        public string PPSManagerIP
        {
            get { return GetDomValue(TagPpsManagerIP); }
            set { SetDomValue(TagPpsManagerIP, value); }
        }

        public string PPSManagerPort
        {
            get { return GetDomValue(TagPpsManagerPort); }
            set { SetDomValue(TagPpsManagerPort, value); }
        }

        public string MaxQueryResp
        {
            get { return GetDomValue(TagMaxQueryResp); }
            set { SetDomValue(TagMaxQueryResp, value); }
        }

        public string MaxAssocIdleTime
        {
            get { return GetDomValue(TagMaxAssocIdleTime); }
            set { SetDomValue(TagMaxAssocIdleTime, value); }
        }

        public string DimseRspTimeout
        {
            get { return GetDomValue(TagDimseRspTimeout); }
            set { SetDomValue(TagDimseRspTimeout, value); }
        }

        public string NetworkTimeout
        {
            get { return GetDomValue(TagNetworkTimeout); }
            set { SetDomValue(TagNetworkTimeout, value); }
        }

        /// <summary>
        /// Unlike the string properties, the getter throws when the node is missing or its text is
        /// not true, false, 1 or 0 in any letter case; the setter always writes true or false.
        /// </summary>
        public bool DisableExtendedNegotiation
        {
            get { return GetBoolDomValue(TagDisableExtendedNegotiation); }
            set { SetBoolDomValue(TagDisableExtendedNegotiation, value); }
        }

    }
}
