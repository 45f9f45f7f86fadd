/*
 * A Windows Forms control for checking a form's on-screen image against a baseline bitmap file.
 * The host assigns SourceForm, and both Snap and Compare pass it to the shared ScreenCompare
 * instance. Snap captures that form and saves it as the baseline, while Open picks an existing
 * file. Either way the chosen path lands in txtBaseFile, which Compare later reads. Compare copies
 * the highlight colour and mode onto ScreenCompare before calling CompareBitmaps.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace SYLELIN.Utility
{
	public class ScreenCompareUI : System.Windows.Forms.UserControl
	{
		
		#region Declarations

		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button btnSnap;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnOpenFile;
		private System.Windows.Forms.TextBox txtBaseFile;
		private System.Windows.Forms.Label lblBaseFile;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.RadioButton Mask_0;
		private System.Windows.Forms.Panel pnlHighLightColor;
		private System.Windows.Forms.Label lblHighlightClr;
		private System.Windows.Forms.Button btnColorMask;
		private System.Windows.Forms.Label lblHighlightType;
		private System.Windows.Forms.RadioButton Mask_1;
		private System.Windows.Forms.Button btnCompare;
		private System.Windows.Forms.Form wfSrcForm;
		/// <summary>
		/// One instance is kept for the control's lifetime, so the ColorMask and InvertMask set at
		/// each compare stay in place until the next one.
		/// </summary>
		private ScreenCompare scCompare = new ScreenCompare();
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox cbShowDiff;
		private IContainer components;
		
		/// <summary>
		/// The form whose image is captured and compared.
		/// </summary>
		public System.Windows.Forms.Form SourceForm
		{
			get { return wfSrcForm; }
			set { wfSrcForm = value; }
		}
		
		#endregion
		#region Constructors
		
		public ScreenCompareUI() : base()
		{
			InitializeComponent();

		}
		#endregion
		#region Ui Events
		
		private void btnOpenFile_Click(object sender, System.EventArgs e)
		{
			// Open and Snap both suggest baseline.bmp in the application's common data folder, so
			// by default they point at the same file.
			openFileDialog1.FileName = Application.CommonAppDataPath + "\\baseline.bmp";
			openFileDialog1.DefaultExt = "bmp";
			if(openFileDialog1.ShowDialog() != DialogResult.Cancel)
			{
				// The text box is the only place the baseline path is held, and Compare reads it
				// from there.
				txtBaseFile.Text = openFileDialog1.FileName;
			}
		}

		private void btnSnap_Click(object sender, System.EventArgs e)
		{
			// get bitmap object of current form
			Bitmap bp = scCompare.BitMapFromForm(wfSrcForm);

			saveFileDialog1.FileName = Application.CommonAppDataPath + "\\baseline.bmp";
			saveFileDialog1.DefaultExt = "bmp";
			if(saveFileDialog1.ShowDialog() != DialogResult.Cancel)
			{
				bp.Save(saveFileDialog1.FileName);

				txtBaseFile.Text = saveFileDialog1.FileName;
			}
		}

		private void btnColorMask_Click(object sender, System.EventArgs e)
		{
			if(colorDialog1.ShowDialog() != DialogResult.Cancel)
			{
				// The panel's back colour stores the chosen highlight colour, starting at Red,
				// until Compare reads it.
				pnlHighLightColor.BackColor = colorDialog1.Color;
			}
		}

		private void btnCompare_Click(object sender, System.EventArgs e)
		{
			// set the color of the difference
			scCompare.ColorMask = pnlHighLightColor.BackColor;

			// highlight the equal areas instead of the differences when selected
			scCompare.InvertMask = Mask_1.Checked;

			// get bitmap object of current form
			scCompare.BitMapFromForm(wfSrcForm);

			// If the path in the text box does not name an existing file, the click ends with no
			// message.
			if(System.IO.File.Exists(txtBaseFile.Text) == true)
			{
				if(scCompare.CompareBitmaps(wfSrcForm, txtBaseFile.Text))
				{
					MessageBox.Show(this, "Screen = BaseLine", "Screen Compare");
				}
				else
				{
					// A match is always reported, but a mismatch is reported only while this box
					// is checked, which it is by default.
					if(cbShowDiff.Checked == true)
						MessageBox.Show(this, "Screen != BaseLine", "Screen Compare");
				}
			}
		}
		
		#endregion
		#region Cleanup and Designer

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if(components != null)
				{
					// The container owns toolTip1, so disposing it also releases the tooltip.
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnSnap = new System.Windows.Forms.Button();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.txtBaseFile = new System.Windows.Forms.TextBox();
            this.lblBaseFile = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnColorMask = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.lblHighlightType = new System.Windows.Forms.Label();
            this.Mask_1 = new System.Windows.Forms.RadioButton();
            this.Mask_0 = new System.Windows.Forms.RadioButton();
            this.pnlHighLightColor = new System.Windows.Forms.Panel();
            this.lblHighlightClr = new System.Windows.Forms.Label();
            this.btnCompare = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbShowDiff = new System.Windows.Forms.CheckBox();
            this.groupBox3.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnSnap);
            this.groupBox3.Controls.Add(this.btnOpenFile);
            this.groupBox3.Controls.Add(this.txtBaseFile);
            this.groupBox3.Controls.Add(this.lblBaseFile);
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(253, 67);
            this.groupBox3.TabIndex = 20;
            this.groupBox3.TabStop = false;
            // 
            // btnSnap
            // 
            this.btnSnap.Location = new System.Drawing.Point(145, 37);
            this.btnSnap.Name = "btnSnap";
            this.btnSnap.Size = new System.Drawing.Size(97, 24);
            this.btnSnap.TabIndex = 6;
            this.btnSnap.Text = "Snap";
            this.toolTip1.SetToolTip(this.btnSnap, "Get Image of Parrent Form");
            this.btnSnap.UseVisualStyleBackColor = true;
            this.btnSnap.Click += new System.EventHandler(this.btnSnap_Click);
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.BackColor = System.Drawing.SystemColors.Control;
            this.btnOpenFile.Location = new System.Drawing.Point(42, 37);
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new System.Drawing.Size(97, 24);
            this.btnOpenFile.TabIndex = 5;
            this.btnOpenFile.Text = "Open";
            this.btnOpenFile.UseVisualStyleBackColor = false;
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // txtBaseFile
            // 
            this.txtBaseFile.Location = new System.Drawing.Point(59, 11);
            this.txtBaseFile.Name = "txtBaseFile";
            this.txtBaseFile.Size = new System.Drawing.Size(183, 20);
            this.txtBaseFile.TabIndex = 4;
            // 
            // lblBaseFile
            // 
            this.lblBaseFile.AutoSize = true;
            this.lblBaseFile.Location = new System.Drawing.Point(5, 15);
            this.lblBaseFile.Name = "lblBaseFile";
            this.lblBaseFile.Size = new System.Drawing.Size(53, 13);
            this.lblBaseFile.TabIndex = 3;
            this.lblBaseFile.Text = "Base File:";
            // 
            // btnColorMask
            // 
            this.btnColorMask.BackColor = System.Drawing.SystemColors.Control;
            this.btnColorMask.Location = new System.Drawing.Point(46, 38);
            this.btnColorMask.Name = "btnColorMask";
            this.btnColorMask.Size = new System.Drawing.Size(76, 24);
            this.btnColorMask.TabIndex = 5;
            this.btnColorMask.Text = "Select";
            this.toolTip1.SetToolTip(this.btnColorMask, "Highlight Color to use.");
            this.btnColorMask.UseVisualStyleBackColor = false;
            this.btnColorMask.Click += new System.EventHandler(this.btnColorMask_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.lblHighlightType);
            this.groupBox7.Controls.Add(this.Mask_1);
            this.groupBox7.Controls.Add(this.Mask_0);
            this.groupBox7.Controls.Add(this.pnlHighLightColor);
            this.groupBox7.Controls.Add(this.lblHighlightClr);
            this.groupBox7.Controls.Add(this.btnColorMask);
            this.groupBox7.Location = new System.Drawing.Point(3, 70);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(253, 84);
            this.groupBox7.TabIndex = 25;
            this.groupBox7.TabStop = false;
            // 
            // lblHighlightType
            // 
            this.lblHighlightType.AutoSize = true;
            this.lblHighlightType.Location = new System.Drawing.Point(152, 16);
            this.lblHighlightType.Name = "lblHighlightType";
            this.lblHighlightType.Size = new System.Drawing.Size(78, 13);
            this.lblHighlightType.TabIndex = 10;
            this.lblHighlightType.Text = "Highlight Type:";
            // 
            // Mask_1
            // 
            this.Mask_1.AutoSize = true;
            this.Mask_1.Location = new System.Drawing.Point(153, 59);
            this.Mask_1.Name = "Mask_1";
            this.Mask_1.Size = new System.Drawing.Size(82, 17);
            this.Mask_1.TabIndex = 9;
            this.Mask_1.Text = "Equal Areas";
            this.Mask_1.UseVisualStyleBackColor = true;
            // 
            // Mask_0
            // 
            this.Mask_0.AutoSize = true;
            this.Mask_0.Checked = true;
            this.Mask_0.Location = new System.Drawing.Point(153, 36);
            this.Mask_0.Name = "Mask_0";
            this.Mask_0.Size = new System.Drawing.Size(74, 17);
            this.Mask_0.TabIndex = 8;
            this.Mask_0.TabStop = true;
            this.Mask_0.Text = "Difference";
            this.Mask_0.UseVisualStyleBackColor = true;
            // 
            // pnlHighLightColor
            // 
            this.pnlHighLightColor.BackColor = System.Drawing.Color.Red;
            this.pnlHighLightColor.Location = new System.Drawing.Point(10, 36);
            this.pnlHighLightColor.Name = "pnlHighLightColor";
            this.pnlHighLightColor.Size = new System.Drawing.Size(30, 26);
            this.pnlHighLightColor.TabIndex = 7;
            // 
            // lblHighlightClr
            // 
            this.lblHighlightClr.AutoSize = true;
            this.lblHighlightClr.Location = new System.Drawing.Point(7, 16);
            this.lblHighlightClr.Name = "lblHighlightClr";
            this.lblHighlightClr.Size = new System.Drawing.Size(115, 13);
            this.lblHighlightClr.TabIndex = 6;
            this.lblHighlightClr.Text = "Current Highlight Color:";
            // 
            // btnCompare
            // 
            this.btnCompare.Location = new System.Drawing.Point(3, 187);
            this.btnCompare.Name = "btnCompare";
            this.btnCompare.Size = new System.Drawing.Size(253, 24);
            this.btnCompare.TabIndex = 26;
            this.btnCompare.Text = "Compare Screen To Base File";
            this.btnCompare.UseVisualStyleBackColor = true;
            this.btnCompare.Click += new System.EventHandler(this.btnCompare_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // colorDialog1
            // 
            this.colorDialog1.Color = System.Drawing.Color.Red;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbShowDiff);
            this.groupBox1.Location = new System.Drawing.Point(3, 154);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(253, 30);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            // 
            // cbShowDiff
            // 
            this.cbShowDiff.AutoSize = true;
            this.cbShowDiff.Checked = true;
            this.cbShowDiff.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowDiff.Location = new System.Drawing.Point(105, 10);
            this.cbShowDiff.Name = "cbShowDiff";
            this.cbShowDiff.Size = new System.Drawing.Size(142, 17);
            this.cbShowDiff.TabIndex = 0;
            this.cbShowDiff.Text = "Show Difference Popup.";
            this.cbShowDiff.UseVisualStyleBackColor = true;
            // 
            // ScreenCompareUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCompare);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.groupBox3);
            this.Name = "ScreenCompareUI";
            this.Size = new System.Drawing.Size(260, 215);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
