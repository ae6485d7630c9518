using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GUIAssayDesign
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	public class About : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pbSplashImage;
        private System.Windows.Forms.TextBox tbDisclaimer;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button cmdOK;
        private System.ComponentModel.IContainer components;

		private bool bCtrl = false;
		private bool bMouseDown = false;
        private Telvonix.Gui.Controls.NorlaroButton imgAnimated;
		private System.Windows.Forms.Timer tmrPusher;
		private System.Windows.Forms.Timer tmrDropper;
		private System.Windows.Forms.Timer tmrExpander;
		private System.Windows.Forms.PictureBox pictureSellezo;
		private System.Windows.Forms.Panel panelSellezo;
		private int counter = 0;

		#region Initialization
		public About()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Parks the animated image just off the left edge, with its bottom level with the
			// splash image's bottom (96 + 152 - 64 = 184), so the pusher can slide it in from
			// outside.
			imgAnimated.Left = -imgAnimated.Width;;
			imgAnimated.Top = pbSplashImage.Top + pbSplashImage.Height - imgAnimated.Height; 
			
			// Both stay off until releasing the OK button over the splash image with Ctrl held
			// starts the sequence in cmdOK_MouseUp.
			tmrPusher.Enabled = false;
			tmrDropper.Enabled = false;
            lblVersion.Text = @"Assay Design Software: " + Application.ProductVersion.ToString();

			// Update the Disclaimer text box
			string strTB = @"© Copyright 2004 Sellezo AB" + "\r\n";
			strTB += @"Telvonix, PSQ and Pyrogram are trademarks owned by Sellezo AB. " + "\r\n";
			strTB += @"Microsoft and Windows are either registered trademarks or trademarks of Microsoft Corporation in the United States and/or other countries." + "\r\n";
			strTB += @"All other trademarks are the property of their respective owners. ";			
			tbDisclaimer.Text = strTB;
			tbDisclaimer.SelectionStart = 0;
			tbDisclaimer.SelectionLength = 0;
		}
		#endregion

		/// <summary>
		/// Draws a gray-over-white two-pixel separator at y = 257. This lies between the splash
		/// image bottom (96 + 152 = 248) and the OK button top (264).
		/// </summary>
		protected override void OnPaint(PaintEventArgs args)
		{
			try
			{
				int locx = 5;
				int locxe = base.Width-12;
				int locy = 257;
				args.Graphics.DrawLine(Pens.Gray, locx, locy, locxe, locy);
				args.Graphics.DrawLine(Pens.White, locx, locy+1, locxe, locy+1);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops every timer and the animation so no tick moves controls on a form that is closing.
		/// </summary>
		private void About_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				tmrPusher.Enabled = false;
				tmrDropper.Enabled = false;
				tmrExpander.Enabled = false;
				imgAnimated.stopAnimation();
			}
			catch
			{
			}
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
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.pbSplashImage = new System.Windows.Forms.PictureBox();
			this.tbDisclaimer = new System.Windows.Forms.TextBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.tmrPusher = new System.Windows.Forms.Timer(this.components);
			this.imgAnimated = new Telvonix.Gui.Controls.NorlaroButton();
			this.tmrDropper = new System.Windows.Forms.Timer(this.components);
			this.tmrExpander = new System.Windows.Forms.Timer(this.components);
			this.pictureSellezo = new System.Windows.Forms.PictureBox();
			this.panelSellezo = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// pbSplashImage
			// 
			this.pbSplashImage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pbSplashImage.Image = ((System.Drawing.Image)(resources.GetObject("pbSplashImage.Image")));
			this.pbSplashImage.Location = new System.Drawing.Point(8, 96);
			this.pbSplashImage.Name = "pbSplashImage";
			this.pbSplashImage.Size = new System.Drawing.Size(160, 152);
			this.pbSplashImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbSplashImage.TabIndex = 0;
			this.pbSplashImage.TabStop = false;
			// 
			// tbDisclaimer
			// 
			this.tbDisclaimer.Location = new System.Drawing.Point(176, 32);
			this.tbDisclaimer.Multiline = true;
			this.tbDisclaimer.Name = "tbDisclaimer";
			this.tbDisclaimer.ReadOnly = true;
			this.tbDisclaimer.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbDisclaimer.Size = new System.Drawing.Size(320, 216);
			this.tbDisclaimer.TabIndex = 1;
			this.tbDisclaimer.Text = "Telvonix, PSQ and Pyrogram are trademarks owned by Sellezo AB. ";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(176, 8);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(320, 16);
			this.lblVersion.TabIndex = 2;
			this.lblVersion.Text = "Version";
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(400, 264);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(80, 24);
			this.cmdOK.TabIndex = 3;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			this.cmdOK.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdOK_MouseUp);
			this.cmdOK.MouseMove += new System.Windows.Forms.MouseEventHandler(this.cmdOK_MouseMove);
			this.cmdOK.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdOK_MouseDown);
			// 
			// tmrPusher
			// 
			this.tmrPusher.Interval = 1;
			this.tmrPusher.Tick += new System.EventHandler(this.tmrPusher_Tick);
			// 
			// imgAnimated
			// 
			this.imgAnimated.AnimatedImage = ((System.Drawing.Image)(resources.GetObject("imgAnimated.AnimatedImage")));
			this.imgAnimated.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.imgAnimated.Cursor = System.Windows.Forms.Cursors.Hand;
			this.imgAnimated.InactiveImage = null;
			this.imgAnimated.Location = new System.Drawing.Point(224, 200);
			this.imgAnimated.MouseDownImage = null;
			this.imgAnimated.MouseUpImage = null;
			this.imgAnimated.Name = "imgAnimated";
			this.imgAnimated.Size = new System.Drawing.Size(100, 64);
			this.imgAnimated.TabIndex = 64;
			this.imgAnimated.TabStop = false;
			// 
			// tmrDropper
			// 
			this.tmrDropper.Interval = 1;
			this.tmrDropper.Tick += new System.EventHandler(this.tmrDropper_Tick);
			// 
			// tmrExpander
			// 
			this.tmrExpander.Interval = 1;
			this.tmrExpander.Tick += new System.EventHandler(this.tmrExpander_Tick);
			// 
			// pictureSellezo
			// 
			this.pictureSellezo.BackColor = System.Drawing.Color.White;
			this.pictureSellezo.Image = ((System.Drawing.Image)(resources.GetObject("pictureSellezo.Image")));
			this.pictureSellezo.Location = new System.Drawing.Point(32, 15);
			this.pictureSellezo.Name = "pictureSellezo";
			this.pictureSellezo.Size = new System.Drawing.Size(120, 64);
			this.pictureSellezo.TabIndex = 65;
			this.pictureSellezo.TabStop = false;
			// 
			// panelSellezo
			// 
			this.panelSellezo.BackColor = System.Drawing.Color.White;
			this.panelSellezo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelSellezo.Location = new System.Drawing.Point(8, 8);
			this.panelSellezo.Name = "panelSellezo";
			this.panelSellezo.Size = new System.Drawing.Size(160, 80);
			this.panelSellezo.TabIndex = 66;
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(504, 304);
			this.Controls.Add(this.pictureSellezo);
			this.Controls.Add(this.panelSellezo);
			this.Controls.Add(this.imgAnimated);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.tbDisclaimer);
			this.Controls.Add(this.pbSplashImage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About Assay Design Software";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.About_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.About_Closing);
			this.Load += new System.EventHandler(this.About_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.About_KeyUp);
			this.ResumeLayout(false);

		}
		#endregion

		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// If Ctrl pressed don't allow to close the form 
				if(bCtrl == false)
				{
					// Closing is refused while Ctrl is held, because Ctrl plus a drag is how the
					// button gets moved onto the splash image. Closed, not disposed, so the modal
					// loop ends and gives the main window back (Mono leaves it disabled otherwise).
					Close();
				}
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}
		
		private void cmdOK_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Mouse moves only when Ctrl is pressed and 
				// mouse button is down
				if(bCtrl == true && bMouseDown == true)
				{
					// Turns the screen cursor into an approximate client position: centred
					// horizontally, raised by one and a half button heights (36 pixels for the
					// 24-pixel button).
					cmdOK.Left = Control.MousePosition.X - this.Left - cmdOK.Width/2;
					cmdOK.Top = Control.MousePosition.Y - this.Top - cmdOK.Height*3/2;
				}
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}

		private void cmdOK_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// Mouse Button is down when Mouse down
				bMouseDown = true;
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}

		private void cmdOK_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				// MouseButton is released when Mouse up 
				bMouseDown = false;
				// The sequence starts only if Ctrl is still held at release and the button lies
				// wholly inside the splash image.
				if(bCtrl == true)
				{
					// If it is inside the Splash screen stop the animation and  start
					// pushing and expanding the screen
					if(ButtonInPictureBox())
					{
						// Start the Channel animation 
						imgAnimated.AnimateImage();

						// And start to push the controls
						tmrPusher.Interval = 100;
						// Overrides the designer interval of 1; each 100 ms tick moves the
						// controls 5 pixels.
						tmrPusher.Enabled = true;
					}
				}										
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}

		
		}

		private void About_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// If Ctrl key is pressed mark it 
				if(e.KeyCode == Keys.ControlKey)
				{
					bCtrl = true;
				}
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}

		private void About_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// if Ctrl key released mark it and return OK button to the original place
				// Rest of the things revert back
				if(e.KeyCode == Keys.ControlKey)
				{
					bCtrl = false;
					// Same coordinates the designer gives cmdOK; keep both in step if the layout
					// changes.
					cmdOK.Left = 400;
					cmdOK.Top = 264;
				}
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}

		// check to see if it is in the Picture box region
		private bool ButtonInPictureBox()
		{
			try
			{
				// If Ok button is in the Picture Box return true
				if(	cmdOK.Left > pbSplashImage.Left &&
					cmdOK.Left + cmdOK.Width < pbSplashImage.Left + pbSplashImage.Width &&
					cmdOK.Top > pbSplashImage.Top &&
					cmdOK.Top + cmdOK.Height < pbSplashImage.Top + pbSplashImage.Height)
				{
					// Return true
					return true;
				}

				// Else return false
				return false;
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
				return false;
			}
		}

	
		/// <summary>
		/// Replaces the disclaimer text with the credits list in a 10-point font and scrolls it to
		/// the start.
		/// </summary>
		private void ShowCredits()
		{
			// Show credits
			string strTB = "This fine program was created by:\r\n";
			strTB += "Ingrid Nyström - 1st Sponsor\r\n";
			strTB += "Lena Ek - 2nd Sponsor\r\n";
			strTB += "Olof Strand - 1st Project Manager\r\n";
			strTB += "Per Dahl - 2nd Project Manager\r\n";
			strTB += "Erik Sand - Systems Developer\r\n";
			strTB += "Jonas Ås - Systems Developer\r\n";
			strTB += "Lars Holm - Systems Developer\r\n";
			strTB += "Sara Nord - Systems Developer\r\n";
			strTB += "Karl Vik - Systems Developer\r\n";
			strTB += "Hans Åkerlund - Systems Developer\r\n";
			strTB += "Stefan Falk - Systems Developer\r\n";
			strTB += "Göran Hed - Systems Developer\r\n";
			strTB += "Tomas Bäck - Usability\r\n";
			strTB += "Elin Rask - Test\r\n";
			strTB += "Lena Ek - Test\r\n";
			strTB += "Karin Sjö - Test\r\n";
			strTB += "Ulla Krok - Test\r\n";
			strTB += "Birgit Ström - Test\r\n";
			strTB += "Sofia Gran - Test\r\n";
			strTB += "Mats Lund - Test\r\n";
			strTB += "Maja Tall - Test";


			tbDisclaimer.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular);
			tbDisclaimer.Text = strTB;
			tbDisclaimer.SelectionStart = 0;
			tbDisclaimer.SelectionLength = 0;
		}

		/// <summary>
		/// Moves everything except the OK button 5 pixels right per tick, so the button stays put
		/// while the rest slides away.
		/// </summary>
		private void Pusher()
		{
			this.panelSellezo.Left += 5;
			this.pictureSellezo.Left += 5;
			imgAnimated.Left = imgAnimated.Left + 5;
			pbSplashImage.Left = pbSplashImage.Left + 5;
			tbDisclaimer.Left = tbDisclaimer.Left + 5;
			lblVersion.Left = lblVersion.Left + 5;
		}

		private void tmrPusher_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Pushing ends once the animated image's left edge reaches the form width, meaning
				// it has left the form entirely.
				if(imgAnimated.Left < this.Width)
				{
					Pusher();
				}
				else
				{
					tmrPusher.Enabled = false;
					tmrDropper.Interval = 100;
					tmrDropper.Enabled = true;
					tbDisclaimer.Left = 5;
					// Top is set before Height, so it uses the old height of 216 and the box
					// starts at -216, fully above the client area.
					tbDisclaimer.Top = -tbDisclaimer.Height;
					tbDisclaimer.Width = this.Width - 17;
					tbDisclaimer.Height = 244;
					ShowCredits();
				}
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}
		}

		private void tmrDropper_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// If textbox top is still above 4 go on dropping it down
				if(tbDisclaimer.Top < 4)
				{
					tbDisclaimer.Top = tbDisclaimer.Top + 5;
				}
				else
				{
					// Else Stop the Dropper
					tmrDropper.Enabled = false;
				}
			}
			catch
			{
				// Sanity Cheeck : Never supposed to catch here
			}
		}

		private void tmrExpander_Tick(object sender, System.EventArgs e)
		{
			try
			{
				System.Drawing.Font crntFont;
				// Counter parity picks the size, so the whole text alternates between 10 and 12
				// point on each tick.
				if( counter%2 == 0)
				{
					crntFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular);
				}
				else
				{
					crntFont = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
				}	
				counter++;
				tbDisclaimer.SelectionStart = 0;
				tbDisclaimer.SelectionLength = tbDisclaimer.Text.Length;
				tbDisclaimer.Font = crntFont;
							
			}
			catch
			{
				// Sanity Check : Never supposed to catch here
			}

		}

		private void About_Load(object sender, System.EventArgs e)
		{
		}
	}
}
