/*
 * Renders an assay's active primer set as an HTML report and shows it in an embedded web browser
 * control. The constructor loads the available report formats into the left-hand list, then runs
 * the first transform with the complete-result stylesheet. DoTransform applies the current
 * stylesheet (`myXslDocName`) to the primer set XML and writes report.html under the user's
 * application data folder, then points the browser at that file. Picking a list entry swaps
 * `myXslDocName` and transforms again. The save, print and print preview buttons hand the shown
 * page to the browser's own commands, and F1 opens help.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
namespace GUIAssayDesign
{
	/// <summary>
	/// Summary description for Report.
	/// </summary>
	public class Report : System.Windows.Forms.Form
	{
		FrameworkAssayDesign.CAssay assay;
		string myXslDocName;
		XmlDocument listOfFormats;
		string appPath;
      private System.Windows.Forms.ImageList imageList1;
      private System.Windows.Forms.ContextMenu menuReportTypes;
      private System.Windows.Forms.ImageList imageList2;
      private AxSHDocVw.AxWebBrowser wbReport;
      private System.Windows.Forms.Panel panel1;
      private Telvonix.Gui.Controls.NorlaroButton imgBtnSave;
      private Telvonix.Gui.Controls.NorlaroButton imgBtnPrintPreview;
      private Telvonix.Gui.Controls.NorlaroButton imbBtnPrint;
      private static string TEMPHTMLNAME = "report.html";
      private System.Windows.Forms.ToolTip toolTip1;
      private System.Windows.Forms.ListView listReportTypes;
      private System.Windows.Forms.ColumnHeader columnHeader1;
      private System.Windows.Forms.PictureBox pictureBox1;
      private System.ComponentModel.IContainer components;

		public Report(FrameworkAssayDesign.CAssay assay)
		{
			try
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				this.assay=assay;
				// Stylesheet paths are built from the folder holding the executable, while
				// FillList reads the format list from Application.StartupPath.
				appPath=Directory.GetParent(Application.ExecutablePath).ToString();
				myXslDocName=appPath+"\\xml\\CompleteResult.xsl";
				listOfFormats=new XmlDocument();
				// With no resolver, external references in ReportFormats.xml, such as a DTD, are
				// not fetched while it loads.
				listOfFormats.XmlResolver=null;
				// FillList runs first and throws when the format file cannot load, so a missing
				// format list also skips the initial report.
				FillList();
				DoTransform();
			}
			catch
			{
				// Any exception from InitializeComponent, FillList or DoTransform ends up here;
				// the form is still created and can be shown with whatever state it reached.
				MessageBox.Show("Data needed to generate a report is missing\nPlease check that the selected primer set is complete", "Report Failure", MessageBoxButtons.OK, MessageBoxIcon.None);
			}
		
		}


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
		private void InitializeComponent()
		{
         this.components = new System.ComponentModel.Container();
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Report));
         this.imageList1 = new System.Windows.Forms.ImageList(this.components);
         this.menuReportTypes = new System.Windows.Forms.ContextMenu();
         this.imageList2 = new System.Windows.Forms.ImageList(this.components);
         this.wbReport = new AxSHDocVw.AxWebBrowser();
         this.panel1 = new System.Windows.Forms.Panel();
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         this.imbBtnPrint = new Telvonix.Gui.Controls.NorlaroButton();
         this.imgBtnPrintPreview = new Telvonix.Gui.Controls.NorlaroButton();
         this.imgBtnSave = new Telvonix.Gui.Controls.NorlaroButton();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.listReportTypes = new System.Windows.Forms.ListView();
         this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
         ((System.ComponentModel.ISupportInitialize)(this.wbReport)).BeginInit();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // imageList1
         // 
         this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
         this.imageList1.ImageSize = new System.Drawing.Size(20, 20);
         this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
         this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
         // 
         // imageList2
         // 
         this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
         this.imageList2.ImageSize = new System.Drawing.Size(48, 48);
         this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
         this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
         // 
         // wbReport
         // 
         this.wbReport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.wbReport.Enabled = true;
         this.wbReport.Location = new System.Drawing.Point(136, 80);
         this.wbReport.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wbReport.OcxState")));
         this.wbReport.Size = new System.Drawing.Size(704, 536);
         this.wbReport.TabIndex = 7;
         // 
         // panel1
         // 
         this.panel1.BackColor = System.Drawing.Color.White;
         this.panel1.Controls.Add(this.pictureBox1);
         this.panel1.Controls.Add(this.imbBtnPrint);
         this.panel1.Controls.Add(this.imgBtnPrintPreview);
         this.panel1.Controls.Add(this.imgBtnSave);
         this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
         this.panel1.Location = new System.Drawing.Point(0, 0);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(848, 72);
         this.panel1.TabIndex = 8;
         // 
         // pictureBox1
         // 
         this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
         this.pictureBox1.Location = new System.Drawing.Point(8, 5);
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.Size = new System.Drawing.Size(63, 64);
         this.pictureBox1.TabIndex = 74;
         this.pictureBox1.TabStop = false;
         // 
         // imbBtnPrint
         // 
         this.imbBtnPrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.imbBtnPrint.AnimatedImage = null;
         this.imbBtnPrint.Cursor = System.Windows.Forms.Cursors.Hand;
         this.imbBtnPrint.Image = ((System.Drawing.Image)(resources.GetObject("imbBtnPrint.Image")));
         this.imbBtnPrint.InactiveImage = null;
         this.imbBtnPrint.Location = new System.Drawing.Point(742, 12);
         this.imbBtnPrint.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imbBtnPrint.MouseDownImage")));
         this.imbBtnPrint.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imbBtnPrint.MouseUpImage")));
         this.imbBtnPrint.Name = "imbBtnPrint";
         this.imbBtnPrint.Size = new System.Drawing.Size(48, 48);
         this.imbBtnPrint.TabIndex = 72;
         this.imbBtnPrint.TabStop = false;
         this.toolTip1.SetToolTip(this.imbBtnPrint, "Print report");
         this.imbBtnPrint.Click += new System.EventHandler(this.imbBtnPrint_Click);
         // 
         // imgBtnPrintPreview
         // 
         this.imgBtnPrintPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.imgBtnPrintPreview.AnimatedImage = null;
         this.imgBtnPrintPreview.Cursor = System.Windows.Forms.Cursors.Hand;
         this.imgBtnPrintPreview.Image = ((System.Drawing.Image)(resources.GetObject("imgBtnPrintPreview.Image")));
         this.imgBtnPrintPreview.InactiveImage = null;
         this.imgBtnPrintPreview.Location = new System.Drawing.Point(792, 12);
         this.imgBtnPrintPreview.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnPrintPreview.MouseDownImage")));
         this.imgBtnPrintPreview.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnPrintPreview.MouseUpImage")));
         this.imgBtnPrintPreview.Name = "imgBtnPrintPreview";
         this.imgBtnPrintPreview.Size = new System.Drawing.Size(48, 48);
         this.imgBtnPrintPreview.TabIndex = 71;
         this.imgBtnPrintPreview.TabStop = false;
         this.toolTip1.SetToolTip(this.imgBtnPrintPreview, "Print preview");
         this.imgBtnPrintPreview.Click += new System.EventHandler(this.imgBtnPrintPreview_Click);
         // 
         // imgBtnSave
         // 
         this.imgBtnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.imgBtnSave.AnimatedImage = null;
         this.imgBtnSave.Cursor = System.Windows.Forms.Cursors.Hand;
         this.imgBtnSave.Image = ((System.Drawing.Image)(resources.GetObject("imgBtnSave.Image")));
         this.imgBtnSave.InactiveImage = null;
         this.imgBtnSave.Location = new System.Drawing.Point(692, 12);
         this.imgBtnSave.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSave.MouseDownImage")));
         this.imgBtnSave.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSave.MouseUpImage")));
         this.imgBtnSave.Name = "imgBtnSave";
         this.imgBtnSave.Size = new System.Drawing.Size(48, 48);
         this.imgBtnSave.TabIndex = 70;
         this.imgBtnSave.TabStop = false;
         this.toolTip1.SetToolTip(this.imgBtnSave, "Save report");
         this.imgBtnSave.Click += new System.EventHandler(this.imgBtnSave_Click);
         // 
         // listReportTypes
         // 
         this.listReportTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
         this.listReportTypes.BackColor = System.Drawing.SystemColors.Control;
         this.listReportTypes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                           this.columnHeader1});
         this.listReportTypes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.listReportTypes.FullRowSelect = true;
         this.listReportTypes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this.listReportTypes.HideSelection = false;
         this.listReportTypes.Location = new System.Drawing.Point(8, 80);
         this.listReportTypes.MultiSelect = false;
         this.listReportTypes.Name = "listReportTypes";
         this.listReportTypes.Scrollable = false;
         this.listReportTypes.Size = new System.Drawing.Size(120, 536);
         this.listReportTypes.TabIndex = 9;
         this.listReportTypes.TabStop = false;
         this.listReportTypes.View = System.Windows.Forms.View.Details;
         this.listReportTypes.SelectedIndexChanged += new System.EventHandler(this.listReportTypes_SelectedIndexChanged);
         // 
         // columnHeader1
         // 
         this.columnHeader1.Text = "Report formats";
         this.columnHeader1.Width = 118;
         // 
         // Report
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.ClientSize = new System.Drawing.Size(848, 622);
         this.Controls.Add(this.listReportTypes);
         this.Controls.Add(this.wbReport);
         this.Controls.Add(this.panel1);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.KeyPreview = true;
         this.Name = "Report";
         this.Text = "Report";
         this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Report_KeyDown);
         ((System.ComponentModel.ISupportInitialize)(this.wbReport)).EndInit();
         this.panel1.ResumeLayout(false);
         this.ResumeLayout(false);

		}
		#endregion

		private void ViewReport()
		{	
         string szEmpty = "";
         object o = szEmpty;
         object o0 = 0;
         wbReport.Navigate(Application.UserAppDataPath+"\\"+TEMPHTMLNAME, ref o0, ref o, ref o, ref o);
         wbReport.Refresh();
		}
		private void DoTransform()
		{	
         // The writer is opened before the try and truncates report.html on every call; both paths
         // close it so the browser can open the file afterwards. A null encoding makes it write
         // UTF-8.
         XmlTextWriter myXmlTextWriter=new XmlTextWriter(Application.UserAppDataPath+"\\"+TEMPHTMLNAME, null);
        	XmlDocument myNewXmlDoc=new XmlDocument();
		    XsltArgumentList xslArgument = new XsltArgumentList();
			XslTransform myXslTrans = new XslTransform();
			try
			{
            // Failing here stops the transform before the stylesheet is loaded, and the message
            // below is shown to the user.
            if (assay.ActivePrimerSet==null)
            {
               throw new Exception("The active primer set does not appear to be complete\nPlease enter information in required fields or select another set");
            }
			   myXslTrans.Load(myXslDocName);
            // AlignOffset is text and is passed to the stylesheet as a number, so "12" becomes 12.
            // Text that is not a number makes int.Parse throw into the catch below.
            if (assay.AlignOffset!=null)
            {
               xslArgument.AddParam("offset", "", int.Parse(assay.AlignOffset));
            }
            else
               xslArgument.AddParam("offset", "", 0);
            xslArgument.AddParam("type", "", assay.ApplicationType.ToString());
            xslArgument.AddParam("path", "", Application.StartupPath+"\\images");
            // Both windows write their sequence data into the assay before ActivePrimerSetXml
            // builds the document, so the transform sees what they wrote.
            SingletonEventManager.Instance.ActiveAssayWindow.WriteSequenceInfoToAssay();
            SingletonEventManager.Instance.MainWindowInstance.WriteSequenceInfoToAssay();
            xslArgument.AddParam("reportType", "", "Complete");
            xslArgument.AddParam("index", "", assay.ActivePrimerSet.Id);
            myNewXmlDoc=assay.ActivePrimerSetXml();
            myXslTrans.Transform(myNewXmlDoc,xslArgument, myXmlTextWriter);
            myXmlTextWriter.Close();
			}
         catch(Exception ex)
         {
         myXmlTextWriter.Close();
           MessageBox.Show(ex.Message,"Report Failure");
            
        }
         // Navigation runs whether or not the transform above succeeded, and shows whatever
         // report.html then holds.
         try
         {
         string szEmpty = "";
            object o = szEmpty;
            // Navigate takes its optional arguments by reference: the flags are 0, and the target
            // frame, post data and headers are empty strings.
            object o0 = 0;
            wbReport.Navigate(Application.UserAppDataPath+"\\"+TEMPHTMLNAME, ref o0, ref o, ref o, ref o);
            wbReport.Refresh();
         }
         catch (Exception ex)
         {
            MessageBox.Show("The browser could not be navigated to: " + ex.Message + " :" + ex.Source);
         }
     }


		private void FillList()
		{
			try
			{
				listOfFormats.Load(Application.StartupPath+"\\Xml\\ReportFormats.xml");
			}
			catch
			{
				throw new Exception("Cannot load "+Application.StartupPath+"\\Xml\\ReportFormats.xml");
			}
			// Each Report element gives a display Name, a stylesheet File and an optional Image
			// index.
			XmlNodeList tmpTypes=listOfFormats.GetElementsByTagName("Report");
			int imageInt;
			for (int i=0;i<tmpTypes.Count;i++)
			{
				// An Image element that is missing or not an integer gives image index 0.
				try{imageInt=Int32.Parse(tmpTypes[i].SelectSingleNode("Image").InnerText);}catch{imageInt=0;}
				try
				{
					// If Name or File is missing, SelectSingleNode yields null and the entry is
					// skipped silently. File is kept as sub-item 1, which the selection handler
					// reads.
					ListViewItem item =new ListViewItem(tmpTypes[i].SelectSingleNode("Name").InnerText, imageInt);
					item.SubItems.Add(tmpTypes[i].SelectSingleNode("File").InnerText);
					listReportTypes.Items.Add(item);
				}
				catch{}
			}
			
		}
		private void listReportTypes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				XmlNodeList tmpTypes=listOfFormats.GetElementsByTagName("Report");
				ListView tempReportList=(ListView)sender;
				// SelectedIndexChanged also fires when the selection is cleared, and that case is
				// ignored here. Selecting an item whose File is "Short.xsl" loads
				// appPath\Xml\Short.xsl.
				if (tempReportList.SelectedItems.Count>0)
				{
					myXslDocName=appPath+"\\Xml\\"+tempReportList.SelectedItems[0].SubItems[1].Text;
					DoTransform();
				}
			}
			catch
			{
			}
		}
		private void imgBtnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
            object o = null;
            // DODEFAULT lets the browser show its own Save As dialog. Errors are dropped, as they
            // are for printing below.
            wbReport.ExecWB(SHDocVw.OLECMDID.OLECMDID_SAVEAS, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref o,ref o);
			}
			catch
			{
			}
		}

      private void imbBtnPrint_Click(object sender, System.EventArgs e)
      {
         try
         {
            object o = null;  
            wbReport.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT,SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref o, ref o);
         }
         catch
         {
 
         }
      }

      private void imgBtnPrintPreview_Click(object sender, System.EventArgs e)
      {
         try
         {
            object o = null;
            wbReport.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW,SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref o, ref o);
         }
         catch
         {
         }

      }

      private void Report_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
      {
         try
         {
            // F1 reaches the form even while a child control has focus, because KeyPreview is set
            // in InitializeComponent.
            if(e.KeyCode == Keys.F1)
            {
               NorlaroHelp help = new NorlaroHelp(140, this);
            }
         }
         catch{}

      }	
	}
}
