/*
 * Edits a gateway service's configuration in a tray-resident Windows Forms dialog. The constructor
 * opens a channel through ConfiguratorClientCommunicator, fetches the configuration XML into a
 * GatewayRepository and copies it into the controls. Edits set dirty flags in the static
 * TestStatusHolder, which drives the status label, the tab captions and the undo buttons. Testing
 * validates the fields, sends the repository back with SET_CONFIGURATION, then runs
 * VerificationRunner and sets one traffic light per remote provider. Auto-configuration discovers
 * forum services and fills the remote fields, and temporary-AE mode fetches the local AE title and
 * port from FORUMAETitleProvider. GetDataFromServerToGui must run before anything that touches
 * _communicator or _repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace Sylelin.Networking.Gateway
{
    using System.Data;
    using System.Linq;
    using System.Security.Principal;
    using System.Windows.Forms.VisualStyles;
    using System.Xml;

    using Sylelin.GenericDevice.AutoConfiguration;
    using Sylelin.Networking.DicomConfiguration.Core;
    using Sylelin.Networking.Gateway.Controls;
    using Sylelin.Networking.Gateway.Debug;

    using SYLELIN.Utility.Logging;

    /// <summary>
    /// A fixed dialog with no control box. Alt+F4 is swallowed and OK only hides the form, so it is
    /// closed or brought back through the tray icon menu or a show-first-instance window message.
    /// </summary>
    public class NimConfigurationControl : Form
    {
        #region Private Constants and Properties

        /// <summary>
        /// Dirty is never stored. TestStatusHolder.Status reports it whenever either dirty flag is
        /// set and throws if code tries to assign it, so the other values record only the outcome
        /// of the last save or test.
        /// </summary>
        private enum TestStatus
        {
            None,
            Dirty,
            InProgress,
            Successful,
            Failure,
            NoResponse
        }

        /// <summary>
        /// Passed as the timeout argument of every PerformCommand call made from this class,
        /// through _timeout.
        /// </summary>
        const int DEFAULT_TIMEOUT = 60;
        /// <summary>
        /// Three times the default, 3 × 60 = 180, and handed to VerificationRunner.Execute, because
        /// a verification run contacts every configured provider.
        /// </summary>
        const int VERIFICATION_TIMEOUT = 3 * DEFAULT_TIMEOUT;
        const int idxAE = 0;
        const int idxIpAddress = 1;
        const int idxPort = 2;

        /// <summary>
        /// The timeout value used by every direct PerformCommand call in this class: configuration
        /// get and set, connections, undocumented settings, announcements and service info.
        /// </summary>
        private int _timeout = DEFAULT_TIMEOUT;

        /// <summary>
        /// Starts at 8080, is replaced by the Port of the forum chosen in AutoConnect and is reset
        /// to 8080 when discovery finds none. It reaches _repository.ServerPort only when
        /// CopyFromGuiToRepository runs next, and the GetTempAET calls read that repository value.
        /// </summary>
        private int _serverPort = 8080;

        /// <summary>
        /// Rebuilt by SetForumConfiguration from the chosen service's AutoConfiguration data and
        /// read for the AE titles and ports of the five remote providers.
        /// </summary>
        private IReadXmlValues readXmlValues;
        /// <summary>
        /// Holds the service list returned by the last discovery in AutoConnect. The count of this
        /// list picks between the not-found message, direct use of the only service, and the
        /// selection dialog.
        /// </summary>
        private IList<IServiceInfo> _getForumInfo;

        /// <summary>
        /// Inclusive lower limit of the maximum query response count that ValidateFields checks
        /// through CheckRange.
        /// </summary>
        readonly int MIN_QRY_RESP = 10;
        /// <summary>
        /// Inclusive upper limit for the same field. Entering 5000 fails, and the error text is
        /// formatted with "10" and "4999".
        /// </summary>
        readonly int MAX_QRY_RESP = 4999;
        /// <summary>
        /// The idle time is typed in seconds. CopyFromGuiToRepository appends "000" before storing
        /// it, so the accepted 10–60 becomes 10000–60000 in the repository.
        /// </summary>
        readonly int MIN_ASSOC_IDLE_TIME = 10;       /* seconds */
        readonly int MAX_ASSOC_IDLE_TIME = 60;       /* seconds */
        /// <summary>
        /// Same seconds-to-"000" handling as the idle time. ValidateFields accepts 10 through 60
        /// inclusive.
        /// </summary>
        readonly int MIN_DIMSE_TIMEOUT = 10;         /* seconds */
        readonly int MAX_DIMSE_TIMEOUT = 60;         /* seconds */
        /// <summary>
        /// Network timeout limits in seconds, checked inclusively: 5 and 20 pass, 4 and 21 get an
        /// out-of-range error.
        /// </summary>
        readonly int MIN_NET_TIMEOUT = 5;            /* seconds */
        readonly int MAX_NET_TIMEOUT = 20;           /* seconds */
        /// <summary>
        /// Upper bound for every port check. The lower bound is 1 for the local AE and the remote
        /// providers and 1025 for the gateway client port.
        /// </summary>
        readonly int MAX_TCPIP_PORT = 65535;

        /// <summary>
        /// Milliseconds the Test retry loop blocks after asking the service to start announcing,
        /// before it verifies again.
        /// </summary>
        readonly int ANNOUNCE_VERIFY_DELAY = 2000; // Delay in ms

        /// <summary>
        /// Defaults to 3 and is overridden by the NumberofRetry app setting when it parses as an
        /// int. It bounds both the GetTempAET attempt loops and the verification retries in Test. A
        /// value of 0 makes the GetTempAET loops make no attempt at all.
        /// </summary>
        int NumberofRetry = 3;

        #endregion // Private Constants and Properties

        #region Private Fields

        private System.Windows.Forms.Button _btnAdvUndo;
        private System.Windows.Forms.Button _btnGeneralUndo;
        private System.Windows.Forms.Button _btnOK;
        private System.Windows.Forms.Button _btnRefreshConnections;
        private System.Windows.Forms.Button _btnTest;
        private System.Windows.Forms.ComboBox _cboLocalIPAddr;
        private System.Windows.Forms.CheckBox _chkBoxDumpRequest;
        private System.Windows.Forms.CheckBox _chkBoxDumpResponse;
        private System.Windows.Forms.CheckBox _chkBoxDumpXml;
        private System.Windows.Forms.CheckBox _chkBoxUseExtendedLog;
        private System.Windows.Forms.CheckBox _chkQuerySame;
        private System.Windows.Forms.CheckBox _chkRetrieveSame;
        private System.Windows.Forms.CheckBox _chkStorageCommitSame;
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private string _configTestDir;
        private System.Windows.Forms.GroupBox _grpActiveConnections;
        private System.Windows.Forms.GroupBox _grpUndocSettings;
        private System.Windows.Forms.ListBox _listBoxConnections;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtDimseTimeout;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtGatewayClientPort;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtMaxAssocIdleTime;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtMaxQryResp;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _mtxtMWLIPAddr;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtMWLPort;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtNetworkTimeout;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtPort;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _mtxtQueryIPAddr;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtQueryPort;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _mtxtRetrieveIPAddr;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtRetrievePort;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _mtxtStorageCommitIPAddr;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtStorageCommitPort;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _mtxtStorageIPAddr;
        private Sylelin.Networking.Gateway.Controls.DigitalTextBox _mtxtStoragePort;
        private Sylelin.Networking.Gateway.Controls.TrafficLight _stoplightMWL;
        private Sylelin.Networking.Gateway.Controls.TrafficLight _stoplightQuery;
        private Sylelin.Networking.Gateway.Controls.TrafficLight _stoplightRetrieve;
        private Sylelin.Networking.Gateway.Controls.TrafficLight _stoplightStorage;
        private Sylelin.Networking.Gateway.Controls.TrafficLight _stoplightStorageCommit;
        private System.Windows.Forms.TabControl _tabControl;
        private System.Windows.Forms.TabPage _tabTestDetails;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtAETitle;
        private Sylelin.Networking.Gateway.Controls.HostnameTextBox _txtLocalHostName;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtMWLAETitle;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtQueryAETitle;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtRetrieveAETitle;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtStorageAETitle;
        private Sylelin.Networking.Gateway.Controls.AeTitleTextBox _txtStorageCommitAETitle;
        private string _advancedCaption;
        private System.ComponentModel.IContainer components;
        private string _configToolTitle;
        private string _generalCaption;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox grpLocalAE;
        private System.Windows.Forms.GroupBox grpRemoteAE;
        private System.Windows.Forms.GroupBox grpTimeouts;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblAETitle;
        private System.Windows.Forms.Label lblAETitleCaption;
        private System.Windows.Forms.Label lblDimseTimeout;
        private System.Windows.Forms.Label lblIPAddrCaption;
        private System.Windows.Forms.Label lblLocalIPAddr;
        private System.Windows.Forms.Label lblMaxAssocIdleTime;
        private System.Windows.Forms.Label lblMaxQryResp;
        private System.Windows.Forms.Label lblMaxQryRespRange;
        private System.Windows.Forms.Label lblMWLProvider;
        private System.Windows.Forms.Label lblNetworkTimeout;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblPortCaption;
        private System.Windows.Forms.Label lblQueryProvider;
        private System.Windows.Forms.Label lblRetrieveProvider;
        private System.Windows.Forms.Label lblStorageCommit;
        private System.Windows.Forms.Label lblStorageProvider;
        private System.Windows.Forms.TabPage _tabAdvanced;
        private System.Windows.Forms.TabPage _tabGeneral;
        private System.Windows.Forms.TextBox _txtTestResponse;
        private System.Windows.Forms.Label _lblTestStatus;
        /// <summary>
        /// Opened by GetDataFromServerToGui and replaced whenever that method runs again from the
        /// Get Configuration button. Every command in this class goes through it.
        /// </summary>
        private ConfiguratorClientCommunicator _communicator;
        private System.Windows.Forms.CheckBox _chkBoxEnableExtendedNegotiation;
        private System.Windows.Forms.Button _btnApplyUndocSettings;
        private System.Windows.Forms.Button _btnGetConfiguration;
        private System.Windows.Forms.GroupBox _grpServiceSearch;
        /// <summary>
        /// Created from the fetched XML in GetRepositoryData. It holds each value as a string, and
        /// the undo actions restore the controls from it.
        /// </summary>
        private GatewayRepository _repository;
        private System.Windows.Forms.CheckBox _chkBoxLogBroadcast;
        private System.Windows.Forms.CheckBox _chkBoxRestrictConcurrency;
        private System.Windows.Forms.Button _btnUndoUndoc;
        private System.Windows.Forms.Button _btnAutoConfig;
        private System.Windows.Forms.NotifyIcon _notifyIconGateway;
        private System.Windows.Forms.ContextMenuStrip _contextMenuStripForGateway;
        private System.Windows.Forms.ToolStripMenuItem _menuToolStripOpen;
        private System.Windows.Forms.ToolStripMenuItem _menuToolStripExit;
        /// <summary>
        /// Its Maximum is 10 and it advances one step for each AttemptToConnect event while the
        /// channel is being opened.
        /// </summary>
        private ProgressShowUp _progressDialog;
        private System.Windows.Forms.CheckBox _chkBoxEnableEditAET;
        /// <summary>
        /// Taken from FORUMAETitleProvider.IsTempAETMode in the constructor. Together with the edit
        /// checkbox it decides IsTemporaryAeMode.
        /// </summary>
        private bool AllowToCreateTempAET;
        /// <summary>
        /// Set only when AutoConnect catches an exception. _btnAutoConfig_Click uses it to offer
        /// switching off temporary-AE mode, but not when the failure was a validation error or a
        /// cancelled selection.
        /// </summary>
        private bool ErrorInAutoConnet;
        /// <summary>
        /// Raised by CheckTestStatus while it saves without a test, so that CopyFromGuiToRepository
        /// stores the typed local AE and port as they are instead of fetching a temporary AE.
        /// </summary>
        private bool IsSaveWithoutTesting;
        private bool _isFirstAnnounce = true;
        /// <summary>
        /// Its GetForumInfo property performs the service discovery that AutoConnect reads.
        /// </summary>
        private DiscoverForum discoverForum = new DiscoverForum();

        #endregion // Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// The order of these steps matters. The status label is registered and the captions loaded
        /// before GetDataFromServerToGui, because copying the repository into the GUI resets the
        /// dirty flags, which writes the label and the tab captions. The progress dialog and the
        /// AttemptToConnect handler must exist before the channel is opened. The tray icon stays
        /// hidden until the data has loaded.
        /// </summary>
        public NimConfigurationControl()
        {
            try
            {
                InitializeComponent();
                _notifyIconGateway.Visible = false;
                this.ConfigurationVerified = false;
                this.ConfigurationChanged = false;
                // The result is ignored. Any failure while granting the folder rights only makes
                // the method return false.
                this.SetDirectorySecuritySettings();
                this.CheckLogFileAndTestDirectory();
                TestStatusHolder.SetStatusDisplay(_lblTestStatus);
                _generalCaption = Sylelin.Networking.Gateway.Properties.Resources.GeneralCaption;
                _advancedCaption = Sylelin.Networking.Gateway.Properties.Resources.AdvancedCaption;
                _progressDialog = new ProgressShowUp();
                _progressDialog.Maximum = 10;
                ConfiguratorClientCommunicator.AttemptToConnect += this.ConfiguratorClientCommunicator_AttemptToConnect;
                this.GetDataFromServerToGui();
                _notifyIconGateway.Visible = true;

                // In temporary-AE mode the local AE title and port boxes are enabled only when the
                // repository says temporary AEs are disabled, that is, when the user chose to edit
                // them by hand.
                this.AllowToCreateTempAET = FORUMAETitleProvider.IsTempAETMode;
                if (this.AllowToCreateTempAET)
                {
                    this._txtAETitle.Enabled = this._mtxtPort.Enabled = _repository.DisableTempAET;
                }

                this._chkBoxEnableEditAET.Visible = AllowToCreateTempAET;

                // TryParse sets retry to 0 on failure, but the field is assigned only on success,
                // so a missing or non-numeric setting leaves NumberofRetry at 3.
                int retry = 3;
                string setting = System.Configuration.ConfigurationManager.AppSettings["NumberofRetry"];
                if (setting != null)
                {
                    if (int.TryParse(setting, out retry))
                    {
                        this.NumberofRetry = retry;
                    }
                }

                // Subscribe the network adress change event to update ip combo box
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += this.OnNetworkAddressChanged;
            }
            catch (Exception ex)
            {
                // The tray icon is disposed before rethrowing so that a form that failed to
                // construct leaves no icon behind.
                var msg = "Cannot initialize Configuration Control. " + ex;
                Logger.Log.Error(msg);
                if (_notifyIconGateway != null)
                {
                    _notifyIconGateway.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Each connection attempt reported by the communicator advances the progress dialog by one
        /// step.
        /// </summary>
        private void ConfiguratorClientCommunicator_AttemptToConnect(object sender, EventArgs e)
        {
            this._progressDialog.PerformStep();
        }

        /// <summary>
        /// When true, the tray Exit item only hides the form instead of ending the application.
        /// </summary>
        public NimConfigurationControl(bool runAsComponent)
            : this()
        {
            RunAsComponent = runAsComponent;
        }

        /// <summary>
        /// Besides the designer container, this releases the progress dialog, which is created
        /// outside InitializeComponent and is not in components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_progressDialog != null)
                {
                    _progressDialog.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion //Constructors and Destructors

        #region Public Interface

        /// <summary>
        /// Set by ValidateAndSave to true when it sent the configuration and to false when nothing
        /// needed saving.
        /// </summary>
        public bool ConfigurationChanged { get; set; }        
        /// <summary>
        /// Set to true as soon as a verification run returns, whatever its result, and to false
        /// after CheckTestStatus saves without testing.
        /// </summary>
        public bool ConfigurationVerified { get; set; }

        public GatewayRepository ConfigurableData { get { return _repository; } }
        public string TestDirectory { get { return _configTestDir; } }

        /// <summary>
        /// Get a reference to the VerificationResponse object
        /// </summary>
        /// <returns>Implementor of the IVerificationResponse interface</returns>
        public IVerificationResponse GetVerificationResponse()
        {
            return VerificationResponseData; 
        }

        #endregion

        #region Private Properties

        private bool RunAsComponent { get; set; }

        private IVerificationResponse VerificationResponseData { get; set; }

        /// <summary>
        /// Adds an Allow rule granting BUILTIN\Users Modify rights on CommonDataPath. It is
        /// inherited by subfolders and files, so users can change the shared files but not their
        /// permissions or owner. Any exception makes it return false with nothing logged.
        /// </summary>
        private bool SetDirectorySecuritySettings()
        {
            try
            {
                string strAccountName = "BUILTIN\\Users";

                // Set This to the lowest level
                InheritanceFlags setLevelDown = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                // Construct our Access Rule
                // Users may change the shared files, but not their permissions or owner
                FileSystemAccessRule fsaLevelDown = new FileSystemAccessRule(
                                                                             strAccountName,
                                                                             FileSystemRights.Modify,
                                                                             setLevelDown,
                                                                             PropagationFlags.None,
                                                                             AccessControlType.Allow);

                DirectorySecurity ds = Directory.GetAccessControl(CommonValues.CommonDataPath);

                // Set Security
                ds.AddAccessRule(fsaLevelDown);

                Directory.SetAccessControl(CommonValues.CommonDataPath, ds);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returning true marks Alt+F4 as handled, so the form does not close. Every other key goes
        /// through the normal dialog-key processing.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Suppress Alt+F4
            if (keyData == (Keys.F4 | Keys.Alt))
            {
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Makes sure the GatewayTest folder under CommonDataPath exists, because its path is
        /// handed to the communicator through SetTestDirectory once the channel is open.
        /// </summary>
        private void CheckLogFileAndTestDirectory()
        {
            _configTestDir = Path.Combine(CommonValues.CommonDataPath, "GatewayTest");
            if (!Directory.Exists(_configTestDir))
            {
                Directory.CreateDirectory(_configTestDir);
            }                            
        }

        /// <summary>
        /// Writes every General and Advanced control into _repository as strings, and may fetch a
        /// temporary local AE first. SaveConfig calls it and resets the dirty flags afterwards, so
        /// writing the fetched AE back into the text boxes, which fires their TextChanged handlers,
        /// does not leave the tab marked dirty.
        /// </summary>
        private void CopyFromGuiToRepository()
        {
            // local service
            if (_cboLocalIPAddr.SelectedItem != null)
            {
                // An empty selection is stored as an empty string. Validation normally blocks
                // this, but a save must not fail on a null SelectedItem.
                _repository.GatewayLocalIP = _cboLocalIPAddr.SelectedItem.ToString();
            }
            else
            {
                // Can happen when windows message occurred.
                // Fm.xml can have localIP="" if user did not selected IP from _cboLocalIPAddr.
                // In this situation, the program can be crashed due to null.
                _repository.GatewayLocalIP = string.Empty;
            }

            bool localAeAssigned = false;
            if (this.IsSaveWithoutTesting == false)
            {
                // A fetch happens only when the local AE or the port is blank, temporary AEs are
                // allowed and the user has not chosen to edit them, and this is not a
                // save-without-test. The host is the storage-commit address. The port is the
                // repository's ServerPort as it stood before this call, because _serverPort is
                // copied into it only further down.
                if (string.IsNullOrEmpty(_txtAETitle.Text.Trim()) || string.IsNullOrEmpty(_mtxtPort.Text.Trim()))
                {
                    if (this.AllowToCreateTempAET && !this._chkBoxEnableEditAET.Checked)
                    {
                        string aeTitle = "";
                        int port = 0;
                        bool result = false;

                        // With NumberofRetry 3, calls returning false, false, true stop after the
                        // third and use its AE and port. Three failures fall back to "Gateway" and
                        // "11112".
                        for (int tryCount = 0; tryCount < this.NumberofRetry; tryCount++)
                        {
                            result = FORUMAETitleProvider.GetTempAET(_mtxtStorageCommitIPAddr.Text, Convert.ToInt32(_repository.ServerPort), out aeTitle, out port);
                            if (result)
                            {
                                break;
                            }
                        }

                        if (!result)
                        {
                            _repository.LocalNimAE = "Gateway";
                            _repository.LocalNimPort = "11112";
                        }
                        else
                        {
                            // The fetched values go to both the repository and the text boxes, so
                            // the dialog shows what was saved.
                            _repository.LocalNimAE = _txtAETitle.Text = aeTitle;
                            _repository.LocalNimPort = _mtxtPort.Text = port.ToString();
                        }
                        localAeAssigned = true;
                    }
                }
            }

            // This runs for typed values and also when the temporary path was skipped, for example
            // in a save-without-test.
            if (!localAeAssigned)
            {
                _repository.LocalNimAE = _txtAETitle.Text.Trim();
                _repository.LocalNimPort = _mtxtPort.Text;
            }

            // A blank client port becomes "51000", and it is written back into the box so the
            // display matches what is stored.
            if (_mtxtGatewayClientPort.Text.Trim() == "")
                _mtxtGatewayClientPort.Text = "51000";

            _repository.GatewayClientPort = _mtxtGatewayClientPort.Text;

            // MWL - if no input, assign white space for AE, (empty string won't get saved)
            if (!string.IsNullOrEmpty(_txtMWLAETitle.Text + _mtxtMWLIPAddr.Text + _mtxtMWLPort.Text))
            {
                _repository.MwlAE = _txtMWLAETitle.Text.Trim();
                _repository.MwlIP = _mtxtMWLIPAddr.Text.Trim();
                _repository.MwlPort = _mtxtMWLPort.Text;
            }
            else
            {
                _repository.MwlAE = " ";
                _repository.MwlIP = "";
                _repository.MwlPort = "1";
            }

            // Storage - if no input, assign white space for AE, (empty string won't get saved)
            if (!string.IsNullOrEmpty(_txtStorageAETitle.Text + _mtxtStorageIPAddr.Text + _mtxtStoragePort.Text))
            {
                _repository.StorageAE = _txtStorageAETitle.Text.Trim();
                _repository.StorageIP = _mtxtStorageIPAddr.Text.Trim();
                _repository.StoragePort = _mtxtStoragePort.Text;
            }
            else
            {
                _repository.StorageAE = " ";
                _repository.StorageIP = "";
                _repository.StoragePort = "1";
            }

            // Storage Commit - if no input, assign white space for AE, (empty string won't get saved)
            if (!string.IsNullOrEmpty(_txtStorageCommitAETitle.Text + _mtxtStorageCommitIPAddr.Text + _mtxtStorageCommitPort.Text))
            {
                _repository.StorageCommitmentAE = _txtStorageCommitAETitle.Text.Trim();
                _repository.StorageCommitmentIP = _mtxtStorageCommitIPAddr.Text.Trim();
                _repository.StorageCommitmentPort = _mtxtStorageCommitPort.Text;
            }
            else
            {
                _repository.StorageCommitmentAE = " ";
                _repository.StorageCommitmentIP = "";
                _repository.StorageCommitmentPort = "1";
            }
            // Each "same as storage" flag is stored next to its provider's values, so reloading
            // restores the read-only mirroring.
            _repository.StorageCommitSameAsStorage = _chkStorageCommitSame.Checked;

            // Query - if no input, assign white space for AE, (empty string won't get saved)
            if (!string.IsNullOrEmpty(_txtQueryAETitle.Text + _mtxtQueryIPAddr.Text + _mtxtQueryPort.Text))
            {
                _repository.QueryAE = _txtQueryAETitle.Text.Trim();
                _repository.QueryIP = _mtxtQueryIPAddr.Text.Trim();
                _repository.QueryPort = _mtxtQueryPort.Text;
            }
            else
            {
                _repository.QueryAE = " ";
                _repository.QueryIP = "";
                _repository.QueryPort = "1";
            }
            _repository.QuerySameAsStorage = _chkQuerySame.Checked;

            // Retrieve - if no input, assign white space for AE, (empty string won't get saved)
            if (!string.IsNullOrEmpty(_txtRetrieveAETitle.Text + _mtxtRetrieveIPAddr.Text + _mtxtRetrievePort.Text))
            {
                _repository.RetrieveAE = _txtRetrieveAETitle.Text.Trim();
                _repository.RetrieveIP = _mtxtRetrieveIPAddr.Text.Trim();
                _repository.RetrievePort = _mtxtRetrievePort.Text;
            }
            else
            {
                _repository.RetrieveAE = " ";
                _repository.RetrieveIP = "";
                _repository.RetrievePort = "1";
            }
            _repository.RetrieveSameAsStorage = _chkRetrieveSame.Checked;

            _repository.MaxQueryResp = _mtxtMaxQryResp.Text;
            // Seconds become milliseconds by appending "000", for example "30" becomes "30000".
            // MsecToSec reverses this with integer division when loading.
            _repository.MaxAssocIdleTime = _mtxtMaxAssocIdleTime.Text + "000";
            _repository.DimseRspTimeout = _mtxtDimseTimeout.Text + "000";
            _repository.NetworkTimeout = _mtxtNetworkTimeout.Text + "000";
            // The checkbox means enabled and the repository field means disabled, so the value is
            // negated here and again when loading.
            _repository.DisableExtendedNegotiation = (_chkBoxEnableExtendedNegotiation.Checked == false);

            _repository.ServerPort = _serverPort.ToString();

            // Temporary AE
            _repository.DisableTempAET = _chkBoxEnableEditAET.Checked;
        }

        private void CopyFromRepositoryToGui()
        {
            this.CopyFromRepositoryToGuiGeneral();
            this.CopyFromRepositoryToGuiAdvanced();
        }

        /// <summary>
        /// Writing into the boxes fires their TextChanged handlers. That marks the tab dirty and
        /// mirrors storage values into providers whose "same" box is still checked, so the provider
        /// values are written after storage and ResetDirtyGeneral clears the dirty mark at the end.
        /// </summary>
        private void CopyFromRepositoryToGuiGeneral()
        {
            string localAe = _repository.LocalNimAE;
            // A stored AE of "LOCALAET", in any case, is shown as "GW_" plus the current time. At
            // 14:03:27.045 that gives "GW_140327045". Only the box changes, and the repository
            // keeps the old value until the next save.
            if (localAe.ToUpper().Equals("LOCALAET"))
            {
                localAe = "GW_" + DateTime.Now.ToString("HHmmssfff");
            }
 
            _txtAETitle.Text = localAe;
            _mtxtPort.Text = _repository.LocalNimPort;

            _mtxtGatewayClientPort.Text = _repository.GatewayClientPort;

            // MWL - Blank AE
            if (_repository.MwlAE == " " && _repository.MwlPort == "1")
            {
                _txtMWLAETitle.Text = "";
                _mtxtMWLIPAddr.Text = "";
                _mtxtMWLPort.Text = "";
            }
            else
            {
                _txtMWLAETitle.Text = _repository.MwlAE;
                _mtxtMWLIPAddr.Text = _repository.MwlIP;
                _mtxtMWLPort.Text = _repository.MwlPort;
            }

            // Storage
            if (_repository.StorageAE == " " && _repository.StoragePort == "1")
            {
                _txtStorageAETitle.Text = "";
                _mtxtStorageIPAddr.Text = "";
                _mtxtStoragePort.Text = "";
            }
            else
            {
                _txtStorageAETitle.Text = _repository.StorageAE;
                _mtxtStorageIPAddr.Text = _repository.StorageIP;
                _mtxtStoragePort.Text = _repository.StoragePort;
            }

            // Storage Commit - Blank AE
            if (_repository.StorageCommitmentAE == " " && _repository.StorageCommitmentPort == "1")
            {
                _txtStorageCommitAETitle.Text = "";
                _mtxtStorageCommitIPAddr.Text = "";
                _mtxtStorageCommitPort.Text = "";
            }
            else
            {
                _txtStorageCommitAETitle.Text = _repository.StorageCommitmentAE;
                _mtxtStorageCommitIPAddr.Text = _repository.StorageCommitmentIP;
                _mtxtStorageCommitPort.Text = _repository.StorageCommitmentPort;
            }
            // Setting Checked fires the handler only when the value changes. A newly checked box
            // copies the storage fields over the values just written and makes them read-only.
            _chkStorageCommitSame.Checked = _repository.StorageCommitSameAsStorage;

            // Query - Blank AE
            if (_repository.QueryAE == " " && _repository.QueryPort == "1")
            {
                _txtQueryAETitle.Text = "";
                _mtxtQueryIPAddr.Text = "";
                _mtxtQueryPort.Text = "";
            }
            else
            {
                _txtQueryAETitle.Text = _repository.QueryAE;
                _mtxtQueryIPAddr.Text = _repository.QueryIP;
                _mtxtQueryPort.Text = _repository.QueryPort;
            }
            _chkQuerySame.Checked = _repository.QuerySameAsStorage;

            // Retrieve - Blank AE
            if (_repository.RetrieveAE == " " && _repository.RetrievePort == "1")
            {
                _txtRetrieveAETitle.Text = "";
                _mtxtRetrieveIPAddr.Text = "";
                _mtxtRetrievePort.Text = "";
            }
            else
            {
                _txtRetrieveAETitle.Text = _repository.RetrieveAE;
                _mtxtRetrieveIPAddr.Text = _repository.RetrieveIP;
                _mtxtRetrievePort.Text = _repository.RetrievePort;
            }
            _chkRetrieveSame.Checked = _repository.RetrieveSameAsStorage;

            this.ResetDirtyGeneral();
        
            // This runs after ResetDirtyGeneral because selecting the only available address marks
            // the configuration dirty, and that mark must survive so the choice is saved.
            this.SelectIpAddress(_repository.GatewayLocalIP.Trim());
        }

        /// <summary>
        /// Selects the combo item whose text equals the stored local IP exactly. An empty stored IP
        /// with exactly one candidate picks that item and sets GeneralDirty directly, because
        /// changing SelectedIndex in code does not raise SelectionChangeCommitted. With no match
        /// the selection is cleared to -1, which later fails GatewayIpAddressSelected.
        /// </summary>
        private void SelectIpAddress(string pattern)
        {
            // Local IP
            // if "" and only one address is available, take it as default
            if (pattern == String.Empty && _cboLocalIPAddr.Items.Count == 1)
            {
                _cboLocalIPAddr.SelectedIndex = 0;
                TestStatusHolder.GeneralDirty = true;
                return;
            }

            for (int ii = 0; ii < _cboLocalIPAddr.Items.Count; ii++)
            {
                if (pattern == _cboLocalIPAddr.Items[ii].ToString())
                {
                    _cboLocalIPAddr.SelectedIndex = ii;
                    return;
                }
            }

            // If didn't find anything, display nothing.
            _cboLocalIPAddr.SelectedIndex = -1;
        }  

        /// <summary>
        /// Writing these controls fires Adv_TextChanged and the edit-AET CheckedChanged handler,
        /// which mark Advanced dirty and enable or disable the local AE boxes, so
        /// ResetDirtyAdvanced runs last.
        /// </summary>
        private void CopyFromRepositoryToGuiAdvanced()
        {
            _mtxtMaxQryResp.Text = _repository.MaxQueryResp;
            _mtxtMaxAssocIdleTime.Text = MsecToSec(_repository.MaxAssocIdleTime);
            _mtxtDimseTimeout.Text = MsecToSec(_repository.DimseRspTimeout);  
            _mtxtNetworkTimeout.Text = MsecToSec(_repository.NetworkTimeout);
            _chkBoxEnableExtendedNegotiation.Checked = !_repository.DisableExtendedNegotiation;

            // Temporary AE
            _chkBoxEnableEditAET.Checked = _repository.DisableTempAET;

            this.ResetDirtyAdvanced();
        }

        /// <summary>
        /// Divides a millisecond string by 1000 with truncation, so "30000" gives "30" and "1500"
        /// gives "1". Any text that does not parse as a uint, such as a negative or non-numeric
        /// value, falls back to "0".
        /// </summary>
        private String MsecToSec(String str)
        {
            uint value = 0;

            try
            {
                value = Convert.ToUInt32(str);

                value = value / 1000u;
            }
            catch { }

            return value.ToString();
        }

        /// <summary>
        /// An empty string removes the ErrorProvider icon from each advanced field that
        /// ValidateFields may flag.
        /// </summary>
        private void ClearErrorsAdvanced()
        {
            _errorProvider.SetError(_mtxtDimseTimeout, "");
            _errorProvider.SetError(_mtxtMaxAssocIdleTime, ""); 
            _errorProvider.SetError(_mtxtMaxQryResp, ""); 
            _errorProvider.SetError(_mtxtNetworkTimeout, ""); 
        }

        /// <summary>
        /// Clears every General field that ValidateFields can flag, including the local IP combo
        /// and the client port, so a new validation starts without stale icons.
        /// </summary>
        private void ClearErrorsGeneral()
        {
            _errorProvider.SetError(_txtAETitle, "");
            _errorProvider.SetError(_txtStorageCommitAETitle, "");
            _errorProvider.SetError(_txtStorageAETitle, "");
            _errorProvider.SetError(_txtRetrieveAETitle, "");
            _errorProvider.SetError(_txtQueryAETitle, "");
            _errorProvider.SetError(_txtMWLAETitle, "");
            _errorProvider.SetError(_mtxtPort, "");
            _errorProvider.SetError(_mtxtMWLIPAddr, "");
            _errorProvider.SetError(_mtxtMWLPort, "");
            _errorProvider.SetError(_mtxtQueryIPAddr, "");
            _errorProvider.SetError(_mtxtQueryPort, "");
            _errorProvider.SetError(_mtxtRetrieveIPAddr, "");
            _errorProvider.SetError(_mtxtRetrievePort, "");
            _errorProvider.SetError(_mtxtStorageCommitIPAddr, "");
            _errorProvider.SetError(_mtxtStorageCommitPort, "");
            _errorProvider.SetError(_mtxtStorageIPAddr, "");
            _errorProvider.SetError(_mtxtStoragePort, "");
            _errorProvider.SetError(_cboLocalIPAddr, "");
            _errorProvider.SetError(_mtxtGatewayClientPort, "");
        }

        /// <summary>
        /// Called on each storage AE edit. It pushes the text into every provider whose "same as
        /// storage" box is checked, which keeps the mirrored read-only fields current.
        /// </summary>
        private void CopyFromStorageAeTitle()
        {
            if (_chkStorageCommitSame.Checked)
                _txtStorageCommitAETitle.Text = _txtStorageAETitle.Text;

            if (_chkQuerySame.Checked)
                _txtQueryAETitle.Text = _txtStorageAETitle.Text;

            if (_chkRetrieveSame.Checked)
                _txtRetrieveAETitle.Text = _txtStorageAETitle.Text;
        }

        private void CopyFromStorageHostName()
        {
            if (_chkStorageCommitSame.Checked)
                _mtxtStorageCommitIPAddr.Text = _mtxtStorageIPAddr.Text;

            if (_chkQuerySame.Checked)
                _mtxtQueryIPAddr.Text = _mtxtStorageIPAddr.Text;

            if (_chkRetrieveSame.Checked)
                _mtxtRetrieveIPAddr.Text = _mtxtStorageIPAddr.Text;
        }

        private void CopyFromStoragePort()
        {
            if (_chkStorageCommitSame.Checked)
                _mtxtStorageCommitPort.Text = _mtxtStoragePort.Text;

            if (_chkQuerySame.Checked)
                _mtxtQueryPort.Text = _mtxtStoragePort.Text;

            if (_chkRetrieveSame.Checked)
                _mtxtRetrievePort.Text = _mtxtStoragePort.Text;
        }

        /// <summary>
        /// The cast requires VerificationResponseData to be the concrete VerificationResponse type.
        /// The text shown comes from its GetImplementation().
        /// </summary>
        private void DisplayVerificationDetails()
        {
            _txtTestResponse.Text = ((VerificationResponse)VerificationResponseData).GetImplementation().ToString();           
        }

        /// <summary>
        /// The undo button turns on only when both the argument and the Advanced dirty flag are
        /// true, so passing true does not enable it by itself.
        /// </summary>
        private void EnableButtonsAdvanced(bool enable)
        {
            _btnAdvUndo.Enabled = enable && TestStatusHolder.AdvancedDirty;
        }

        /// <summary>
        /// Same rule for the General tab: enable and GeneralDirty must both be true.
        /// </summary>
        private void EnableButtonsGeneral(bool enable)
        {
            _btnGeneralUndo.Enabled = enable && TestStatusHolder.GeneralDirty;
        }

        /// <summary>
        /// A null info object changes nothing. The address list is replaced only when the service
        /// reports at least one address, so an empty list leaves the previous items. Clearing Items
        /// also clears the selection, which OnNetworkAddressChanged restores by index.
        /// </summary>
        private void PopulateServiceIpAddresses(ServiceInfoConfig servInfo)
        {
            if (servInfo != null)
            {
                _txtLocalHostName.Text = servInfo.IpHostName;
                if (servInfo.IPAddresses.Length > 0)
                {
                    string[] ipAddresses = servInfo.IPAddresses;
                    _cboLocalIPAddr.Items.Clear();
                    _cboLocalIPAddr.Items.AddRange(ipAddresses);
                }
            }
        }

        /// <summary>
        /// Undo reloads from _repository, which holds the last fetched or saved values, and then
        /// removes error icons left by a failed validation.
        /// </summary>
        private void ProcessUndoAdvanced()
        {
            CopyFromRepositoryToGuiAdvanced();
            ClearErrorsAdvanced();
        }

        private void ProcessUndoGeneral()
        {
            CopyFromRepositoryToGuiGeneral();
            ClearErrorsGeneral();
        }

        /// <summary>
        /// Copies the GUI into the repository, clears both dirty flags and shows InProgress before
        /// sending the repository XML with SET_CONFIGURATION. Only the status "0" counts as
        /// success. Anything else is logged and returns false, and the caller reports it.
        /// </summary>
        private bool SaveConfig()
        {
            CopyFromGuiToRepository();

            this.ResetDirtyGeneral();
            this.ResetDirtyAdvanced();
            TestStatusHolder.Status = TestStatus.InProgress;

            string CommandParams = _repository.XmlContent;
            byte[][] AttachedData = null;
            string Status = _communicator.PerformCommand("SET_CONFIGURATION",
                                                         ref CommandParams,
                                                         ref AttachedData,
                                                         _timeout);
            if (Status == "0")
            {
                return true;
            }
            Logger.Log.ErrorFormat("Cannot update configuration. Gateway Error: {0}", Status);
            return false;
        }

        /// <summary>
        /// Sets all five provider lights to one state, used to blank them before a test and to show
        /// waiting or failure.
        /// </summary>
        private void SetTrafficLightState(TrafficLightState newStatus)
        {
            _stoplightMWL.State = _stoplightStorage.State =
                                  _stoplightStorageCommit.State = _stoplightQuery.State = _stoplightRetrieve.State = newStatus;
        }

        private static void ShowError(string caption, string errMsg)
        {
            MessageBox.Show(errMsg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Validates and saves first, and an invalid form returns false before any verification,
        /// with the lights left off. In temporary-AE mode it stops the service's auto-config
        /// announcement first. It then verifies, retrying as described below, may fetch a new
        /// temporary AE, and finally sets the lights and the status. The result is true only when
        /// all five providers respond.
        /// </summary>
        private bool Test(bool showErrorDialog)
        {
            bool success = true;
            _txtTestResponse.Text = "";
            SetTrafficLightState(TrafficLightState.Off);
            try
            {
                //
                // Save if data is valid
                //
                if (!this.ValidateAndSave())
                {
                    return false;
                }

                this.Cursor = Cursors.WaitCursor;

                if (this.IsTemporaryAeMode)
                {
                    this.AnnounceAutoConfig(false);
                }
                this._btnTest.Enabled = false;
                SetTrafficLightState(TrafficLightState.Wait);
                TestStatusHolder.Status = TestStatus.InProgress;

                int count = 0;
                bool avail = false;
                bool isNetError = false;

                // 
                // Perform verification, AE verification 
                // with a possible retry to get the correct AE assigned
                // Note: disable to temp AE check
                //
                try
                {
                    // Stops as soon as any provider is available. Otherwise it stops when every
                    // provider failed with the same network error, in temporary-AE mode, or when
                    // count reaches NumberofRetry. With NumberofRetry 3 that is at most four
                    // verification runs, with three announce-and-wait pauses of 2000 ms between
                    // them.
                    do
                    {
                        VerificationResponseData = VerificationRunner.Execute(_communicator, VERIFICATION_TIMEOUT);
                        
                        // Set after every run, successful or not, because it records that a
                        // verification took place.
                        this.ConfigurationVerified = true;

                        // Upon non 0, error, automatically stop test and no retry
                        if (VerificationResponseData.Status != "0")
                        {
                            Logger.Log.Error(String.Format("Verification Response NIM Error: {0}", VerificationResponseData.Status));
                            success = false;
                        }

                        IVerificationResponse vResp = VerificationResponseData;
                        avail = vResp.StorageProviderAvailable || vResp.StorageCommitProviderAvailable ||
                                vResp.MwlProviderAvailable || vResp.QueryProviderAvailable || vResp.RetrieveProviderAvailable;

                        if (avail)
                        {
                            break;
                        }

                        isNetError = this.NetworkErrorsOccur(vResp);

                        if (isNetError || this.IsTemporaryAeMode || (count >= this.NumberofRetry))
                        {
                            break;
                        }
                        count++;

                        if (!this.IsTemporaryAeMode)
                        {
                            AnnounceAutoConfig(true);
                            // Blocks the UI thread for the delay, giving the service's
                            // announcement time to take effect before the next verification.
                            Task.Delay(ANNOUNCE_VERIFY_DELAY).Wait();
                        }
                    }
                    while (true);

                    // In temporary-AE mode a run with no provider available gets one more chance.
                    // The code fetches a fresh temporary AE, skipping this after a network error,
                    // saves it and verifies again. If the fetch fails, the user is asked to switch
                    // the mode off.
                    if (this.IsTemporaryAeMode)
                    {
                        if (!avail)
                        {
                            string aeTitle = "";
                            int port = 0;
                            bool result = false;

                            // Retry GetTempAET only when the last status is success
                            // Do not retry when the failure caused by network error
                            if (!isNetError)
                            {
                                for (int tryCount = 0; tryCount < this.NumberofRetry; tryCount++)
                                {
                                    result = FORUMAETitleProvider.GetTempAET(_mtxtStorageCommitIPAddr.Text, Convert.ToInt32(_repository.ServerPort), out aeTitle, out port);
                                    if (result)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Log.Warn("Retry GetTempAET skipped due to network error");
                            }

                            if (result)
                            {
                                // Temporarily disable text changed events when assigning temporary AE value.
                                this._txtAETitle.TextChanged -= this.txt_TextChanged;
                                this._mtxtPort.TextChanged -= this.txt_TextChanged;

                                this._txtAETitle.Text = aeTitle;
                                this._mtxtPort.Text = port.ToString();

                                this._txtAETitle.TextChanged += this.txt_TextChanged;
                                this._mtxtPort.TextChanged += this.txt_TextChanged;

                                if (!this.SaveConfig())
                                {
                                    ShowError(_configToolTitle, Sylelin.Networking.Gateway.Properties.Resources.FailedUpdateConfiguration);
                                    return false;
                                }

                                VerificationResponseData = VerificationRunner.Execute(_communicator, VERIFICATION_TIMEOUT);

                                this.ConfigurationVerified = true;

                                // Upon non 0, error, automatically stop test and no retry
                                if (VerificationResponseData.Status != "0")
                                {
                                    Logger.Log.Error(String.Format("Verification Response NIM Error: {0}", VerificationResponseData.Status));
                                    success = false;
                                }
                            }
                            else
                            {
                                // Failed to get temp AE. So ask user to turn off temp AE mode manually.
                                this.DisableTempAETConfirmation();
                            }
                        }
                    }

                    // Details are shown for whichever response is current. Status becomes
                    // Successful only when all five providers responded. A provider left blank has
                    // its light Off but still makes the overall result Failure.
                    DisplayVerificationDetails();
                    TestStatusHolder.Status = (UpdateTestIndicators() ? TestStatus.Successful : TestStatus.Failure);
                    success = (TestStatusHolder.Status == TestStatus.Successful);
                }
                catch (Exception ex)
                {
                    success = false;
                    // A placeholder response replaces any partial one, so GetVerificationResponse
                    // still returns an object after an exception.
                    VerificationResponseData = new VerificationResponse(null);
                    SetTrafficLightState(TrafficLightState.Stop);
                    string msg;
                    // The code is read from the exception's Data under "GatewayErrorCode". A
                    // missing or unknown code, including a null entry, gets the generic NoResponse
                    // message.
                    switch ((String)ex.Data["GatewayErrorCode"])
                    {
                        case "-2006": /* a.k.a. SERVICE_STOPPED */
                            msg = Sylelin.Networking.Gateway.Properties.Resources.FimServerStopped;
                            break;
                        case "-2002":
                            msg = Sylelin.Networking.Gateway.Properties.Resources.NimInitializationError;
                            break;
                        case "-2005":
                            msg = Sylelin.Networking.Gateway.Properties.Resources.NimExecuteError;
                            break;
                        case "-1003":    /* a.k.a. CONN_FAILED */
                            msg = Sylelin.Networking.Gateway.Properties.Resources.GatewayConnectionFailure;
                            break;
                        case "-1001":    /* a.k.a. TIMEOUT */
                            msg = Sylelin.Networking.Gateway.Properties.Resources.ConfiguratorTimeout;
                            break;
                        default:
                            msg = Sylelin.Networking.Gateway.Properties.Resources.NoResponse;
                            break;
                    }

                    if (showErrorDialog)
                    {
                        ShowError(_configToolTitle, msg);
                    }

                    // NoResponse is kept apart from Failure. It means the service could not be
                    // reached or the response could not be read, not that a provider refused.
                    TestStatusHolder.Status = TestStatus.NoResponse;
                    var sb = new System.Text.StringBuilder(_txtTestResponse.Text);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                    sb.Append(Sylelin.Networking.Gateway.Properties.Resources.ErrorParsingVerificationResponse);
                    _txtTestResponse.Text = sb.ToString();
                    Logger.Log.Error(String.Format("Failed to Execute Verification Response. Error Code: {0}", ex.Data["GatewayErrorCode"]), ex);
                }

                // Re-enabled after both the normal and the exception path. Only the early return
                // after failed validation skips this, and that path never disabled the button.
                this._btnTest.Enabled = true;
            }
            finally
            {
                // Runs on every exit, including the early return after failed validation, so the
                // wait cursor is never left on.
                this.Cursor = Cursors.Default;
            }
            return success;
        }

        /// <summary>
        /// Reports whether msg contains err as a substring, and logs logstr when it does.
        /// </summary>
        private bool CheckErr(string msg, string err, string logstr)
        {
            bool result = msg.IndexOf(err) >= 0;
            if (result)
            {
                Logger.Log.Error(logstr);
            }
            return result;
        }

        /// <summary>
        /// Returns true when a single pattern from _commonNetErrors appears in the error message of
        /// every provider. Mixed failures, for example one socket timeout and one unknown host,
        /// return false. Array.TrueForAll is true on an empty array, so a response with no
        /// providers counts as a network error on the first pattern.
        /// </summary>
        private bool NetworkErrorsOccur(IVerificationResponse vr)
        {
            bool result = false;
            foreach (var err in this._commonNetErrors)
            {
                if (Array.TrueForAll(
                    vr.Providers,
                    y => this.CheckErr(
                        y.ErrorMessage,
                        err,
                        string.Format("Unable to verify AE {0}. Network error: {1}", y.Aet, y.ErrorMessage))))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Matched as substrings of each provider's ErrorMessage. A true result from
        /// NetworkErrorsOccur ends the Test retry loop and skips the temporary-AE refetch.
        /// </summary>
        private string[] _commonNetErrors = new[]
                {
                    "java.net.SocketTimeoutException",//Remote sever is not listening at destination IP
                    "java.net.UnknownHostException", //Cannot resolve host name.
                    "java.net.ConnectException", //Remote server is not listening at destination port & IP
                };

        /// <summary>
        /// Answering Yes checks the edit-AET box. Its CheckedChanged handler enables the local AE
        /// and port boxes and marks Advanced dirty, and the AE box then gets the focus so the user
        /// can type a title.
        /// </summary>
        private void DisableTempAETConfirmation()
        {
            DialogResult result = MessageBox.Show(Sylelin.Networking.Gateway.Properties.Resources.FailedToFetchAET, Sylelin.Networking.Gateway.Properties.Resources.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Error);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                this._chkBoxEnableEditAET.Checked = true;
                this._txtAETitle.Focus();
            }
        }

        /// <summary>
        /// Each light is Go when its provider responded, Off when its AE, host and port are all
        /// blank, and Stop otherwise. The return value needs all five providers available.
        /// </summary>
        private bool UpdateTestIndicators()
        {
            IVerificationResponse vResp = VerificationResponseData;
            _stoplightMWL.State = vResp.MwlProviderAvailable ? TrafficLightState.Go :
                  (string.IsNullOrEmpty(_txtMWLAETitle.Text + _mtxtMWLIPAddr.Text + _mtxtMWLPort.Text) ? TrafficLightState.Off : TrafficLightState.Stop);

            _stoplightStorage.State = vResp.StorageProviderAvailable ? TrafficLightState.Go :
                 (string.IsNullOrEmpty(_txtStorageAETitle.Text + _mtxtStorageIPAddr.Text + _mtxtStoragePort.Text) ? TrafficLightState.Off : TrafficLightState.Stop);

            _stoplightStorageCommit.State = vResp.StorageCommitProviderAvailable ? TrafficLightState.Go :
                 (string.IsNullOrEmpty(_txtStorageCommitAETitle.Text + _mtxtStorageCommitIPAddr.Text + _mtxtStorageCommitPort.Text) ? TrafficLightState.Off : TrafficLightState.Stop);

            _stoplightQuery.State = vResp.QueryProviderAvailable ? TrafficLightState.Go :
                  (string.IsNullOrEmpty(_txtQueryAETitle.Text + _mtxtQueryIPAddr.Text + _mtxtQueryPort.Text) ? TrafficLightState.Off : TrafficLightState.Stop);

            _stoplightRetrieve.State = vResp.RetrieveProviderAvailable ? TrafficLightState.Go :
                 (string.IsNullOrEmpty(_txtRetrieveAETitle.Text + _mtxtRetrieveIPAddr.Text + _mtxtRetrievePort.Text) ? TrafficLightState.Off : TrafficLightState.Stop);

            return (vResp.MwlProviderAvailable && vResp.StorageProviderAvailable &&
                       vResp.StorageCommitProviderAvailable && vResp.QueryProviderAvailable &&
                       vResp.RetrieveProviderAvailable);
        }

        private void UpdateStatusLine(String text)
        {
            _lblTestStatus.Text = text;
            // DoEvents lets the label repaint while the caller is still blocking the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// True only when temporary AEs are allowed and the user has not checked the box to edit
        /// the local AE by hand.
        /// </summary>
        public bool IsTemporaryAeMode
        {
            get
            {
                return this.AllowToCreateTempAET && !this._chkBoxEnableEditAET.Checked;
            }
        }

        /// <summary>
        /// The checks are combined with the non-short-circuit &amp; so that every check runs and
        /// every bad field gets its own error icon, not just the first one. Temporary-AE mode skips
        /// the local AE and port checks because those values are fetched at save time.
        /// </summary>
        private bool ValidateFields()
        {
            this.ClearErrorsGeneral();
            this.ClearErrorsAdvanced();

            // Check for any missing required fields
            bool isValid = (this.IsTemporaryAeMode || this.RequiredValueExists(_txtAETitle)) &
                           (this.IsTemporaryAeMode || this.RequiredValueExists(_mtxtPort)) &
                           (this.IsTemporaryAeMode || this.CheckRange(_mtxtPort, 1, MAX_TCPIP_PORT)) &
                           this.GatewayIpAddressSelected() &
                           this.RequiredValueExists(_mtxtGatewayClientPort) &
                           this.CheckRange(_mtxtGatewayClientPort, 1025, MAX_TCPIP_PORT);

            // AE-Titles, Hostnames, and ports are all-or-none
            // Check MWL - any input requires all fields
            bool isValidMWL = (string.IsNullOrEmpty(_txtMWLAETitle.Text + _mtxtMWLIPAddr.Text + _mtxtMWLPort.Text) ||
                              (this.RequiredValueExists(_txtMWLAETitle) &
                               this.HostNameIsValid(_mtxtMWLIPAddr) &
                               this.RequiredValueExists(_mtxtMWLPort) &
                               this.CheckRange(_mtxtMWLPort,1,MAX_TCPIP_PORT)));

            // Storage - a.k.a. 'C-STORE', 'C-ECHO'
            bool isValidMedia = (string.IsNullOrEmpty(_txtStorageAETitle.Text + _mtxtStorageIPAddr.Text + _mtxtStoragePort.Text) ||
                                (this.RequiredValueExists(_txtStorageAETitle) & 
                                 this.HostNameIsValid(_mtxtStorageIPAddr) &
                                 this.RequiredValueExists(_mtxtStoragePort) &
                                 this.CheckRange(_mtxtStoragePort,1,MAX_TCPIP_PORT)));

            bool isValidStgCmt = (string.IsNullOrEmpty(_txtStorageCommitAETitle.Text + _mtxtStorageCommitIPAddr.Text + _mtxtStorageCommitPort.Text) ||
                                  (this.RequiredValueExists(_txtStorageCommitAETitle) &
                                   this.HostNameIsValid(_mtxtStorageCommitIPAddr) &
                                   this.RequiredValueExists(_mtxtStorageCommitPort) &
                                   this.CheckRange(_mtxtStorageCommitPort,1,MAX_TCPIP_PORT)));

            bool isValidQuery = (string.IsNullOrEmpty(_txtQueryAETitle.Text + _mtxtQueryIPAddr.Text + _mtxtQueryPort.Text) ||
                                 (this.RequiredValueExists(_txtQueryAETitle) &
                                  this.HostNameIsValid(_mtxtQueryIPAddr) &
                                  this.RequiredValueExists(_mtxtQueryPort) &
                                  this.CheckRange(_mtxtQueryPort,1,MAX_TCPIP_PORT)));

            bool isValidRetrieve = (string.IsNullOrEmpty(_txtRetrieveAETitle.Text + _mtxtRetrieveIPAddr.Text + _mtxtRetrievePort.Text) ||
                                  (this.RequiredValueExists(_txtRetrieveAETitle) & 
                                   this.HostNameIsValid(_mtxtRetrieveIPAddr) &
                                   this.RequiredValueExists(_mtxtRetrievePort) &
                                   this.CheckRange(_mtxtRetrievePort,1,MAX_TCPIP_PORT)));

            // The advanced ranges are checked here too, so a test or auto-config run is also
            // blocked by a bad value on the hidden tab.
            isValid = isValid & isValidMWL & isValidMedia & isValidStgCmt & isValidQuery & isValidRetrieve &
                      // Advanced Checks
                      this.CheckRange(_mtxtMaxQryResp, this.MIN_QRY_RESP, this.MAX_QRY_RESP) &
                      this.CheckRange(_mtxtMaxAssocIdleTime, this.MIN_ASSOC_IDLE_TIME, this.MAX_ASSOC_IDLE_TIME) &
                      this.CheckRange(_mtxtDimseTimeout, this.MIN_DIMSE_TIMEOUT, this.MAX_DIMSE_TIMEOUT) &
                      this.CheckRange(_mtxtNetworkTimeout, this.MIN_NET_TIMEOUT, this.MAX_NET_TIMEOUT);
            return isValid;
        }

        private bool GatewayIpAddressSelected()
        {
            // Both an index of -1 and an item whose text is blank count as no selection.
            bool result = _cboLocalIPAddr.SelectedIndex > -1 && _cboLocalIPAddr.SelectedItem.ToString().Trim() != string.Empty;
            if (!result)
            {
                _errorProvider.SetError(_cboLocalIPAddr, Sylelin.Networking.Gateway.Properties.Resources.ErrMissingReqFld);
            }
            return result;
        }

        /// <summary>
        /// The bounds are inclusive. Text that is empty, non-numeric or beyond int range fails to
        /// parse and gets the invalid-value message instead of the range message.
        /// </summary>
        private bool CheckRange(DigitalTextBox txtBox, int lowVal, int highVal)
        {
            bool isValid = true;
            try
            {
                int inputVal = int.Parse(txtBox.Text);
                if (inputVal < lowVal || inputVal > highVal)
                {
                    _errorProvider.SetError(txtBox, String.Format(Sylelin.Networking.Gateway.Properties.Resources.ErrOutOfRange, lowVal.ToString(), highVal.ToString()));
                    isValid = false;
                }
            }
            catch
            {
                _errorProvider.SetError(txtBox, Sylelin.Networking.Gateway.Properties.Resources.ErrInvalidValue);
                isValid = false;
            }
            return isValid;
        }

        private bool RequiredValueExists(TextBox txtBox)
        {
            // Whitespace-only text counts as missing.
            bool valid = txtBox.Text.Trim().Length > 0;
            if (!valid)
                _errorProvider.SetError(txtBox, Sylelin.Networking.Gateway.Properties.Resources.ErrMissingReqFld);
            return valid;
        }

        /// <summary>
        /// The required-value check runs first, so an empty box keeps its missing-field message
        /// instead of getting invalid-value.
        /// </summary>
        private bool HostNameIsValid(HostnameTextBox txtBox)
        {
            // Just in case someone calls directly - don't reset the error message if false
            if (!this.RequiredValueExists(txtBox))
                return false;

            bool valid = txtBox.ContentIsValid();
            if (!valid)
                _errorProvider.SetError(txtBox, Sylelin.Networking.Gateway.Properties.Resources.ErrInvalidValue);

            return valid;
        }

        #region Communication Methods

        /// <summary>
        /// Opens a new configuration channel while the progress dialog is shown. Failures are
        /// rethrown, and code -1003 first shows an information box. The method then sets the window
        /// and tray titles and the menu texts, fills the local address list, and loads the
        /// repository. The addresses must be in the combo before CopyFromRepositoryToGui calls
        /// SelectIpAddress.
        /// </summary>
        private void GetDataFromServerToGui()
        {
            ServiceInfoConfig serviceInfo = null;
            _progressDialog.Reset();
            _progressDialog.Show();

            try
            {
                _communicator = ConfiguratorClientCommunicator.OpenConfigurationChannel(out serviceInfo);
            }
            catch (Exception ex)
            {
                string errCode = (string)ex.Data["GatewayErrorCode"];
                if (errCode == "-1003")
                {
                    MessageBox.Show(Sylelin.Networking.Gateway.Properties.Resources.NoDicomGatewayServices, _configToolTitle, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                }
                throw;
            }
            finally
            {
                // DoEvents lets pending progress updates paint before the dialog is hidden, on
                // both success and failure.
                System.Windows.Forms.Application.DoEvents();
                _progressDialog.Hide();
            }

            _communicator.SetTestDirectory(_configTestDir);

            this._configToolTitle = string.Format(Sylelin.Networking.Gateway.Properties.Resources.ConfigToolTitle, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            this.Text = this._configToolTitle; // Global title            
            this._notifyIconGateway.Text = this._configToolTitle; // Global title for system tray

            // Items 0 and 1 are Open and Exit, in the order InitializeComponent adds them.
            _contextMenuStripForGateway.Items[0].Text = Sylelin.Networking.Gateway.Properties.Resources.GatewayContextMenuOpen;
            _contextMenuStripForGateway.Items[1].Text = Sylelin.Networking.Gateway.Properties.Resources.GatewayContextMenuExit;
            
            PopulateServiceIpAddresses(serviceInfo);
            string Status = GetRepositoryData();
            // On failure an error box is shown and the controls keep whatever they held before.
            if (Status != "0")
            {
                ShowError(this._configToolTitle, Sylelin.Networking.Gateway.Properties.Resources.FailedRetrieveConfiguration);
            }
            else
            {
                CopyFromRepositoryToGui();
            }
        }

        private bool VersionIsValid(String compatibilityKey)
        {
            // Exact, case-sensitive comparison against a single accepted key.
            return ("DICOM Gateway Service 3.6" == compatibilityKey);
        }

        /// <summary>
        /// Sends GET_CONFIGURATION with an empty payload. The reply bytes are decoded as UTF-8, and
        /// throwOnInvalidBytes is true, so malformed bytes raise an exception instead of being
        /// replaced. XmlResolver is null so loading the reply resolves no external resources. Any
        /// non-"0" status is logged and returned without touching _repository.
        /// </summary>
        private string GetRepositoryData()
        {
            UTF8Encoding UTF8EncodingWithoutBOM = new UTF8Encoding(false, true);
            byte[] CommandParams = UTF8EncodingWithoutBOM.GetBytes("");
            byte[][] AttachedData = null;
            string Status = _communicator.PerformCommand("GET_CONFIGURATION",
                                                         ref CommandParams,
                                                         ref AttachedData,
                                                         _timeout);
            if (Status != "0")
            {
                Logger.Log.ErrorFormat("Cannot retrieve configuration data. Gateway Error: {0}", Status);
                return Status;
            }
            string xmlString = UTF8EncodingWithoutBOM.GetString(CommandParams);

            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.InnerXml = xmlString;
            var nodeList = xmlDoc.GetElementsByTagName("AE");
            // Each AE element without a "space" attribute gets xml:space="preserve". A
            // whitespace-only AE value, the blank-provider marker " ", then stays as written when
            // the markup is parsed again.
            foreach (XmlNode node in nodeList)
            {
                if ((node.Attributes == null) || (node.Attributes["space"] == null))
                {
                    XmlAttribute attr = xmlDoc.CreateAttribute("xml:space");
                    attr.Value = "preserve";
                    node.Attributes.Append(attr);
                }
            }
            _repository = new GatewayRepository(xmlDoc.InnerXml);
            return Status;
        }

        #endregion


        /// <summary>
        /// Validation failure shows one summary error and returns false. A save happens when
        /// anything is dirty, and also when the local AE or port is blank, so
        /// CopyFromGuiToRepository can fetch a temporary AE. Otherwise nothing is sent and
        /// ConfigurationChanged becomes false.
        /// </summary>
        private bool ValidateAndSave()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                if (!this.ValidateFields())
                {
                    ShowError(_configToolTitle, Sylelin.Networking.Gateway.Properties.Resources.ErrMissingOrInvalidFields);
                    return false;
                }

                // Save if there are changes
                if ((TestStatusHolder.Status == TestStatus.Dirty) ||
                    string.IsNullOrEmpty(_txtAETitle.Text.Trim()) || string.IsNullOrEmpty(_mtxtPort.Text.Trim()))
                {
                    if (!this.SaveConfig())
                    {
                        ShowError(_configToolTitle, Sylelin.Networking.Gateway.Properties.Resources.FailedUpdateConfiguration);
                        return false;
                    }
                    this.ConfigurationChanged = true;
                }
                else
                {
                    this.ConfigurationChanged = false;
                }

                return true;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Points all five remote providers at the discovered host. Storage commitment reuses the
        /// storage AE and port. The storage fields are written first, so their handlers mirror into
        /// any provider still marked "same", and the later assignments overwrite that. Unchecking
        /// the "same" boxes makes those fields editable again and marks the General tab dirty.
        /// </summary>
        private void SetForumConfiguration(IServiceInfo serviceInfo)
        {
            string autoConfigurationHostAddress = serviceInfo.AutoConfigurationUri.Host;
            readXmlValues = new ReadXmlValues(serviceInfo.AutoConfiguration);
            _txtMWLAETitle.Text = readXmlValues.DicomModalityWorkListConfigurationAETitle;

            _mtxtMWLIPAddr.Text = autoConfigurationHostAddress;
            _mtxtMWLPort.Text = readXmlValues.DicomModalityWorkListConfigurationPort;


            _txtStorageAETitle.Text = readXmlValues.DicomStorageConfigurationAETitle;
            _mtxtStorageIPAddr.Text = autoConfigurationHostAddress;
            _mtxtStoragePort.Text = readXmlValues.DicomStorageConfigurationPort;


            _txtStorageCommitAETitle.Text = readXmlValues.DicomStorageConfigurationAETitle;
            _mtxtStorageCommitIPAddr.Text = autoConfigurationHostAddress;
            _mtxtStorageCommitPort.Text = readXmlValues.DicomStorageConfigurationPort;
            _chkStorageCommitSame.Checked = false;


            _txtQueryAETitle.Text = readXmlValues.DicomQueryConfigurationAETitle;
            _mtxtQueryIPAddr.Text = autoConfigurationHostAddress;
            _mtxtQueryPort.Text = readXmlValues.DicomQueryConfigurationPort;
            _chkQuerySame.Checked = false;


            _txtRetrieveAETitle.Text = readXmlValues.DicomRetrieveConfigurationAETitle;
            _mtxtRetrieveIPAddr.Text = autoConfigurationHostAddress;
            _mtxtRetrievePort.Text = readXmlValues.DicomRetrieveConfigurationPort;
            _chkRetrieveSame.Checked = false;     
            
            
        }

        /// <summary>
        /// Designer layout and event wiring. The storage AE, host and port boxes use Storage_*
        /// handlers that mirror into linked providers, the other General inputs use
        /// txt_TextChanged, and the timeout and query boxes use Adv_TextChanged. Every change on
        /// the undocumented settings group enables its Apply and Undo buttons, and showing or
        /// hiding the group reloads those settings from the service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NimConfigurationControl));
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._tabControl = new System.Windows.Forms.TabControl();
            this._tabGeneral = new System.Windows.Forms.TabPage();
            this._btnGeneralUndo = new System.Windows.Forms.Button();
            this._btnTest = new System.Windows.Forms.Button();
            this.grpRemoteAE = new System.Windows.Forms.GroupBox();
            this._btnAutoConfig = new System.Windows.Forms.Button();
            this._mtxtRetrieveIPAddr = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this._mtxtQueryIPAddr = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this._mtxtStorageCommitIPAddr = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this._mtxtStorageIPAddr = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this._stoplightMWL = new Sylelin.Networking.Gateway.Controls.TrafficLight();
            this._mtxtMWLIPAddr = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this._stoplightStorage = new Sylelin.Networking.Gateway.Controls.TrafficLight();
            this._mtxtRetrievePort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this._stoplightStorageCommit = new Sylelin.Networking.Gateway.Controls.TrafficLight();
            this._mtxtQueryPort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this._stoplightQuery = new Sylelin.Networking.Gateway.Controls.TrafficLight();
            this._mtxtStorageCommitPort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this._stoplightRetrieve = new Sylelin.Networking.Gateway.Controls.TrafficLight();
            this._mtxtStoragePort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this._mtxtMWLPort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this._chkRetrieveSame = new System.Windows.Forms.CheckBox();
            this._chkQuerySame = new System.Windows.Forms.CheckBox();
            this._chkStorageCommitSame = new System.Windows.Forms.CheckBox();
            this.lblPortCaption = new System.Windows.Forms.Label();
            this.lblIPAddrCaption = new System.Windows.Forms.Label();
            this.lblAETitleCaption = new System.Windows.Forms.Label();
            this._txtRetrieveAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this._txtQueryAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this._txtStorageCommitAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this._txtStorageAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this._txtMWLAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this.lblRetrieveProvider = new System.Windows.Forms.Label();
            this.lblQueryProvider = new System.Windows.Forms.Label();
            this.lblStorageCommit = new System.Windows.Forms.Label();
            this.lblStorageProvider = new System.Windows.Forms.Label();
            this.lblMWLProvider = new System.Windows.Forms.Label();
            this.grpLocalAE = new System.Windows.Forms.GroupBox();
            this._mtxtGatewayClientPort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this._cboLocalIPAddr = new System.Windows.Forms.ComboBox();
            this._txtLocalHostName = new Sylelin.Networking.Gateway.Controls.HostnameTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblLocalIPAddr = new System.Windows.Forms.Label();
            this._mtxtPort = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this._txtAETitle = new Sylelin.Networking.Gateway.Controls.AeTitleTextBox();
            this.lblAETitle = new System.Windows.Forms.Label();
            this._tabAdvanced = new System.Windows.Forms.TabPage();
            this._grpServiceSearch = new System.Windows.Forms.GroupBox();
            this._btnGetConfiguration = new System.Windows.Forms.Button();
            this._grpUndocSettings = new System.Windows.Forms.GroupBox();
            this._btnUndoUndoc = new System.Windows.Forms.Button();
            this._chkBoxRestrictConcurrency = new System.Windows.Forms.CheckBox();
            this._chkBoxLogBroadcast = new System.Windows.Forms.CheckBox();
            this._btnApplyUndocSettings = new System.Windows.Forms.Button();
            this._chkBoxUseExtendedLog = new System.Windows.Forms.CheckBox();
            this._chkBoxDumpResponse = new System.Windows.Forms.CheckBox();
            this._chkBoxDumpRequest = new System.Windows.Forms.CheckBox();
            this._chkBoxDumpXml = new System.Windows.Forms.CheckBox();
            this._grpActiveConnections = new System.Windows.Forms.GroupBox();
            this._btnRefreshConnections = new System.Windows.Forms.Button();
            this._listBoxConnections = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._chkBoxEnableEditAET = new System.Windows.Forms.CheckBox();
            this._chkBoxEnableExtendedNegotiation = new System.Windows.Forms.CheckBox();
            this.grpTimeouts = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this._mtxtNetworkTimeout = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.lblNetworkTimeout = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._mtxtDimseTimeout = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.lblDimseTimeout = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._mtxtMaxAssocIdleTime = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.lblMaxAssocIdleTime = new System.Windows.Forms.Label();
            this._btnAdvUndo = new System.Windows.Forms.Button();
            this._mtxtMaxQryResp = new Sylelin.Networking.Gateway.Controls.DigitalTextBox();
            this.lblMaxQryRespRange = new System.Windows.Forms.Label();
            this.lblMaxQryResp = new System.Windows.Forms.Label();
            this._tabTestDetails = new System.Windows.Forms.TabPage();
            this._txtTestResponse = new System.Windows.Forms.TextBox();
            this._btnOK = new System.Windows.Forms.Button();
            this._lblTestStatus = new System.Windows.Forms.Label();
            this._contextMenuStripForGateway = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._menuToolStripOpen = new System.Windows.Forms.ToolStripMenuItem();
            this._menuToolStripExit = new System.Windows.Forms.ToolStripMenuItem();
            this._notifyIconGateway = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this._tabControl.SuspendLayout();
            this._tabGeneral.SuspendLayout();
            this.grpRemoteAE.SuspendLayout();
            this.grpLocalAE.SuspendLayout();
            this._tabAdvanced.SuspendLayout();
            this._grpServiceSearch.SuspendLayout();
            this._grpUndocSettings.SuspendLayout();
            this._grpActiveConnections.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.grpTimeouts.SuspendLayout();
            this._tabTestDetails.SuspendLayout();
            this._contextMenuStripForGateway.SuspendLayout();
            this.SuspendLayout();
            // 
            // _errorProvider
            // 
            this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this._errorProvider.ContainerControl = this;
            resources.ApplyResources(this._errorProvider, "_errorProvider");
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._tabGeneral);
            this._tabControl.Controls.Add(this._tabAdvanced);
            this._tabControl.Controls.Add(this._tabTestDetails);
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.tabControl1_PreviewKeyDown);
            // 
            // _tabGeneral
            // 
            this._tabGeneral.Controls.Add(this._btnGeneralUndo);
            this._tabGeneral.Controls.Add(this._btnTest);
            this._tabGeneral.Controls.Add(this.grpRemoteAE);
            this._tabGeneral.Controls.Add(this.grpLocalAE);
            resources.ApplyResources(this._tabGeneral, "_tabGeneral");
            this._tabGeneral.Name = "_tabGeneral";
            this._tabGeneral.UseVisualStyleBackColor = true;
            // 
            // _btnGeneralUndo
            // 
            resources.ApplyResources(this._btnGeneralUndo, "_btnGeneralUndo");
            this._btnGeneralUndo.Name = "_btnGeneralUndo";
            this._btnGeneralUndo.Click += new System.EventHandler(this.btnGeneralUndo_Click);
            // 
            // _btnTest
            // 
            resources.ApplyResources(this._btnTest, "_btnTest");
            this._btnTest.Name = "_btnTest";
            this._btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // grpRemoteAE
            // 
            this.grpRemoteAE.Controls.Add(this._btnAutoConfig);
            this.grpRemoteAE.Controls.Add(this._mtxtRetrieveIPAddr);
            this.grpRemoteAE.Controls.Add(this._mtxtQueryIPAddr);
            this.grpRemoteAE.Controls.Add(this._mtxtStorageCommitIPAddr);
            this.grpRemoteAE.Controls.Add(this._mtxtStorageIPAddr);
            this.grpRemoteAE.Controls.Add(this._stoplightMWL);
            this.grpRemoteAE.Controls.Add(this._mtxtMWLIPAddr);
            this.grpRemoteAE.Controls.Add(this._stoplightStorage);
            this.grpRemoteAE.Controls.Add(this._mtxtRetrievePort);
            this.grpRemoteAE.Controls.Add(this._stoplightStorageCommit);
            this.grpRemoteAE.Controls.Add(this._mtxtQueryPort);
            this.grpRemoteAE.Controls.Add(this._stoplightQuery);
            this.grpRemoteAE.Controls.Add(this._mtxtStorageCommitPort);
            this.grpRemoteAE.Controls.Add(this._stoplightRetrieve);
            this.grpRemoteAE.Controls.Add(this._mtxtStoragePort);
            this.grpRemoteAE.Controls.Add(this._mtxtMWLPort);
            this.grpRemoteAE.Controls.Add(this._chkRetrieveSame);
            this.grpRemoteAE.Controls.Add(this._chkQuerySame);
            this.grpRemoteAE.Controls.Add(this._chkStorageCommitSame);
            this.grpRemoteAE.Controls.Add(this.lblPortCaption);
            this.grpRemoteAE.Controls.Add(this.lblIPAddrCaption);
            this.grpRemoteAE.Controls.Add(this.lblAETitleCaption);
            this.grpRemoteAE.Controls.Add(this._txtRetrieveAETitle);
            this.grpRemoteAE.Controls.Add(this._txtQueryAETitle);
            this.grpRemoteAE.Controls.Add(this._txtStorageCommitAETitle);
            this.grpRemoteAE.Controls.Add(this._txtStorageAETitle);
            this.grpRemoteAE.Controls.Add(this._txtMWLAETitle);
            this.grpRemoteAE.Controls.Add(this.lblRetrieveProvider);
            this.grpRemoteAE.Controls.Add(this.lblQueryProvider);
            this.grpRemoteAE.Controls.Add(this.lblStorageCommit);
            this.grpRemoteAE.Controls.Add(this.lblStorageProvider);
            this.grpRemoteAE.Controls.Add(this.lblMWLProvider);
            resources.ApplyResources(this.grpRemoteAE, "grpRemoteAE");
            this.grpRemoteAE.Name = "grpRemoteAE";
            this.grpRemoteAE.TabStop = false;
            // 
            // _btnAutoConfig
            // 
            resources.ApplyResources(this._btnAutoConfig, "_btnAutoConfig");
            this._btnAutoConfig.Name = "_btnAutoConfig";
            this._btnAutoConfig.Click += new System.EventHandler(this._btnAutoConfig_Click);
            // 
            // _mtxtRetrieveIPAddr
            // 
            resources.ApplyResources(this._mtxtRetrieveIPAddr, "_mtxtRetrieveIPAddr");
            this._mtxtRetrieveIPAddr.Name = "_mtxtRetrieveIPAddr";
            this._mtxtRetrieveIPAddr.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _mtxtQueryIPAddr
            // 
            resources.ApplyResources(this._mtxtQueryIPAddr, "_mtxtQueryIPAddr");
            this._mtxtQueryIPAddr.Name = "_mtxtQueryIPAddr";
            this._mtxtQueryIPAddr.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _mtxtStorageCommitIPAddr
            // 
            resources.ApplyResources(this._mtxtStorageCommitIPAddr, "_mtxtStorageCommitIPAddr");
            this._mtxtStorageCommitIPAddr.Name = "_mtxtStorageCommitIPAddr";
            this._mtxtStorageCommitIPAddr.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _mtxtStorageIPAddr
            // 
            resources.ApplyResources(this._mtxtStorageIPAddr, "_mtxtStorageIPAddr");
            this._mtxtStorageIPAddr.Name = "_mtxtStorageIPAddr";
            this._mtxtStorageIPAddr.TextChanged += new System.EventHandler(this.Storage_HostNameChanged);
            // 
            // _stoplightMWL
            // 
            resources.ApplyResources(this._stoplightMWL, "_stoplightMWL");
            this._stoplightMWL.Name = "_stoplightMWL";
            this._stoplightMWL.State = Sylelin.Networking.Gateway.Controls.TrafficLightState.Off;
            this._stoplightMWL.TabStop = false;
            // 
            // _mtxtMWLIPAddr
            // 
            resources.ApplyResources(this._mtxtMWLIPAddr, "_mtxtMWLIPAddr");
            this._mtxtMWLIPAddr.Name = "_mtxtMWLIPAddr";
            this._mtxtMWLIPAddr.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _stoplightStorage
            // 
            resources.ApplyResources(this._stoplightStorage, "_stoplightStorage");
            this._stoplightStorage.Name = "_stoplightStorage";
            this._stoplightStorage.State = Sylelin.Networking.Gateway.Controls.TrafficLightState.Off;
            this._stoplightStorage.TabStop = false;
            // 
            // _mtxtRetrievePort
            // 
            resources.ApplyResources(this._mtxtRetrievePort, "_mtxtRetrievePort");
            this._mtxtRetrievePort.Name = "_mtxtRetrievePort";
            this._mtxtRetrievePort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _stoplightStorageCommit
            // 
            resources.ApplyResources(this._stoplightStorageCommit, "_stoplightStorageCommit");
            this._stoplightStorageCommit.Name = "_stoplightStorageCommit";
            this._stoplightStorageCommit.State = Sylelin.Networking.Gateway.Controls.TrafficLightState.Off;
            this._stoplightStorageCommit.TabStop = false;
            // 
            // _mtxtQueryPort
            // 
            resources.ApplyResources(this._mtxtQueryPort, "_mtxtQueryPort");
            this._mtxtQueryPort.Name = "_mtxtQueryPort";
            this._mtxtQueryPort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _stoplightQuery
            // 
            resources.ApplyResources(this._stoplightQuery, "_stoplightQuery");
            this._stoplightQuery.Name = "_stoplightQuery";
            this._stoplightQuery.State = Sylelin.Networking.Gateway.Controls.TrafficLightState.Off;
            this._stoplightQuery.TabStop = false;
            // 
            // _mtxtStorageCommitPort
            // 
            resources.ApplyResources(this._mtxtStorageCommitPort, "_mtxtStorageCommitPort");
            this._mtxtStorageCommitPort.Name = "_mtxtStorageCommitPort";
            this._mtxtStorageCommitPort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _stoplightRetrieve
            // 
            resources.ApplyResources(this._stoplightRetrieve, "_stoplightRetrieve");
            this._stoplightRetrieve.Name = "_stoplightRetrieve";
            this._stoplightRetrieve.State = Sylelin.Networking.Gateway.Controls.TrafficLightState.Off;
            this._stoplightRetrieve.TabStop = false;
            // 
            // _mtxtStoragePort
            // 
            resources.ApplyResources(this._mtxtStoragePort, "_mtxtStoragePort");
            this._mtxtStoragePort.Name = "_mtxtStoragePort";
            this._mtxtStoragePort.TextChanged += new System.EventHandler(this.Storage_PortTextChanged);
            // 
            // _mtxtMWLPort
            // 
            resources.ApplyResources(this._mtxtMWLPort, "_mtxtMWLPort");
            this._mtxtMWLPort.Name = "_mtxtMWLPort";
            this._mtxtMWLPort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _chkRetrieveSame
            // 
            resources.ApplyResources(this._chkRetrieveSame, "_chkRetrieveSame");
            this._chkRetrieveSame.Name = "_chkRetrieveSame";
            this._chkRetrieveSame.CheckedChanged += new System.EventHandler(this._chkRetrieveSame_CheckedChanged);
            // 
            // _chkQuerySame
            // 
            resources.ApplyResources(this._chkQuerySame, "_chkQuerySame");
            this._chkQuerySame.Name = "_chkQuerySame";
            this._chkQuerySame.CheckedChanged += new System.EventHandler(this._chkQuerySame_CheckedChanged);
            // 
            // _chkStorageCommitSame
            // 
            resources.ApplyResources(this._chkStorageCommitSame, "_chkStorageCommitSame");
            this._chkStorageCommitSame.Name = "_chkStorageCommitSame";
            this._chkStorageCommitSame.CheckedChanged += new System.EventHandler(this._chkStorageCommitSame_CheckedChanged);
            // 
            // lblPortCaption
            // 
            resources.ApplyResources(this.lblPortCaption, "lblPortCaption");
            this.lblPortCaption.Name = "lblPortCaption";
            // 
            // lblIPAddrCaption
            // 
            resources.ApplyResources(this.lblIPAddrCaption, "lblIPAddrCaption");
            this.lblIPAddrCaption.Name = "lblIPAddrCaption";
            // 
            // lblAETitleCaption
            // 
            resources.ApplyResources(this.lblAETitleCaption, "lblAETitleCaption");
            this.lblAETitleCaption.Name = "lblAETitleCaption";
            // 
            // _txtRetrieveAETitle
            // 
            resources.ApplyResources(this._txtRetrieveAETitle, "_txtRetrieveAETitle");
            this._txtRetrieveAETitle.Name = "_txtRetrieveAETitle";
            this._txtRetrieveAETitle.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _txtQueryAETitle
            // 
            resources.ApplyResources(this._txtQueryAETitle, "_txtQueryAETitle");
            this._txtQueryAETitle.Name = "_txtQueryAETitle";
            this._txtQueryAETitle.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _txtStorageCommitAETitle
            // 
            resources.ApplyResources(this._txtStorageCommitAETitle, "_txtStorageCommitAETitle");
            this._txtStorageCommitAETitle.Name = "_txtStorageCommitAETitle";
            this._txtStorageCommitAETitle.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // _txtStorageAETitle
            // 
            resources.ApplyResources(this._txtStorageAETitle, "_txtStorageAETitle");
            this._txtStorageAETitle.Name = "_txtStorageAETitle";
            this._txtStorageAETitle.TextChanged += new System.EventHandler(this.Storage_AeTextChanged);
            // 
            // _txtMWLAETitle
            // 
            resources.ApplyResources(this._txtMWLAETitle, "_txtMWLAETitle");
            this._txtMWLAETitle.Name = "_txtMWLAETitle";
            this._txtMWLAETitle.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // lblRetrieveProvider
            // 
            resources.ApplyResources(this.lblRetrieveProvider, "lblRetrieveProvider");
            this.lblRetrieveProvider.Name = "lblRetrieveProvider";
            // 
            // lblQueryProvider
            // 
            resources.ApplyResources(this.lblQueryProvider, "lblQueryProvider");
            this.lblQueryProvider.Name = "lblQueryProvider";
            // 
            // lblStorageCommit
            // 
            resources.ApplyResources(this.lblStorageCommit, "lblStorageCommit");
            this.lblStorageCommit.Name = "lblStorageCommit";
            // 
            // lblStorageProvider
            // 
            resources.ApplyResources(this.lblStorageProvider, "lblStorageProvider");
            this.lblStorageProvider.Name = "lblStorageProvider";
            // 
            // lblMWLProvider
            // 
            resources.ApplyResources(this.lblMWLProvider, "lblMWLProvider");
            this.lblMWLProvider.Name = "lblMWLProvider";
            // 
            // grpLocalAE
            // 
            this.grpLocalAE.Controls.Add(this._mtxtGatewayClientPort);
            this.grpLocalAE.Controls.Add(this.label5);
            this.grpLocalAE.Controls.Add(this._cboLocalIPAddr);
            this.grpLocalAE.Controls.Add(this._txtLocalHostName);
            this.grpLocalAE.Controls.Add(this.label1);
            this.grpLocalAE.Controls.Add(this.lblLocalIPAddr);
            this.grpLocalAE.Controls.Add(this._mtxtPort);
            this.grpLocalAE.Controls.Add(this.lblPort);
            this.grpLocalAE.Controls.Add(this._txtAETitle);
            this.grpLocalAE.Controls.Add(this.lblAETitle);
            resources.ApplyResources(this.grpLocalAE, "grpLocalAE");
            this.grpLocalAE.Name = "grpLocalAE";
            this.grpLocalAE.TabStop = false;
            // 
            // _mtxtGatewayClientPort
            // 
            resources.ApplyResources(this._mtxtGatewayClientPort, "_mtxtGatewayClientPort");
            this._mtxtGatewayClientPort.Name = "_mtxtGatewayClientPort";
            this._mtxtGatewayClientPort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _cboLocalIPAddr
            // 
            this._cboLocalIPAddr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cboLocalIPAddr, "_cboLocalIPAddr");
            this._cboLocalIPAddr.Name = "_cboLocalIPAddr";
            this._cboLocalIPAddr.SelectionChangeCommitted += new System.EventHandler(this._cboLocalIPAddr_SelectionChangeCommitted);
            // 
            // _txtLocalHostName
            // 
            resources.ApplyResources(this._txtLocalHostName, "_txtLocalHostName");
            this._txtLocalHostName.Name = "_txtLocalHostName";
            this._txtLocalHostName.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lblLocalIPAddr
            // 
            resources.ApplyResources(this.lblLocalIPAddr, "lblLocalIPAddr");
            this.lblLocalIPAddr.Name = "lblLocalIPAddr";
            // 
            // _mtxtPort
            // 
            resources.ApplyResources(this._mtxtPort, "_mtxtPort");
            this._mtxtPort.Name = "_mtxtPort";
            this._mtxtPort.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // lblPort
            // 
            resources.ApplyResources(this.lblPort, "lblPort");
            this.lblPort.Name = "lblPort";
            // 
            // _txtAETitle
            // 
            resources.ApplyResources(this._txtAETitle, "_txtAETitle");
            this._txtAETitle.Name = "_txtAETitle";
            this._txtAETitle.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // lblAETitle
            // 
            resources.ApplyResources(this.lblAETitle, "lblAETitle");
            this.lblAETitle.Name = "lblAETitle";
            // 
            // _tabAdvanced
            // 
            this._tabAdvanced.Controls.Add(this._grpServiceSearch);
            this._tabAdvanced.Controls.Add(this._grpUndocSettings);
            this._tabAdvanced.Controls.Add(this._grpActiveConnections);
            this._tabAdvanced.Controls.Add(this.groupBox2);
            resources.ApplyResources(this._tabAdvanced, "_tabAdvanced");
            this._tabAdvanced.Name = "_tabAdvanced";
            this._tabAdvanced.UseVisualStyleBackColor = true;
            //
            // _grpServiceSearch
            //
            this._grpServiceSearch.Controls.Add(this._btnGetConfiguration);
            resources.ApplyResources(this._grpServiceSearch, "_grpServiceSearch");
            this._grpServiceSearch.Name = "_grpServiceSearch";
            this._grpServiceSearch.TabStop = false;
            //
            // _btnGetConfiguration
            //
            resources.ApplyResources(this._btnGetConfiguration, "_btnGetConfiguration");
            this._btnGetConfiguration.Name = "_btnGetConfiguration";
            this._btnGetConfiguration.UseVisualStyleBackColor = true;
            this._btnGetConfiguration.Click += new System.EventHandler(this._btnGetConfiguration_Click);
            //
            //___grpUndocSettings___
            //
            this._grpUndocSettings.Controls.Add(this._btnUndoUndoc);
            this._grpUndocSettings.Controls.Add(this._chkBoxRestrictConcurrency);
            this._grpUndocSettings.Controls.Add(this._chkBoxLogBroadcast);
            this._grpUndocSettings.Controls.Add(this._btnApplyUndocSettings);
            this._grpUndocSettings.Controls.Add(this._chkBoxUseExtendedLog);
            this._grpUndocSettings.Controls.Add(this._chkBoxDumpResponse);
            this._grpUndocSettings.Controls.Add(this._chkBoxDumpRequest);
            this._grpUndocSettings.Controls.Add(this._chkBoxDumpXml);
            resources.ApplyResources(this._grpUndocSettings, "_grpUndocSettings");
            this._grpUndocSettings.Name = "_grpUndocSettings";
            this._grpUndocSettings.TabStop = false;

            this._grpUndocSettings.VisibleChanged += new EventHandler(this._grpUndocSettings_VisibleChanged);

            //___btnUndoUndoc___
            resources.ApplyResources(this._btnUndoUndoc, "_btnUndoUndoc");
            this._btnUndoUndoc.Name = "_btnUndoUndoc";
            this._btnUndoUndoc.UseVisualStyleBackColor = true;
            this._btnUndoUndoc.Click += new System.EventHandler(this._btnUndoUndoc_Click);
            //
            //___chkBoxRestrictConcurrency___
            //
            resources.ApplyResources(this._chkBoxRestrictConcurrency, "_chkBoxRestrictConcurrency");
            this._chkBoxRestrictConcurrency.Name = "_chkBoxRestrictConcurrency";
            this._chkBoxRestrictConcurrency.UseVisualStyleBackColor = true;
            this._chkBoxRestrictConcurrency.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);
            //
            //___chkBoxLogBroadcast___
            //
            resources.ApplyResources(this._chkBoxLogBroadcast, "_chkBoxLogBroadcast");
            this._chkBoxLogBroadcast.Name = "_chkBoxLogBroadcast";
            this._chkBoxLogBroadcast.UseVisualStyleBackColor = true;
            this._chkBoxLogBroadcast.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);

            //___btnApplyUndocSettings___
            resources.ApplyResources(this._btnApplyUndocSettings, "_btnApplyUndocSettings");
            this._btnApplyUndocSettings.Name = "_btnApplyUndocSettings";
            this._btnApplyUndocSettings.UseVisualStyleBackColor = true;
            this._btnApplyUndocSettings.Click += new System.EventHandler(this._btnApplyUndocSettings_Click);
            //
            //___chkBoxUseExtendedLog___
            //
            resources.ApplyResources(this._chkBoxUseExtendedLog, "_chkBoxUseExtendedLog");
            this._chkBoxUseExtendedLog.Name = "_chkBoxUseExtendedLog";
            this._chkBoxUseExtendedLog.UseVisualStyleBackColor = true;
            this._chkBoxUseExtendedLog.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);
            //
            //___chkBoxDumpResponse___
            //
            resources.ApplyResources(this._chkBoxDumpResponse, "_chkBoxDumpResponse");
            this._chkBoxDumpResponse.Name = "_chkBoxDumpResponse";
            this._chkBoxDumpResponse.UseVisualStyleBackColor = true;
            this._chkBoxDumpResponse.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);
            //
            //___chkBoxDumpRequest___
            //
            resources.ApplyResources(this._chkBoxDumpRequest, "_chkBoxDumpRequest");
            this._chkBoxDumpRequest.Name = "_chkBoxDumpRequest";
            this._chkBoxDumpRequest.UseVisualStyleBackColor = true;
            this._chkBoxDumpRequest.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);
            //
            //___chkBoxDumpXml___
            //
            resources.ApplyResources(this._chkBoxDumpXml, "_chkBoxDumpXml");
            this._chkBoxDumpXml.Name = "_chkBoxDumpXml";
            this._chkBoxDumpXml.UseVisualStyleBackColor = true;
            this._chkBoxDumpXml.CheckedChanged += new System.EventHandler(this.UndocumentedSettingsChanged);
            //
            //___grpActiveConnections___
            //
            this._grpActiveConnections.Controls.Add(this._btnRefreshConnections);
            this._grpActiveConnections.Controls.Add(this._listBoxConnections);
            resources.ApplyResources(this._grpActiveConnections, "_grpActiveConnections");
            this._grpActiveConnections.Name = "_grpActiveConnections";
            this._grpActiveConnections.TabStop = false;
            //
            //_btnRefreshConnections
            //
            resources.ApplyResources(this._btnRefreshConnections, "_btnRefreshConnections");
            this._btnRefreshConnections.Name = "_btnRefreshConnections";
            this._btnRefreshConnections.UseVisualStyleBackColor = true;
            this._btnRefreshConnections.Click += new System.EventHandler(this._btnRefreshConnections_Click);
            //
            //_listBoxConnections
            //
            this._listBoxConnections.FormattingEnabled = true;
            resources.ApplyResources(this._listBoxConnections, "_listBoxConnections");
            this._listBoxConnections.Name = "_listBoxConnections";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._chkBoxEnableEditAET);
            this.groupBox2.Controls.Add(this._chkBoxEnableExtendedNegotiation);
            this.groupBox2.Controls.Add(this.grpTimeouts);
            this.groupBox2.Controls.Add(this._btnAdvUndo);
            this.groupBox2.Controls.Add(this._mtxtMaxQryResp);
            this.groupBox2.Controls.Add(this.lblMaxQryRespRange);
            this.groupBox2.Controls.Add(this.lblMaxQryResp);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // _chkBoxEnableEditAET
            // 
            resources.ApplyResources(this._chkBoxEnableEditAET, "_chkBoxEnableEditAET");
            this._chkBoxEnableEditAET.Name = "_chkBoxEnableEditAET";
            this._chkBoxEnableEditAET.UseVisualStyleBackColor = true;
            this._chkBoxEnableEditAET.CheckedChanged += new System.EventHandler(this._chkBoxEnableEditAET_CheckedChanged);
            // 
            // _chkBoxEnableExtendedNegotiation
            // 
            resources.ApplyResources(this._chkBoxEnableExtendedNegotiation, "_chkBoxEnableExtendedNegotiation");
            this._chkBoxEnableExtendedNegotiation.Checked = true;
            this._chkBoxEnableExtendedNegotiation.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkBoxEnableExtendedNegotiation.Name = "_chkBoxEnableExtendedNegotiation";
            this._chkBoxEnableExtendedNegotiation.UseVisualStyleBackColor = true;
            this._chkBoxEnableExtendedNegotiation.CheckedChanged += new System.EventHandler(this._chkBoxExtendedNegotiation_CheckedChanged);
            // 
            // grpTimeouts
            // 
            this.grpTimeouts.Controls.Add(this.label4);
            this.grpTimeouts.Controls.Add(this._mtxtNetworkTimeout);
            this.grpTimeouts.Controls.Add(this.lblNetworkTimeout);
            this.grpTimeouts.Controls.Add(this.label3);
            this.grpTimeouts.Controls.Add(this._mtxtDimseTimeout);
            this.grpTimeouts.Controls.Add(this.lblDimseTimeout);
            this.grpTimeouts.Controls.Add(this.label2);
            this.grpTimeouts.Controls.Add(this._mtxtMaxAssocIdleTime);
            this.grpTimeouts.Controls.Add(this.lblMaxAssocIdleTime);
            resources.ApplyResources(this.grpTimeouts, "grpTimeouts");
            this.grpTimeouts.Name = "grpTimeouts";
            this.grpTimeouts.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _mtxtNetworkTimeout
            // 
            resources.ApplyResources(this._mtxtNetworkTimeout, "_mtxtNetworkTimeout");
            this._mtxtNetworkTimeout.Name = "_mtxtNetworkTimeout";
            this._mtxtNetworkTimeout.TextChanged += new System.EventHandler(this.Adv_TextChanged);
            // 
            // lblNetworkTimeout
            // 
            resources.ApplyResources(this.lblNetworkTimeout, "lblNetworkTimeout");
            this.lblNetworkTimeout.Name = "lblNetworkTimeout";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _mtxtDimseTimeout
            // 
            resources.ApplyResources(this._mtxtDimseTimeout, "_mtxtDimseTimeout");
            this._mtxtDimseTimeout.Name = "_mtxtDimseTimeout";
            this._mtxtDimseTimeout.TextChanged += new System.EventHandler(this.Adv_TextChanged);
            // 
            // lblDimseTimeout
            // 
            resources.ApplyResources(this.lblDimseTimeout, "lblDimseTimeout");
            this.lblDimseTimeout.Name = "lblDimseTimeout";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _mtxtMaxAssocIdleTime
            // 
            resources.ApplyResources(this._mtxtMaxAssocIdleTime, "_mtxtMaxAssocIdleTime");
            this._mtxtMaxAssocIdleTime.Name = "_mtxtMaxAssocIdleTime";
            this._mtxtMaxAssocIdleTime.TextChanged += new System.EventHandler(this.Adv_TextChanged);
            // 
            // lblMaxAssocIdleTime
            // 
            resources.ApplyResources(this.lblMaxAssocIdleTime, "lblMaxAssocIdleTime");
            this.lblMaxAssocIdleTime.Name = "lblMaxAssocIdleTime";
            // 
            // _btnAdvUndo
            // 
            resources.ApplyResources(this._btnAdvUndo, "_btnAdvUndo");
            this._btnAdvUndo.Name = "_btnAdvUndo";
            this._btnAdvUndo.Click += new System.EventHandler(this._btnAdvUndo_Click);
            // 
            // _mtxtMaxQryResp
            // 
            resources.ApplyResources(this._mtxtMaxQryResp, "_mtxtMaxQryResp");
            this._mtxtMaxQryResp.Name = "_mtxtMaxQryResp";
            this._mtxtMaxQryResp.TextChanged += new System.EventHandler(this.Adv_TextChanged);
            // 
            // lblMaxQryRespRange
            // 
            resources.ApplyResources(this.lblMaxQryRespRange, "lblMaxQryRespRange");
            this.lblMaxQryRespRange.Name = "lblMaxQryRespRange";
            // 
            // lblMaxQryResp
            // 
            resources.ApplyResources(this.lblMaxQryResp, "lblMaxQryResp");
            this.lblMaxQryResp.Name = "lblMaxQryResp";
            // 
            // _tabTestDetails
            // 
            this._tabTestDetails.Controls.Add(this._txtTestResponse);
            resources.ApplyResources(this._tabTestDetails, "_tabTestDetails");
            this._tabTestDetails.Name = "_tabTestDetails";
            this._tabTestDetails.UseVisualStyleBackColor = true;
            // 
            // _txtTestResponse
            // 
            resources.ApplyResources(this._txtTestResponse, "_txtTestResponse");
            this._txtTestResponse.Name = "_txtTestResponse";
            this._txtTestResponse.ReadOnly = true;
            // 
            // _btnOK
            // 
            resources.ApplyResources(this._btnOK, "_btnOK");
            this._btnOK.Name = "_btnOK";
            this._btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // _lblTestStatus
            // 
            resources.ApplyResources(this._lblTestStatus, "_lblTestStatus");
            this._lblTestStatus.ForeColor = System.Drawing.Color.Blue;
            this._lblTestStatus.Name = "_lblTestStatus";
            // 
            // _contextMenuStripForGateway
            // 
            this._contextMenuStripForGateway.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuToolStripOpen,
            this._menuToolStripExit});
            this._contextMenuStripForGateway.Name = "gatewayContextMenuStrip";
            resources.ApplyResources(this._contextMenuStripForGateway, "_contextMenuStripForGateway");
            // 
            // _menuToolStripOpen
            // 
            this._menuToolStripOpen.Name = "_menuToolStripOpen";
            resources.ApplyResources(this._menuToolStripOpen, "_menuToolStripOpen");
            this._menuToolStripOpen.Click += new System.EventHandler(this.gatewayOpenToolStrip_Click);
            // 
            // _menuToolStripExit
            // 
            this._menuToolStripExit.Name = "_menuToolStripExit";
            resources.ApplyResources(this._menuToolStripExit, "_menuToolStripExit");
            this._menuToolStripExit.Click += new System.EventHandler(this.gatewayExitToolStrip_Click);
            // 
            // _notifyIconGateway
            // 
            this._notifyIconGateway.ContextMenuStrip = this._contextMenuStripForGateway;
            resources.ApplyResources(this._notifyIconGateway, "_notifyIconGateway");
            this._notifyIconGateway.MouseClick += new System.Windows.Forms.MouseEventHandler(this.gatewayNotifyIcon_MouseClick);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this._lblTestStatus);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NimConfigurationControl";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NimConfigurationControl_FormClosing);
            this.Load += new System.EventHandler(this.NimConfigurationControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this._tabControl.ResumeLayout(false);
            this._tabGeneral.ResumeLayout(false);
            this.grpRemoteAE.ResumeLayout(false);
            this.grpRemoteAE.PerformLayout();
            this.grpLocalAE.ResumeLayout(false);
            this.grpLocalAE.PerformLayout();
            this._tabAdvanced.ResumeLayout(false);
            this._grpServiceSearch.ResumeLayout(false);
            this._grpUndocSettings.ResumeLayout(false);
            this._grpUndocSettings.PerformLayout();
            this._grpActiveConnections.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.grpTimeouts.ResumeLayout(false);
            this.grpTimeouts.PerformLayout();
            this._tabTestDetails.ResumeLayout(false);
            this._tabTestDetails.PerformLayout();
            this._contextMenuStripForGateway.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Marks the General tab with " *", enables its undo button and turns all lights off,
        /// because earlier test results no longer match the edited values.
        /// </summary>
        private void SetDirtyGeneral()
        {
            TestStatusHolder.GeneralDirty = true;
            _tabControl.TabPages[0].Text = String.Format("{0} *", _generalCaption);
            EnableButtonsGeneral(true);
            SetTrafficLightState(TrafficLightState.Off);
        }

        /// <summary>
        /// Clears the General flag and the " *" suffix and disables undo. The lights are left as
        /// they are, so a completed test still shows its results.
        /// </summary>
        private void ResetDirtyGeneral()
        {
            TestStatusHolder.GeneralDirty = false;
            _tabControl.TabPages[0].Text = _generalCaption;
            EnableButtonsGeneral(false);
        }

        /// <summary>
        /// The undo button is enabled directly and again through EnableButtonsAdvanced, which gives
        /// the same result because the flag was just set.
        /// </summary>
        private void SetDirtyAdvanced()
        {
            TestStatusHolder.AdvancedDirty = true;
            _tabControl.TabPages[1].Text = String.Format("{0} *", _advancedCaption);
            _btnAdvUndo.Enabled = true;
            EnableButtonsAdvanced(true);
        }       

        private void ResetDirtyAdvanced()
        {
            TestStatusHolder.AdvancedDirty = false;
            _tabControl.TabPages[1].Text = _advancedCaption;
            EnableButtonsAdvanced(false);
        }

        /// <summary>
        /// Prompts only when the last outcome is not Successful or None, which includes unsaved
        /// edits. Retry reruns the test on the General tab, and Ignore reloads both tabs from the
        /// repository. OK saves unsaved edits without testing, and a save that fails validation
        /// returns Retry so the caller keeps the dialog open. Any other result is returned
        /// unchanged.
        /// </summary>
        private DialogResult CheckTestStatus()
        {
            if ((TestStatusHolder.Status != TestStatus.Successful) && (TestStatusHolder.Status != TestStatus.None))
            {
                DialogResult result = DialogResult.None;
                using (var dlg = new ConfigurationConformation())
                {
                    dlg.SetUnsaved(TestStatusHolder.Status == TestStatus.Dirty);
                    result = dlg.ShowDialog();
                }
                switch (result)
                {
                    case DialogResult.Retry:
                        this._tabControl.SelectedIndex = 0;
                        System.Windows.Forms.Application.DoEvents();
                        Test(true);
                        break;
                    case DialogResult.Ignore:
                        ProcessUndoAdvanced();
                        ProcessUndoGeneral();
                        break;
                    case DialogResult.OK:
                        // Save newly verified config if not already saved.
                        if (TestStatusHolder.Status == TestStatus.Dirty)
                        {
                            // Makes CopyFromGuiToRepository keep the typed local AE and port
                            // instead of fetching a temporary AE during this save.
                            this.IsSaveWithoutTesting = true;
                            System.Windows.Forms.Application.DoEvents();
                            if (!this.ValidateAndSave())
                            {
                                // Invalid configuration, retry
                                return DialogResult.Retry;
                            }
                            this.ConfigurationVerified = false;
                            this.IsSaveWithoutTesting = false;
                        }
                        break;
                }
                return result;
            }
            return DialogResult.OK;
        }       

        #endregion //Windows Form Designer generated code

        #region Object & Component Event Handlers

        private void NimConfigurationControl_Load(object sender, EventArgs e)
        {
            // With KeyPreview on, the form sees key events before the focused control.
            KeyPreview = true;
        }

        private void NimConfigurationControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disconnecting is skipped when the channel was never opened.
            if (_communicator != null)
            {
                _communicator.DisconnectFromServer();
            }
        }

        private void tabControl1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // ctrl+d toggles display of undocumented settings tab
            if (e.Control && e.KeyCode == Keys.D)
            {
                // Ctrl+D flips each group's visibility on its own. Flipping the undocumented group
                // fires its VisibleChanged handler, which queries the service whether the group is
                // being shown or hidden.
                this._grpUndocSettings.Visible = !this._grpUndocSettings.Visible;
                this._grpActiveConnections.Visible = !this._grpActiveConnections.Visible;
                this._grpServiceSearch.Visible = !this._grpServiceSearch.Visible;
            }
        }

        // General control - Changed events

        private void _cboLocalIPAddr_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires only for a user choice, so loading a selection in
            // code does not mark the tab dirty.
            SetDirtyGeneral();
        }
         
        private void txt_TextChanged(object sender, System.EventArgs e)
        {
            this.SetDirtyGeneral();
        }

        private void btnGeneralUndo_Click(object sender, System.EventArgs e)
        {
            ProcessUndoGeneral();
        }

        private void btnTest_Click(object sender, System.EventArgs e)
        {
            this.Test(true);
        }

        private void _btnAdvUndo_Click(object sender, System.EventArgs e)
        {
            ProcessUndoAdvanced();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Only hides the form. The application keeps running in the tray and the Open menu
            // item brings it back.
            this.Hide();
        }
 
        #endregion // Event Handlers - Dialog & Button-Controls

        #region Event Handlers for storage-same checkboxes
        private void _chkQuerySame_CheckedChanged(object sender, EventArgs e)
        {
            UpdateProviderOnSameCheckedChanged(_txtQueryAETitle, _mtxtQueryIPAddr, _mtxtQueryPort, _chkQuerySame.Checked);
        }

        private void _chkRetrieveSame_CheckedChanged(object sender, EventArgs e)
        {
            UpdateProviderOnSameCheckedChanged(_txtRetrieveAETitle, _mtxtRetrieveIPAddr, _mtxtRetrievePort, _chkRetrieveSame.Checked);
        }

        private void _chkStorageCommitSame_CheckedChanged(object sender, EventArgs e)
        {
             UpdateProviderOnSameCheckedChanged(_txtStorageCommitAETitle, _mtxtStorageCommitIPAddr, _mtxtStorageCommitPort, _chkStorageCommitSame.Checked);
        }

        /// <summary>
        /// When checked, the provider's three fields take the storage values and become read-only.
        /// When unchecked, they become editable and keep whatever they hold. Either way the General
        /// tab is marked dirty, and writing Text also fires each box's own TextChanged handler.
        /// </summary>
        private void UpdateProviderOnSameCheckedChanged(TextBox aeTitle, TextBox ipAddr, TextBox port, Boolean checkedSame)
        {
            if (checkedSame)
            {
                aeTitle.Text = _txtStorageAETitle.Text;
                ipAddr.Text = _mtxtStorageIPAddr.Text;
                port.Text = _mtxtStoragePort.Text;
                aeTitle.ReadOnly =
                ipAddr.ReadOnly =
                port.ReadOnly = true;
            }
            else
            {
                aeTitle.ReadOnly =
                ipAddr.ReadOnly =
                port.ReadOnly = false;
            }
            SetDirtyGeneral();
        }

        private void Storage_AeTextChanged(object sender, EventArgs e)
        {
            // Mirroring happens before the dirty mark, so linked providers change in the same
            // event as the storage AE.
            CopyFromStorageAeTitle();
            SetDirtyGeneral();
        }

        private void Storage_HostNameChanged(object sender, EventArgs e)
        {
            CopyFromStorageHostName();
            SetDirtyGeneral();
        }

        private void Storage_PortTextChanged(object sender, EventArgs e)
        {
            CopyFromStoragePort();
            SetDirtyGeneral();
        }

        #endregion // Event handlers for storage-same checkboxes

        #region Event Handlers for advanced configuration items

        private void Adv_TextChanged(object sender, EventArgs e)
        {
            // Only the first advanced change runs SetDirtyAdvanced. Later edits find the flag
            // already set.
            if (!TestStatusHolder.AdvancedDirty)
            {
                SetDirtyAdvanced();
            }
        }
        
        private void _chkBoxExtendedNegotiation_CheckedChanged(object sender, EventArgs e)
        {
            if (!TestStatusHolder.AdvancedDirty)
            {
                SetDirtyAdvanced();
            }
        }

        #endregion // Event Handlers for advanced configuration

        #region Event Handlers for undocumented configuration

        private void UndocumentedSettingsChanged(object sender, EventArgs e)
        {
            // Any checkbox change enables Apply and Undo. GetAndDisplayUndocumentedSettings
            // disables them again after its own writes to the checkboxes.
            _btnApplyUndocSettings.Enabled = true;
            _btnUndoUndoc.Enabled = true;
        }

        private void _btnRefreshConnections_Click(object sender, EventArgs e)
        {
            string CommandParams = null;
            byte[][] AttachedData = null;
            // The reply is one string whose entries are split on
            // CommonValues.GatewayStringFieldSeparators, with empty entries dropped. BeginUpdate
            // and EndUpdate redraw the list once instead of once per item.
            string Status = this._communicator.PerformCommand("GET_ACTIVE_CONNECTIONS",
                                                              ref CommandParams,
                                                              ref AttachedData,
                                                              this._timeout);
            if (Status == "0" && CommandParams != null)
            {
                string[] connections = CommandParams.Split(CommonValues.GatewayStringFieldSeparators,
                                                           StringSplitOptions.RemoveEmptyEntries);
                _listBoxConnections.BeginUpdate();
                _listBoxConnections.Items.Clear(); // Remove old connection data from list
                _listBoxConnections.Items.AddRange(connections); // Add new connection data to list
                _listBoxConnections.EndUpdate();
            }
            else
            {
                ShowError("Error", "Failed to get connection data!");
            }
        }

		private void _btnGetConfiguration_Click(object sender, EventArgs e)
		{
            // Drops the current channel, then reloads everything through GetDataFromServerToGui,
            // which opens a new one. Exceptions are only logged, so the dialog stays open.
            if (_communicator != null)
            {
                _communicator.DisconnectFromServer();
            }
            try
            {
                this.GetDataFromServerToGui();
            }
            catch (Exception ex)
            {
                Logger.Log.Error("An exception was caught getting configuration for undocumented features.", ex);
            }
		}
         
        private void _grpUndocSettings_VisibleChanged(object sender, EventArgs e)
        {
            // Runs on both show and hide, so every Ctrl+D toggle queries the service.
            GetAndDisplayUndocumentedSettings();
        }

        private void _btnUndoUndoc_Click(object sender, EventArgs e)
        {
            GetAndDisplayUndocumentedSettings();
        }

        /// <summary>
        /// Fetches the settings string, parses it into UndocumentedSettings and writes each flag to
        /// its checkbox. Those writes fire UndocumentedSettingsChanged, which is why Apply and Undo
        /// are disabled again afterwards. A failed fetch or a null reply shows an error and leaves
        /// the checkboxes unchanged.
        /// </summary>
        private void GetAndDisplayUndocumentedSettings()
        {
            string CommandParams = null;
            byte[][] AttachedData = null;
            string Status = this._communicator.PerformCommand("GET_UNDOCUMENTED_SETTINGS",
                                                              ref CommandParams,
                                                              ref AttachedData,
                                                              this._timeout);
            if (Status == "0" && CommandParams != null)
            {
                UndocumentedSettings.SetFromString(CommandParams);
                _chkBoxDumpRequest.Checked = UndocumentedSettings.DumpRequest;
                _chkBoxDumpResponse.Checked = UndocumentedSettings.DumpResponse;
                _chkBoxDumpXml.Checked = UndocumentedSettings.DumpXmlAndCommand;
                _chkBoxUseExtendedLog.Checked = UndocumentedSettings.UseExtendedLog;
                _chkBoxLogBroadcast.Checked = UndocumentedSettings.LogBroadcastRequests;
                _chkBoxRestrictConcurrency.Checked = UndocumentedSettings.RestrictConcurrency;
                _btnApplyUndocSettings.Enabled = false;
                _btnUndoUndoc.Enabled = false;
            }
            else
            {
                ShowError("Error", "Failed to get undocumented settings!");
            }
        }

        private void _btnApplyUndocSettings_Click(object sender, EventArgs e)
        {
            // Five flags are written to DebugOutputState and the concurrency flag to
            // UndocumentedSettings before GetAsString builds the payload. Apply and Undo are
            // disabled only when the service returns "0".
            DebugOutputState.UseExtendedLog = _chkBoxUseExtendedLog.Checked;
            DebugOutputState.DumpXmlAndCommand = _chkBoxDumpXml.Checked;
            DebugOutputState.DumpRequest = _chkBoxDumpRequest.Checked;
            DebugOutputState.DumpResponse = _chkBoxDumpResponse.Checked;
            DebugOutputState.LogBroadcastRequests = _chkBoxLogBroadcast.Checked;
            UndocumentedSettings.RestrictConcurrency = _chkBoxRestrictConcurrency.Checked;
            string CommandParams = UndocumentedSettings.GetAsString();
            byte[][] AttachedData = null;
            string Status = this._communicator.PerformCommand("SET_UNDOCUMENTED_SETTINGS",
                                                              ref CommandParams,
                                                              ref AttachedData,
                                                              this._timeout);
            if (Status != "0")
            {
                ShowError("Error", "Failed to set undocumented settings for the DICOM Gateway service!");
            }
            else
            {
                _btnApplyUndocSettings.Enabled = false;
                _btnUndoUndoc.Enabled = false;
            }
        }

        #endregion // Event Handlers for undocumented configuration

        #region Event handlers for autoconfig support

        private void _btnAutoConfig_Click(object sender, EventArgs e)
        {
            // AutoConnect has already shown its own message on failure. The offer to leave
            // temporary-AE mode is added only when temporary AEs are allowed and the failure was
            // an exception.
            if (!this.AutoConnect())
            {
                if (this.AllowToCreateTempAET && this.ErrorInAutoConnet)
                {
                    this.DisableTempAETConfirmation();
                }
                return;
            }

            // A single GetTempAET attempt is made here, not a retry loop. Its host is the
            // storage-commit address just filled in by SetForumConfiguration.
            if (this.IsTemporaryAeMode)
            {
                string aeTitle = "";
                int port = 0;
                if (FORUMAETitleProvider.GetTempAET(_mtxtStorageCommitIPAddr.Text, Convert.ToInt32(_repository.ServerPort), out aeTitle, out port))
                {
                    this._txtAETitle.Text = aeTitle;
                    this._mtxtPort.Text = port.ToString();
                }
                else
                {
                    this.DisableTempAETConfirmation();
                    return;
                }
            }

            System.Media.SystemSounds.Beep.Play();
            // Passing false means a verification exception updates the status and response text
            // but shows no error box.
            this.Test(false);
        }

        /// <summary>
        /// Validates and saves, stops the service's announcement in temporary-AE mode or starts it
        /// otherwise, then discovers services. None found resets the server port to 8080 and
        /// returns false. One found is applied directly, and several open ForumSelection, where any
        /// result other than OK returns false. Exceptions are logged and shown, and they set
        /// ErrorInAutoConnet.
        /// </summary>
        private bool AutoConnect()
        {
            bool result = true;
            this.ErrorInAutoConnet = false;

            try
            {
                if (!this.ValidateAndSave())
                {
                    return false;
                }

                this.Cursor = Cursors.WaitCursor;

                if (this.IsTemporaryAeMode)
                {
                    this.AnnounceAutoConfig(false);
                }
                else
                {
                    this.AnnounceAutoConfig(true);
                }

                this._getForumInfo = this.discoverForum.GetForumInfo;
                if (this._getForumInfo.Count <= 0)
                {
                    this._serverPort = 8080;
                    MessageBox.Show(Sylelin.Networking.Gateway.Properties.Resources.ServiceNotFound, Sylelin.Networking.Gateway.Properties.Resources.ServiceNotFoundTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    result = false;
                }
                else if (this._getForumInfo.Count == 1)
                {
                    this.SetForumConfiguration(this._getForumInfo[0]);
                    this._serverPort = this._getForumInfo[0].Port;
                    result = true;
                }
                else
                {
                    using (ForumSelection forumSelection = new ForumSelection())
                    {
                        forumSelection.GetServiceInfo(this._getForumInfo);

                        DialogResult dialogResult = forumSelection.ShowDialog();
                        result = false;
                        if (dialogResult == DialogResult.OK)
                        {
                            this.SetForumConfiguration(forumSelection.SelectedForum);
                            this._serverPort = forumSelection.SelectedForum.Port;
                            result = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Log.Error("Automatic Configuration error : " + e.Message);
                this.ErrorInAutoConnet = true;
                MessageBox.Show(Sylelin.Networking.Gateway.Properties.Resources.AutoConfigFailed, Sylelin.Networking.Gateway.Properties.Resources.AutoConfigFailedTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = false;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
            return result;
        }

        /// <summary>
        /// Sends ANNOUNCE_AUTOCONFIG when bStart is true and STOP_ANNOUNCE_AUTOCONFIG otherwise. A
        /// non-"0" status shows an error box and is also returned to the caller.
        /// </summary>
        private string AnnounceAutoConfig(bool bStart)
        {
            string CommandParams = null;
            byte[][] AttachedData = null;
            string Status = this._communicator.PerformCommand(
                                                              bStart ? "ANNOUNCE_AUTOCONFIG" 
                                                                     : "STOP_ANNOUNCE_AUTOCONFIG",
                                                              ref CommandParams,
                                                              ref AttachedData,
                                                              this._timeout);
            if (Status != "0")
            {
                ShowError("Error", string.Format("Failed to {0} announce AutoConfig from DICOM Gateway service!", bStart ? "Start" : "Stop"));
            }

            return Status;
        }

        // Network Address Change event handler
        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // The event arrives off the UI thread, so the handler re-posts itself with BeginInvoke
            // and returns. The second call finds InvokeRequired false and does the work.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(this.OnNetworkAddressChanged), sender, e);
                return;
            }

            Logger.Log.Debug("NetworkAddressChanged. Refresh IP address");
            ServiceInfoConfig serviceInfo = this.GetServiceConfig();
            if (serviceInfo == null)
            {
                // Just silently return on failure... We tried.
                return;
            }

            // The selection is restored by position, not by text. If the new list is ordered
            // differently, the same index can point at another address, and an index past the end
            // leaves nothing selected.
            int currentIp = this._cboLocalIPAddr.SelectedIndex;

            this.PopulateServiceIpAddresses(serviceInfo);

            if (currentIp >= 0 && currentIp < this._cboLocalIPAddr.Items.Count)
            {
                this._cboLocalIPAddr.SelectedIndex = currentIp;
            }
        }

        private ServiceInfoConfig GetServiceConfig()
        {
            ServiceInfoConfig srvConfig = null;

            string commandParams = null;
            byte[][] attachedData = null;
            // Returns null when the status is not "0" or the reply is empty, and logs the status.
            // OnNetworkAddressChanged treats null as nothing to update.
            string status = this._communicator.PerformCommand(
                "GET_SERVICE_INFO",
                ref commandParams,
                ref attachedData,
                this._timeout);

            if (status == "0" && commandParams != null)
            {
                srvConfig = new ServiceInfoConfig(commandParams);
            }
            else
            {
                Logger.Log.Error("Cannot get service info from server. " + status);
            }

            return srvConfig;
        }

        #endregion // Event handlers for autoconfig support

        #region Event handlers for Notify Icon\/Tray Icon menu. Gw 1.8

        private void gatewayOpenToolStrip_Click(object sender, EventArgs e)
        {
            // Brings the window to the foreground through WindowApi and restores it from
            // minimized.
            WindowApi.ShowToFront(this.Handle);
            WindowState = FormWindowState.Normal;
        }

        private void gatewayExitToolStrip_Click(object sender, EventArgs e)
        {
            // Unsaved or failed configurations bring the window up first, so the confirmation
            // dialog appears with the form visible.
            if (TestStatusHolder.Status == TestStatus.Dirty || TestStatusHolder.Status == TestStatus.Failure)
            {
                Show();
                WindowState = FormWindowState.Normal;
            }
            DialogResult dialogResult = CheckTestStatus();
            // Retry and Cancel keep the application running so editing can continue. Every other
            // answer proceeds to exit.
            if (dialogResult == DialogResult.Retry || dialogResult == DialogResult.Cancel)
            {
                // Resume configuration edit
            }
            else
            {
                if (this.RunAsComponent)
                {
                    // Exit the configuration application, but leave run NIM running
                    this.Hide();
                }
                else
                {
                    // Disposing the icon before Application.Exit removes it from the tray at once.
                    if (this._notifyIconGateway != null)
                    {
                        this._notifyIconGateway.Dispose();
                    }
                    // Stand alone
                    System.Windows.Forms.Application.Exit();
                }
            }
        }
        private void gatewayNotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) // mouse button text, for some reason, left click doesnt show MS ToolStripMenu
            {
                // Calls NotifyIcon's non-public ShowContextMenu through reflection. The
                // null-conditional call does nothing when that method does not exist.
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi?.Invoke(_notifyIconGateway, null); //shows the tray icon context Menu (Mono's NotifyIcon has no such method)

                // Also shows the strip explicitly at the mouse position, opening above and to the
                // right.
                _contextMenuStripForGateway.Show(Control.MousePosition, ToolStripDropDownDirection.AboveRight); //also shows the context menu
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message message)
        {
            // Another instance posts SingleInstance._ShowFirstInstance to bring this window
            // forward. The message still goes on to the base handler.
            if (message.Msg == SingleInstance._ShowFirstInstance)
            {
                WindowApi.ShowToFront(this.Handle);
            }

            base.WndProc(ref message);
        }

        #endregion // Event handlers for tray icon menu

        private void _chkBoxEnableEditAET_CheckedChanged(object sender, EventArgs e)
        {
            // The first change marks Advanced dirty. Checking the box then enables the local AE
            // and port boxes for manual entry, and unchecking disables them.
            if (!TestStatusHolder.AdvancedDirty)
            {
                SetDirtyAdvanced();
            }

            this._txtAETitle.Enabled = this._mtxtPort.Enabled = this._chkBoxEnableEditAET.Checked;
        }

        /// <summary>
        /// Static, so one status and one pair of dirty flags are shared by every instance of the
        /// form. SetStatusDisplay must be called before any setter below, because each setter
        /// writes to that control.
        /// </summary>
        private static class TestStatusHolder
        {
            private static Control _statusDisplay;
            private static TestStatus _status;
            private static Boolean _advancesDirty;
            private static Boolean _generalDirty;

            internal static void SetStatusDisplay(Control display)
            {
                _statusDisplay = display;
            }

            /// <summary>
            /// Every assignment refreshes the status label, even when the value does not change.
            /// </summary>
            internal static Boolean AdvancedDirty
            {
                get { return _advancesDirty; }
                set
                {
                    _advancesDirty = value;
                    UpdateStatusDisplay();
                }
            }
            internal static Boolean GeneralDirty
            {
                get { return _generalDirty; }
                set
                {
                    _generalDirty = value;
                    UpdateStatusDisplay();
                }
            }

            /// <summary>
            /// While either dirty flag is set, the getter reports Dirty and hides the stored
            /// outcome. If a test set Successful and a field is then edited, it reads Dirty. Once
            /// ResetDirtyGeneral clears the flag, it reads Successful again. The setter throws on
            /// Dirty, so only outcomes are ever stored.
            /// </summary>
            internal static TestStatus Status
            {
                get { return (_advancesDirty || _generalDirty) ? TestStatus.Dirty : _status; }
                set
                {
                    if (value == TestStatus.Dirty)
                        throw new Exception("Cannot assign status \"TestStatus.Dirty\"");
                    _status = value;
                    UpdateStatusDisplay();
                }
            }

            /// <summary>
            /// Maps the effective status to a resource text. DoEvents then repaints the label,
            /// because most status changes happen in the middle of long synchronous work on the UI
            /// thread.
            /// </summary>
            private static void UpdateStatusDisplay()
            {
                switch (Status)
                {
                    case TestStatus.None: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.NoChangesToConfiguration;
                        break;
                    case TestStatus.Dirty: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.YouMadeChanges;
                        break;
                    case TestStatus.InProgress: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.VerifyPleaseWait;
                        break;
                    case TestStatus.Failure: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.VerificationResponseWithErrors;
                        break;
                    case TestStatus.Successful: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.VerificationResponseNoErrors;
                        break;
                    case TestStatus.NoResponse: _statusDisplay.Text = Sylelin.Networking.Gateway.Properties.Resources.NoResponse;
                        break;
                }
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
