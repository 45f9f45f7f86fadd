/*
 * Modal prompt that reports the user's choice through DialogResult, which also closes a form shown
 * with ShowDialog. The caller sets the unsaved flag with SetUnsaved before showing it, because the
 * Load handler reads that flag once to label the test button and to enable or disable discarding.
 */
using SYLELIN.Utility;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway
{
    public class ConfigurationConformation : Form
    {
        /// <summary>
        /// Set only through SetUnsaved; it decides both the Load-time button setup and which result
        /// the test button returns.
        /// </summary>
        private bool _unsavedChanges;

        private IContainer components;
        private Label _lblMessage;
        private PictureBox pictureBox1;
        private Button _btnTest;
        private Button _btnAccept;
        private Button _btnDiscard;

        public ConfigurationConformation()
        {
            InitializeComponent();
        }

        public void SetUnsaved(bool status)
        {
            _unsavedChanges = status;
        }

        private void _btnTest_Click(object sender, EventArgs e)
        {
            // Retry asks the caller to save and then test; Cancel just returns to the
            // configuration, since there is nothing to save.
            if (_unsavedChanges)
            {
                DialogResult = DialogResult.Retry;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        private void _btnAccept_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void _btnDiscard_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Ignore;
        }

        private void ConfigurationConformation_Load(object sender, EventArgs e)
        {
            if (_unsavedChanges)
            {
                _btnTest.Text = Properties.Resources.SAVE_AND_TEST;
            }
            else
            {
                _btnTest.Text = Properties.Resources.RETURN_TO_CONFIGURATION;
                // With no unsaved changes there is nothing to discard.
                _btnDiscard.Enabled = false;
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurationConformation));
            this._lblMessage = new Label();
            this.pictureBox1 = new PictureBox();
            this._btnTest = new Button();
            this._btnAccept = new Button();
            this._btnDiscard = new Button();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // _lblMessage
            //
            resources.ApplyResources(this._lblMessage, "_lblMessage");
            this._lblMessage.Name = "_lblMessage";
            //
            // pictureBox1
            //
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = Properties.Resources.Exclamation;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            //
            // _btnTest
            //
            resources.ApplyResources(this._btnTest, "_btnTest");
            this._btnTest.Name = "_btnTest";
            this._btnTest.UseVisualStyleBackColor = true;
            this._btnTest.Click += new EventHandler(this._btnTest_Click);
            //
            // _btnAccept
            //
            resources.ApplyResources(this._btnAccept, "_btnAccept");
            this._btnAccept.Name = "_btnAccept";
            this._btnAccept.UseVisualStyleBackColor = true;
            this._btnAccept.Click += new EventHandler(this._btnAccept_Click);
            //
            // _btnDiscard
            //
            resources.ApplyResources(this._btnDiscard, "_btnDiscard");
            this._btnDiscard.Name = "_btnDiscard";
            this._btnDiscard.UseVisualStyleBackColor = true;
            this._btnDiscard.Click += new EventHandler(this._btnDiscard_Click);
            //
            // ConfigurationConformation
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this._btnDiscard);
            this.Controls.Add(this._btnAccept);
            this.Controls.Add(this._btnTest);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this._lblMessage);
            this.Name = "ConfigurationConformation";
            this.Load += new EventHandler(this.ConfigurationConformation_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
