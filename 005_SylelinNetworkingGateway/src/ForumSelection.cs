/*
 * Modal picker that lists discovered services by host name and auto-configuration host and returns
 * the one chosen. The caller fills it with GetServiceInfo before showing it, then reads
 * SelectedForum when the result is OK. Ignore means the user declined, and SelectedForum is then
 * left unset.
 */
using SYLELIN.Utility;
using Sylelin.GenericDevice.AutoConfiguration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway
{
    public class ForumSelection : Form
    {
        private IList<IServiceInfo> _serviceInfo;
        /// <summary>
        /// Maps the host name shown in the first column back to its service, so host names must be
        /// unique.
        /// </summary>
        private Dictionary<string, IServiceInfo> _forumList;

        private IContainer components;
        private Button _btnOK;
        private Button _btnCancel;
        private Label lblForumName;
        private ListView _listViewForums;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;

        public ForumSelection()
        {
            InitializeComponent();
            _serviceInfo = new List<IServiceInfo>();
            _forumList = new Dictionary<string, IServiceInfo>();
        }

        public IServiceInfo SelectedForum { get; set; }

        public void GetServiceInfo(IList<IServiceInfo> serviceInfo)
        {
            _serviceInfo = serviceInfo;

            foreach (IServiceInfo val in _serviceInfo)
            {
                // Dictionary.Add throws ArgumentException on a repeated host name. That includes a
                // second call with the same list, because entries are never cleared.
                _forumList.Add(val.HostName, val);

                ListViewItem lvi = new ListViewItem(new[] { val.HostName, val.AutoConfigurationUri.Host });

                _listViewForums.Items.Add(lvi);
            }
        }

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Ignore;
        }

        private void _btnOK_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, and after each selection change OK is enabled only while a row
            // is selected. So the first selected item is the chosen row, and its first column
            // holds the dictionary key.
            string selectedForumName = _listViewForums.SelectedItems[0].SubItems[0].Text;

            SelectedForum = _forumList[selectedForumName];
            DialogResult  = DialogResult.OK;
        }

        private void _listViewForums_SelectedIndexChanged(object sender, EventArgs e)
        {
            _btnOK.Enabled = (_listViewForums.SelectedIndices.Count != 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ForumSelection));
            this._btnOK = new Button();
            this._btnCancel = new Button();
            this.lblForumName = new Label();
            this._listViewForums = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.SuspendLayout();
            //
            // _btnOK
            //
            resources.ApplyResources(this._btnOK, "_btnOK");
            this._btnOK.Name = "_btnOK";
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new EventHandler(this._btnOK_Click);
            //
            // _btnCancel
            //
            resources.ApplyResources(this._btnCancel, "_btnCancel");
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new EventHandler(this._btnCancel_Click);
            //
            // lblForumName
            //
            resources.ApplyResources(this.lblForumName, "lblForumName");
            this.lblForumName.Name = "lblForumName";
            //
            // _listViewForums
            //
            resources.ApplyResources(this._listViewForums, "_listViewForums");
            this._listViewForums.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2});
            this._listViewForums.FullRowSelect = true;
            this._listViewForums.GridLines = true;
            this._listViewForums.MultiSelect = false;
            this._listViewForums.Name = "_listViewForums";
            this._listViewForums.UseCompatibleStateImageBehavior = false;
            this._listViewForums.View = View.Details;
            this._listViewForums.SelectedIndexChanged += new EventHandler(this._listViewForums_SelectedIndexChanged);
            //
            // columnHeader1
            //
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            //
            // columnHeader2
            //
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            //
            // ForumSelection
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this._listViewForums);
            this.Controls.Add(this.lblForumName);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ForumSelection";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
