/*
 * Builds the program's main form. It holds the form's working state and runs a fixed start-up
 * sequence: it shows a splash screen, checks licenses, writes a blank HTML page into the user's
 * application data folder, builds the designer controls, attaches event handlers, sets images,
 * creates an empty project and, if the path passed in names an existing file, opens it as an
 * assay. The fields below track the active assay, its window and the current polymorphism
 * selection, and the attached handlers read and change them. Disposal releases the designer's
 * component container.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using FrameworkAssayDesign;
using Telvonix.SequenceFramework;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.Gui.Controls;

namespace GUIAssayDesign
{
	public partial class MainWindow : System.Windows.Forms.Form
	{
		#region private members
		
		/// <summary>
		/// Created and shown first in the constructor, so something is on screen while the licenses
		/// are checked.
		/// </summary>
		private splash	splashScreen;
		private BatchDesign batchWindow;
		private About aboutWindow;
		/// <summary>
		/// Starts as Unknown until a type is chosen.
		/// </summary>
		private AssayType defaultAssayType = AssayType.Unknown;
		/// <summary>
		/// The three manual-primer flags start true for the forward PCR, reverse PCR and sequencing
		/// primers.
		/// </summary>
		private bool manualFwdPCRPrimer = true;
		private bool manualRevPCRPrimer = true;
		private bool manualSeqPrimer = true;
		/// <summary>
		/// Assigned near the end of the constructor, once every control exists, as a window around
		/// a new, empty CProject.
		/// </summary>
		private ProjectWindow freeAssays;
		private CAssay activeAssay;
		private AssayWindow activeAssayWindow;
		
		/// <summary>
		/// Field initializers run before the constructor body, so this document already exists when
		/// checkLicenses is called.
		/// </summary>
		private XmlDocument xmlLicenses = new XmlDocument();
		private LicenseWindow licenseWindow;
		
		private string strPCFFile = "assay.pcf";

		private PrimerSetSelection primerSetSelection;
		
		private bool updatePreferredAllele;
		private bool reverseSeqPCRPrimer;
		private int selectedPolymorphismIndex;
		private ArrayList currentPolymorphisms;
		private bool bNewPolymorphism;

		/// <summary>
		/// Defaults to the current user's Personal (documents) folder.
		/// </summary>
		private string batchDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		#endregion private members
  
		#region constructor

		public MainWindow(string fileName)
		{

			splashScreen = new splash();
			splashScreen.Show();
			// Pumps pending window messages so the splash screen can paint before the license
			// check blocks the UI thread.
			Application.DoEvents();

			if ( ! checkLicenses())
			{
				// Application.Exit asks the message loops to close and then returns, so the rest
				// of this constructor still runs after it.
				Application.Exit();
			}
			
			// Writes a fixed page with an empty white body to info.html in the per-user
			// application data folder.
			try
			{
                string fName = "info.html";
                string input = "<html><body bgcolor=\"#ffffff\"></body></html>";

                // Passing false overwrites any earlier file rather than appending to it.
                StreamWriter sw = new StreamWriter(Application.UserAppDataPath + "\\" + fName, false);
                sw.Write(input);
                sw.Close();


			}
			catch
			{}
			
            // Must come before every line below, because those lines read controls that this call
            // creates.
            InitializeComponent();


			// The complete-primer text boxes and the polymorphism name box start disabled.
			CompleteForwardPCRPrimerTextBox.Enabled = false;
			CompleteReversePCRPrimerTextBox.Enabled = false;
			CompleteSequencePrimerTextBox.Enabled = false;
			PolyNameTextBox.Enabled = false;
			// The form registers with the shared event manager before it subscribes to that
			// manager's change events.
			SingletonEventManager.Instance.Register(this);
            // These three handlers follow changes to the active assay window, project window and
            // assay that the singleton reports.
            SingletonEventManager.Instance.ActiveAssayWindowChanged   += new AssayWindowHandler(OnAssayWindowActivated);
            SingletonEventManager.Instance.ActiveProjectWindowChanged += new ProjectWindowHandler(OnProjectWindowActivated);
            SingletonEventManager.Instance.ActiveAssayChanged += new AssayHandler(OnActiveAssayChanged);

			//
			// register event handlers for the toolbar
			//
			sequenceOverview.ChangeOverviewCenter += new CenterSequenceHandler(OnChangeOverviewCenter);
            //Workaround to keep our custon splitter from doing stupid things. see method code for more info.
            splitter1.DoubleClick += new System.EventHandler(splitter1_DoubleClick);
			// The toolbar is made of labels that act as buttons through their Click events.
			lblSaveToList.Click += new System.EventHandler(lblSaveToList_Click);
			lblRemove.Click  += new System.EventHandler(lblRemove_Click);  
			lblFirst.Click   += new System.EventHandler(lblFirst_Click);
			lblLast.Click    += new System.EventHandler(lblLast_Click);
			lblNext.Click    += new System.EventHandler(lblNext_Click);
			lblPrevious.Click+= new System.EventHandler(lblPrevious_Click);
			lblSave.Click    += new System.EventHandler(lblSave_Click);
			lblNew.Click     += new System.EventHandler(lblNew_Click);
			lblFinal.Click   += new System.EventHandler(lblFinal_Click);
			lblDetails.Click += new System.EventHandler(lblDetails_Click);
			lblBio.Click	 += new System.EventHandler(lblBio_Click);

			//
			// Register event handlers for the Buttons
			//
			mnuFind.Click += new System.EventHandler(mnuFind_Click);
			mnZoomIn.Click += new System.EventHandler(mnZoomIn_Click);
			mnZoomOut.Click += new System.EventHandler(mnZoomOut_Click);
			mnEdit.Popup += new System.EventHandler(mnEdit_Popup);
			mnCut.Click += new System.EventHandler(mnCut_Click);
			mnCopy.Click += new System.EventHandler(mnCopy_Click);
			mnPaste.Click += new System.EventHandler(mnPaste_Click);
			mnSelectAll.Click += new System.EventHandler(mnSelectAll_Click);

			mnOpenAssay.Click += new System.EventHandler(mnOpenAssay_Click);
			mnSaveProject.Click += new System.EventHandler(mnSaveProject_Click);
			mnSaveProjectAs.Click += new System.EventHandler(mnSaveProjectAs_Click);
			mnCloseProject.Click += new System.EventHandler(mnCloseProject_Click);
			mnSaveAssay.Click += new System.EventHandler(mnSaveAssay_Click);
			mnSaveAssayAs.Click += new System.EventHandler(mnSaveAssayAs_Click);
			mnCloseAssay.Click += new System.EventHandler(mnCloseAssay_Click);
			mnExit.Click += new System.EventHandler(mnExit_Click);
			mnFreeEnergy.Click += new System.EventHandler(mnFreeEnergy_Click);
			mnMeltingTemp.Click += new System.EventHandler(mnMeltingTemp_Click);
			mnAddNewAssay.Click += new System.EventHandler(mnAddNewAssay_Click);
			mnAddExistingAssay.Click += new System.EventHandler(mnAddExistingAssay_Click);
			mnRemoveAssay.Click += new System.EventHandler(mnRemoveAssay_Click);
			mnShowHelp.Click += new System.EventHandler(mnShowHelp_Click);
			mnShowAbout.Click += new System.EventHandler(mnShowAbout_Click);
			mnNewAssay.Click += new System.EventHandler(mnNewAssay_Click);
			mnViewOverview.Click += new System.EventHandler(mnViewOverview_Click);

			cbAlleles.Click += new System.EventHandler(cbAlleles_Click);
			cbAlleles.SelectedIndexChanged += new System.EventHandler(cbAlleles_SelectedIndexChanged);
			tbPolyName.Leave += new System.EventHandler(tbPolyName_Leave);
			cboSortOrder.SelectedIndexChanged += new System.EventHandler(cboSortOrder_SelectedIndexChanged);
			tbCompleteForwardPCRPrimer.Leave += new System.EventHandler(tbCompleteForwardPCRPrimer_Leave);
			tbCompleteReversePCRPrimer.Leave += new System.EventHandler(tbCompleteReversePCRPrimer_Leave);
			tbCompleteSequencePrimer.Leave += new System.EventHandler(tbCompleteSequencePrimer_Leave);
			tbPosition.TextChanged += new System.EventHandler(tbPosition_TextChanged);

			mnDefaultSettings.Click += new System.EventHandler(mnSettings_Click);
			mnImportSequence.Click += new System.EventHandler(mnImportSequence_Click);
			mnAlignPosition.Click += new System.EventHandler(mnAlignPosition_Click);
			mnViewRegions.Click += new System.EventHandler(mnViewRegions_Click);
			mnRunComplete.Click += new System.EventHandler(mnRunComplete_Click);
			mnStopAnalysis.Click += new System.EventHandler(mnStopAnalysis_Click);
			mnViewReport.Click += new System.EventHandler(mnViewReport_Click);
            
			// The lock icons respond to MouseDown rather than Click.
			pcbCompleteLockPCRPrimerF.MouseDown += new MouseEventHandler(pcbCompleteLockPCRPrimerF_MouseDown);
			pcbCompleteLockPCRPrimerR.MouseDown += new MouseEventHandler(pcbCompleteLockPCRPrimerR_MouseDown);
			pcbCompleteLockSequencePrimer.MouseDown += new MouseEventHandler(pcbCompleteLockSequencePrimer_MouseDown);

			mnSetReversePCRRegion.Click += new System.EventHandler(mnSetReversePCRRegion_Click);
			mnSetForwardPCRRegion.Click += new System.EventHandler(mnSetForwardPCRRegion_Click);
			mnClearPCRRegion.Click += new System.EventHandler(mnClearPCRRegions_Click);
			mnSetTargetRegion.Click += new System.EventHandler(mnSetTargetRegion_Click);
			mnClearTargetRegion.Click += new System.EventHandler(mnClearTargetRegion_Click);

			mnSetSeqPrimer.Click += new System.EventHandler(mnSetSequencingPrimer_Click);
			mnBiotinPCRPrimer.Click += new System.EventHandler(mnBiotinPCRPrimer_Click);
			mnNoBiotinPCRPrimer.Click += new System.EventHandler(mnNoBiotinPCRPrimer_Click);

            // The combined primer list reports four events: selection, double-click, delete and
            // final.
            plPCRandSeqPrimersList.Selected += new PrimerListHandler(OnCombinationItemSelected);
            plPCRandSeqPrimersList.DoubleClicked += new PrimerListHandler(OnCombinationItemDoubleClicked);
            plPCRandSeqPrimersList.Delete += new PrimerListHandler(OnCombinationItemDelete);
            plPCRandSeqPrimersList.Final += new PrimerListHandler(OnCombinationItemFinal);


			//
			// Tool tips
			//
			ttGeneric.SetToolTip(lblPrevious, "Previous polymorphism");

			//
			// Initialise images
			//
			pbCompleteForwardPCRPrimer.Image  = imlLargePCRArrows.Images[0];
			// The forward and reverse arrows use indices 0 and 1 of the large PCR list, while the
			// sequencing arrow takes index 2 of a separate list.
			pbCompleteReversePCRPrimer.Image  = imlLargePCRArrows.Images[1];
			pbCompleteSequencePrimer.Image    = imlLargeSequenceArrows.Images[2];

			//
			// Resize controls (designer crashes when using absolute sizes - workaround)
			//
			this.Height = 715;

			// imlArrows indices map as follows: 0 forward PCR, 1 reverse PCR, 2 forward
			// sequencing, 3 reverse sequencing, 4 forward PCR with biotin, 5 reverse PCR with
			// biotin. The Final marker comes from index 3 of the 12-by-12 list.
			plPCRandSeqPrimersList.ForwardPCRPrimerBiotinImage = imlArrows.Images[4];
			plPCRandSeqPrimersList.ReversePCRPrimerImage = imlArrows.Images[1];
			plPCRandSeqPrimersList.ReverseSequencingPrimerImage = imlArrows.Images[3];
			plPCRandSeqPrimersList.ForwardPCRPrimerImage = imlArrows.Images[0];
			plPCRandSeqPrimersList.ReversePCRPrimerBiotinImage = imlArrows.Images[5];
			plPCRandSeqPrimersList.ForwardSequencingPrimerImage = imlArrows.Images[2];
			plPCRandSeqPrimersList.FinalImage = iml12by12.Images[3];



			// Init vars
			bNewPolymorphism = false;
			// The allele box stays disabled at start-up, and updatePreferredAllele is cleared just
			// below.
			cbAlleles.Enabled = false;
			ShowCount (0, 0);
			updatePreferredAllele = false;

			// create free assays pject
			freeAssays = new ProjectWindow(new CProject());
			//Construct object with a project
			//get the filename that was passed to the constructor
			if (File.Exists(fileName))
			{
				// Runs last, so freeAssays and every handler already exist when the assay opens.
				// File.Exists returns false for a null, empty or missing path, so nothing opens
				// and no error occurs.
				OpenAssay(fileName);
			}
		}
		#endregion
		#region disposal code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true only when Dispose is called explicitly. Managed components are
			// released only in that case, never during finalization.
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			// The base form's cleanup runs on both paths.
			base.Dispose( disposing );
		}

		#endregion
	}
}
