/*
 * Dialog that sets an alignment offset on the given assay. The user supplies the current position
 * and the position it should become, and OK or Apply writes their difference to the assay's
 * AlignOffset as a string. OK always closes the dialog afterwards. Apply stays open and clears the
 * new-position box. OK and Apply are enabled only while both boxes hold text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FrameworkAssayDesign;

namespace GUIAssayDesign
{
	/// <summary>
	/// Summary description for AlignPosition.
	/// </summary>
	public class AlignPosition : System.Windows.Forms.Form
	{

		CAssay myAssay;

		private System.Windows.Forms.TextBox tbCurrentPosition;
		private System.Windows.Forms.TextBox tbNewPosition;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btApply;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AlignPosition(CAssay assay, int position)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			myAssay = assay;
			// The position is shown one-based, so a zero-based position 4 appears as "5". Setting
			// Text here raises TextChanged, so setButtonStatus runs and disables OK and Apply
			// while the new-position box is still empty.
			tbCurrentPosition.Text = (position+1).ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbCurrentPosition = new System.Windows.Forms.TextBox();
			this.tbNewPosition = new System.Windows.Forms.TextBox();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btApply = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tbCurrentPosition
			// 
			this.tbCurrentPosition.Location = new System.Drawing.Point(88, 16);
			this.tbCurrentPosition.Name = "tbCurrentPosition";
			this.tbCurrentPosition.Size = new System.Drawing.Size(120, 20);
			this.tbCurrentPosition.TabIndex = 0;
			this.tbCurrentPosition.Text = "";
			this.tbCurrentPosition.TextChanged += new System.EventHandler(this.positionControlChanged);
			// 
			// tbNewPosition
			// 
			this.tbNewPosition.Location = new System.Drawing.Point(88, 48);
			this.tbNewPosition.Name = "tbNewPosition";
			this.tbNewPosition.Size = new System.Drawing.Size(120, 20);
			this.tbNewPosition.TabIndex = 1;
			this.tbNewPosition.Text = "";
			this.tbNewPosition.TextChanged += new System.EventHandler(this.positionControlChanged);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(92, 80);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(56, 24);
			this.btCancel.TabIndex = 3;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(16, 80);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(56, 24);
			this.btOK.TabIndex = 2;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Set Position: ";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "To Position:";
			// 
			// btApply
			// 
			this.btApply.Location = new System.Drawing.Point(168, 80);
			this.btApply.Name = "btApply";
			this.btApply.Size = new System.Drawing.Size(56, 24);
			this.btApply.TabIndex = 6;
			this.btApply.Text = "Apply";
			this.btApply.Click += new System.EventHandler(this.btApply_Click);
			// 
			// AlignPosition
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(240, 110);
			this.Controls.Add(this.btApply);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.tbNewPosition);
			this.Controls.Add(this.tbCurrentPosition);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AlignPosition";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Align position";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AlignPosition_KeyDown);
			this.ResumeLayout(false);

		}
		#endregion

		private void btOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(tbNewPosition.Text.Length > 0)
				{
					// The offset is new minus current as typed: current "5" and new "12" give "7".
					// Non-numeric text makes int.Parse throw, and the catch then closes the dialog
					// without setting the offset.
					myAssay.AlignOffset = (int.Parse(tbNewPosition.Text)-int.Parse(tbCurrentPosition.Text)).ToString();
				}
				
				Close();
			}
			catch
			{
				Close();
			}
		}

		private void btCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				Close();
			}
			catch
			{
			}
		}

		private void btApply_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(tbNewPosition.Text.Length > 0)
				{
					myAssay.AlignOffset = (int.Parse(tbNewPosition.Text)-int.Parse(tbCurrentPosition.Text)).ToString();
					// Clearing the box raises TextChanged, which disables OK and Apply until
					// another value is typed.
					tbNewPosition.Text = String.Empty;
				}
			}
			catch
			{
				tbNewPosition.Text = String.Empty;
			}
		}

		private void AlignPosition_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Check wether the help key has been pressed
				if(e.KeyCode == Keys.F1) 
				{
					new NorlaroHelp(160, this);
				}
			}
			catch
			{
				// sanity check: code should never land here
			}
		}

		private void setButtonStatus()
		{
			// Only emptiness is checked here, so bad numbers surface as parse failures in the
			// click handlers.
			if(tbNewPosition.Text == "" || tbCurrentPosition.Text == "")
			{
				btOK.Enabled = false;
				btApply.Enabled = false;
			}
			else
			{
				btOK.Enabled = true;
				btApply.Enabled = true;
			}
		}

		private void positionControlChanged(object sender, System.EventArgs e)
		{
			setButtonStatus();
		}
	}
}
