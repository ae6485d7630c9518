using System;
using System.IO;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Interfaces;
using Telvonix.SequenceFramework.Exceptions;
using System.Xml;
using System.Xml.Xsl;
using System.Collections;
using Xceed.Compression;
using System.Windows.Forms;

namespace FrameworkAssayDesign
{
	/// <summary>
	/// An assay with its sequence, primer design settings and analysis results.
	/// </summary>
	public class CAssay : IXml
	{
        #region variables

        /// <summary>
        /// Caption of the yes/no dialog that ClearAnalysisResults shows before it removes results.
        /// </summary>
        private const string POPUPCAPTION = "Assay Design";

        // Assay essentials
        private string path;
		private string name;
		private string description;
		private string notes;
		private string user;
		/// <summary>
		/// Both dates are written to files as the current culture's short date plus short time
		/// strings, so after a reload they hold only what those strings contain.
		/// </summary>
		private DateTime createdDate;
		private DateTime changedDate;
        private AssayType application;

		/// <summary>
		/// Owning project; SaveAssayAs asks it through UniqueAssayPath before taking on a new path.
		/// </summary>
		private CProject parent;

        // control of assay changes
        private bool isEdited = false;

        // variables holding sequence data with regions of primers
		private CSequence sequence;

        // settings saved from designing assay settings
		CSequencingPD sequencingPrimerDesign;
        /// <summary>
        /// Settings snapshot pairs: the beforeAnalysed strings are copied from the live design
        /// objects when a run starts, and the analysed strings receive them when the run finishes.
        /// Only the analysed copies go into saved files, ToXml and the reports, so these hold the
        /// settings of the last completed analysis, not edits made since.
        /// </summary>
        string beforeAnalysedSeqSettings;
        string analysedSeqSettings;
		
        /// <summary>
        /// PCR design settings; its Xml is parsed anew by every controller built in
        /// AnalyzeFwdPCRPrimer, AnalyzeRevPCRPrimer and AnalyzePCRPrimerPair, so edits take effect
        /// on the next call.
        /// </summary>
        CPCRPrimerDesign pcrPrimerDesign;
        string beforeAnalysedPCRSettings;
        string analysedPCRSettings;

		/// <summary>
		/// Primer set design settings; CombinePrimers builds its controller from this object's Xml
		/// and then adds the sequencing design to it.
		/// </summary>
		CPrimerSetDesign primerSetDesign;
        string beforeAnalysedPrimerSetSettings;
        string analysedPrimerSetSettings;

        // the results of the run
		private CResults results;

        // xml documents containing settings and warnings
        private XmlDocument warningsDoc;

        // entry
        System.Xml.XmlDocument entryImport;

        // Graphical sequence representation mode
        private Region displayedSequenceRegion = new Region();
        /// <summary>
        /// Display flags for the graph view; each matching property setter raises its own changed
        /// event on every assignment.
        /// </summary>
        private bool meltTempGraphChecked = true;
        private bool gibbsGraphChecked = true;
        private bool pcrRegionsChecked = false;
        /// <summary>
        /// Kept as a decimal string: analysis calls parse it with int.Parse, and the AlignOffset
        /// property setter adds to it rather than replacing it.
        /// </summary>
        private string alignOffset;

        // active primers
        private SequencingPrimer activeSequencingPrimer = null;
        /// <summary>
        /// The active primers are the ones shown and edited; SetActivePrimerSet assigns all three
        /// at once from one set, while the SetActive…Primer methods change one at a time and re-run
        /// analysis.
        /// </summary>
        private PCRPrimer activeFwdPCRPrimer = null;
        private PCRPrimer activeRevPCRPrimer = null;
        private PrimerSet activePrimerSet = null;
        /// <summary>
        /// Lock flags mark active primers that GeneratePrimerSets must keep fixed instead of
        /// generating alternatives; the Active…Locked setters store true only when the matching
        /// primer exists and has non-zero length.
        /// </summary>
        private bool fwdPCRPrimerLocked = false;
        private bool revPCRPrimerLocked = false;
        private bool seqPrimerLocked = false;
        /// <summary>
        /// True while an analysis runs; RunComplete, AnalyzePrimerSet and ReAnalyzeActivePrimerSet
        /// clear it on success and on ordinary failure, but leave it as it is when the failure
        /// stems from ThreadAbortException.
        /// </summary>
        private bool analyzing = false;
        private int sortOrder = 0;
        private bool filter = false;
		/// <summary>
		/// Which PCR primer carries biotin; GeneratePrimerSets reads it to choose the strands on
		/// which sequencing primers are generated.
		/// </summary>
		private PrimerType biotinylatedPrimer = PrimerType.None;
		private string latestForwardPCRPrimer = "";
		private string latestReversePCRPrimer = "";
		private string latestSequencePrimer = "";
		
		#endregion

		#region events
		/// <summary>
		/// Receives intermediate primer sets forwarded from the generating controller through
		/// CAssay_AnalysisProgressResults.
		/// </summary>
		public event AnalysisProgressResultsEventHandler AnalysisProgressResults;
		public event AssayHandler AssayPathChanged;
        public event AssayHandler NameChanged;
        public event AssayHandler DescriptionChanged;
        public event AssayHandler NotesChanged;
        public event AssayHandler UserChanged;
        public event AssayHandler changedDateChanged;
        public event AssayHandler createdDateChanged;
        public event AssayHandler ApplicationChanged;
        public event AssayHandler ActiveSequencingPrimerChanged;
        public event AssayHandler ActiveFwdPCRPrimerChanged;
        public event AssayHandler ActiveRevPCRPrimerChanged;
        public event AssayHandler ActivePrimerSetChanged;
        public event AssayHandler ActivePrimerSetNameChanged;
        public event AssayHandler ActiveFwdPrimerLockedChanged;
        public event AssayHandler ActiveRevPrimerLockedChanged;
        public event AssayHandler ActiveSeqPrimerLockedChanged;
        public event AssayHandler BiotinylatedPrimerChanged;
        public event AssayHandler AssayNrCompletePrimersChanged;

        public event AssayHandler AssayNrPCRPrimersChanged;
        public event AssayHandler AssayNrSeqPrimersChanged;
        public event AssayHandler DisplayedSequenceRegionChanged;
        public event AssayHandler MeltTempGraphCheckedChanged;
        public event AssayHandler GibbsGraphCheckedChanged;
        public event AssayHandler PCRRegionCheckedChanged;
        public event AssayHandler AlignOffsetChanged;
        public event AssayHandler PrimerDesignStarted;
        public event AssayHandler PrimerDesignComplete;
        /// <summary>
        /// Raised only from SignalDesignFailed, which lets a caller report a failure from a design
        /// thread; the message travels inside NorlaroExceptionArgs.
        /// </summary>
        public event AnalysisFailureHandler PrimerDesignFailed;

        public event AssayHandler PCRPrimerAnalysisComplete;
        public event AssayHandler SequenceCombinationAnalysisComplete;

        /// <summary>
        /// Re-raised by CAssay_AnalysisProgress with this assay added as first argument, matching
        /// the AnalysisProgress_ delegate declared at the end of the class.
        /// </summary>
        public event AnalysisProgress_ AnalysisProgress;

        #endregion

        #region event handling methods
        /// <summary>
        /// Attached to each generating AnalysisController in GeneratePrimerSets; it forwards
        /// controller progress to AnalysisProgress subscribers with this assay as sender, and drops
        /// it when there are none.
        /// </summary>
        public void CAssay_AnalysisProgress(ProgressObject po, string currentAnalysis, EventArgs args)
        {
            if (AnalysisProgress != null)
            {
                AnalysisProgress(this, po, currentAnalysis, args);
            }
        }

        /// <summary>
        /// Passes the controller's intermediate primer set collection on unchanged; without
        /// subscribers nothing happens.
        /// </summary>
        public void CAssay_AnalysisProgressResults(PrimerCollection primerSets)
        {
            if (AnalysisProgressResults != null)
            {
                AnalysisProgressResults(primerSets);
            }
        }
		#endregion

		#region constructors
        /// <summary>
        /// Initializes the graphical parts in assay design
        /// </summary>
        private void InitializeComponent()
        {
            displayedSequenceRegion = new Region();
            meltTempGraphChecked = true;
            gibbsGraphChecked = true;
            isEdited = false;
            alignOffset = "0";
            entryImport = new XmlDocument();
            createdDate = new System.DateTime();
            createdDate = System.DateTime.Now;
            changedDate = new System.DateTime();
            changedDate = System.DateTime.Now;

            this.ApplicationChanged += new AssayHandler(OnAssayEdit);
            this.DescriptionChanged += new AssayHandler(OnAssayEdit);
            this.NameChanged += new AssayHandler(OnAssayEdit);
            this.NotesChanged += new AssayHandler(OnAssayEdit);
            this.UserChanged += new AssayHandler(OnAssayEdit);
            this.createdDateChanged += new AssayHandler(OnAssayEdit);
            this.AssayNrPCRPrimersChanged += new AssayHandler(OnAssayEdit);
            this.AssayNrSeqPrimersChanged += new AssayHandler(OnAssayEdit);
            this.AssayNrCompletePrimersChanged += new AssayHandler(OnAssayEdit);
        }

		/// <summary>
		/// Create a new assay.
		/// </summary>
		/// <param name="parent">
		/// Project
		/// </param>
		public CAssay(CProject parent, string assayName)
		{
            // InitializeComponent runs first so the default dates, the offset "0" and the
            // OnAssayEdit subscriptions exist before fields are filled. changedDateChanged is not
            // among those subscriptions, so stamping ChangedDate during a save does not mark the
            // assay edited.
            InitializeComponent();
			name = assayName;
			this.parent = parent;
			notes = "";
			description = "";
			sequence = new CSequence();
            results = new CResults();

            // Sequence and result changes also set the edited flag, through OnSequenceEdit and
            // OnResultsChanged.
            sequence.SequenceChanged += new SequenceHandler(OnSequenceEdit);
            sequence.TargetRegionChanged += new SequenceHandler(OnSequenceEdit);
            sequence.ForwardPCRPrimerRegionChanged += new SequenceHandler(OnSequenceEdit);
            sequence.ReversePCRPrimerRegionChanged += new SequenceHandler(OnSequenceEdit);
            results.CombinationResultsChanged += new ResultHandler(OnResultsChanged);

            // Default design settings come from the per-user AssaySetup.xml when that file exists,
            // otherwise from XML/default.xml under the startup folder. Either file needs
            // Setup/SequencingPrimerDesign, Setup/PCRPrimerDesign and Setup/PrimerSetDesign nodes,
            // the same layout AllSettings builds.
            XmlDocument defaultAssayXml = new XmlDocument();
            string path = Application.UserAppDataPath + "/AssaySetup.xml";
            try
            {
                if(!File.Exists(path))
                {
                    path = Application.StartupPath + "/XML/default.xml";
                }
                defaultAssayXml.Load(path);
            }
            catch
            {
                // A missing file and malformed XML alike become a plain Exception naming the path
                // tried last, without the original error attached.
                throw new Exception("Cannot load " + path);
            }

            // Every analysis method reads its warning section from this document, so construction
            // fails when Warnings.xml cannot be loaded.
            warningsDoc = new XmlDocument();
            try
            {
                warningsDoc.Load(Application.StartupPath + "/XML/Warnings.xml");
            }
            catch
            {
                throw new Exception("Cannot load " + Application.StartupPath + "/XML/Warnings.xml");
            }

            sequencingPrimerDesign = new CSequencingPD(defaultAssayXml.SelectSingleNode("Setup/SequencingPrimerDesign"));
            pcrPrimerDesign = new CPCRPrimerDesign(defaultAssayXml.SelectSingleNode("Setup/PCRPrimerDesign"));
            primerSetDesign = new CPrimerSetDesign(defaultAssayXml.SelectSingleNode("Setup/PrimerSetDesign"));

            // Running both snapshot steps here makes the analysed strings exist for SaveAssayXml,
            // ToXml and the reports before any analysis has run.
            SaveSettingsBeforeRun();
            SaveSettingsAfterRun();
		}

        /// <summary>
        /// Opens a saved assay. The sequence and results objects are created by the Xml setter
        /// inside LoadAssay, so nothing may touch them before that call; the snapshots afterwards
        /// capture the design settings read from the file.
        /// </summary>
        public CAssay(string assayPath, CProject parent)
        {
            InitializeComponent();
            this.parent = parent;
            LoadAssay(assayPath);
            SaveSettingsBeforeRun();
            SaveSettingsAfterRun();
        }
        #endregion

		#region methods

		/// <summary>
		/// Load new or existing assay.
		/// </summary>
		/// <param name="assayPath">
		/// path to assay
		/// </param>
		public void LoadAssay(string assayPath)
		{
			// With XmlResolver set to null, loading does not fetch external DTDs or entities the
			// file refers to.
			XmlDocument assayXmlDoc = new XmlDocument();
			assayXmlDoc.XmlResolver = null;
			try
			{
				assayXmlDoc.Load(assayPath);
			}
			catch
			{
				// Any load failure becomes a plain Exception naming the path; the original error
				// is not attached.
				throw new Exception("Cannot load " + assayPath);
			}
            // Warnings.xml is reloaded, so calling LoadAssay on an existing assay also picks up
            // that file's current content.
            warningsDoc = new XmlDocument();
            try
            {
                warningsDoc.Load(Application.StartupPath + "/XML/Warnings.xml");
            }
            catch
            {
                throw new Exception("Cannot load " + Application.StartupPath + "/XML/Warnings.xml");
            }
			// The Xml setter replaces sequence, results and the three design objects with ones
			// built from the file, so the subscriptions below attach to the new sequence and
			// results. path is assigned only after parsing, so a failed load keeps the previous
			// path.
			this.Xml = assayXmlDoc.OuterXml;
            path = assayPath;
            sequence.SequenceChanged += new SequenceHandler(OnSequenceEdit);
			sequence.TargetRegionChanged += new SequenceHandler(OnSequenceEdit);
			sequence.ForwardPCRPrimerRegionChanged += new SequenceHandler(OnSequenceEdit);
			sequence.ReversePCRPrimerRegionChanged += new SequenceHandler(OnSequenceEdit);
			results.CombinationResultsChanged += new ResultHandler(OnResultsChanged);
		}

		/// <summary>
		/// Execute a complete analysis. 
        /// Generate a set of primer sets which defines the AD space. The sequencing primer is evaluated to a number of PCR primer combinations which is stored in the Results collection.
        /// Each resulting primer set may also be examed further by running sequence combination analysis individually.
		/// </summary>
		public void RunComplete()
		{
            // An assay whose template has no subsequences is skipped without events or errors.
            if (Empty())
            {
                return;
            }

			// Non-extension assays need a target region or at least one polymorphism that is not
			// an UnknownSequence; extension assays need a target region or at least one unknown
			// sequence. For example, a non-extension assay whose only polymorphism is an
			// UnknownSequence and whose target length is 0 is rejected.
			if (ApplicationType != AssayType.ExtensionAssay)
			{
				CPolymorphismCollection polymorphisms = Sequence.GetPolymorphisms();
				bool polymorphismDefined = false;
				foreach (CPolymorphism poly in polymorphisms)
				{
					if (!(poly.Polymorphism is UnknownSequence))
					{
						polymorphismDefined = true;
						break;
					}
				}
				if (Sequence.TargetRegion.Length <= 0 && !polymorphismDefined)
				{
					throw new NorlaroException("Before running the analysis, target area or polymorphism has to be defined.");
				}
			}
			else if (Sequence.TargetRegion.Length <= 0 && Sequence.GetUnknownSequences().Count == 0)
			{
				throw new NorlaroException("Before running the analysis, target area or unknown sequence has to be defined.");
			}
            
            try
            {
                // Takes the settings snapshot, sets Analyzing, raises PrimerDesignStarted, fills
                // in a missing target region and checks the locked primers; a failure there
                // reaches the catch below, which clears Analyzing.
                PrepareForCompleteAnalysis();
                
                // Throws when no set is produced; otherwise the sets come back numbered 1, 2, 3
                // and so on by SetPrimerSetsID.
                PrimerCollection primerSets = RunPrimerSetsGeneration();
                PrimerCollection sequencingPrimers = new PrimerCollection();
                PrimerCollection pcrPrimers = new PrimerCollection();

                // Fills the two empty collections with each distinct sequencing primer and PCR
                // pair, naming the primers S1, F1, R1 and upwards.
                SeparatePCRAndSequencePrimers(primerSets, sequencingPrimers, pcrPrimers);
                GC.Collect(); // Need to clean up memory before evaluation of sequencing primers

                // The snapshot is promoted only after generation succeeded, so a failed run leaves
                // the previously analysed settings as they were.
                SaveSettingsAfterRun();

                results.SetResults(sequencingPrimers, pcrPrimers, primerSets);
                if (results.CombinationResults.Count > 0)
                {
                    // The first combination result becomes the active set, which also replaces all
                    // three active primers.
                    SetActivePrimerSet((PrimerSet)results.CombinationResults[0]);
                }

                Analyzing = false;
                // PrimerDesignComplete is raised only on success; failures reach the caller as
                // exceptions instead.
                PostPrimerDesignCompleteEvent();
            }
            catch (Exception e)
            {
                // An aborted thread is not wrapped in NorlaroException, and Analyzing is left as it
                // was. Every other failure clears Analyzing and is rethrown wrapped, with the
                // original as the inner exception.
                if (!e.GetBaseException().GetType().Equals(typeof(System.Threading.ThreadAbortException)))
                {
                    Analyzing = false;
                    throw new NorlaroException("Could not run Assay Design:\n" + e.Message, e);
                }
            }
		}

        /// <summary>
        /// In multithreaded environment the PrimerDesign thread failure needs to be handled differently.
        /// </summary>
        /// <param name="errorMessage">Pyrosequence exception containing the error message thrown during PrimerDesign analysis</param>
        public void SignalDesignFailed(string errorMessage)
        {
            // Without subscribers the message is dropped; the Analyzing flag is not touched here.
            if (PrimerDesignFailed != null)
            {
                NorlaroExceptionArgs ex = new NorlaroExceptionArgs(errorMessage);
                PrimerDesignFailed(this, ex);
            }
        }

		/// <summary>
		/// Analyze a sequencing primer with the seqProperties. Calls the AnalyzeSequencingPrimers method in the AnalysisController. The sequencing primer
        /// analysis results is stored in the sequencing primer.
		/// </summary>
		/// <param name="sequencingPrimer">
		/// sequencing primer to analyze
		/// </param>
		/// <param name="autoPosition">
		/// true if the assay should determine the most optimum position for the sequencing primer in the target area
		/// </param>
		public void AnalyzeSequencingPrimer(SequencingPrimer sequencingPrimer, bool autoPosition)
		{
            // Analysis runs only for a primer with no stored results, so a caller wanting a fresh
            // analysis clears AnalysisResult first, as AnalyzePrimerSet does. A null primer is
            // ignored.
            if (sequencingPrimer != null && sequencingPrimer.AnalysisResult.Count == 0)
			{
				PrimerCollection sequencingPrimers = new PrimerCollection();
				sequencingPrimers.Add(sequencingPrimer);

				XmlDocument doc2 = new XmlDocument();
				// Each call builds a new controller from a copy of the current sequencing design
				// XML and the SequencingPrimerDesign warnings section, so settings edited since
				// the last call take effect.
				doc2.LoadXml(sequencingPrimerDesign.Xml);
                AnalysisController analysisController = new AnalysisController(doc2.DocumentElement, warningsDoc.SelectSingleNode("Warnings/SequencingPrimerDesign"), ApplicationType);

                // An empty template representation is treated as an error, not as nothing to do.
                if (Sequence.TemplateSequence.Representation.Length > 0)
                {
                    Region expandedTargetRegion = new Region();
                    Template t = Sequence.TemplateSequence;
                    if (Sequence.TargetRegion != null)
                    {
                        // The start is mapped with IncludeAdjacent.Right and the end with
                        // IncludeAdjacent.Left. The target region, given in curly-bracket
                        // notation, is converted to expanded polymorphic positions this way before
                        // its length is taken as end minus start.
                        expandedTargetRegion.Start = t.AlleleSpecificPositionMapper(Sequence.TargetRegion.Start, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.Expanded, IncludeAdjacent.Right);
                        expandedTargetRegion.Length = t.AlleleSpecificPositionMapper(Sequence.TargetRegion.End, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.Expanded, IncludeAdjacent.Left) - expandedTargetRegion.Start;
                    }
                    // The expanded target bounds are converted back to positions in the typed
                    // representation to cut out the target text, and the cut is labelled with the
                    // expanded start. For example, if expanded start 40 and end 52 map to typed
                    // positions 38 and 47, the new Template holds the 9 characters from typed
                    // position 38.
                    int start = t.PositionMapper(expandedTargetRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.AsTyped);
                    int end = t.PositionMapper(expandedTargetRegion.End, SequenceOutputNotation.Expanded, SequenceOutputNotation.AsTyped);
                    Template sequenceToAnalyze = new Template(t.Representation.Substring(start, end - start), expandedTargetRegion.Start);
                    
                    // The controller also receives the typed target region and the alignment
                    // offset; int.Parse throws when AlignOffset is not an integer string.
                    analysisController.AnalyzeSequencingPrimers(sequencingPrimers, Sequence.TemplateSequence, autoPosition, Sequence.TargetRegion.Start, Sequence.TargetRegion.Length, int.Parse(this.AlignOffset), sequenceToAnalyze);
                }
                else
                {
                    throw new Exception("No template sequence set.");
                }
                
            }
		}

		/// <summary>
		/// Analyze a forward PCR primer. Calls the AnalyzePCRPrimers method in the AnalysisController. The forward primer
		/// analysis results is stored in the primer.
		/// </summary>
		/// <param name="forwardPrimer">
		/// foward PCR primer to analyze
		/// </param>
		/// <param name="autoPosition">
		/// true if the assay should determine the most optimum position for the forward primer
		/// </param>
		public void AnalyzeFwdPCRPrimer(PCRPrimer forwardPrimer, bool autoPosition)
		{
            // Same rule as for sequencing primers: a null primer, or one that already holds
            // results, is left as it is.
            if (forwardPrimer != null &&forwardPrimer.AnalysisResult.Count == 0)
            {
                PrimerCollection forwardPCRprimers = new PrimerCollection();
                forwardPCRprimers.Add(forwardPrimer);

                XmlDocument doc2 = new XmlDocument();
                // Controllers for PCR primers use the PCRPrimerDesign settings and warning
                // section; the forward and reverse methods differ only in the primer they pass.
                doc2.LoadXml(pcrPrimerDesign.Xml);
                AnalysisController analysisController = new AnalysisController(doc2.DocumentElement, warningsDoc.SelectSingleNode("Warnings/PCRPrimerDesign"), ApplicationType);

                if (Sequence.TemplateSequence.Representation.Length > 0)
                {
                    analysisController.AnalyzePCRPrimers(forwardPCRprimers, Sequence.TemplateSequence, autoPosition, int.Parse(this.AlignOffset));
                }
                else
                {
                    throw new Exception("No template sequence set.");
                }
            }
		}

		/// <summary>
		/// Analyze a reverse PCR primer. Calls the AnalyzePCRPrimers method in the AnalysisController.
		/// The primer analysis results is stored to the given primer.
		/// </summary>
		/// <param name="reversePrimer">
		/// reverse primer to analyze
		/// </param>
		/// <param name="autoPosition">
		/// true if the assay should determine the most optimum position for the reverse primer
		/// </param>
		public void AnalyzeRevPCRPrimer(PCRPrimer reversePrimer, bool autoPosition)
		{
            // Mirrors AnalyzeFwdPCRPrimer for the reverse primer, including skipping a primer
            // whose results are already present.
            if (reversePrimer != null && reversePrimer.AnalysisResult.Count == 0)
            {
                PrimerCollection reversePCRprimers = new PrimerCollection();
                reversePCRprimers.Add(reversePrimer);

                XmlDocument doc2 = new XmlDocument();
                doc2.LoadXml(pcrPrimerDesign.Xml);
                AnalysisController analysisController = new AnalysisController(doc2.DocumentElement, warningsDoc.SelectSingleNode("Warnings/PCRPrimerDesign"), ApplicationType);

                if (Sequence.TemplateSequence.Representation.Length > 0)
                {
                    analysisController.AnalyzePCRPrimers(reversePCRprimers, Sequence.TemplateSequence, autoPosition, int.Parse(this.AlignOffset));
                }
                else
                {
                    throw new Exception("No template sequence set.");
                }
            }
		}

		/// <summary>
		/// Analyze a forward and a revers PCR primers
		/// </summary>
		/// <param name="forwardPCRPrimer">
		/// Forward primer to analyze
		/// </param>
		/// <param name="autoPosFwdPCRPrimer">
		/// true if automatic position of the forward primer
		/// </param>
		/// <param name="reversePCRPrimer">
		/// Reverse primer to analyze
		/// </param>
		/// <param name="autoPosRevPCRPrimer">
		/// true if automatic position of the reverse primer
		/// </param>
		/// <returns>
		/// Primer pair where one primer might have failed if the result is null.
		/// </returns>
		public PCRPrimerPair AnalyzePCRPrimerPair(PCRPrimer forwardPCRPrimer, bool autoPosFwdPCRPrimer, PCRPrimer reversePCRPrimer, bool autoPosRevPCRPrimer)
		{
			// Stays null when either primer is null; in that case nothing is analyzed and no event
			// is raised.
			PCRPrimerPair bestPCRPrimers = null;

			if (forwardPCRPrimer != null && reversePCRPrimer != null)
			{
				if (Sequence.TemplateSequence.Representation.Length > 0)
				{
					PrimerCollection forwardPCRPrimers = new PrimerCollection();
					forwardPCRPrimers.Add(forwardPCRPrimer);

					PrimerCollection reversePCRPrimers = new PrimerCollection();
					reversePCRPrimers.Add(reversePCRPrimer);

					XmlDocument doc2 = new XmlDocument();
					doc2.LoadXml(pcrPrimerDesign.Xml);
                    AnalysisController analysisController = new AnalysisController(doc2.DocumentElement, warningsDoc.SelectSingleNode("Warnings/PCRPrimerDesign"), ApplicationType);

                    // Both result lists are cleared first, so this always re-analyzes, even
                    // primers that already hold results.
                    forwardPCRPrimer.AnalysisResult.Clear();
                    reversePCRPrimer.AnalysisResult.Clear();
                    analysisController.AnalyzePCRPrimers(forwardPCRPrimers, Sequence.TemplateSequence, autoPosFwdPCRPrimer, int.Parse(this.AlignOffset));
                    analysisController.AnalyzePCRPrimers(reversePCRPrimers, Sequence.TemplateSequence, autoPosRevPCRPrimer, int.Parse(this.AlignOffset));
					// Combine analysis results from revesre and forward primers
					PrimerCollection PCRPrimers = analysisController.CombinePCRPrimers(forwardPCRPrimers, reversePCRPrimers);
					// Only the first combined pair is returned; an empty combination gives null,
					// which CombinePrimers then rejects as missing primers.
					bestPCRPrimers = PCRPrimers.Count > 0 ? (PCRPrimerPair)PCRPrimers[0] : null;

                    // Raised after every analysis here, even when the combination produced no
                    // pair.
                    PostPCRPrimerAnalysisCompleteEvent();
				}
				else
				{
					throw new Exception("No template sequence set.");
				}
			}
			return bestPCRPrimers;
		}

		/// <summary>
		/// Complete PCR and sequencing primer design with the given sequencing primer. Meaning positions and two regions are calculated and analyzed.
		/// The position with the best quality is chosen. This combination might however not be optimal.
		/// </summary>
		/// <param name="sequencingPrimer">
		/// sequencing primer, which should be used for PCR primer position calculations
		/// </param>
		/// <param name="autoPosSeqPrimer">
		/// true if the assay should determine the most optimum position for the sequencing primer in the target area
		/// </param>
		public void AnalyzePrimerSet(SequencingPrimer sequencingPrimer, bool autoPosSeqPrimer, PCRPrimer forwardPrimer, bool autoPosFwdPCRPrimer, PCRPrimer reversePrimer, bool autoPosRevPCRPrimer)
		{
			// Nothing happens when any of the three primers is null: no analysis, no change to
			// Analyzing and no event.
			try
			{
				if (sequencingPrimer != null && forwardPrimer != null && reversePrimer != null)
				{
					// Order matters: the settings snapshot is taken before analysis, the primers
					// are analyzed, the set is combined and made active, and only then is the
					// snapshot promoted and SequenceCombinationAnalysisComplete raised.
					this.SaveSettingsBeforeRun();
					Analyzing = true;

                    // Clearing forces AnalyzeSequencingPrimer to run, since it skips primers that
                    // already hold results.
                    if (sequencingPrimer.AnalysisResult != null)
                    {
                        sequencingPrimer.AnalysisResult.Clear();
                    }
					this.AnalyzeSequencingPrimer(sequencingPrimer, autoPosSeqPrimer);
					
					// Analyze pair of PCR primers	
					PCRPrimerPair analysedPCRPrimers = this.AnalyzePCRPrimerPair(forwardPrimer, autoPosFwdPCRPrimer, reversePrimer, autoPosRevPCRPrimer);
						
					// Analyzing is cleared before CombinePrimers runs, so the combination step and
					// the events it triggers see the flag off.
					Analyzing = false;

					// Set active primer set. Setting the active primer set will in turn set
					// the active primers of the assay.
					this.SetActivePrimerSet(CombinePrimers(sequencingPrimer, analysedPCRPrimers, autoPosSeqPrimer));

                    // Seq primer position may have been changed during combination analysis. As combination analysis doesn't return sequence primer, re-analyze the sequencing primer if AP option is on.
                    if (autoPosSeqPrimer)
                    {
                        sequencingPrimer.AnalysisResult.Clear();
                        this.AnalyzeSequencingPrimer(sequencingPrimer, false);
                    }

                    this.SaveSettingsAfterRun();
                    this.PostSequenceCombinationAnalysisCompleteEvent();
                }
			}
			catch (Exception ex)
			{
                // An aborted thread keeps Analyzing as it was, but every failure, the abort
                // included, is rethrown wrapped in NorlaroException with the original as inner
                // exception.
                if (ex.GetBaseException().GetType() != typeof(System.Threading.ThreadAbortException))
                {
					Analyzing = false;
                }
                throw new NorlaroException("Could not run Assay Design:\n" + ex.Message, ex);
			}
		}

        /// <summary>
        /// Analyze the current primer set again.
        /// </summary>
        public void ReAnalyzeActivePrimerSet()
        {
            try
            {
                // Re-runs analysis of the current active primers without auto-positioning, taking
                // the current settings as the new snapshot.
                SaveSettingsBeforeRun();
                Analyzing = true;

                if (this.ActiveSequencingPrimer != null)
                {
                    // The sequencing primer's sequence to analyze is recomputed before the primer
                    // is analyzed.
                    this.ActiveSequencingPrimer.CalculateSequenceToAnalyze(true);
                    AnalyzeSequencingPrimer(this.ActiveSequencingPrimer, false);
                }

                // Analyze pair of PCR primers	
                PCRPrimerPair analysedPCRPrimers = null;
                // The PCR pair is re-analyzed only when both PCR primers are active;
                // AnalyzePCRPrimerPair clears their results itself.
                if (this.ActiveFwdPCRPrimer != null && this.ActiveRevPCRPrimer != null)
                {
                    analysedPCRPrimers = this.AnalyzePCRPrimerPair(this.ActiveFwdPCRPrimer, false, this.ActiveRevPCRPrimer, false);
                }

                Analyzing = false;
                // Without both a pair result and a sequencing primer the active set is left
                // unchanged, but the snapshot is still promoted and the completion event still
                // raised.
                if (analysedPCRPrimers != null && this.ActiveSequencingPrimer != null)
                {
                    // Set active primer set. Setting the active primer set will in turn set
                    // the active primers of the assay.
                    SetActivePrimerSet(CombinePrimers(this.ActiveSequencingPrimer, analysedPCRPrimers, false));
                }

                SaveSettingsAfterRun();
                PostSequenceCombinationAnalysisCompleteEvent();
            }
            catch (Exception ex)
            {
                // As in AnalyzePrimerSet, only a non-abort failure clears Analyzing, and every
                // failure is rethrown wrapped.
                if (!ex.GetBaseException().GetType().Equals(typeof(System.Threading.ThreadAbortException)))
                {
                    Analyzing = false;
                }
                throw new NorlaroException("Could not run Assay Design:\n" + ex.Message, ex);
            }
        }

		/// <summary>
		/// Generates all possible primer sets for a certain analysis that is specified by all 
		/// settings in assay.
		/// All primer sets that meet the defined settings are then stored in a primerSetCollection. 
		/// All primer sets for this assay is returned by this method.
		/// </summary>
		/// <returns>
		/// a raw assay set
		/// </returns>
		public PrimerCollection GeneratePrimerSets()
		{
            try
            {
                // The region arithmetic below works in expanded coordinates, indexes into
                // template.ExpandedSequence; the Map… calls later convert the four search regions
                // to preferred-allele coordinates before the controller receives them.
                Template template = Sequence.TemplateSequence;
                int expLength = template.ExpandedSequence.Length;
                
                int seqRegionStart, seqRegionEnd;
                Region expandedTargetRegion = new Region();
                // The target bounds are converted from preferred-allele to expanded coordinates
                // with the same IncludeAdjacent choices as in AnalyzeSequencingPrimer.
                if (Sequence.TargetRegion != null)
                {
                    expandedTargetRegion.Start = template.AlleleSpecificPositionMapper(Sequence.TargetRegion.Start, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.Expanded, IncludeAdjacent.Right);
                    expandedTargetRegion.Length = template.AlleleSpecificPositionMapper(Sequence.TargetRegion.End, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.Expanded, IncludeAdjacent.Left) - expandedTargetRegion.Start;
                    
                    // Keep the minimum sequencing primer distance around the target region
                    seqRegionStart = System.Math.Max(0, expandedTargetRegion.Start - sequencingPrimerDesign.MinDistance);
                    // Both bounds are clamped to the expanded sequence. For example, with an
                    // expanded target from 100 to 120, MinDistance 2 and 500 bases, the sequencing
                    // region runs from 98 to 122.
                    seqRegionEnd = System.Math.Min(expLength - 1, expandedTargetRegion.End + sequencingPrimerDesign.MinDistance);
                }
                else
                {
                    // PrepareForCompleteAnalysis calls SetTargetRegion before this point, which
                    // fills a missing target from the polymorphisms when it finds a suitable one.
                    throw new NorlaroException("Please specify target regions.");
                }


                Region expandedSeqPrimer5PrimeRegion, expandedRevSeqPrimer5PrimeRegion,
                    expandedFwdPCRPrimerRegion, expandedRevPCRPrimerRegion;

                // The preliminary area widens the sequencing region by one minimum sequencing
                // primer length on each side, clamped to the sequence. With a sequencing region of
                // 98 to 122 and MinPrimerLength 15 it spans 83 to 137.
                int prelExpandedTargetStart = System.Math.Max(0, seqRegionStart - SequencingPrimerDesign.MinPrimerLength);
                int prelExpandedTargetEnd = System.Math.Min(expLength - 1, seqRegionEnd + SequencingPrimerDesign.MinPrimerLength);

                // A locked forward sequencing primer moves the area's left edge to its priming
                // position, and a locked reverse one moves the right edge to its priming position
                // plus length. The reverse PCR region may reach at most MaxAmpliconLength past the
                // left edge, and the forward PCR region may start at most MaxAmpliconLength before
                // the right edge.
                if (seqPrimerLocked && activeSequencingPrimer != null && !activeSequencingPrimer.Reverse)
                {
                    prelExpandedTargetStart = activeSequencingPrimer.GlobalPrimingPosition;
                    // calculate PCR reg also as seqprimer length may have changed, in which case
                    // "old" FwdPCR reg goes inside fwd seqprimer, which is illegal
                    expandedFwdPCRPrimerRegion = CalculateForwardPCRRegion(prelExpandedTargetEnd, expandedTargetRegion.Start);
                }
                if (seqPrimerLocked && activeSequencingPrimer != null && activeSequencingPrimer.Reverse)
                {
                    prelExpandedTargetEnd = activeSequencingPrimer.GlobalPrimingPosition + activeSequencingPrimer.Length;
                    // calculate PCR reg also as seqprimer length may have changed, in which case
                    // "old" RevPCR reg goes inside rev seqprimer, which is illegal
                    expandedRevPCRPrimerRegion = CalculateReversePCRRegion(prelExpandedTargetStart, expandedTargetRegion.End, expLength);
                }

                // A PCR region set on the sequence is used as given; otherwise it is derived from
                // the area and the target. For example, with right edge 137, MaxAmpliconLength 200
                // and target start 100, the forward region starts at 0 with length 100.
                if (Sequence.IsForwardPCRPrimerRegionSet())
                {
                    expandedFwdPCRPrimerRegion = Sequence.ForwardPCRPrimerRegion;
                }
                else
                {
                    expandedFwdPCRPrimerRegion = CalculateForwardPCRRegion(prelExpandedTargetEnd, expandedTargetRegion.Start);
                }
				
                if (Sequence.IsReversePCRPrimerRegionSet())
                {
                    expandedRevPCRPrimerRegion = Sequence.ReversePCRPrimerRegion;
                }
                else
                {
				    expandedRevPCRPrimerRegion = CalculateReversePCRRegion(prelExpandedTargetStart, expandedTargetRegion.End, expLength);
                }


                // Validate PCR primer setup and throw error message exception if needed
                int ampLength = expandedRevPCRPrimerRegion.Start - (expandedFwdPCRPrimerRegion.Start + expandedFwdPCRPrimerRegion.Length) + pcrPrimerDesign.MinPrimerLength * 2;
                // ampLength is the shortest possible amplicon: the gap from the end of the forward
                // region to the start of the reverse region plus two minimum PCR primer lengths.
                // For example, forward region at 50 with length 40, reverse start 300 and
                // MinPrimerLength 20 give 300 - 90 + 40 = 250, which fails against a maximum of
                // 200.
                if (ampLength > pcrPrimerDesign.MaxAmpliconLength)
                {
                    throw new NorlaroException("Could not generate primer pairs with current amplicon length settings (max amplicon length = " + pcrPrimerDesign.MaxAmpliconLength.ToString() + ").");
                }

                // Sequencing primer forward and reverse region
                expandedSeqPrimer5PrimeRegion = CalculateForwardSequencingPrimerRegion(expandedTargetRegion, expLength);
                expandedRevSeqPrimer5PrimeRegion = CalculateReverseSequencingPrimerRegion(expandedTargetRegion, expLength);
                             
                // The Map… calls change the Region objects they receive, so after these four lines
                // all search regions are in preferred-allele coordinates.
                MapForwardSequencingPrimerRegion(template, expandedSeqPrimer5PrimeRegion);
                MapReverseSequencingPrimerRegion(template, expandedRevSeqPrimer5PrimeRegion);
                MapForwardPCRPrimerRegion(template, expandedFwdPCRPrimerRegion);
                MapReversePCRPrimerRegion(template, expandedRevPCRPrimerRegion);

                // Initial set of PCR primer and sequence primers
                // Used for initialization of settings accordingly
                PCRPrimer fwdLockedPrimer = null;
                PCRPrimer revLockedPrimer = null;
                SequencingPrimer seqLockedPrimer = null;

                // Locked primers are passed to the controller as fixed; a locked primer without
                // results is analyzed first, without auto-positioning, so it arrives with its
                // results.
                if (fwdPCRPrimerLocked)
                {
                    if (activeFwdPCRPrimer != null && activeFwdPCRPrimer.AnalysisResult.Count == 0)
                    {
                        this.AnalyzeFwdPCRPrimer(activeFwdPCRPrimer, false);
                    }
                    fwdLockedPrimer = activeFwdPCRPrimer;
                }
                if (revPCRPrimerLocked)
                {
                    if (activeRevPCRPrimer != null && activeRevPCRPrimer.AnalysisResult.Count == 0)
                    {
                        this.AnalyzeRevPCRPrimer(activeRevPCRPrimer, false);
                    }
                    revLockedPrimer = activeRevPCRPrimer; 
                }
                if (seqPrimerLocked)
                {
                    if (activeSequencingPrimer != null && activeSequencingPrimer.AnalysisResult.Count == 0)
                    {
                        this.AnalyzeSequencingPrimer(activeSequencingPrimer, false);
                    }
                    seqLockedPrimer = activeSequencingPrimer;
                }

                // Determine on which strand seq primers should be generated, based on the biotinylated primer.
                // Otherwise, base the decision on the sequencing primer design settings.
                bool generateForwardPrimers = true;
                bool generateReversePrimers = true;

                // A biotinylated forward PCR primer allows only reverse sequencing primers, and a
                // biotinylated reverse one only forward sequencing primers; with none, the
                // sequencing design settings decide, and both strands may be used.
                switch(this.biotinylatedPrimer)
                {
                    case PrimerType.ForwardPCRPrimer:
                        generateForwardPrimers = false;
			            generateReversePrimers = true;
			            break;
		 	        case PrimerType.ReversePCRPrimer:
			            generateForwardPrimers = true;
			            generateReversePrimers = false;
			            break;
			        default:
				        generateForwardPrimers = sequencingPrimerDesign.GenerateForwardPrimers;
				        generateReversePrimers = sequencingPrimerDesign.GenerateReversePrimers;
				        break;
                }

                PrimerCollection primerSets = new PrimerCollection();
                if (fwdPCRPrimerLocked && revPCRPrimerLocked && this.seqPrimerLocked)
                {
                    // When all three primers are locked only one primer set can be generated hence
                    // ID is put to zero to prevent overwritting assay file with multiple analysis. 
                    // Additionally, in manual analysis, no analysis accross all polymorphism is needed.

                    // Initialize ids for primers that doesnt't get analyzed with permutations
                    activeSequencingPrimer.ID = 0;
                    activeFwdPCRPrimer.ID = 0;
                    ActiveRevPCRPrimer.ID = 0;

                    // With all three locked nothing is generated: the active primers are analyzed
                    // as one set, and that set, now active, is the only result. The IDs of 0 let
                    // SeparatePCRAndSequencePrimers name them S1, F1 and R1.
                    this.AnalyzePrimerSet(activeSequencingPrimer, false, activeFwdPCRPrimer, false, activeRevPCRPrimer, false);
                    primerSets.Add(this.activePrimerSet);
                    return primerSets;
                }
                else
                {
                    // Get target region sequence needed for calculations
                    int start = template.PositionMapper(expandedTargetRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.AsTyped);
                    int end = template.PositionMapper(expandedTargetRegion.End, SequenceOutputNotation.Expanded, SequenceOutputNotation.AsTyped);
                    Template subtemplate = new Template(template.Representation.Substring(start, end - start), start);

                    // The generating controller receives the combined Setup document from
                    // AllSettings and the whole warnings document, since it evaluates PCR primers,
                    // sequencing primers and sets together.
                    XmlDocument doc = AllSettings();
                    AnalysisController analysisController = new AnalysisController(doc.DocumentElement, warningsDoc.DocumentElement, ApplicationType);
                    // Controller progress is relayed to this assay's own events while generation
                    // runs.
                    analysisController.AnalysisProgress += new AnalysisProgressEventHandler(this.CAssay_AnalysisProgress);
                    analysisController.AnalysisProgressResults += new AnalysisProgressResultsEventHandler(this.CAssay_AnalysisProgressResults);

                    // A null locked primer means that kind of primer is free to vary; the last
                    // argument is the parsed alignment offset.
                    primerSets = analysisController.GenerateAndAnalyzePrimerSets(template, fwdLockedPrimer, revLockedPrimer, seqLockedPrimer, expandedFwdPCRPrimerRegion, expandedRevPCRPrimerRegion,
                        expandedSeqPrimer5PrimeRegion, expandedRevSeqPrimer5PrimeRegion, generateForwardPrimers, generateReversePrimers, pcrPrimerDesign.AllowPrimerOverSNP, sequencingPrimerDesign.AllowPrimerOverSNP, Sequence.TargetRegion, subtemplate, int.Parse(alignOffset));
                }
                return primerSets;
            }
            catch (Exception exp)
            {
		        // Every failure, including the NorlaroExceptions thrown above, is rewrapped with the
		        // same message, so callers see one exception type.
		        throw new NorlaroException(exp.Message, exp);					
            }
		}

		/// <summary>
        /// Select the final primer set
		/// </summary>
		/// <param name="primerSet">
		/// The primer set to be selected.
		/// </param>
		public void SetFinalPrimerSet(PrimerSet primerSet)
		{
			// SaveAssayXml writes the entry node only while a final set is stored here and the
			// assay is not an extension assay.
			results.FinalPrimerSet = primerSet;
		}

		/// <summary>
        /// Combine two pcr primers and one sequencing primer to create a primer set.
        /// Values of primer set analysis results are stored with respect to the analysis controller settings, which is a primer set design xml object assigned when analyzing sequencing primers.
		/// </summary>
		/// <param name="seqPrimer">
		/// the sequencing primer
		/// </param>
		/// <param name="PCRPrimers">
		/// the PCRprimers
		/// </param>
		/// <param name="autoPosSeqPrimer">
		/// true if the assay should determine the most optimum position for the sequencing primer in the target area
		/// </param>
		/// <returns>
		/// a primer set containing the two pcr primers and the sequencing primer
		/// </returns>
		private PrimerSet CombinePrimers(SequencingPrimer seqPrimer, PCRPrimerPair PCRPrimers, bool autoPosSeqPrimer)
		{
			// Both inputs are required; a null pair, as AnalyzePCRPrimerPair returns when
			// combination yields nothing, is reported as missing primers.
			if (PCRPrimers != null && seqPrimer !=null)
			{
				// The set is wrapped in a one-element collection for the controller, and the same
				// PrimerSet object is returned once it has been analyzed.
				PrimerCollection primerSet = new PrimerCollection();

				// Get final primer set 
				primerSet.Add(new PrimerSet(PCRPrimers,(SequencingPrimer) seqPrimer));

				// Copy seq primer setup to primer set
				XmlDocument doc = new XmlDocument();
				// The controller starts from the primer set design and its warnings and then
				// receives the sequencing design and its warnings, so the combination analysis has
				// both.
				doc.LoadXml(this.primerSetDesign.Xml);
                AnalysisController analysisController = new AnalysisController(doc.DocumentElement, this.warningsDoc.SelectSingleNode("Warnings/PrimerSetDesign"), ApplicationType);

				XmlDocument doc2 = new XmlDocument();
				doc2.LoadXml(this.sequencingPrimerDesign.Xml);
                analysisController.InitializeSequencingPrimerDesign(doc2.SelectSingleNode("SequencingPrimerDesign"), this.warningsDoc.SelectSingleNode("Warnings/SequencingPrimerDesign"), ApplicationType);

				// Only a null representation is rejected here.
				if (Sequence.TemplateSequence.Representation != null)
				{
					// Run combination analysis with evaluation and store results
					analysisController.AnalyzePrimerSet(primerSet, Sequence.TemplateSequence, autoPosSeqPrimer);
                    // The placement rules are checked after the analysis, which may have moved an
                    // auto-positioned sequencing primer; any broken rule aborts with all messages
                    // joined.
                    String message = CheckPrimerValidity(seqPrimer, PCRPrimers.ForwardPrimer, PCRPrimers.ReversePrimer, Sequence.TargetRegion);
					if (message.Length > 0)
					{
						throw new NorlaroException(message);
					}


					return (PrimerSet)primerSet[0];

				}
				else
				{
					throw new Exception("Can't run combination analysis because no template sequence is set.");
				}
				
			}
			else
			{
				throw new Exception("Can't run combination analysis because all primers are not set.");
			}
		}
		
		/// <summary>
		/// Check so that the sequencing primer reads the target region, the target region lies
		/// between the PCR primers and the sequencing primer lies on the amplicon
		/// </summary>
		/// <returns>an errormessage if the primers are not placed correctly.</returns>
		public string CheckPrimerValidity(SequencingPrimer seqPrimer, PCRPrimer fwdPCRPrimer, PCRPrimer revPCRPrimer, Region targetRegion)
		{
			// Messages accumulate one line each, so several broken rules are reported together,
			// and an empty string means every applied check passed. A null primer skips the checks
			// that need it.
			string errMessPrimerSpan = "";
			if (seqPrimer != null)
			{
                // A reverse sequencing primer must start at or after the target end, and a forward
                // one must end at or before the target start. For example, with a target from 100
                // to 120, a forward primer at 85 with length 20 ends at 105 and fails, while one
                // at 80 ends at 100 and passes.
                if (seqPrimer.Reverse)
                {
                    if (seqPrimer.GlobalPrimingPosition < targetRegion.End)
                    {
                        errMessPrimerSpan += "The sequencing primer will not read the target region.\n";
                    }
                }
                else
                {
                    if (seqPrimer.GlobalPrimingPosition + seqPrimer.Length > targetRegion.Start)
                    {
                        errMessPrimerSpan += "The sequencing primer will not read the target region.\n";
                    }
                }
			}

            bool errTargetRegionOutOfArea = false;
            // The forward PCR primer must end at or before the target start and the reverse PCR
            // primer must begin at or after the target end; either failure gives one shared
            // message.
            if (fwdPCRPrimer != null)
            {
                if (fwdPCRPrimer.GlobalPrimingPosition + fwdPCRPrimer.Length > targetRegion.Start)
                {
                    errTargetRegionOutOfArea = true;
                }
            }

            if (revPCRPrimer != null)
            {
                if (revPCRPrimer.GlobalPrimingPosition < targetRegion.End)
                {
                    errTargetRegionOutOfArea = true;
                }
            }

            if (errTargetRegionOutOfArea)
            {
                errMessPrimerSpan += "The target region must be within the area between the forward and reverse PCR primers.\n";
            }

            // With all three primers, the sequencing primer must lie inside the span from the
            // forward PCR primer's position to the reverse PCR primer's end. For example, PCR
            // primers at 50 and 300 with reverse length 20 span 50 to 320, so a sequencing primer
            // at 310 with length 15 ends at 325 and fails.
            if (seqPrimer != null && fwdPCRPrimer != null && revPCRPrimer != null)
            {
                int seqPrimerBegin = seqPrimer.GlobalPrimingPosition;
                int seqPrimerEnd = seqPrimer.GlobalPrimingPosition + seqPrimer.Length;
                int pcrPrimerBegin = fwdPCRPrimer.GlobalPrimingPosition;
                int pcrPrimerEnd = revPCRPrimer.GlobalPrimingPosition + revPCRPrimer.Length;
                if (seqPrimerEnd > pcrPrimerEnd || seqPrimerBegin < pcrPrimerBegin)
                {
                    errMessPrimerSpan += "The sequencing primer is not completely on the amplicon.\n";
                }
            }
			return errMessPrimerSpan;
		}

		/// <summary>
		/// Save assay to XML file. 
		/// </summary>
		private void SaveAssayXml()
		{
			// Overwrites the file at path. The Xml setter finds each element by name, so the
			// element order is not needed on load, and no XML declaration is written, so the file
			// opens directly with the pdex root that the setter checks for.
			XmlTextWriter assayXmlWriter = new XmlTextWriter(path, System.Text.Encoding.UTF8);
			assayXmlWriter.WriteStartElement("pdex");
			assayXmlWriter.WriteAttributeString("type", "PSQ Assay Design");
			assayXmlWriter.WriteAttributeString("major_version", "1");
			assayXmlWriter.WriteAttributeString("minor_version", "1");

			// Save assay settings
            assayXmlWriter.WriteStartElement("Name");
            string pathName = this.PathToName();
            if (pathName != null)
            {
                assayXmlWriter.WriteString(name);
            }
            else
            {
                assayXmlWriter.WriteString(name);
            }
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("User");
            assayXmlWriter.WriteString(User);
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("Description");
            assayXmlWriter.WriteString(this.Description);
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("CreatedDate");
            // The setter parses these strings back with DateTime.Parse under the culture in use at
            // load time.
            assayXmlWriter.WriteString(createdDate.ToShortDateString() + " " + createdDate.ToShortTimeString());
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("ChangedDate");
            assayXmlWriter.WriteString(changedDate.ToShortDateString() + " " + changedDate.ToShortTimeString());
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("TargetPoly");
            assayXmlWriter.WriteString(Sequence.PolyNames);
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("Notes");
            // Only the file copy is cut to 2000 characters; the in-memory notes keep their full
            // text, and ToXml writes them uncut.
            if (notes.Length > 2000)
            {
                assayXmlWriter.WriteString(notes.Substring(0, 2000));
            }
            else
            {
                assayXmlWriter.WriteString(notes);
            }
            assayXmlWriter.WriteEndElement();

            assayXmlWriter.WriteStartElement("Application");
            assayXmlWriter.WriteString(application.ToString());
            assayXmlWriter.WriteEndElement();
            
			// Each region is written as Start and Length children, which the Xml setter turns back
			// into Region objects.
			assayXmlWriter.WriteStartElement("ForwardPCRPrimerRegion");
			assayXmlWriter.WriteStartElement("Start");
			assayXmlWriter.WriteString(this.sequence.ForwardPCRPrimerRegion.Start.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteStartElement("Length");
			assayXmlWriter.WriteString(sequence.ForwardPCRPrimerRegion.Length.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteEndElement();

			assayXmlWriter.WriteStartElement("ReversePCRPrimerRegion");
			assayXmlWriter.WriteStartElement("Start");
			assayXmlWriter.WriteString(this.sequence.ReversePCRPrimerRegion.Start.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteStartElement("Length");
			assayXmlWriter.WriteString(sequence.ReversePCRPrimerRegion.Length.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteEndElement();

			assayXmlWriter.WriteStartElement("TargetRegion");
			assayXmlWriter.WriteStartElement("Start");
			assayXmlWriter.WriteString(sequence.TargetRegion.Start.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteStartElement("Length");
			assayXmlWriter.WriteString(sequence.TargetRegion.Length.ToString());
			assayXmlWriter.WriteEndElement();
			assayXmlWriter.WriteEndElement();

			assayXmlWriter.WriteStartElement("AlignOffset");
			assayXmlWriter.WriteString(alignOffset);
			assayXmlWriter.WriteEndElement();

			// Save sequence
            XmlTextReader reader = new XmlTextReader(this.sequence.Xml, XmlNodeType.Element, null);
			assayXmlWriter.WriteNode(reader,true);

			// Save settings
			reader = new XmlTextReader(this.analysedPCRSettings, XmlNodeType.Element, null);
			assayXmlWriter.WriteNode(reader,true);

			reader = new XmlTextReader(this.analysedSeqSettings, XmlNodeType.Element, null);
			assayXmlWriter.WriteNode(reader,true);
				
			reader = new XmlTextReader(this.analysedPrimerSetSettings, XmlNodeType.Element, null);
			assayXmlWriter.WriteNode(reader,true);


			// Compress assay results and save as binary filestream
			// Throws exception if license key isn't valid
			byte[] data = results.WriteToStream();
			int length = data.GetLength(0);
			Licenser.LicenseKey = "<xceed-license-key>";
			data = QuickCompression.Compress(data);

			// Save binary data as base64 (This makes the file readable when xml is opened in a wordprocessor)
			assayXmlWriter.WriteStartElement("AssayResults");
			assayXmlWriter.WriteAttributeString("BaseLength", length.ToString());
			assayXmlWriter.WriteAttributeString("Length", data.GetLength(0).ToString());
			assayXmlWriter.WriteBase64(data, 0, data.GetLength(0));
			assayXmlWriter.WriteEndElement();

			// Save entryimport if there is information to save
			if (results.FinalPrimerSet != null && ApplicationType != AssayType.ExtensionAssay)
			{
				// Create entry node
				XmlDocument entryNode = CreateEntryNode();
                // The entry node is the final primer set report run through EntryImport.xsl; it is
                // copied only when the transform produced content.
                if (entryNode.HasChildNodes)
                {
                    reader = new XmlTextReader(entryNode.DocumentElement.OuterXml, XmlNodeType.Element, null);
                    assayXmlWriter.WriteNode(reader,true);
                }
				assayXmlWriter.WriteEndElement();
			}
			// Write the XML to file and close the writer
			assayXmlWriter.Close();
		}

		/// <summary>
		/// Save assay. Uses the same path as when loading assay.
		/// </summary>
        public bool SaveAssay()
		{
            bool saveSucceeded = false;
			// Without a path nothing is written and false is returned; a new assay gets its path
			// through SaveAssayAs.
			if (this.path != null)
			{
				// ChangedDate is stamped before writing so the file carries the save time;
				// isEdited is cleared only after SaveAssayXml returns, so a save that throws
				// leaves the assay marked edited.
				this.ChangedDate = System.DateTime.Now;

                this.SaveAssayXml();
				
				isEdited = false;
                saveSucceeded = true;
			}

            return saveSucceeded;
		}

		/// <summary>
		/// Save assay as a new XML file
		/// </summary>
		/// <param name="assayPath"></param>
        public bool SaveAssayAs(string assayPath)
		{
            bool saveSucceeded = false;
            // A path is taken when the project reports it unique or when it equals the current
            // one. The field is set directly, bypassing the Path setter's character replacement,
            // and before saving so that SaveAssay sees a non-null path; AssayPathChanged follows
            // the save.
            if (parent.UniqueAssayPath(assayPath) || this.path == assayPath)
            {
                this.path = assayPath;          
                saveSucceeded = this.SaveAssay();

                isEdited = false;
                PostAssayPathChangedEvent();
                saveSucceeded = true;
            }

            return saveSucceeded;
		}

		/// <summary>
		/// Method for importing a genbank file. The text in the header section is set as
		/// the notes and the sequence in the origin is returned as a string
		/// </summary>
		/// <param name="filepath"></param>
		public string ImportGenBank(string filepath)
		{
			// Header lines starting with LOCUS, DEFINITION, ACCESSION, VERSION, SOURCE or ORGANISM
			// become the notes, replacing any existing notes; the lines between ORIGIN and the //
			// terminator are returned as read, each followed by CRLF.
			string line = string.Empty;
			string notesToAppend = string.Empty;

			FileInfo fInfo = new FileInfo(filepath);
			// The file size in bytes serves as the builder's starting capacity.
			int initSize = (int) fInfo.Length;

			System.Text.StringBuilder sequence = new System.Text.StringBuilder(initSize);

			try
			{
				using (StreamReader sr = new StreamReader(filepath))
				{
					// Reading ends at end of file or at the first empty line, so anything after a
					// blank line is ignored.
					while((line = sr.ReadLine()) != null && line.Length > 0)
					{
						if (line.StartsWith("LOCUS", StringComparison.Ordinal) || 
								line.StartsWith("DEFINITION", StringComparison.Ordinal) ||
								line.StartsWith("ACCESSION", StringComparison.Ordinal) ||
								line.StartsWith("VERSION", StringComparison.Ordinal) ||
								line.StartsWith("SOURCE", StringComparison.Ordinal) ||
								line.StartsWith("ORGANISM", StringComparison.Ordinal))
						{
							notesToAppend += line + "\r\n";
						}

						if (line.StartsWith("ORIGIN", StringComparison.Ordinal))
						{
							line = sr.ReadLine();
							// Lines are copied until one starts with //; a line shorter than two
							// characters, or end of file before //, makes this throw, and the
							// import fails with NorlaroException.
							while(!line.Substring(0, 2).Equals("//"))
							{
								sequence.Append(line + "\r\n");
								line = sr.ReadLine();							
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new NorlaroException("Could not import sequence: " + e.Message, e);
			}			

			// Notes are replaced only after the whole file was read, so a failed import leaves
			// them unchanged; the assignment raises NotesChanged and marks the assay edited.
			this.Notes = notesToAppend;		
			return sequence.ToString();
		}

		/// <summary>
		/// Method for importing a EMBL file. The text in the header section is set as
		/// the notes and the sequence is returned as a string
		/// </summary>
		/// <param name="filepath"></param>
		public string ImportEMBL(string filepath)
		{
			// Works like ImportGenBank with EMBL's two-letter line codes: ID, AC, SV, DE and OS
			// lines become the notes, and the lines after SQ up to // are returned.
			string line = string.Empty;
			string notesToAppend = string.Empty;

			FileInfo fInfo = new FileInfo(filepath);
			int initSize = (int) fInfo.Length;

			System.Text.StringBuilder sequence = new System.Text.StringBuilder(initSize);

			try
			{
				using (StreamReader sr = new StreamReader(filepath))
				{
					while((line = sr.ReadLine()) != null && line.Length > 0)
					{
						// Every non-empty line needs at least two characters, since Substring(0,
						// 2) throws on a one-character line and the import then fails.
						if (line.Substring(0, 2).Equals("ID") || 
							line.Substring(0, 2).Equals("AC") ||
							line.Substring(0, 2).Equals("SV") ||
							line.Substring(0, 2).Equals("DE") ||
							line.Substring(0, 2).Equals("OS"))
						{
							notesToAppend += line + "\r\n";
						}

						if (line.Substring(0, 2).Equals("SQ"))
						{
							line = sr.ReadLine();
							while(!line.Substring(0, 2).Equals("//"))
							{
								sequence.Append(line + "\r\n");
								line = sr.ReadLine();							
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new NorlaroException("Could not import sequence: " + e.Message, e);
			}

			this.Notes = notesToAppend;					
			return sequence.ToString();
		}

		/// <summary>
		/// Method for importing a FASTA file. The comment is set as the
		/// notes of the assay. Also the assay name is renamed to the fasta comment 
		/// </summary>
		/// <param name="sr"></param>
		public string ImportFASTA(StreamReader sr)
		{
            // Only the first record is read: its > line supplies the notes, the following lines
            // are joined without line breaks, and a second > ends reading. Text before the first >
            // is collected too but discarded when that header resets the builder.
            string line = string.Empty;
            char c;

            System.Text.StringBuilder sequence = new System.Text.StringBuilder();
            bool recordStart = false;
            String notes = "";

            try
            {
                while (sr.Peek() != -1)
                {
                    c = (char)sr.Peek();
                    if (c.Equals('>'))
                    {
                        if (recordStart)
                        {
                            break;
                        }
                        recordStart = true;
                        line = sr.ReadLine();
                        // The header text after > becomes the notes; a header of only > gives
                        // empty notes.
                        notes = line.Substring (1, line.Length - 1);
                        
                        sequence = new System.Text.StringBuilder();
                    }
                    else
                    {
                        line = sr.ReadLine();
                        sequence.Append(line);
                        // Dots, dashes and underscores are removed from the whole collected text
                        // after every line, so these gap characters never reach the returned
                        // sequence.
                        sequence.Replace(".", "");
                        sequence.Replace("-", "");
                        sequence.Replace("_", "");
                    }
                }
                // The limit applies after gap characters are removed; 10001 remaining characters
                // fail the import.
                if (sequence.Length > 10000)
                {
                    throw new NorlaroException("Sequence length (including polymorphism notation) exceeds 10000 characters");
                }
            }
            catch (Exception exc)
            {
                throw new NorlaroException("Could not import sequence: " + exc.Message, exc);
            }

            // The header becomes the notes and its first 50 characters the assay name, where the
            // AssayName setter turns disallowed characters into spaces.
            this.Notes = notes;

            if (this.Notes.Length > 50)
            {
                this.AssayName = this.Notes.Substring(0, 50);
            }
            else
            {
                this.AssayName = this.Notes;
            }

            return sequence.ToString();
		}

        /// <summary>
        /// used to control if assay seems valid enough to be presented
        /// </summary>
        /// <returns></returns>
        public bool Empty()
        {
            // RunComplete returns early for an assay that counts as empty here.
            if (this.Sequence.TemplateSequence.Subsequences.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the currently active primerSet in the list above the graph, containing all
        /// primers together with their score and overlaps.
        /// </summary>
        public int AddActivePrimerSetToList(Telvonix.SequenceFramework.Analysis.SortOrder sortOrder, bool uniqueSeqPrimer)
        {
            // With uniqueSeqPrimer a position filter is handed to the results list; a negative
            // index from the list marks the active set as manually edited.
            SequencingPrimerPositionFilter positionFilter = uniqueSeqPrimer ? new SequencingPrimerPositionFilter() : null;
            int index = results.AddPrimerSetToList(activePrimerSet, new ScoreComparer(sortOrder, Sequence.TargetRegion), positionFilter);
            if (activePrimerSet != null && index < 0)
            {
                activePrimerSet.ManualEdited = true;
            }
            return index;
        }

        /// <summary>
        /// Removes the currently active primerSet from the list above the graph, containing all
        /// primers together with their score and overlaps.
        /// </summary>
        public void RemoveActivePrimerSetFromList(Telvonix.SequenceFramework.Analysis.SortOrder sortOrder, bool uniqueSeqPrimer)
        {
            SequencingPrimerPositionFilter positionFilter = uniqueSeqPrimer ? new SequencingPrimerPositionFilter() : null;
            results.RemovePrimerSetFromList(activePrimerSet, new ScoreComparer(sortOrder, Sequence.TargetRegion), positionFilter);
        }

        /// <summary>
        /// Sorts list of primersets according to the supplied order
        /// </summary>
        /// <param name="sortOrder">order in which to sort the primerset list</param>        
        /// <param name="uniqueSeqPrimer">true if only primer sets with unique sequencing primer positions should be listed</param>
        public void SortPrimerSetResults(Telvonix.SequenceFramework.Analysis.SortOrder sortOrder, bool uniqueSeqPrimer)
        {
            SequencingPrimerPositionFilter positionFilter = uniqueSeqPrimer ? new SequencingPrimerPositionFilter() : null;
            results.SortPrimerSetResults(new ScoreComparer(sortOrder, Sequence.TargetRegion), positionFilter);
        }

		/// <summary>
		/// Creates a name for the saved assay from the path.
		/// </summary>
		/// <returns>
		/// name for the assay
		/// </returns>
		public string PathToName()
		{
			string name = null;
			if (this.path != null)
			{
				// A backslash or a slash ends a directory, and the name ends at the first dot. For
				// example, "C:\x\assay.v2.xml" gives "assay".
				string[] dirs = this.path.Split('\\', '/');
				string file = dirs[dirs.Length - 1];
				string[] fields = file.Split('.');
				name = fields[0];
			}
			return name;
		}

        /// <summary>
        /// Asks the user whether existing analysis results may be removed and removes them if so.
        /// </summary>
        /// <returns>true if there are no results left</returns>
        public bool ClearAnalysisResults(string message)
        {
            // The dialog appears only when there is something to remove, that is combination
            // results or any active primer. Answering No keeps everything and returns false.
            if ((this.Results.CombinationResults != null && this.Results.CombinationResults.Count > 0) || this.ActiveFwdPCRPrimer != null || this.ActiveRevPCRPrimer != null || this.ActiveSequencingPrimer != null)
            {
                DialogResult res = MessageBox.Show(message, POPUPCAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    this.ForceRemovalOfAnalysisResults();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Removes all analysis results without asking.
        /// </summary>
        public void ForceRemovalOfAnalysisResults()
        {
            // Clears the combination results and the final set, then the active primers' results,
            // keeping primers that belong to the current template.
            if ((this.Results.CombinationResults != null && this.Results.CombinationResults.Count > 0) || this.ActiveFwdPCRPrimer != null || this.ActiveRevPCRPrimer != null || this.ActiveSequencingPrimer != null)
            {
                Results.ClearResults();
                this.Results.FinalPrimerSet = null;

                RemoveAnalysisResultFromActivePrimers(false);
            }
        }

        /// <summary>
        /// Remove all analysis results
        /// </summary>
        public void RemoveAnalysisResultFromActivePrimers(bool ForceRemovalOfActivePrimerSet)
        {
            // An active primer is kept, with its results cleared, only when its Template equals
            // the sequence's current template under == and removal is not forced. Otherwise it is
            // unset through its SetActive… method, which also clears the matching lock and the
            // active set and raises the change event.
            if (this.ActiveSequencingPrimer != null && this.Sequence.TemplateSequence == this.ActiveSequencingPrimer.Template && !ForceRemovalOfActivePrimerSet)
            {
                if (this.ActiveSequencingPrimer.AnalysisResult != null)
                {
                    this.ActiveSequencingPrimer.AnalysisResult.Clear();
                }
                if (this.ActiveSequencingPrimer.S2A.AnalysisResult != null)
                {
                    this.ActiveSequencingPrimer.S2A.AnalysisResult.Clear();
                }
            }
            else
            {
                this.SetActiveSequencingPrimer(null);
            }

            if (this.ActiveFwdPCRPrimer != null && this.Sequence.TemplateSequence == this.ActiveFwdPCRPrimer.Template && !ForceRemovalOfActivePrimerSet)
            {
                if (this.ActiveFwdPCRPrimer.AnalysisResult != null)
                {
                    this.ActiveFwdPCRPrimer.AnalysisResult.Clear();
                }
            }
            else
            {
                this.SetActiveFwdPCRPrimer(null);
            }

            if (this.ActiveRevPCRPrimer != null && this.Sequence.TemplateSequence == this.ActiveRevPCRPrimer.Template && !ForceRemovalOfActivePrimerSet)
            {
                if (this.ActiveRevPCRPrimer.AnalysisResult != null)
                {
                    this.ActiveRevPCRPrimer.AnalysisResult.Clear();
                }
            }
            else
            {
                this.SetActiveRevPCRPrimer(null);
            }

            // The active set may already be null here, since unsetting any primer above clears it.
            if (this.ActivePrimerSet != null)
            {
                if (this.ActivePrimerSet.AnalysisResult != null)
                {
                    this.ActivePrimerSet.AnalysisResult.Clear();
                }

                if (this.ActivePrimerSet.PCRPrimers != null && this.ActivePrimerSet.PCRPrimers.AnalysisResult != null)
                {
                    this.ActivePrimerSet.PCRPrimers.AnalysisResult.Clear();
                }
            }
        }

        /// <summary>
        /// Creates an XML document containing all the xml settings from the different tabs in the primer designer
        /// </summary>
        /// <returns></returns>
        private XmlDocument AllSettings()
        {
            // Wraps the three design sections in one Setup root, the same layout as the defaults
            // file, for the generating controller.
            XmlDocument doc = new XmlDocument();
            String pcrSettings = pcrPrimerDesign.Xml;
            String seqSettings = sequencingPrimerDesign.Xml;
            String primerSetSettings = primerSetDesign.Xml;
            string settings = "<Setup>" + pcrSettings + seqSettings + primerSetSettings + "</Setup>";
            doc.LoadXml(settings);
            return doc;
        }

        /// <summary>
        /// Assay information, settings and sequence and, unless binary format is requested, the results.
        /// </summary>
        /// <param name="binaryFormat">true if the results should not be included as xml</param>
        /// <returns>the assay xml document</returns>
        public XmlDocument ToXml(bool binaryFormat)
        {
            // Builds the pdex layout that SaveAssayXml writes, except that the name comes from the
            // file name whenever a path is set, the notes are not shortened, and the results are
            // embedded as XML unless binaryFormat is true, in which case no results element is
            // added.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("pdex"));

            XmlElement nameElement = doc.CreateElement("Name");
            string pathName = this.PathToName();
            nameElement.InnerText = pathName != null ? pathName : name;
            doc.DocumentElement.AppendChild(nameElement);

            XmlElement userElement = doc.CreateElement("User");
            userElement.InnerText = user;
            doc.DocumentElement.AppendChild(userElement);

            XmlElement descriptionElement = doc.CreateElement("Description");
            descriptionElement.InnerText = description;
            doc.DocumentElement.AppendChild(descriptionElement);

            XmlElement createdDateElement = doc.CreateElement("CreatedDate");
            createdDateElement.InnerText = createdDate.ToShortDateString() + " " + createdDate.ToShortTimeString();
            doc.DocumentElement.AppendChild(createdDateElement);

            XmlElement changedDateElement = doc.CreateElement("ChangedDate");
            changedDateElement.InnerText = changedDate.ToShortDateString() + " " + changedDate.ToShortTimeString();
            doc.DocumentElement.AppendChild(changedDateElement);

            XmlElement targetPolyElement = doc.CreateElement("TargetPoly");
            targetPolyElement.InnerText = Sequence.PolyNames;
            doc.DocumentElement.AppendChild(targetPolyElement);

            XmlElement notesElement = doc.CreateElement("Notes");
            notesElement.InnerText = notes;
            doc.DocumentElement.AppendChild(notesElement);

            XmlElement applicationElement = doc.CreateElement("Application");
            applicationElement.InnerText = application.ToString();
            doc.DocumentElement.AppendChild(applicationElement);

            XmlElement regionElement = doc.CreateElement("ForwardPCRPrimerRegion");
            doc.DocumentElement.AppendChild(regionElement);
            XmlElement startElement = doc.CreateElement("Start");
            startElement.InnerText = sequence.ForwardPCRPrimerRegion.Start.ToString();
            regionElement.AppendChild(startElement);
            XmlElement lengthElement = doc.CreateElement("Length");
            lengthElement.InnerText = sequence.ForwardPCRPrimerRegion.Length.ToString();
            regionElement.AppendChild(lengthElement);

            regionElement = doc.CreateElement("ReversePCRPrimerRegion");
            doc.DocumentElement.AppendChild(regionElement);
            startElement = doc.CreateElement("Start");
            startElement.InnerText = sequence.ReversePCRPrimerRegion.Start.ToString();
            regionElement.AppendChild(startElement);
            lengthElement = doc.CreateElement("Length");
            lengthElement.InnerText = sequence.ReversePCRPrimerRegion.Length.ToString();
            regionElement.AppendChild(lengthElement);

            XmlElement targetRegionElement = doc.CreateElement("TargetRegion");
            doc.DocumentElement.AppendChild(targetRegionElement);
            startElement = doc.CreateElement("Start");
            startElement.InnerText = sequence.TargetRegion.Start.ToString();
            targetRegionElement.AppendChild(startElement);
            lengthElement = doc.CreateElement("Length");
            lengthElement.InnerText = sequence.TargetRegion.Length.ToString();
            targetRegionElement.AppendChild(lengthElement);

            XmlElement alignOffsetElement = doc.CreateElement("AlignOffset");
            alignOffsetElement.InnerText = alignOffset;
            doc.DocumentElement.AppendChild(alignOffsetElement);

            // Sequence and settings
            XmlDocument doc2 = new XmlDocument();
            // Each part is parsed into its own document and then imported, because nodes from
            // another XmlDocument must be imported before they can be appended.
            doc2.LoadXml(sequence.Xml);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("ParsedSequence"), true));

            doc2 = new XmlDocument();
            doc2.LoadXml(analysedPCRSettings);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("PCRPrimerDesign"), true));

            doc2 = new XmlDocument();
            doc2.LoadXml(analysedSeqSettings);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("SequencingPrimerDesign"), true));

            doc2 = new XmlDocument();
            doc2.LoadXml(analysedPrimerSetSettings);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("PrimerSetDesign"), true));

            // Results
            if (!binaryFormat)
            {
                doc2 = new XmlDocument();
                doc2.LoadXml(results.Xml);
                doc.DocumentElement.AppendChild(doc.ImportNode(doc2.DocumentElement, true));
            }

            return doc;
        }
        #endregion

        #region properties
        public SequencingPrimer ActiveSequencingPrimer
		{		
			get { return activeSequencingPrimer; }
		}

		public PCRPrimer ActiveFwdPCRPrimer
		{		
			get { return activeFwdPCRPrimer; }
		}

		public PCRPrimer ActiveRevPCRPrimer
		{		
			get { return activeRevPCRPrimer; }
		}

		public PrimerSet ActivePrimerSet
		{		
			get { return activePrimerSet; }
		}

		private XmlDocument EntryImport
		{
			get { return this.entryImport; }
			set { this.entryImport = value; }
		}

        /// <summary>
        /// Region of the sequence which is currently displayed in view window
        /// </summary>
        public Region DisplayedSequenceRegion
        {
            get { return displayedSequenceRegion; }
            set
            {
                // The event fires on every assignment, even when the same region is assigned
                // again.
                displayedSequenceRegion = value;
                PostDisplaySequenceRegionChangedEvent();
            }
        }

        /// <summary>
        /// Melting temperature graph's checkbox state
        /// </summary>
        public bool MeltTempGraphChecked
        {
            get { return this.meltTempGraphChecked; }
            set
            {
                this.meltTempGraphChecked = value;
                PostMeltTempGraphCheckedChangedEvent();
            }
        }

        /// <summary>
        /// Gibbs energy graph's checkbox state
        /// </summary>
        public bool GibbsGraphChecked
        {
            get { return this.gibbsGraphChecked; }
            set
            {
                this.gibbsGraphChecked = value;
                PostGibbsGraphCheckedChangedEvent();
            }
        }

        /// <summary>
        /// PCR region active state
        /// </summary>
        public bool PCRRegionsChecked
        {
            get { return this.pcrRegionsChecked; }
            set
            {
                this.pcrRegionsChecked = value;
                PostPCRRegionCheckedChangedEvent();
            }
        }

        public string AlignOffset
        {
            get { return this.alignOffset; }
            set 
            {
                // Assigning adds the value to the current offset instead of replacing it: with "5"
                // stored, assigning "-2" stores "3". Both strings must be base-10 integers or
                // Convert throws, and AlignOffsetChanged fires on every assignment.
                this.alignOffset = Convert.ToString(Convert.ToInt32(this.alignOffset, 10) + Convert.ToInt32(value, 10));
                this.PostAlignOffsetChangedEvent();
            }
        }

		/// <summary>
		/// Returns the sequence of the assay.
		/// </summary>
		public CSequence Sequence
		{
			get { return sequence; }
		}

		/// <summary>
		/// Returns the PCR primer design node of the assay.
		/// </summary>
		public CPCRPrimerDesign PCRPrimerDesign
		{
			get { return pcrPrimerDesign; }
		}

		/// <summary>
		/// Returns the seq.primer design node of the assay.
		/// </summary>
		public CSequencingPD SequencingPrimerDesign
		{
			get { return sequencingPrimerDesign; }
		}

		/// <summary>
		/// Returns the primer set design node of the assay.
		/// </summary>
		public CPrimerSetDesign PrimerSetDesign
		{
			get { return primerSetDesign; }
		}

		/// <summary>
		/// Returns status of an assay.
		/// True if assay is edited, else false.
		/// </summary>
		public bool AssayEdited
		{
			// Set by OnAssayEdit, OnSequenceEdit and OnResultsChanged, and cleared by a successful
			// SaveAssay or SaveAssayAs.
			get { return isEdited; }
			set { isEdited = value; }
		}

		/// <summary>
		/// Path of the assay.
		/// </summary>
		public string Path
		{
			get { return path; }
			set
			{
                // Characters that no file name may hold become spaces. The directory separators
                // and the drive colon stay, as LoadAssay and SaveAssayAs keep them. For example,
                // "C:\a\b?.xml" is stored as "C:\a\b .xml".
                path = value.Replace('|', ' ');
                path = path.Replace('"', ' ');
                path = path.Replace('*', ' ');
                path = path.Replace('?', ' ');
                path = path.Replace('<', ' ');
                path = path.Replace('>', ' ');
			}
		}

		/// <summary>
        /// Assay name.
        /// </summary>
        public string AssayName
		{
			get { return name; }
			set
            {
                if (name != value)
                {
                    // The event fires only when the new value differs from the stored name before
                    // cleaning. Pipes, backslashes, double quotes, colons, asterisks, question
                    // marks, angle brackets, slashes and dots all become spaces, so "v1.2/test" is
                    // stored as "v1 2 test".
                    name = value.Replace('|', ' ');
                    name = name.Replace('\\', ' ');
                    name = name.Replace('"', ' ');
                    name = name.Replace(':', ' ');
                    name = name.Replace('*', ' ');
                    name = name.Replace('?', ' ');
                    name = name.Replace('<', ' ');
                    name = name.Replace('>', ' ');
                    name = name.Replace('/', ' ');
                    name = name.Replace('.', ' ');
                    PostNameChangedEvent();
                }
            }
		}

		/// <summary>
		/// Specifies the assay type.
		/// </summary>
		public AssayType ApplicationType
		{
			get { return application; }
			set 
			{ 
                // Assigning the current type raises no event and so does not mark the assay
                // edited.
                if (application != value)
                {
                    application = value;
                    PostApplicationChangedEvent();
                }
            }
		}

		/// <summary>
		/// Description for an assay.
		/// </summary>
		public string Description
		{
			get { return description; }
			set 
			{ 
				// Description, Notes and User raise their events on every assignment, so even an
				// unchanged value marks the assay edited.
				description = value;
				PostDescriptionChangedEvent();
			}
		}

		/// <summary>
		/// Notes made for an assay.
		/// </summary>
		public string Notes
		{
			get { return notes; }
			set
			{
				notes = value;
				PostNotesChangedEvent();
			}
		}

		/// <summary>
		/// Date for when assay was last saved.
		/// </summary>
		public DateTime ChangedDate
		{
			get { return changedDate; }
			set
			{
                // The event fires only on a real change, and InitializeComponent does not hook it
                // to OnAssayEdit.
                if (changedDate != value)
                {
                    changedDate = value;
                    PostChangeDateChangedEvent();
                }
            }
		}

		/// <summary>
		/// Date for when the assay was created.
		/// </summary>
		public DateTime CreatedDate
		{
			get { return createdDate; }
			set
            {
                if (createdDate != value)
                {
                    createdDate = value;
                    PostCreatedDateChangedEvent();
                }
            }
		}

        /// <summary>
        /// Name of the user.
        /// </summary>
        public string User
        {
            get { return user; }
            set
            {
                user = value;
                PostUserChangedEvent();
            }
        }

		/// <summary>
		/// The results of the analysis.
		/// </summary>
		public CResults Results
		{
			get { return results; }
		}

		/// <summary>
		/// Specifies if the active seqencing primer is locked or should be
		/// found by combination analysis.
		/// </summary>
		public bool ActiveSeqPrimerLocked
		{
			get { return seqPrimerLocked; }
			set
			{
                // A lock is stored only for an active primer with non-zero length; otherwise the
                // flag is forced to false. The changed event fires on every assignment, even when
                // the stored value stays the same.
                if (ActiveSequencingPrimer == null || ActiveSequencingPrimer.Length == 0)
                {
                    seqPrimerLocked = false;
                }
                else
                {
                    seqPrimerLocked = value;
                }
                if (ActiveSeqPrimerLockedChanged != null)
                {
                    ActiveSeqPrimerLockedChanged(this, EventArgs.Empty);
                }
            }
		}
		/// <summary>
		/// Specifies if the active PCR primer is locked or should be
		/// found by combination analysis.
		/// </summary>
		public bool ActiveFwdPrimerLocked
		{
			get { return fwdPCRPrimerLocked; }
			set
			{
                // Same rule for the forward PCR primer; the reverse lock below follows it too.
                if (ActiveFwdPCRPrimer == null || ActiveFwdPCRPrimer.Length == 0)
                {
                    fwdPCRPrimerLocked = false;
                }
                else
                {
                    fwdPCRPrimerLocked = value;
                }
                if (ActiveFwdPrimerLockedChanged != null)
                {
                    ActiveFwdPrimerLockedChanged(this, EventArgs.Empty);
                }
            }
		}
		/// <summary>
		/// Specifies if the active PCR primer is locked or should be
		/// found by combination analysis.
		/// </summary>
		public bool ActiveRevPrimerLocked
		{
			get { return revPCRPrimerLocked; }
			set
			{
                if (ActiveRevPCRPrimer == null || ActiveRevPCRPrimer.Length == 0)
                {
                    revPCRPrimerLocked = false;
                }
                else
                {
                    revPCRPrimerLocked = value;
                }
                if (ActiveRevPrimerLockedChanged != null)
                {
                    ActiveRevPrimerLockedChanged(this, EventArgs.Empty);
                }
            }
		}

        public bool Analyzing
        {
            get { return analyzing; }
            set
            {
                analyzing = value;
            }
        }

		/// <summary>
		/// Determines which PrimerType should be biotinylated in the analysis.
		/// </summary>
		public PrimerType BiotinylatedPrimer
		{ 
			get { return this.biotinylatedPrimer; }
			set 
			{
				// Only the two PCR primer types or None are accepted; anything else throws without
				// changing the value, and BiotinylatedPrimerChanged fires only on a real change.
				if (value!= PrimerType.ForwardPCRPrimer && value != PrimerType.ReversePCRPrimer && value != PrimerType.None)
				{
					throw new NorlaroException("Only forward or reverse pcr primer can be biotinylated");
				}
                else if (this.biotinylatedPrimer != value)
                {
                    this.biotinylatedPrimer = value;
                    if (this.BiotinylatedPrimerChanged != null)
                    {
                        this.BiotinylatedPrimerChanged(this, EventArgs.Empty);
                    }
                }
			}
		}

        public int SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; }
        }

        public bool Filter
        {
            get { return filter; }
            set { filter = value; }
        }

		/// <summary>
		/// Inputted Forward PCR Primer of the E/IA
		/// </summary>
		public string LatestForwardPCRPrimer
		{		
			get {return latestForwardPCRPrimer;}
			set {latestForwardPCRPrimer=value;}
		}

		/// <summary>
		/// Inputted Reverse PCR Primer of the E/IA
		/// </summary>
		public string LatestReversePCRPrimer
		{		
			get {return latestReversePCRPrimer;}
			set {latestReversePCRPrimer=value;}
		}

		/// <summary>
		/// Inputted Sequencing Primer of the E/IA
		/// </summary>
		public string LatestSequencePrimer
		{		
			get {return latestSequencePrimer;}
			set {latestSequencePrimer=value;}
		}

        /// <summary>
        /// Every change event hooked in InitializeComponent lands here; the flag is cleared only by
        /// saving or through AssayEdited.
        /// </summary>
        private void OnAssayEdit(CAssay assay, EventArgs e)
        {
            isEdited = true;
        }

        private void OnSequenceEdit(CSequence sequence, EventArgs e)
        {
            isEdited = true;
        }

        private void OnResultsChanged(CResults results, EventArgs e)
        {
            isEdited = true;
        }

        #endregion

		#region IXml Members
		/// <summary>
		/// Assay information, complete assay setting, sequence and results.
		/// Sets the assay information, complete assay setting, sequence and results.
		/// </summary>
		public string Xml
		{
			get 
			{
				// Reading Xml produces the full document with results embedded as XML.
				XmlDocument doc = ToXml(false);
				return doc.OuterXml;
			}
            set
            {
                XmlDocument xmlDocument = new XmlDocument();
                // External DTDs and entities are not resolved while parsing.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(value);
                // The new sequence is created before the root check, so even a rejected document
                // replaces the previous sequence.
                sequence = new CSequence();

                // Load assay information
                if (!xmlDocument.FirstChild.Name.Equals("pdex"))
                {
                    // The root must be the very first node: a leading XML declaration or comment
                    // makes FirstChild something other than pdex, and the document is rejected.
                    throw new NorlaroException("Invalid xml format", new Exception());                    
                }

                try
                {
                    // The descriptive fields are optional: a missing node makes SelectSingleNode
                    // return null, the InnerText access throws, and the empty catch keeps the
                    // field's previous value.
                    name = xmlDocument.SelectSingleNode("pdex/Name").InnerText;
                }
                catch
                {
                }

                try
                {
                    user = xmlDocument.SelectSingleNode("pdex/User").InnerText;
                }
                catch
                {
                }

                try
                {
                    description = xmlDocument.SelectSingleNode("pdex/Description").InnerText;
                }
                catch
                {
                }

                try
                {
                    notes = xmlDocument.SelectSingleNode("pdex/Notes").InnerText;
                }
                catch
                {
                }

                try
                {
                    Sequence.PolyNames = xmlDocument.SelectSingleNode("pdex/TargetPoly").InnerText;
                }
                catch
                {
                }

                try
                {
                    // A missing or unparsable date keeps its previous value, which for a newly
                    // opened assay is the time set in InitializeComponent.
                    createdDate = DateTime.Parse(xmlDocument.SelectSingleNode("pdex/CreatedDate").InnerText);
                }
                catch { }

                try
                {
                    changedDate = DateTime.Parse(xmlDocument.SelectSingleNode("pdex/ChangedDate").InnerText);
                }
                catch { }

                try
                {
                    // The field is assigned directly, so the file value replaces the offset rather
                    // than being added as the AlignOffset setter would.
                    alignOffset = xmlDocument.SelectSingleNode("pdex/AlignOffset").InnerText;
                }
                catch { }

                string applicationType;
                try
                {
                    // The three named types are matched first and any other name defined in
                    // AssayType is parsed. An unknown name leaves application unchanged, while a
                    // missing Application node throws and the load fails.
                    applicationType = xmlDocument.SelectSingleNode("pdex/Application").InnerText;

                    if (applicationType.Equals(AssayType.PCRAssay.ToString()))
                    {
                        application = AssayType.PCRAssay;
                    }
                    else if (applicationType.Equals(AssayType.ImmunoassayAssay.ToString()))
                    {
                        application = AssayType.ImmunoassayAssay;
                    }
                    else if (applicationType.Equals(AssayType.ExtensionAssay.ToString()))
                    {
                        application = AssayType.ExtensionAssay;
                    }
                    else if (Enum.IsDefined(typeof(AssayType), applicationType))
                    {
                        application = (AssayType)Enum.Parse(typeof(AssayType), applicationType);
                    }
                }
                catch (Exception e)
                {
                    throw new NorlaroException("Application type invalid", e);
                }

                // Sequence
                try
                {
                    // The sequence is required: a missing ParsedSequence node, or one CSequence
                    // cannot read, fails the load.
                    sequence = new CSequence();
                    sequence.Xml = xmlDocument.SelectSingleNode("pdex/ParsedSequence").OuterXml;
                }
                catch (Exception exp)
                {
                    throw new NorlaroException("Could not load sequence", exp);
                }

                // Assay setup
                try
                {
                    // The three design objects are rebuilt from the file, replacing the defaults;
                    // the path constructor then snapshots these file values as the analysed
                    // settings.
                    sequencingPrimerDesign = new CSequencingPD(xmlDocument.SelectSingleNode("pdex/SequencingPrimerDesign"));
                    pcrPrimerDesign = new CPCRPrimerDesign(xmlDocument.SelectSingleNode("pdex/PCRPrimerDesign"));
                    primerSetDesign = new CPrimerSetDesign(xmlDocument.SelectSingleNode("pdex/PrimerSetDesign"));
                }
                catch (Exception exp)
                {
                    throw new NorlaroException(exp.Message, exp);
                }


                int start, length;

                // regions
                try
                {
                    // All three regions are required; a missing node or non-numeric text fails the
                    // load with a message naming the region.
                    start = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/ForwardPCRPrimerRegion/Start").InnerText);
                    length = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/ForwardPCRPrimerRegion/Length").InnerText);
                    sequence.ForwardPCRPrimerRegion = new Region(start, length);
                }
                catch (Exception exp)
                {
                    throw new NorlaroException("Forward PCR region invalid", exp);
                }

                try
                {
                    start = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/ReversePCRPrimerRegion/Start").InnerText);
                    length = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/ReversePCRPrimerRegion/Length").InnerText);
                    sequence.ReversePCRPrimerRegion = new Region(start, length);
                }
                catch (Exception exp)
                {
                    throw new NorlaroException("Reverse PCR region invalid", exp);
                }

                try
                {
                    start = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/TargetRegion/Start").InnerText);
                    length = Convert.ToInt32(xmlDocument.SelectSingleNode("pdex/TargetRegion/Length").InnerText);
                    sequence.TargetRegion = new Region(start, length);
                }
                catch (Exception exp)
                {
                    throw new NorlaroException("Target region invalid", exp);
                }

                // Load results
                try
                {
                    // Results are rebuilt on the new sequence's template: the Length attribute
                    // sizes the buffer for the base64 bytes, which are decompressed and read back
                    // against that template.
                    results = new CResults();
                    results.Template = sequence.TemplateSequence;
                    XmlTextReader assayResultsXmlReader = new XmlTextReader(xmlDocument.SelectSingleNode("pdex/AssayResults").OuterXml, XmlNodeType.Element, null);
                    // Read positions the reader on the AssayResults element so that its attributes
                    // and content become readable.
                    assayResultsXmlReader.Read();
                    int compressedResultsLength = Convert.ToInt32(assayResultsXmlReader.GetAttribute("Length", string.Empty));
                    int resultsLength = Convert.ToInt32(assayResultsXmlReader.GetAttribute("BaseLength", string.Empty));
                    byte[] bytes = new byte[compressedResultsLength];
                    assayResultsXmlReader.ReadBase64(bytes, 0, compressedResultsLength);

                    // Throws exception if license key isn't valid
                    Licenser.LicenseKey = "<xceed-license-key>";
                    byte[] buffer = QuickCompression.Decompress(bytes);
                    results.ReadFromStream(buffer, sequence.TemplateSequence);

                    // The first combination result becomes the active set and supplies the three
                    // active primers; the fields are set directly, so no change events are raised.
                    if (results.CombinationResults != null && results.CombinationResults.Count > 0)
                    {
                        activePrimerSet = (PrimerSet)results.CombinationResults[0];
                        activeFwdPCRPrimer = activePrimerSet.PCRPrimers.ForwardPrimer;
                        activeRevPCRPrimer = activePrimerSet.PCRPrimers.ReversePrimer;
                        activeSequencingPrimer = activePrimerSet.SequencingPrimer;
                    }
                }
                catch (Exception exp)
                {
                    throw new NorlaroException("Could not load results", exp);
                }
            }
		}

		/// <summary>
		/// Selected primers report
		/// </summary>
		public XmlDocument ActivePrimerSetXml()
		{	
			// Report of the active primer set: assay header fields, the target region with its
			// typed text, the annealing view, the polymorphism names, the sequence and analysed
			// settings, and the set's own XML.
			XmlDocument doc = new XmlDocument();
			// Create TAD Xml
			XmlElement rootElement = doc.CreateElement("pdex");
			doc.AppendChild(rootElement);

			XmlElement assayName = doc.CreateElement("Name");
            string pathName = this.PathToName();
            if (pathName != null)
            {
                assayName.InnerText = name;
            }
            else
            {
                assayName.InnerText = name;
            }
            doc.DocumentElement.AppendChild(assayName);

			XmlElement userName = doc.CreateElement("User");
            userName.InnerText = user;
			doc.DocumentElement.AppendChild(userName);

			XmlElement descriptionElement = doc.CreateElement("Description");
			descriptionElement.InnerText = this.description;
			doc.DocumentElement.AppendChild(descriptionElement);

			XmlElement createdDate = doc.CreateElement("CreatedDate");
            createdDate.InnerText = this.createdDate.ToShortDateString() + " " + this.createdDate.ToShortTimeString();
			doc.DocumentElement.AppendChild(createdDate);

			XmlElement changedDate = doc.CreateElement("ChangedDate");
            changedDate.InnerText = this.changedDate.ToShortDateString() + " " + this.changedDate.ToShortTimeString();
			doc.DocumentElement.AppendChild(changedDate);

			XmlElement assNotes = doc.CreateElement("Notes");
			assNotes.InnerText = this.notes;
			doc.DocumentElement.AppendChild(assNotes);

			XmlElement assType = doc.CreateElement("Application");
			assType.InnerText = this.application.ToString();
			doc.DocumentElement.AppendChild(assType);

			XmlElement targetPoly = doc.CreateElement("TargetPoly");
			targetPoly.InnerText = Sequence.PolyNames;
			doc.DocumentElement.AppendChild(targetPoly);

            XmlElement alignOff = doc.CreateElement("AlignOffset");
            alignOff.InnerText = alignOffset;
            doc.DocumentElement.AppendChild(alignOff);

			// Target region
			XmlElement targetRegion = doc.CreateElement("TargetRegion");
			doc.DocumentElement.AppendChild(targetRegion);
			XmlElement regionStart = doc.CreateElement("Start");
			regionStart.InnerText = Sequence.TargetRegion.Start.ToString();
			targetRegion.AppendChild(regionStart);
			XmlElement regionLength = doc.CreateElement("Length");
			regionLength.InnerText = Sequence.TargetRegion.Length.ToString();
			targetRegion.AppendChild(regionLength);
            XmlElement representation = doc.CreateElement("Representation");
            // The target's Start and Length index the typed representation directly; a region
            // reaching past its end makes Substring throw.
            representation.InnerText = Sequence.TemplateSequence.Representation.Substring(Sequence.TargetRegion.Start, Sequence.TargetRegion.Length);
            targetRegion.AppendChild(representation);

			// Sequence
			XmlElement reportSequence = doc.CreateElement("ReportSequence");
            reportSequence.InnerText = Template.TemplateAndPrimerAnnealing(Sequence.TemplateSequence, this.ActivePrimerSet, 90, 10);
			doc.DocumentElement.AppendChild(reportSequence);

            // Polymorphisms
            XmlElement polyNames = doc.CreateElement("PolyNames");
            doc.DocumentElement.AppendChild(polyNames);
            // Without an active set, or without a sequence to analyze, the failure is swallowed
            // and PolyNames stays empty.
            try
            {
                ArrayList subsequences = this.ActivePrimerSet.SequencingPrimer.S2A.Subsequences;
                foreach (Subsequence ss in subsequences)
                {
                    if (ss is Polymorphism)
                    {
                        CPolymorphism poly = new CPolymorphism((Polymorphism)ss);
                        XmlElement polyName = doc.CreateElement("PolyName");
                        polyName.InnerText = poly.Name;
                        polyNames.AppendChild(polyName);
                    }
                }
            }
            catch { }

            // Settings
			XmlDocument doc2 = new XmlDocument();

            doc2.LoadXml(this.sequence.Xml);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("ParsedSequence"), true));

			// One scratch document is reused; each LoadXml replaces its content before the next
			// import.
			doc2.LoadXml(analysedPCRSettings);
			doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("PCRPrimerDesign"), true));
			doc2.LoadXml(analysedSeqSettings);
			doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("SequencingPrimerDesign"), true));
			doc2.LoadXml(analysedPrimerSetSettings);
            doc.DocumentElement.AppendChild(doc.ImportNode(doc2.SelectSingleNode("PrimerSetDesign"), true));

            // Active primer set
            try
            {
                doc2 = new XmlDocument();
                doc2.LoadXml(this.ActivePrimerSet.Xml);
                doc.DocumentElement.AppendChild(doc.ImportNode(doc2.DocumentElement, true));
            }
            catch { }

			return doc;
		}

        

        /// <summary>
        /// E- and IA report
        /// </summary>
        public XmlDocument FinalPrimerSetXml()
        {
            // Create TAD Xml
            XmlDocument assayDoc = new XmlDocument();
            // Report of results.FinalPrimerSet used for the entry export; the header matches
            // ActivePrimerSetXml, but polymorphisms are listed as name and position pairs.
            XmlElement rootElement = assayDoc.CreateElement("pdex");
            assayDoc.AppendChild(rootElement);

            XmlElement nameElement = assayDoc.CreateElement("Name");
            string pathName = this.PathToName();
            if (pathName != null)
            {
                assayDoc.DocumentElement.AppendChild(nameElement);
                nameElement.InnerText = name;
            }
            else
            {
                assayDoc.DocumentElement.AppendChild(nameElement);
                nameElement.InnerText = name;
            }

            XmlElement userElement = assayDoc.CreateElement("User");
            userElement.InnerText = user;
            assayDoc.DocumentElement.AppendChild(userElement);

            XmlElement descriptionElement = assayDoc.CreateElement("Description");
            descriptionElement.InnerText = this.description;
            assayDoc.DocumentElement.AppendChild(descriptionElement);

            XmlElement createdDateElement = assayDoc.CreateElement("CreatedDate");
            createdDateElement.InnerText = this.createdDate.ToShortDateString() + " " + this.createdDate.ToShortTimeString();
            assayDoc.DocumentElement.AppendChild(createdDateElement);

            XmlElement changedDateElement = assayDoc.CreateElement("ChangedDate");
            changedDateElement.InnerText = this.changedDate.ToShortDateString() + " " + this.changedDate.ToShortTimeString();
            assayDoc.DocumentElement.AppendChild(changedDateElement);

            XmlElement targetPolyElement = assayDoc.CreateElement("TargetPoly");
            targetPolyElement.InnerText = Sequence.PolyNames;
            assayDoc.DocumentElement.AppendChild(targetPolyElement);

            XmlElement notesElement = assayDoc.CreateElement("Notes");
            notesElement.InnerText = this.notes;
            assayDoc.DocumentElement.AppendChild(notesElement);

            XmlElement assayTypeElement = assayDoc.CreateElement("Application");
            assayTypeElement.InnerText = this.application.ToString();
            assayDoc.DocumentElement.AppendChild(assayTypeElement);

            XmlElement targetRegionElement = assayDoc.CreateElement("TargetRegion");
            assayDoc.DocumentElement.AppendChild(targetRegionElement);
            XmlElement startElement = assayDoc.CreateElement("Start");
            startElement.InnerText = Sequence.TargetRegion.Start.ToString();
            targetRegionElement.AppendChild(startElement);
            XmlElement lengthElement = assayDoc.CreateElement("Length");
            lengthElement.InnerText = sequence.TargetRegion.Length.ToString();
            targetRegionElement.AppendChild(lengthElement);

            XmlElement alignOffsetElement = assayDoc.CreateElement("AlignOffset");
            alignOffsetElement.InnerText = alignOffset;
            assayDoc.DocumentElement.AppendChild(alignOffsetElement);

            XmlElement reportSeqElement = assayDoc.CreateElement("ReportSequence");
            reportSeqElement.InnerText = Template.TemplateAndPrimerAnnealing(Sequence.TemplateSequence, results.FinalPrimerSet, 90, 10);
            assayDoc.DocumentElement.AppendChild(reportSeqElement);

            XmlElement polyListElement = assayDoc.CreateElement("Polymorphisms");
            assayDoc.DocumentElement.AppendChild(polyListElement);

            // Polymorphisms in the sequence to analyze, with their position index
            try
            {
                ArrayList subsequences = Results.FinalPrimerSet.SequencingPrimer.S2A.Subsequences;
                // PositionIndex counts only polymorphisms, from 1, in the order of the sequencing
                // primer's sequence to analyze; other subsequences do not advance it.
                int positionIndex = 1;
                foreach (object ss in subsequences)
                {
                    if (ss is Polymorphism)
                    {
                        CPolymorphism poly = new CPolymorphism((Polymorphism)ss);
                        XmlElement pairElement = assayDoc.CreateElement("Pair");
                        XmlElement polymorphismNameElement = assayDoc.CreateElement("PolyName");
                        polymorphismNameElement.InnerText = poly.Name;
                        pairElement.AppendChild(polymorphismNameElement);
                        XmlElement positionIndexElement = assayDoc.CreateElement("PositionIndex");
                        positionIndexElement.InnerText = positionIndex.ToString();
                        pairElement.AppendChild(positionIndexElement);
                        positionIndex++;
                        polyListElement.AppendChild(pairElement);
                    }
                }
            }
            catch { }

            // Setup information
            XmlDocument settingsXml = new XmlDocument();
            settingsXml.LoadXml(sequence.Xml);
            assayDoc.DocumentElement.AppendChild(assayDoc.ImportNode(settingsXml.SelectSingleNode("ParsedSequence"), true));

            settingsXml = new XmlDocument();
            settingsXml.LoadXml(analysedPCRSettings);
            assayDoc.DocumentElement.AppendChild(assayDoc.ImportNode(settingsXml.SelectSingleNode("PCRPrimerDesign"), true));

            settingsXml = new XmlDocument();
            settingsXml.LoadXml(analysedSeqSettings);
            assayDoc.DocumentElement.AppendChild(assayDoc.ImportNode(settingsXml.SelectSingleNode("SequencingPrimerDesign"), true));

            settingsXml = new XmlDocument();
            settingsXml.LoadXml(analysedPrimerSetSettings);
            assayDoc.DocumentElement.AppendChild(assayDoc.ImportNode(settingsXml.SelectSingleNode("PrimerSetDesign"), true));

            // Primer positions
            try
            {
                XmlDocument finalPrimerSetXml = new XmlDocument();
                finalPrimerSetXml.LoadXml(results.FinalPrimerSet.Xml);
                assayDoc.DocumentElement.AppendChild(assayDoc.ImportNode(finalPrimerSetXml.DocumentElement, true));
            }
            catch { }

            return assayDoc;
        }

        /// <summary>
        /// Create an xml node used for entry export.
        /// </summary>
        /// <returns>entry import document</returns>
        private XmlDocument CreateEntryNode()
        {
            XmlDocument finalPrimerSetXml = new XmlDocument();
            XmlDocument xmlReportEntry = new XmlDocument();
            // The final primer set report is transformed by XML/EntryImport.xsl from the startup
            // folder into a memory stream, which is rewound before being parsed as the entry
            // document.
            XslTransform ReportXsl = new XslTransform();

            try
            {
                finalPrimerSetXml = FinalPrimerSetXml();
                ReportXsl.Load(Application.StartupPath + "/XML/EntryImport.xsl");
                System.IO.MemoryStream stream = new MemoryStream();
                ReportXsl.Transform(finalPrimerSetXml, new XsltArgumentList(), stream, null);
                stream.Position = 0;
                xmlReportEntry.Load(stream);
            }
            catch (Exception e)
            {
                // Failures are rewrapped as a plain Exception carrying only the message.
                throw new Exception("Failed to create Entry node in XML: " + e.Message);
            }
            return xmlReportEntry;
        }

        /// <summary>
        /// Sets the target region from the polymorphisms in the sequence if no target region is set.
        /// Extension assays use the unknown sequences, other assays the first polymorphism that is not an unknown sequence.
        /// </summary>
        public void SetTargetRegion()
        {
            // Does nothing while a non-empty target exists. For extension assays every unknown
            // sequence is applied in turn, each replacing the previous target, so the last one in
            // collection order remains unless a validity check throws. Other assays take the first
            // polymorphism that is not an unknown sequence; with none, the target stays unset.
            if (this.Sequence.TargetRegion == null || this.Sequence.TargetRegion.IsEmpty)
            {
                if (ApplicationType == AssayType.ExtensionAssay)
                {
                    CPolymorphismCollection unknownSeq = Sequence.GetPolymorphisms();
                    for (int i = 0; i < unknownSeq.Count; i++)
                    {
                        Polymorphism poly = unknownSeq[i].Polymorphism;
                        if (poly is UnknownSequence)
                        {
                            SetTargetRegion(poly);
                        }
                    }
                    return;
                }

                CPolymorphismCollection polymorphisms = Sequence.GetPolymorphisms();
                for (int i = 0; i < polymorphisms.Count; i++)
                {
                    Polymorphism polyMorph = polymorphisms[i].Polymorphism;
                    if (!(polyMorph is UnknownSequence))
                    {
                        SetTargetRegion(polyMorph);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Sets the target region to be the specified polymorphism.
        /// </summary>
        /// <param name="subsequence">the subsequence containing the polymorph to point at.</param>
        public void SetTargetRegion(Subsequence subsequence)
        {
            int position = 0;
            int length = 0;
            // An immunopolymorphism gets a window three positions wider on each side of its text,
            // clamped at 0 on the left. For example, text of length 1 at position 10 gives start 7
            // and length 7, and at position 1 it gives start 0 and still length 7.
            if (subsequence.Type == SubsequenceType.Immunopolymorphism)
            {
                length = subsequence.ToString().Length + 6; // the length needed around SNP to get a sufficient resulting sequence length.
                if ((subsequence.Position) < 3)
                {
                    position = 0;
                }
                else
                {
                    position = subsequence.Position - 3;
                }
            }
            else
            {
                position = subsequence.Position;
                length = subsequence.Length;
            }
            Region targetRegion = new Region(position, length);
            // The new target is checked against the current active primers before it is stored; a
            // conflict throws and the old target stays.
            String errMessage = CheckPrimerValidity(ActiveSequencingPrimer, ActiveFwdPCRPrimer, ActiveRevPCRPrimer, targetRegion);
            if (errMessage.Length > 0)
            {
                throw new NorlaroException(errMessage);
            }
            Sequence.TargetRegion = targetRegion;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Copies the live design XML into the before-run strings; every caller of
        /// SaveSettingsAfterRun calls this first.
        /// </summary>
        private void SaveSettingsBeforeRun()
        {
            this.beforeAnalysedPCRSettings = this.PCRPrimerDesign.Xml;
            this.beforeAnalysedSeqSettings = this.SequencingPrimerDesign.Xml;
            this.beforeAnalysedPrimerSetSettings = this.PrimerSetDesign.Xml;
        }

        /// <summary>
        /// Promotes the before-run strings to the analysed ones that files and reports use.
        /// </summary>
        private void SaveSettingsAfterRun()
        {
            this.analysedPCRSettings = this.beforeAnalysedPCRSettings;
            this.analysedSeqSettings = this.beforeAnalysedSeqSettings;
            this.analysedPrimerSetSettings = this.beforeAnalysedPrimerSetSettings;
        }

        public void SetActiveSequencingPrimer(SequencingPrimer seqPrimer)
        {
            SetActiveSequencingPrimer(seqPrimer, false);
        }

        /// <summary>
        /// Setting a primer re-runs analysis: with both PCR primers active the three are analyzed
        /// together through AnalyzePrimerSet, otherwise the sequencing primer alone. An unnamed
        /// primer is named S plus one more than the count of sequencing primer results, for example
        /// S4 when three exist.
        /// </summary>
        public void SetActiveSequencingPrimer(SequencingPrimer seqPrimer, bool AutoPosition)
        {
            activeSequencingPrimer = seqPrimer;

            if (activeSequencingPrimer != null)
            {
                if (activeSequencingPrimer.Name == null)
                {
                    this.activeSequencingPrimer.Name = "S" + (Results.SequencingPrimerResults.Count + 1);
                }

                if(this.activeFwdPCRPrimer != null && this.activeRevPCRPrimer != null)
                {
                    try
                    {
                        // This path raises ActivePrimerSetChanged and
                        // SequenceCombinationAnalysisComplete, but not
                        // ActiveSequencingPrimerChanged.
                        this.AnalyzePrimerSet(this.activeSequencingPrimer, AutoPosition, this.activeFwdPCRPrimer, false, this.activeRevPCRPrimer, false);
                    }
                    catch (Exception exp)
                    {
                        // On failure the primer is unset through the null branch, which raises its
                        // events, and the exception is rethrown.
                        this.SetActiveSequencingPrimer(null);
                        throw exp;
                    }
                }
                else
                {
                    try
                    {
                        this.AnalyzeSequencingPrimer(this.activeSequencingPrimer, AutoPosition);
                        this.PostActiveSequencingPrimerChangedEvent();
                    }
                    catch (Exception exp)
                    {
                        this.SetActiveSequencingPrimer(null);
                        throw exp;
                    }
                }
            }
            else
            {
                // Biotinylation is reset only when no primer remains active; the lock and the
                // active set are cleared in every case.
                if (this.activeFwdPCRPrimer == null && this.activeRevPCRPrimer == null)
                {
                    this.BiotinylatedPrimer = PrimerType.None;
                }
                this.ActiveSeqPrimerLocked = false;
                this.activePrimerSet = null;
                this.PostActiveSequencingPrimerChangedEvent();
            }
        }

        public void SetActiveFwdPCRPrimer(PCRPrimer fwdPCRPrimer)
        {
            SetActiveFwdPCRPrimer(fwdPCRPrimer, false);
        }

        /// <summary>
        /// Same flow as SetActiveSequencingPrimer; an unnamed primer becomes F plus one more than
        /// the PCR primer results count. An ArgumentOutOfRangeException from analysis is reported
        /// as an area too short for a PCR primer, and in both failure branches the primer is unset
        /// before rethrowing.
        /// </summary>
        public void SetActiveFwdPCRPrimer(PCRPrimer fwdPCRPrimer, bool AutoPosition)
        {
            this.activeFwdPCRPrimer = fwdPCRPrimer;

            if (this.activeFwdPCRPrimer != null)
            {
                if (this.activeFwdPCRPrimer.Name == null)
                {
                    this.activeFwdPCRPrimer.Name = "F" + (Results.PCRPrimerResults.Count + 1);
                }

                if (this.activeSequencingPrimer != null && this.activeRevPCRPrimer != null)
                {
                    try
                    {
                        this.AnalyzePrimerSet(this.activeSequencingPrimer, false, this.activeFwdPCRPrimer, AutoPosition, this.activeRevPCRPrimer, false);
                    }
                    catch (Exception exp)
                    {
                        this.SetActiveFwdPCRPrimer(null);
                        if (exp is ArgumentOutOfRangeException)
                        {
                            throw new Exception("The selected area is too short for placing a PCR primer");
                        }
                        else
                        {
                            throw exp;
                        }
                    }
                }
                else
                {
                    try
                    {
                        this.AnalyzeFwdPCRPrimer(fwdPCRPrimer, AutoPosition);
                        this.PostActiveFwdPCRPrimerChangedEvent();
                    }
                    catch (Exception exp)
                    {
                        this.SetActiveFwdPCRPrimer(null);
                        if (exp is ArgumentOutOfRangeException)
                        {
                            throw new Exception("The selected area is too short for placing a PCR primer");
                        }
                        else
                        {
                            throw exp;
                        }
                    }
                }
            }
            else
            {
                if (this.activeRevPCRPrimer == null && this.activeSequencingPrimer == null)
                {
                    this.BiotinylatedPrimer = PrimerType.None;
                }
                this.ActiveFwdPrimerLocked = false;
                this.activePrimerSet = null;
                this.PostActiveFwdPCRPrimerChangedEvent();
            }
        }

        public void SetActiveRevPCRPrimer(PCRPrimer revPCRPrimer)
        {
            SetActiveRevPCRPrimer(revPCRPrimer, false);
        }

        public void SetActiveRevPCRPrimer(PCRPrimer revPCRPrimer, bool AutoPosition)
        {
            this.activeRevPCRPrimer = revPCRPrimer;

            if (this.activeRevPCRPrimer != null)
            {
                if (this.activeRevPCRPrimer.Name == null)
                {
                    // Reverse primers are numbered from the same PCR primer results count as
                    // forward ones.
                    this.activeRevPCRPrimer.Name = "R" + (Results.PCRPrimerResults.Count + 1);
                }

                if (this.activeSequencingPrimer != null && this.activeFwdPCRPrimer != null)
                {
                    try
                    {
                        this.AnalyzePrimerSet(this.activeSequencingPrimer, false, this.activeFwdPCRPrimer, false, this.activeRevPCRPrimer, AutoPosition);
                    }
                    catch (Exception exp)
                    {
                        this.SetActiveRevPCRPrimer(null);
                        if (exp is ArgumentOutOfRangeException)
                        {
                            throw new Exception("The selected area is too short for placing a PCR primer");
                        }
                        else
                        {
                            throw exp;
                        }
                    }
                }
                else
                {
                    try
                    {
                        this.AnalyzeRevPCRPrimer(this.activeRevPCRPrimer, AutoPosition);
                        this.PostActiveRevPCRPrimerChangedEvent();
                    }
                    catch (Exception exp)
                    {
                        // In this branch only an ArgumentOutOfRangeException unsets the reverse
                        // primer; any other exception is rethrown with the primer still active.
                        if (exp is ArgumentOutOfRangeException)
                        {
                            this.SetActiveRevPCRPrimer(null);
                            throw new Exception("The selected area is too short for placing a PCR primer");
                        }
                        else
                        {
                            throw exp;
                        }
                    }
                }
            }
            else
            {
                if (this.activeFwdPCRPrimer == null && this.activeSequencingPrimer == null)
                {
                    this.BiotinylatedPrimer = PrimerType.None;
                }
                this.ActiveRevPrimerLocked = false;
                this.activePrimerSet = null;
                this.PostActiveRevPCRPrimerChangedEvent();
            }
        }

        /// <summary>
        /// Set the active primer set of this assay. This also sets the active
        /// sequencing and pcr primers.
        /// </summary>
        /// <param name="primerSet">the new active primer set or null if no active primer set</param>
        public void SetActivePrimerSet(PrimerSet primerSet)
        {
            // A non-null set replaces the three active primers directly, without their change
            // events or re-analysis. Null resets biotinylation and the locks, then unsets each
            // primer through its setter, each raising its own event; ActivePrimerSetChanged is
            // raised last in both cases.
            this.activePrimerSet = primerSet;
            if (this.activePrimerSet != null)
            {
                this.activeFwdPCRPrimer = this.activePrimerSet.PCRPrimers.ForwardPrimer;
                this.activeRevPCRPrimer = this.activePrimerSet.PCRPrimers.ReversePrimer;
                this.activeSequencingPrimer = this.activePrimerSet.SequencingPrimer;
            }
            else
            {
                this.BiotinylatedPrimer = PrimerType.None;
                this.ActiveFwdPrimerLocked = false;
                this.ActiveRevPrimerLocked = false;
                this.ActiveSeqPrimerLocked = false;
                this.SetActiveFwdPCRPrimer(null);
                this.SetActiveRevPCRPrimer(null);
                this.SetActiveSequencingPrimer(null);
            }
            this.PostActivePrimerSetChangedEvent();
        }

        /// <summary>
        /// Primers are matched by reference against the final set, and ActivePrimerSetNameChanged
        /// fires even when none matches. A final set must exist, or the first comparison throws.
        /// </summary>
        public void ChangeFinalPrimerSetPrimerName(Primer primer, string newName)
        {
            if (primer == this.results.FinalPrimerSet.PCRPrimers.ForwardPrimer)
            {
                this.results.FinalPrimerSet.PCRPrimers.ForwardPrimer.Name = newName;
            }
            else if (primer == this.results.FinalPrimerSet.PCRPrimers.ReversePrimer)
            {
                this.results.FinalPrimerSet.PCRPrimers.ReversePrimer.Name = newName;
            }
            else if (primer == this.results.FinalPrimerSet.SequencingPrimer)
            {
                this.results.FinalPrimerSet.SequencingPrimer.Name = newName;
            }

            if (this.ActivePrimerSetNameChanged != null)
            {
                this.ActivePrimerSetNameChanged(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Each Post… method raises its event with EventArgs.Empty only when handlers are attached.
        /// </summary>
        private void PostUserChangedEvent()
        {
            if (this.UserChanged != null)
            {
                this.UserChanged(this,EventArgs.Empty);
            }
        }

        private void PostPrimerDesignStartedEvent()
        {
            if (PrimerDesignStarted != null)
	        {
		        PrimerDesignStarted(this, EventArgs.Empty);
	        }		
        }

        private void PostPrimerDesignCompleteEvent()
        {
            if (PrimerDesignComplete != null)
	        {
		        PrimerDesignComplete(this, EventArgs.Empty);
	        }		
        }

        private void PostPCRPrimerAnalysisCompleteEvent()
        {
            if(this.PCRPrimerAnalysisComplete != null)
            {
                this.PCRPrimerAnalysisComplete(this, EventArgs.Empty);
            }
        }

        private void PostSequenceCombinationAnalysisCompleteEvent()
        {
            if(this.SequenceCombinationAnalysisComplete != null)
            {
                this.SequenceCombinationAnalysisComplete(this, EventArgs.Empty);
            }
        }


        private void PostAssayPathChangedEvent()
        {
            if (AssayPathChanged != null)
            {
                AssayPathChanged(this, EventArgs.Empty);
            }
        }

        private void PostActiveSequencingPrimerChangedEvent()
        {
            if (ActiveSequencingPrimerChanged != null)
            {
                ActiveSequencingPrimerChanged(this, EventArgs.Empty);
            }
        }

        private void PostActiveFwdPCRPrimerChangedEvent()
        {
            if (ActiveFwdPCRPrimerChanged != null)
            {
                ActiveFwdPCRPrimerChanged(this, EventArgs.Empty);
            }
        }
        
        private void PostActiveRevPCRPrimerChangedEvent()
        {
            if (ActiveRevPCRPrimerChanged != null)
            {
                ActiveRevPCRPrimerChanged(this, EventArgs.Empty);
            }
        }
        
        private void PostActivePrimerSetChangedEvent()
        {
            if (ActivePrimerSetChanged != null)
            {
                ActivePrimerSetChanged(this, EventArgs.Empty);
            }
        }

        private void PostDisplaySequenceRegionChangedEvent()
        {
            if (DisplayedSequenceRegionChanged != null)
            {
                DisplayedSequenceRegionChanged(this, EventArgs.Empty);
            }
        }

        private void PostMeltTempGraphCheckedChangedEvent()
        {
            if (MeltTempGraphCheckedChanged != null)
            {
                MeltTempGraphCheckedChanged(this, EventArgs.Empty);
            }
        }

        private void PostGibbsGraphCheckedChangedEvent()
        {
            if (GibbsGraphCheckedChanged != null)
            {
                GibbsGraphCheckedChanged(this, EventArgs.Empty);
            }
        }

        private void PostPCRRegionCheckedChangedEvent()
        {
            if (PCRRegionCheckedChanged != null)
            {
                PCRRegionCheckedChanged(this, EventArgs.Empty);
            }
        }

        private void PostAlignOffsetChangedEvent()
        {
            if (AlignOffsetChanged != null)
            {
                AlignOffsetChanged(this, EventArgs.Empty);
            }
        }

        private void PostNameChangedEvent()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }

        private void PostApplicationChangedEvent()
        {
            if (ApplicationChanged != null)
            {
                ApplicationChanged(this, EventArgs.Empty);
            }
        }

        private void PostDescriptionChangedEvent()
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, EventArgs.Empty);
            }
        }

        private void PostNotesChangedEvent()
        {
            if (NotesChanged != null)
            {
                NotesChanged(this, EventArgs.Empty);
            }
        }

        private void PostChangeDateChangedEvent()
        {
            if (changedDateChanged != null)
            {
                changedDateChanged(this, EventArgs.Empty);
            }
        }

        private void PostCreatedDateChangedEvent()
        {
            if (createdDateChanged != null)
            {
                createdDateChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Performs the actions that is needed for a complete analysis to be run. This problably not
        /// the best defined as it belongs partly to the model and partlt to the GUI.
        /// </summary>
        private void PrepareForCompleteAnalysis()
        {
            this.SaveSettingsBeforeRun();
            this.Analyzing = true;

            this.PostPrimerDesignStartedEvent();

            // Need to make sure that target region is set, because of problems with backtranslation to still sequences when region is not set.
            this.SetTargetRegion();

            // Only locked primers are checked against the target, since unlocked ones are replaced
            // by generation.
            PCRPrimer forced_fwd_primer = this.ActiveFwdPrimerLocked ? this.ActiveFwdPCRPrimer : null;
            PCRPrimer forced_rev_primer = this.ActiveRevPrimerLocked ? this.ActiveRevPCRPrimer : null;
            SequencingPrimer forced_seq_primer = this.ActiveSeqPrimerLocked ? this.ActiveSequencingPrimer : null;
            string errMessage = this.CheckPrimerValidity(forced_seq_primer, forced_fwd_primer, forced_rev_primer, this.Sequence.TargetRegion);
            if (errMessage.Length > 0)
            {
                throw new NorlaroException(errMessage);
            }
        }

        /// <summary>
        /// Runs the actual generation of primer sets 
        /// </summary>
        /// <returns></returns>
        private PrimerCollection RunPrimerSetsGeneration()
        {          
            // Analyzing is cleared here before the empty-result exception; RunComplete's catch
            // clears it again.
            PrimerCollection primerSets = this.GeneratePrimerSets();
            if (primerSets.Count == 0)
            {
                this.Analyzing = false;
                throw new NorlaroException("No primers set could be generated due to low quality primers.");
            }
            this.SetPrimerSetsID(primerSets);
            return primerSets;
        }

		/// <summary>
		/// Set unique ID to all primer sets
		/// </summary>
		/// <param name="primerSets"></param>
		private void SetPrimerSetsID(PrimerCollection primerSets)
		{
			// Sets are numbered 1, 2, 3 and so on in collection order, replacing any earlier Id.
			int index = 1;
			foreach (PrimerSet primerSet in primerSets)
			{
				primerSet.Id = index++;
			}
		}

		/// <summary>
		/// Takes all the primer sets and seperates the primers into two primer collections, one for sequencing and one for pcr primers (FWD and REV).
		/// Primers without an ID are given a name and an ID, where S = sequencing primer, F = forward primer and R = reverse primer.
		/// </summary>
        /// <param name="primerSets">A collection containing all primer sets to seperate</param>
		/// <param name="sequencingPrimers">A collection for sequencing primers</param>
		/// <param name="pcrPrimers">A collection for PCR primers</param>
        private void SeparatePCRAndSequencePrimers(PrimerCollection primerSets, PrimerCollection sequencingPrimers, PrimerCollection pcrPrimers)
		{
			// Separate counters number sequencing primers, PCR pairs, forward primers and reverse
			// primers, each starting at 1.
			int factorPP = 1, factorS = 1, factorF = 1, factorR = 1;
			
			// Setup sequencingprimer selection
			if (ActiveSeqPrimerLocked && primerSets.Count > 0)
			{
                ((PrimerSet)primerSets[0]).SequencingPrimer.ID = 0;
			}
			// Locked primers in the first set get ID 0 so the loop below names and collects them
			// like generated primers.
			if (ActiveFwdPrimerLocked && primerSets.Count > 0)
			{
                ((PrimerSet)primerSets[0]).PCRPrimers.ForwardPrimer.ID = 0;
			}
            if (ActiveRevPrimerLocked && primerSets.Count > 0)
			{
                ((PrimerSet)primerSets[0]).PCRPrimers.ReversePrimer.ID = 0;
			}


			// Break out the sequecing and pcr primers in seperate collections and give
			// all primers an ID for easy sorting in SNPresult
			foreach (PrimerSet primerSet in primerSets)
			{
                // Only primers with ID 0 are collected and numbered, and the new nonzero ID makes
                // a primer object shared by later sets be collected once. For example, sets
                // sharing one sequencing primer yield a single S1, and the next distinct primer
                // becomes S2.
                if (primerSet.SequencingPrimer.ID == 0)
				{
                    primerSet.SequencingPrimer.Name = "S" + factorS;
                    primerSet.SequencingPrimer.ID = factorS++;
                    sequencingPrimers.Add(primerSet.SequencingPrimer);
				}
				// A PCR pair is collected once the same way; its forward and reverse primers are
				// numbered only while they still have ID 0, so a primer reused in another pair
				// keeps its first name.
				if (primerSet.PCRPrimers.ID == 0)
				{
					primerSet.PCRPrimers.ID = factorPP++;
                    if (primerSet.PCRPrimers.ForwardPrimer.ID == 0)
					{
                        primerSet.PCRPrimers.ForwardPrimer.Name = "F" + factorF;
                        primerSet.PCRPrimers.ForwardPrimer.ID = factorF;
						factorF++;
					}
                    if (primerSet.PCRPrimers.ReversePrimer.ID == 0)
					{
                        primerSet.PCRPrimers.ReversePrimer.Name = "R" + factorR;
                        primerSet.PCRPrimers.ReversePrimer.ID = factorR;
						factorR++;
					}

					pcrPrimers.Add(primerSet.PCRPrimers);
				}
			}
		}

        /// <summary>
        /// Clears the primer locked flags
        /// </summary>
        private void UnlockPrimers()
        {
            // Writes the fields directly, bypassing the property checks and their events.
            fwdPCRPrimerLocked = false;
            revPCRPrimerLocked = false;
            seqPrimerLocked = false;
        }

        /// <summary>
        /// Sets the primer locked flags
        /// </summary>
        private void LockPrimers()
        {
            // Writes the fields directly, so the locks are set even without active primers and no
            // events are raised.
            fwdPCRPrimerLocked = true;
            revPCRPrimerLocked = true;
            seqPrimerLocked = true;
        }

		/// <summary>
		/// Calculates te forward PCR primer region based on the "define area" (defned with the seq primer area)
		/// </summary>
		/// <returns></returns>
		private Region CalculateForwardPCRRegion(int revSeqPrimer5PrimeEnd, int targetStart)
		{
			// The forward region runs from MaxAmpliconLength before the area's right edge up to
			// the target start. For example, right edge 400, MaxAmpliconLength 300 and target
			// start 150 give start 100 with length 50, while target start 110 gives length 10,
			// which throws when MinPrimerLength is 18.
			int start = Math.Max(0, revSeqPrimer5PrimeEnd - this.pcrPrimerDesign.MaxAmpliconLength);
            int end = targetStart;
            int length = Math.Max(0, end - start);
			if (length < PCRPrimerDesign.MinPrimerLength)
			{
				throw new NorlaroException("Could not generate primer pairs with current amplicon length settings (max amplicon length = " + pcrPrimerDesign.MaxAmpliconLength.ToString() + ").");
			}
			return new Region(start, length);
		}

		/// <summary>
		/// Calculates te reverse PCR primer region based on the "define area" (defned with the seq primer area)
		/// </summary>
		/// <returns></returns>
		private Region CalculateReversePCRRegion(int fwdSeqPrimer5PrimeEnd, int targetEnd, int length)
		{
			// The reverse region runs from just past the target end to MaxAmpliconLength beyond
			// the area's left edge, clamped to the sequence; the length parameter enters as the
			// sequence length and is reused for the region length. For example, 1000 bases, target
			// end 200, left edge 50 and MaxAmpliconLength 300 give start 201, end 350 and length
			// 149.
			int start = Math.Min(length - 1, targetEnd + 1);
			int end = Math.Min(length, fwdSeqPrimer5PrimeEnd + this.pcrPrimerDesign.MaxAmpliconLength);
            length = Math.Max(0, end - start);
			if (length < PCRPrimerDesign.MinPrimerLength)
			{
				throw new NorlaroException("Could not generate primer pairs with current amplicon length settings (max amplicon length = " + pcrPrimerDesign.MaxAmpliconLength.ToString() + ").");
			}
			return new Region(start, length);
		}

		/// <summary>
        /// Create a reverse sequencing primer region with basis in the given region.
		/// </summary>
        /// <param name="expandedTargetRegion">Used for defining the target region</param>
        /// <param name="length">Used for calculating the max primer region length</param>
		/// <returns>
		/// Reverse sequencing primer region
		/// </returns>
		private Region CalculateReverseSequencingPrimerRegion(Region expandedTargetRegion, int length)
		{
			// Both ends are clamped to the last base, and the length counts both ends. For
			// example, 500 bases, target end 100, MinDistance 1 and MaxDistance 5 give start 101
			// and length 5; a target ending at 498 gives start 499 and length 1.
			int start = Math.Min(length - 1, expandedTargetRegion.End + sequencingPrimerDesign.MinDistance);
			int end = Math.Min(length - 1, expandedTargetRegion.End + sequencingPrimerDesign.MaxDistance);
			int seq5primer = start;
			int seq3primer = Math.Min(length, end) - seq5primer + 1;
			return new Region(seq5primer, seq3primer);
		}

        /// <summary>
        /// Create a forward sequencing primer region with basis in the given region.
        /// </summary>
        /// <param name="expandedTargetRegion">Used for defining the target region</param>
        /// <param name="length">Used for calculating the max primer region length</param>
        /// <returns>
        /// Forward sequencing primer region
        /// </returns>
        private Region CalculateForwardSequencingPrimerRegion(Region expandedTargetRegion, int length)
        {
            // The region covers MaxDistance down to MinDistance before the target start, shifted
            // one base left and clamped at 0. For example, target start 100, MaxDistance 5 and
            // MinDistance 1 give start 94 and length 5.
            int start = Math.Max(0, expandedTargetRegion.Start - sequencingPrimerDesign.MaxDistance);
            int end = Math.Max(0, expandedTargetRegion.Start - sequencingPrimerDesign.MinDistance);
            int seq5primer = Math.Max(0, start - 1);
            int seq3primer = Math.Max(0, end - seq5primer);
            return new Region(seq5primer, seq3primer);
        }

		/// <summary>
		/// Mapping of forward PCR primer region
		/// </summary>
		/// <param name="t"></param>
		/// <param name="forwardPCRPrimerRegion"></param>
		private void MapForwardPCRPrimerRegion(Template t, Region forwardPCRPrimerRegion)
		{
			// The end is read before Start is reassigned, so it refers to the region as passed in;
			// both ends are mapped from expanded to preferred-allele positions with
			// IncludeAdjacent.Left, and the other three Map methods work the same way.
			int end = forwardPCRPrimerRegion.End;
			int start = t.AlleleSpecificPositionMapper(forwardPCRPrimerRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			forwardPCRPrimerRegion.Start = start;
			forwardPCRPrimerRegion.Length = t.AlleleSpecificPositionMapper(end, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left) - start;
		}
	
		
		/// <summary>
		/// Mapping of reverse PCR primer region
		/// </summary>
		/// <param name="t"></param>
		/// <param name="reversePCRPrimerRegion"></param>
		private void MapReversePCRPrimerRegion(Template t, Region reversePCRPrimerRegion)
		{
			int end = reversePCRPrimerRegion.End;
			int start = t.AlleleSpecificPositionMapper(reversePCRPrimerRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			reversePCRPrimerRegion.Start = start;
			reversePCRPrimerRegion.Length = t.AlleleSpecificPositionMapper(end, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left) - start;
		}

		/// <summary>
		/// Mapping of forward sequencing primer region
		/// </summary>
		/// <param name="t"></param>
		/// <param name="forwardSequencingPrimerRegion"></param>
		private void MapForwardSequencingPrimerRegion(Template t, Region forwardSequencingPrimerRegion)
		{
			int end = forwardSequencingPrimerRegion.End;
			int start = t.AlleleSpecificPositionMapper(forwardSequencingPrimerRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			forwardSequencingPrimerRegion.Start = start;
			forwardSequencingPrimerRegion.Length = t.AlleleSpecificPositionMapper(end, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left) - start;
		}
	
		
		/// <summary>
		/// Mapping of reverse sequencing primer region
		/// </summary>
		/// <param name="t"></param>
		/// <param name="reverseSequencingPrimerRegion"></param>
		private void MapReverseSequencingPrimerRegion(Template t, Region reverseSequencingPrimerRegion)
		{
			int end = reverseSequencingPrimerRegion.End;
			int start = t.AlleleSpecificPositionMapper(reverseSequencingPrimerRegion.Start, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			reverseSequencingPrimerRegion.Start = start;
			reverseSequencingPrimerRegion.Length = t.AlleleSpecificPositionMapper(end, SequenceOutputNotation.Expanded, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left) - start;				
		}

        #endregion

		#region delegates
		/// <summary>
		/// Signature of AnalysisProgress: the assay, the controller's progress object, the name of
		/// the current analysis and the event arguments.
		/// </summary>
		public delegate void AnalysisProgress_(CAssay a, ProgressObject po, string analysis, EventArgs args);
		#endregion
	}
}
