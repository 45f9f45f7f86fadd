/*
 * Shows a topmost progress dialog with no control box, titled from a resource string, that wraps
 * one progress bar. A caller sets Minimum, Maximum and Step, then calls PerformStep once per unit
 * of work and Reset to start over.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Sylelin.Networking.Gateway.Properties;

namespace Sylelin.Networking.Gateway
{
    public class ProgressShowUp : Form
    {
        private IContainer components;
        private ProgressBar _progressBar;

        public ProgressShowUp()
        {
            // The designer defaults are Maximum 10 and Step 1, so ten PerformStep calls fill the
            // bar unless the range or step is changed.
            InitializeComponent();

            this.Text = Resources.SearchingForServices;
        }

        public void PerformStep()
        {
            _progressBar.PerformStep();
            // Pumping pending messages lets the bar repaint while the caller's loop holds the UI
            // thread.
            Application.DoEvents();
        }

        public void Reset()
        {
            _progressBar.Value = _progressBar.Minimum;
        }

        public int Minimum
        {
            get
            {
                return _progressBar.Minimum;
            }
            set
            {
                _progressBar.Minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return _progressBar.Maximum;
            }
            set
            {
                _progressBar.Maximum = value;
            }
        }

        public int Step
        {
            get
            {
                return _progressBar.Step;
            }
            set
            {
                _progressBar.Step = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressShowUp));
            _progressBar = new ProgressBar();
            this.SuspendLayout();
            resources.ApplyResources(_progressBar, "_progressBar");
            _progressBar.Maximum = 10;
            _progressBar.Name = "_progressBar";
            _progressBar.Step = 1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(_progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressShowUp";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
