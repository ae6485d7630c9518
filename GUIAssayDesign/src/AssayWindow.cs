/*
 * Shows one assay in a form and keeps the form and the assay model in step in both directions. The
 * constructor builds the controls first. It then copies the assay's text fields, dates, regions
 * and active primers into them. It subscribes to change events from the assay, its sequence and
 * its results, and to events from the sequence editor and the primer view, so a change on either
 * side is handled by this window. Layout depends on docking order: the top panels stack in turn,
 * the final primer panel and status bar sit at the bottom, and the tab panel fills what is left.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using FrameworkAssayDesign;
using Telvonix.Gui;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using System.Drawing.Drawing2D;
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
		/// <summary>
		/// Joined with a backslash to Application.UserAppDataPath to give the page that the info
		/// browser loads when the window is built.
		/// </summary>
		private const string TEMPHTMLNAME = "info.html";
		private const string POPUPCAPTION = "Assay Design";
		/// <summary>
		/// Courier New is a fixed-width font, so every base in the sequence editor has the same
		/// width. The primer view is given the same face and size in InitializeComponent.
		/// </summary>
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

		/// <summary>
		/// Stays null until the last constructor step copies the assay type combo text into it,
		/// after SetAssayType has chosen the entry.
		/// </summary>
		private string assayType = null;
		// Parent Windows
		private ProjectWindow parentProject;

		// Assay
		private FrameworkAssayDesign.CAssay assay = null;
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		private string parsedSequence = string.Empty;

		private Thread analysisThread;
		// Contected Menu
		private System.Windows.Forms.MenuItem mnCut;
		private System.Windows.Forms.MenuItem mnCopy;
		private System.Windows.Forms.MenuItem mnPaste;
		private System.Windows.Forms.MenuItem mnSelectAll;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// Fill-docked panel that holds the tab control and takes the space left over by the top
		/// panels, the final primer panel and the status bar.
		/// </summary>
		private System.Windows.Forms.Panel plPolymorphism; // Focus
		// Method Menu
		private System.Windows.Forms.MenuItem mnFreeEnergy;
		private System.Windows.Forms.MenuItem mnMeltTemp;
		/// <summary>
		/// Attached to the sequence editor in the constructor, while the primer view gets its menu
		/// in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.ContextMenu cmTextEditOptions;
		private System.Windows.Forms.ContextMenu cmPrimerViewOptions;
		/// <summary>
		/// Holds only the Delete Primer item.
		/// </summary>
		private System.Windows.Forms.ContextMenu cmPrimerViewPrimerClick;
		private System.Windows.Forms.MenuItem mnDelete;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnSetTargetView;
		private System.Windows.Forms.MenuItem mnSetOffsetView;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem mnSetForwardPCRRegionView;
		private System.Windows.Forms.MenuItem mnSetReversePCRRegionView;
		/// <summary>
		/// Its width of 120 also sets the width of the progress bar the constructor lays over it.
		/// </summary>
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
		/// <summary>
		/// DropDownList style, so only the three listed assay types can be chosen and no free text
		/// can be typed.
		/// </summary>
		private System.Windows.Forms.ComboBox cbAssayType;
		private System.Windows.Forms.ProgressBar pbAnalysis;
		/// <summary>
		/// Spring-sized, so it takes whatever status bar width the other two panels leave.
		/// </summary>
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
		/// <summary>
		/// Sits between the primer view and the info browser on the Sequence tab, so the browser
		/// height, which starts at 120, can be dragged.
		/// </summary>
		private System.Windows.Forms.Splitter spltWebView;
		/// <summary>
		/// ActiveX browser control docked to the bottom of the Sequence tab, under the splitter.
		/// </summary>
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
		/// <summary>
		/// All three comment boxes start disabled in InitializeComponent. Their text is handled on
		/// Leave.
		/// </summary>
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
		/// <summary>
		/// Holds 15 by 11 images, the same size as the three primer picture boxes in the final
		/// primer panel.
		/// </summary>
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
		/// <summary>
		/// Forward and reverse amplification regions share one color. With no access modifier,
		/// these four colors are private instance fields.
		/// </summary>
		Color FWDAMPLIFICATIONCOLOR = Color.Blue;
		Color REVAMPLIFICATIONCOLOR = Color.Blue;
		Color ERRORCOLOR              = Color.Red;

		/// <summary>
		/// Both flags start false.
		/// </summary>
		private bool suppressSelectionEvent  = false;
		private bool suppressReparse = false;
		private string findString = string.Empty;
		private System.Windows.Forms.Button btnPrevious;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.TextBox txtFind;
		private System.Windows.Forms.Label lblFindWhat;
		/// <summary>
		/// Docked under the user panel but hidden until shown, so it takes no space at first.
		/// </summary>
		private System.Windows.Forms.Panel pnlFind;
		private System.Windows.Forms.MenuItem mnPCRRegionsTextEdit;
		private System.Windows.Forms.MenuItem mnTargetRegionTextEdit;

		#endregion
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Despite its prefix this is a read-only TextBox, shown next to the "Sequence to analyze"
		/// label.
		/// </summary>
		private System.Windows.Forms.TextBox lblS2A;
		/// <summary>
		/// Read-only TextBoxes rather than labels, so a primer sequence can be selected and copied
		/// but not edited.
		/// </summary>
		private System.Windows.Forms.TextBox lblFinalForwardPrimerSequence;
		private System.Windows.Forms.TextBox lblFinalReversePrimerSequence;
		private System.Windows.Forms.TextBox lblFinalSequencingPrimerSequence;
		private System.Windows.Forms.Label tmp_version;
		private System.Windows.Forms.MenuItem mnCopyRawSequence;
		/// <summary>
		/// Offers forward, reverse and both complementary directions, with "Forward sequence"
		/// preselected.
		/// </summary>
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
			// Blanks the label placed beside the assay type box.
			tmp_version.Text = "";

			// Set parent		 
			this.parentProject = parentProject;
			// Must not be null: nearly every later step in the constructor dereferences it.
			this.assay = current;

			// The info page is a file under the per-user application data folder.
			Navigate(System.Windows.Forms.Application.UserAppDataPath+"\\"+TEMPHTMLNAME);
			// Add eventhandler
			this.mnSetReversePCRRegion.Click += new EventHandler(mnSetReversePCRRegion_Click);                        
			// The text editor menu and the primer view menu each have their own handlers for
			// setting PCR regions.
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
			// Delete Primer lives in the menu shown on a right click over a primer.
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
			// Fires when the user moves among the Edit, Sequence and Notes tabs.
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

			// The parent items Set As PCR Primer and Set As Sequencing Primer start disabled in
			// InitializeComponent, so these clicks cannot happen until those items are enabled.
			mnSetSequencingPrimer.Click += new EventHandler(mnSetSequencingPrimer_Click);
			mnBiotinPCRPrimer.Click+= new EventHandler(mnBiotinPCRPrimer_Click);
			mnNoBiotinPCRPrimer.Click+= new EventHandler(mnNoBiotinPCRPrimer_Click);
			

			//Primerview eventhandler
			this.primerView.GotFocus +=new EventHandler(primerView_GotFocus);
			this.primerView.LostFocus +=new EventHandler(primerView_LostFocus);
			// Hands this window to the shared event manager singleton, after the focus handlers
			// are attached.
			SingletonEventManager.Instance.Register(this);


			// Each subscription below makes the assay hold a reference to this window, so the
			// window stays reachable from the assay for as long as these handlers remain attached.
			assay.MeltTempGraphCheckedChanged += new AssayHandler(OnMeltingTempChanged);
			assay.GibbsGraphCheckedChanged += new AssayHandler(OnFreeEnergyChanged);
			assay.PCRRegionCheckedChanged += new AssayHandler(OnPCRRegionChanged);
			assay.Sequence.SequenceChanged += new SequenceHandler(OnSequenceChanged);
			// A change of preferred alleles goes through the same handler as a full sequence
			// change.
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
			// Keeps the modified date label current after the constructor has set it once from
			// ChangedDate.
			assay.changedDateChanged += new AssayHandler(updateChangedDateLabel);
			assay.NotesChanged += new AssayHandler(OnNotesChanged);
			assay.ActivePrimerSetChanged += new AssayHandler(OnSelectedPrimerSetChanged);
			// Progress reports use their own delegate type rather than AssayHandler.
			assay.AnalysisProgress += new CAssay.AnalysisProgress_(OnAnalysisProgress);
			// Subscribed on the results object, not the assay. The constructor also calls this
			// handler once directly near its end.
			assay.Results.FinalPrimerSetChanged += new ResultHandler(OnFinalPrimerSetChanged);
			assay.BiotinylatedPrimerChanged +=new AssayHandler(OnBiotinylatedPrimerChanged);
		

			// Editor Control			
			sequenceEditor.SequenceEdit.NewSelection +=  new EventHandler(OnNewSelection);
			sequenceEditor.SequenceEdit.TextChanging += new EventHandler(OnTextChanging);
			sequenceEditor.SequenceEdit.ReturnPressed +=new EventHandler(OnTextBoxReturn);
			// Passes mouse event data, unlike the plain EventHandler events around it.
			sequenceEditor.SequenceEdit.MouseIdxChanged +=new MouseEventHandler(OnMouseIdxChanged);
			sequenceEditor.SequenceEdit.SelectionChanged +=new EventHandler(OnSelectionChanged);
			sequenceEditor.SequenceEdit.RevertPressed +=new EventHandler(OnRevertPressed);
			sequenceEditor.SequenceEdit.InitialTextSet +=new EventHandler(OnInitialTextSet);
			// Attached to the whole editor control rather than its inner SequenceEdit, so it fires
			// when focus leaves the editor as a whole.
			sequenceEditor.Leave += new EventHandler(tpTextEdit_Leave);

			// Editor Control			
			primerView.SelectionChanged +=  new EventHandler(OnNewSelection);			
			primerView.ForwardPrimerChanged +=new EventHandler(primerView_FwdPCRPrimerChanged);
			primerView.ReversePrimerChanged +=new EventHandler(primerView_RevPCRPrimerChanged);
			primerView.SequencingPrimerChanged +=  new EventHandler(primerView_SequencingPrimerChanged);
			// Raised when the visible stretch of sequence in the primer view changes, for example
			// after zooming or scrolling.
			primerView.VisibleRegionChanged+= new EventHandler(VisibleSequenceRegionChanged);
			primerView.ForwardPCRPrimerRegionChanged += new EventHandler(primerView_ForwardPCRPrimerRegionChanged);
			primerView.ReversePCRPrimerRegionChanged  += new EventHandler(primerView_ReversePCRPrimerRegionChanged);
			primerView.PolymorphismClick +=new PrimerViewControl.PolymorphismClickDelegate(primerView_PolymorphismClick);
			primerView.RightMouseButtonUp +=new Telvonix.Gui.Controls.PrimerViewControl.RightMouseButtonUpOnPrimer(primerView_RightMouseButtonUp);

			// Set the primerview's melting temperature to use the one defined for the PCR Primer generation in the parent project
			assay.PCRPrimerDesign.TmAlgorithmChanged +=new TmEventHandler(OnTmAlgorithmChanged);
			// Built from the child element named MeltingTemperatureAnalysis of the primer
			// candidate generator settings, with the assay's application type and a
			// PenaltyMaxLinLinMax penalty. The second argument is null.
			primerView.MeltingTemperatureAnalysis = new MeltingTemperatureAnalysis(
				assay.PCRPrimerDesign.PrimerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis"),null, assay.ApplicationType,
				new PenaltyMaxLinLinMax());

			///////////////// Editor Control
			sequenceEditor.SequenceEdit.ContextMenu = this.cmTextEditOptions;
			sequenceEditor.Font = new Font(BASEFONT, EMSIZE);
			// Turned off so a drag selection grows one base at a time instead of snapping to
			// words.
			sequenceEditor.SequenceEdit.AutoWordSelection = false;
			// With KeyPreview set, the form sees key events before the focused control does.
			this.KeyPreview = true;
			// May be null. The title then falls back to AssayName.
			string pathToAssay    = assay.PathToName();
			string polymorphism = assay.Sequence.PolyNames;
			// The title is the assay path, or the assay name when there is no path, followed by "
			// - " and the polymorphism names when there are any. For example, name A1 with
			// polymorphism P1 gives "A1 - P1". PolyNames must not be null, since its Length is
			// read.
			this.Text			  = (pathToAssay!=null?pathToAssay:assay.AssayName)+(polymorphism.Length>0?" - "+polymorphism:string.Empty);
			// Description and notes are copied in once here, and edits are handled when focus
			// leaves each box.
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

			// Order matters: the sequence is set up before the assay type, and the assay type text
			// is read into assayType only after both have run.
			SetSequenceAtStartup();
			SetAssayType();
			
			// Update the menu unless there is no sequence
			if (assay.Sequence.TemplateSequence.ToString().Length > 0)
			{
				// Both context menus are refreshed only when the template sequence is non-empty.
				// With an empty sequence they keep their InitializeComponent state, in which the
				// region and primer items are disabled.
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
				// Forward and reverse come from the PCR primer pair of the active set, while the
				// sequencing primer belongs to the set itself.
				this.primerView.ForwardPCRPrimer = assay.ActivePrimerSet.PCRPrimers.ForwardPrimer;
				this.primerView.ReversePCRPrimer = assay.ActivePrimerSet.PCRPrimers.ReversePrimer;
				this.primerView.SequencingPrimer = assay.ActivePrimerSet.SequencingPrimer;
			}
			// The progress bar is hosted on the status bar itself. BringToFront keeps it drawn
			// above the panels, and its width follows the progress panel. Minimum and maximum are
			// both zero, so the bar shows nothing until a range is set.
			sbPCRPrimers.Controls.Add(pbAnalysis);
			pbAnalysis.Parent = sbPCRPrimers;
			pbAnalysis.BringToFront();
			// Placed 2 pixels in from the status bar's top left corner and 16 high, which fits
			// inside the 22-pixel status bar.
			pbAnalysis.Left   = 2;
			pbAnalysis.Top    = 2;
			pbAnalysis.Width  = sbpProgress.Width;	
			pbAnalysis.Height = 16;
			pbAnalysis.Minimum = 0;
			pbAnalysis.Maximum = 0;

			// Runs before the Report button check below, so that check can override the state it
			// gives the button.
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
				// components is created at the start of InitializeComponent. The null check covers
				// a Dispose that runs before that point.
				if (components != null) 
				{
					// Releases the image lists and tooltips, which were created with this
					// container.
					components.Dispose();
				}
			}
			// Runs whether or not disposing is true, so the form's own cleanup always happens.
			base.Dispose(disposing);
		}
		#endregion		

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the window: the assay summary and toolbar on top, the find panel under it (hidden
		/// until ShowFind), the tabs for the sequence text editor, the primer view with the info
		/// page and the notes, and the final primer set and status bar at the bottom. The tab order
		/// matters: the text editor is tab 0.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AssayWindow));
			this.cmTextEditOptions = new System.Windows.Forms.ContextMenu();
			this.mnCut = new System.Windows.Forms.MenuItem();
			this.mnCopy = new System.Windows.Forms.MenuItem();
			this.mnPaste = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnCopyRawSequence = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mnRevert = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.mnPCRRegionsTextEdit = new System.Windows.Forms.MenuItem();
			this.mnSetForwardPCRRegion = new System.Windows.Forms.MenuItem();
			this.mnSetReversePCRRegion = new System.Windows.Forms.MenuItem();
			this.mnClearPCRRegion = new System.Windows.Forms.MenuItem();
			this.mnTargetRegionTextEdit = new System.Windows.Forms.MenuItem();
			this.mnSetTargetTextbox = new System.Windows.Forms.MenuItem();
			this.mnClearTargetTextbox = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.mnSetOffsetTextEdit = new System.Windows.Forms.MenuItem();
			this.cmPrimerViewOptions = new System.Windows.Forms.ContextMenu();
			this.mnView = new System.Windows.Forms.MenuItem();
			this.mnFreeEnergy = new System.Windows.Forms.MenuItem();
			this.mnMeltTemp = new System.Windows.Forms.MenuItem();
			this.mnViewPCRRegions = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.mnSetForwardPCRRegionView = new System.Windows.Forms.MenuItem();
			this.mnSetReversePCRRegionView = new System.Windows.Forms.MenuItem();
			this.mnClearPCRRegions = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.mnSetTargetView = new System.Windows.Forms.MenuItem();
			this.mnClearTargetRegion = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mnSetPrimer = new System.Windows.Forms.MenuItem();
			this.mnBiotinPCRPrimer = new System.Windows.Forms.MenuItem();
			this.mnNoBiotinPCRPrimer = new System.Windows.Forms.MenuItem();
			this.mnSetSequencingPrimer = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnSetOffsetView = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.mnZoomIn = new System.Windows.Forms.MenuItem();
			this.mnZoomOut = new System.Windows.Forms.MenuItem();
			this.cmPrimerViewPrimerClick = new System.Windows.Forms.ContextMenu();
			this.mnDelete = new System.Windows.Forms.MenuItem();
			this.imgListBig = new System.Windows.Forms.ImageList(this.components);
			this.imgListMedium = new System.Windows.Forms.ImageList(this.components);
			this.imgListSmall = new System.Windows.Forms.ImageList(this.components);
			this.imgListPrimers = new System.Windows.Forms.ImageList(this.components);
			this.ttPoly = new System.Windows.Forms.ToolTip(this.components);
			this.ttButtons = new System.Windows.Forms.ToolTip(this.components);
			this.pnlWizard = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lbName = new System.Windows.Forms.Label();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cbAssayType = new System.Windows.Forms.ComboBox();
			this.tmp_version = new System.Windows.Forms.Label();
			this.imgBtnImport = new Telvonix.Gui.Controls.NorlaroButton();
			this.imgBtnSettings = new Telvonix.Gui.Controls.NorlaroButton();
			this.imgBtnAnalyse = new Telvonix.Gui.Controls.NorlaroButton();
			this.imgBtnStop = new Telvonix.Gui.Controls.NorlaroButton();
			this.imgBtnReport = new Telvonix.Gui.Controls.NorlaroButton();
			this.imgBtnSave = new Telvonix.Gui.Controls.NorlaroButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblUserName = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lblCreateDate = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblModifiedDate = new System.Windows.Forms.Label();
			this.pnlFind = new System.Windows.Forms.Panel();
			this.lblFindWhat = new System.Windows.Forms.Label();
			this.txtFind = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbSearchDirection = new System.Windows.Forms.ComboBox();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnPrevious = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.plPolymorphism = new System.Windows.Forms.Panel();
			this.tcSequence = new System.Windows.Forms.TabControl();
			this.tpTextEdit = new System.Windows.Forms.TabPage();
			this.sequenceEditor = new Telvonix.Gui.Controls.SequenceEditControl();
			this.tpSequence = new System.Windows.Forms.TabPage();
			this.primerView = new Telvonix.Gui.Controls.PrimerViewControl();
			this.spltWebView = new System.Windows.Forms.Splitter();
			this.wbInfo = new AxSHDocVw.AxWebBrowser();
			this.tpNotes = new System.Windows.Forms.TabPage();
			this.tbNotes = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.picForwardPrimer = new System.Windows.Forms.PictureBox();
			this.lblFinalForwardPrimerSequence = new System.Windows.Forms.TextBox();
			this.lblFinalForwardPrimerLength = new System.Windows.Forms.Label();
			this.lblFinalForwardPrimerPosition = new System.Windows.Forms.Label();
			this.lblFinalForwardPrimerTm = new System.Windows.Forms.Label();
			this.lblFinalForwardPrimerGC = new System.Windows.Forms.Label();
			this.txtFinalForwardPrimerComment = new System.Windows.Forms.TextBox();
			this.picReversePrimer = new System.Windows.Forms.PictureBox();
			this.lblFinalReversePrimerSequence = new System.Windows.Forms.TextBox();
			this.lblFinalReversePrimerLength = new System.Windows.Forms.Label();
			this.lblFinalReversePrimerPosition = new System.Windows.Forms.Label();
			this.lblFinalReversePrimerTm = new System.Windows.Forms.Label();
			this.lblFinalReversePrimerGC = new System.Windows.Forms.Label();
			this.txtFinalReversePrimerComment = new System.Windows.Forms.TextBox();
			this.picSequencingPrimer = new System.Windows.Forms.PictureBox();
			this.lblFinalSequencingPrimerSequence = new System.Windows.Forms.TextBox();
			this.lblFinalSequencingPrimerLength = new System.Windows.Forms.Label();
			this.lblFinalSequencingPrimerPosition = new System.Windows.Forms.Label();
			this.lblFinalSequencingPrimerTm = new System.Windows.Forms.Label();
			this.lblFinalSequencingPrimerGC = new System.Windows.Forms.Label();
			this.txtFinalSequencingPrimerComment = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.lblS2A = new System.Windows.Forms.TextBox();
			this.sbPCRPrimers = new System.Windows.Forms.StatusBar();
			this.sbpProgress = new System.Windows.Forms.StatusBarPanel();
			this.sbpErrorText = new System.Windows.Forms.StatusBarPanel();
			this.sbpBasePosition = new System.Windows.Forms.StatusBarPanel();
			this.pbAnalysis = new System.Windows.Forms.ProgressBar();
			this.pnlWizard.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pnlFind.SuspendLayout();
			this.plPolymorphism.SuspendLayout();
			this.tcSequence.SuspendLayout();
			this.tpTextEdit.SuspendLayout();
			this.tpSequence.SuspendLayout();
			this.tpNotes.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.wbInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrorText)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpBasePosition)).BeginInit();
			this.SuspendLayout();
			// 
			// cmTextEditOptions
			// 
			this.cmTextEditOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.mnCut,
																							  this.mnCopy,
																							  this.mnPaste,
																							  this.menuItem1,
																							  this.mnSelectAll,
																							  this.menuItem2,
																							  this.mnCopyRawSequence,
																							  this.menuItem6,
																							  this.mnRevert,
																							  this.menuItem8,
																							  this.mnPCRRegionsTextEdit,
																							  this.mnTargetRegionTextEdit,
																							  this.menuItem15,
																							  this.mnSetOffsetTextEdit});
			// 
			// mnCut
			// 
			this.mnCut.Index = 0;
			this.mnCut.Text = "Cu&t";
			// 
			// mnCopy
			// 
			this.mnCopy.Index = 1;
			this.mnCopy.Text = "&Copy";
			// 
			// mnPaste
			// 
			this.mnPaste.Index = 2;
			this.mnPaste.Text = "&Paste";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 3;
			this.menuItem1.Text = "-";
			// 
			// mnSelectAll
			// 
			this.mnSelectAll.Index = 4;
			this.mnSelectAll.Text = "Select &All";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 5;
			this.menuItem2.Text = "-";
			// 
			// mnCopyRawSequence
			// 
			this.mnCopyRawSequence.Index = 6;
			this.mnCopyRawSequence.Text = "Copy &Raw Sequence";
			this.mnCopyRawSequence.Click += new System.EventHandler(this.mnCopyRawSequence_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 7;
			this.menuItem6.Text = "-";
			// 
			// mnRevert
			// 
			this.mnRevert.Index = 8;
			this.mnRevert.Text = "Re&vert";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 9;
			this.menuItem8.Text = "-";
			// 
			// mnPCRRegionsTextEdit
			// 
			this.mnPCRRegionsTextEdit.Index = 10;
			this.mnPCRRegionsTextEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.mnSetForwardPCRRegion,
																								 this.mnSetReversePCRRegion,
																								 this.mnClearPCRRegion});
			this.mnPCRRegionsTextEdit.Text = "&PCR Regions";
			// 
			// mnSetForwardPCRRegion
			// 
			this.mnSetForwardPCRRegion.Index = 0;
			this.mnSetForwardPCRRegion.Text = "Set &Forward PCR Region";
			// 
			// mnSetReversePCRRegion
			// 
			this.mnSetReversePCRRegion.Index = 1;
			this.mnSetReversePCRRegion.Text = "Set &Reverse PCR Region";
			// 
			// mnClearPCRRegion
			// 
			this.mnClearPCRRegion.Index = 2;
			this.mnClearPCRRegion.Text = "&Clear PCR Regions";
			// 
			// mnTargetRegionTextEdit
			// 
			this.mnTargetRegionTextEdit.Index = 11;
			this.mnTargetRegionTextEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								   this.mnSetTargetTextbox,
																								   this.mnClearTargetTextbox});
			this.mnTargetRegionTextEdit.Text = "&Target Region";
			// 
			// mnSetTargetTextbox
			// 
			this.mnSetTargetTextbox.Index = 0;
			this.mnSetTargetTextbox.Text = "Set &target region";
			// 
			// mnClearTargetTextbox
			// 
			this.mnClearTargetTextbox.Index = 1;
			this.mnClearTargetTextbox.Text = "&Clear target region";
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 12;
			this.menuItem15.Text = "-";
			// 
			// mnSetOffsetTextEdit
			// 
			this.mnSetOffsetTextEdit.Index = 13;
			this.mnSetOffsetTextEdit.Text = "&Align Position...";
			// 
			// cmPrimerViewOptions
			// 
			this.cmPrimerViewOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.mnView,
																								this.menuItem3,
																								this.menuItem9,
																								this.menuItem12,
																								this.menuItem5,
																								this.mnSetPrimer,
																								this.mnSetSequencingPrimer,
																								this.menuItem4,
																								this.mnSetOffsetView,
																								this.menuItem7,
																								this.mnZoomIn,
																								this.mnZoomOut});
			// 
			// mnView
			// 
			this.mnView.Index = 0;
			this.mnView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.mnFreeEnergy,
																				   this.mnMeltTemp,
																				   this.mnViewPCRRegions});
			this.mnView.Text = "&View";
			// 
			// mnFreeEnergy
			// 
			this.mnFreeEnergy.Checked = true;
			this.mnFreeEnergy.Index = 0;
			this.mnFreeEnergy.Text = "&Gibbs Free Energy Graph";
			// 
			// mnMeltTemp
			// 
			this.mnMeltTemp.Checked = true;
			this.mnMeltTemp.Index = 1;
			this.mnMeltTemp.Text = "&Melting Temperature Graph";
			// 
			// mnViewPCRRegions
			// 
			this.mnViewPCRRegions.Index = 2;
			this.mnViewPCRRegions.Text = "PCR Regions";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "-";
			// 
			// menuItem9
			// 
			this.menuItem9.Enabled = false;
			this.menuItem9.Index = 2;
			this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnSetForwardPCRRegionView,
																					  this.mnSetReversePCRRegionView,
																					  this.mnClearPCRRegions});
			this.menuItem9.Text = "&PCR Regions";
			// 
			// mnSetForwardPCRRegionView
			// 
			this.mnSetForwardPCRRegionView.Index = 0;
			this.mnSetForwardPCRRegionView.Text = "Set &Forward PCR Region";
			// 
			// mnSetReversePCRRegionView
			// 
			this.mnSetReversePCRRegionView.Index = 1;
			this.mnSetReversePCRRegionView.Text = "Set &Reverse PCR Region";
			// 
			// mnClearPCRRegions
			// 
			this.mnClearPCRRegions.Index = 2;
			this.mnClearPCRRegions.Text = "&Clear PCR Regions";
			// 
			// menuItem12
			// 
			this.menuItem12.Enabled = false;
			this.menuItem12.Index = 3;
			this.menuItem12.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnSetTargetView,
																					   this.mnClearTargetRegion});
			this.menuItem12.Text = "&Target Region";
			// 
			// mnSetTargetView
			// 
			this.mnSetTargetView.Index = 0;
			this.mnSetTargetView.Text = "Set &target region";
			// 
			// mnClearTargetRegion
			// 
			this.mnClearTargetRegion.Index = 1;
			this.mnClearTargetRegion.Text = "&Clear target region";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 4;
			this.menuItem5.Text = "-";
			// 
			// mnSetPrimer
			// 
			this.mnSetPrimer.Enabled = false;
			this.mnSetPrimer.Index = 5;
			this.mnSetPrimer.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mnBiotinPCRPrimer,
																						this.mnNoBiotinPCRPrimer});
			this.mnSetPrimer.Text = "Set As P&CR Primer";
			// 
			// mnBiotinPCRPrimer
			// 
			this.mnBiotinPCRPrimer.Index = 0;
			this.mnBiotinPCRPrimer.Text = "&Biotinylated";
			// 
			// mnNoBiotinPCRPrimer
			// 
			this.mnNoBiotinPCRPrimer.Index = 1;
			this.mnNoBiotinPCRPrimer.Text = "&Not Biotinylated";
			// 
			// mnSetSequencingPrimer
			// 
			this.mnSetSequencingPrimer.Enabled = false;
			this.mnSetSequencingPrimer.Index = 6;
			this.mnSetSequencingPrimer.Text = "Set As Se&quencing Primer";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 7;
			this.menuItem4.Text = "-";
			// 
			// mnSetOffsetView
			// 
			this.mnSetOffsetView.Index = 8;
			this.mnSetOffsetView.Text = "&Align Position...";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 9;
			this.menuItem7.Text = "-";
			// 
			// mnZoomIn
			// 
			this.mnZoomIn.Index = 10;
			this.mnZoomIn.Text = "Zoom &In";
			// 
			// mnZoomOut
			// 
			this.mnZoomOut.Index = 11;
			this.mnZoomOut.Text = "Zoom &Out";
			// 
			// cmPrimerViewPrimerClick
			// 
			this.cmPrimerViewPrimerClick.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									this.mnDelete});
			// 
			// mnDelete
			// 
			this.mnDelete.Index = 0;
			this.mnDelete.Text = "&Delete Primer";
			// 
			// imgListBig
			// 
			this.imgListBig.ImageSize = new System.Drawing.Size(32, 32);
			this.imgListBig.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imgListMedium
			// 
			this.imgListMedium.ImageSize = new System.Drawing.Size(24, 24);
			this.imgListMedium.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imgListSmall
			// 
			this.imgListSmall.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListSmall.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imgListPrimers
			// 
			this.imgListPrimers.ImageSize = new System.Drawing.Size(15, 11);
			this.imgListPrimers.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListPrimers.ImageStream")));
			this.imgListPrimers.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlWizard
			// 
			this.pnlWizard.Controls.Add(this.pictureBox1);
			this.pnlWizard.Controls.Add(this.lbName);
			this.pnlWizard.Controls.Add(this.tbDescription);
			this.pnlWizard.Controls.Add(this.label5);
			this.pnlWizard.Controls.Add(this.cbAssayType);
			this.pnlWizard.Controls.Add(this.tmp_version);
			this.pnlWizard.Controls.Add(this.imgBtnImport);
			this.pnlWizard.Controls.Add(this.imgBtnSettings);
			this.pnlWizard.Controls.Add(this.imgBtnAnalyse);
			this.pnlWizard.Controls.Add(this.imgBtnStop);
			this.pnlWizard.Controls.Add(this.imgBtnReport);
			this.pnlWizard.Controls.Add(this.imgBtnSave);
			this.pnlWizard.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlWizard.Location = new System.Drawing.Point(0, 0);
			this.pnlWizard.Name = "pnlWizard";
			this.pnlWizard.Size = new System.Drawing.Size(728, 60);
			this.pnlWizard.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 6);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// lbName
			// 
			this.lbName.Location = new System.Drawing.Point(64, 9);
			this.lbName.Name = "lbName";
			this.lbName.Size = new System.Drawing.Size(72, 16);
			this.lbName.TabIndex = 1;
			this.lbName.Text = "Description:";
			// 
			// tbDescription
			// 
			this.tbDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDescription.Location = new System.Drawing.Point(140, 6);
			this.tbDescription.Name = "tbDescription";
			this.tbDescription.Size = new System.Drawing.Size(332, 20);
			this.tbDescription.TabIndex = 2;
			this.tbDescription.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(64, 35);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 3;
			this.label5.Text = "Assay type:";
			// 
			// cbAssayType
			// 
			this.cbAssayType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAssayType.Items.AddRange(new object[] {
															 "Genotyping",
															 "Allele quantification",
															 "Sequence analysis (SQA)"});
			this.cbAssayType.Location = new System.Drawing.Point(140, 32);
			this.cbAssayType.Name = "cbAssayType";
			this.cbAssayType.Size = new System.Drawing.Size(180, 21);
			this.cbAssayType.TabIndex = 4;
			this.ttButtons.SetToolTip(this.cbAssayType, "Assay type");
			// 
			// tmp_version
			// 
			this.tmp_version.Location = new System.Drawing.Point(328, 35);
			this.tmp_version.Name = "tmp_version";
			this.tmp_version.Size = new System.Drawing.Size(144, 16);
			this.tmp_version.TabIndex = 5;
			// 
			// imgBtnImport
			// 
			this.imgBtnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnImport.Location = new System.Drawing.Point(484, 14);
			this.imgBtnImport.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnImport.MouseDownImage")));
			this.imgBtnImport.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnImport.MouseUpImage")));
			this.imgBtnImport.Name = "imgBtnImport";
			this.imgBtnImport.Size = new System.Drawing.Size(32, 32);
			this.imgBtnImport.TabIndex = 6;
			this.imgBtnImport.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnImport, "Import sequence");
			// 
			// imgBtnSettings
			// 
			this.imgBtnSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnSettings.Location = new System.Drawing.Point(524, 14);
			this.imgBtnSettings.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSettings.MouseDownImage")));
			this.imgBtnSettings.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSettings.MouseUpImage")));
			this.imgBtnSettings.Name = "imgBtnSettings";
			this.imgBtnSettings.Size = new System.Drawing.Size(32, 32);
			this.imgBtnSettings.TabIndex = 7;
			this.imgBtnSettings.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnSettings, "Assay settings");
			// 
			// imgBtnAnalyse
			// 
			this.imgBtnAnalyse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnAnalyse.AnimatedImage = ((System.Drawing.Image)(resources.GetObject("imgBtnAnalyse.AnimatedImage")));
			this.imgBtnAnalyse.Location = new System.Drawing.Point(564, 14);
			this.imgBtnAnalyse.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnAnalyse.MouseDownImage")));
			this.imgBtnAnalyse.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnAnalyse.MouseUpImage")));
			this.imgBtnAnalyse.Name = "imgBtnAnalyse";
			this.imgBtnAnalyse.Size = new System.Drawing.Size(32, 32);
			this.imgBtnAnalyse.TabIndex = 8;
			this.imgBtnAnalyse.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnAnalyse, "Run assay design");
			this.imgBtnAnalyse.Click += new System.EventHandler(this.OnAnalyseClick);
			// 
			// imgBtnStop
			// 
			this.imgBtnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnStop.Location = new System.Drawing.Point(604, 14);
			this.imgBtnStop.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnStop.MouseDownImage")));
			this.imgBtnStop.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnStop.MouseUpImage")));
			this.imgBtnStop.Name = "imgBtnStop";
			this.imgBtnStop.Size = new System.Drawing.Size(32, 32);
			this.imgBtnStop.TabIndex = 9;
			this.imgBtnStop.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnStop, "Stop analysis");
			this.imgBtnStop.Click += new System.EventHandler(this.OnStopClick);
			// 
			// imgBtnReport
			// 
			this.imgBtnReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnReport.Location = new System.Drawing.Point(644, 14);
			this.imgBtnReport.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnReport.MouseDownImage")));
			this.imgBtnReport.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnReport.MouseUpImage")));
			this.imgBtnReport.Name = "imgBtnReport";
			this.imgBtnReport.Size = new System.Drawing.Size(32, 32);
			this.imgBtnReport.TabIndex = 10;
			this.imgBtnReport.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnReport, "View report");
			// 
			// imgBtnSave
			// 
			this.imgBtnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.imgBtnSave.Location = new System.Drawing.Point(684, 14);
			this.imgBtnSave.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSave.MouseDownImage")));
			this.imgBtnSave.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("imgBtnSave.MouseUpImage")));
			this.imgBtnSave.Name = "imgBtnSave";
			this.imgBtnSave.Size = new System.Drawing.Size(32, 32);
			this.imgBtnSave.TabIndex = 11;
			this.imgBtnSave.TabStop = false;
			this.ttButtons.SetToolTip(this.imgBtnSave, "Save assay");
			this.imgBtnSave.Click += new System.EventHandler(this.OnSaveClick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lblUserName);
			this.panel1.Controls.Add(this.txtUserName);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.lblCreateDate);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.lblModifiedDate);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 60);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(728, 26);
			this.panel1.TabIndex = 1;
			// 
			// lblUserName
			// 
			this.lblUserName.Location = new System.Drawing.Point(64, 5);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(72, 16);
			this.lblUserName.TabIndex = 0;
			this.lblUserName.Text = "User:";
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(140, 2);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(180, 20);
			this.txtUserName.TabIndex = 1;
			this.txtUserName.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(328, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Created:";
			// 
			// lblCreateDate
			// 
			this.lblCreateDate.Location = new System.Drawing.Point(380, 5);
			this.lblCreateDate.Name = "lblCreateDate";
			this.lblCreateDate.Size = new System.Drawing.Size(120, 16);
			this.lblCreateDate.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(508, 5);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Modified:";
			// 
			// lblModifiedDate
			// 
			this.lblModifiedDate.Location = new System.Drawing.Point(564, 5);
			this.lblModifiedDate.Name = "lblModifiedDate";
			this.lblModifiedDate.Size = new System.Drawing.Size(120, 16);
			this.lblModifiedDate.TabIndex = 5;
			// 
			// pnlFind
			// 
			this.pnlFind.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlFind.Controls.Add(this.lblFindWhat);
			this.pnlFind.Controls.Add(this.txtFind);
			this.pnlFind.Controls.Add(this.label6);
			this.pnlFind.Controls.Add(this.cbSearchDirection);
			this.pnlFind.Controls.Add(this.btnNext);
			this.pnlFind.Controls.Add(this.btnPrevious);
			this.pnlFind.Controls.Add(this.btnClose);
			this.pnlFind.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFind.Location = new System.Drawing.Point(0, 86);
			this.pnlFind.Name = "pnlFind";
			this.pnlFind.Size = new System.Drawing.Size(728, 72);
			this.pnlFind.TabIndex = 2;
			this.pnlFind.Visible = false;
			// 
			// lblFindWhat
			// 
			this.lblFindWhat.Location = new System.Drawing.Point(8, 11);
			this.lblFindWhat.Name = "lblFindWhat";
			this.lblFindWhat.Size = new System.Drawing.Size(64, 16);
			this.lblFindWhat.TabIndex = 0;
			this.lblFindWhat.Text = "Find what:";
			// 
			// txtFind
			// 
			this.txtFind.Location = new System.Drawing.Point(76, 8);
			this.txtFind.Name = "txtFind";
			this.txtFind.Size = new System.Drawing.Size(212, 20);
			this.txtFind.TabIndex = 1;
			this.txtFind.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 41);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 2;
			this.label6.Text = "Search for:";
			// 
			// cbSearchDirection
			// 
			this.cbSearchDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSearchDirection.Items.AddRange(new object[] {
																   "Forward sequence",
																   "Reverse sequence",
																   "Forward complementary sequence",
																   "Reverse complementary sequence"});
			this.cbSearchDirection.Location = new System.Drawing.Point(76, 38);
			this.cbSearchDirection.Name = "cbSearchDirection";
			this.cbSearchDirection.Size = new System.Drawing.Size(212, 21);
			this.cbSearchDirection.TabIndex = 3;
			this.cbSearchDirection.SelectedIndex = 0;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(300, 7);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(96, 23);
			this.btnNext.TabIndex = 4;
			this.btnNext.Text = "Find &Next";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnPrevious
			// 
			this.btnPrevious.Location = new System.Drawing.Point(300, 37);
			this.btnPrevious.Name = "btnPrevious";
			this.btnPrevious.Size = new System.Drawing.Size(96, 23);
			this.btnPrevious.TabIndex = 5;
			this.btnPrevious.Text = "Find &Previous";
			this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(404, 7);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 23);
			this.btnClose.TabIndex = 6;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// plPolymorphism
			// 
			this.plPolymorphism.Controls.Add(this.tcSequence);
			this.plPolymorphism.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plPolymorphism.Location = new System.Drawing.Point(0, 86);
			this.plPolymorphism.Name = "plPolymorphism";
			this.plPolymorphism.Size = new System.Drawing.Size(728, 334);
			this.plPolymorphism.TabIndex = 3;
			// 
			// tcSequence
			// 
			this.tcSequence.Controls.Add(this.tpTextEdit);
			this.tcSequence.Controls.Add(this.tpSequence);
			this.tcSequence.Controls.Add(this.tpNotes);
			this.tcSequence.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tcSequence.Location = new System.Drawing.Point(0, 0);
			this.tcSequence.Name = "tcSequence";
			this.tcSequence.SelectedIndex = 0;
			this.tcSequence.Size = new System.Drawing.Size(728, 334);
			this.tcSequence.TabIndex = 0;
			// 
			// tpTextEdit
			// 
			this.tpTextEdit.Controls.Add(this.sequenceEditor);
			this.tpTextEdit.Location = new System.Drawing.Point(4, 22);
			this.tpTextEdit.Name = "tpTextEdit";
			this.tpTextEdit.Size = new System.Drawing.Size(720, 308);
			this.tpTextEdit.TabIndex = 0;
			this.tpTextEdit.Text = "Edit";
			// 
			// sequenceEditor
			// 
			this.sequenceEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sequenceEditor.Location = new System.Drawing.Point(0, 0);
			this.sequenceEditor.Name = "sequenceEditor";
			this.sequenceEditor.Size = new System.Drawing.Size(720, 308);
			this.sequenceEditor.TabIndex = 0;
			// 
			// tpSequence
			// 
			this.tpSequence.Controls.Add(this.primerView);
			this.tpSequence.Controls.Add(this.spltWebView);
			this.tpSequence.Controls.Add(this.wbInfo);
			this.tpSequence.Location = new System.Drawing.Point(4, 22);
			this.tpSequence.Name = "tpSequence";
			this.tpSequence.Size = new System.Drawing.Size(720, 308);
			this.tpSequence.TabIndex = 1;
			this.tpSequence.Text = "Sequence";
			// 
			// primerView
			// 
			this.primerView.BackColor = System.Drawing.SystemColors.Window;
			this.primerView.ContextMenu = this.cmPrimerViewOptions;
			this.primerView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.primerView.Font = new System.Drawing.Font("Courier New", 10F);
			this.primerView.Location = new System.Drawing.Point(0, 0);
			this.primerView.Name = "primerView";
			this.primerView.Size = new System.Drawing.Size(720, 185);
			this.primerView.TabIndex = 0;
			// 
			// spltWebView
			// 
			this.spltWebView.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.spltWebView.Location = new System.Drawing.Point(0, 185);
			this.spltWebView.Name = "spltWebView";
			this.spltWebView.Size = new System.Drawing.Size(720, 3);
			this.spltWebView.TabIndex = 1;
			this.spltWebView.TabStop = false;
			// 
			// wbInfo
			// 
			this.wbInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.wbInfo.Enabled = true;
			this.wbInfo.Location = new System.Drawing.Point(0, 188);
			this.wbInfo.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wbInfo.OcxState")));
			this.wbInfo.Size = new System.Drawing.Size(720, 120);
			this.wbInfo.TabIndex = 2;
			// 
			// tpNotes
			// 
			this.tpNotes.Controls.Add(this.tbNotes);
			this.tpNotes.Location = new System.Drawing.Point(4, 22);
			this.tpNotes.Name = "tpNotes";
			this.tpNotes.Size = new System.Drawing.Size(720, 308);
			this.tpNotes.TabIndex = 2;
			this.tpNotes.Text = "Notes";
			// 
			// tbNotes
			// 
			this.tbNotes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbNotes.Location = new System.Drawing.Point(0, 0);
			this.tbNotes.Multiline = true;
			this.tbNotes.Name = "tbNotes";
			this.tbNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbNotes.Size = new System.Drawing.Size(720, 308);
			this.tbNotes.TabIndex = 0;
			this.tbNotes.Text = "";
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Controls.Add(this.picForwardPrimer);
			this.panel2.Controls.Add(this.lblFinalForwardPrimerSequence);
			this.panel2.Controls.Add(this.lblFinalForwardPrimerLength);
			this.panel2.Controls.Add(this.lblFinalForwardPrimerPosition);
			this.panel2.Controls.Add(this.lblFinalForwardPrimerTm);
			this.panel2.Controls.Add(this.lblFinalForwardPrimerGC);
			this.panel2.Controls.Add(this.txtFinalForwardPrimerComment);
			this.panel2.Controls.Add(this.picReversePrimer);
			this.panel2.Controls.Add(this.lblFinalReversePrimerSequence);
			this.panel2.Controls.Add(this.lblFinalReversePrimerLength);
			this.panel2.Controls.Add(this.lblFinalReversePrimerPosition);
			this.panel2.Controls.Add(this.lblFinalReversePrimerTm);
			this.panel2.Controls.Add(this.lblFinalReversePrimerGC);
			this.panel2.Controls.Add(this.txtFinalReversePrimerComment);
			this.panel2.Controls.Add(this.picSequencingPrimer);
			this.panel2.Controls.Add(this.lblFinalSequencingPrimerSequence);
			this.panel2.Controls.Add(this.lblFinalSequencingPrimerLength);
			this.panel2.Controls.Add(this.lblFinalSequencingPrimerPosition);
			this.panel2.Controls.Add(this.lblFinalSequencingPrimerTm);
			this.panel2.Controls.Add(this.lblFinalSequencingPrimerGC);
			this.panel2.Controls.Add(this.txtFinalSequencingPrimerComment);
			this.panel2.Controls.Add(this.label4);
			this.panel2.Controls.Add(this.lblS2A);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 420);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(728, 118);
			this.panel2.TabIndex = 4;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.panel3.Controls.Add(this.label1);
			this.panel3.Controls.Add(this.label17);
			this.panel3.Controls.Add(this.label18);
			this.panel3.Controls.Add(this.label19);
			this.panel3.Controls.Add(this.label20);
			this.panel3.Controls.Add(this.label24);
			this.panel3.Controls.Add(this.label25);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(724, 18);
			this.panel3.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(4, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Final primer set";
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(112, 2);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(72, 16);
			this.label17.TabIndex = 1;
			this.label17.Text = "Sequence";
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(336, 2);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(48, 16);
			this.label18.TabIndex = 2;
			this.label18.Text = "Length";
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(388, 2);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(52, 16);
			this.label19.TabIndex = 3;
			this.label19.Text = "Position";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(444, 2);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(40, 16);
			this.label20.TabIndex = 4;
			this.label20.Text = "Tm";
			// 
			// label24
			// 
			this.label24.Location = new System.Drawing.Point(488, 2);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(40, 16);
			this.label24.TabIndex = 5;
			this.label24.Text = "GC %";
			// 
			// label25
			// 
			this.label25.Location = new System.Drawing.Point(532, 2);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(72, 16);
			this.label25.TabIndex = 6;
			this.label25.Text = "Name";
			// 
			// picForwardPrimer
			// 
			this.picForwardPrimer.Location = new System.Drawing.Point(92, 26);
			this.picForwardPrimer.Name = "picForwardPrimer";
			this.picForwardPrimer.Size = new System.Drawing.Size(15, 11);
			this.picForwardPrimer.TabIndex = 1;
			this.picForwardPrimer.TabStop = false;
			// 
			// lblFinalForwardPrimerSequence
			// 
			this.lblFinalForwardPrimerSequence.Location = new System.Drawing.Point(112, 22);
			this.lblFinalForwardPrimerSequence.Name = "lblFinalForwardPrimerSequence";
			this.lblFinalForwardPrimerSequence.ReadOnly = true;
			this.lblFinalForwardPrimerSequence.Size = new System.Drawing.Size(220, 20);
			this.lblFinalForwardPrimerSequence.TabIndex = 2;
			this.lblFinalForwardPrimerSequence.Text = "";
			// 
			// lblFinalForwardPrimerLength
			// 
			this.lblFinalForwardPrimerLength.Location = new System.Drawing.Point(336, 25);
			this.lblFinalForwardPrimerLength.Name = "lblFinalForwardPrimerLength";
			this.lblFinalForwardPrimerLength.Size = new System.Drawing.Size(48, 16);
			this.lblFinalForwardPrimerLength.TabIndex = 3;
			// 
			// lblFinalForwardPrimerPosition
			// 
			this.lblFinalForwardPrimerPosition.Location = new System.Drawing.Point(388, 25);
			this.lblFinalForwardPrimerPosition.Name = "lblFinalForwardPrimerPosition";
			this.lblFinalForwardPrimerPosition.Size = new System.Drawing.Size(52, 16);
			this.lblFinalForwardPrimerPosition.TabIndex = 4;
			// 
			// lblFinalForwardPrimerTm
			// 
			this.lblFinalForwardPrimerTm.Location = new System.Drawing.Point(444, 25);
			this.lblFinalForwardPrimerTm.Name = "lblFinalForwardPrimerTm";
			this.lblFinalForwardPrimerTm.Size = new System.Drawing.Size(40, 16);
			this.lblFinalForwardPrimerTm.TabIndex = 5;
			// 
			// lblFinalForwardPrimerGC
			// 
			this.lblFinalForwardPrimerGC.Location = new System.Drawing.Point(488, 25);
			this.lblFinalForwardPrimerGC.Name = "lblFinalForwardPrimerGC";
			this.lblFinalForwardPrimerGC.Size = new System.Drawing.Size(40, 16);
			this.lblFinalForwardPrimerGC.TabIndex = 6;
			// 
			// txtFinalForwardPrimerComment
			// 
			this.txtFinalForwardPrimerComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFinalForwardPrimerComment.Enabled = false;
			this.txtFinalForwardPrimerComment.Location = new System.Drawing.Point(532, 22);
			this.txtFinalForwardPrimerComment.Name = "txtFinalForwardPrimerComment";
			this.txtFinalForwardPrimerComment.Size = new System.Drawing.Size(184, 20);
			this.txtFinalForwardPrimerComment.TabIndex = 7;
			this.txtFinalForwardPrimerComment.Text = "";
			// 
			// picReversePrimer
			// 
			this.picReversePrimer.Location = new System.Drawing.Point(92, 50);
			this.picReversePrimer.Name = "picReversePrimer";
			this.picReversePrimer.Size = new System.Drawing.Size(15, 11);
			this.picReversePrimer.TabIndex = 8;
			this.picReversePrimer.TabStop = false;
			// 
			// lblFinalReversePrimerSequence
			// 
			this.lblFinalReversePrimerSequence.Location = new System.Drawing.Point(112, 46);
			this.lblFinalReversePrimerSequence.Name = "lblFinalReversePrimerSequence";
			this.lblFinalReversePrimerSequence.ReadOnly = true;
			this.lblFinalReversePrimerSequence.Size = new System.Drawing.Size(220, 20);
			this.lblFinalReversePrimerSequence.TabIndex = 9;
			this.lblFinalReversePrimerSequence.Text = "";
			// 
			// lblFinalReversePrimerLength
			// 
			this.lblFinalReversePrimerLength.Location = new System.Drawing.Point(336, 49);
			this.lblFinalReversePrimerLength.Name = "lblFinalReversePrimerLength";
			this.lblFinalReversePrimerLength.Size = new System.Drawing.Size(48, 16);
			this.lblFinalReversePrimerLength.TabIndex = 10;
			// 
			// lblFinalReversePrimerPosition
			// 
			this.lblFinalReversePrimerPosition.Location = new System.Drawing.Point(388, 49);
			this.lblFinalReversePrimerPosition.Name = "lblFinalReversePrimerPosition";
			this.lblFinalReversePrimerPosition.Size = new System.Drawing.Size(52, 16);
			this.lblFinalReversePrimerPosition.TabIndex = 11;
			// 
			// lblFinalReversePrimerTm
			// 
			this.lblFinalReversePrimerTm.Location = new System.Drawing.Point(444, 49);
			this.lblFinalReversePrimerTm.Name = "lblFinalReversePrimerTm";
			this.lblFinalReversePrimerTm.Size = new System.Drawing.Size(40, 16);
			this.lblFinalReversePrimerTm.TabIndex = 12;
			// 
			// lblFinalReversePrimerGC
			// 
			this.lblFinalReversePrimerGC.Location = new System.Drawing.Point(488, 49);
			this.lblFinalReversePrimerGC.Name = "lblFinalReversePrimerGC";
			this.lblFinalReversePrimerGC.Size = new System.Drawing.Size(40, 16);
			this.lblFinalReversePrimerGC.TabIndex = 13;
			// 
			// txtFinalReversePrimerComment
			// 
			this.txtFinalReversePrimerComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFinalReversePrimerComment.Enabled = false;
			this.txtFinalReversePrimerComment.Location = new System.Drawing.Point(532, 46);
			this.txtFinalReversePrimerComment.Name = "txtFinalReversePrimerComment";
			this.txtFinalReversePrimerComment.Size = new System.Drawing.Size(184, 20);
			this.txtFinalReversePrimerComment.TabIndex = 14;
			this.txtFinalReversePrimerComment.Text = "";
			// 
			// picSequencingPrimer
			// 
			this.picSequencingPrimer.Location = new System.Drawing.Point(92, 74);
			this.picSequencingPrimer.Name = "picSequencingPrimer";
			this.picSequencingPrimer.Size = new System.Drawing.Size(15, 11);
			this.picSequencingPrimer.TabIndex = 15;
			this.picSequencingPrimer.TabStop = false;
			// 
			// lblFinalSequencingPrimerSequence
			// 
			this.lblFinalSequencingPrimerSequence.Location = new System.Drawing.Point(112, 70);
			this.lblFinalSequencingPrimerSequence.Name = "lblFinalSequencingPrimerSequence";
			this.lblFinalSequencingPrimerSequence.ReadOnly = true;
			this.lblFinalSequencingPrimerSequence.Size = new System.Drawing.Size(220, 20);
			this.lblFinalSequencingPrimerSequence.TabIndex = 16;
			this.lblFinalSequencingPrimerSequence.Text = "";
			// 
			// lblFinalSequencingPrimerLength
			// 
			this.lblFinalSequencingPrimerLength.Location = new System.Drawing.Point(336, 73);
			this.lblFinalSequencingPrimerLength.Name = "lblFinalSequencingPrimerLength";
			this.lblFinalSequencingPrimerLength.Size = new System.Drawing.Size(48, 16);
			this.lblFinalSequencingPrimerLength.TabIndex = 17;
			// 
			// lblFinalSequencingPrimerPosition
			// 
			this.lblFinalSequencingPrimerPosition.Location = new System.Drawing.Point(388, 73);
			this.lblFinalSequencingPrimerPosition.Name = "lblFinalSequencingPrimerPosition";
			this.lblFinalSequencingPrimerPosition.Size = new System.Drawing.Size(52, 16);
			this.lblFinalSequencingPrimerPosition.TabIndex = 18;
			// 
			// lblFinalSequencingPrimerTm
			// 
			this.lblFinalSequencingPrimerTm.Location = new System.Drawing.Point(444, 73);
			this.lblFinalSequencingPrimerTm.Name = "lblFinalSequencingPrimerTm";
			this.lblFinalSequencingPrimerTm.Size = new System.Drawing.Size(40, 16);
			this.lblFinalSequencingPrimerTm.TabIndex = 19;
			// 
			// lblFinalSequencingPrimerGC
			// 
			this.lblFinalSequencingPrimerGC.Location = new System.Drawing.Point(488, 73);
			this.lblFinalSequencingPrimerGC.Name = "lblFinalSequencingPrimerGC";
			this.lblFinalSequencingPrimerGC.Size = new System.Drawing.Size(40, 16);
			this.lblFinalSequencingPrimerGC.TabIndex = 20;
			// 
			// txtFinalSequencingPrimerComment
			// 
			this.txtFinalSequencingPrimerComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFinalSequencingPrimerComment.Enabled = false;
			this.txtFinalSequencingPrimerComment.Location = new System.Drawing.Point(532, 70);
			this.txtFinalSequencingPrimerComment.Name = "txtFinalSequencingPrimerComment";
			this.txtFinalSequencingPrimerComment.Size = new System.Drawing.Size(184, 20);
			this.txtFinalSequencingPrimerComment.TabIndex = 21;
			this.txtFinalSequencingPrimerComment.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(4, 97);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 16);
			this.label4.TabIndex = 22;
			this.label4.Text = "Sequence to analyze:";
			// 
			// lblS2A
			// 
			this.lblS2A.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblS2A.Location = new System.Drawing.Point(112, 94);
			this.lblS2A.Name = "lblS2A";
			this.lblS2A.ReadOnly = true;
			this.lblS2A.Size = new System.Drawing.Size(604, 20);
			this.lblS2A.TabIndex = 23;
			this.lblS2A.Text = "";
			// 
			// sbPCRPrimers
			// 
			this.sbPCRPrimers.Location = new System.Drawing.Point(0, 538);
			this.sbPCRPrimers.Name = "sbPCRPrimers";
			this.sbPCRPrimers.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							 this.sbpProgress,
																							 this.sbpErrorText,
																							 this.sbpBasePosition});
			this.sbPCRPrimers.ShowPanels = true;
			this.sbPCRPrimers.Size = new System.Drawing.Size(728, 22);
			this.sbPCRPrimers.TabIndex = 5;
			// 
			// sbpProgress
			// 
			this.sbpProgress.Width = 120;
			// 
			// sbpErrorText
			// 
			this.sbpErrorText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpErrorText.ToolTipText = "Analysis progress";
			this.sbpErrorText.Width = 492;
			// 
			// sbpBasePosition
			// 
			this.sbpBasePosition.Width = 100;
			// 
			// pbAnalysis
			// 
			this.pbAnalysis.Location = new System.Drawing.Point(2, 2);
			this.pbAnalysis.Name = "pbAnalysis";
			this.pbAnalysis.Size = new System.Drawing.Size(120, 16);
			this.pbAnalysis.TabIndex = 0;
			// 
			// AssayWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(728, 560);
			this.Controls.Add(this.plPolymorphism);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.sbPCRPrimers);
			this.Controls.Add(this.pnlFind);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlWizard);
			this.Name = "AssayWindow";
			this.Text = "Assay";
			this.Enter += new System.EventHandler(this.AssayWindow_Enter);
			this.pnlWizard.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.pnlFind.ResumeLayout(false);
			this.plPolymorphism.ResumeLayout(false);
			this.tcSequence.ResumeLayout(false);
			this.tpTextEdit.ResumeLayout(false);
			this.tpSequence.ResumeLayout(false);
			this.tpNotes.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.wbInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpErrorText)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpBasePosition)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
