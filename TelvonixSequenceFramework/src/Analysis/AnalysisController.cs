/*
 * Builds primer analysis objects from XML setup and warning nodes, runs them over PCR primers, PCR
 * primer pairs, sequencing primers and primer sets, and assembles a ranked list of primer sets.
 * GenerateAndAnalyzePrimerSets is the main path. It generates or accepts forward, reverse and
 * sequencing primers, and pairs the PCR primers whose amplicon length is in range. It then builds
 * a set for each pair and sequencing primer, and alternately widens the PCR primer pool and lowers
 * a score threshold in steps of 5. Only sets above the threshold get the costly mispriming and
 * template loop analyses, until the requested count is reached. The Count and Index setters share
 * the timing fields and raise AnalysisProgress. Each analysis method dereferences fields that the
 * matching Initialize method fills, so that method must run first.
 */
using System;
using System.Xml;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;
using System.Threading;
using System.Collections;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Runs the primer analyses and combines PCR and sequencing primers into ranked primer sets.
	/// </summary>
	public class AnalysisController : ProgressObject
	{
		#region ProgressEventHandler

		/// <summary>
		/// Raised by the Count and Index setters while a progress run is active, by
		/// OnAnalysisProgress for messages forwarded from candidate generators, and once when set
		/// combination starts.
		/// </summary>
		public event AnalysisProgressEventHandler AnalysisProgress;
		/// <summary>
		/// Raised with the accepted primer sets so far, each time their count reaches a multiple of
		/// 20, when it reaches the target, and when a lowered threshold pushes the count past a
		/// multiple of 20.
		/// </summary>
		public event AnalysisProgressResultsEventHandler AnalysisProgressResults;

		/// <summary>
		/// Used both as the currentAnalysis text and as the message of the single event raised when
		/// set combination begins.
		/// </summary>
		private const string CREATING_ANALYZING_PRIMER_SETS = "Creating and analyzing primer sets";
		#endregion

		#region Variables
		/// <summary>
		/// OnAnalysisProgress sends this text instead of the one a generator passes whenever it is
		/// non-empty, so once set it overrides forwarded messages.
		/// </summary>
		private string currentAnalysis = "";	// the analysis to report to outside classes
		
		/// <summary>
		/// A value of -1 marks no progress run. Analysis methods reset count and index through the
		/// fields rather than the properties, so the reset raises no event and does not restart the
		/// timer.
		/// </summary>
		private int count = -1;
		/// <summary>
		/// The Index setter raises AnalysisProgress only while index lies between 0 and count
		/// inclusive.
		/// </summary>
		private int index = -1;

		// the analysis methods
		private MeltingTemperatureAnalysis				pcrMTA;
		/// <summary>
		/// The pcr fields are filled by InitializePCRPrimerDesign, the seq and s2a fields by
		/// InitializeSequencingPrimerDesign and the set fields by InitializePrimerSetDesign. Until
		/// the matching method runs they stay null.
		/// </summary>
		private PCRPrimerDuplexAnalysis					pcrDFA;
		private HairpinLoopAnalysis						pcrHLA;
		private PrimerLengthAnalysis					pcrPLA;
		private MisprimingAnalysis						pcrMPA;
		private ComplementarityAnalysis					pcrCA;
		private PrimerEndStabilityAnalysis				pcrPESA;
		private PCRPrimerCombinationAnalysis			pcrPairPCA;
		private MeltingTemperatureDifferenceAnalysis	pcrPairMTDA;
		private PCRPrimerPairDuplexAnalysis				pcrPairDFA;
		private AmpliconLengthAnalysis					pcrPairALA;
		private GCContentAnalysis						pcrPairGCCA;
		private MeltingTemperatureAnalysis				seqMTA;
		private MisprimingAnalysis						seqMPA;
		private ComplementarityAnalysis					seqCA;
		private DuplexFormationAnalysis					seqDFA;
		private SeqHairpinLoopAnalysis					seqHLA;
		private PrimerLengthAnalysis					seqPLA;
		private TargetDistanceAnalysis					seqTDA;
		private HomopolymerAnalysis						s2aHPA;
		private PolymorphismAnalysis					s2aAA;
		private MisprimingInclusionAnalysis				setMIA;
		private SeqBiotinPCRDuplex						setDFA;
		private TemplateLoopAnalysis					setTLA;
		private BiotinylatedHairpinAnalysis				setBHA;

		// values for progress calculations
		private DateTime								startTime;
		/// <summary>
		/// Time of the last remaining-time estimate. The Index setter re-estimates only when the
		/// seconds component of the time since then is above zero.
		/// </summary>
		private DateTime								lastCalc;
		private AssayType								assayType;
		/// <summary>
		/// The constructor's setup node. GenerateAndAnalyzePrimerSets and CombinePCRPrimersAuto
		/// select PCRPrimerDesign, SequencingPrimerDesign and PrimerSetDesign children from it, so
		/// on that path it must be a parent holding all three.
		/// </summary>
		private XmlNode									xmlDoc;
		/// <summary>
		/// Warning node whose PCRPrimerDesign, SequencingPrimerDesign and PrimerSetDesign children
		/// GenerateAndAnalyzePrimerSets selects.
		/// </summary>
		private XmlNode									xmlWarnings;

		/// <summary>
		/// Estimated remaining time in ticks, turned into a TimeSpan by the Index setter.
		/// </summary>
		private long									remainingTime = 0;
		#endregion

		#region Setup Methods

		#region Initialization Methods
		/// <summary>
		/// Initializes the instance
		/// </summary>
		/// <param name="setup">The xml-node containing the user specified settings. The xmlNodes names are expected to be PCRPrimerDesign,
		/// SequencingPrimerDesign, and PrimerSetDesign</param>
		/// <param name="warnings">The xml-node containing the maximum recommended values. The xmlNodes names are expected to be PCRPrimerDesign,
		///  SequencingPrimerDesign, and PrimerSetDesign</param>
		public AnalysisController(XmlNode setup, XmlNode warnings, AssayType assayType)
		{
			// Both timestamps start at construction, so the first estimate measures from here
			// until the Count setter restarts startTime.
			startTime = DateTime.Now;
			lastCalc = DateTime.Now;
			this.assayType = assayType;

			xmlDoc = setup;
			xmlWarnings = warnings;

			// Only the group matching the node name is initialized. With any other name every
			// analysis field stays null until an Initialize method is called explicitly, as
			// GenerateAndAnalyzePrimerSets does.
			if(setup.Name == "PCRPrimerDesign")
				InitializePCRPrimerDesign(setup, warnings, assayType);

			if(setup.Name == "SequencingPrimerDesign")
				InitializeSequencingPrimerDesign(setup, warnings, assayType);

			if(setup.Name == "PrimerSetDesign")
				InitializePrimerSetDesign(setup, warnings, assayType);

		}

		/// <summary>
		/// Initializes all analysis methods for PCR primer generation. Only the analysis methods that are used
		/// when generating the primers.
		/// </summary>
		/// <param name="setup">The xml-node containing the user specified settings</param>
		/// <param name="warnings">The xml-node containing the maximum recommended values</param>
		public void InitializePCRPrimerDesign(XmlNode setup, XmlNode warnings, AssayType assayType)
		{
			// The reaction type is passed only to the mispriming analysis, which is shared in form
			// with the sequencing group but built with Sequencing there.
			PrimerReactionType prt = PrimerReactionType.PCR;

			// Each analysis gets its settings subnode from setup and its recommended maxima from
			// the matching warnings subnode. The penalty object passed last selects the penalty
			// function that analysis applies. Melting temperature, GC content and melting
			// temperature difference read their settings from GeneralSettings.
			this.pcrMTA		= new MeltingTemperatureAnalysis(setup.SelectSingleNode("GeneralSettings/MeltingTemperatureAnalysis"), warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/MeltingTemperatureAnalysis" ),	 assayType, new PenaltyMaxLinLinMax());
			this.pcrDFA		= new PCRPrimerDuplexAnalysis(	 setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/DuplexFormationAnalysis"	  ),  warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/DuplexFormationAnalysis" ), assayType);
			this.pcrHLA		= new HairpinLoopAnalysis(		 setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/HairpinLoopAnalysis"		  ),  warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/HairpinLoopAnalysis"		  ), assayType);
			this.pcrMPA		= new MisprimingAnalysis(		 setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/MisprimingAnalysis"		  ),  warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/MisprimingAnalysis"			), assayType, prt);
			this.pcrCA		= new ComplementarityAnalysis(	 setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/ComplementarityAnalysis"  ),  setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/ComplementarityAnalysis"), assayType);
			this.pcrPESA	= new PrimerEndStabilityAnalysis(setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/PrimerEndStabilityAnalysis"),	warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/PrimerEndStabilityAnalysis"), assayType);
			this.pcrPLA		= new PrimerLengthAnalysis(		 setup.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/PrimerLengthAnalysis"	  ),  setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("PCRPrimerAnalysis/AnalysisSteps/PrimerLengthAnalysis"), assayType);
			
			// The combination analysis gets null for its warnings node. Its only caller in this
			// class is CombinePCRPrimers.
			this.pcrPairPCA		= new PCRPrimerCombinationAnalysis(				setup.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/PCRPrimerCombinationAnalysis"), setup.SelectSingleNode("GeneralSettings"), null, assayType);
			this.pcrPairMTDA	= new MeltingTemperatureDifferenceAnalysis(		setup.SelectSingleNode("GeneralSettings/MeltingTemperatureDifferenceAnalysis"), warnings.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/MeltingTemperatureDifferenceAnalysis"), assayType, new PenaltyMinMinLinMax());
			this.pcrPairDFA		= new PCRPrimerPairDuplexAnalysis(				setup.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/DuplexFormationAnalysis"),				 warnings.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/DuplexFormationAnalysis"),				 assayType);
			this.pcrPairALA		= new AmpliconLengthAnalysis(					setup.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/AmpliconLengthAnalysis"),				 setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/AmpliconLengthAnalysis"), assayType, new PenaltyMaxMinLinMax());
			this.pcrPairGCCA	= new GCContentAnalysis(						setup.SelectSingleNode("GeneralSettings/GCContentAnalysis"),						 warnings.SelectSingleNode("PCRPrimerPairAnalysis/AnalysisSteps/GCContentAnalysis"),					assayType, new PenaltyMinMinLinMax());
		}

		/// <summary>
		/// Initializes all analysis methods for sequencing primer generation. Only the analysis methods that are used
		/// when generating the primers.
		/// </summary>
		/// <param name="setup">The xml-node containing the user specified settings</param>
		/// <param name="warnings">The xml-node containing the maximum recommended values</param>
		public void InitializeSequencingPrimerDesign(XmlNode setup, XmlNode warnings, AssayType assayType)
		{
			// Same layout as the PCR group but rooted at SequencingPrimerAnalysis, with a
			// different penalty object for melting temperature.
			PrimerReactionType prt = PrimerReactionType.Sequencing;

			this.seqMTA		= new MeltingTemperatureAnalysis(setup.SelectSingleNode("GeneralSettings/MeltingTemperatureAnalysis"), warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/MeltingTemperatureAnalysis"), assayType, new PenaltyMaxLinMinMin());
			this.seqMPA		= new MisprimingAnalysis(		 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/MisprimingAnalysis"			 ),  warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/MisprimingAnalysis"			  ), assayType, prt);
			this.seqCA		= new ComplementarityAnalysis(	 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/ComplementarityAnalysis" ),  setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/ComplementarityAnalysis"), assayType);
			this.seqDFA		= new DuplexFormationAnalysis(	 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/DuplexFormationAnalysis"	 ),  warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/DuplexFormationAnalysis"  ), assayType);
			this.seqHLA		= new SeqHairpinLoopAnalysis(	 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/HairpinLoopAnalysis"	 ),  warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/HairpinLoopAnalysis"	  ), assayType);
			this.seqTDA		= new TargetDistanceAnalysis(	 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/TargetDistanceAnalysis"	 ),  setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/TargetDistanceAnalysis"), assayType);
			this.seqPLA		= new PrimerLengthAnalysis(		 setup.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/PrimerLengthAnalysis"	 ),	setup.SelectSingleNode("GeneralSettings"), warnings.SelectSingleNode("SequencingPrimerAnalysis/AnalysisSteps/PrimerLengthAnalysis"), assayType);

			// The s2a analyses read S2AAnalysis subnodes, and their results are stored on a
			// sequencing primer's S2A sequence rather than on the primer itself.
			this.s2aHPA		= new HomopolymerAnalysis(       setup.SelectSingleNode("S2AAnalysis/AnalysisSteps/HomopolymerAnalysis"		          ),  warnings.SelectSingleNode("S2AAnalysis/AnalysisSteps/HomopolymerAnalysis"			   ), assayType);
			this.s2aAA		= new PolymorphismAnalysis(		 setup.SelectSingleNode("S2AAnalysis/AnalysisSteps/PolymorphismAnalysis"	         ),         warnings.SelectSingleNode("S2AAnalysis/AnalysisSteps/PolymorphismAnalysis"         ), assayType);
		}

		/// <summary>
		/// Initializes all analysis methods for primer set generation. Only the analysis methods that are used
		/// when generating the primers.
		/// </summary>
		/// <param name="setup">The xml-node containing the user specified settings</param>
		/// <param name="warnings">The xml-node containing the maximum recommended values</param>
		public void InitializePrimerSetDesign(XmlNode setup, XmlNode warnings, AssayType assayType)
		{
			// Set analyses consumed by the primer set loop and by AnalyzePrimerSet and
			// PartiallyAnalyzePrimerSet.
			this.setMIA		= new MisprimingInclusionAnalysis(					setup.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/MisprimingInclusionAnalysis"),	warnings.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/MisprimingInclusionAnalysis"),	assayType);
			this.setDFA		= new SeqBiotinPCRDuplex(						setup.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/DuplexFormationAnalysis"),			warnings.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/DuplexFormationAnalysis"),			assayType);
			this.setTLA		= new TemplateLoopAnalysis(						setup.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/TemplateLoopAnalysis"),				warnings.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/TemplateLoopAnalysis"),				assayType);
			this.setBHA		= new BiotinylatedHairpinAnalysis(				setup.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/BiotinylatedHairpinAnalysis"),		warnings.SelectSingleNode("PrimerSetAnalysis/AnalysisSteps/BiotinylatedHairpinAnalysis"),		assayType);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the number of objects to analyze
		/// </summary>
		public int Count
		{
			get { return count; }
			set
			{
				// Setting Count starts a new run: the timer is restarted and the estimate is taken
				// before count changes, so it still uses the old Count with the current Index.
				startTime = DateTime.Now;
				CalculateRemainingTime();
				count = value;
				// After an analysis method resets index to -1, this test fails and no event is
				// raised.
				if(Index > -1 && Index <= Count && AnalysisProgress != null)
					AnalysisProgress(this, currentAnalysis, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the current object index
		/// </summary>
		public int Index
		{
			get { return index; }
			set
			{
				// The range test reads the properties, so it compares the new index with the
				// current count.
				index = value;
				if(Index > -1 && Index <= Count && AnalysisProgress != null)
				{
					// Compares the seconds component of the elapsed time, so the estimate is not
					// recomputed on every increment.
					if((DateTime.Now - lastCalc).Seconds > 0)
						CalculateRemainingTime();

					TimeSpan tr = new TimeSpan(remainingTime);

					// Builds the remaining-time text. For 1 h 2 min 5 s it reads " (Time
					// remaining: 01:02:05)", for 2 min 5 s " (Time remaining: 02min 05s)", and for
					// zero " (Time remaining: 0s)".
					string remT = " (Time remaining: ";
					if(tr.Hours > 0) remT += tr.Hours.ToString("00") + ":";
					if(tr.Minutes > 0)
					{
						remT += tr.Minutes.ToString("00");

						if(tr.Hours > 0) remT += ":";
						else remT += "min ";
					}

					if(tr.Seconds > 0 || tr.Minutes > 0 || tr.Hours > 0)
					{
						remT += tr.Seconds.ToString("00");
						if(tr.Hours > 0) remT += ")";
						else remT += "s)";
					}
					else remT += "0s)";

					AnalysisProgress(this, currentAnalysis, EventArgs.Empty);
				}
			}
		}
		#endregion

		/// <summary>
		/// Calculates the remaining execution time
		/// </summary>
		private void CalculateRemainingTime()
		{
			// Linear estimate: average ticks per finished object times objects left. For example,
			// 10 s elapsed at Index 4 with Count 20 gives 2.5 s per object, times 16, for 40 s.
			lastCalc = DateTime.Now;

			long td = lastCalc.Ticks - startTime.Ticks;

			// At Index 0 no object has finished, so the estimate is 0 and the division by Index is
			// avoided.
			if(Index > 0)
			{
				double tpo = (double)td/(double)(Index);
				remainingTime = (long)(tpo * (Count - Index));
			}
			else
			{
				remainingTime = 0;
			}
		}

		/// <summary>
		/// Calls the OnAnalysisProgress-method of theAnalysisProgressEventHandler
		/// </summary>
		/// <param name="ac">The AnalysisController that calculated this event</param>
		/// <param name="analysis">A string describing what is being analyzed</param>
		/// <param name="e">The arguments of the event</param>
		private void OnAnalysisProgress(ProgressObject ac, string analysis, EventArgs e)
		{
			// Handler for generator progress. The controller's own currentAnalysis text wins over
			// the generator's text when it is non-empty.
			if(AnalysisProgress != null)
			{
				if(currentAnalysis != null && currentAnalysis.Length > 0)
					AnalysisProgress(ac, currentAnalysis, e);
				else
					AnalysisProgress(ac, analysis, e);
			}
		}

		#endregion

		#region Combined Primer Design Methods
		/// <summary>
		/// Uses the given forward, reverse or sequencing primer when non-null and otherwise
		/// generates candidates. Throws when any of the three groups is empty. Returns the accepted
		/// sets sorted by ScoreComparer. If the thread is aborted after some sets were accepted,
		/// those are returned instead of the abort propagating.
		/// </summary>
		public PrimerCollection GenerateAndAnalyzePrimerSets(
											Template template, 
											PCRPrimer forwardPrimer,
											PCRPrimer reversePrimer,
											SequencingPrimer sequencingPrimer,
											Region forwardPCRRegion,
											Region reversePCRRegion,
											Region forwardSeqRegion,
											Region reverseSeqRegion,
											bool generateForwardPrimers,
											bool generateReversePrimers,
											bool allowPCRAnnealingOverSNP,
											bool allowSeqAnnealingOverSNP,
											Region targetRegion,
											Sequence.Sequence targetSequence,
											int  alignOffset)
		{
			// This local shadows the field and only times the whole call for the console output.
			DateTime startTime = DateTime.Now;

			PrimerCollection forwardPCRPrimers = new PrimerCollection();
			PrimerCollection reversePCRPrimers = new PrimerCollection();

			PrimerCollection forwardSeqPrimers = new PrimerCollection();
			PrimerCollection primerSets = new PrimerCollection();

			// Declared outside the try so the catch block can return the sets accepted before an
			// abort.
			PrimerCollection retPrimerSets = new PrimerCollection();

			PrimerCollection retPrims;

			// Analyzed PCR pairs not yet turned into primer sets. Each round moves its
			// above-threshold head into new sets.
			PrimerCollection mostPromisingPrimerPairsGenerated = new PrimerCollection();

			// thresholdScore is the score a pair or set must beat in the current round.
			// poolThresholdScore is the lowest score held in the lowerMaxScoreSets pool, or 0 when
			// the pool is empty.
			double	thresholdScore		= 0;
			double	poolThresholdScore		= 0;

			ScoreComparer comparer		= new ScoreComparer();

			// Everything runs inside this try so that a thread abort can end with partial results
			// in the catch.
			try
			{
				// Generate PCR Primers
				PrimerCandidateGenerator primCandiGen = new PrimerCandidateGenerator(xmlDoc.SelectSingleNode("PCRPrimerDesign"), 
					xmlDoc.SelectSingleNode("PCRPrimerDesign/GeneralSettings"), 
					xmlWarnings.SelectSingleNode("PCRPrimerDesign"),
					assayType,
					alignOffset
					);

				// Subscribe to the AnalysisProgress-event
				primCandiGen.AnalysisProgress += new AnalysisProgressEventHandler(this.OnAnalysisProgress);
				// Set the analysiscontroller
				primCandiGen.analysisController = this;

				// Initialize the primerdesignsettings
				InitializePCRPrimerDesign(xmlDoc.SelectSingleNode("PCRPrimerDesign"),					xmlWarnings.SelectSingleNode("PCRPrimerDesign"),		assayType);
				// These calls replace any analysis objects built by the constructor, using
				// children of xmlDoc, so all three design nodes must exist under it.
				InitializeSequencingPrimerDesign(xmlDoc.SelectSingleNode("SequencingPrimerDesign"),		xmlWarnings.SelectSingleNode("PrimerSetDesign"),		assayType);
				InitializePrimerSetDesign(xmlDoc.SelectSingleNode("PrimerSetDesign"),					xmlWarnings.SelectSingleNode("PrimerSetDesign"),		assayType);

				// Generate forward primers
				if(forwardPrimer == null)
				{
					// The flag pair true, false asks for forward primers only; the reverse call
					// below passes false, true.
					retPrims = primCandiGen.GeneratePCRPrimers(template, true, false, forwardPCRRegion, reversePCRRegion, allowPCRAnnealingOverSNP);

					forwardPCRPrimers.AddRange(retPrims);
				}
				else
				{
					forwardPCRPrimers.Add(forwardPrimer);
				}

				// Without at least one primer in each group the pairing and the offset calculation
				// below cannot proceed, so the method stops with a message.
				if(forwardPCRPrimers.Count == 0)
					throw new NorlaroException("Could not generate any forward PCR primer. Please try again " +
						"with other settings and/or longer sequence.");

				if(reversePrimer == null)
				{
					retPrims = primCandiGen.GeneratePCRPrimers(template, false, true, forwardPCRRegion, reversePCRRegion, allowPCRAnnealingOverSNP);

					reversePCRPrimers.AddRange(retPrims);
				}
				else
				{
					reversePCRPrimers.Add(reversePrimer);
				}
				
				if(reversePCRPrimers.Count == 0)
					throw new NorlaroException("Could not generate any reverse PCR primers. Please try again " +
						"with other settings and/or longer sequence.");

				// Initializing the primercandidategenerator
				if(sequencingPrimer == null)
				{
					// A second generator is built from the sequencing settings; it reports through
					// the same progress handler.
					primCandiGen = new PrimerCandidateGenerator(
						xmlDoc.SelectSingleNode("SequencingPrimerDesign"), 
						xmlDoc.SelectSingleNode("SequencingPrimerDesign/GeneralSettings"), 
						xmlWarnings.SelectSingleNode("SequencingPrimerDesign"),
						assayType, 
						alignOffset);

					// Subscribe to the AnalysisProgress-event
					primCandiGen.AnalysisProgress += new AnalysisProgressEventHandler(this.OnAnalysisProgress);

					// Generate sequencing primers
					retPrims = primCandiGen.GenerateSequencingPrimers(template, generateForwardPrimers, generateReversePrimers, forwardSeqRegion,
						reverseSeqRegion, targetRegion, targetSequence, allowSeqAnnealingOverSNP);

					forwardSeqPrimers.AddRange(retPrims);
				}
				else
					forwardSeqPrimers.Add(sequencingPrimer);

				if(forwardSeqPrimers.Count == 0)
					throw new NorlaroException("Could not generate any sequencing primers. Please try again " +
						"with other settings.");

				// bestBioPrimerOverPrimerSets maps a sequencing primer to its best below-threshold
				// set. ignoreBioPrimers holds sequencing primers that already have an accepted or
				// promoted set, so later sets for them are not stored as best.
				Hashtable bestBioPrimerOverPrimerSets = new Hashtable(8);
				Hashtable ignoreBioPrimers = new Hashtable(8);

				// A missing PrimerSetCount node makes this throw, and the catch rewraps that
				// exception. For example, 100 requested with 3 sequencing, 5 forward and 4 reverse
				// primers caps the target at 60.
				int nrToAnalyze	= int.Parse(xmlDoc.SelectSingleNode("PrimerSetDesign/PrimerSetCount").InnerText);
				// don't analyze more than exists ...
				nrToAnalyze		= Math.Min(nrToAnalyze, 
											forwardSeqPrimers.Count * forwardPCRPrimers.Count * reversePCRPrimers.Count);

				// 100 minus the Euclidean length of the first primer's penalty in each list.
				// Penalties 3, 4 and 0 give 100 − 5 = 95.
				double scoreOffset	= 100d - 
					Math.Sqrt(
						Math.Pow(((PCRPrimer)forwardPCRPrimers[0]).Penalty, 2) +
						Math.Pow(((PCRPrimer)reversePCRPrimers[0]).Penalty, 2) +
						Math.Pow(((SequencingPrimer)forwardSeqPrimers[0]).Penalty, 2)
						);

				double meltingTempOffset	= 95;
				double penaltyOffset		= 100;

				// The starting threshold is 95 unless the offset is lower, in which case it is 5
				// below the offset and at least 0. An offset of 80 gives 75.
				if(scoreOffset < meltingTempOffset)
					meltingTempOffset = Math.Max(scoreOffset - 5, 0);

				thresholdScore		= meltingTempOffset;

				// Width of the PCR primer pool. The first pairing uses up to 30 primers of each
				// list, and each widening step increments it and adds one more primer from each
				// list.
				int iterator		= 30;

				// Analyse all PCR primer pairs
				currentAnalysis		= "Combining PCR primers";

				// Reorders each list so that priming positions alternate across regions, and keeps
				// only the leading part chosen by OrderPrimersByRegion.
				OrderPrimersByRegion(ref forwardPCRPrimers, false);
				OrderPrimersByRegion(ref reversePCRPrimers, true);

				PrimerCollection allPrimerPairsGenerated = new PrimerCollection();
				// With a single possible pair there is nothing to rank. The pair gets full
				// analysis, every valid combination with a sequencing primer becomes a set, and
				// the threshold drops to 0 so any scored set can be accepted.
				if(forwardPCRPrimers.Count == 1 && reversePCRPrimers.Count == 1)
				{
					PrimerCollection pcrPrimerPairs = new PrimerCollection();
					pcrPrimerPairs.Add(new PCRPrimerPair((PCRPrimer)forwardPCRPrimers[0], (PCRPrimer)reversePCRPrimers[0]));
					AnalyzePCRPrimerPairs(pcrPrimerPairs);
					Console.WriteLine("Number of PCR Primer Pairs: 1");

					foreach(SequencingPrimer seqPrimer in forwardSeqPrimers)
					{
						PrimerSet primerSet = new PrimerSet((PCRPrimerPair)pcrPrimerPairs[0], seqPrimer);
						if(primerSet.ValidSet)
							primerSets.Add(primerSet);
					}
					thresholdScore = 0;
				}
				else
				{
					#region Combines pcr primers until threshold reached, where it allows additional primers
					#region Combine pcr primers
					// Pairs every forward primer with every reverse primer among the first
					// iterator of each list, keeping those whose amplicon length is in range.
					allPrimerPairsGenerated = CombinePCRPrimersAuto(forwardPCRPrimers.GetRange(0,Math.Min(iterator,forwardPCRPrimers.Count)),
						reversePCRPrimers.GetRange(0,Math.Min(iterator,reversePCRPrimers.Count)), thresholdScore);
					#endregion

					#region Analyze most promising
					// Moves the pairs scoring above the threshold out of allPrimerPairsGenerated
					// and analyzes them. Lower pairs stay there for later rounds.
					mostPromisingPrimerPairsGenerated = 
						AnalyzeMostPromisingPCRPairsAuto(ref allPrimerPairsGenerated, thresholdScore);
					#endregion

					#region Then we just create and analyze the primer sets until we reach the threshold.
					// After sorting, the loop stops at the first pair at or below the threshold;
					// the pairs before it become sets and are removed.
					mostPromisingPrimerPairsGenerated.Sort(comparer);
					Console.WriteLine("Number of PCR Primer Pairs: " + allPrimerPairsGenerated.Count);
					int a;
					for(a = 0; a < mostPromisingPrimerPairsGenerated.Count; a++)
					{
						PCRPrimerPair primerPair = (PCRPrimerPair)mostPromisingPrimerPairsGenerated[a];
						if(primerPair.Score <= thresholdScore)
							break;
						foreach(SequencingPrimer seqPrim in forwardSeqPrimers)
						{
							PrimerSet primerSet;
							primerSet = new PrimerSet(primerPair,  seqPrim);
							if(primerSet.ValidSet)
								primerSets.Add(primerSet);
						}
					}
					// Pairs already turned into sets are dropped so later rounds do not create
					// them again.
					mostPromisingPrimerPairsGenerated.RemoveRange(0,a);
					#endregion
					#endregion
				}

				Console.WriteLine("Number of Primer Sets: " + primerSets.Count);
				// Analyze the remaining primer sets
				this.currentAnalysis = CREATING_ANALYZING_PRIMER_SETS;
				// Only duplex formation and biotinylated hairpin run here. Scores leave out the
				// sequencing primer until the main loop finishes a set.
				PartiallyAnalyzePrimerSet(primerSets);
				primerSets.Sort(comparer);

				// Alternates the outer rounds: when true the PCR primer pool is widened, when
				// false the threshold is lowered by 5.
				bool modifyScore = true;
				// Written through the fields so that the setters neither restart the timer nor
				// raise an event, then one event is raised by hand.
				this.count = nrToAnalyze;
				this.index = 0;
				
				if(this.AnalysisProgress != null)
					this.AnalysisProgress(this, CREATING_ANALYZING_PRIMER_SETS, EventArgs.Empty);

				PrimerCollection baseSets				= new PrimerCollection();
				// retPrimerSets collects accepted sets. lowerMaxScoreSets pools fully analyzed
				// sets that missed the threshold. baseSets holds sets awaiting full analysis. The
				// constructor arguments are initial capacities only.
				retPrimerSets							= new PrimerCollection(nrToAnalyze);
				PrimerCollection lowerMaxScoreSets		= new PrimerCollection(nrToAnalyze + 10);
				baseSets								= new PrimerCollection(20000);
				
				baseSets.AddRange(primerSets);

				// thresholdScore is never set below 0, so this loop ends only through one of the
				// returns inside it or an exception.
				while(thresholdScore >= 0)
				{
					System.Console.WriteLine("Entering scorelimit : " + thresholdScore);

					PrimerSet testSet;

					// At threshold 0 with nothing pending, only the run time is printed and the
					// round goes on to the widening or lowering step.
					if(thresholdScore == 0 && baseSets.Count == 0)
					{
						TimeSpan runTime = DateTime.Now - startTime;
						System.Console.WriteLine(runTime.ToString());
					}
					else
					{
						baseSets.Sort(comparer);

						// bests holds sets deferred this round because their rescored value fell
						// below the threshold; they go back into baseSets after the inner loop.
						PrimerCollection bests = new PrimerCollection(500);
						// PCR primers given mispriming analysis in this round, used as a set with
						// null values.
						Hashtable misprimingAnalyzedPrimers = new Hashtable(60);

						// Always takes the head of the sorted pending list and removes it before
						// moving on, so the loop advances through the sets in score order.
						while(baseSets.Count > 0)
						{
							testSet = (PrimerSet)baseSets[0];

							if(testSet.Score < thresholdScore)
								break;

							// Mispriming results just attached to one of this set's PCR primers
							// change its score. The set is rescored without its sequencing primer,
							// and if it now falls below the threshold it is deferred rather than
							// fully analyzed.
							if(misprimingAnalyzedPrimers.ContainsKey(testSet.PCRPrimers.ForwardPrimer) ||
								misprimingAnalyzedPrimers.ContainsKey(testSet.PCRPrimers.ReversePrimer)
								)
							{
								testSet.CalculatePenaltyWithoutSequencingPrimer();
								if(testSet.Score < thresholdScore)
								{
									bests.Add(testSet);
									baseSets.Remove(testSet);
									continue;
								}
							}
							// A missing MisprimingAnalysis entry marks a primer not yet analyzed,
							// so each PCR primer is analyzed once across all sets sharing it.
							if(testSet.PCRPrimers.ForwardPrimer.AnalysisResult["MisprimingAnalysis"] == null)
							{
								MisprimingAnalyzePCRPrimer(testSet, false, template, false, alignOffset);
								misprimingAnalyzedPrimers[testSet.PCRPrimers.ForwardPrimer] = null;
							}
							if(testSet.PCRPrimers.ReversePrimer.AnalysisResult["MisprimingAnalysis"] == null)
							{
								MisprimingAnalyzePCRPrimer(testSet, true, template, false, alignOffset);
								misprimingAnalyzedPrimers[testSet.PCRPrimers.ReversePrimer] = null;
							}

							// Mispriming inclusion and template loop are attached at most once per
							// set, because the lookup skips sets that already carry the result.
							if(setMIA.ScoreWeight >= 0 && testSet.AnalysisResult["MisprimingInclusionAnalysis"] == null)
							{
								AnalysisStepResult setMIAResult = setMIA.Analyze(testSet, template, seqMPA, false);
								if(setMIAResult != null)
									testSet.AddAnalysisResult(setMIAResult);
							}

							if(setTLA.ScoreWeight >= 0 && testSet.AnalysisResult["TemplateLoopAnalysis"] == null)
							{
								AnalyzeTemplateLoop(testSet);
							}

							// The full penalty now includes every set analysis and the sequencing
							// primer.
							testSet.CalculatePenalty();
					
							baseSets.Remove(testSet);
						
							if(testSet.Score >= thresholdScore)
							{
								retPrimerSets.Add(testSet);
								// there can't be more than one primer set for a sequencing primer
								//if a new one is found, the one with lower score is removed.
								if(bestBioPrimerOverPrimerSets.ContainsKey(testSet.SequencingPrimer))
									bestBioPrimerOverPrimerSets.Remove(testSet.SequencingPrimer);
							
								// Marks the sequencing primer as served so that later
								// below-threshold sets for it go to the pool rather than becoming
								// its stored best.
								if(!ignoreBioPrimers.ContainsKey(testSet.SequencingPrimer))
									ignoreBioPrimers.Add(testSet.SequencingPrimer, testSet);

								// count is written directly to avoid restarting the timer, while
								// Index goes through the setter to raise progress.
								this.currentAnalysis = "Total primer sets found: " + retPrimerSets.Count;
								this.count = nrToAnalyze;
								this.Index = retPrimerSets.Count;

								// Partial results go out at 20, 40, 60 and so on, and when the
								// target is reached.
								if(retPrimerSets.Count % 20 == 0 || retPrimerSets.Count == nrToAnalyze)
								{
									SendAnalysisProgressResults(retPrimerSets);
								}
							}
							else
							{
								// The set missed the threshold. With an unserved sequencing primer
								// and no stored best, it becomes the stored best and is not
								// pooled. With a stored best that it beats, it replaces it and the
								// displaced set is pooled. Otherwise the set itself is pooled.
								PrimerSet bestPrimerSet = null;
								bool		boolean;
								boolean		= false;

								if(!ignoreBioPrimers.ContainsKey(testSet.SequencingPrimer))
								{
									if(bestBioPrimerOverPrimerSets.ContainsKey(testSet.SequencingPrimer))
									{
										bestPrimerSet = (PrimerSet)bestBioPrimerOverPrimerSets[testSet.SequencingPrimer];
										if(bestPrimerSet != null)
										{
											if(bestPrimerSet.Penalty > testSet.Penalty)
											{
												bestBioPrimerOverPrimerSets[testSet.SequencingPrimer] = testSet;
												boolean = true;
											}
											else if(bestPrimerSet.Penalty == testSet.Penalty &&
												bestPrimerSet.PCRPrimers.Penalty > testSet.PCRPrimers.Penalty)
											{
												bestBioPrimerOverPrimerSets[testSet.SequencingPrimer] = testSet;
												boolean = true;
											}
										}
										else
										{
											boolean = false;
										}
									}
									else
									{
										bestBioPrimerOverPrimerSets.Add(testSet.SequencingPrimer, testSet);
										boolean = true;
										bestPrimerSet = null;
									}
								}
								// When the set replaced a previous best, the displaced previous
								// best is the one handed on to the pool.
								if(boolean && bestPrimerSet != null)
								{
									testSet = bestPrimerSet;
								}
							
								// Skips pooling only when the set has just become the first stored
								// best for its sequencing primer.
								if(!boolean || bestPrimerSet != null)
								{
									// poolThresholdScore is the lowest score kept in the pool. Better
									// sets always enter, and worse ones enter only while the pool
									// plus the accepted sets is short of the target.
									if(testSet.Score > poolThresholdScore)
										lowerMaxScoreSets.Add(testSet);
									else if(lowerMaxScoreSets.Count + retPrimerSets.Count < nrToAnalyze)
										lowerMaxScoreSets.Add(testSet);

									// The pool is capped near the number of sets still needed. For
									// example, with a target of 10, 4 accepted and 7 in the pool,
									// one set is removed at index 6, leaving 6.
									if(lowerMaxScoreSets.Count > nrToAnalyze - retPrimerSets.Count)
									{
										// The sort puts the sets to keep first, so the range
										// removed is the tail beyond the number of sets still
										// needed.
										lowerMaxScoreSets.Sort(comparer);
										lowerMaxScoreSets.RemoveRange(nrToAnalyze - retPrimerSets.Count, 
											lowerMaxScoreSets.Count - nrToAnalyze + retPrimerSets.Count);
									}

									// The pool's last set after sorting supplies the score a new
									// set must beat to enter freely.
									if(lowerMaxScoreSets.Count > 0)
									{
										lowerMaxScoreSets.Sort(comparer);
										poolThresholdScore = ((PrimerSet)lowerMaxScoreSets[lowerMaxScoreSets.Count - 1]).Score;
									}
									else
									{
										poolThresholdScore = 0;
									}
								}
							}
							// check if enough primer sets are found!!!
							if(retPrimerSets.Count + bestBioPrimerOverPrimerSets.Count == nrToAnalyze)
							{
								// The target is met by accepted sets plus one stored best per open
								// sequencing primer, so the stored bests are appended and the
								// sorted result is returned.
								if(bestBioPrimerOverPrimerSets.Count > 0)
								{
									foreach(DictionaryEntry de in bestBioPrimerOverPrimerSets)
									{
										PrimerSet ps = (PrimerSet)de.Value;
										if(ps != null)
											retPrimerSets.Add(ps);
									}
								}

								retPrimerSets.Sort(comparer);

								TimeSpan runTime = DateTime.Now - startTime;
								System.Console.WriteLine(runTime.ToString());
								return retPrimerSets;
							}
						}

						// Sets whose PCR primers gained mispriming results this round are rescored
						// so the next sort uses their current values.
						foreach (PrimerSet ps in baseSets)
						{
							if(misprimingAnalyzedPrimers.ContainsKey(ps.PCRPrimers.ForwardPrimer) ||
								misprimingAnalyzedPrimers.ContainsKey(ps.PCRPrimers.ReversePrimer)
								)
								ps.CalculatePenaltyWithoutSequencingPrimer();
						}
						// Deferred sets rejoin the pending list for the next round at a lower
						// threshold.
						baseSets.AddRange(bests);
						bests.Clear();
					}

					PrimerCollection tmp_fwd				= new PrimerCollection();
					PrimerCollection tmp_rev				= new PrimerCollection();

					// The threshold is clamped at 0 for display.
					currentAnalysis = "Creating primer sets over score threshold " +
						Math.Max(0,thresholdScore).ToString("0");
					// Widening step: after incrementing iterator, the forward primer at that index
					// is paired with the first iterator reverse primers and vice versa. From 30 to
					// 31, forward primer 31 pairs with reverse primers 0 to 30.
					if(modifyScore)
					{
						modifyScore = false;

						iterator++;
						if(iterator < forwardPCRPrimers.Count)
						{
							tmp_fwd.Add(forwardPCRPrimers[iterator]);

							tmp_fwd	= CombinePCRPrimersAuto(tmp_fwd, 
								reversePCRPrimers.GetRange(0,Math.Min(iterator,reversePCRPrimers.Count)), 
								thresholdScore);
						}
						if(iterator < reversePCRPrimers.Count)
						{
							tmp_rev.Add(reversePCRPrimers[iterator]);

							tmp_rev	= CombinePCRPrimersAuto(forwardPCRPrimers.GetRange(0,Math.Min(iterator,forwardPCRPrimers.Count)), 
								tmp_rev, thresholdScore);
						}

						// The new pairs join the unanalyzed pairs and are analyzed below once they
						// score above the threshold.
						allPrimerPairsGenerated.AddRange(tmp_fwd);
						allPrimerPairsGenerated.AddRange(tmp_rev);
					}
					else
					{
						// Lowering step: the threshold drops by 5 to no less than 0, and the next
						// round widens again.
						double prevCalcScore			= thresholdScore;
						thresholdScore					= Math.Max(0, thresholdScore - 5);
						currentAnalysis						= "Setting lower threshold to " + 
							Math.Max(0,thresholdScore).ToString("0");
						modifyScore						= true;

						// don't change tp if already 0
						if(!(thresholdScore == 0 && prevCalcScore == 0))
						{
							#region Check lowerMaxScoreSets
							// Stored bests that beat the new threshold are accepted until the
							// target is met, and their sequencing primers are marked as served.
							if(bestBioPrimerOverPrimerSets.Count > 0)
							{
								foreach(DictionaryEntry de in bestBioPrimerOverPrimerSets)
								{
									PrimerSet ps = (PrimerSet)de.Value;

									if(retPrimerSets.Count == nrToAnalyze)
										break;

									if(ps.Score > thresholdScore)
									{
										retPrimerSets.Add(ps);
										ignoreBioPrimers.Add(de.Key, null);
									}
								}

								// Removal runs in a separate loop because a Hashtable cannot be
								// changed while it is being enumerated.
								foreach(DictionaryEntry de in ignoreBioPrimers)
								{
									if(bestBioPrimerOverPrimerSets.ContainsKey(de.Key))
										bestBioPrimerOverPrimerSets.Remove(de.Key);
								}
							}

							// Pool sets above the new threshold are promoted in sorted order until
							// the target is met or the pool runs out. The pool is not empty here,
							// so reading the first element is safe.
							if(lowerMaxScoreSets.Count > 0)
							{
								lowerMaxScoreSets.Sort(comparer);
								int keepCount	= 0;
								int overflow	= lowerMaxScoreSets.Count;
								PrimerSet primerSet	 = (PrimerSet)lowerMaxScoreSets[keepCount];

								// The stored best for the promoted set's sequencing primer is
								// dropped, and the primer is marked as served.
								while(primerSet.Score > thresholdScore)
								{
									keepCount++;
									
									// we have a new set to keep
									// if there is a better score already remove this better score and ...
									if(bestBioPrimerOverPrimerSets.ContainsKey(primerSet.SequencingPrimer))
										bestBioPrimerOverPrimerSets.Remove(primerSet.SequencingPrimer);

									// ... and instead add the set with the lowest score to test
									if(!ignoreBioPrimers.ContainsKey(primerSet.SequencingPrimer)) 
										ignoreBioPrimers.Add(primerSet.SequencingPrimer, primerSet);
									
									// check if enough primer sets are found. 
									// if they are -> break
									if(retPrimerSets.Count + bestBioPrimerOverPrimerSets.Count + keepCount >= nrToAnalyze)
										break;

									// check if we are at the end of the list
									// if so, break
									if(keepCount >= overflow)
										break;
									
									// The next candidate is read only after both breaks are
									// checked, so keepCount never indexes past the pool.
									primerSet = (PrimerSet)lowerMaxScoreSets[keepCount];
								}

								// keepCount is the length of the promoted prefix, moved as a block
								// from the pool to the accepted list.
								if(keepCount > 0)
								{
									retPrimerSets.AddRange(lowerMaxScoreSets.GetRange(0, keepCount));
									lowerMaxScoreSets.RemoveRange(0, keepCount);

									this.currentAnalysis = "Total primer sets found: " + 
										retPrimerSets.Count;
									this.count = nrToAnalyze;
									this.Index = retPrimerSets.Count;

									// Partial results are sent only when promotion crosses a
									// multiple of 20. Going from 38 to 43 crosses 40, since 43 /
									// 20 = 2 is greater than 38 / 20 = 1.
									if(retPrimerSets.Count < overflow && 
										retPrimerSets.Count / 20 > (retPrimerSets.Count - keepCount) / 20)
									{
										retPrimerSets.Sort(comparer);
										SendAnalysisProgressResults(retPrimerSets);
									}
								}

								// After promotion the pool's lowest score becomes the new entry
								// bar.
								if(lowerMaxScoreSets.Count > 0)
								{
									lowerMaxScoreSets.Sort(comparer);
									poolThresholdScore = ((PrimerSet)lowerMaxScoreSets[lowerMaxScoreSets.Count - 1]).Score;
								}
								else
								{
									poolThresholdScore = 0;
								}
							}
							#endregion					

							// check if enough primer sets are found!!!
							if(retPrimerSets.Count + bestBioPrimerOverPrimerSets.Count == nrToAnalyze)
							{
								// Same completion test as inside the inner loop, with the partial
								// results event raised before returning.
								if(bestBioPrimerOverPrimerSets.Count > 0)
								{
									foreach(DictionaryEntry de in bestBioPrimerOverPrimerSets)
									{
										PrimerSet ps = (PrimerSet)de.Value;
										if(ps != null)
											retPrimerSets.Add(ps);
									}
								}

								retPrimerSets.Sort(comparer);
								SendAnalysisProgressResults(retPrimerSets);

								TimeSpan runTime = DateTime.Now - startTime;
								System.Console.WriteLine(runTime.ToString());
								return retPrimerSets;
							}					
						}
						else
						{
							// The threshold was already 0 before this step, so this is the final
							// pass. Stored bests are appended, then pool sets are promoted without
							// a score test, then pending sets are fully analyzed and appended
							// until the target is met, and the result is returned.
							if(bestBioPrimerOverPrimerSets.Count > 0)
							{
								foreach(DictionaryEntry de in bestBioPrimerOverPrimerSets)
								{
									PrimerSet ps = (PrimerSet)de.Value;

									if(retPrimerSets.Count == nrToAnalyze)
										break;

									if(ps != null)
										retPrimerSets.Add(ps);
								}
							}

							if(lowerMaxScoreSets.Count > 0)
							{
								lowerMaxScoreSets.Sort(comparer);
								int keepCount	= 0;
								int overflow	= lowerMaxScoreSets.Count;
								PrimerSet primerSet	 = (PrimerSet)lowerMaxScoreSets[keepCount];
								// There is no score test here, unlike the promotion loop above; it
								// stops only at the target or the end of the pool.
								while(true)
								{
									keepCount++;

									// we have a new set to keep
									// if there is a better score already remove this better score and ...
									if(bestBioPrimerOverPrimerSets.ContainsKey(primerSet.SequencingPrimer))
										bestBioPrimerOverPrimerSets.Remove(primerSet.SequencingPrimer);

									// ... and instead add the set with the lowest score to test
									if(!ignoreBioPrimers.ContainsKey(primerSet.SequencingPrimer)) 
										ignoreBioPrimers.Add(primerSet.SequencingPrimer, primerSet);

									// check if enough primer sets are found. 
									// if they are -> break
									if(retPrimerSets.Count + keepCount >= nrToAnalyze)
										break;

									// check if we are at the end of the list
									// if so, break
									if(keepCount >= overflow)
										break;

									primerSet = (PrimerSet)lowerMaxScoreSets[keepCount];
								}

								// The pool is non-empty here, so keepCount is at least 1.
								retPrimerSets.AddRange(lowerMaxScoreSets.GetRange(0, keepCount));
								lowerMaxScoreSets.RemoveRange(0, keepCount);

								this.currentAnalysis = "Total primer sets found: " + 
									retPrimerSets.Count;
								this.count = nrToAnalyze;
								this.Index = retPrimerSets.Count;

								if(retPrimerSets.Count < overflow && 
									retPrimerSets.Count / 20 > (retPrimerSets.Count - keepCount) / 20)
								{
									retPrimerSets.Sort(comparer);
									SendAnalysisProgressResults(retPrimerSets);
								}
							}

							// fill primer sets with PCR primer mispriming fail
							for(int e = 0; retPrimerSets.Count < nrToAnalyze && e < baseSets.Count; e++)
							{
								// Pending sets are taken in their current order and get the same
								// full analysis as in the main loop before being appended.
								testSet = (PrimerSet)baseSets[e];
								if(testSet.PCRPrimers.ForwardPrimer.AnalysisResult["MisprimingAnalysis"] == null)
								{
									MisprimingAnalyzePCRPrimer(testSet, false, template, false, alignOffset);
								}
								if(testSet.PCRPrimers.ReversePrimer.AnalysisResult["MisprimingAnalysis"] == null)
								{
									MisprimingAnalyzePCRPrimer(testSet, true, template, false, alignOffset);
								}
								if(setMIA.ScoreWeight >= 0 && testSet.AnalysisResult["MisprimingInclusionAnalysis"] == null)
								{
									AnalysisStepResult setMIAResult = setMIA.Analyze(testSet, template,
										seqMPA, false);
									if(setMIAResult != null)
										testSet.AddAnalysisResult(setMIAResult);
								}
								// AnalyzeTemplateLoop checks the weight itself, so no ScoreWeight
								// test is needed here.
								if(testSet.AnalysisResult["TemplateLoopAnalysis"] == null)
								{
									AnalyzeTemplateLoop(testSet);
								}
								testSet.CalculatePenalty();

								retPrimerSets.Add(testSet);
							}

							retPrimerSets.Sort(comparer);
							TimeSpan runTime = DateTime.Now - startTime;
							System.Console.WriteLine(runTime.ToString());
							return retPrimerSets;
						}
					}

					// Pairs left over from earlier rounds are rescored so they can be compared on
					// current values with the pairs analyzed next.
					foreach(PCRPrimerPair ppp in mostPromisingPrimerPairsGenerated)
						ppp.CalculatePenalty();

					// Pairs from the unanalyzed pool that now beat the lowered threshold are
					// analyzed and merged in before sorting.
					mostPromisingPrimerPairsGenerated.AddRange(AnalyzeMostPromisingPCRPairsAuto(ref allPrimerPairsGenerated, 
						thresholdScore));
					mostPromisingPrimerPairsGenerated.Sort(comparer);

					// Analyze most promising primer sets
					PrimerCollection newPrimerSets				= new PrimerCollection();
					int nr										= 0;
					nr = 0;
					// Same head-of-list pass as before: pairs stop at the first one at or below
					// the threshold and the used pairs are removed.
					for(nr = 0; nr < mostPromisingPrimerPairsGenerated.Count; nr++)
					{
						PCRPrimerPair primerPair = (PCRPrimerPair)mostPromisingPrimerPairsGenerated[nr];
						if(primerPair.Score <= thresholdScore)
							break;
						foreach(SequencingPrimer seqPrimer in forwardSeqPrimers)
						{
							PrimerSet primerSet;
							primerSet = new PrimerSet(primerPair, seqPrimer);
							if(primerSet.ValidSet)
								newPrimerSets.Add(primerSet);
						}
					}
					mostPromisingPrimerPairsGenerated.RemoveRange(0, nr);

					// Partially analyze all new primer sets
					PartiallyAnalyzePrimerSet(newPrimerSets);
					// New sets get the partial set analysis and join the pending list for the next
					// round.
					baseSets.AddRange(newPrimerSets);
					Console.WriteLine("Number of Primer Sets: " + newPrimerSets.Count);
				}
			}
			catch(Exception ex)
			{
				// if any exception, check if we got any results. output those. else throw exception
				if(ex.GetBaseException() is
					ThreadAbortException &&
					retPrimerSets.Count > 0)
				{
					// Thread.ResetAbort cancels the pending abort so the sorted partial results
					// can be returned normally. Any other exception, or an abort with nothing
					// accepted, is rewrapped with the original as the inner exception.
					retPrimerSets.Sort(comparer);
					System.Threading.Thread.ResetAbort();
				
					TimeSpan runTime = DateTime.Now - startTime;
					System.Console.WriteLine(runTime.ToString());
					return retPrimerSets;
				}
				else
					throw new NorlaroException(ex.Message, ex);
			}

			retPrimerSets.Sort(comparer);

			TimeSpan runTime2 = DateTime.Now - startTime;
			System.Console.WriteLine(runTime2.ToString());
			return retPrimerSets;
		}

		/// <summary>
		/// Raises the AnalysisProgressResults event with the primer sets found so far
		/// </summary>
		/// <param name="p">The primer sets found so far</param>
		private void SendAnalysisProgressResults(PrimerCollection p)
		{
			// Handlers receive the same collection object that the method keeps adding to.
			if(AnalysisProgressResults != null)
				AnalysisProgressResults(p);
		}

		/// <summary>
		/// Combines forward and reverse pcr primers into pairs whose amplicon length is within the allowed range
		/// </summary>
		/// <param name="fwd">The forward primers</param>
		/// <param name="rev">The reverse primers</param>
		/// <returns>The primer pairs</returns>
		private PrimerCollection CombinePCRPrimersAuto(ArrayList fwd, ArrayList rev, double lowerScoreLimit)
		{			           
			// The bounds are read from the settings on every call and are inclusive. With 80 and
			// 200, an amplicon of 80 is kept and one of 201 is dropped. Work grows with the
			// product of the two list sizes.
			int minSize		= int.Parse(this.xmlDoc.SelectSingleNode(
										"PCRPrimerDesign/GeneralSettings/MinAmpliconLength").InnerText);
			int maxSize		= int.Parse(this.xmlDoc.SelectSingleNode(
										"PCRPrimerDesign/GeneralSettings/MaxAmpliconLength").InnerText);
			
			PrimerCollection primerPairs	= new PrimerCollection();
			PCRPrimerPair primerPair;
			foreach(PCRPrimer p in fwd)
			{
				foreach(PCRPrimer p2 in rev)
				{
					primerPair = new PCRPrimerPair(p, p2);
					if(primerPair.Amplicon.Length >= minSize && primerPair.Amplicon.Length <= maxSize)
					{
						primerPairs.Add(primerPair);
					}
				}
			}

			return primerPairs;
		}

		/// <summary>
		/// Filters by inclusive amplicon length in the same way as the three-argument overload.
		/// </summary>
		private PrimerCollection CombinePCRPrimersAuto(ArrayList fwd, ArrayList rev, double lowerScoreLimit, 
			double upperScoreLimit)
		{			           
			int minSize		= int.Parse(this.xmlDoc.SelectSingleNode(
										"PCRPrimerDesign/GeneralSettings/MinAmpliconLength").InnerText);
			int maxSize		= int.Parse(this.xmlDoc.SelectSingleNode(
										"PCRPrimerDesign/GeneralSettings/MaxAmpliconLength").InnerText);
			
			PrimerCollection primerPairs	= new PrimerCollection();
			PCRPrimerPair primerPair;
			foreach(PCRPrimer p in fwd)
			{
				foreach(PCRPrimer p2 in rev)
				{
					primerPair = new PCRPrimerPair(p, p2);
					if(primerPair.Amplicon.Length >= minSize && primerPair.Amplicon.Length <= maxSize)
					{
						primerPairs.Add(primerPair);
					}
				}
			}

			return primerPairs;
		}

		/// <summary>
		/// Analyzes the most promising pcr primer pairs.
		/// </summary>
		/// <param name="allPrimerPairsGenerated">The collection of pairs to analyze</param>
		/// <param name="lowerScoreLimit">The lowest score found. We don't want to spend time on analyzing lower
		/// score than the lower score limit</param>
		/// <returns>Collection with the most promising pcr primer pairs</returns>
		private PrimerCollection AnalyzeMostPromisingPCRPairsAuto(
			ref PrimerCollection allPrimerPairsGenerated, 
			double lowerScoreLimit)
		{ 
			// Scores are recomputed first so the sort reflects the penalties attached so far.
			foreach(PCRPrimerPair ppair in allPrimerPairsGenerated)
				ppair.CalculatePenalty();


			ScoreComparer comparer = new ScoreComparer();
			allPrimerPairsGenerated.Sort(comparer);

			PrimerCollection pcrPrimerPairs = new PrimerCollection();
			int a;

			// Finds the length of the leading run that scores strictly above the limit. Scores 90,
			// 85 and 70 with a limit of 75 give a = 2.
			for(a = 0; a < allPrimerPairsGenerated.Count; a++)
			{
				PCRPrimerPair primerPair = (PCRPrimerPair)allPrimerPairsGenerated[a];
				if(primerPair.Score <= lowerScoreLimit)
					break;
			}

			// The run is moved out of the caller's collection and analyzed.
			// AnalyzePCRPrimerPairsAuto may also drop pairs from it that fail the fast checks.
			if(a > 0)
			{
				pcrPrimerPairs.AddRange(allPrimerPairsGenerated.GetRange(0,a));
				allPrimerPairsGenerated.RemoveRange(0,a);

				AnalyzePCRPrimerPairsAuto(pcrPrimerPairs);
			}

			return pcrPrimerPairs;
		}
		#endregion

		#region Methods to analyze the primers depending on which type of analysis the primers are used in.

		/// <summary>
		/// A single-primer list is left as is. An empty list would make the index below -1, and
		/// GenerateAndAnalyzePrimerSets throws before calling with one.
		/// </summary>
		private static void OrderPrimersByRegion(ref PrimerCollection PCRPrimers, bool reverse)
		{
			if(PCRPrimers.Count != 1)
			{
				int nrToOrder;
				
				// Looks at index min(Count − 1, 50). With 10 primers that is index 9, and when its
				// penalty is above 0 the first 9 are kept and reordered.
				int consider = Math.Min(PCRPrimers.Count-1, 50);

				if(((PCRPrimer)PCRPrimers[consider]).Penalty > 0)
					nrToOrder = consider;
				else
				{
					nrToOrder = consider;
					int max =  PCRPrimers.Count;
					// With a zero penalty at the index looked at, the cut moves past the following
					// zero-penalty primers, stopping at the last index.
					while(((PCRPrimer)PCRPrimers[nrToOrder]).Penalty == 0)
					{
						nrToOrder++;
						if(nrToOrder == max)
						{
							nrToOrder--;
							break;
						}
					}
				}
				
				PrimerCollection toReorder = new PrimerCollection();
				toReorder.AddRange(PCRPrimers.GetRange(0, nrToOrder));
				// The caller's list is replaced by the reordered first nrToOrder primers; primers
				// after the cut are no longer in it.
				PCRPrimers = OrderPrimersByRegion(toReorder, nrToOrder, reverse);
			}
		}
		/// <summary>
		/// Orders the pcrprimers by regions
		/// </summary>
		private static PrimerCollection OrderPrimersByRegion(PrimerCollection Primers, int nrToOrder, bool reverse)
		{
			PrimerCollection orderedPrimers			= new PrimerCollection();
			PrimerCollection unorderedPrimers		= new PrimerCollection(Primers);

			// The loop leaves lowestPrimingRegion holding the largest position and
			// highestPrimingRegion the smallest; the call below passes them as the upper and lower
			// limits in that order.
			int lowestPrimingRegion					= int.MinValue;
			int highestPrimingRegion				= int.MaxValue;
			// The position range is split into 30 regions of equal width.
			int nrOfRegions							= 30;

			foreach(Primer primer in unorderedPrimers)
			{
				int pos = primer.GlobalPrimingPosition;
				if(pos > lowestPrimingRegion)
					lowestPrimingRegion = pos;
				if(pos < highestPrimingRegion)
					highestPrimingRegion = pos;
			}

			int index								= 0;

			OrderPrimersByRegion(ref unorderedPrimers,
				ref orderedPrimers,
				highestPrimingRegion, 
				lowestPrimingRegion,
				nrOfRegions, 
				index, 
				nrToOrder, reverse);

			// Any primers the region pass left behind are moved to the end in their current order.
			int tmp = unorderedPrimers.Count;
			Primer p;

			for(int i = 0; i < tmp; i++)
			{
				p = (Primer)unorderedPrimers[i];
				orderedPrimers.Add(p);
				unorderedPrimers.Remove(p);
			}

			return orderedPrimers;
		}

		/// <summary>
		/// Orders the primers by taking one primer at a time from each priming position region in turn
		/// </summary>
		private static void OrderPrimersByRegion(
			ref PrimerCollection unOrderedPrimers, 
			ref PrimerCollection OrderedPrimers, 
			int lowerLimit, 
			int upperLimit,
			int nrRegions, 
			int index, 
			int nrToOrder, bool reverse) 
		{
			// Visits the regions in turn. Forward ordering starts at the last region and steps
			// down with wrap-around, and reverse ordering starts at region 0 and steps up. Each
			// visit to an open region takes the first remaining primer whose position falls in it,
			// so the output alternates positions across the range.
			int nrOrdered							= 0;
			int currentRegion						= nrRegions-1;

			if(reverse)
				currentRegion						= 0;

			double currentLowerLimit				= 0,
				currentHigherLimit					= 0,
				regionSize							= 0;
			
			int pos;

			// Floating division keeps the regions equal. Positions 100 to 400 give a width of 10.
			regionSize								= (upperLimit-lowerLimit)/(double)nrRegions;

			bool[] regionsOpen						= new bool[nrRegions];
			for(int i = 0; i < nrRegions; i++)	
				regionsOpen[i]						= true;

			bool added								= false;

			while(nrOrdered < nrToOrder)
			{
				if(regionsOpen[currentRegion])
				{
					currentLowerLimit				= lowerLimit + currentRegion * regionSize;
					currentHigherLimit				= currentLowerLimit+regionSize;

					// The last region's upper bound is upperLimit + 1, so a primer at the largest
					// position falls inside it.
					if(nrRegions - 1 == currentRegion)
						currentHigherLimit			= upperLimit+1;

					// Ordered primers are removed, so the window from index over the remaining
					// count spans the primers still unordered.
					for(int i = index; i < index + (nrToOrder-nrOrdered);i++)
					{
						Primer p					= (Primer)unOrderedPrimers[i];
						pos							= p.GlobalPrimingPosition;

						if(currentLowerLimit <= pos && pos < currentHigherLimit)
						{
							OrderedPrimers.Add(p);
							unOrderedPrimers.Remove(p);

							nrOrdered++;
							added					= true;
							break;
						}
					}

					// A region with no matching primer is closed and skipped on later visits.
					if(!added)
						regionsOpen[currentRegion]	= false;

				}

				if(reverse)
				{
					if(currentRegion == nrRegions-1) currentRegion = 0;
					else currentRegion++;
				}
				else
				{
					if(currentRegion == 0) currentRegion = nrRegions-1;
					else currentRegion--;
				}

				// Reset for the next region visit.
				added								= false;
			}
		}
		/// <summary>
		/// Partially analyzes the specified collection of pcr primers.
		/// </summary>
		/// <param name="p">A collection of pcr primers</param>
		/// <param name="t">The template</param>
		/// <param name="autoPosition">
		///	Specifies whether the position of the pcr primers should be found automatically
		///	or by the position value from the pcr primer
		///	</param>
		public void AnalyzePCRPrimers(PrimerCollection p, Template t, bool autoPosition, int alignOffset)
		{
			// The Count setter restarts the timer, and the Index setter raises progress as each
			// primer finishes.
			this.Count = p.Count;
			this.Index = 0;

			DateTime t1 = DateTime.Now;

			// The collection is sorted in place, so the caller's collection comes back reordered.
			p.Sort(new PrimerLengthComparer(-1));

			foreach(PCRPrimer primer in p)
			{
				// Each analysis runs only when its ScoreWeight is not -1, and its result is
				// attached to the primer.
				if(pcrMTA.ScoreWeight != -1)
				{
					primer.AddAnalysisResult(pcrMTA.Analyze(primer));
				}
				if(pcrMPA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrMPA.Analyze(primer, t, autoPosition, alignOffset);
					if(autoPosition && primer is SequencingPrimer)
					{
						((SequencingPrimer)(Primer)primer).CalculateSequenceToAnalyze(true);
					}
					primer.AddAnalysisResult(result);
				}
				if(pcrCA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrCA.Analyze(primer, t);
					primer.AddAnalysisResult(result);
				}
				if(pcrDFA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrDFA.Analyze(primer, primer);
					primer.AddAnalysisResult(result);
				}
				if(pcrHLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrHLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(pcrPLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrPLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(pcrPESA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrPESA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}

				Index++;
			}

			TimeSpan ts = DateTime.Now - t1;
			
			System.Console.WriteLine(ts.ToString());

			// Reset through the fields so that ending the run raises no event.
			this.count = -1;
			this.index = -1;
		}

		/// <summary>
		/// Quick screen for a candidate primer. It returns false as soon as end stability, duplex
		/// or hairpin reaches a penalty of 75. Otherwise it adds the length result, computes the
		/// penalty and returns true.
		/// </summary>
		public bool AnalyzePCRPrimerAuto(Primer obj)
		{
			#region Melting temp
			AnalyzeMeltingTemperature(obj);
			#endregion			
			#region 3' end stability
			if(pcrPESA.ScoreWeight != -1)
			{
				obj.AddAnalysisResult(pcrPESA.Analyze(obj));

				if(((AnalysisStepResult)obj.AnalysisResult["PrimerEndStabilityAnalysis"]).Penalty >= 75)
					return false;
			}
			#endregion
			#region Duplex formation
			// With the same primer on both sides, AnalyzeDuplex runs the self-duplex analysis
			// chosen by primer type; the check below reads the result it attached.
			AnalyzeDuplex(obj, obj);

			if( ((AnalysisStepResult)obj.AnalysisResult["DuplexFormationAnalysis"]).Penalty >= 75)
				return false;
			#endregion
			#region Hairpin
			AnalyzeHairpinLoop(obj);

			if(((AnalysisStepResult)obj.AnalysisResult["HairpinLoopAnalysis"]).Penalty >= 75)
				return false;
			#endregion
			#region Primer length
			if(pcrPLA.ScoreWeight != -1)
			{
				obj.AddAnalysisResult(pcrPLA.Analyze(obj));
			}
			#endregion

			obj.CalculatePenalty();

			return true;
		}

		/// <summary>
		/// Runs mispriming with its result attached, then complementarity, on the PCR primer of the
		/// set selected by reverse. It returns false in every case.
		/// </summary>
		public bool MisprimingAnalyzePCRPrimer(PrimerSet p, bool reverse, Template t, bool autoPosition, int alignOffset)
		{
			PCRPrimer primer;

			if(reverse)
				primer = p.PCRPrimers.ReversePrimer;
			else
				primer = p.PCRPrimers.ForwardPrimer;

			#region Mispriming
			AnalyzeMisPriming(primer, t, autoPosition, pcrMPA, true, alignOffset);
			#endregion
			#region Complementarity
			AnalyzeComplementarity(primer, t, pcrCA);
			#endregion

			return false;
		}
		/// <summary>
		/// Partially analyzes the specified collection of pcr primers.
		/// </summary>
		/// <param name="p">A collection of pcr primers</param>
		public void AnalyzePCRPrimerPairs(PrimerCollection p)
		{
			// Full pair analysis with no filtering; each pair keeps every result, and penalties
			// are not recomputed here.
			this.Count = p.Count;
			this.Index = 0;

			foreach(PCRPrimerPair pair in p)
			{
				// Melting Temperature Difference //
				if(pcrPairMTDA.ScoreWeight != -1)
					pair.AddAnalysisResult(pcrPairMTDA.Analyze(pair));

				// Duplex Formation
				AnalyzeDuplex(pair);

				// Amplicon Lenght
				if(pcrPairALA.ScoreWeight != -1)
					pair.AddAnalysisResult(pcrPairALA.Analyze(pair));

				// GC Content
				if(pcrPairGCCA.ScoreWeight != -1)
					pair.AddAnalysisResult(pcrPairGCCA.Analyze(pair));

				Index++;
			}

			this.count = -1;
			this.index = -1;
		}

		public void AnalyzePCRPrimerPairsAuto(PrimerCollection p)
		{
			// The fast checks run first. A melting temperature difference penalty of 100 or more,
			// or a GC content penalty of 99 or more, marks the pair for removal and skips the
			// slower duplex and amplicon length steps.
			this.Count = p.Count;
			this.Index = 0;
			ArrayList toBeRemoved			= new ArrayList();

			for(int i = 0;i < p.Count;i++)
			{
				bool tmp					= false;

				PCRPrimerPair pair			= (PCRPrimerPair)p[i];

				// MTD - Fast
				if(pcrPairMTDA.ScoreWeight != -1)
				{
					pair.AddAnalysisResult(pcrPairMTDA.Analyze(pair));
					if(((AnalysisStepResult)pair.AnalysisResult["MeltingTemperatureDifferenceAnalysis"]).Penalty >= 100)
					{
						tmp						= true;
						toBeRemoved.Add(pair);
					}
				}
				// GC Content Analysis - Fast
				if(!tmp && pcrPairGCCA.ScoreWeight != -1)
				{
					pair.AddAnalysisResult(pcrPairGCCA.Analyze(pair));
					if(((AnalysisStepResult)pair.AnalysisResult["GCContentAnalysis"]).Penalty >= 99)
					{
						tmp						= true;
						toBeRemoved.Add(pair);
					}
				}
				// Combinational analysis: Duplex Form Analysis + Amplicon length analysis - Takes the longest
				if(!tmp)
				{
					// Duplex Formation
					AnalyzeDuplex(pair);

					// Amplicon Lenght
					if(pcrPairALA.ScoreWeight != -1)
						pair.AddAnalysisResult(pcrPairALA.Analyze(pair));

					// Only pairs that pass the fast checks get a recomputed penalty.
					pair.CalculatePenalty();
				}

				Index++;
			}

			// Removal waits until after the indexed loop, since removing during it would shift the
			// remaining pairs under i.
			foreach(PCRPrimerPair p2 in toBeRemoved)
			{
				p.Remove(p2);
			}

			this.count = -1;
			this.index = -1;
		}

		/// <summary>
		/// Analyzes the sequencing primers
		/// </summary>
		/// <param name="p">The collection of sequencing primers to analyze</param>
		/// <param name="t">The template</param>
		/// <param name="autoPosition"></param>
		/// <param name="TargetStart">Position in the alignment where the target starts (pos of first character of target)</param>
		/// <param name="TargetLength">The length of the target in the alignment</param>
		public void AnalyzeSequencingPrimers(PrimerCollection p, Template t, bool autoPosition, 
			int TargetStart, int TargetLength, int alignOffset, Sequence.Sequence targetRegion)
		{	
			this.Count = 9 * p.Count;
			this.Index = 0;

			p.Sort(new PrimerLengthComparer(-1));

			foreach(SequencingPrimer primer in p)
			{
				if(seqMTA.ScoreWeight != -1)
				{
					primer.AddAnalysisResult(seqMTA.Analyze(primer));
				}
				// The mispriming result is not attached here, but with autoPosition the primer's
				// sequence to analyze is recalculated after positioning.
				AnalyzeMisPriming(primer, t, autoPosition, seqMPA, false, alignOffset);
				if(seqCA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqCA.Analyze(primer, t);
					primer.AddAnalysisResult(result);
				}
				if(seqDFA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqDFA.Analyze(primer, primer);
					primer.AddAnalysisResult(result);
				}
				if(seqHLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqHLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(seqPLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqPLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(seqTDA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqTDA.Analyze(primer, 
						TargetStart,
						TargetLength);

					primer.AddAnalysisResult(result);
				}

				// S2A results are attached to the primer's S2A sequence rather than to the primer.
				if(s2aHPA.ScoreWeight != -1)
				{
					Sequence.SequenceToAnalyze s2aToAnalyze = primer.S2A;
					AnalysisStepResult result = s2aHPA.Analyze(s2aToAnalyze);
					s2aToAnalyze.AddAnalysisResult(result);
				}
				if(s2aAA.ScoreWeight != -1)
				{
					Sequence.SequenceToAnalyze s2aToAnalyze = primer.S2A;
					AnalysisStepResult result = s2aAA.Analyze(primer, targetRegion);
					s2aToAnalyze.AddAnalysisResult(result);
				}

				Index++;
			}
			this.count = -1;
			this.index = -1;
		}

		/// <summary>
		/// Partially analyzes the sequencing primers
		/// </summary>
		/// <param name="p">The collection of sequencing primers to analyze</param>
		/// <param name="t">The template</param>
		/// <param name="autoPosition"></param>
		/// <param name="target">The target region in the alignment</param>
		public void PartiallyAnalyzeSequencingPrimers(PrimerCollection p, Template t, bool autoPosition, Region target,
			int alignOffset, Sequence.Sequence targetRegion)
		{	
			// First stage for sequencing primers: mispriming and complementarity are left to
			// MisprimingAnalyzeSequencingPrimers. The S2A penalty is recomputed after each S2A
			// result, then the primer penalty.
			currentAnalysis = "Analyzing sequencing primers";
			this.Count = p.Count;
			this.Index = 0;

			p.Sort(new PrimerLengthComparer(-1));

			foreach(SequencingPrimer primer in p)
			{
				if(seqMTA.ScoreWeight != -1)
				{
					primer.AddAnalysisResult(seqMTA.Analyze(primer));
				}
				if(seqDFA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqDFA.Analyze(primer, primer);
					primer.AddAnalysisResult(result);
				}
				if(seqHLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqHLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(seqPLA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqPLA.Analyze(primer);
					primer.AddAnalysisResult(result);
				}
				if(seqTDA.ScoreWeight != -1)
				{
					// The target region supplies the start and length that the other overload
					// takes as separate arguments.
					AnalysisStepResult result = seqTDA.Analyze(primer, target.Start, target.Length);
					primer.AddAnalysisResult(result);
				}

				if(s2aHPA.ScoreWeight != -1)
				{
					Sequence.SequenceToAnalyze s2aToAnalyze = primer.S2A;
					AnalysisStepResult result = s2aHPA.Analyze(s2aToAnalyze);
					s2aToAnalyze.AddAnalysisResult(result);
					s2aToAnalyze.CalculatePenalty();
				}
				if(s2aAA.ScoreWeight != -1)
				{
					Sequence.SequenceToAnalyze s2aToAnalyze = primer.S2A;
					AnalysisStepResult result = s2aAA.Analyze(primer, targetRegion);
					s2aToAnalyze.AddAnalysisResult(result);
					s2aToAnalyze.CalculatePenalty();
				}

				primer.CalculatePenalty();

				Index++;
			}
			this.count = -1;
			this.index = -1;
		}

		public void MisprimingAnalyzeSequencingPrimers(PrimerCollection p, Template t, 
			bool autoPosition, int alignOffset)
		{	
			// Second stage, run after the partial analysis: mispriming, with its result not
			// attached, and complementarity, then the primer penalty is recomputed.
			this.Count = p.Count;

			p.Sort(new PrimerLengthComparer(-1));

			foreach(SequencingPrimer primer in p)
			{
				AnalyzeMisPriming(primer, t, autoPosition, seqMPA, false, alignOffset);
				if(seqCA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqCA.Analyze(primer, t);
					primer.AddAnalysisResult(result);
				}

				primer.CalculatePenalty();

				Index++;
			}
			this.count = -1;
			this.index = -1;
		}

		/// <summary>
		/// Analyzes the primer sets
		/// </summary>
		/// <param name="p">The collection of primersets to analyze</param>
		/// <param name="t">The template</param>
		public void AnalyzePrimerSet(PrimerCollection p, Template t, bool autoPosSeqPrimer)
		{
			// Full analysis of each set. A null mispriming inclusion result means no priming site
			// was found within the amplicon, and the whole call throws.
			this.Count = p.Count;
			this.Index = 0;

			foreach(PrimerSet primer in p)
			{
				if(setTLA.ScoreWeight != -1)
				{
					AnalyzeTemplateLoop(primer);
				}
				if(setDFA.ScoreWeight != -1)
				{
					AnalyzeDuplex(primer);
				}
				if(setBHA.ScoreWeight != -1)
				{
					AnalyzeBiotinylatedHairpin(primer);
				}
				if(setMIA.ScoreWeight != -1)
				{
					AnalysisStepResult result = setMIA.Analyze(primer, t, seqMPA, autoPosSeqPrimer);
					if (result != null)
						primer.AddAnalysisResult(result);
					else
						throw new NorlaroException("No priming site found within amplicon");
				}

				primer.CalculatePenalty();

				Index++;
			}

			this.count = -1;
			this.index = -1;
		}

		/// <summary>
		/// Partially analyzes the specified collection of primer sets.
		/// </summary>
		/// <param name="p">A collection of primer sets</param>
		public void PartiallyAnalyzePrimerSet(PrimerCollection p)
		{
			// Runs only duplex formation and biotinylated hairpin, leaving mispriming inclusion
			// and template loop to the main set loop.
			this.Count = p.Count;
			this.Index = 0;

			foreach(PrimerSet ps in p)
			{
				// Duplex Formation
				AnalyzeDuplex(ps);

				// Biotinylated hairpin analysis
				AnalyzeBiotinylatedHairpin(ps);

				// The score leaves out the sequencing primer until the set is fully analyzed.
				ps.CalculatePenaltyWithoutSequencingPrimer();

				Index++;
			}

			this.count = -1;
			this.index = -1;
		}

		#endregion

		#region Analysis Methods
		/// <summary>
		/// Analyzes the input primer for complementarity
		/// </summary>
		/// <param name="p">The primer to analyze</param>
		public void AnalyzeComplementarity(Primer p, Template t, ComplementarityAnalysis ca)
		{
			// A ScoreWeight of -1 disables the analysis, and then nothing is attached.
			if(ca.ScoreWeight != -1)
			{
				AnalysisStepResult result = ca.Analyze(p, t);
				p.AddAnalysisResult(result);
			}
		}

		public void AnalyzeMisPriming(Primer p, Template t, 
			bool autoPosition, MisprimingAnalysis mpa, bool addResults, int alignOffset)
		{
			// With addResults false the analysis still runs and may reposition the primer, but its
			// result is not stored on it.
			if(mpa.ScoreWeight != -1)
			{
				AnalysisStepResult result = mpa.Analyze(p, t, autoPosition, alignOffset);
				if(p is SequencingPrimer)
				{
					if(autoPosition)
					{
						((SequencingPrimer)p).CalculateSequenceToAnalyze(true);
					}
				}
				if(addResults)
				{
					p.AddAnalysisResult(result);
				}
			}
		}
		#region Duplex Formation Analysis
		/// <summary>
		/// Analyzes the duplex formation on two primers
		/// </summary>
		/// <param name="p1">The first primer</param>
		/// <param name="p2">The second primer. If they are the same or both null the primer duplex formation is analyzed</param>
		public void AnalyzeDuplex(Primer p1, Primer p2)
		{
			// Equal primers get a self-duplex analysis chosen by type: pcrDFA for PCR primers,
			// seqDFA otherwise. Different primers use pcrPairDFA when both are PCR primers and
			// setDFA otherwise, and that result is attached to both.
			AnalysisStepResult result;

			// if they are the same
			if(p1 == p2)
			{
				// if they're PCR primers - analyze with pcrDFA
				if(p1 is PCRPrimer)
				{
					result = AnalyzeDuplex(p1, p1, pcrDFA);
				}
					// otherwise analyze with seqDFA
				else 
				{
					result = AnalyzeDuplex(p1, p1, seqDFA);
				}

				if(result != null)
				{
					p1.AddAnalysisResult(result);
				}
			}
				// They are different:
			else
			{
				if(p1 is PCRPrimer && p2 is PCRPrimer)
				{
					result = AnalyzeDuplex(p1, p2, pcrPairDFA);
				}
				else
				{
					result = AnalyzeDuplex(p1, p2, setDFA);
				}
				
				if(result != null)
				{
					p1.AddAnalysisResult(result);
					p2.AddAnalysisResult(result);
				}
			}
		}

		/// <summary>
		/// Analyzes the duplex formation of the specified pcr primer pair
		/// </summary>
		/// <param name="pcrPrimerPair">The two primers to analyze</param>
		public void AnalyzeDuplex(PCRPrimerPair pcrPrimerPair)
		{
			// The result is attached to the pair rather than to either primer.
			AnalysisStepResult result = AnalyzeDuplex(pcrPrimerPair.ForwardPrimer, pcrPrimerPair.ReversePrimer, pcrPairDFA);

			if(result != null)
			{
				pcrPrimerPair.AddAnalysisResult(result);
			}
		}

		/// <summary>
		/// Analyzes the duplex formation between the sequencing primer and the biotinylated primer of a primer set
		/// </summary>
		/// <param name="primerSet">The primer set to analyze</param>
		public void AnalyzeDuplex(PrimerSet primerSet)
		{
			// Checks the sequencing primer against the set's biotinylated primer and attaches the
			// result to the set.
			AnalysisStepResult result = AnalyzeDuplex(primerSet.SequencingPrimer, 
													primerSet.BiotinylatedPrimer, 
													setDFA);

			if(result != null)
			{
				primerSet.AddAnalysisResult(result);
			}
		}

		/// <summary>
		/// Analyzes the duplex formation of two primers with the specified analysis
		/// </summary>
		/// <param name="p1">The first primer</param>
		/// <param name="p2">The second primer</param>
		/// <param name="dfa">The duplex formation analysis to use</param>
		/// <returns>The result, or null if the analysis is disabled</returns>
		private AnalysisStepResult AnalyzeDuplex(Primer p1, Primer p2, 
			GeneralDuplexFormationAnalysis dfa)
		{
			// A ScoreWeight of -1 disables the analysis, and the null return tells every caller to
			// attach nothing.
			if(dfa.ScoreWeight != -1)
			{
				return dfa.Analyze(p1, p2);
			}
			return null;
		}

		#endregion
		/// <summary>
		/// Analyzes the melting temperature of the input primer
		/// </summary>
		/// <param name="p">The primer to analyze</param>
		public void AnalyzeMeltingTemperature(Primer p)
		{
			// The sequencing test comes first. A primer of neither type gets no result.
			if(p is SequencingPrimer)
			{
				if(seqMTA.ScoreWeight != -1)
				{
					AnalysisStepResult result = seqMTA.Analyze(p);
					p.AddAnalysisResult(result);
				}
			}
			else if(p is PCRPrimer)
			{
				if(pcrMTA.ScoreWeight != -1)
				{
					AnalysisStepResult result = pcrMTA.Analyze(p);
					p.AddAnalysisResult(result);
				}
			}
		}

		/// <summary>
		/// Analyzes the hairpins that can be formed on the primer
		/// </summary>
		/// <param name="primer">The primer to analyze</param>
		public void AnalyzeHairpinLoop(Primer primer)
		{
			// Every primer that is not a PCR primer uses the sequencing hairpin analysis.
			GeneralHairpinLoopAnalysis hairpin;
			if(primer is PCRPrimer)
				hairpin = pcrHLA;
			else
				hairpin = seqHLA;

			if(hairpin.ScoreWeight != -1)
			{
				AnalysisStepResult result = hairpin.Analyze(primer);
				primer.AddAnalysisResult(result);
			}
		}

		/// <summary>
		/// Analyzes the template loop
		/// </summary>
		/// <param name="primerSet">The primer set to analyze</param>
		public void AnalyzeTemplateLoop(PrimerSet primerSet)
		{
			// The whole set is analyzed and the result is stored on the set.
			if(setTLA.ScoreWeight != -1)
			{
				Sequence.Sequence usedPart;
				if(primerSet.BiotinylatedPrimer.Reverse)
				{
					usedPart = primerSet.PCRPrimers.Amplicon.ReverseComplementaryStrand;
				}
				else
				{
					usedPart = primerSet.PCRPrimers.Amplicon;
				}

				primerSet.AddAnalysisResult(
					setTLA.Analyze(primerSet)
					);
			}
		}

		/// <summary>
		/// Analyzes the biotinylated hairpin
		/// </summary>
		/// <param name="primerSet">The primer set to analyze</param>
		public void AnalyzeBiotinylatedHairpin(PrimerSet primerSet)
		{
			// Only the biotinylated primer is analyzed, but the result is stored on the set.
			if(setBHA.ScoreWeight != -1)
			{
				primerSet.AddAnalysisResult(
					setBHA.Analyze(primerSet.BiotinylatedPrimer)
					);
			}
		}
		#endregion

		#region Obsolete

		public PrimerCollection CombinePCRPrimers(PrimerCollection forward, PrimerCollection reverse)
		{
			// Pairs come from the combination analysis. An empty result throws a plain Exception
			// rather than the framework's own exception type.
			PrimerCollection primerPairs	= pcrPairPCA.CombinePrimers(forward, reverse);

			if(primerPairs.Count == 0)
			{
				throw new Exception("Combination analysis failed for all primer pairs. The melting temperature difference " +
					"analysis too stringent.");
			}
			else
			{
				ScoreComparer comparer		= new ScoreComparer();
				// Setting Count restarts the timer, and an Index of -1 keeps the setter from
				// raising an event. AnalyzePCRPrimerPairs then sets both again.
				this.Count					= primerPairs.Count;
				this.Index					= -1;

				this.AnalyzePCRPrimerPairs(primerPairs);

				primerPairs.Sort(comparer);
				// TrimToSize shrinks the collection's capacity to its count after sorting.
				primerPairs.TrimToSize();
			}
			return primerPairs;
		}
		#endregion
	}
}
