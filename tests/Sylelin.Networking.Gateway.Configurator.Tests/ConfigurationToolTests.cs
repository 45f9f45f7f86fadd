/*
 * Drives the gateway configuration tool against a running gateway service: each test sets a known
 * configuration on the service, then checks the NimConfigurationControl form's controls, its
 * dialogs, the repository file or a child process. Tests share the gateway's port 51000, the
 * repository file, registry keys, the APPLE_DNSSD_DIR variable and the static
 * UndocumentedSettings, so parallel runs are turned off for the assembly. Further tests cover the
 * single-instance start, FORUM auto-configuration with a temporary AE, the ForumSelection and
 * ConfigurationConformation dialogs, the hidden settings panel and the tray menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using Sylelin.GenericDevice.AutoConfiguration;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway.Controls;
using Sylelin.Networking.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sylelin.Networking.Gateway.Configurator.Tests
{
    public class ConfigurationToolTests
    {
        private static readonly string Bin = RunningGateway.BinDir;

        /// <summary>Gives the service a known configuration: Storage (with its dependents) at storagePort, MWL at mwlPort.</summary>
        private static IConfigurableData Configure(int storagePort, int mwlPort)
        {
            // Starts from the service's current configuration and overwrites only what the tests
            // rely on; every other field keeps its value.
            IConfigurableData data = ConfiguratorClientCommunicator.GetConfiguration();
            // One chained assignment sets all three flags, marking Storage Commitment, Query and
            // Retrieve as the same as Storage.
            data.StorageCommitSameAsStorage = data.QuerySameAsStorage = data.RetrieveSameAsStorage = true;
            data.StorageAE = "STORE_SCP";
            data.StorageIP = data.MwlIP = "127.0.0.1";
            data.StoragePort = storagePort;
            data.MwlAE = "MWL_SCP";
            data.MwlPort = mwlPort;
            // The gateway endpoint is loopback port 51000, where the hidden-panel test connects
            // its client.
            data.Gateway = new IPEndPoint(IPAddress.Loopback, 51000);
            RunningGateway.Pause();
            ConfiguratorClientCommunicator.SetConfiguration(data);
            RunningGateway.Pause();
            return data;
        }

        private static void SetText(NimConfigurationControl form, string box, string text)
        {
            Ui.Get<TextBox>(form, box).Text = text;
        }

        [Fact]
        public void Start_ShowsTheServiceConfiguration()
        {
            using (new RunningGateway())
            {
                // a known configuration: the one the service starts with on a new machine has Query "same as Storage"
                // with an AE of its own, which the form shows as Storage's
                IConfigurableData data = Configure(RunningGateway.FreePort(), RunningGateway.FreePort());
                Ui.Run((form, ui) =>
                {
                    // The form must show the configuration just set, the assembly version in its
                    // title and the machine's host name, with no dialog shown.
                    Assert.Equal(data.LocalNimAE, Ui.Get<TextBox>(form, "_txtAETitle").Text);
                    Assert.Equal(data.StorageAE, Ui.Get<TextBox>(form, "_txtStorageAETitle").Text);
                    Assert.Equal(data.StoragePort.ToString(), Ui.Get<TextBox>(form, "_mtxtStoragePort").Text);
                    Assert.Equal(data.QueryAE, Ui.Get<TextBox>(form, "_txtQueryAETitle").Text);
                    Assert.Equal(data.MwlIP, Ui.Get<TextBox>(form, "_mtxtMWLIPAddr").Text);
                    Assert.Equal(data.GatewayLocalIP, Ui.Get<ComboBox>(form, "_cboLocalIPAddr").SelectedItem);
                    Assert.Equal("DICOM Gateway Configuration Tool " + typeof(NimConfigurationControl).Assembly.GetName().Version, form.Text);
                    Assert.Equal(Dns.GetHostName(), Ui.Get<HostnameTextBox>(form, "_txtLocalHostName").Text);
                    Assert.Empty(ui.Dialogs);
                });
            }
        }

        [Fact]
        public void SecondStart_SignalsTheFirstAndExits()
        {
            // Starts the tool under mono from the bin folder as a process of its own; both
            // instances use the same command line.
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", "Sylelin.Networking.Gateway.Configurator.exe") { WorkingDirectory = Bin, UseShellExecute = false });
            using (new RunningGateway())
            using (Process first = start())
            {
                try
                {
                    // The pause lets the first instance finish starting before the second one is
                    // launched.
                    System.Threading.Thread.Sleep(3000);
                    using (Process second = start())
                    {
                        // The second instance must exit by itself within 20 s with code 0 while
                        // the first keeps running.
                        Assert.True(second.WaitForExit(20000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // Killed in finally so a failed assert does not leave the first instance
                    // running.
                    first.Kill();
                }
            }
        }

        [Fact]
        public void Save_RefusesInvalidValuesAndStoresValidOnesInTheRepository()
        {
            // A free port with no listener, used for both Storage and MWL.
            int downPort = RunningGateway.FreePort();
            using (new RunningGateway())
            {
                Configure(downPort, downPort);
                Ui ui = Ui.Run((form, u) =>
                {
                    var errors = Ui.Get<ErrorProvider>(form, "_errorProvider");
                    SetText(form, "_txtStorageAETitle", "");
                    // 70000 is above 65535, the largest TCP port, so the field must be flagged as
                    // out of range.
                    SetText(form, "_mtxtStoragePort", "70000");
                    Ui.Click(form, "btnTest_Click");
                    Assert.Equal("Required Field Missing", errors.GetError(Ui.Get<TextBox>(form, "_txtStorageAETitle")));
                    Assert.Equal("Value Out Of Range", errors.GetError(Ui.Get<TextBox>(form, "_mtxtStoragePort")));
                    // The refused values must not reach the repository file.
                    Assert.DoesNotContain("70000", File.ReadAllText(RunningGateway.RepositoryFile));

                    SetText(form, "_txtStorageAETitle", "EDITED_AE");
                    // The second attempt uses a host name in the IP field and port 10402, which
                    // the file must then hold in its nim:AE, nim:IP and nim:Port elements.
                    SetText(form, "_mtxtStorageIPAddr", "localhost");
                    SetText(form, "_mtxtStoragePort", "10402");
                    Ui.Click(form, "btnTest_Click");
                });
                // The first dialog must be the message box for missing or invalid fields from the
                // refused attempt.
                Assert.Equal("MessageBoxForm: Missing or Invalid Fields", ui.Dialogs.First());
                string saved = File.ReadAllText(RunningGateway.RepositoryFile);
                Assert.Contains("<nim:AE>EDITED_AE</nim:AE>", saved);
                Assert.Contains("<nim:IP>localhost</nim:IP>", saved);
                Assert.Contains("<nim:Port>10402</nim:Port>", saved);
            }
        }

        [Fact]
        public void Test_SetsTrafficLightsFromTheVerification()
        {
            // storePort gets a running store SCP called STORE_SCP; downPort has no listener, so
            // MWL verification fails.
            int storePort = RunningGateway.FreePort(), downPort = RunningGateway.FreePort();
            using (new RunningGateway())
            using (Child.StoreScp("STORE_SCP", storePort))
            {
                Configure(storePort, downPort);
                Ui.Run((form, ui) =>
                {
                    Ui.Click(form, "btnTest_Click");
                    // Only Storage may show Go; with MWL and Query failing, the status label must
                    // report errors.
                    Assert.Equal(TrafficLightState.Go, Ui.Get<TrafficLight>(form, "_stoplightStorage").State);
                    Assert.Equal(TrafficLightState.Stop, Ui.Get<TrafficLight>(form, "_stoplightMWL").State);
                    Assert.Equal(TrafficLightState.Stop, Ui.Get<TrafficLight>(form, "_stoplightQuery").State);
                    Assert.Contains("STORE_SCP", Ui.Get<TextBox>(form, "_txtTestResponse").Text);
                    Assert.Equal("Verification Response Contains Errors", Ui.Get<Label>(form, "_lblTestStatus").Text);
                });
            }
        }

        [Fact]
        public void AutoConfiguration_FillsTheAesFromTheForumAndTakesTheTemporaryAe()
        {
            // A fresh DNS-SD folder per run keeps this test's registration files apart for
            // Announced to read.
            string dnssd = Path.Combine(Path.GetTempPath(), "dnssd-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("APPLE_DNSSD_DIR", dnssd);
            int forumPort = RunningGateway.FreePort(), dicomPort = RunningGateway.FreePort();
            const string cirrus = @"SOFTWARE\Carl Zenlelio Dranovel\Cirrus";
            // Reflection reaches the private static _allowToCreateTempAET so it can be reset to
            // null before the second run and in finally.
            var temp = typeof(FORUMAETitleProvider).GetField("_allowToCreateTempAET", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            try
            {
                using (new RunningGateway())
                using (new Child(Path.Combine(Bin, "ForumServer.exe"), $"--port {forumPort} --name FORUM_T --aet ARCHIVE_T --mwl-aet MWL_T --dicom-port {dicomPort} --plugin-port 11120",
                    () => RunningGateway.IsListening(forumPort)))
                {
                    Ui.Run((form, ui) =>
                    {
                        Ui.Click(form, "_btnAutoConfig_Click");
                        // Auto-configuration must fill the MWL AE from MWL_T, Storage and Retrieve
                        // AEs from ARCHIVE_T, the Query port from the DICOM port and the Storage
                        // IP as 127.0.0.1.
                        Assert.Equal("MWL_T", Ui.Get<TextBox>(form, "_txtMWLAETitle").Text);
                        Assert.Equal("ARCHIVE_T", Ui.Get<TextBox>(form, "_txtStorageAETitle").Text);
                        Assert.Equal("ARCHIVE_T", Ui.Get<TextBox>(form, "_txtRetrieveAETitle").Text);
                        Assert.Equal(dicomPort.ToString(), Ui.Get<TextBox>(form, "_mtxtQueryPort").Text);
                        Assert.Equal("127.0.0.1", Ui.Get<TextBox>(form, "_mtxtStorageIPAddr").Text);
                    });
                    // After the first run the gateway's _czmgd._tcp service must be registered.
                    Assert.True(Announced(dnssd));

                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(cirrus))
                        key.SetValue("Mode", "Review");
                    temp.SetValue(null, null);
                    Ui.Run((form, ui) =>
                    {
                        form.ConfigurableData.ServerPort = forumPort.ToString();
                        Ui.Click(form, "_btnAutoConfig_Click");
                        Assert.StartsWith("TMPAE", Ui.Get<TextBox>(form, "_txtAETitle").Text);
                        Assert.Equal("11120", Ui.Get<TextBox>(form, "_mtxtPort").Text);
                    });
                    Assert.False(Announced(dnssd));
                }
            }
            finally
            {
                // Cleanup runs even when an assert fails; passing false lets DeleteSubKeyTree
                // ignore a key that is already gone.
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(cirrus, false);
                temp.SetValue(null, null);
                Environment.SetEnvironmentVariable("APPLE_DNSSD_DIR", null);
                if (Directory.Exists(dnssd))
                    Directory.Delete(dnssd, true);
            }
        }

        /// <summary>True while the gateway's "_czmgd._tcp" announcement is registered with the DNS-SD stand-in.</summary>
        private static bool Announced(string dnssd)
        {
            // Any .reg file in the folder that mentions _czmgd._tcp counts as a registration.
            return Directory.GetFiles(dnssd, "*.reg").Any(f => File.ReadAllText(f).Contains("_czmgd._tcp"));
        }

        /// <summary>
        /// Fixed IServiceInfo built from a host name alone, so the selection dialog can be filled
        /// without browsing.
        /// </summary>
        private sealed class Forum : IServiceInfo
        {
            public Forum(string host) { HostName = host; }
            public string AutoConfiguration => "<forumConfiguration/>";
            public Uri AutoConfigurationUri => new Uri("http://127.0.0.1:8080/" + HostName);
            public string Domain => "local.";
            public string FullName => HostName;
            public string HostName { get; }
            public int InterfaceIndex => 1;
            public bool IsResolved => true;
            public int Port => 8080;
            public string RegType => "_czmforum._tcp";
            public string ServiceName => HostName;
            public IDictionary<string, string> TxtRecord => null;
        }

        [Fact]
        public void ForumSelection_ReturnsTheChosenServer()
        {
            var forums = new List<IServiceInfo> { new Forum("FORUM-A"), new Forum("FORUM-B") };
            Ui.Run(ui => new ForumSelection(), (dialog, ui) =>
            {
                dialog.GetServiceInfo(forums);
                var list = Ui.Get<ListView>(dialog, "_listViewForums");
                Assert.Equal(new[] { "FORUM-A", "FORUM-B" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // OK must stay disabled until a list item is selected.
                Assert.False(Ui.Get<Button>(dialog, "_btnOK").Enabled);
                list.Items[1].Selected = true;
                Ui.Click(dialog, "_listViewForums_SelectedIndexChanged");
                Ui.Click(dialog, "_btnOK_Click");
                // After the selection change and OK, the dialog must return that very IServiceInfo
                // instance with DialogResult.OK.
                Assert.Same(forums[1], dialog.SelectedForum);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            });
        }

        [Fact]
        public void HiddenPanel_ReadsAndWritesUndocumentedSettingsAndListsConnections()
        {
            using (new RunningGateway())
            using (var fim = new TcpClient())
            {
                Ui.Run((form, ui) =>
                {
                    // One client connection to port 51000, so the connection list must hold
                    // exactly one entry after refresh.
                    fim.Connect(IPAddress.Loopback, 51000);
                    Ui.Get<TabControl>(form, "_tabControl").SelectedIndex = 1;
                    // Ctrl+D on the tab control must reveal the undocumented settings group.
                    Ui.Call(form, "tabControl1_PreviewKeyDown", null, new PreviewKeyDownEventArgs(Keys.Control | Keys.D));
                    Assert.True(Ui.Get<GroupBox>(form, "_grpUndocSettings").Visible);
                    var dumpXml = Ui.Get<CheckBox>(form, "_chkBoxDumpXml");
                    bool wanted = !dumpXml.Checked;
                    dumpXml.Checked = wanted;
                    Ui.Click(form, "_btnApplyUndocSettings_Click");
                    // The static value is set to the opposite just before Undo, so the check
                    // proves Undo reloads the applied value and not
                    // UndocumentedSettings.DumpXmlAndCommand.
                    UndocumentedSettings.DumpXmlAndCommand = !wanted;
                    Ui.Click(form, "_btnUndoUndoc_Click");
                    Assert.Equal(wanted, dumpXml.Checked);
                    // Checking back and applying again restores the original setting.
                    dumpXml.Checked = !wanted;
                    Ui.Click(form, "_btnApplyUndocSettings_Click");

                    Ui.Click(form, "_btnRefreshConnections_Click");
                    Assert.Single(Ui.Get<ListBox>(form, "_listBoxConnections").Items);
                    Assert.Empty(ui.Dialogs);
                });
            }
        }

        [Fact]
        public void Tray_OpensAndOnExitWithUnsavedChangesAsks()
        {
            using (new RunningGateway())
            {
                Configure(10400, 10401);
                Ui ui = Ui.Run((form, u) =>
                {
                    // The answer checks the dialog's test button caption and returns Ignore.
                    u.Answer = dialog =>
                    {
                        Assert.Equal("Save and Test Configuration", Ui.Get<Button>(dialog, "_btnTest").Text);
                        return DialogResult.Ignore;
                    };
                    // A left click on the tray icon must show the gateway context menu.
                    Ui.Call(form, "gatewayNotifyIcon_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    Assert.True(Ui.Get<ContextMenuStrip>(form, "_contextMenuStripForGateway").Visible);
                    form.Hide();
                    Ui.Get<ToolStripMenuItem>(form, "_menuToolStripOpen").PerformClick();
                    Assert.True(form.Visible);
                    SetText(form, "_txtMWLAETitle", "CHANGED");
                    // Exit with an unsaved MWL AE brings up the confirmation; answered with
                    // Ignore, the field returns to the configured MWL_SCP.
                    Ui.Get<ToolStripMenuItem>(form, "_menuToolStripExit").PerformClick();
                    Assert.Equal("MWL_SCP", Ui.Get<TextBox>(form, "_txtMWLAETitle").Text);
                });
                Assert.Equal(new[] { "ConfigurationConformation: Connection Manager" }, ui.Dialogs);
            }
        }

        [Fact]
        public void ConfigurationConformation_TestButtonRetriesOnlyUnsavedChanges()
        {
            // Runs once with unsaved changes and once without.
            foreach (bool unsaved in new[] { true, false })
            {
                Ui.Run(ui => new Form(), (owner, ui) =>
                {
                    bool discardEnabled = false;
                    // Test must end the dialog with Retry when changes are unsaved and Cancel
                    // otherwise, and Discard is enabled only when changes are unsaved.
                    ui.Answer = dialog =>
                    {
                        discardEnabled = Ui.Get<Button>(dialog, "_btnDiscard").Enabled;
                        Ui.Click(dialog, "_btnTest_Click");
                        return dialog.DialogResult;
                    };
                    using (var dialog = new ConfigurationConformation())
                    {
                        dialog.SetUnsaved(unsaved);
                        Assert.Equal(unsaved ? DialogResult.Retry : DialogResult.Cancel, dialog.ShowDialog(owner));
                    }
                    Assert.Equal(unsaved, discardEnabled);
                });
            }
        }
    }
}
