/*
 * Enumerates candidate primers over template regions, scores each one and keeps those that pass
 * melting-temperature and position filters. The constructor reads the settings from
 * general-settings XML. GeneratePCRPrimers and GenerateSequencingPrimers then drive the private
 * forward and reverse generators, which try every offset in a region at every length from the
 * minimum to the maximum. PCR candidates are scored through the public analysisController field,
 * and sequencing candidates through the melting-temperature analysis alone. Sequencing candidates
 * are then cut to one per priming position before mispriming analysis. Index and Count track
 * progress and raise AnalysisProgress with the current phase label.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	public class PrimerCandidateGenerator : ProgressObject
	{
		/// <summary>
		/// Maps each ambiguity letter to one concrete base. ConvertSNPToBase looks up every
		/// character listed in PrimerSequenceValidator.basesIUPAC here, so each such character
		/// needs an entry.
		/// </summary>
		static Hashtable SNPToBaseConversion = InitSNPToBaseConversion();

		const string GENERATING_FORWARD_PCR_PRIMERS = "Generating and analyzing forward PCR primers";
		const string GENERATING_REVERSE_PCR_PRIMERS = "Generating and analyzing reverse PCR primers";
		const string GENERATING_SEQ_PRIMERS = "Generating and analyzing sequencing primers";
		const string GENERATING_PRIMER_SETS = "Analyzing PCR primer pairs";

		/// <summary>
		/// Phase label sent with every progress event; it is set before each generation stage.
		/// </summary>
		string progressMessage = null;

		int minPrimerLength = 0;
		int maxPrimerLength = 0;
		double minMeltingTemp;
		double maxMeltingTemp;
		/// <summary>
		/// Backing values for Index and Count; writing either one through its property can raise
		/// the progress event.
		/// </summary>
		int index = 0;
		int count = 0;

		MeltingTemperatureAnalysis mta;

		/// <summary>
		/// Read from AllowPrimerOverSNP; the generate methods take their own allowAnnealingOverSNP
		/// parameter, which shadows this field inside them.
		/// </summary>
		bool allowAnnealingOverSNP = false;

		/// <summary>
		/// Scores PCR candidates in both generators; this class never assigns it, so it is set from
		/// outside.
		/// </summary>
		public AnalysisController analysisController;

		XmlNode xmlDoc;
		XmlNode xmlWarnings;
		AssayType assayType;
		int alignOffset;
		/// <summary>
		/// Keeps the design and warnings nodes for the AnalysisController instances built later,
		/// then reads the limits. Any failure while reading is rethrown as XMLException, with the
		/// original as the inner exception.
		/// </summary>
		public PrimerCandidateGenerator(XmlNode xmlDesign, XmlNode xmlGeneralSettings, XmlNode xmlWarnings, AssayType assayType, int alignOffset)
		{
			xmlDoc = xmlDesign;
			this.xmlWarnings = xmlWarnings;
			this.assayType = assayType;
			this.alignOffset = alignOffset;
			try
			{
				this.ReadXmlParams(xmlGeneralSettings, assayType);
			}
			catch (Exception e)
			{
				throw new XMLException("Cannot read PrimerCandidateGenerator.xml " + e.Message, e);
			}
		}

		/// <summary>
		/// Parses with the en-US (LCID 1033) number format so decimals use a point on any machine.
		/// A node whose name attribute is "Sequencing Primer" gets a fixed upper Tm of 100 instead
		/// of reading MaximumTemperature. A missing element makes SelectSingleNode return null, so
		/// the parse throws and the constructor wraps the error.
		/// </summary>
		private void ReadXmlParams(XmlNode xmlPrimer, AssayType assayType)
		{
			System.Globalization.CultureInfo CultureInfoUS = new System.Globalization.CultureInfo(1033, false);
			minPrimerLength = int.Parse(xmlPrimer.SelectSingleNode("MinPrimerLength").InnerText, CultureInfoUS.NumberFormat);
			maxPrimerLength = int.Parse(xmlPrimer.SelectSingleNode("MaxPrimerLength").InnerText, CultureInfoUS.NumberFormat);
			allowAnnealingOverSNP = bool.Parse(xmlPrimer.SelectSingleNode("AllowPrimerOverSNP").InnerText);
			minMeltingTemp = double.Parse(xmlPrimer.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MinimumTemperature").InnerText, CultureInfoUS.NumberFormat);
			if (xmlPrimer.Attributes.GetNamedItem("name").InnerText == "Sequencing Primer")
			{
				maxMeltingTemp = 100;
			}
			else
			{
				maxMeltingTemp = double.Parse(xmlPrimer.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MaximumTemperature").InnerText, CultureInfoUS.NumberFormat);
			}
			try
			{
				// This analysis gives sequencing candidates their Tm in the generators; a failure
				// to build it is reported as malformed XML.
				mta = new MeltingTemperatureAnalysis(xmlPrimer.SelectSingleNode("MeltingTemperatureAnalysis"), null, assayType, new PenaltyMaxLinLinMax());
			}
			catch (Exception e)
			{
				throw new NorlaroException("Malformed XML. Looking for MeltingTemperatureAnalysis node.", e);
			}
		}

		private static Hashtable InitSNPToBaseConversion()
		{
			Hashtable h = new Hashtable();
			h.Add("R", "C");
			h.Add("Y", "A");
			h.Add("S", "A");
			h.Add("W", "C");
			h.Add("K", "C");
			h.Add("M", "T");
			h.Add("B", "A");
			h.Add("D", "C");
			h.Add("H", "G");
			h.Add("V", "T");
			h.Add("N", "C");
			return h;
		}

		/// <summary>
		/// Swaps each character found in basesIUPAC for its table base and copies every other
		/// character unchanged, so the output length equals the input length. For example, if R is
		/// listed there, "ACRT" becomes "ACCT".
		/// </summary>
		public static string ConvertSNPToBase(string seq)
		{
			StringBuilder sb = new StringBuilder(seq.Length);
			for (int i = 0; i < seq.Length; i++)
			{
				char c = seq[i];
				if (PrimerSequenceValidator.basesIUPAC.IndexOf(c) != -1)
					c = SNPToBaseConversion[c.ToString()].ToString()[0];
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverse candidates are handled first, then forward. For each strand the candidates are
		/// partly analysed, cut to the best one per allele-specific priming position,
		/// mispriming-analysed and appended. The combined set is sorted with ScoreComparer. Both
		/// strands pass insideRegion as false, so candidates may reach past their region. Failures
		/// are rethrown as NorlaroException with the same message.
		/// </summary>
		public virtual PrimerCollection GenerateSequencingPrimers(Template template, bool doForward, bool doReverse,
			Region forwardRegion, Region reverseRegion, Region targetRegion, Sequence.Sequence targetSequence, bool allowAnnealingOverSNP)
		{
			progressMessage = GENERATING_SEQ_PRIMERS;
			PrimerCollection newprimers = new PrimerCollection();
			PrimerCollection analyzedSeqPrimers = new PrimerCollection();
			Type primerType = new SequencingPrimer().GetType();
			this.index = 0;
			int newCount = 0;
			// The progress total is region length times the length span per strand. For example, a
			// 50-base region with lengths 18 to 25 counts 50 × 7 = 350.
			if (doForward)
				newCount = forwardRegion.Length * Math.Abs(maxPrimerLength - minPrimerLength);
			if (doReverse)
				newCount += reverseRegion.Length * Math.Abs(maxPrimerLength - minPrimerLength);
			this.Count = newCount;
			// Builds the opposite strand once and links the two templates both ways, so later
			// calls find it set and reuse it.
			if (template.ReverseComplementaryStrand == null)
			{
				Template rTemplate = new Template(template.ComplementarySequence, template.Position);
				rTemplate.Reverse = true;
				rTemplate.Name = template.Name;
				template.ReverseComplementaryStrand = rTemplate;
				rTemplate.ReverseComplementaryStrand = template;
			}
			// Uses the parameter, not the field. The validator receives 6 as its margin when
			// annealing over SNPs is allowed, and 0 otherwise.
			int allowedSNPMargin = 0;
			if (allowAnnealingOverSNP == true)
			{
				allowedSNPMargin = 6;
			}
			AnalysisController ac = new AnalysisController(this.xmlDoc, this.xmlWarnings, this.assayType);
			if (doReverse)
			{
				try
				{
					PrimerCollection reversePrimers = GenerateReversePrimers(template, reverseRegion.Start, reverseRegion.Length, allowedSNPMargin, primerType, false);
					progressMessage = GENERATING_SEQ_PRIMERS;
					ac.PartiallyAnalyzeSequencingPrimers(reversePrimers, template, false, targetRegion, alignOffset, targetSequence);
					// Keyed by allele-specific priming position. A candidate replaces the stored
					// one when its penalty is lower, or when the penalty is equal and the
					// candidate is shorter. For example, penalty 3 at length 20 and penalty 3 at
					// length 18 at one position keep the 18-mer.
					Hashtable filter = new Hashtable(reverseRegion.Length);
					if (reversePrimers.Count > 0)
					{
						foreach (Primer primer in reversePrimers)
						{
							int pos = template.AlleleSpecificPosition(primer.PrimingPosition);
							if (filter.ContainsKey(pos))
							{
								if (((SequencingPrimer)filter[pos]).Penalty > primer.Penalty)
								{
									filter[pos] = primer;
								}
								else if (((SequencingPrimer)filter[pos]).Penalty == primer.Penalty)
								{
									if (((SequencingPrimer)filter[pos]).Length > primer.Length)
										filter[pos] = primer;
								}
							}
							else
							{
								filter.Add(pos, primer);
							}
						}
						// Hashtable enumeration order is unspecified, so survivors arrive
						// unordered until the final sort.
						foreach (DictionaryEntry pair in filter)
						{
							analyzedSeqPrimers.Add((SequencingPrimer)pair.Value);
						}
						progressMessage = GENERATING_SEQ_PRIMERS;
						// Mispriming analysis runs only on the filtered survivors, one per
						// position.
						ac.MisprimingAnalyzeSequencingPrimers(analyzedSeqPrimers, template, false, this.alignOffset);
						newprimers.AddRange(analyzedSeqPrimers);
					}
				}
				catch (Exception e)
				{
					throw new NorlaroException(e.Message, e);
				}
			}
			if (doForward)
			{
				PrimerCollection forwardPrimers;
				try
				{
					forwardPrimers = GenerateForwardPrimers(template, forwardRegion.Start, forwardRegion.Length, allowedSNPMargin, primerType, false);
					progressMessage = GENERATING_SEQ_PRIMERS;
					ac.PartiallyAnalyzeSequencingPrimers(forwardPrimers, template, false, targetRegion, alignOffset, targetSequence);
					// A fresh collection, so reverse survivors are not mispriming-analysed or
					// added a second time.
					analyzedSeqPrimers = new PrimerCollection();
					Hashtable filter = new Hashtable(forwardRegion.Length);
					if (forwardPrimers.Count > 0)
					{
						foreach (Primer primer in forwardPrimers)
						{
							int pos = template.AlleleSpecificPosition(primer.PrimingPosition);
							if (filter.ContainsKey(pos))
							{
								if (((SequencingPrimer)filter[pos]).Penalty > primer.Penalty)
								{
									filter[pos] = primer;
								}
								else if (((SequencingPrimer)filter[pos]).Penalty == primer.Penalty)
								{
									if (((SequencingPrimer)filter[pos]).Length > primer.Length)
										filter[pos] = primer;
								}
							}
							else
							{
								filter.Add(pos, primer);
							}
						}
						foreach (DictionaryEntry pair in filter)
						{
							analyzedSeqPrimers.Add((SequencingPrimer)pair.Value);
						}
						progressMessage = GENERATING_SEQ_PRIMERS;
						ac.MisprimingAnalyzeSequencingPrimers(analyzedSeqPrimers, template, false, this.alignOffset);
						newprimers.AddRange(analyzedSeqPrimers);
					}
				}
				catch (Exception e)
				{
					throw new NorlaroException(e.Message, e);
				}
			}
			Console.WriteLine("Number of Sequencing Primers: " + newprimers.Count);
			ScoreComparer sc = new ScoreComparer();
			newprimers.Sort(sc);
			return newprimers;
		}

		/// <summary>
		/// Generates reverse and then forward PCR candidates that must lie inside their regions.
		/// Each strand is sorted by ScoreComparer before being appended, so the result is two
		/// sorted runs rather than one sorted list.
		/// </summary>
		public PrimerCollection GeneratePCRPrimers(Template template, bool doForward, bool doReverse, Region forwardRegion, Region reverseRegion, bool allowAnnealingOverSNP)
		{
			PrimerCollection newPrimers = new PrimerCollection();
			PositionAndScoreComparer psc = new PositionAndScoreComparer();
			ScoreComparer primerComparer = new ScoreComparer();
			Type primerType = new PCRPrimer().GetType();
			this.index = 0;
			int newCount = 0;
			if (doForward)
				newCount = forwardRegion.Length * Math.Abs(maxPrimerLength - minPrimerLength);
			if (doReverse)
				newCount += reverseRegion.Length * Math.Abs(maxPrimerLength - minPrimerLength);

			this.Count = newCount;

			if (template.ReverseComplementaryStrand == null)
			{
				Template rTemplate = new Template(template.ComplementarySequence, template.Position);
				rTemplate.Reverse = true;
				rTemplate.Name = template.Name;
				template.ReverseComplementaryStrand = rTemplate;
				rTemplate.ReverseComplementaryStrand = template;
			}

			// -1 tells the generators to scale the validator margin with candidate length, using
			// half of it, e.g. 10 for a 20-mer.
			int allowedSNPMargin = 0;
			if (allowAnnealingOverSNP == true)
			{
				allowedSNPMargin = -1;
			}

			AnalysisController ac = new AnalysisController(this.xmlDoc, this.xmlWarnings, this.assayType);
			ac.AnalysisProgress += new AnalysisProgressEventHandler(this.OnAnalysisProgress);
			if (doReverse)
			{
				progressMessage = GENERATING_REVERSE_PCR_PRIMERS;
				PrimerCollection reversePrimers = GenerateReversePrimers(template, reverseRegion.Start, reverseRegion.Length, allowedSNPMargin, primerType, true);
				reversePrimers.Sort(primerComparer);		// default is to sort it by score
				Console.WriteLine("Number of reverse PCR Primers: " + reversePrimers.Count);
				newPrimers.AddRange(reversePrimers);
			}

			if (doForward)
			{
				progressMessage = GENERATING_FORWARD_PCR_PRIMERS;
				PrimerCollection forwardPrimers = GenerateForwardPrimers(template, forwardRegion.Start, forwardRegion.Length, allowedSNPMargin, primerType, true);
				forwardPrimers.Sort(primerComparer);		// default is to sort it by score
				Console.WriteLine("Number of forward PCR Primers: " + forwardPrimers.Count);
				newPrimers.AddRange(forwardPrimers);
			}

			return newPrimers;
		}

		/// <summary>
		/// Tries every offset g in the region at every length l, reading the template from
		/// regionStart + g + l (e.g. 100 + 0 + 20 = 120). Each read is validated, has its ambiguity
		/// codes replaced and is scored. It is kept only if scoring found a solution and its Tm
		/// lies within the window. When insideRegion is set, it must also satisfy
		/// GlobalPrimingPosition + Length not past regionStart + regionLength.
		/// </summary>
		private PrimerCollection GenerateReversePrimers(Template template, int regionStart, int regionLength, 
			int allowedSNPMargin, Type primerType, bool insideRegion)
		{
			PrimerCollection rev_primers = new PrimerCollection();
			int allowedSNPMarginTmp;
			for (int g = 0; g < regionLength; g++)
			{
				for (int l = minPrimerLength; l <= maxPrimerLength; l++)
				{
					try
					{
						Primer primer = (Primer)Activator.CreateInstance(primerType);
						PrimingPosition primingPosition = new PrimingPosition();
						String seq = template.ReversePrimerSequence(regionStart + g + l, l, ref primingPosition);

						// Skips empty reads and reads where seq.Length + g exceeds the template
						// length.
						if (seq != null && seq.Length > 0 && seq.Length + g <= template.Length)
						{
							if (allowedSNPMargin == -1)
								allowedSNPMarginTmp = l / 2;
							else
								allowedSNPMarginTmp = allowedSNPMargin;

							PrimerSequenceValidator psv = new PrimerSequenceValidator(allowedSNPMarginTmp);
							psv.Validate(seq);
							if (allowedSNPMarginTmp != -1)
								primer.SetSequence(ConvertSNPToBase(seq));
							else
								primer.SetSequence(seq);

							primer.Template = template;
							primer.Reverse = true;
							primer.PrimingPosition = primingPosition;
							bool foundSolution = true;
							// Sequencing candidates get only a Tm from mta and count as solved;
							// other types go through analysisController, whose result sets
							// foundSolution.
							if (primer is SequencingPrimer)
							{
								mta.Analyze(primer);
							}
							else
							{
								foundSolution = analysisController.AnalyzePCRPrimerAuto(primer);
							}
							if (foundSolution && primer.MeltingTemperature > maxMeltingTemp || primer.MeltingTemperature < minMeltingTemp)
								primer = null;
							else
								if (foundSolution && insideRegion == true && (primer.GlobalPrimingPosition + primer.Length) > (regionStart + regionLength))
									primer = null;
								else
									if (foundSolution)
										rev_primers.Add(primer);
						}
					}
					catch (Exception e)
					{
						// Any other exception drops just this candidate and the scan continues; a
						// thread abort is rethrown.
						if (e is System.Threading.ThreadAbortException)
							throw e;
					}
					// Sits outside the try, so progress advances for skipped and failed attempts
					// as well.
					this.Index += 1;
				}
			}
			return rev_primers;
		}

		/// <summary>
		/// Mirrors GenerateReversePrimers for the forward strand. The start passed is regionStart +
		/// g − l + 1; for example, 100 + 0 − 20 + 1 = 81, and 81 + 20 − 1 = 100, so every length at
		/// one offset shares the last index regionStart + g. With insideRegion set, candidates
		/// whose GlobalPrimingPosition lies before regionStart are dropped. Apart from the
		/// non-empty check, reads are not compared against the template length.
		/// </summary>
		private PrimerCollection GenerateForwardPrimers(Template template, int regionStart, int regionLength,
			int allowedSNPMargin, Type primerType, bool insideRegion)
		{
			int allowedSNPMarginTmp;
			PrimerCollection for_primers = new PrimerCollection();
			for (int g = 0; g < regionLength; g++)
			{
				for (int l = minPrimerLength; l <= maxPrimerLength; l++)
				{
					try
					{
						Primer primer = (Primer)Activator.CreateInstance(primerType);
						PrimingPosition primingPosition = new PrimingPosition();
						String seq = template.ForwardPrimerSequence(regionStart + g - l + 1, l, ref primingPosition);
						if (seq != null && seq.Length > 0)
						{
							if (allowedSNPMargin == -1)
								allowedSNPMarginTmp = l / 2;
							else
								allowedSNPMarginTmp = allowedSNPMargin;

							PrimerSequenceValidator psv = new PrimerSequenceValidator(allowedSNPMarginTmp);
							psv.Validate(seq);
							if (allowedSNPMarginTmp != -1)
								primer.SetSequence(ConvertSNPToBase(seq));
							else
								primer.SetSequence(seq);							
							primer.Template = template;
							primer.PrimingPosition = primingPosition;
							primer.Reverse = false;
							bool foundSolution = true;
							if (primer is SequencingPrimer)
							{
								mta.Analyze(primer);
							}
							else
							{
								foundSolution = analysisController.AnalyzePCRPrimerAuto(primer);
							}
							if (foundSolution && primer.MeltingTemperature > maxMeltingTemp || primer.MeltingTemperature < minMeltingTemp)
								primer = null;
							else
								if (foundSolution && insideRegion == true && (primer.GlobalPrimingPosition < regionStart)) 
									primer = null;
								else
									if (foundSolution)
										for_primers.Add(primer);
						}
					}
					catch (Exception e)
					{
						if (e is System.Threading.ThreadAbortException)
							throw e;
					}
					this.Index += 1;
				}
			}
			return for_primers;
		}

		/// <summary>
		/// Setting the total also raises a progress event when Index is between 0 and the new
		/// total.
		/// </summary>
		public int Count
		{
			get { return count; }
			set
			{
				count = value;
				if (this.Index > -1 && this.Index <= this.Count && m != null)
					m(this, progressMessage, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each change raises a progress event while 0 ≤ index ≤ Count; steps beyond Count raise
		/// nothing.
		/// </summary>
		public int Index
		{
			get { return index; }
			set
			{
				index = value;
				if (this.index > -1 && this.index <= this.Count && m != null)
					m(this, progressMessage, EventArgs.Empty);
			}
		}

		AnalysisProgressEventHandler m;
		/// <summary>
		/// Add and remove lock the instance. Count, Index and OnAnalysisProgress invoke the stored
		/// delegate directly.
		/// </summary>
		public event AnalysisProgressEventHandler AnalysisProgress
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m -= value; }
		}

		/// <summary>
		/// Relays progress from an AnalysisController to this generator's subscribers, keeping the
		/// controller as sender.
		/// </summary>
		void OnAnalysisProgress(ProgressObject ac, string analysis, System.EventArgs e)
		{
			if (m != null) m(ac, analysis, e);
		}

		public int MaxPrimerLength
		{
			get { return maxPrimerLength; }
			set { maxPrimerLength = value; }
		}
		public int MinPrimerLength
		{
			get { return minPrimerLength; }
			set { minPrimerLength = value; }
		}
		public bool AllowAnnealingOverSNP
		{
			get { return allowAnnealingOverSNP; }
			set { allowAnnealingOverSNP = value; }
		}
	}
}
