/*
 * Shows a fixed-size, topmost window centred on screen with two images and the application's
 * product version. Clicking the large image disposes whichever form is active at that moment.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GUIAssayDesign
{
	public class splash : System.Windows.Forms.Form
	{
      private System.Windows.Forms.PictureBox pictureBox1;
      private System.Windows.Forms.PictureBox pictureBox2;
      private System.Windows.Forms.Label tmp_version;
		private System.Windows.Forms.Panel panel1;

      private System.ComponentModel.IContainer components = null;

      public splash()
		{
			InitializeComponent();
			// Replaces the designer's placeholder label text with the product version.
			this.tmp_version.Text=Application.ProductVersion.ToString();
		}

      protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(splash));
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         this.pictureBox2 = new System.Windows.Forms.PictureBox();
         this.tmp_version = new System.Windows.Forms.Label();
         this.panel1 = new System.Windows.Forms.Panel();
         this.SuspendLayout();
         // 
         // pictureBox1
         // 
         this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
         this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
         this.pictureBox1.Location = new System.Drawing.Point(0, 0);
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.Size = new System.Drawing.Size(425, 425);
         this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
         this.pictureBox1.TabIndex = 3;
         this.pictureBox1.TabStop = false;
         this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click_1);
         // 
         // pictureBox2
         // 
         this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
         this.pictureBox2.Location = new System.Drawing.Point(296, 376);
         this.pictureBox2.Name = "pictureBox2";
         this.pictureBox2.Size = new System.Drawing.Size(116, 60);
         this.pictureBox2.TabIndex = 4;
         this.pictureBox2.TabStop = false;
         // 
         // tmp_version
         // 
         this.tmp_version.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.tmp_version.ForeColor = System.Drawing.Color.Black;
         this.tmp_version.Location = new System.Drawing.Point(16, 408);
         this.tmp_version.Name = "tmp_version";
         this.tmp_version.Size = new System.Drawing.Size(268, 28);
         this.tmp_version.TabIndex = 5;
         this.tmp_version.Text = "Debug Version";
         this.tmp_version.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // panel1
         // 
         this.panel1.Location = new System.Drawing.Point(0, 0);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(427, 436);
         this.panel1.TabIndex = 6;
         // 
         // splash
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.BackColor = System.Drawing.Color.White;
         this.ClientSize = new System.Drawing.Size(425, 454);
         this.ControlBox = false;
         this.Controls.Add(this.tmp_version);
         this.Controls.Add(this.pictureBox2);
         this.Controls.Add(this.pictureBox1);
         this.Controls.Add(this.panel1);
         this.ForeColor = System.Drawing.Color.White;
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "splash";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.TopMost = true;
         this.ResumeLayout(false);

		}
		#endregion

      private void pictureBox1_Click_1(object sender, System.EventArgs e)
      {
         try
         {
            // Form.ActiveForm is null when no form of the application is active; the resulting
            // exception is swallowed.
            Form.ActiveForm.Dispose();
         }
         catch{}
  
      }
      private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
      {
      }
   }
}
