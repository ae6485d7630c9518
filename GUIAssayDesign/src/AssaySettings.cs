/*
 * Shows the primer-design settings of one assay, or the saved defaults, as a tree beside a
 * settings grid, and writes edits back. Both constructors fill the shared xmlDoc with a <Setup>
 * root holding the PCRPrimerDesign, SequencingPrimerDesign and PrimerSetDesign sections, and
 * PopulateTree then builds the tree from it. Selecting a tree node hands that node's XmlNode to
 * the grid. OK validates xmlDoc and copies it into the assay. Set As Default validates it, may
 * copy it into open assays, and writes it to AssaySetup.xml under the user data path, while Get
 * Default and Get Factory reload xmlDoc from disk and rebuild the tree.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using FrameworkAssayDesign;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Exceptions;

namespace GUIAssayDesign
{
	/// <summary>
	/// Form used to display PCRSettings.
	/// </summary>
	public class AssaySettings : System.Windows.Forms.Form
	{	
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.TreeView tvPCRSettings;
		private Telvonix.Gui.Controls.SettingsGrid settingsGrid;
		private System.Windows.Forms.Button btFactory;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Label lbWarning;
		private System.Windows.Forms.Button btSetDefault;
		private System.Windows.Forms.Button btGetDefault;
		/// <summary>
		/// Designer container; Dispose releases it only when it was created.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays null when the first constructor is used, which makes LoadXMLSettings read the
		/// settings files instead of an assay.
		/// </summary>
		private CAssay assay;
		/// <summary>
		/// Set As Default walks this project's AssayList to push new defaults into open assays.
		/// </summary>
		private CProject project;
		/// <summary>
		/// When true, Set As Default closes the form after saving, and the OK and Get Default
		/// buttons are hidden.
		/// </summary>
		private bool fromMain;
		
		/// <summary>
		/// The one settings document shared by the tree, the grid, validation and saving; every
		/// load replaces its content in place.
		/// </summary>
		XmlDocument xmlDoc;
		/// <summary>
		/// Constructor for AssaySettings
		/// </summary>
		/// <param name="project">The active project.</param>
		/// <param name="fromMain">True if form called from MainForm, false if called from NorlaroPrimerGUI.</param>
		public AssaySettings(CProject project, bool analysisResult, bool fromMain)
		{
			InitializeComponent();
			this.project = project;
			this.fromMain = fromMain;
			if(analysisResult)
			{
				// The warning label sits at y=320, exactly at the bottom of the 320-pixel client
				// area, so growing the form by its height plus 7 (20 + 7 = 27 pixels) brings it
				// into view.
				this.Height += (lbWarning.Height + 7);
				lbWarning.Visible = true;
				lbWarning.Text = "Please re-analyze to apply the new settings.";
			}
			// In defaults mode OK is hidden and Set As Default takes OK's place at (502, 260),
			// making it the button that saves and closes.
			if (fromMain == true)
			{
                this.Text = "Default assay settings";
                btGetDefault.Visible = false;
                btOk.Visible = false;
                btSetDefault.Location = btOk.Location;
            }
			else
			{
				this.Text = "Current assay settings" + (assay != null ? " - " + assay.AssayName : string.Empty);
			}
			// LoadXMLSettings must run before PopulateTree, because the tree is built only from
			// what xmlDoc holds.
			xmlDoc = new XmlDocument();			
			LoadXMLSettings();
			PopulateTree();
			// Start with an empty grid; it fills only when a tree node with a Tag is selected.
			this.settingsGrid.SettingsXml = null;
			this.settingsGrid.Caption = string.Empty;
		}

		/// <summary>
		/// Constructor for AssaySettings.
		/// </summary>
		/// <param name="assay">The assay to display the settings from.</param>
		/// <param name="project">The active project.</param>
		/// <param name="fromMain">True if from the MainForm, flase if from the NorlaroPrimerGUI.</param>
		public AssaySettings(CAssay currentAssay, CProject project, bool analysisResult, bool fromMain)
		{
			InitializeComponent();
			// The assay is stored before LoadXMLSettings runs, so the settings are read from this
			// assay rather than from the default files.
			this.assay = currentAssay;
			this.project = project;
			this.fromMain = fromMain;
			if(analysisResult)
			{
				this.Height += (lbWarning.Height + 7);
				lbWarning.Visible = true;
				lbWarning.Text = "Please re-analyze to apply the new settings.";
			}
			if (this.fromMain == true)
			{
				this.Text = "Default assay settings";
				btGetDefault.Visible = false;
				btOk.Visible = false;
				btSetDefault.Location = btOk.Location;
			}
			else
			{
                // The title uses the assay's file name and falls back to AssayName when PathToName
                // returns null.
                string fileName = assay.PathToName();
				this.Text = "Current assay settings - " + (fileName ?? assay.AssayName);
			}
			xmlDoc = new XmlDocument();			
			LoadXMLSettings();
			PopulateTree();
			this.settingsGrid.SettingsXml = null;
			this.settingsGrid.Caption = string.Empty;
		}

		/// <summary>
		/// Clean up resources
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AssaySettings));
			this.btCancel = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.tvPCRSettings = new System.Windows.Forms.TreeView();
			this.settingsGrid = new Telvonix.Gui.Controls.SettingsGrid();
			this.btFactory = new System.Windows.Forms.Button();
			this.btSetDefault = new System.Windows.Forms.Button();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lbWarning = new System.Windows.Forms.Label();
			this.btGetDefault = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(502, 289);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(96, 25);
			this.btCancel.TabIndex = 27;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOk
			// 
			this.btOk.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btOk.BackColor = System.Drawing.SystemColors.Control;
			this.btOk.Location = new System.Drawing.Point(502, 260);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(96, 25);
			this.btOk.TabIndex = 26;
			this.btOk.Text = "OK";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// tvPCRSettings
			// 
			this.tvPCRSettings.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.tvPCRSettings.ForeColor = System.Drawing.SystemColors.WindowText;
			this.tvPCRSettings.ImageIndex = -1;
			this.tvPCRSettings.Location = new System.Drawing.Point(3, 2);
			this.tvPCRSettings.Name = "tvPCRSettings";
			this.tvPCRSettings.SelectedImageIndex = -1;
			this.tvPCRSettings.Size = new System.Drawing.Size(180, 314);
			this.tvPCRSettings.TabIndex = 51;
			this.tvPCRSettings.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPCRSettings_AfterSelect);
			// 
			// settingsGrid
			// 
			this.settingsGrid.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.settingsGrid.Caption = null;
			this.settingsGrid.ColumnWidth = 190;
			this.settingsGrid.Expanded = true;
			this.settingsGrid.Location = new System.Drawing.Point(183, 2);
			this.settingsGrid.Name = "settingsGrid";
			this.settingsGrid.SettingsXml = null;
			this.settingsGrid.Size = new System.Drawing.Size(314, 314);
			this.settingsGrid.TabIndex = 52;
			// 
			// btFactory
			// 
			this.btFactory.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btFactory.Location = new System.Drawing.Point(502, 5);
			this.btFactory.Name = "btFactory";
			this.btFactory.Size = new System.Drawing.Size(96, 25);
			this.btFactory.TabIndex = 53;
			this.btFactory.Text = "Get Factory";
			this.btFactory.Click += new System.EventHandler(this.btFactory_Click);
			// 
			// btSetDefault
			// 
			this.btSetDefault.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btSetDefault.Location = new System.Drawing.Point(502, 68);
			this.btSetDefault.Name = "btSetDefault";
			this.btSetDefault.Size = new System.Drawing.Size(96, 25);
			this.btSetDefault.TabIndex = 54;
			this.btSetDefault.Text = "Set As Default";
			this.btSetDefault.Click += new System.EventHandler(this.btSetDefault_Click);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(603, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 320);
			this.splitter1.TabIndex = 55;
			this.splitter1.TabStop = false;
			// 
			// lbWarning
			// 
			this.lbWarning.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lbWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbWarning.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lbWarning.Location = new System.Drawing.Point(4, 320);
			this.lbWarning.Name = "lbWarning";
			this.lbWarning.Size = new System.Drawing.Size(596, 20);
			this.lbWarning.TabIndex = 56;
			this.lbWarning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lbWarning.Visible = false;
			// 
			// btGetDefault
			// 
			this.btGetDefault.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btGetDefault.Location = new System.Drawing.Point(502, 36);
			this.btGetDefault.Name = "btGetDefault";
			this.btGetDefault.Size = new System.Drawing.Size(96, 25);
			this.btGetDefault.TabIndex = 57;
			this.btGetDefault.Text = "Get Default";
			this.btGetDefault.Click += new System.EventHandler(this.btGetDefault_Click);
			// 
			// AssaySettings
			// 
			this.AcceptButton = this.btOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(606, 320);
			this.Controls.Add(this.btGetDefault);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.btSetDefault);
			this.Controls.Add(this.btFactory);
			this.Controls.Add(this.settingsGrid);
			this.Controls.Add(this.tvPCRSettings);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.lbWarning);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AssaySettings";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Assay settings";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AssaySettings_KeyDown);
			this.ResumeLayout(false);

		}

		#endregion


		#region Methods & Events

		/// <summary>
		/// Fills xmlDoc with a &lt;Setup&gt; root and the three settings sections, taken from the
		/// assay when there is one, otherwise from the user's saved defaults or the shipped
		/// default.xml.
		/// </summary>
		private void LoadXMLSettings()
		{
			try
			{
				string pcrPrimerElements, sequencingPrimerElements, primerSetElements;
				//Get the different setting nodes from the assay, 
				if (assay != null)
				{
					// Each Xml property is expected to be one complete section element, so the
					// three can be concatenated under a single root below.
					pcrPrimerElements = assay.PCRPrimerDesign.Xml;
					sequencingPrimerElements = assay.SequencingPrimerDesign.Xml;
					primerSetElements = assay.PrimerSetDesign.Xml;
				}
				else
				{                    
                    XmlDocument xDoc = new XmlDocument();
					// Default settings, load from UserAppDataPath
					string path = Application.UserAppDataPath + "/AssaySetup.xml";
			
					//Check that there IS a local file
					if(!File.Exists(path))
					{
						//Get the default settings from static location
						path = Application.StartupPath + "/XML/default.xml";
					}
                    // With no assay, the user's own AssaySetup.xml wins, and the shipped
                    // default.xml is the fallback.
                    xDoc.Load(path);
                    // A missing section makes SelectSingleNode return null, and the resulting
                    // exception is swallowed by the catch below.
                    pcrPrimerElements = xDoc.SelectSingleNode("Setup/PCRPrimerDesign").OuterXml;
                    sequencingPrimerElements = xDoc.SelectSingleNode("Setup/SequencingPrimerDesign").OuterXml;
                    primerSetElements = xDoc.SelectSingleNode("Setup/PrimerSetDesign").OuterXml;
				}
				//Wrap the string with <Setup></Setup>
				string tempXML = "<Setup>" + pcrPrimerElements + sequencingPrimerElements + primerSetElements + "</Setup>";
				//Create the XmlDocument that will be displayed
				xmlDoc.LoadXml(tempXML);

			}
			catch
			{
				// On any failure xmlDoc keeps its earlier content, which is empty when called from
				// a constructor; PopulateTree then hits a null DocumentElement and shows that
				// error in a message box.
				return;	// Problem loading XML file
			}
		}


		/// <summary>
		/// Populate the treeView with the data from the xmldoc.
		/// </summary>
		private void PopulateTree()
		{
			try
			{
				// Clearing first lets this method be called again after xmlDoc is reloaded without
				// duplicating nodes.
				tvPCRSettings.Nodes.Clear();
				// The single root tree node is labelled with the root element name, normally
				// Setup, and carries no Tag, so selecting it leaves the grid as it is.
				tvPCRSettings.Nodes.Add( new TreeNode(xmlDoc.DocumentElement.Name) );
				TreeNode tNode = tvPCRSettings.Nodes[0];
				AddNode(xmlDoc.DocumentElement,tNode);
				tvPCRSettings.ExpandAll();
			}
			catch (XmlException xmlEx)
			{
				MessageBox.Show(xmlEx.Message);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Add the nodes from the xmlDocument to the treenode.
		/// </summary>
		/// <param name="inXmlNode">The xml node to be added to the treeView.</param>
		/// <param name="inTreeNode">The node to be added to.</param>
		private void AddNode(XmlNode inXmlNode, TreeNode inTreeNode)
		{				
			// Recursively mirrors the XML under inXmlNode into inTreeNode, keeping only elements
			// marked editable and the groups that lead to them; XML comments are skipped.
			if(inXmlNode.HasChildNodes) //if the node has some children
			{
				XmlNode xNode;
				//Get all the nodes below the current node.
				XmlNodeList nodeList = inXmlNode.ChildNodes;
				for(int j=0; j<nodeList.Count; j++)
				{
					xNode = inXmlNode.ChildNodes[j];	//Get the node
					if (!(xNode is XmlComment))
					{
						XmlNode typeNode = xNode.Attributes["type"];	// Get the node with attribute name type
						//Check if it has a subnode with attribute "Editable"
						XmlNode editableNode = xNode.Attributes["editable"];
						// Only an editable attribute whose text is "true" in any letter case
						// counts; a missing attribute falls through to the grouping branch.
						if (editableNode != null && editableNode.InnerText.ToLower().Equals("true"))
						{
							//Check if the node has the attribute "Type" with the value "List"
							if (typeNode == null || !typeNode.InnerText.ToLower().Equals("list"))
							{
								try
								{
									// An editable element with more than one child becomes a tree
									// node tagged with its XmlNode, so selecting it shows that
									// node in the grid; its own children are then added below it.
									if (xNode.ChildNodes.Count >1) //if the node has more than 1 subnode
									{
										// Here the name attribute is required; if it is missing,
										// the exception is caught below and its message is shown.
										TreeNode tNode = new TreeNode(xNode.Attributes["name"].InnerText);
										tNode.Tag = xNode;	//Add the node to the treenode tag
										inTreeNode.Nodes.Add(tNode);
										AddNode(xNode,tNode);
									}
									else
									{
										// Use the name attribute as the label when present,
										// otherwise the element name.
										XmlAttribute xmlAttribute = xNode.Attributes["name"];
										TreeNode tNode;
										if (xmlAttribute == null)
										{
											tNode = new TreeNode(xNode.Name);
										}
										else
										{
											tNode = new TreeNode(xmlAttribute.InnerText);
										}
										tNode.Tag = xNode;	//Add the node with the tag
										if (tNode.Nodes.Count > 1)
										{
											inTreeNode.Nodes.Add(tNode);
										}
										else if (tNode.Nodes.Count > 0)
										{
											inTreeNode.Nodes.Add(tNode.Nodes[0]);
										}
									}
								}
								catch(Exception ex)
								{
									// A failure here shows a message and skips only this child;
									// the loop goes on with the next sibling.
									MessageBox.Show(ex.Message);
								}
							}
						}
						else if (xNode.ChildNodes.Count > 1)
						{
							XmlAttribute attr = xNode.Attributes["name"];
							TreeNode tNode;
							if (attr == null)
							{
								tNode = new TreeNode(xNode.Name);
							}
							else
							{
								tNode = new TreeNode(attr.InnerText);
							}
							
							AddNode(xNode,tNode);
							// A group that ends up with two or more tree children is kept. One
							// with a single child is replaced by that child, so a group holding
							// one editable block shows the block directly under the parent. One
							// with no children is dropped.
							if (tNode.Nodes.Count > 1)
							{
								inTreeNode.Nodes.Add(tNode);
							}
							else if (tNode.Nodes.Count > 0)
							{
								inTreeNode.Nodes.Add(tNode.Nodes[0]);
							}
						}
					}
				}
			}
			else			// If the child have no children
			{
				// Recursive calls pass only nodes with more than one child, so this is reached
				// only when the root element is empty; the root tree node then shows the element's
				// markup.
				inTreeNode.Text = inXmlNode.OuterXml.Trim();
			}
		}

		/// <summary>
		/// Applies the values in the xmldoc to the assay
		/// </summary>
		private void SaveSettings(CAssay assay)
		{
			try
			{
				string newAlgorithmValue =  
					xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MeltingTemperatureAnalysis/MethodParameters/Algorithm/Selected").InnerText;
				// The algorithm and the two direction flags are set as properties only when they
				// differ; afterwards each whole section's XML is replaced.
				if (newAlgorithmValue != assay.PCRPrimerDesign.TmAlgorithm)
				{
					assay.PCRPrimerDesign.TmAlgorithm = newAlgorithmValue;
				}

				// bool.Parse accepts "true" or "false" in any case. Other text, or a missing node,
				// throws and is wrapped in the NorlaroException below.
				bool newGenerateForward = bool.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/GenerateForwardPrimers").InnerText);
				if (newGenerateForward != assay.SequencingPrimerDesign.GenerateForwardPrimers)
				{
					assay.SequencingPrimerDesign.GenerateForwardPrimers = newGenerateForward;
				}

				bool newGenerateReverse = bool.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/GenerateReversePrimers").InnerText);
				if (newGenerateReverse != assay.SequencingPrimerDesign.GenerateReversePrimers)
				{
					assay.SequencingPrimerDesign.GenerateReversePrimers = newGenerateReverse;
				}

				// Each section is copied as OuterXml of the matching element in xmlDoc, the same
				// shape LoadXMLSettings read from the assay.
				assay.PCRPrimerDesign.Xml =			
					xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign").OuterXml;
				
				//Applys the settings to the sequence assay
				assay.SequencingPrimerDesign.Xml =
					xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign").OuterXml;

				//Applys the settings to the primerset assay
				assay.PrimerSetDesign.Xml =
					xmlDoc.SelectSingleNode("Setup/PrimerSetDesign").OuterXml;
			}
			catch(Exception ex)
			{
				// Any failure, including a missing node that yields a null reference, reaches the
				// caller wrapped in a new exception with this message.
				throw new NorlaroException("Failed to save settings to CAssay. ",ex);
			}					
		}

		/// <summary>
		/// Save the current defaultsettings for the assay.
		/// </summary>
		private void SaveDefaultToXML(XmlDocument xDoc)
		{
			try
			{
				// Default settings, save to UserAppDataPath
				xDoc.Save(Application.UserAppDataPath + "/AssaySetup.xml");								
			}
			catch(Exception)
			{
				// The underlying exception is replaced by one that names the target path.
				throw new Exception("Cannot save " + Application.UserAppDataPath + "/AssaySetup.xml"); 
			}			
		}
		
		/// <summary>
		/// Check that the values are within the allowd range.
		/// </summary>
		/// <returns></returns>
		private bool ValidateSettings()
		{
			// Reads every checked value first; a missing node or text that does not parse throws
			// out of this method, where btOk_Click shows it and btSetDefault_Click wraps it.
			string errorMessage = "";
			
			// Integers are parsed with the current culture, while the three doubles below use
			// en-US, so they always need a period as the decimal separator.
			int primerLengthMin = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MinPrimerLength").InnerText);
			int primerLengthMax = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MaxPrimerLength").InnerText);
			int ampliconLengthMin = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MinAmpliconLength").InnerText);
			int ampliconLengthOptimal = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/OptimalAmpliconLength").InnerText);
			int ampliconLengthMax = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MaxAmpliconLength").InnerText);
			double primerConcentration = Double.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MeltingTemperatureAnalysis/MethodParameters/PrimerConcentration").InnerText, new CultureInfo("en-US"));
			double temperatureMin = Double.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MeltingTemperatureAnalysis/MethodParameters/MinimumTemperature").InnerText, new CultureInfo("en-US"));
			double temperatureMax = Double.Parse(xmlDoc.SelectSingleNode("Setup/PCRPrimerDesign/GeneralSettings/MeltingTemperatureAnalysis/MethodParameters/MaximumTemperature").InnerText, new CultureInfo("en-US"));

            /* Sequence Primers */
            int sequenceLengthMin = Int32.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/MinPrimerLength").InnerText);
            int sequenceLengthMax = Int32.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/MaxPrimerLength").InnerText);
            int sequenceMinDistance = Int32.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/MinDistance").InnerText);
            int sequenceMaxDistance = Int32.Parse(xmlDoc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings/MaxDistance").InnerText);

            int numPrimerSets = Int32.Parse(xmlDoc.SelectSingleNode("Setup/PrimerSetDesign/PrimerSetCount").InnerText);

			// Each failed rule appends a line, separated by CRLF, so the user sees every problem
			// in one message box.
			if (primerLengthMin <= 0)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"PCR primers need to be at least one bp long. You entered length " + primerLengthMin + ".";
			}

			// Equal primer lengths are allowed; for example, min 20 and max 20 passes, while min
			// 25 and max 18 fails.
			if (primerLengthMin > primerLengthMax)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The maximum PCR primer length (" +primerLengthMax + ")"+
					" can not be smaller than the minimum PCR primer length (" +primerLengthMin + ").";
			}

			if (ampliconLengthMin <= 0)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The amplicon need to be at least one bp long. You entered minimum length " + ampliconLengthMin + ".";
			}

			// Unlike primer length, amplicon lengths must differ: min 100 with max 100 fails.
			if (ampliconLengthMax <= ampliconLengthMin)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The maximum amplicon length (" +ampliconLengthMax + ")"+
					" need to be bigger than the minimum length (" +ampliconLengthMin + ").";
			}

			// The optimal length may equal either bound: min 100, optimal 100, max 300 passes.
			if (ampliconLengthOptimal > ampliconLengthMax || ampliconLengthOptimal < ampliconLengthMin)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The optimal amplicon length (" +ampliconLengthOptimal + ")" +
					" need to be smaller than the maximum amplicon length (" + ampliconLengthMax + ")" +
					" and bigger than the minimum length (" + ampliconLengthMin + ").";
			}

			if (primerConcentration < 0)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The primer concentration can not be smaller than 0.0 µM." + 
					" You have entered " + primerConcentration +" µM.";
			}

			if (temperatureMin < 0)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The minimum melting temperature can not be smaller than 0.0 °C." +
					" You have entered " +temperatureMin +" °C.";
			}

			if (temperatureMax < temperatureMin)
			{
				errorMessage += ((errorMessage == "") ? "" : "\r\n") +
					"The maximum melting temperature (" +temperatureMax + " °C)" +
					" need to be bigger than the minimum melting temperature (" +temperatureMin + " °C).";
			}

            /* Sequence Primers */

            if (sequenceLengthMin <= 0)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "Sequence primers need to be at least one bp long. You entered length " + sequenceLengthMin + ".";
            }

            if (sequenceLengthMin > sequenceLengthMax)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "The maximum sequence primer length (" + sequenceLengthMax + ")" +
                    " can not be smaller than the minimum sequence primer length (" + sequenceLengthMin + ").";
            }

            // Zero is a valid minimum distance, and max may equal min.
            if (sequenceMinDistance < 0)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "The minum distance from the target region needs to be zero or bigger. You entered distance " + sequenceMinDistance + ".";
            }

            if (sequenceMinDistance > sequenceMaxDistance)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "The maximum distance from the target region (" + sequenceMaxDistance + ")" +
                    " can not be smaller than the minimum distance (" + sequenceMinDistance + ").";
            }

            // The primer-set count must lie between 1 and 1000 inclusive.
            if (numPrimerSets < 1)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "You need to generate at least one primer set. You have entered " + numPrimerSets + ".";
            }

            if (numPrimerSets > 1000)
            {
                errorMessage += ((errorMessage == "") ? "" : "\r\n") +
                    "You have entered that you want to generate more than 1000 primer sets, which will not work. You have entered " + numPrimerSets + ".";
            }

			// Any appended message means failure, and the form stays open so the user can correct
			// the values.
			if (errorMessage != "")
			{
				MessageBox.Show(this, errorMessage, "Error in settings", MessageBoxButtons.OK);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if any settings have been changed and needs re-anlaysis.
		/// </summary>
		private void btOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Nothing is saved unless every rule passes.
				if (ValidateSettings())//If the settings is okay
				{
					//If assay have analysis result AND the settings changed then ask the user what to do.
					if(assay.ClearAnalysisResults("Assay results will be lost if assay settings are changed.\nDo you want to proceed?"))
					{
						// Settings are applied and the active primer set re-analysed only when
						// ClearAnalysisResults returns true.
						SaveSettings(assay);
						assay.ReAnalyzeActivePrimerSet();
					}
					// The form closes whether or not that call returned true; when it was false,
					// the edits in xmlDoc are not applied to the assay.
					Close();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error in settings", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Close the form.
		/// </summary>
		private void btCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				Close();
			}
			catch{}
		}

		/// <summary>
		/// Saves the current settings as the global defaults.
		/// </summary>
		private void btSetDefault_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Invalid settings leave the form open and write nothing.
				if (!ValidateSettings())
					return;
				// Starting at No means that with no open assays the file is saved straight away
				// without any question.
				DialogResult dr = DialogResult.No;
				if (project.AssayList.Count > 0)
				{
					dr = MessageBox.Show(this, "Do you want to apply your new default settings to all open assays? If you choose no, the new settings will only be applied to new assays. ", "Default Assay Settings", MessageBoxButtons.YesNoCancel);
					// A first No skips the assays and only the default file is written; Cancel at
					// either question writes nothing.
					if (dr == DialogResult.Yes) // YES
					{
						dr = MessageBox.Show(this, "Do you want to apply your new default settings to all open assays, including the the assays with analys results? If you choose Yes, the analysis results of all your open assays will be deleted. If you chose No, only assays without analysresults will get new settings. ", "Default Assay Settings", MessageBoxButtons.YesNoCancel);
						if( dr == DialogResult.Yes) // YES
						{
							// Yes to both clears analysis results and applies the settings to
							// every assay not currently analysing.
							foreach (CAssay currAssay in project.AssayList)
							{
								if (currAssay.Analyzing == false) //apply only to assays that we are allowed to change settings
								{
									currAssay.ForceRemovalOfAnalysisResults();
									SaveSettings(currAssay);
								}
							}
						}
						else if (dr == DialogResult.No) // NO
						{
							// No to the second question applies settings only to idle assays that
							// have neither combination results nor any active PCR or sequencing
							// primer.
							foreach (CAssay currAssay in project.AssayList)
							{
								if (currAssay.Analyzing == false) //apply only to assays that we are allowed to change settings
								{
									if (currAssay.Results.CombinationResults == null ||
										currAssay.Results.CombinationResults.Count <= 0)
									{
										if (currAssay.ActiveFwdPCRPrimer == null &&
											currAssay.ActiveRevPCRPrimer == null &&
											currAssay.ActiveSequencingPrimer == null)
										{
											SaveSettings(currAssay);
										}
									}
								}
							}
						}
					}
				}
				// Reached for Yes or No at any level; the file is then rewritten with the full
				// <Setup> document, the same shape LoadXMLSettings reads back.
				if (dr != DialogResult.Cancel)
				{
					SaveDefaultToXML(xmlDoc);

					// From the assay view the form stays open so OK can still apply the settings
					// to the current assay.
					if (fromMain)
						Close();
				}
			}
			catch(Exception ex)
			{
				// Any failure, including a failed save, reaches the caller as a NorlaroException.
				throw new NorlaroException("Failed to save default settings", ex);
			}
		}

		/// <summary>
		/// Loads the factory default settings.
		/// </summary>
		private void btFactory_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The file is loaded as is, so any other elements under its root stay in xmlDoc,
				// unlike LoadXMLSettings which keeps only the three sections.
				xmlDoc.Load(Application.StartupPath + "/XML/default.xml");
			}
			catch
			{
				// A load failure escapes this event handler as an exception naming the path.
				throw new Exception("Cannot load " + Application.StartupPath + "/XML/default.xml"); 
			}
			try
			{
				PopulateTree();
				// The grid is cleared because the node it showed no longer belongs to the reloaded
				// document.
				this.settingsGrid.SettingsXml = null;
				this.settingsGrid.Caption = string.Empty;
			}
			catch{}
		}

		/// <summary>
		/// Fill tree and settingsgrid with the values from the xmldoc.
		/// </summary>
		private void tvPCRSettings_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Errors here, such as an untagged or missing selection, are swallowed and leave the
			// grid unchanged.
			try
			{
				//Set focus to the treeview, to end editing the values in the settingsgrid.
				tvPCRSettings.Focus();
					
				//Get the selectednode
				TreeNode selNode = tvPCRSettings.SelectedNode;	
				string text = selNode.Text;		
				// Tag holds the XmlNode taken from xmlDoc itself by AddNode, so the grid is given
				// a node of the document that validation and saving read.
				if (selNode.Tag != null)	// Some nodes don't have a tag.
				{
					XmlNode tagNode = (XmlNode)selNode.Tag;
					this.settingsGrid.Caption = text;//The text of the selected node.
					this.settingsGrid.SettingsXml = tagNode;//Set the XmlNode in the settingsgrid.
				}
			}
			catch{}
		}

		/// <summary>
		/// Loads the saved default settings, or the factory settings if none are saved,
		/// and displays them.
		/// </summary>
		private void btGetDefault_Click(object sender, System.EventArgs e)
		{			 
			// Default settings, load from UserAppDataPath
			string path = Application.UserAppDataPath + "/AssaySetup.xml";
			
			//Check that there IS a local file
			if(!File.Exists(path))
			{
				//Get the default settings from static location
				path = Application.StartupPath + "/XML/default.xml";
			}
			// Same file choice as LoadXMLSettings, but the whole file replaces xmlDoc.
			try
			{
				xmlDoc.Load(path);
			}
			catch
			{
				throw new Exception("Cannot load " + path); 
			}
			try
			{
				// The tree is rebuilt and the grid cleared so neither refers to nodes of the
				// replaced content.
				PopulateTree();
				this.settingsGrid.SettingsXml = null;
				this.settingsGrid.Caption = string.Empty;
			}
			catch{}
		}

		private void AssaySettings_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// KeyPreview is on, so F1 reaches the form even when a child control has focus.
				if(e.KeyCode == Keys.F1 )
				{
					NorlaroHelp norlaroHelp = new NorlaroHelp(130,this);
				}
			}
			catch
			{}		
		}

		#endregion
	}
}
