using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Security.Permissions;
using System.Resources;
using System.Windows.Forms;
using System.Xml.XPath;

using FrameworkAssayDesign;

using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.Gui.Controls;

namespace GUIAssayDesign
{
	/// <summary>
	/// Description: Main window for the Assay design application.
	/// 
	/// Function: Create pre-defined assay design, Edit pre-defined assay design, Show design results as a view
	/// Show Primer List(sorted and/or filtered), View selected primer details as a view.
	/// </summary>
	public partial class MainWindow : System.Windows.Forms.Form
	{
		#region Windows forms

		// Common variables
		private const int SEQUENCE_POSITION_OFFSET = 50;
		/// <summary>
		/// Integer division gives 2147483647 / 100000 = 21474.
		/// </summary>
		private const int MAX_LENGTH = System.Int32.MaxValue/100000;
		private const string PCR_PRIMER_STATUS = "PCR";
		private const string MARKED_STATUS = "Marked";
		private const string ARROW_STATUS = "Arrow";
		/// <summary>
		/// Starts null, meaning nothing has been copied yet.
		/// </summary>
		private string PrimerToCopy=null;
		/// <summary>
		/// Static so InitializeComponent can use it as the form caption. The static value is set
		/// before any instance is constructed.
		/// </summary>
		private static string POPUPCAPTION="Norlaro Assay Design";

		/// <summary>
		/// Owns the image lists and the tooltip created with it. Disposing this container releases
		/// them together.
		/// </summary>
		private System.ComponentModel.IContainer components;

		// Windows items for Menu
		private System.Windows.Forms.MenuItem mnFile;
		private System.Windows.Forms.MenuItem mnNewAssay;
		private System.Windows.Forms.MenuItem mnOpenAssay;
		private System.Windows.Forms.MenuItem mnSaveProject;
		private System.Windows.Forms.MenuItem mnSaveProjectAs;
		private System.Windows.Forms.MenuItem mnCloseProject;
		private System.Windows.Forms.MenuItem mnSaveAssay;
		private System.Windows.Forms.MenuItem mnSaveAssayAs;
		private System.Windows.Forms.MenuItem mnCloseAssay;
		private System.Windows.Forms.MenuItem mnCloseAll;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem mnImportSequence;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem mnDefaultSettings;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem mnExit;
		private System.Windows.Forms.MenuItem mnAssay;
		private System.Windows.Forms.MenuItem mnRunComplete;
		private System.Windows.Forms.MenuItem mnStopAnalysis;
		private System.Windows.Forms.MenuItem mnViewReport;
		private System.Windows.Forms.MenuItem mnSetupBatch;
		private System.Windows.Forms.MenuItem mnRunBatch;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem mnView;
		private System.Windows.Forms.MenuItem mnFreeEnergy;
		private System.Windows.Forms.MenuItem mnMeltingTemp;
		private System.Windows.Forms.MenuItem mnViewRegions;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem mnPCRRegions;
		private System.Windows.Forms.MenuItem mnSetForwardPCRRegion;
		private System.Windows.Forms.MenuItem mnSetReversePCRRegion;
		private System.Windows.Forms.MenuItem mnClearPCRRegion;
		private System.Windows.Forms.MenuItem mnTargetRegion;
		private System.Windows.Forms.MenuItem mnSetTargetRegion;
		private System.Windows.Forms.MenuItem mnClearTargetRegion;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnSetPCRPrimer;
		private System.Windows.Forms.MenuItem mnBiotinPCRPrimer;
		private System.Windows.Forms.MenuItem mnNoBiotinPCRPrimer;
		private System.Windows.Forms.MenuItem mnSetSeqPrimer;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnAlignPosition;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem mnZoomIn;
		private System.Windows.Forms.MenuItem mnZoomOut;
		private System.Windows.Forms.MenuItem mnProject;
		private System.Windows.Forms.MenuItem mnAddAssay;
		private System.Windows.Forms.MenuItem mnAddNewAssay;
		private System.Windows.Forms.MenuItem mnAddExistingAssay;
		private System.Windows.Forms.MenuItem mnRemoveAssay;
		private System.Windows.Forms.MenuItem mnProjectSettings;
		private System.Windows.Forms.MenuItem mnHelp;
		private System.Windows.Forms.MenuItem mnShowHelp;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem mnShowAbout;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnEdit;
		private System.Windows.Forms.MenuItem mnCut;
		private System.Windows.Forms.MenuItem mnCopy;
		private System.Windows.Forms.MenuItem mnPaste;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mnSelectAll;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem mnuFind;
		private System.Windows.Forms.MenuItem mnWindows;
		private System.Windows.Forms.MenuItem mnViewOverview;

		// Windows item for polymorphism setup panel
		private System.Windows.Forms.Panel pnlTools;
		private System.Windows.Forms.ImageList imlIcons;
		private System.Windows.Forms.Label lblRemove;
		private System.Windows.Forms.Splitter splitter1;
		private Telvonix.Gui.Controls.NorlaroClickableLabel lblTarget;
		private System.Windows.Forms.Label lblSaveToList;
		private System.Windows.Forms.Label lbCount;
		private System.Windows.Forms.Label lblLast;
		private System.Windows.Forms.Label lblNext;
		private System.Windows.Forms.Label lblFirst;
		private System.Windows.Forms.Label lblPrevious;
		private System.Windows.Forms.StatusBar sbPolymorphisms;
		private System.Windows.Forms.StatusBarPanel sbpNavigate;
		private System.Windows.Forms.StatusBarPanel sbpAdd;
		private System.Windows.Forms.StatusBarPanel sbpSaveToList;
		private System.Windows.Forms.StatusBarPanel sbpRemove;
		private System.Windows.Forms.TextBox tbType;
		private System.Windows.Forms.Panel pnlPolymorphismLabel;
		private System.Windows.Forms.Label lblPolymorphismsSetup;
		private System.Windows.Forms.Label lbType;
		private System.Windows.Forms.ComboBox cbAlleles;
		private System.Windows.Forms.TextBox tbVariation;
		private System.Windows.Forms.TextBox tbPosition;
		private System.Windows.Forms.Label lblAlleles;
		private System.Windows.Forms.Label lblVariation;
		private System.Windows.Forms.Label lbPosition;
		/// <summary>
		/// Names are capped at 15 characters by the textbox.
		/// </summary>
		private System.Windows.Forms.TextBox tbPolyName;
		private System.Windows.Forms.Label lblName;
		/// <summary>
		/// The first, previous, next and last labels use indices 1, 3, 5 and 7 of this 7x7 list.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel pnlPolymorphismsSetup;
		/// <summary>
		/// Images are 15x7, the same size as the forward and reverse PCR picture boxes.
		/// </summary>
		private System.Windows.Forms.ImageList imlLargePCRArrows;
		/// <summary>
		/// Images are 15x11, the same size as the sequencing-primer picture box.
		/// </summary>
		private System.Windows.Forms.ImageList imlLargeSequenceArrows;
		private System.Windows.Forms.ImageList imlArrows;
        private System.Windows.Forms.ImageList imlWarnings;		

		// Windows items for Assay analysis report panel
		private System.Windows.Forms.StatusBarPanel sbpProgress;
		private System.Windows.Forms.StatusBarPanel sbpAnalyze;
		private System.Windows.Forms.StatusBarPanel sbpSave;
		private System.Windows.Forms.StatusBarPanel sbpDelete;
		private System.Windows.Forms.Panel pnlAnalysisResults;
        private System.Windows.Forms.CheckBox cbUniqueSeqPrimer;
		private PrimerListPanel plPCRandSeqPrimersList;
		/// <summary>
		/// Entries are added in a fixed order, so each sort option's position in the list sets its
		/// index.
		/// </summary>
		private System.Windows.Forms.ComboBox cboSortOrder;
		private System.Windows.Forms.Panel plSelectedItem;
		private System.Windows.Forms.Panel pnlResultLabel;
		private System.Windows.Forms.Label lblCompleteScore;
		private System.Windows.Forms.Label lblCompleteIndex;
		private System.Windows.Forms.Label lblResultLabel;
		private System.Windows.Forms.Panel pnlPrimerSetSymbols;
		private System.Windows.Forms.Label lblReversePCRPrimerId;
		private System.Windows.Forms.Label lblSequencePrimerId;
		private System.Windows.Forms.Label lblForwardPCRPrimerId;
		private System.Windows.Forms.PictureBox pbCompleteSequencePrimer;
		private System.Windows.Forms.PictureBox pbCompleteReversePCRPrimer;
		private System.Windows.Forms.PictureBox pbCompleteForwardPCRPrimer;
		private System.Windows.Forms.TextBox tbCompleteForwardPCRPrimer;
		private System.Windows.Forms.TextBox tbCompleteReversePCRPrimer;
		private System.Windows.Forms.TextBox tbCompleteSequencePrimer;
		/// <summary>
		/// Starts unchecked. The reverse lock starts checked, so the three locks do not share a
		/// default.
		/// </summary>
		private Telvonix.Gui.Controls.NorlaroCheckbox pcbCompleteLockPCRPrimerF;
		private Telvonix.Gui.Controls.NorlaroCheckbox pcbCompleteLockPCRPrimerR;
		private Telvonix.Gui.Controls.NorlaroCheckbox pcbCompleteLockSequencePrimer;
		private Telvonix.Gui.Controls.NorlaroClickableLabel lblFinal;
		private Telvonix.Gui.Controls.NorlaroClickableLabel lblDetails;

		/// <summary>
		/// The save, final, details and save-polymorphism labels pick their icons from this list by
		/// ImageIndex 2, 3, 4 and 5. Reordering the images changes which icon each label shows.
		/// </summary>
		private System.Windows.Forms.ImageList iml12by12;
		private Panel panel1;
		private SequenceOverview sequenceOverview;
		private NorlaroClickableLabel lblSave;
		private NorlaroClickableLabel lblNew;
		private ContextMenu ctmPrimers;
		private MenuItem menuItem2;
		private MenuItem menuItem14;
		private MenuItem menuItem15;
		private MenuItem menuItem16;
		private NorlaroClickableLabel lblBio;
		private ToolTip ttGeneric;
		#endregion 

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds every control and wires its handlers. Layout is suspended on each container, and
		/// BeginInit is called on each status-bar panel, so nothing re-lays out or applies panel
		/// settings halfway through. The ResumeLayout and EndInit calls at the end must stay paired
		/// with these. The splitter is added to the form before pnlTools. Docking takes the
		/// later-added control first, so pnlTools takes the right edge (x 736) and the splitter
		/// sits just left of it (x 734). Swapping the two Add calls swaps their places. Inside
		/// pnlTools, panel1 docks top and the polymorphism panel docks bottom. The results panel is
		/// only anchored, from y 100 to 576, so it fills the gap when the window is resized. Both
		/// the form and lblTarget route Click to OnClickSetTargetRegion. The form has KeyPreview
		/// on, so it sees keystrokes before the focused control does. mnWindows has MdiList set, so
		/// open MDI children are listed under that menu.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainWindow));
			this.mnFile = new System.Windows.Forms.MenuItem();
			this.mnNewAssay = new System.Windows.Forms.MenuItem();
			this.mnOpenAssay = new System.Windows.Forms.MenuItem();
			this.mnSaveProject = new System.Windows.Forms.MenuItem();
			this.mnSaveProjectAs = new System.Windows.Forms.MenuItem();
			this.mnCloseProject = new System.Windows.Forms.MenuItem();
			this.mnSaveAssay = new System.Windows.Forms.MenuItem();
			this.mnSaveAssayAs = new System.Windows.Forms.MenuItem();
			this.mnCloseAssay = new System.Windows.Forms.MenuItem();
			this.mnCloseAll = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.mnImportSequence = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnDefaultSettings = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.mnExit = new System.Windows.Forms.MenuItem();
			this.mnAssay = new System.Windows.Forms.MenuItem();
			this.mnRunComplete = new System.Windows.Forms.MenuItem();
			this.mnStopAnalysis = new System.Windows.Forms.MenuItem();
			this.mnViewReport = new System.Windows.Forms.MenuItem();
			this.mnSetupBatch = new System.Windows.Forms.MenuItem();
			this.mnRunBatch = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.mnView = new System.Windows.Forms.MenuItem();
			this.mnFreeEnergy = new System.Windows.Forms.MenuItem();
			this.mnMeltingTemp = new System.Windows.Forms.MenuItem();
			this.mnViewRegions = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.mnPCRRegions = new System.Windows.Forms.MenuItem();
			this.mnSetForwardPCRRegion = new System.Windows.Forms.MenuItem();
			this.mnSetReversePCRRegion = new System.Windows.Forms.MenuItem();
			this.mnClearPCRRegion = new System.Windows.Forms.MenuItem();
			this.mnTargetRegion = new System.Windows.Forms.MenuItem();
			this.mnSetTargetRegion = new System.Windows.Forms.MenuItem();
			this.mnClearTargetRegion = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mnSetPCRPrimer = new System.Windows.Forms.MenuItem();
			this.mnBiotinPCRPrimer = new System.Windows.Forms.MenuItem();
			this.mnNoBiotinPCRPrimer = new System.Windows.Forms.MenuItem();
			this.mnSetSeqPrimer = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnAlignPosition = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.mnZoomIn = new System.Windows.Forms.MenuItem();
			this.mnZoomOut = new System.Windows.Forms.MenuItem();
			this.mnProject = new System.Windows.Forms.MenuItem();
			this.mnAddAssay = new System.Windows.Forms.MenuItem();
			this.mnAddNewAssay = new System.Windows.Forms.MenuItem();
			this.mnAddExistingAssay = new System.Windows.Forms.MenuItem();
			this.mnRemoveAssay = new System.Windows.Forms.MenuItem();
			this.mnProjectSettings = new System.Windows.Forms.MenuItem();
			this.mnHelp = new System.Windows.Forms.MenuItem();
			this.mnShowHelp = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mnShowAbout = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnEdit = new System.Windows.Forms.MenuItem();
			this.mnCut = new System.Windows.Forms.MenuItem();
			this.mnCopy = new System.Windows.Forms.MenuItem();
			this.mnPaste = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mnSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.mnuFind = new System.Windows.Forms.MenuItem();
			this.mnWindows = new System.Windows.Forms.MenuItem();
			this.mnViewOverview = new System.Windows.Forms.MenuItem();
			this.pnlTools = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.sequenceOverview = new Telvonix.Gui.Controls.SequenceOverview();
			this.pnlAnalysisResults = new System.Windows.Forms.Panel();
			this.lblBio = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.lblNew = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.lblSave = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.iml12by12 = new System.Windows.Forms.ImageList(this.components);
			this.cbUniqueSeqPrimer = new System.Windows.Forms.CheckBox();
			this.plPCRandSeqPrimersList = new PrimerListPanel();
			this.cboSortOrder = new System.Windows.Forms.ComboBox();
			this.plSelectedItem = new System.Windows.Forms.Panel();
			this.pnlResultLabel = new System.Windows.Forms.Panel();
			this.lblCompleteScore = new System.Windows.Forms.Label();
			this.lblCompleteIndex = new System.Windows.Forms.Label();
			this.lblResultLabel = new System.Windows.Forms.Label();
			this.pnlPrimerSetSymbols = new System.Windows.Forms.Panel();
			this.lblReversePCRPrimerId = new System.Windows.Forms.Label();
			this.lblSequencePrimerId = new System.Windows.Forms.Label();
			this.lblForwardPCRPrimerId = new System.Windows.Forms.Label();
			this.pbCompleteSequencePrimer = new System.Windows.Forms.PictureBox();
			this.pbCompleteReversePCRPrimer = new System.Windows.Forms.PictureBox();
			this.pbCompleteForwardPCRPrimer = new System.Windows.Forms.PictureBox();
			this.tbCompleteForwardPCRPrimer = new System.Windows.Forms.TextBox();
			this.ctmPrimers = new System.Windows.Forms.ContextMenu();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.tbCompleteReversePCRPrimer = new System.Windows.Forms.TextBox();
			this.tbCompleteSequencePrimer = new System.Windows.Forms.TextBox();
			this.pcbCompleteLockPCRPrimerF = new Telvonix.Gui.Controls.NorlaroCheckbox();
			this.pcbCompleteLockPCRPrimerR = new Telvonix.Gui.Controls.NorlaroCheckbox();
			this.pcbCompleteLockSequencePrimer = new Telvonix.Gui.Controls.NorlaroCheckbox();
			this.lblFinal = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.lblDetails = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.pnlPolymorphismsSetup = new System.Windows.Forms.Panel();
			this.lblTarget = new Telvonix.Gui.Controls.NorlaroClickableLabel();
			this.tbType = new System.Windows.Forms.TextBox();
			this.lblSaveToList = new System.Windows.Forms.Label();
			this.pnlPolymorphismLabel = new System.Windows.Forms.Panel();
			this.lblPolymorphismsSetup = new System.Windows.Forms.Label();
			this.lbType = new System.Windows.Forms.Label();
			this.cbAlleles = new System.Windows.Forms.ComboBox();
			this.tbVariation = new System.Windows.Forms.TextBox();
			this.tbPosition = new System.Windows.Forms.TextBox();
			this.lblAlleles = new System.Windows.Forms.Label();
			this.lblVariation = new System.Windows.Forms.Label();
			this.lbPosition = new System.Windows.Forms.Label();
			this.tbPolyName = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.lbCount = new System.Windows.Forms.Label();
			this.lblPrevious = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lblNext = new System.Windows.Forms.Label();
			this.lblRemove = new System.Windows.Forms.Label();
			this.imlIcons = new System.Windows.Forms.ImageList(this.components);
			this.lblFirst = new System.Windows.Forms.Label();
			this.lblLast = new System.Windows.Forms.Label();
			this.sbPolymorphisms = new System.Windows.Forms.StatusBar();
			this.sbpNavigate = new System.Windows.Forms.StatusBarPanel();
			this.sbpAdd = new System.Windows.Forms.StatusBarPanel();
			this.sbpSaveToList = new System.Windows.Forms.StatusBarPanel();
			this.sbpRemove = new System.Windows.Forms.StatusBarPanel();
			this.imlLargePCRArrows = new System.Windows.Forms.ImageList(this.components);
			this.imlLargeSequenceArrows = new System.Windows.Forms.ImageList(this.components);
			this.imlArrows = new System.Windows.Forms.ImageList(this.components);
			this.imlWarnings = new System.Windows.Forms.ImageList(this.components);
			this.sbpProgress = new System.Windows.Forms.StatusBarPanel();
			this.sbpAnalyze = new System.Windows.Forms.StatusBarPanel();
			this.sbpSave = new System.Windows.Forms.StatusBarPanel();
			this.sbpDelete = new System.Windows.Forms.StatusBarPanel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ttGeneric = new System.Windows.Forms.ToolTip(this.components);
			this.pnlTools.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pnlAnalysisResults.SuspendLayout();
			this.plSelectedItem.SuspendLayout();
			this.pnlResultLabel.SuspendLayout();
			this.pnlPrimerSetSymbols.SuspendLayout();
			this.pnlPolymorphismsSetup.SuspendLayout();
			this.pnlPolymorphismLabel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sbpNavigate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAdd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSaveToList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpRemove)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAnalyze)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSave)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpDelete)).BeginInit();
			this.SuspendLayout();
			// 
			// mnFile
			// 
			this.mnFile.Index = 0;
			this.mnFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.mnNewAssay,
																				   this.mnOpenAssay,
																				   this.mnSaveProject,
																				   this.mnSaveProjectAs,
																				   this.mnCloseProject,
																				   this.mnSaveAssay,
																				   this.mnSaveAssayAs,
																				   this.mnCloseAssay,
																				   this.mnCloseAll,
																				   this.menuItem8,
																				   this.mnImportSequence,
																				   this.menuItem4,
																				   this.mnDefaultSettings,
																				   this.menuItem12,
																				   this.mnExit});
			this.mnFile.Text = "&File";
			// 
			// mnNewAssay
			// 
			this.mnNewAssay.Index = 0;
			this.mnNewAssay.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.mnNewAssay.Text = "&New";
			// 
			// mnOpenAssay
			// 
			this.mnOpenAssay.Index = 1;
			this.mnOpenAssay.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.mnOpenAssay.Text = "&Open";
			// 
			// mnSaveProject
			// 
			this.mnSaveProject.Enabled = false;
			this.mnSaveProject.Index = 2;
			this.mnSaveProject.Text = "Save project";
			this.mnSaveProject.Visible = false;
			// 
			// mnSaveProjectAs
			// 
			this.mnSaveProjectAs.Enabled = false;
			this.mnSaveProjectAs.Index = 3;
			this.mnSaveProjectAs.Text = "Save project as";
			this.mnSaveProjectAs.Visible = false;
			// 
			// mnCloseProject
			// 
			this.mnCloseProject.Enabled = false;
			this.mnCloseProject.Index = 4;
			this.mnCloseProject.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.mnCloseProject.Text = "Close project";
			this.mnCloseProject.Visible = false;
			// 
			// mnSaveAssay
			// 
			this.mnSaveAssay.Enabled = false;
			this.mnSaveAssay.Index = 5;
			this.mnSaveAssay.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.mnSaveAssay.Text = "&Save";
			// 
			// mnSaveAssayAs
			// 
			this.mnSaveAssayAs.Enabled = false;
			this.mnSaveAssayAs.Index = 6;
			this.mnSaveAssayAs.Text = "S&ave As...";
			// 
			// mnCloseAssay
			// 
			this.mnCloseAssay.Enabled = false;
			this.mnCloseAssay.Index = 7;
			this.mnCloseAssay.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
			this.mnCloseAssay.Text = "&Close";
			// 
			// mnCloseAll
			// 
			this.mnCloseAll.Index = 8;
			this.mnCloseAll.Text = "C&lose All";
			this.mnCloseAll.Click += new System.EventHandler(this.OnCloseAllAssays);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 9;
			this.menuItem8.Text = "-";
			// 
			// mnImportSequence
			// 
			this.mnImportSequence.Index = 10;
			this.mnImportSequence.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
			this.mnImportSequence.Text = "&Import Sequences...";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 11;
			this.menuItem4.Text = "-";
			// 
			// mnDefaultSettings
			// 
			this.mnDefaultSettings.Index = 12;
			this.mnDefaultSettings.Text = "&Default Settings...";
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 13;
			this.menuItem12.Text = "-";
			// 
			// mnExit
			// 
			this.mnExit.Index = 14;
			this.mnExit.Text = "E&xit";
			// 
			// mnAssay
			// 
			this.mnAssay.Enabled = false;
			this.mnAssay.Index = 2;
			this.mnAssay.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnRunComplete,
																					this.mnStopAnalysis,
																					this.mnViewReport,
																					this.mnSetupBatch,
																					this.mnRunBatch,
																					this.menuItem11,
																					this.mnView,
																					this.menuItem10,
																					this.mnPCRRegions,
																					this.mnTargetRegion,
																					this.menuItem3,
																					this.mnSetPCRPrimer,
																					this.mnSetSeqPrimer,
																					this.menuItem1,
																					this.mnAlignPosition,
																					this.menuItem7,
																					this.mnZoomIn,
																					this.mnZoomOut});
			this.mnAssay.Text = "&Assay";
			// 
			// mnRunComplete
			// 
			this.mnRunComplete.Index = 0;
			this.mnRunComplete.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.mnRunComplete.Text = "&Run Assay Design";
			// 
			// mnStopAnalysis
			// 
			this.mnStopAnalysis.Index = 1;
			this.mnStopAnalysis.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
			this.mnStopAnalysis.Text = "&Stop Analysis";
			// 
			// mnViewReport
			// 
			this.mnViewReport.Index = 2;
			this.mnViewReport.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this.mnViewReport.Text = "Vie&w Report...";
			// 
			// mnSetupBatch
			// 
			this.mnSetupBatch.Index = 3;
			this.mnSetupBatch.Text = "Set&up Batch Assay Design";
			this.mnSetupBatch.Click += new System.EventHandler(this.mnSetupBatch_Click);
			// 
			// mnRunBatch
			// 
			this.mnRunBatch.Index = 4;
			this.mnRunBatch.Text = "Run &Batch Assay Design";
			this.mnRunBatch.Click += new System.EventHandler(this.OnRunBatch);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 5;
			this.menuItem11.Text = "-";
			// 
			// mnView
			// 
			this.mnView.Index = 6;
			this.mnView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.mnFreeEnergy,
																				   this.mnMeltingTemp,
																				   this.mnViewRegions});
			this.mnView.Text = "&View";
			// 
			// mnFreeEnergy
			// 
			this.mnFreeEnergy.Checked = true;
			this.mnFreeEnergy.Index = 0;
			this.mnFreeEnergy.Text = "&Gibbs Free Energy Graph";
			// 
			// mnMeltingTemp
			// 
			this.mnMeltingTemp.Checked = true;
			this.mnMeltingTemp.Index = 1;
			this.mnMeltingTemp.Text = "&Melting Temperature Graph";
			// 
			// mnViewRegions
			// 
			this.mnViewRegions.Enabled = false;
			this.mnViewRegions.Index = 2;
			this.mnViewRegions.Text = "PCR Regions";
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 7;
			this.menuItem10.Text = "-";
			// 
			// mnPCRRegions
			// 
			this.mnPCRRegions.Enabled = false;
			this.mnPCRRegions.Index = 8;
			this.mnPCRRegions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.mnSetForwardPCRRegion,
																						 this.mnSetReversePCRRegion,
																						 this.mnClearPCRRegion});
			this.mnPCRRegions.Text = "&PCR Regions";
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
			// mnTargetRegion
			// 
			this.mnTargetRegion.Enabled = false;
			this.mnTargetRegion.Index = 9;
			this.mnTargetRegion.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.mnSetTargetRegion,
																						   this.mnClearTargetRegion});
			this.mnTargetRegion.Text = "&Target Region";
			// 
			// mnSetTargetRegion
			// 
			this.mnSetTargetRegion.Index = 0;
			this.mnSetTargetRegion.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.mnSetTargetRegion.Text = "Set &target region";
			// 
			// mnClearTargetRegion
			// 
			this.mnClearTargetRegion.Index = 1;
			this.mnClearTargetRegion.Text = "&Clear target region";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 10;
			this.menuItem3.Text = "-";
			// 
			// mnSetPCRPrimer
			// 
			this.mnSetPCRPrimer.Enabled = false;
			this.mnSetPCRPrimer.Index = 11;
			this.mnSetPCRPrimer.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.mnBiotinPCRPrimer,
																						   this.mnNoBiotinPCRPrimer});
			this.mnSetPCRPrimer.Text = "Set As P&CR Primer";
			// 
			// mnBiotinPCRPrimer
			// 
			this.mnBiotinPCRPrimer.Index = 0;
			this.mnBiotinPCRPrimer.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftB;
			this.mnBiotinPCRPrimer.Text = "&Biotinylated";
			// 
			// mnNoBiotinPCRPrimer
			// 
			this.mnNoBiotinPCRPrimer.Index = 1;
			this.mnNoBiotinPCRPrimer.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftN;
			this.mnNoBiotinPCRPrimer.Text = "&Not Biotinylated";
			// 
			// mnSetSeqPrimer
			// 
			this.mnSetSeqPrimer.Enabled = false;
			this.mnSetSeqPrimer.Index = 12;
			this.mnSetSeqPrimer.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
			this.mnSetSeqPrimer.Text = "Set As Se&quencing Primer";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 13;
			this.menuItem1.Text = "-";
			// 
			// mnAlignPosition
			// 
			this.mnAlignPosition.Index = 14;
			this.mnAlignPosition.Shortcut = System.Windows.Forms.Shortcut.CtrlIns;
			this.mnAlignPosition.Text = "&Align Position...";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 15;
			this.menuItem7.Text = "-";
			// 
			// mnZoomIn
			// 
			this.mnZoomIn.Index = 16;
			this.mnZoomIn.Shortcut = System.Windows.Forms.Shortcut.F8;
			this.mnZoomIn.Text = "Zoom &In";
			// 
			// mnZoomOut
			// 
			this.mnZoomOut.Index = 17;
			this.mnZoomOut.Shortcut = System.Windows.Forms.Shortcut.F7;
			this.mnZoomOut.Text = "Zoom &Out";
			// 
			// mnProject
			// 
			this.mnProject.Enabled = false;
			this.mnProject.Index = 3;
			this.mnProject.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnAddAssay,
																					  this.mnRemoveAssay,
																					  this.mnProjectSettings});
			this.mnProject.Text = "&Project";
			this.mnProject.Visible = false;
			// 
			// mnAddAssay
			// 
			this.mnAddAssay.Index = 0;
			this.mnAddAssay.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnAddNewAssay,
																					   this.mnAddExistingAssay});
			this.mnAddAssay.Text = "&Add assay";
			// 
			// mnAddNewAssay
			// 
			this.mnAddNewAssay.Index = 0;
			this.mnAddNewAssay.Text = "&New";
			// 
			// mnAddExistingAssay
			// 
			this.mnAddExistingAssay.Index = 1;
			this.mnAddExistingAssay.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.mnAddExistingAssay.Text = "&Existing";
			// 
			// mnRemoveAssay
			// 
			this.mnRemoveAssay.Index = 1;
			this.mnRemoveAssay.Text = "&Remove assay ";
			// 
			// mnProjectSettings
			// 
			this.mnProjectSettings.Index = 2;
			this.mnProjectSettings.Text = "&Settings";
			// 
			// mnHelp
			// 
			this.mnHelp.Index = 5;
			this.mnHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.mnShowHelp,
																				   this.menuItem5,
																				   this.mnShowAbout});
			this.mnHelp.Text = "&Help";
			// 
			// mnShowHelp
			// 
			this.mnShowHelp.Index = 0;
			this.mnShowHelp.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.mnShowHelp.Text = "Assay Design &help";
			this.mnShowHelp.Visible = false;
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.Text = "-";
			this.menuItem5.Visible = false;
			// 
			// mnShowAbout
			// 
			this.mnShowAbout.Index = 2;
			this.mnShowAbout.Text = "&About Assay Design";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnFile,
																					  this.mnEdit,
																					  this.mnAssay,
																					  this.mnProject,
																					  this.mnWindows,
																					  this.mnHelp});
			// 
			// mnEdit
			// 
			this.mnEdit.Index = 1;
			this.mnEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.mnCut,
																				   this.mnCopy,
																				   this.mnPaste,
																				   this.menuItem6,
																				   this.mnSelectAll,
																				   this.menuItem9,
																				   this.mnuFind});
			this.mnEdit.Text = "&Edit";
			// 
			// mnCut
			// 
			this.mnCut.Index = 0;
			this.mnCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.mnCut.Text = "Cu&t";
			// 
			// mnCopy
			// 
			this.mnCopy.Index = 1;
			this.mnCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.mnCopy.Text = "&Copy";
			// 
			// mnPaste
			// 
			this.mnPaste.Index = 2;
			this.mnPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.mnPaste.Text = "&Paste";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// mnSelectAll
			// 
			this.mnSelectAll.Index = 4;
			this.mnSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.mnSelectAll.Text = "Select &All";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 5;
			this.menuItem9.Text = "-";
			// 
			// mnuFind
			// 
			this.mnuFind.Index = 6;
			this.mnuFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.mnuFind.Text = "&Find";
			// 
			// mnWindows
			// 
			this.mnWindows.Index = 4;
			this.mnWindows.MdiList = true;
			this.mnWindows.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnViewOverview});
			this.mnWindows.Text = "&Windows";
			// 
			// mnViewOverview
			// 
			this.mnViewOverview.Index = 0;
			this.mnViewOverview.Shortcut = System.Windows.Forms.Shortcut.CtrlH;
			this.mnViewOverview.Text = "&Hide Results Panel";
			// 
			// pnlTools
			// 
			this.pnlTools.BackColor = System.Drawing.SystemColors.Control;
			this.pnlTools.Controls.Add(this.panel1);
			this.pnlTools.Controls.Add(this.pnlAnalysisResults);
			this.pnlTools.Controls.Add(this.pnlPolymorphismsSetup);
			this.pnlTools.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlTools.Location = new System.Drawing.Point(736, 0);
			this.pnlTools.Name = "pnlTools";
			this.pnlTools.Size = new System.Drawing.Size(280, 700);
			this.pnlTools.TabIndex = 1;
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.sequenceOverview);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(280, 104);
			this.panel1.TabIndex = 37;
			// 
			// sequenceOverview
			// 
			this.sequenceOverview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sequenceOverview.FirstVisibleCharacter = 0;
			this.sequenceOverview.Font = new System.Drawing.Font("Lucida Console", 8F);
			this.sequenceOverview.ForwardPCRPrimer = null;
			this.sequenceOverview.ForwardPCRRegion = null;
			this.sequenceOverview.Location = new System.Drawing.Point(0, 0);
			this.sequenceOverview.Name = "sequenceOverview";
			this.sequenceOverview.NumVisibleCharacters = 0;
			this.sequenceOverview.ReversePCRPrimer = null;
			this.sequenceOverview.ReversePCRRegion = null;
			this.sequenceOverview.SequencingPrimer = null;
			this.sequenceOverview.Size = new System.Drawing.Size(276, 100);
			this.sequenceOverview.TabIndex = 1;
			this.sequenceOverview.TargetLength = 0;
			this.sequenceOverview.TargetStart = 0;
			this.sequenceOverview.Template = null;
			// 
			// pnlAnalysisResults
			// 
			this.pnlAnalysisResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlAnalysisResults.Controls.Add(this.lblBio);
			this.pnlAnalysisResults.Controls.Add(this.lblNew);
			this.pnlAnalysisResults.Controls.Add(this.lblSave);
			this.pnlAnalysisResults.Controls.Add(this.cbUniqueSeqPrimer);
			this.pnlAnalysisResults.Controls.Add(this.plPCRandSeqPrimersList);
			this.pnlAnalysisResults.Controls.Add(this.cboSortOrder);
			this.pnlAnalysisResults.Controls.Add(this.plSelectedItem);
			this.pnlAnalysisResults.Controls.Add(this.lblFinal);
			this.pnlAnalysisResults.Controls.Add(this.lblDetails);
			this.pnlAnalysisResults.Location = new System.Drawing.Point(0, 100);
			this.pnlAnalysisResults.Name = "pnlAnalysisResults";
			this.pnlAnalysisResults.Size = new System.Drawing.Size(280, 476);
			this.pnlAnalysisResults.TabIndex = 36;
			// 
			// lblBio
			// 
			this.lblBio.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblBio.ActiveImage")));
			this.lblBio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblBio.BackColor = System.Drawing.SystemColors.Control;
			this.lblBio.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBio.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblBio.Image = ((System.Drawing.Image)(resources.GetObject("lblBio.Image")));
			this.lblBio.Location = new System.Drawing.Point(192, 109);
			this.lblBio.Name = "lblBio";
			this.lblBio.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblBio.PushedImage")));
			this.lblBio.Size = new System.Drawing.Size(16, 16);
			this.lblBio.TabIndex = 70;
			this.ttGeneric.SetToolTip(this.lblBio, "Set sequencing primer direction");
			// 
			// lblNew
			// 
			this.lblNew.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblNew.ActiveImage")));
			this.lblNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblNew.BackColor = System.Drawing.SystemColors.Control;
			this.lblNew.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblNew.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblNew.Image = ((System.Drawing.Image)(resources.GetObject("lblNew.Image")));
			this.lblNew.Location = new System.Drawing.Point(209, 109);
			this.lblNew.Name = "lblNew";
			this.lblNew.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblNew.PushedImage")));
			this.lblNew.Size = new System.Drawing.Size(16, 16);
			this.lblNew.TabIndex = 67;
			this.ttGeneric.SetToolTip(this.lblNew, "New primer set");
			// 
			// lblSave
			// 
			this.lblSave.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblSave.ActiveImage")));
			this.lblSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSave.BackColor = System.Drawing.SystemColors.Control;
			this.lblSave.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSave.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblSave.ImageIndex = 2;
			this.lblSave.ImageList = this.iml12by12;
			this.lblSave.Location = new System.Drawing.Point(226, 109);
			this.lblSave.Name = "lblSave";
			this.lblSave.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblSave.PushedImage")));
			this.lblSave.Size = new System.Drawing.Size(16, 16);
			this.lblSave.TabIndex = 64;
			this.ttGeneric.SetToolTip(this.lblSave, "Save candidate");
			// 
			// iml12by12
			// 
			this.iml12by12.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.iml12by12.ImageSize = new System.Drawing.Size(12, 12);
			this.iml12by12.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iml12by12.ImageStream")));
			this.iml12by12.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// cbUniqueSeqPrimer
			// 
			this.cbUniqueSeqPrimer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cbUniqueSeqPrimer.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
			this.cbUniqueSeqPrimer.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.cbUniqueSeqPrimer.Location = new System.Drawing.Point(8, 108);
			this.cbUniqueSeqPrimer.Name = "cbUniqueSeqPrimer";
			this.cbUniqueSeqPrimer.Size = new System.Drawing.Size(72, 27);
			this.cbUniqueSeqPrimer.TabIndex = 69;
			this.cbUniqueSeqPrimer.Text = "Unique seq.  primers";
			this.ttGeneric.SetToolTip(this.cbUniqueSeqPrimer, "Only unique sequencing primers in the list");
			this.cbUniqueSeqPrimer.CheckedChanged += new System.EventHandler(this.cbUniqueSeqPrimer_CheckedChanged);
			// 
			// plPCRandSeqPrimersList
			// 
			this.plPCRandSeqPrimersList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.plPCRandSeqPrimersList.AutoScroll = true;
			this.plPCRandSeqPrimersList.Available = true;
			this.plPCRandSeqPrimersList.BackColor = System.Drawing.SystemColors.Control;
			this.plPCRandSeqPrimersList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.plPCRandSeqPrimersList.FinalIndex = 0;
			this.plPCRandSeqPrimersList.Location = new System.Drawing.Point(0, 140);
			this.plPCRandSeqPrimersList.Name = "plPCRandSeqPrimersList";
			this.plPCRandSeqPrimersList.PrimerSets = null;
			this.plPCRandSeqPrimersList.SelectedIndex = 0;
			this.plPCRandSeqPrimersList.Size = new System.Drawing.Size(280, 335);
			this.plPCRandSeqPrimersList.TabIndex = 66;
			// 
			// cboSortOrder
			// 
			this.cboSortOrder.BackColor = System.Drawing.SystemColors.ControlLight;
			this.cboSortOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSortOrder.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cboSortOrder.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.cboSortOrder.Items.AddRange(new object[] {
															  "Primer set score",
															  "PCR score",
															  "Seq score",
															  "Seq position",
															  "Id"});
			this.cboSortOrder.Location = new System.Drawing.Point(80, 108);
			this.cboSortOrder.Name = "cboSortOrder";
			this.cboSortOrder.Size = new System.Drawing.Size(108, 20);
			this.cboSortOrder.TabIndex = 62;
			this.ttGeneric.SetToolTip(this.cboSortOrder, "Sort or filter primer sets");
			// 
			// plSelectedItem
			// 
			this.plSelectedItem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.plSelectedItem.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.plSelectedItem.Controls.Add(this.pnlResultLabel);
			this.plSelectedItem.Controls.Add(this.pnlPrimerSetSymbols);
			this.plSelectedItem.Controls.Add(this.tbCompleteForwardPCRPrimer);
			this.plSelectedItem.Controls.Add(this.tbCompleteReversePCRPrimer);
			this.plSelectedItem.Controls.Add(this.tbCompleteSequencePrimer);
			this.plSelectedItem.Controls.Add(this.pcbCompleteLockPCRPrimerF);
			this.plSelectedItem.Controls.Add(this.pcbCompleteLockPCRPrimerR);
			this.plSelectedItem.Controls.Add(this.pcbCompleteLockSequencePrimer);
			this.plSelectedItem.Location = new System.Drawing.Point(0, 5);
			this.plSelectedItem.Name = "plSelectedItem";
			this.plSelectedItem.Size = new System.Drawing.Size(280, 100);
			this.plSelectedItem.TabIndex = 61;
			// 
			// pnlResultLabel
			// 
			this.pnlResultLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.pnlResultLabel.Controls.Add(this.lblCompleteScore);
			this.pnlResultLabel.Controls.Add(this.lblCompleteIndex);
			this.pnlResultLabel.Controls.Add(this.lblResultLabel);
			this.pnlResultLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlResultLabel.Location = new System.Drawing.Point(0, 0);
			this.pnlResultLabel.Name = "pnlResultLabel";
			this.pnlResultLabel.Size = new System.Drawing.Size(276, 16);
			this.pnlResultLabel.TabIndex = 67;
			// 
			// lblCompleteScore
			// 
			this.lblCompleteScore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCompleteScore.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.lblCompleteScore.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCompleteScore.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCompleteScore.Location = new System.Drawing.Point(254, 1);
			this.lblCompleteScore.Name = "lblCompleteScore";
			this.lblCompleteScore.Size = new System.Drawing.Size(21, 14);
			this.lblCompleteScore.TabIndex = 66;
			this.lblCompleteScore.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblCompleteIndex
			// 
			this.lblCompleteIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCompleteIndex.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lblCompleteIndex.Location = new System.Drawing.Point(61, 0);
			this.lblCompleteIndex.Name = "lblCompleteIndex";
			this.lblCompleteIndex.Size = new System.Drawing.Size(24, 16);
			this.lblCompleteIndex.TabIndex = 62;
			this.lblCompleteIndex.Text = "--";
			this.lblCompleteIndex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblResultLabel
			// 
			this.lblResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblResultLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lblResultLabel.Location = new System.Drawing.Point(0, 1);
			this.lblResultLabel.Name = "lblResultLabel";
			this.lblResultLabel.Size = new System.Drawing.Size(64, 16);
			this.lblResultLabel.TabIndex = 0;
			this.lblResultLabel.Text = "Primer set";
			// 
			// pnlPrimerSetSymbols
			// 
			this.pnlPrimerSetSymbols.Controls.Add(this.lblReversePCRPrimerId);
			this.pnlPrimerSetSymbols.Controls.Add(this.lblSequencePrimerId);
			this.pnlPrimerSetSymbols.Controls.Add(this.lblForwardPCRPrimerId);
			this.pnlPrimerSetSymbols.Controls.Add(this.pbCompleteSequencePrimer);
			this.pnlPrimerSetSymbols.Controls.Add(this.pbCompleteReversePCRPrimer);
			this.pnlPrimerSetSymbols.Controls.Add(this.pbCompleteForwardPCRPrimer);
			this.pnlPrimerSetSymbols.Location = new System.Drawing.Point(0, 23);
			this.pnlPrimerSetSymbols.Name = "pnlPrimerSetSymbols";
			this.pnlPrimerSetSymbols.Size = new System.Drawing.Size(55, 72);
			this.pnlPrimerSetSymbols.TabIndex = 66;
			// 
			// lblReversePCRPrimerId
			// 
			this.lblReversePCRPrimerId.Location = new System.Drawing.Point(24, 27);
			this.lblReversePCRPrimerId.Name = "lblReversePCRPrimerId";
			this.lblReversePCRPrimerId.Size = new System.Drawing.Size(32, 16);
			this.lblReversePCRPrimerId.TabIndex = 68;
			this.lblReversePCRPrimerId.Text = "0";
			// 
			// lblSequencePrimerId
			// 
			this.lblSequencePrimerId.Location = new System.Drawing.Point(24, 52);
			this.lblSequencePrimerId.Name = "lblSequencePrimerId";
			this.lblSequencePrimerId.Size = new System.Drawing.Size(32, 16);
			this.lblSequencePrimerId.TabIndex = 67;
			this.lblSequencePrimerId.Text = "0";
			// 
			// lblForwardPCRPrimerId
			// 
			this.lblForwardPCRPrimerId.Location = new System.Drawing.Point(24, 2);
			this.lblForwardPCRPrimerId.Name = "lblForwardPCRPrimerId";
			this.lblForwardPCRPrimerId.Size = new System.Drawing.Size(32, 16);
			this.lblForwardPCRPrimerId.TabIndex = 66;
			this.lblForwardPCRPrimerId.Text = "0";
			// 
			// pbCompleteSequencePrimer
			// 
			this.pbCompleteSequencePrimer.BackColor = System.Drawing.Color.Transparent;
			this.pbCompleteSequencePrimer.Location = new System.Drawing.Point(6, 53);
			this.pbCompleteSequencePrimer.Name = "pbCompleteSequencePrimer";
			this.pbCompleteSequencePrimer.Size = new System.Drawing.Size(15, 11);
			this.pbCompleteSequencePrimer.TabIndex = 65;
			this.pbCompleteSequencePrimer.TabStop = false;
			// 
			// pbCompleteReversePCRPrimer
			// 
			this.pbCompleteReversePCRPrimer.BackColor = System.Drawing.Color.Transparent;
			this.pbCompleteReversePCRPrimer.Location = new System.Drawing.Point(6, 31);
			this.pbCompleteReversePCRPrimer.Name = "pbCompleteReversePCRPrimer";
			this.pbCompleteReversePCRPrimer.Size = new System.Drawing.Size(15, 7);
			this.pbCompleteReversePCRPrimer.TabIndex = 64;
			this.pbCompleteReversePCRPrimer.TabStop = false;
			// 
			// pbCompleteForwardPCRPrimer
			// 
			this.pbCompleteForwardPCRPrimer.BackColor = System.Drawing.Color.Transparent;
			this.pbCompleteForwardPCRPrimer.Location = new System.Drawing.Point(6, 4);
			this.pbCompleteForwardPCRPrimer.Name = "pbCompleteForwardPCRPrimer";
			this.pbCompleteForwardPCRPrimer.Size = new System.Drawing.Size(15, 7);
			this.pbCompleteForwardPCRPrimer.TabIndex = 63;
			this.pbCompleteForwardPCRPrimer.TabStop = false;
			// 
			// tbCompleteForwardPCRPrimer
			// 
			this.tbCompleteForwardPCRPrimer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbCompleteForwardPCRPrimer.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.tbCompleteForwardPCRPrimer.ContextMenu = this.ctmPrimers;
			this.tbCompleteForwardPCRPrimer.Font = new System.Drawing.Font("Lucida Console", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbCompleteForwardPCRPrimer.Location = new System.Drawing.Point(55, 21);
			this.tbCompleteForwardPCRPrimer.Name = "tbCompleteForwardPCRPrimer";
			this.tbCompleteForwardPCRPrimer.Size = new System.Drawing.Size(200, 21);
			this.tbCompleteForwardPCRPrimer.TabIndex = 55;
			this.tbCompleteForwardPCRPrimer.Text = "";
			this.tbCompleteForwardPCRPrimer.TextChanged += new System.EventHandler(this.tbCompleteForwardPCRPrimer_TextChanged);
			// 
			// ctmPrimers
			// 
			this.ctmPrimers.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem2,
																					   this.menuItem14,
																					   this.menuItem15,
																					   this.menuItem16});
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "&Copy";
			this.menuItem2.Click += new System.EventHandler(this.ctmPrimersCopy_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 1;
			this.menuItem14.Text = "Copy &All";
			this.menuItem14.Click += new System.EventHandler(this.ctmPrimersCopyAll_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 2;
			this.menuItem15.Text = "&Paste";
			this.menuItem15.Click += new System.EventHandler(this.ctmPrimersPaste_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 3;
			this.menuItem16.Text = "Cl&ear";
			this.menuItem16.Click += new System.EventHandler(this.ctmPrimersClear_Click);
			// 
			// tbCompleteReversePCRPrimer
			// 
			this.tbCompleteReversePCRPrimer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbCompleteReversePCRPrimer.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.tbCompleteReversePCRPrimer.ContextMenu = this.ctmPrimers;
			this.tbCompleteReversePCRPrimer.Font = new System.Drawing.Font("Lucida Console", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbCompleteReversePCRPrimer.Location = new System.Drawing.Point(55, 46);
			this.tbCompleteReversePCRPrimer.Name = "tbCompleteReversePCRPrimer";
			this.tbCompleteReversePCRPrimer.Size = new System.Drawing.Size(200, 21);
			this.tbCompleteReversePCRPrimer.TabIndex = 56;
			this.tbCompleteReversePCRPrimer.Text = "";
			this.tbCompleteReversePCRPrimer.TextChanged += new System.EventHandler(this.tbCompleteReversePCRPrimer_TextChanged);
			// 
			// tbCompleteSequencePrimer
			// 
			this.tbCompleteSequencePrimer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbCompleteSequencePrimer.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.tbCompleteSequencePrimer.ContextMenu = this.ctmPrimers;
			this.tbCompleteSequencePrimer.Font = new System.Drawing.Font("Lucida Console", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbCompleteSequencePrimer.Location = new System.Drawing.Point(55, 71);
			this.tbCompleteSequencePrimer.Name = "tbCompleteSequencePrimer";
			this.tbCompleteSequencePrimer.Size = new System.Drawing.Size(200, 21);
			this.tbCompleteSequencePrimer.TabIndex = 57;
			this.tbCompleteSequencePrimer.Text = "";
			this.tbCompleteSequencePrimer.TextChanged += new System.EventHandler(this.tbCompleteSequencePrimer_TextChanged);
			// 
			// pcbCompleteLockPCRPrimerF
			// 
			this.pcbCompleteLockPCRPrimerF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pcbCompleteLockPCRPrimerF.Checked = false;
			this.pcbCompleteLockPCRPrimerF.CheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerF.CheckedImage")));
			this.pcbCompleteLockPCRPrimerF.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pcbCompleteLockPCRPrimerF.Image = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerF.Image")));
			this.pcbCompleteLockPCRPrimerF.Location = new System.Drawing.Point(257, 22);
			this.pcbCompleteLockPCRPrimerF.Name = "pcbCompleteLockPCRPrimerF";
			this.pcbCompleteLockPCRPrimerF.Size = new System.Drawing.Size(16, 16);
			this.pcbCompleteLockPCRPrimerF.TabIndex = 0;
			this.pcbCompleteLockPCRPrimerF.TabStop = false;
			this.ttGeneric.SetToolTip(this.pcbCompleteLockPCRPrimerF, "Forward PCR primer generation on/off");
			this.pcbCompleteLockPCRPrimerF.UnCheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerF.UnCheckedImage")));
			// 
			// pcbCompleteLockPCRPrimerR
			// 
			this.pcbCompleteLockPCRPrimerR.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pcbCompleteLockPCRPrimerR.Checked = true;
			this.pcbCompleteLockPCRPrimerR.CheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerR.CheckedImage")));
			this.pcbCompleteLockPCRPrimerR.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pcbCompleteLockPCRPrimerR.Image = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerR.Image")));
			this.pcbCompleteLockPCRPrimerR.Location = new System.Drawing.Point(257, 47);
			this.pcbCompleteLockPCRPrimerR.Name = "pcbCompleteLockPCRPrimerR";
			this.pcbCompleteLockPCRPrimerR.Size = new System.Drawing.Size(16, 16);
			this.pcbCompleteLockPCRPrimerR.TabIndex = 68;
			this.pcbCompleteLockPCRPrimerR.TabStop = false;
			this.ttGeneric.SetToolTip(this.pcbCompleteLockPCRPrimerR, "Reverse PCR primer generation on/off");
			this.pcbCompleteLockPCRPrimerR.UnCheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockPCRPrimerR.UnCheckedImage")));
			// 
			// pcbCompleteLockSequencePrimer
			// 
			this.pcbCompleteLockSequencePrimer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pcbCompleteLockSequencePrimer.Checked = false;
			this.pcbCompleteLockSequencePrimer.CheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockSequencePrimer.CheckedImage")));
			this.pcbCompleteLockSequencePrimer.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pcbCompleteLockSequencePrimer.Image = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockSequencePrimer.Image")));
			this.pcbCompleteLockSequencePrimer.Location = new System.Drawing.Point(257, 72);
			this.pcbCompleteLockSequencePrimer.Name = "pcbCompleteLockSequencePrimer";
			this.pcbCompleteLockSequencePrimer.Size = new System.Drawing.Size(16, 16);
			this.pcbCompleteLockSequencePrimer.TabIndex = 69;
			this.pcbCompleteLockSequencePrimer.TabStop = false;
			this.ttGeneric.SetToolTip(this.pcbCompleteLockSequencePrimer, "Sequencing primer generation on/off");
			this.pcbCompleteLockSequencePrimer.UnCheckedImage = ((System.Drawing.Image)(resources.GetObject("pcbCompleteLockSequencePrimer.UnCheckedImage")));
			// 
			// lblFinal
			// 
			this.lblFinal.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblFinal.ActiveImage")));
			this.lblFinal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblFinal.BackColor = System.Drawing.SystemColors.Control;
			this.lblFinal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblFinal.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblFinal.ImageIndex = 3;
			this.lblFinal.ImageList = this.iml12by12;
			this.lblFinal.Location = new System.Drawing.Point(243, 109);
			this.lblFinal.Name = "lblFinal";
			this.lblFinal.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblFinal.PushedImage")));
			this.lblFinal.Size = new System.Drawing.Size(16, 16);
			this.lblFinal.TabIndex = 65;
			this.ttGeneric.SetToolTip(this.lblFinal, "Select as final");
			// 
			// lblDetails
			// 
			this.lblDetails.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblDetails.ActiveImage")));
			this.lblDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDetails.BackColor = System.Drawing.SystemColors.Control;
			this.lblDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblDetails.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblDetails.Enabled = false;
			this.lblDetails.ImageIndex = 4;
			this.lblDetails.ImageList = this.iml12by12;
			this.lblDetails.Location = new System.Drawing.Point(260, 109);
			this.lblDetails.Name = "lblDetails";
			this.lblDetails.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblDetails.PushedImage")));
			this.lblDetails.Size = new System.Drawing.Size(16, 16);
			this.lblDetails.TabIndex = 66;
			this.ttGeneric.SetToolTip(this.lblDetails, "Details");
			this.lblDetails.Visible = false;
			// 
			// pnlPolymorphismsSetup
			// 
			this.pnlPolymorphismsSetup.BackColor = System.Drawing.SystemColors.Control;
			this.pnlPolymorphismsSetup.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlPolymorphismsSetup.Controls.Add(this.lblTarget);
			this.pnlPolymorphismsSetup.Controls.Add(this.tbType);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblSaveToList);
			this.pnlPolymorphismsSetup.Controls.Add(this.pnlPolymorphismLabel);
			this.pnlPolymorphismsSetup.Controls.Add(this.lbType);
			this.pnlPolymorphismsSetup.Controls.Add(this.cbAlleles);
			this.pnlPolymorphismsSetup.Controls.Add(this.tbVariation);
			this.pnlPolymorphismsSetup.Controls.Add(this.tbPosition);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblAlleles);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblVariation);
			this.pnlPolymorphismsSetup.Controls.Add(this.lbPosition);
			this.pnlPolymorphismsSetup.Controls.Add(this.tbPolyName);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblName);
			this.pnlPolymorphismsSetup.Controls.Add(this.lbCount);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblPrevious);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblNext);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblRemove);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblFirst);
			this.pnlPolymorphismsSetup.Controls.Add(this.lblLast);
			this.pnlPolymorphismsSetup.Controls.Add(this.sbPolymorphisms);
			this.pnlPolymorphismsSetup.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlPolymorphismsSetup.Location = new System.Drawing.Point(0, 576);
			this.pnlPolymorphismsSetup.Name = "pnlPolymorphismsSetup";
			this.pnlPolymorphismsSetup.Size = new System.Drawing.Size(280, 124);
			this.pnlPolymorphismsSetup.TabIndex = 34;
			// 
			// lblTarget
			// 
			this.lblTarget.ActiveImage = ((System.Drawing.Image)(resources.GetObject("lblTarget.ActiveImage")));
			this.lblTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTarget.BackColor = System.Drawing.SystemColors.Control;
			this.lblTarget.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblTarget.Image = ((System.Drawing.Image)(resources.GetObject("lblTarget.Image")));
			this.lblTarget.Location = new System.Drawing.Point(216, 104);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.PushedImage = ((System.Drawing.Image)(resources.GetObject("lblTarget.PushedImage")));
			this.lblTarget.Size = new System.Drawing.Size(14, 14);
			this.lblTarget.TabIndex = 74;
			this.ttGeneric.SetToolTip(this.lblTarget, "Set polymorphism as target");
			this.lblTarget.Click += new System.EventHandler(this.OnClickSetTargetRegion);
			// 
			// tbType
			// 
			this.tbType.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbType.Location = new System.Drawing.Point(152, 39);
			this.tbType.Name = "tbType";
			this.tbType.ReadOnly = true;
			this.tbType.Size = new System.Drawing.Size(120, 18);
			this.tbType.TabIndex = 55;
			this.tbType.TabStop = false;
			this.tbType.Text = "";
			// 
			// lblSaveToList
			// 
			this.lblSaveToList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSaveToList.BackColor = System.Drawing.SystemColors.Control;
			this.lblSaveToList.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblSaveToList.Enabled = false;
			this.lblSaveToList.ImageIndex = 5;
			this.lblSaveToList.ImageList = this.iml12by12;
			this.lblSaveToList.Location = new System.Drawing.Point(237, 105);
			this.lblSaveToList.Name = "lblSaveToList";
			this.lblSaveToList.Size = new System.Drawing.Size(14, 14);
			this.lblSaveToList.TabIndex = 54;
			this.ttGeneric.SetToolTip(this.lblSaveToList, "Save polymorphism");
			this.lblSaveToList.Visible = false;
			// 
			// pnlPolymorphismLabel
			// 
			this.pnlPolymorphismLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPolymorphismLabel.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.pnlPolymorphismLabel.Controls.Add(this.lblPolymorphismsSetup);
			this.pnlPolymorphismLabel.Location = new System.Drawing.Point(0, 0);
			this.pnlPolymorphismLabel.Name = "pnlPolymorphismLabel";
			this.pnlPolymorphismLabel.Size = new System.Drawing.Size(280, 16);
			this.pnlPolymorphismLabel.TabIndex = 53;
			// 
			// lblPolymorphismsSetup
			// 
			this.lblPolymorphismsSetup.BackColor = System.Drawing.Color.Transparent;
			this.lblPolymorphismsSetup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPolymorphismsSetup.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lblPolymorphismsSetup.Location = new System.Drawing.Point(0, 0);
			this.lblPolymorphismsSetup.Name = "lblPolymorphismsSetup";
			this.lblPolymorphismsSetup.Size = new System.Drawing.Size(144, 16);
			this.lblPolymorphismsSetup.TabIndex = 43;
			this.lblPolymorphismsSetup.Text = "Polymorphisms";
			// 
			// lbType
			// 
			this.lbType.BackColor = System.Drawing.SystemColors.Control;
			this.lbType.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbType.Location = new System.Drawing.Point(109, 42);
			this.lbType.Name = "lbType";
			this.lbType.Size = new System.Drawing.Size(40, 16);
			this.lbType.TabIndex = 51;
			this.lbType.Text = "Type:";
			// 
			// cbAlleles
			// 
			this.cbAlleles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbAlleles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAlleles.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAlleles.Location = new System.Drawing.Point(59, 79);
			this.cbAlleles.Name = "cbAlleles";
			this.cbAlleles.Size = new System.Drawing.Size(213, 20);
			this.cbAlleles.TabIndex = 73;
			// 
			// tbVariation
			// 
			this.tbVariation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbVariation.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.tbVariation.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbVariation.Location = new System.Drawing.Point(59, 59);
			this.tbVariation.Name = "tbVariation";
			this.tbVariation.Size = new System.Drawing.Size(213, 18);
			this.tbVariation.TabIndex = 72;
			this.tbVariation.Text = "";
			// 
			// tbPosition
			// 
			this.tbPosition.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbPosition.Location = new System.Drawing.Point(59, 39);
			this.tbPosition.Name = "tbPosition";
			this.tbPosition.Size = new System.Drawing.Size(44, 18);
			this.tbPosition.TabIndex = 71;
			this.tbPosition.Text = "";
			// 
			// lblAlleles
			// 
			this.lblAlleles.BackColor = System.Drawing.SystemColors.Control;
			this.lblAlleles.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAlleles.Location = new System.Drawing.Point(5, 83);
			this.lblAlleles.Name = "lblAlleles";
			this.lblAlleles.Size = new System.Drawing.Size(50, 16);
			this.lblAlleles.TabIndex = 47;
			this.lblAlleles.Text = "Alleles:";
			// 
			// lblVariation
			// 
			this.lblVariation.BackColor = System.Drawing.SystemColors.Control;
			this.lblVariation.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblVariation.Location = new System.Drawing.Point(5, 63);
			this.lblVariation.Name = "lblVariation";
			this.lblVariation.Size = new System.Drawing.Size(50, 16);
			this.lblVariation.TabIndex = 46;
			this.lblVariation.Text = "Variation:";
			// 
			// lbPosition
			// 
			this.lbPosition.BackColor = System.Drawing.SystemColors.Control;
			this.lbPosition.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbPosition.Location = new System.Drawing.Point(5, 42);
			this.lbPosition.Name = "lbPosition";
			this.lbPosition.Size = new System.Drawing.Size(50, 16);
			this.lbPosition.TabIndex = 45;
			this.lbPosition.Text = "Position:";
			// 
			// tbPolyName
			// 
			this.tbPolyName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPolyName.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tbPolyName.Location = new System.Drawing.Point(59, 19);
			this.tbPolyName.MaxLength = 15;
			this.tbPolyName.Name = "tbPolyName";
			this.tbPolyName.Size = new System.Drawing.Size(213, 18);
			this.tbPolyName.TabIndex = 70;
			this.tbPolyName.Text = "";
			// 
			// lblName
			// 
			this.lblName.BackColor = System.Drawing.SystemColors.Control;
			this.lblName.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblName.Location = new System.Drawing.Point(5, 22);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(50, 16);
			this.lblName.TabIndex = 43;
			this.lblName.Text = "Name:";
			// 
			// lbCount
			// 
			this.lbCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbCount.BackColor = System.Drawing.SystemColors.Control;
			this.lbCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbCount.Location = new System.Drawing.Point(46, 105);
			this.lbCount.Name = "lbCount";
			this.lbCount.Size = new System.Drawing.Size(34, 14);
			this.lbCount.TabIndex = 34;
			this.lbCount.Text = "0 of 0";
			// 
			// lblPrevious
			// 
			this.lblPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblPrevious.BackColor = System.Drawing.SystemColors.Control;
			this.lblPrevious.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblPrevious.ImageIndex = 3;
			this.lblPrevious.ImageList = this.imageList1;
			this.lblPrevious.Location = new System.Drawing.Point(21, 105);
			this.lblPrevious.Name = "lblPrevious";
			this.lblPrevious.Size = new System.Drawing.Size(14, 14);
			this.lblPrevious.TabIndex = 39;
			this.ttGeneric.SetToolTip(this.lblPrevious, "Previous polymorphism");
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(7, 7);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblNext
			// 
			this.lblNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblNext.BackColor = System.Drawing.SystemColors.Control;
			this.lblNext.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblNext.ImageIndex = 5;
			this.lblNext.ImageList = this.imageList1;
			this.lblNext.Location = new System.Drawing.Point(91, 105);
			this.lblNext.Name = "lblNext";
			this.lblNext.Size = new System.Drawing.Size(14, 14);
			this.lblNext.TabIndex = 40;
			this.ttGeneric.SetToolTip(this.lblNext, "Next polymorphism");
			// 
			// lblRemove
			// 
			this.lblRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblRemove.BackColor = System.Drawing.SystemColors.Control;
			this.lblRemove.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblRemove.Enabled = false;
			this.lblRemove.ImageIndex = 1;
			this.lblRemove.ImageList = this.imlIcons;
			this.lblRemove.Location = new System.Drawing.Point(260, 104);
			this.lblRemove.Name = "lblRemove";
			this.lblRemove.Size = new System.Drawing.Size(14, 14);
			this.lblRemove.TabIndex = 36;
			this.ttGeneric.SetToolTip(this.lblRemove, "Delete current polymorphism");
			this.lblRemove.Visible = false;
			// 
			// imlIcons
			// 
			this.imlIcons.ImageSize = new System.Drawing.Size(14, 14);
			this.imlIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlIcons.ImageStream")));
			this.imlIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblFirst
			// 
			this.lblFirst.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblFirst.BackColor = System.Drawing.SystemColors.Control;
			this.lblFirst.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblFirst.ImageIndex = 1;
			this.lblFirst.ImageList = this.imageList1;
			this.lblFirst.Location = new System.Drawing.Point(5, 105);
			this.lblFirst.Name = "lblFirst";
			this.lblFirst.Size = new System.Drawing.Size(14, 14);
			this.lblFirst.TabIndex = 38;
			this.ttGeneric.SetToolTip(this.lblFirst, "First polymorphism");
			// 
			// lblLast
			// 
			this.lblLast.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblLast.BackColor = System.Drawing.SystemColors.Control;
			this.lblLast.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblLast.ImageIndex = 7;
			this.lblLast.ImageList = this.imageList1;
			this.lblLast.Location = new System.Drawing.Point(107, 105);
			this.lblLast.Name = "lblLast";
			this.lblLast.Size = new System.Drawing.Size(14, 14);
			this.lblLast.TabIndex = 41;
			this.ttGeneric.SetToolTip(this.lblLast, "Last polymorphism");
			// 
			// sbPolymorphisms
			// 
			this.sbPolymorphisms.Location = new System.Drawing.Point(0, 101);
			this.sbPolymorphisms.Name = "sbPolymorphisms";
			this.sbPolymorphisms.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																							   this.sbpNavigate,
																							   this.sbpAdd,
																							   this.sbpSaveToList,
																							   this.sbpRemove});
			this.sbPolymorphisms.ShowPanels = true;
			this.sbPolymorphisms.Size = new System.Drawing.Size(276, 19);
			this.sbPolymorphisms.SizingGrip = false;
			this.sbPolymorphisms.TabIndex = 33;
			// 
			// sbpNavigate
			// 
			this.sbpNavigate.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpNavigate.Width = 210;
			// 
			// sbpAdd
			// 
			this.sbpAdd.MinWidth = 22;
			this.sbpAdd.Width = 22;
			// 
			// sbpSaveToList
			// 
			this.sbpSaveToList.MinWidth = 22;
			this.sbpSaveToList.Width = 22;
			// 
			// sbpRemove
			// 
			this.sbpRemove.MinWidth = 22;
			this.sbpRemove.Width = 22;
			// 
			// imlLargePCRArrows
			// 
			this.imlLargePCRArrows.ImageSize = new System.Drawing.Size(15, 7);
			this.imlLargePCRArrows.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlLargePCRArrows.ImageStream")));
			this.imlLargePCRArrows.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imlLargeSequenceArrows
			// 
			this.imlLargeSequenceArrows.ImageSize = new System.Drawing.Size(15, 11);
			this.imlLargeSequenceArrows.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlLargeSequenceArrows.ImageStream")));
			this.imlLargeSequenceArrows.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imlArrows
			// 
			this.imlArrows.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imlArrows.ImageSize = new System.Drawing.Size(11, 5);
			this.imlArrows.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlArrows.ImageStream")));
			this.imlArrows.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imlWarnings
			// 
			this.imlWarnings.ImageSize = new System.Drawing.Size(13, 13);
			this.imlWarnings.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlWarnings.ImageStream")));
			this.imlWarnings.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// sbpProgress
			// 
			this.sbpProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpProgress.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.sbpProgress.Width = 200;
			// 
			// sbpAnalyze
			// 
			this.sbpAnalyze.MinWidth = 22;
			this.sbpAnalyze.Width = 22;
			// 
			// sbpSave
			// 
			this.sbpSave.MinWidth = 22;
			this.sbpSave.Width = 22;
			// 
			// sbpDelete
			// 
			this.sbpDelete.MinWidth = 22;
			this.sbpDelete.Width = 22;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.Control;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(734, 0);
			this.splitter1.MinSize = 240;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(2, 700);
			this.splitter1.TabIndex = 5;
			this.splitter1.TabStop = false;
			// 
			// MainWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.ClientSize = new System.Drawing.Size(1016, 700);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.pnlTools);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(100, 100);
			this.Menu = this.mainMenu1;
			this.Name = "MainWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = POPUPCAPTION;
			this.Click += new System.EventHandler(this.OnClickSetTargetRegion);
			this.Load += new System.EventHandler(this.MainWindow_Load);
			this.pnlTools.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.pnlAnalysisResults.ResumeLayout(false);
			this.plSelectedItem.ResumeLayout(false);
			this.pnlResultLabel.ResumeLayout(false);
			this.pnlPrimerSetSymbols.ResumeLayout(false);
			this.pnlPolymorphismsSetup.ResumeLayout(false);
			this.pnlPolymorphismLabel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sbpNavigate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAdd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSaveToList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpRemove)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpAnalyze)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSave)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpDelete)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
