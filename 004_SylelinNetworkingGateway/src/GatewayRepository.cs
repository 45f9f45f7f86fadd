/*
 * Keeps the gateway's settings in an XML repository file under the common data folder and moves
 * them to and from the NIM configuration. Construction loads that file when it exists. Otherwise
 * it starts from an embedded template, optionally filled from the NIM configuration shipped beside
 * the assembly, and writes nothing to disk on that path. CreateWorkingConfig goes the other way:
 * it copies the repository's values into a fresh NimConfig and saves that as the runtime NIM file.
 * Gateway-specific values use XPath tags under the nim prefix, while the NIM settings themselves
 * are inherited from BaseConfigData.
 */
namespace Sylelin.Networking.Gateway
{
    using System.Xml;
    using System.IO;
    using System.Windows.Forms;
    
    public class GatewayRepository : BaseConfigData
    {

        #region XML Tag
        
        // Tag for Local IP address
        private const string TagLocalIP = "//nim:config/nim:Gateway/nim:localIP";

        // Tag for Client port
        private const string TagClientPort = "//nim:config/nim:Gateway/nim:clientPort";

        // Tag for Commitment Same As Storage
        private const string TagCommitmentAsStorage = "//nim:config/nim:Gateway/nim:commitmentSameAsStorage";

        // Tag for Query Same As Storage
        private const string TagQueryAsStorage = "//nim:config/nim:Gateway/nim:querySameAsStorage";

        // Tag for Retrieve Same As Storage
        private const string TagRetrieveAsStorage = "//nim:config/nim:Gateway/nim:retrieveSameAsStorage";

        // Tag for Server Port
        private const string TagServerPort = "//nim:config/nim:Gateway/nim:serverPort";

        /// <summary>
        /// A loaded document may lack this flag. AddDisableTempAETNode appends it with the value
        /// false.
        /// </summary>
        private const string TagDisableTempAET = "//nim:config/nim:Gateway/nim:DisableTempAET";

        #endregion

        #region Static Methods

        // Repository File name
        private const string REPOSITORY_FILE_NAME = "GatewayRepository.xml";

        // Full path of repository file.
        private static readonly string _repositoryPath;

        /// <summary>
        /// Fixes the repository path once per process. Every constructor and AddDisableTempAETNode
        /// use this same file.
        /// </summary>
        static GatewayRepository()
        {
            // Get the complete path for the NIM configuration
            _repositoryPath = System.IO.Path.Combine(Sylelin.Networking.Gateway.CommonValues.CommonDataPath, REPOSITORY_FILE_NAME);
        }

        /// <summary>
        /// Create an GatewayConfigXmlWrapper object using xml document in internal.
        /// </summary>
        /// <returns></returns>
        public static GatewayRepository CreateFromResourceTemplate()
        {
            // Builds from the embedded template without checking the disk. AddDisableTempAETNode
            // can still save to the repository path if the template lacks the flag.
            return new GatewayRepository(Sylelin.Networking.Gateway.Properties.Resources.GatewayRepository);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GatewayRepository() : this(true)
        {
            // Runs after this(true) has already loaded. An existing file is loaded a second time,
            // and a missing one rebuilds the template and reads the NIM configuration again.
            if (System.IO.File.Exists(_repositoryPath))
            {
                this.Load();
            }
            else
            {
                LoadFromTemplateAndOriginalConfig(true);
            }
        }

        /// <summary>
        /// With useConfig false and no file on disk, the result is the bare template with none of
        /// the NIM values copied in.
        /// </summary>
        public GatewayRepository(bool useConfig)
            : base(_repositoryPath)
        {
            if (System.IO.File.Exists(_repositoryPath))
            {
                this.Load();
                // Only the file-loaded path adds a missing DisableTempAET element, and doing so
                // can rewrite the file on disk.
                AddDisableTempAETNode();
            }
            else
            {
                LoadFromTemplateAndOriginalConfig(useConfig);
            }

        }

        public GatewayRepository(string xml)
            : base(_repositoryPath)
        {
            // Set the XmlContent
            this.XmlContent = xml;
            // Any xml string replaces the document. If that string lacks the flag, adding the flag
            // also saves this content over the repository file.
            AddDisableTempAETNode();
        }

        /// <summary>
        /// A new NimConfig reads the shipped config.xml and rewrites its Java paths relative to the
        /// assembly folder before its values are copied. Its Loaded flag is not checked here,
        /// unlike in CreateWorkingConfig.
        /// </summary>
        private void LoadFromTemplateAndOriginalConfig(bool useConfig)
        {
            this._doc.LoadXml(Sylelin.Networking.Gateway.Properties.Resources.GatewayRepository);
            if (useConfig)
            {
                NimConfig nimCfg = new NimConfig();

                this.LocalNimAE = nimCfg.LocalNimAE;

                this.LocalNimPort = nimCfg.LocalNimPort;
                this.MwlAE = nimCfg.MwlAE;
                this.MwlIP = nimCfg.MwlIP;
                this.MwlPort = nimCfg.MwlPort;
                this.StorageAE = nimCfg.StorageAE;
                this.StorageIP = nimCfg.StorageIP;
                this.StoragePort = nimCfg.StoragePort;
                this.StorageCommitmentAE = nimCfg.StorageCommitmentAE;
                this.StorageCommitmentIP = nimCfg.StorageCommitmentIP;
                this.StorageCommitmentPort = nimCfg.StorageCommitmentPort;
                this.QueryAE = nimCfg.QueryAE;
                this.QueryIP = nimCfg.QueryIP;
                this.QueryPort = nimCfg.QueryPort;
                this.RetrieveAE = nimCfg.RetrieveAE;
                this.RetrieveIP = nimCfg.RetrieveIP;
                this.RetrievePort = nimCfg.RetrievePort;
                this.PPSManagerAE = nimCfg.PPSManagerAE;
                this.PPSManagerIP = nimCfg.PPSManagerIP;
                this.PPSManagerPort = nimCfg.PPSManagerPort;
                this.MaxQueryResp = nimCfg.MaxQueryResp;
                this.MaxAssocIdleTime = nimCfg.MaxAssocIdleTime;
                this.DimseRspTimeout = nimCfg.DimseRspTimeout;
                this.NetworkTimeout = nimCfg.NetworkTimeout;
                this.DisableExtendedNegotiation = nimCfg.DisableExtendedNegotiation;
            }
        }

        #endregion

        /// <summary>
        /// Local IP address
        /// </summary>
        public string GatewayLocalIP
        {
            get { return this.GetDomValue(TagLocalIP); }
            set { this.SetDomValue(TagLocalIP, value); }
        }

        /// <summary>
        /// Client port
        /// </summary>
        public string GatewayClientPort
        {
            get { return this.GetDomValue(TagClientPort); }
            set { this.SetDomValue(TagClientPort, value); }
        }

        /// <summary>
        /// Commitment Same As Storage
        /// </summary>
        public bool StorageCommitSameAsStorage
        {
            get { return this.GetBoolDomValue(TagCommitmentAsStorage); }
            set { this.SetBoolDomValue(TagCommitmentAsStorage, value); }
        }

        /// <summary>
        /// Query Same As Storage
        /// </summary>
        public bool QuerySameAsStorage
        {
            get { return this.GetBoolDomValue(TagQueryAsStorage); }
            set { this.SetBoolDomValue(TagQueryAsStorage, value); }
        }

        /// <summary>
        /// Retrieve Same As Storage
        /// </summary>
        public bool RetrieveSameAsStorage
        {
            get { return this.GetBoolDomValue(TagRetrieveAsStorage); }
            set { this.SetBoolDomValue(TagRetrieveAsStorage, value); }
        }

        /// <summary>
        /// Server port
        /// </summary>
        public string ServerPort
        {
            get { return this.GetDomValue(TagServerPort); }
            set { this.SetDomValue(TagServerPort, value); }
        }

        /// <summary>
        /// DisableTempAET
        /// </summary>
        public bool DisableTempAET
        {
            get { return this.GetBoolDomValue(TagDisableTempAET); }
            set { this.SetBoolDomValue(TagDisableTempAET, value); }
        }

        /// <summary>
        /// Read or Write the string of XML contents.
        /// </summary>
        public string XmlContent
        {
            get
            {
                // The whole repository as one string.
                return this._doc.OuterXml;
            }
            set
            {
                // Replaces the whole document in memory without saving it.
                this._doc.LoadXml(value);
            }
        }

        /// <summary>
        /// Create a working configuration by copying the configuration file data to the
        /// application data directory.
        /// </summary>
        /// <returns></returns>
        public bool CreateWorkingConfig()
        {            
            // Starts from the shipped config, so any settings not copied below keep their
            // installed values. Returns false without saving if that file did not load.
            NimConfig tempNimCfg = new NimConfig();

            if (!tempNimCfg.Loaded)
            {
                return false;
            }

            tempNimCfg.LocalNimAE = this.LocalNimAE;
            tempNimCfg.LocalNimPort = this.LocalNimPort;
            tempNimCfg.MwlAE = this.MwlAE;
            tempNimCfg.MwlIP = this.MwlIP;
            tempNimCfg.MwlPort = this.MwlPort;
            tempNimCfg.StorageAE = this.StorageAE;
            tempNimCfg.StorageIP = this.StorageIP;
            tempNimCfg.StoragePort = this.StoragePort;
            tempNimCfg.StorageCommitmentAE = this.StorageCommitmentAE;
            tempNimCfg.StorageCommitmentIP = this.StorageCommitmentIP;
            tempNimCfg.StorageCommitmentPort = this.StorageCommitmentPort;
            tempNimCfg.QueryAE = this.QueryAE;
            tempNimCfg.QueryIP = this.QueryIP;
            tempNimCfg.QueryPort = this.QueryPort;
            tempNimCfg.RetrieveAE = this.RetrieveAE;
            tempNimCfg.RetrieveIP = this.RetrieveIP;
            tempNimCfg.RetrievePort = this.RetrievePort;
            // The PPS manager entries are filled from the storage AE, IP and port, not from this
            // repository's own PPS manager values.
            tempNimCfg.PPSManagerAE = this.StorageAE;
            tempNimCfg.PPSManagerIP = this.StorageIP;
            tempNimCfg.PPSManagerPort = this.StoragePort;
            tempNimCfg.MaxQueryResp = this.MaxQueryResp;
            tempNimCfg.MaxAssocIdleTime = this.MaxAssocIdleTime;
            tempNimCfg.DimseRspTimeout = this.DimseRspTimeout;
            tempNimCfg.NetworkTimeout = this.NetworkTimeout;
            tempNimCfg.DisableExtendedNegotiation = this.DisableExtendedNegotiation;

            // NimConfig.Save writes to the working config path in the common data folder, never
            // back to the shipped file.
            return tempNimCfg.Save();
        }

        private void AddDisableTempAETNode()
        {
            // If the flag exists in any form, nothing changes.
            XmlNode node = _doc.SelectSingleNode(TagDisableTempAET, _namespace);
            if (node == null)
            {
                XmlNode nodeGateway = _doc.SelectSingleNode("//nim:config/nim:Gateway", _namespace);
                if (nodeGateway != null)
                {
                    // The element gets the namespace URI given here and the text false. It is
                    // appended as the last child of Gateway, and the whole document is saved to
                    // the repository path at once, during construction.
                    XmlElement newElement = _doc.CreateElement("DisableTempAET", "http://www.dranovel.zenlelio.com/nim");
                    newElement.InnerText = "false";
                    nodeGateway.AppendChild(newElement);
                    _doc.Save(_repositoryPath);
                }
                else
                {
                    // Without a Gateway element, nothing is added or saved; only an error is
                    // logged.
                    SYLELIN.Utility.Logging.Logger.Log.Error("Invalid configuration file");
                }
            }
        }
    }
}
