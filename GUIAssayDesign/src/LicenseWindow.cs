/*
 * A dialog where the user enters a 16-character license code, split over four 4-character boxes,
 * and sees which products are installed. The license state is one XmlDocument, loaded from an
 * encrypted file when the form is built and written back encrypted after each accepted code and on
 * OK. Key handlers move focus between the boxes, and a paste fills all four at once. The form's
 * DialogResult tells the caller what happened: Abort when no product is listed, otherwise OK or
 * Cancel.
 */
namespace GUIAssayDesign {
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

public class LicenseWindow : System.Windows.Forms.Form {
	private System.Windows.Forms.Button btOK;
	private System.Windows.Forms.Button btCancel;
	private System.Windows.Forms.ImageList NorlaroBitmap;
	private System.Windows.Forms.Label lblLogga;
	private System.Windows.Forms.Label lblEnterLicenseCode;
	private System.Windows.Forms.TextBox tbLicense1;
	private System.Windows.Forms.Button btAdd;
	private System.Windows.Forms.ListView lvLicenses;
	private System.Windows.Forms.TextBox tbLicense2;
	private System.Windows.Forms.TextBox tbLicense3;
	private System.Windows.Forms.TextBox tbLicense4;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ColumnHeader columnHeader1;
	private System.Windows.Forms.Panel panel1;
	/// <summary>
	/// Shared license DOM: btAdd_Click reads and edits it, updateGUIFromDOM fills the list from it,
	/// and encryptAndWrite saves it.
	/// </summary>
	private XmlDocument xmlLicenses = new XmlDocument();
	private string strPCFFile = "assay.pcf";	// The configuration file for the Assay Design Wizard
	
	/// <summary>
	/// The file must be read before updateGUIFromDOM runs, since the list is built from the loaded
	/// DOM. If the file is in neither location, the FileStream open in readAndDecrypt throws out of
	/// the constructor.
	/// </summary>
	public LicenseWindow() {
		InitializeComponent();

		// Set event handlers
		this.btOK.Click += new EventHandler(this.btOK_Click);
		this.btCancel.Click += new EventHandler(this.btCancel_Click);
		this.tbLicense1.KeyDown += new KeyEventHandler(this.tbLicense1_KeyDown);
		this.tbLicense1.KeyPress += new KeyPressEventHandler(this.tbLicense1_KeyPress);
		this.tbLicense1.KeyUp += new KeyEventHandler(this.tbLicense1_KeyUp);
		this.tbLicense2.KeyDown += new KeyEventHandler(this.tbLicense2_KeyDown);
		this.tbLicense2.KeyPress += new KeyPressEventHandler(this.tbLicense2_KeyPress);
		this.tbLicense2.KeyUp += new KeyEventHandler(this.tbLicense2_KeyUp);
		this.tbLicense3.KeyDown += new KeyEventHandler(this.tbLicense3_KeyDown);
		this.tbLicense3.KeyPress += new KeyPressEventHandler(this.tbLicense3_KeyPress);
		this.tbLicense3.KeyUp += new KeyEventHandler(this.tbLicense3_KeyUp);
		this.tbLicense4.KeyDown += new KeyEventHandler(this.tbLicense4_KeyDown);
		this.tbLicense4.KeyPress += new KeyPressEventHandler(this.tbLicense4_KeyPress);
		this.tbLicense4.KeyUp += new KeyEventHandler(this.tbLicense4_KeyUp);
		this.btAdd.Click += new EventHandler(this.btAdd_Click);

		// Read and decrypt the license configuration file
		readAndDecrypt();

		// Update GUI
        updateGUIFromDOM();
	}

	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if (components != null) {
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
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LicenseWindow));
      this.btOK = new System.Windows.Forms.Button();
      this.btCancel = new System.Windows.Forms.Button();
      this.NorlaroBitmap = new System.Windows.Forms.ImageList(this.components);
      this.lblLogga = new System.Windows.Forms.Label();
      this.lblEnterLicenseCode = new System.Windows.Forms.Label();
      this.tbLicense1 = new System.Windows.Forms.TextBox();
      this.tbLicense2 = new System.Windows.Forms.TextBox();
      this.tbLicense3 = new System.Windows.Forms.TextBox();
      this.tbLicense4 = new System.Windows.Forms.TextBox();
      this.btAdd = new System.Windows.Forms.Button();
      this.lvLicenses = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.panel1 = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // btOK
      // 
      this.btOK.Enabled = false;
      this.btOK.Location = new System.Drawing.Point(392, 176);
      this.btOK.Name = "btOK";
      this.btOK.Size = new System.Drawing.Size(64, 24);
      this.btOK.TabIndex = 6;
      this.btOK.Text = "&OK";
      // 
      // btCancel
      // 
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(464, 176);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(64, 24);
      this.btCancel.TabIndex = 7;
      this.btCancel.Text = "&Cancel";
      // 
      // NorlaroBitmap
      // 
      this.NorlaroBitmap.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
      this.NorlaroBitmap.ImageSize = new System.Drawing.Size(96, 200);
      this.NorlaroBitmap.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("NorlaroBitmap.ImageStream")));
      this.NorlaroBitmap.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // lblLogga
      // 
      this.lblLogga.Image = ((System.Drawing.Image)(resources.GetObject("lblLogga.Image")));
      this.lblLogga.Location = new System.Drawing.Point(24, 56);
      this.lblLogga.Name = "lblLogga";
      this.lblLogga.Size = new System.Drawing.Size(195, 106);
      this.lblLogga.TabIndex = 2;
      // 
      // lblEnterLicenseCode
      // 
      this.lblEnterLicenseCode.Location = new System.Drawing.Point(256, 8);
      this.lblEnterLicenseCode.Name = "lblEnterLicenseCode";
      this.lblEnterLicenseCode.Size = new System.Drawing.Size(104, 16);
      this.lblEnterLicenseCode.TabIndex = 3;
      this.lblEnterLicenseCode.Text = "Enter license code:";
      // 
      // tbLicense1
      // 
      this.tbLicense1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      this.tbLicense1.Location = new System.Drawing.Point(256, 24);
      this.tbLicense1.MaxLength = 4;
      this.tbLicense1.Name = "tbLicense1";
      this.tbLicense1.Size = new System.Drawing.Size(48, 20);
      this.tbLicense1.TabIndex = 0;
      this.tbLicense1.Text = "";
      // 
      // tbLicense2
      // 
      this.tbLicense2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      this.tbLicense2.Location = new System.Drawing.Point(312, 24);
      this.tbLicense2.MaxLength = 4;
      this.tbLicense2.Name = "tbLicense2";
      this.tbLicense2.Size = new System.Drawing.Size(48, 20);
      this.tbLicense2.TabIndex = 1;
      this.tbLicense2.Text = "";
      // 
      // tbLicense3
      // 
      this.tbLicense3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      this.tbLicense3.Location = new System.Drawing.Point(368, 24);
      this.tbLicense3.MaxLength = 4;
      this.tbLicense3.Name = "tbLicense3";
      this.tbLicense3.Size = new System.Drawing.Size(48, 20);
      this.tbLicense3.TabIndex = 2;
      this.tbLicense3.Text = "";
      // 
      // tbLicense4
      // 
      this.tbLicense4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
      this.tbLicense4.Location = new System.Drawing.Point(424, 24);
      this.tbLicense4.MaxLength = 4;
      this.tbLicense4.Name = "tbLicense4";
      this.tbLicense4.Size = new System.Drawing.Size(48, 20);
      this.tbLicense4.TabIndex = 3;
      this.tbLicense4.Text = "";
      // 
      // btAdd
      // 
      this.btAdd.Location = new System.Drawing.Point(480, 24);
      this.btAdd.Name = "btAdd";
      this.btAdd.Size = new System.Drawing.Size(48, 20);
      this.btAdd.TabIndex = 4;
      this.btAdd.Text = "&Add";
      // 
      // lvLicenses
      // 
      this.lvLicenses.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                  this.columnHeader1});
      this.lvLicenses.FullRowSelect = true;
      this.lvLicenses.Location = new System.Drawing.Point(256, 56);
      this.lvLicenses.MultiSelect = false;
      this.lvLicenses.Name = "lvLicenses";
      this.lvLicenses.Size = new System.Drawing.Size(272, 112);
      this.lvLicenses.TabIndex = 5;
      this.lvLicenses.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Installed products";
      this.columnHeader1.Width = 268;
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.White;
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Location = new System.Drawing.Point(16, 16);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(216, 152);
      this.panel1.TabIndex = 8;
      // 
      // LicenseWindow
      // 
      this.AcceptButton = this.btOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(544, 206);
      this.ControlBox = false;
      this.Controls.Add(this.lblLogga);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.lvLicenses);
      this.Controls.Add(this.btAdd);
      this.Controls.Add(this.tbLicense4);
      this.Controls.Add(this.tbLicense3);
      this.Controls.Add(this.tbLicense2);
      this.Controls.Add(this.tbLicense1);
      this.Controls.Add(this.lblEnterLicenseCode);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btOK);
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "LicenseWindow";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "License";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LicenseWindow_KeyDown);
      this.ResumeLayout(false);

	}
	#endregion

	/// <summary>
	/// The four boxes force upper case, so the joined code is 16 upper-case characters when all
	/// boxes are full.
	/// </summary>
	private void btAdd_Click(object sender, System.EventArgs e) {
		try {			
			// Compile license string
			string strLicense = tbLicense1.Text + tbLicense2.Text + tbLicense3.Text + tbLicense4.Text;

			// Read all products in the DOM
			XmlNodeList productList = xmlLicenses.SelectNodes("pyroconfig/installed-products/product");
			
			// Iterate the node list
			XmlNode productNode;
			string strProductCode;
			string[] productCodes;
			int i;
			int j;
			bool blnValid = false;
			// Every product is checked rather than stopping at the first hit, so one code can mark
			// several products installed.
			for (i = 0; i < productList.Count; i++) {
				productNode = productList.Item(i);

				strProductCode = productNode.SelectSingleNode("@license").InnerText;
				// A product's license attribute may hold several codes separated by colons. For
				// example, "AAAA...:BBBB..." splits into two entries, and the entered code must
				// equal one of them exactly.
				productCodes = strProductCode.Split(':');
				for (j = productCodes.GetLowerBound(0); j <= productCodes.GetUpperBound(0); j++) {
					if (String.Compare(productCodes[j], strLicense) == 0) {
						productNode.SelectSingleNode("@installed").InnerText = "yes";
						blnValid = true;
					}
				}
			}

			// Saving happens right away, so an accepted code survives even if the dialog is then
			// cancelled.
			if (blnValid) {
				// Write the DOM to a file on the HD
				encryptAndWrite();

				// Empty license fields
				tbLicense1.Text = String.Empty;
				tbLicense2.Text = String.Empty;
				tbLicense3.Text = String.Empty;
				tbLicense4.Text = String.Empty;

				// Update GUI from DOM
				updateGUIFromDOM();
				
				// Once a code is accepted the user can only leave with OK, which saves again and
				// returns OK or Abort.
				btCancel.Enabled = false;
				btOK.Enabled = true;
			} else {
				MessageBox.Show("The license code you entered is not valid", "Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		} catch {
			;
		}
	}
	
	/// <summary>
	/// A missing attribute or a failed write is swallowed by the catch, leaving the dialog open
	/// with no message.
	/// </summary>
	private void btOK_Click(object sender, System.EventArgs e) {
		try {
			// Write the DOM to a file on the HD
			encryptAndWrite();

			// Products whose code is ALL are never listed, so an empty list means Abort even if
			// such a product is marked installed.
			if (lvLicenses.Items.Count == 0) {
				this.DialogResult = DialogResult.Abort;
			} else {
				this.DialogResult = DialogResult.OK;
			}
		
			this.Close();
		} catch {
			;
		}
	}

	/// <summary>
	/// Moving past the end of box 1 is only allowed when the caret is at position 4, the MaxLength.
	/// The later boxes follow the same rule in both directions.
	/// </summary>
	private void tbLicense1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if (e.KeyData == Keys.Right) {
				// Right and Down are checked with separate ifs, but KeyData holds only one of them
				// at a time, so at most one branch runs.
				if (tbLicense1.SelectionStart == 4) {
					tbLicense2.Focus();
					tbLicense2.SelectionStart = 0;
				}
			} if (e.KeyData == Keys.Down) {
				if (tbLicense1.SelectionStart == 4) {
					tbLicense2.Focus();
					tbLicense2.SelectionStart = 0;
				}
			}
		} catch{ ;}
	}

	/// <summary>
	/// Moving back puts the caret at the end of the previous box's text, so Left at position 0 of
	/// box 2 lands after the last character of box 1.
	/// </summary>
	private void tbLicense2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if (e.KeyData == Keys.Left) {
				if (tbLicense2.SelectionStart == 0) {
					tbLicense1.Focus();
					tbLicense1.SelectionStart = tbLicense1.Text.Length;
				}
			} if (e.KeyData == Keys.Up) {
				if (tbLicense2.SelectionStart == 0) {
					tbLicense1.Focus();
					tbLicense1.SelectionStart = tbLicense1.Text.Length;
				}
			} if (e.KeyData == Keys.Right) {
				if (tbLicense2.SelectionStart == 4) {
					tbLicense3.Focus();
					tbLicense3.SelectionStart = 0;
				}
			} if (e.KeyData == Keys.Down) {
				if (tbLicense2.SelectionStart == 4) {
					tbLicense3.Focus();
					tbLicense3.SelectionStart = 0;
				}
			}
		} catch{ ;}
	}

	private void tbLicense3_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if (e.KeyData == Keys.Left) {
				if (tbLicense3.SelectionStart == 0) {
					tbLicense2.Focus();
					tbLicense2.SelectionStart = tbLicense2.Text.Length;
				}
			} if (e.KeyData == Keys.Up) {
				if (tbLicense3.SelectionStart == 0) {
					tbLicense2.Focus();
					tbLicense2.SelectionStart = tbLicense2.Text.Length;
				}
			} if (e.KeyData == Keys.Right) {
				if (tbLicense3.SelectionStart == 4) {
					tbLicense4.Focus();
					tbLicense4.SelectionStart = 0;
				}
			} if (e.KeyData == Keys.Down) {
				if (tbLicense3.SelectionStart == 4) {
					tbLicense4.Focus();
					tbLicense4.SelectionStart = 0;
				}
			}
		} catch{ ;}
	}

	private void tbLicense4_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if (e.KeyData == Keys.Left) {
				if (tbLicense4.SelectionStart == 0) {
					tbLicense3.Focus();
					tbLicense3.SelectionStart = tbLicense3.Text.Length;
				}
			} if (e.KeyData == Keys.Up) {
				if (tbLicense4.SelectionStart == 0) {
					tbLicense3.Focus();
					tbLicense3.SelectionStart = tbLicense3.Text.Length;
				}
			}
		} catch{ ;}
	}

	/// <summary>
	/// Ctrl+V in any box replaces all four boxes with the clipboard text through pasteLicense.
	/// </summary>
	private void tbLicense1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
		try {
			if (e.KeyChar == 22) { //Paste
				// If the clipboard holds no text, GetData gives null. pasteLicense then throws
				// after clearing the boxes, and the catch leaves them empty.
				string strLicense = (String)Clipboard.GetDataObject().GetData(DataFormats.Text);
				// Empty license field 1
				tbLicense1.Text = String.Empty;
				// Paste entire license string
				pasteLicense(strLicense);
			}
		} catch {
			;
		}
	}

	private void tbLicense2_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
		try {
			if (e.KeyChar == 22) { //Paste
				string strLicense = (String)Clipboard.GetDataObject().GetData(DataFormats.Text);
				// Empty license field 2
				tbLicense2.Text = String.Empty;
				// Paste entire license string
				pasteLicense(strLicense);
			} if (e.KeyChar == 8) { //Backspace
				// Backspace in an empty box moves focus back to the previous box, so the user can
				// keep deleting across the boxes.
				if (tbLicense2.Text.Length == 0) {
					tbLicense1.Focus();
				}
			}
		} catch {
			;
		}
	}

	private void tbLicense3_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
		try {
			if (e.KeyChar == 22) { //Paste
				string strLicense = (String)Clipboard.GetDataObject().GetData(DataFormats.Text);
				// Empty license field 3
				tbLicense3.Text = String.Empty;
				// Paste entire license string
				pasteLicense(strLicense);
			} if (e.KeyChar == 8) { //Backspace
				if (tbLicense3.Text.Length == 0) {
					tbLicense2.Focus();
				}
			}
		} catch {
			;
		}
	}

	private void tbLicense4_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
		try {
			if (e.KeyChar == 22) { //Paste
				string strLicense = (String)Clipboard.GetDataObject().GetData(DataFormats.Text);
				// Empty license field 4
				tbLicense4.Text = String.Empty;
				// Paste entire license string
				pasteLicense(strLicense);
			} if (e.KeyChar == 8) { //Backspace
				if (tbLicense4.Text.Length == 0) {
					tbLicense3.Focus();
				}
			}
		} catch {
			;
		}
	}
	
	private void btCancel_Click(object sender, System.EventArgs e) {
		try {
			if (lvLicenses.Items.Count == 0) {
				this.DialogResult = DialogResult.Abort;
			} else {
				this.DialogResult = DialogResult.Cancel;
			}

			this.Close();
		} catch {
			;
		}
	}

	/// <summary>
	/// When a box reaches 4 characters, focus moves to the next box automatically. The last box
	/// moves to the Add button.
	/// </summary>
	private void tbLicense1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			// Navigation keys, Tab, Shift and Backspace are ignored here. Without that, returning
			// to a full box by arrow or Tab would at once push focus forward again.
			if ((e.KeyData != Keys.Left) & (e.KeyData != Keys.Up) & (e.KeyData != Keys.Right) & (e.KeyData != Keys.Down) & (e.KeyCode != Keys.Tab) & (e.KeyCode != Keys.ShiftKey) & (e.KeyCode != Keys.Back)) {
				if (tbLicense1.Text.Length == 4) {
					tbLicense2.Focus();
				}
			}
		} catch{ ;}
	}

	private void tbLicense2_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if ((e.KeyData != Keys.Left) & (e.KeyData != Keys.Up) & (e.KeyData != Keys.Right) & (e.KeyData != Keys.Down) & (e.KeyCode != Keys.Tab) & (e.KeyCode != Keys.ShiftKey) & (e.KeyCode != Keys.Back)) {
				if (tbLicense2.Text.Length == 4) {
					tbLicense3.Focus();
				}
			}
		} catch{ ;}
	}

	private void tbLicense3_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if ((e.KeyData != Keys.Left) & (e.KeyData != Keys.Up) & (e.KeyData != Keys.Right) & (e.KeyData != Keys.Down) & (e.KeyCode != Keys.Tab) & (e.KeyCode != Keys.ShiftKey) & (e.KeyCode != Keys.Back)) {
				if (tbLicense3.Text.Length == 4) {
					tbLicense4.Focus();
				}
			}
		} catch{ ;}
	}

	private void tbLicense4_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if ((e.KeyData != Keys.Left) & (e.KeyData != Keys.Up) & (e.KeyData != Keys.Right) & (e.KeyData != Keys.Down) & (e.KeyCode != Keys.Tab) & (e.KeyCode != Keys.ShiftKey) & (e.KeyCode != Keys.Back)) {
				if (tbLicense4.Text.Length == 4) {
					btAdd.Focus();
				}
			}
		} catch{ ;}
	}

	/// <summary>
	/// KeyPreview is set in InitializeComponent, so F1 reaches this handler whichever box has
	/// focus.
	/// </summary>
	private void LicenseWindow_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
		try {
			if (e.KeyCode == Keys.F1) {
				NorlaroHelp norlaroHelp = new NorlaroHelp(150, this);
			}
		} catch{ ;}
	}

	/// <summary>
	/// Reads a plain, unencrypted XML file into the same DOM, with no decryption step.
	/// </summary>
	private void readDecodedXML() {
		ASCIIEncoding encoding = new ASCIIEncoding();
		byte[] bytes;
		string xmlString;

		string exeName = Application.ExecutablePath;
		// Keeps everything up to and including the last backslash. For example, C:\App\x.exe gives
		// C:\App\.
		string path = exeName.Substring(0, exeName.LastIndexOf("\\") + 1);
		string filename = "okrypt.pcf";
		
		// Read unencrypted XML
		FileStream fileIn = new FileStream(path + filename, FileMode.Open, FileAccess.Read);
		bytes = new byte[fileIn.Length];

		fileIn.Read(bytes, 0, bytes.Length);
		xmlString = encoding.GetString(bytes, 0, bytes.Length);

		xmlLicenses.LoadXml(xmlString);
		fileIn.Close();
	}

	/// <summary>
	/// The per-user copy wins when it exists. The copy next to the program is only the fallback,
	/// and encryptAndWrite always writes the per-user copy.
	/// </summary>
	private void readAndDecrypt() {
		ASCIIEncoding encoding = new ASCIIEncoding();
		byte[] bytes;
		byte[] key = new byte[16];
		byte[] IV = new byte[16];

		string filename = Application.UserAppDataPath + "/" + strPCFFile;
		if (!File.Exists(filename)) {
			filename = Application.StartupPath + "/" + strPCFFile;
		}
		string xmlString = "";

		// Open in file
		FileStream FileIn = new FileStream(filename, FileMode.Open, FileAccess.Read);
		bytes = new byte[FileIn.Length];

		// The algorithm, key and IV must match encryptAndWrite exactly. Both methods build them
		// the same way, and changing one side alone breaks the round trip.
		SymmetricAlgorithm mcrypt = SymmetricAlgorithm.Create();
		CryptoStream cryptIn = new CryptoStream(FileIn, mcrypt.CreateDecryptor(key, IV), CryptoStreamMode.Read);
		// The buffer is sized to the file length. Decrypted text is no longer than the ciphertext,
		// so one read of that size takes in the whole document.
		cryptIn.Read(bytes, 0, bytes.Length);
		xmlString = encoding.GetString(bytes, 0, bytes.Length);

		xmlLicenses.LoadXml(xmlString);

		cryptIn.Close();
		FileIn.Close();
	}
	
	/// <summary>
	/// Replaces the per-user file completely with the current DOM, using FileMode.Create.
	/// </summary>
	private void encryptAndWrite() {
		byte[] bytes;
		byte[] key = new byte[16];
		byte[] IV = new byte[16];
		string xmlString;

		string filename = Application.UserAppDataPath + "/" + strPCFFile;

		// Open out file
		FileStream fileOut = new FileStream(filename, FileMode.Create, FileAccess.Write);

		// Create an encrypted stream
		xmlString = xmlLicenses.OuterXml;
		// ASCII uses one byte per character, so a buffer the length of the string holds the
		// encoded XML exactly.
		bytes = new byte[xmlString.Length];
		SymmetricAlgorithm mcrypt = SymmetricAlgorithm.Create();
		CryptoStream cryptOut = new CryptoStream(fileOut, mcrypt.CreateEncryptor(key, IV), CryptoStreamMode.Write);
		ASCIIEncoding encoding = new ASCIIEncoding();

		encoding.GetBytes(xmlString, 0, xmlString.Length, bytes, 0);
		cryptOut.Write(bytes, 0, bytes.Length);
		
		cryptOut.Close();
		fileOut.Close();
	}

	/// <summary>
	/// The list is cleared first, so repeated calls after each accepted code don't duplicate
	/// entries.
	/// </summary>
	private void updateGUIFromDOM() {
		lvLicenses.Items.Clear();

		XmlNode productNode;
		XmlNodeList productList = xmlLicenses.SelectNodes("pyroconfig/installed-products/product");
		int i;
		string strInstalled;
		string strCode;
		for (i = 0; i < productList.Count; i++) {
			productNode = productList.Item(i);

			strInstalled = productNode.SelectSingleNode("@installed").InnerText;
			strCode = productNode.SelectSingleNode("@code").InnerText;

			// Each product node needs installed and code attributes and a name child. If any is
			// missing, SelectSingleNode returns null and InnerText throws.
			if (String.Compare(strInstalled, "yes") == 0 & String.Compare(strCode, "ALL") != 0) {
				ListViewItem item = new ListViewItem(productNode.SelectSingleNode("name").InnerText);
				lvLicenses.Items.Add(item);
			}
		}
	}

	/// <summary>
	/// Spreads a pasted code over the four boxes, four characters each, ignoring whitespace.
	/// </summary>
	private void pasteLicense(String strLicense) {
		tbLicense1.Text = String.Empty;
		tbLicense2.Text = String.Empty;
		tbLicense3.Text = String.Empty;
		tbLicense4.Text = String.Empty;

		int j = 0;
		int i = 0;
		String strTemp;
		// The loop stops after 16 kept characters or at the end of the text, whichever comes
		// first. Extra input is dropped, and a short input leaves the later boxes partly filled.
		while (j < 16 & i < strLicense.Length) {
			strTemp = strLicense.Substring(i, 1);
			// Whitespace characters are skipped without counting, so "ABCD EFGH" fills box 1 with
			// ABCD and box 2 with EFGH. Other separators such as dashes are kept and counted.
			if (strTemp.Trim().Length > 0) {
				j++;
				// j is the 1-based count of kept characters. Counts 1–4 go to box 1, 5–8 to box 2
				// and so on, each added at the caret, which follows the text as it grows.
				switch (j) {
					case 1:
					case 2:
					case 3:
					case 4:
						tbLicense1.SelectedText = strTemp;
						break;
					case 5:
					case 6:
					case 7:
					case 8:
						tbLicense2.SelectedText = strTemp;
						break;
					case 9:
					case 10:
					case 11:
					case 12:
						tbLicense3.SelectedText = strTemp;
						break;
					case 13:
					case 14:
					case 15:
					case 16:
						tbLicense4.SelectedText = strTemp;
						break;
				}
			}
			i++;
		}
	}
}
}
