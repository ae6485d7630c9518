/*
 * Shows a small borderless form with three toggle buttons side by side, each carrying three arrow
 * images, so the user can pick one of three primer sets. Checking any button unchecks the other
 * two and sets the form's DialogResult to stand for that set. The arrow labels pass mouse presses
 * on to the button beneath them. The constructor that takes a number preselects and darkens one
 * button before the form is shown, and the chosen set leaves the form only through DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
// Disable the "unused variable" warning.
#pragma warning disable 168

namespace GUIAssayDesign
{
	/// <summary>
	/// Summary description for PrimerSetSelection.
	/// </summary>
	public class PrimerSetSelection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ImageList imlLargePCRArrows;
		private System.Windows.Forms.ImageList imlLargeSequenceArrows;
		private System.Windows.Forms.Panel pnl1;
		private System.Windows.Forms.Label lbl13;
		private System.Windows.Forms.Label lbl12;
		private System.Windows.Forms.Label lbl11;
		private System.Windows.Forms.CheckBox cb1;
		private System.Windows.Forms.Label lbl21;
		private System.Windows.Forms.Label lbl23;
		private System.Windows.Forms.Label lbl22;
		private System.Windows.Forms.CheckBox cb2;
		private System.Windows.Forms.Label lbl32;
		private System.Windows.Forms.Label lbl33;
		private System.Windows.Forms.Label lbl31;
		private System.Windows.Forms.CheckBox cb3;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Holds the number given to the second constructor; only 1, 2 and 3 preselect a button.
		/// </summary>
		private int intPrimerSet;
		
		public PrimerSetSelection()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Hooked here rather than in the designer code. The overload below calls this() first,
			// so its Checked assignments already raise these handlers. CheckedChanged, because
			// Mono raises no CheckStateChanged when Checked is set.
			this.cb1.CheckedChanged += new System.EventHandler(this.cb1_CheckStateChanged);
			this.cb2.CheckedChanged += new System.EventHandler(this.cb2_CheckStateChanged);
			this.cb3.CheckedChanged += new System.EventHandler(this.cb3_CheckStateChanged);
			// Each label sits over its column's button, so a press on an arrow toggles that button
			// the same way a press on the button would.
			this.lbl11.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb1);
			this.lbl12.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb1);
			this.lbl13.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb1);
			this.lbl21.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb2);
			this.lbl22.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb2);
			this.lbl23.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb2);
			this.lbl31.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb3);
			this.lbl32.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb3);
			this.lbl33.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDown_in_cb3);
			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.Width = 600;
			this.FormBorderStyle = FormBorderStyle.None;
		
		}
		
		public PrimerSetSelection(int PrimerSetInt) : this()
		{
			this.intPrimerSet = PrimerSetInt;
			// With 2, the cb2 assignment runs its handler, which sets DialogResult to No but skips
			// Close because no window handle exists yet. Any number outside 1 to 3 checks nothing
			// and leaves DialogResult as it was.
			switch(intPrimerSet)
			{
				case 1:
					cb1.Checked = true;
					// DarkGray marks the set passed in; nothing in the form resets it, so it stays
					// even if another set is then picked.
					cb1.BackColor = Color.DarkGray;
					cb2.Checked = false;
					cb3.Checked = false;
					break;
				case 2:
					cb1.Checked = false;
					cb2.Checked = true;
					cb2.BackColor = Color.DarkGray;
					cb3.Checked = false;
					break;
				case 3:
					cb1.Checked = false;
					cb2.Checked = false;
					cb3.Checked = true;
					cb3.BackColor = Color.DarkGray;
					break;
			}
		}
		

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns both image lists, so disposing it frees their images too.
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PrimerSetSelection));
			this.imlLargePCRArrows = new System.Windows.Forms.ImageList(this.components);
			this.imlLargeSequenceArrows = new System.Windows.Forms.ImageList(this.components);
			this.pnl1 = new System.Windows.Forms.Panel();
			this.lbl32 = new System.Windows.Forms.Label();
			this.lbl33 = new System.Windows.Forms.Label();
			this.lbl31 = new System.Windows.Forms.Label();
			this.cb3 = new System.Windows.Forms.CheckBox();
			this.lbl21 = new System.Windows.Forms.Label();
			this.lbl23 = new System.Windows.Forms.Label();
			this.lbl22 = new System.Windows.Forms.Label();
			this.cb2 = new System.Windows.Forms.CheckBox();
			this.lbl13 = new System.Windows.Forms.Label();
			this.lbl12 = new System.Windows.Forms.Label();
			this.lbl11 = new System.Windows.Forms.Label();
			this.cb1 = new System.Windows.Forms.CheckBox();
			this.pnl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imlLargePCRArrows
			// 
			this.imlLargePCRArrows.ImageSize = new System.Drawing.Size(15, 7);
			this.imlLargePCRArrows.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlLargePCRArrows.ImageStream"));
			this.imlLargePCRArrows.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imlLargeSequenceArrows
			// 
			this.imlLargeSequenceArrows.ImageSize = new System.Drawing.Size(15, 11);
			this.imlLargeSequenceArrows.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlLargeSequenceArrows.ImageStream"));
			this.imlLargeSequenceArrows.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnl1
			// 
			this.pnl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnl1.Controls.Add(this.lbl32);
			this.pnl1.Controls.Add(this.lbl33);
			this.pnl1.Controls.Add(this.lbl31);
			this.pnl1.Controls.Add(this.cb3);
			this.pnl1.Controls.Add(this.lbl21);
			this.pnl1.Controls.Add(this.lbl23);
			this.pnl1.Controls.Add(this.lbl22);
			this.pnl1.Controls.Add(this.cb2);
			this.pnl1.Controls.Add(this.lbl13);
			this.pnl1.Controls.Add(this.lbl12);
			this.pnl1.Controls.Add(this.lbl11);
			this.pnl1.Controls.Add(this.cb1);
			this.pnl1.Location = new System.Drawing.Point(0, 0);
			this.pnl1.Name = "pnl1";
			this.pnl1.Size = new System.Drawing.Size(96, 56);
			this.pnl1.TabIndex = 17;
			// 
			// lbl32
			// 
			this.lbl32.BackColor = System.Drawing.SystemColors.Control;
			this.lbl32.ImageIndex = 3;
			this.lbl32.ImageList = this.imlLargePCRArrows;
			this.lbl32.Location = new System.Drawing.Point(72, 24);
			this.lbl32.Name = "lbl32";
			this.lbl32.Size = new System.Drawing.Size(16, 8);
			this.lbl32.TabIndex = 23;
			// 
			// lbl33
			// 
			this.lbl33.BackColor = System.Drawing.SystemColors.Control;
			this.lbl33.ImageIndex = 1;
			this.lbl33.ImageList = this.imlLargeSequenceArrows;
			this.lbl33.Location = new System.Drawing.Point(72, 40);
			this.lbl33.Name = "lbl33";
			this.lbl33.Size = new System.Drawing.Size(16, 8);
			this.lbl33.TabIndex = 22;
			// 
			// lbl31
			// 
			this.lbl31.BackColor = System.Drawing.SystemColors.Control;
			this.lbl31.ImageIndex = 0;
			this.lbl31.ImageList = this.imlLargePCRArrows;
			this.lbl31.Location = new System.Drawing.Point(72, 8);
			this.lbl31.Name = "lbl31";
			this.lbl31.Size = new System.Drawing.Size(16, 8);
			this.lbl31.TabIndex = 21;
			// 
			// cb3
			// 
			this.cb3.Appearance = System.Windows.Forms.Appearance.Button;
			this.cb3.BackColor = System.Drawing.SystemColors.Control;
			this.cb3.Location = new System.Drawing.Point(64, 0);
			this.cb3.Name = "cb3";
			this.cb3.Size = new System.Drawing.Size(32, 56);
			this.cb3.TabIndex = 20;
			// 
			// lbl21
			// 
			this.lbl21.BackColor = System.Drawing.SystemColors.Control;
			this.lbl21.ImageIndex = 2;
			this.lbl21.ImageList = this.imlLargePCRArrows;
			this.lbl21.Location = new System.Drawing.Point(40, 8);
			this.lbl21.Name = "lbl21";
			this.lbl21.Size = new System.Drawing.Size(16, 8);
			this.lbl21.TabIndex = 19;
			// 
			// lbl23
			// 
			this.lbl23.BackColor = System.Drawing.SystemColors.Control;
			this.lbl23.ImageIndex = 0;
			this.lbl23.ImageList = this.imlLargeSequenceArrows;
			this.lbl23.Location = new System.Drawing.Point(40, 40);
			this.lbl23.Name = "lbl23";
			this.lbl23.Size = new System.Drawing.Size(16, 8);
			this.lbl23.TabIndex = 18;
			// 
			// lbl22
			// 
			this.lbl22.BackColor = System.Drawing.SystemColors.Control;
			this.lbl22.ImageIndex = 1;
			this.lbl22.ImageList = this.imlLargePCRArrows;
			this.lbl22.Location = new System.Drawing.Point(40, 24);
			this.lbl22.Name = "lbl22";
			this.lbl22.Size = new System.Drawing.Size(16, 8);
			this.lbl22.TabIndex = 17;
			// 
			// cb2
			// 
			this.cb2.Appearance = System.Windows.Forms.Appearance.Button;
			this.cb2.BackColor = System.Drawing.SystemColors.Control;
			this.cb2.Location = new System.Drawing.Point(32, 0);
			this.cb2.Name = "cb2";
			this.cb2.Size = new System.Drawing.Size(32, 56);
			this.cb2.TabIndex = 16;
			// 
			// lbl13
			// 
			this.lbl13.BackColor = System.Drawing.SystemColors.Control;
			this.lbl13.ImageIndex = 2;
			this.lbl13.ImageList = this.imlLargeSequenceArrows;
			this.lbl13.Location = new System.Drawing.Point(8, 40);
			this.lbl13.Name = "lbl13";
			this.lbl13.Size = new System.Drawing.Size(16, 8);
			this.lbl13.TabIndex = 12;
			// 
			// lbl12
			// 
			this.lbl12.BackColor = System.Drawing.SystemColors.Control;
			this.lbl12.ImageIndex = 1;
			this.lbl12.ImageList = this.imlLargePCRArrows;
			this.lbl12.Location = new System.Drawing.Point(8, 24);
			this.lbl12.Name = "lbl12";
			this.lbl12.Size = new System.Drawing.Size(16, 8);
			this.lbl12.TabIndex = 11;
			// 
			// lbl11
			// 
			this.lbl11.BackColor = System.Drawing.SystemColors.Control;
			this.lbl11.ImageIndex = 0;
			this.lbl11.ImageList = this.imlLargePCRArrows;
			this.lbl11.Location = new System.Drawing.Point(8, 8);
			this.lbl11.Name = "lbl11";
			this.lbl11.Size = new System.Drawing.Size(16, 8);
			this.lbl11.TabIndex = 10;
			// 
			// cb1
			// 
			this.cb1.Appearance = System.Windows.Forms.Appearance.Button;
			this.cb1.BackColor = System.Drawing.SystemColors.Control;
			this.cb1.Location = new System.Drawing.Point(0, 0);
			this.cb1.Name = "cb1";
			this.cb1.Size = new System.Drawing.Size(32, 56);
			this.cb1.TabIndex = 9;
			// 
			// PrimerSetSelection
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Highlight;
			this.ClientSize = new System.Drawing.Size(88, 22);
			this.ControlBox = false;
			this.Controls.Add(this.pnl1);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(96, 56);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(96, 56);
			this.Name = "PrimerSetSelection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Primer Set Selection";
			this.pnl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Checking one box clears the other two and, once the form is shown, closes it. The chosen
		/// set is reported only through DialogResult: 1 gives Ignore, 2 gives No, 3 gives OK.
		/// </summary>
		private void cb1_CheckStateChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (cb1.Checked)
				{
					// Clearing the other boxes raises their handlers too, but those act only when
					// their own box is checked, so this does not loop.
					cb2.Checked = false;
					cb3.Checked = false;
					this.DialogResult = DialogResult.Ignore;
					// The handle check keeps the constructor's preselection from closing a form
					// that has not been shown yet.
					if (IsHandleCreated) Close();
				}
			}
			catch{}
		}

		private void cb2_CheckStateChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (cb2.Checked)
				{
					cb1.Checked = false;
					cb3.Checked = false;
					this.DialogResult = DialogResult.No;
					if (IsHandleCreated) Close();
				}
			}
			catch{}
		}

		private void cb3_CheckStateChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (cb3.Checked)
				{
					cb1.Checked = false;
					cb2.Checked = false;
					this.DialogResult = DialogResult.OK;
					if (IsHandleCreated) Close();
				}
			}
			catch{}
		}

		private void MouseDown_in_cb1(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// Unchecking just clears the box and leaves the form open with no set chosen;
				// checking runs cb1's handler, which closes the form.
				if (cb1.Checked) 
				{
					cb1.Checked = false;
				}
				else 
				{
					cb1.Checked = true;
				}
			}
			catch{}
		}

		private void MouseDown_in_cb2(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (cb2.Checked) 
				{
					cb2.Checked = false;
				}
				else 
				{
					cb2.Checked = true;
				}
			}
			catch{}
		}

		private void MouseDown_in_cb3(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				if (cb3.Checked) 
				{
					cb3.Checked = false;
				}
				else 
				{
					cb3.Checked = true;
				}
			}
			catch{}
		}

	}
}
