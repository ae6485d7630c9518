using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using FrameworkAssayDesign;
using Telvonix.Gui;
using Telvonix.Gui.Popup;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.Collections;
using Telvonix.Analysis;
using Telvonix.Utils;
using System.Drawing.Drawing2D;
using Telvonix.Gui.WebBrowser;
using Microsoft.Win32;
using AxSHDocVw;
using SHDocVw;
using System.Security.Principal;

namespace GUIAssayDesign
{
	/// <summary>
	/// A window which hosts the primerview, sequenceeditor and user specific settings
	/// </summary>
	public partial class AssayWindow : Form
	{
		#region Constants
		private const string TEMPHTMLNAME = "info.html";
		private const string POPUPCAPTION = "Assay Design";
		private const string BASEFONT = "Courier New";
		private const int EMSIZE = 10;
		#endregion

		#region Events

		public event EventHandler PrimerViewGotFocus;
		public event EventHandler PrimerViewLostFocus;
		public event EventHandler SetTextEditOptionsChanged;
		public event EventHandler SetPrimerViewOptionsChanged;
		#endregion

		#region Private Members

		private string assayType = null;
		// Parent Windows
		private ProjectWindow parentProject;

		// Assay
		private FrameworkAssayDesign.CAssay assay = null;
		private string parsedSequence = string.Empty;

		private Thread analysisThread;
		// Contected Menu
		private System.Windows.Forms.MenuItem mnCut;
		private System.Windows.Forms.MenuItem mnCopy;
		private System.Windows.Forms.MenuItem mnPaste;
		private System.Windows.Forms.MenuItem mnSelectAll;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Panel plPolymorphism; // Focus
		// Method Menu
		private System.Windows.Forms.MenuItem mnFreeEnergy;
		private System.Windows.Forms.MenuItem mnMeltTemp;
		private System.Windows.Forms.ContextMenu cmTextEditOptions;
		private System.Windows.Forms.ContextMenu cmPrimerViewOptions;
		private System.Windows.Forms.ContextMenu cmPrimerViewPrimerClick;
		private System.Windows.Forms.MenuItem mnDelete;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnSetTargetView;
		private System.Windows.Forms.MenuItem mnSetOffsetView;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem mnSetForwardPCRRegionView;
		private System.Windows.Forms.MenuItem mnSetReversePCRRegionView;
		private System.Windows.Forms.StatusBarPanel sbpProgress;
		private System.Windows.Forms.StatusBar sbPCRPrimers;
		private System.Windows.Forms.ToolTip ttPoly;
		private System.Windows.Forms.TabControl tcSequence;
		private System.Windows.Forms.TabPage tpSequence;
		private System.Windows.Forms.TabPage tpTextEdit;
		private Telvonix.Gui.Controls.SequenceEditControl sequenceEditor;
		private System.Windows.Forms.TabPage tpNotes;
		private System.Windows.Forms.TextBox tbNotes;
		private System.Windows.Forms.Panel pnlWizard;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lbName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbAssayType;
		private System.Windows.Forms.ProgressBar pbAnalys;
		private System.Windows.Forms.StatusBarPanel sbpErrorText;
		private System.Windows.Forms.ImageList imgListBig;
		private System.Windows.Forms.ImageList imgListMedium;
		private System.Windows.Forms.ImageList imgListSmall;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnSave;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnReport;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnStop;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnAnalyse;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnSettings;
		private Telvonix.Gui.Controls.NorlaroButton imgBtnImport;
		private System.Windows.Forms.Label lblModifiedDate;
		private System.Windows.Forms.StatusBarPanel sbpBasePosition;
		private System.Windows.Forms.ToolTip ttButtons;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblCreateDate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label label1;
		private Telvonix.Gui.Controls.PrimerViewControl primerView;
		private System.Windows.Forms.Splitter spltWebView;
		private AxWebBrowser wbInfo;
		private System.Windows.Forms.Panel panel2,panel3;
		private System.Windows.Forms.PictureBox picSequencingPrimer;
		private System.Windows.Forms.PictureBox picReversePrimer;
		private System.Windows.Forms.Label lblFinalSequencingPrimerTm;
		private System.Windows.Forms.Label lblFinalReversePrimerTm;
		private System.Windows.Forms.Label lblFinalSequencingPrimerGC;
		private System.Windows.Forms.Label lblFinalReversePrimerGC;
		private System.Windows.Forms.Label lblFinalSequencingPrimerLength;
		private System.Windows.Forms.Label lblFinalReversePrimerLength;
		private System.Windows.Forms.Label lblFinalSequencingPrimerPosition;
		private System.Windows.Forms.Label lblFinalReversePrimerPosition;
		private System.Windows.Forms.TextBox txtFinalSequencingPrimerComment;
		private System.Windows.Forms.TextBox txtFinalReversePrimerComment;
		private System.Windows.Forms.PictureBox picForwardPrimer;
		private System.Windows.Forms.Label lblFinalForwardPrimerTm;
		private System.Windows.Forms.Label lblFinalForwardPrimerGC;
		private System.Windows.Forms.Label lblFinalForwardPrimerLength;
		private System.Windows.Forms.Label lblFinalForwardPrimerPosition;
		private System.Windows.Forms.TextBox txtFinalForwardPrimerComment;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label17;
		private Report report;
		private string representationSequence = string.Empty;
		/// <summary>
		/// Both the current and the previous mode start in Edit.
		/// </summary>
		private Mode mode = Mode.Edit, prevMode = Mode.Edit;		
		private System.Windows.Forms.MenuItem mnRevert;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mnViewPCRRegions;
		private System.Windows.Forms.MenuItem mnZoomIn;
		private System.Windows.Forms.MenuItem mnZoomOut;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.ImageList imgListPrimers;
		private System.Windows.Forms.MenuItem mnView;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem mnSetOffsetTextEdit;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem mnClearPCRRegions;
		private System.Windows.Forms.MenuItem mnClearTargetRegion;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem mnSetTargetTextbox;
		private System.Windows.Forms.MenuItem mnClearTargetTextbox;
		private System.Windows.Forms.MenuItem mnSetForwardPCRRegion;
		private System.Windows.Forms.MenuItem mnSetReversePCRRegion;
		private System.Windows.Forms.MenuItem mnClearPCRRegion;
		private System.Windows.Forms.MenuItem mnSetPrimer;
		private System.Windows.Forms.MenuItem mnSetSequencingPrimer;
		private System.Windows.Forms.MenuItem mnBiotinPCRPrimer;
		private System.Windows.Forms.MenuItem mnNoBiotinPCRPrimer;

		// Color scheme		
		Color TARGETCOLOR		  = Color.Green;
		Color FWDAMPLIFICATIONCOLOR = Color.Blue;
		Color REVAMPLIFICATIONCOLOR = Color.Blue;
		Color ERRORCOLOR              = Color.Red;

		private bool supressSelEvent  = false;
		private bool supressReParse = false;
		private enum Mode
		{
			Edit,
			EditTextbox,
			Browse
		}

		private string findString = string.Empty;
		private System.Windows.Forms.Button btnPrevious;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.TextBox txtFind;
		private System.Windows.Forms.Label lblFindWhat;
		private System.Windows.Forms.Panel pnlFind;
		private System.Windows.Forms.MenuItem mnPCRRegionsTextEdit;
		private System.Windows.Forms.MenuItem mnTargetRegionTextEdit;

		#endregion
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox lblS2A;
		private System.Windows.Forms.TextBox lblFinalForwardPrimerSequence;
		private System.Windows.Forms.TextBox lblFinalReversePrimerSequence;
		private System.Windows.Forms.TextBox lblFinalSequencingPrimerSequence;
		private System.Windows.Forms.Label tmp_version;
		private System.Windows.Forms.MenuItem mnCopyRawSequence;
		private System.Windows.Forms.ComboBox cbSearchDirection;
		private System.Windows.Forms.Label label6;
		private EventHandler eventHandler;
		private PrimerViewControl.PolymorphismClickDelegate polymorphismClickHandler;
		private MouseTarget activeMouseTarget;

	
		#region Constructor and Destructor

		/// <summary>
		/// Constructor for the AssayWindow.
		/// </summary>
		/// <param name="current">The assay to build the window frome</param>
		public AssayWindow(FrameworkAssayDesign.CAssay current, ProjectWindow parentProject)
			: base()
		{
			// This must run first, because every control field used below is created here.
			InitializeComponent();
			tmp_version.Text = "";

			// Set parent		 
			this.parentProject = parentProject;
			this.assay = current;

			// The info page is a file under the per-user application data folder.
			Navigate(System.Windows.Forms.Application.UserAppDataPath+"\\"+TEMPHTMLNAME);
			// Add eventhandler
			this.mnSetReversePCRRegion.Click += new EventHandler(mnSetReversePCRRegion_Click);                        
			this.mnSetForwardPCRRegion.Click += new EventHandler(mnSetForwardPCRRegion_Click);
			this.mnSetForwardPCRRegionView.Click += new EventHandler(mnSetForwardPCRRegionView_Click);
			this.mnSetReversePCRRegionView.Click += new EventHandler(mnSetReversePCRRegionView_Click);
			this.mnSetTargetView.Click += new EventHandler(mnSetTargetView_Click);
			this.mnSetTargetTextbox.Click += new EventHandler(mnSetTargetTextbox_Click);
			this.mnClearTargetRegion.Click += new EventHandler(mnClearTargetRegion_Click);
			// The text box and view menu variants share one handler, so clearing the target works
			// the same from either menu.
			this.mnClearTargetTextbox.Click += new EventHandler(mnClearTargetRegion_Click);
			this.mnClearPCRRegions.Click += new EventHandler(mnClearPCRRegions_Click);
			// Both clear-PCR-region menu items go through the same handler.
			this.mnClearPCRRegion.Click += new EventHandler(mnClearPCRRegions_Click);
			this.mnDelete.Click += new EventHandler(mnDelete_Click);
			this.mnZoomIn.Click += new EventHandler(mnZoomIn_Click);
			this.mnZoomOut.Click += new EventHandler(mnZoomOut_Click);
			this.mnViewPCRRegions.Click +=new EventHandler(mnViewPCRRegions_Click);
			this.mnRevert.Click += new EventHandler(mnRevert_Click);
			this.mnSelectAll.Click += new EventHandler(mnSelectAll_Click);
			this.mnPaste.Click += new EventHandler(mnPaste_Click);			
			this.mnFreeEnergy.Click += new EventHandler(mnFreeEnergy_Click);
			this.mnMeltTemp.Click += new EventHandler(mnMeltTemp_Click);	
			this.mnSetOffsetView.Click += new EventHandler(mnSetOffsetView_Click);	
			// Setting the offset from the text editor uses the same handler as setting it from the
			// view.
			this.mnSetOffsetTextEdit.Click += new EventHandler(mnSetOffsetView_Click);	
			this.mnCut.Click += new EventHandler(mnCut_Click);	
			this.mnCopy.Click += new EventHandler(mnCopy_Click);
			this.Load += new EventHandler(AssayWindow_Load);
			// Closing the form goes through the same handler as the close command.
			this.Closed += new EventHandler(CloseAssay_Click);
			tcSequence.SelectedIndexChanged += new EventHandler(SelectedTabChanged);
			cbAssayType.SelectedIndexChanged += new System.EventHandler(AssayTypeSelectedIndexChanged);
			imgBtnSettings.Click += new EventHandler(OnSettingsClick);

			// These fields are handled when focus leaves them, not on every keystroke.
			tbDescription.Leave += new EventHandler(tbDescription_Leave);
			txtUserName.Leave += new EventHandler(txtUserName_Leave);
			tbNotes.Leave += new EventHandler(tbNotes_Leave);
			txtFinalSequencingPrimerComment.Leave +=new EventHandler(txtFinalSequencingPrimerComment_Leave);
			txtFinalReversePrimerComment.Leave +=new EventHandler(txtFinalReversePrimerComment_Leave);
			txtFinalForwardPrimerComment.Leave +=new EventHandler(txtFinalForwardPrimerComment_Leave);
			imgBtnReport.Click +=new EventHandler(OnReportClick);
			imgBtnImport.Click +=new EventHandler(OnImportClick);
			this.GotFocus +=new EventHandler(OnGotFocus);

			mnSetSequencingPrimer.Click += new EventHandler(mnSetSequencingPrimer_Click);
			mnBiotinPCRPrimer.Click+= new EventHandler(mnBiotinPCRPrimer_Click);
			mnNoBiotinPCRPrimer.Click+= new EventHandler(mnNoBiotinPCRPrimer_Click);
			

			//Primerview eventhandler
			this.primerView.GotFocus +=new EventHandler(primerView_GotFocus);
			this.primerView.LostFocus +=new EventHandler(primerView_LostFocus);
			SingletonEventManager.Instance.Register(this);


			// Each subscription below makes the assay hold a reference to this window, so the
			// window stays reachable from the assay for as long as these handlers remain attached.
			assay.MeltTempGraphCheckedChanged += new AssayHandler(OnMeltingTempChanged);
			assay.GibbsGraphCheckedChanged += new AssayHandler(OnFreeEnergyChanged);
			assay.PCRRegionCheckedChanged += new AssayHandler(OnPCRRegionChanged);
			assay.Sequence.SequenceChanged += new SequenceHandler(OnSequenceChanged);
			assay.Sequence.PreferredAllelesChanged +=new SequenceHandler(OnSequenceChanged);
			assay.Sequence.ForwardPCRPrimerRegionChanged += new SequenceHandler(OnForwardPCRRegionChanged);
			assay.Sequence.ReversePCRPrimerRegionChanged += new SequenceHandler(OnReversePCRRegionChanged);
			assay.Sequence.TargetRegionChanged += new SequenceHandler(OnTargetRegionChanged);
			assay.Sequence.PolymorphismNameChanged += new SequenceHandler(OnPolymorphismNameChanged);
			assay.DescriptionChanged += new AssayHandler(OnAssayDescriptionChanged);
			assay.AssayPathChanged += new AssayHandler(OnAssayPathChanged);
			assay.AlignOffsetChanged += new AssayHandler(OnAlignOffsetChanged);
			assay.ActiveFwdPCRPrimerChanged += new AssayHandler(assay_ActiveFwdPCRPrimerChanged);
			assay.ActiveRevPCRPrimerChanged += new AssayHandler(assay_ActiveRevPCRPrimerChanged);
			assay.ActiveSequencingPrimerChanged += new AssayHandler(assay_ActiveSequencingPrimerChanged);
			assay.changedDateChanged += new AssayHandler(updateChangedDateLabel);
			assay.NotesChanged += new AssayHandler(OnNotesChanged);
			assay.ActivePrimerSetChanged += new AssayHandler(OnSelectedPrimerSetChanged);
			assay.AnalysisProgress += new CAssay.AnalysisProgress_(OnAnalysisProgress);
			assay.Results.FinalPrimerSetChanged += new ResultHandler(OnFinalPrimerSetChanged);
			assay.BiotinylatedPrimerChanged +=new AssayHandler(OnBiotinylatedPrimerChanged);
		

			// Editor Control			
			sequenceEditor.SequenceEdit.NewSelection +=  new EventHandler(OnNewSelection);
			sequenceEditor.SequenceEdit.TextChanging += new EventHandler(OnTextChanging);
			sequenceEditor.SequenceEdit.ReturnPressed +=new EventHandler(OnTextBoxReturn);
			sequenceEditor.SequenceEdit.MouseIdxChanged +=new MouseEventHandler(OnMouseIdxChanged);
			sequenceEditor.SequenceEdit.SelectionChanged +=new EventHandler(OnSelectionChanged);
			sequenceEditor.SequenceEdit.RevertPressed +=new EventHandler(OnRevertPressed);
			sequenceEditor.SequenceEdit.InitialTextSet +=new EventHandler(OnInitialTextSet);
			sequenceEditor.Leave += new EventHandler(tpTextEdit_Leave);

			// Editor Control			
			primerView.SelectionChanged +=  new EventHandler(OnNewSelection);			
			primerView.ForwardPrimerChanged +=new EventHandler(primerView_FwdPCRPrimerChanged);
			primerView.ReversePrimerChanged +=new EventHandler(primerView_RevPCRPrimerChanged);
			primerView.SequencingPrimerChanged +=  new EventHandler(primerView_SequencingPrimerChanged);
			primerView.VisibleRegionChanged+= new EventHandler(VisibleSequenceRegionChanged);
			primerView.ForwardPCRPrimerRegionChanged += new EventHandler(primerView_ForwardPCRPrimerRegionChanged);
			primerView.ReversePCRPrimerRegionChanged  += new EventHandler(primerView_ReversePCRPrimerRegionChanged);
			primerView.PolymorphismClick +=new PrimerViewControl.PolymorphismClickDelegate(primerView_PolymorphismClick);
			primerView.RightMouseButtonUp +=new Telvonix.Gui.Controls.PrimerViewControl.RightMouseButtonUpOnPrimer(primerView_RightMouseButtonUp);

			// Set the primerview's melting temperature to use the one defined for the PCR Primer generation in the parent project
			assay.PCRPrimerDesign.TmAlgorithmChanged +=new TmEventHandler(OnTmAlgorithmChanged);
			primerView.MeltingTemperatureAnalysis = new MeltingTemperatureAnalysis(
				assay.PCRPrimerDesign.PrimerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis"),null, assay.ApplicationType,
				new PenaltyMaxLinLinMax());

			///////////////// Editor Control
			sequenceEditor.SequenceEdit.ContextMenu = this.cmTextEditOptions;
			sequenceEditor.Font = new Font(BASEFONT, 10);
			sequenceEditor.SequenceEdit.AutoWordSelection = false;
			// With KeyPreview set, the form sees key events before the focused control does.
			this.KeyPreview = true;
			string pathToAssay    = assay.PathToName();
			string polymorphism = assay.Sequence.PolyNames;
			// The title is the assay path, or the assay name when there is no path, followed by "
			// - " and the polymorphism names when there are any. For example, name A1 with
			// polymorphism P1 gives "A1 - P1". PolyNames must not be null, since its Length is
			// read.
			this.Text			  = (pathToAssay!=null?pathToAssay:assay.AssayName)+(polymorphism.Length>0?" - "+polymorphism:string.Empty);
			tbDescription.Text  = assay.Description;
			tbNotes.Text            = assay.Notes;
			// Get the user name from the assay or the system
			txtUserName.Text    = assay.User;
			// An empty user name falls back to the current Windows account name. Any failure while
			// reading the identity leaves the box as it was.
			try 
			{
				if (txtUserName.Text.Length == 0)
					txtUserName.Text = WindowsIdentity.GetCurrent().Name.ToString();
			}
			catch {}
			// Both dates are shown in the current culture's short date and time format.
			lblCreateDate.Text = assay.CreatedDate.ToShortDateString()+" "+assay.CreatedDate.ToShortTimeString();
			lblModifiedDate.Text = assay.ChangedDate.ToShortDateString()+" "+assay.ChangedDate.ToShortTimeString();

			SetSequenceAtStartup();
			SetAssayType();
			
			// Update the menu unless there is no sequence
			if (assay.Sequence.TemplateSequence.ToString().Length > 0)
			{
				UpdatePrimerViewMenu();
				UpdateTextEditMenu();
			}

			// Graphs are shown
			this.primerView.MeltingTemperatureGraph = true;
			this.primerView.FreeEnergyGraph             = true;

			// Selection view is shown			
			this.primerView.ForwardPCRPrimerRegion = assay.Sequence.ForwardPCRPrimerRegion;
			this.primerView.ReversePCRPrimerRegion = assay.Sequence.ReversePCRPrimerRegion;
			this.primerView.TargetRegion = assay.Sequence.TargetRegion;
			
			// A null active primer set leaves the view with no forward, reverse or sequencing
			// primer.
			if (assay.ActivePrimerSet != null)
			{
				this.primerView.ForwardPCRPrimer = assay.ActivePrimerSet.PCRPrimers.ForwardPrimer;
				this.primerView.ReversePCRPrimer = assay.ActivePrimerSet.PCRPrimers.ReversePrimer;
				this.primerView.SequencingPrimer = assay.ActivePrimerSet.SequencingPrimer;
			}
			// The progress bar is hosted on the status bar itself. BringToFront keeps it drawn
			// above the panels, and its width follows the progress panel. Minimum and maximum are
			// both zero, so the bar shows nothing until a range is set.
			sbPCRPrimers.Controls.Add(pbAnalys);
			pbAnalys.Parent = sbPCRPrimers;
			pbAnalys.BringToFront();
			pbAnalys.Left   = 2;
			pbAnalys.Top    = 2;
			pbAnalys.Width  = sbpProgress.Width;	
			pbAnalys.Height = 16;
			pbAnalys.Minimum = 0;
			pbAnalys.Maximum = 0;

			EnableControls();
			// The Report button is turned off only when the combination list exists and is empty.
			// When the list is null, the button keeps the state EnableControls gave it.
			if (assay.Results.CombinationResults!= null && assay.Results.CombinationResults.Count == 0)

				imgBtnReport.Enabled = false;
			// The handler is called directly because the event fires only on later changes. This
			// fills the final primer set fields from the results already stored in the assay.
			OnFinalPrimerSetChanged(assay.Results,EventArgs.Empty);
			// The sequence editor gets focus first, so typing starts there.
			this.sequenceEditor.SequenceEdit.Focus();
			// This is read after SetAssayType has run, so it holds the type shown when the window
			// opened.
			assayType = cbAssayType.Text;
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are released only on an explicit Dispose. The base class is
			// always called.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion		
	}
}
