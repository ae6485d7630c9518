using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Analysis of hairpin loops formed by the amplicon template.
	/// </summary>
	public class TemplateLoopAnalysis : AnnealingAnalysis, IPenalizing
	{
		/// <summary>
		/// Loops longer than this size get the large-loop reduction in Penalize.
		/// </summary>
		private const int OPTIMAL_LOOP_SIZE = 7;
		private const int START_LOOP_SIZE_MISPRIMING = 50;
		/// <summary>
		/// Loops larger than this are eligible for the cap of 20 in Penalize.
		/// </summary>
		private const int END_LOOP_SIZE_HAIRPIN = 15;

		private int annealingMaxLength = 0;
		private double largeLoopPenaltyFactor = 0;

		/// <summary>
		/// Initializes class members.
		/// </summary>
		/// <param name="setup">XmlNode containing the definition of the analysis.</param>
		/// <param name="warnings">XmlNode containing the definition of warnings.</param>
		public TemplateLoopAnalysis (XmlNode setup, XmlNode warnings, AssayType assayType) :
		base(setup, warnings, assayType, PrimerReactionType.Sequencing)
		{
			try
			{
				CultureInfo provider = new CultureInfo ("en-US", false);

				annealingMaxLength = int.Parse (setup.SelectSingleNode ("MethodParameters/AnnealingMaxLength").InnerText,
												provider.NumberFormat);
				largeLoopPenaltyFactor = double.Parse (setup.SelectSingleNode ("MethodParameters/LargeLoopPenaltyFactor").InnerText,
														provider.NumberFormat);
			}
			catch(Exception ex)
			{
				throw new NorlaroException ("Template loop analysis initialization failed.", ex);
			}
		}


		/// <summary>
		/// Analyzes template loops by finding all the loops of the amplicon
		/// and reverse complementary strand of the amplicon.
		/// </summary>
		/// <remarks>Loop analysis takes place between the ends
		/// of the amplicon and one end of the
		/// biotinylated PCR primer. Non-biotinylated PCR primer cannot form
		/// hairpins on either of the ends because it is always blocked. The
		/// 3' end of the biotinylated PCR primer can form hairpins
		/// only in the direction
		/// of the <b>opposite</b> PCR primer (else it would mean the
		/// the PCR product is too small, one has to make a longer
		/// amplicon). Example: for a forward PCR primer, 3' end can only
		/// form hairpins on the 3' end of the reverse strand of the amplicon.
		/// 5' end can form hairpins on either of the ends: a product copied
		/// in the 3' direction, or a complimentary product, copied in the
		/// 5' direction (on the reverse strand).<p>
		/// This means: the loops are searched on the biotinylated strand, which is
		/// the template that is sequenced. A biotinylated forward primer will have a
		/// loop analysis of the amplicon itself. A biotinylated reverse primer will
		/// have a loop analysis of the reverse strand of the amplicon.</remarks>
		/// <param name="primerSet">Primer set that contains primers to be analyzed.</param>
		/// <returns><code>AnalysisStepResults</code></returns>
		public AnalysisStepResult Analyze (PrimerSet primerSet)
		{
			try
			{
				Template testStrand;

				// Results are cached per strand on the PCR pair, so primer sets sharing the pair
				// reuse them. The cache check must stay ahead of any computation.
				if(primerSet.BiotinylatedPrimer.Reverse)
				{
					if(primerSet.PCRPrimers.ReverseTemplateLoops != null)
						return (primerSet.PCRPrimers.ReverseTemplateLoops);

					testStrand = primerSet.PCRPrimers.Amplicon.ReverseComplementaryStrand;
				}
				else
				{
					if(primerSet.PCRPrimers.ForwardTemplateLoops != null)
						return (primerSet.PCRPrimers.ForwardTemplateLoops);

					testStrand = primerSet.PCRPrimers.Amplicon;
				}

				// A copy of the template with an A added at the 3' end.
				Template testStrandA = new Template (testStrand.Representation + "A");


				result = new AnalysisStepResult (Type, Name, Description);
				result.ScoreWeight = ScoreWeight;

				ArrayList hairpinLoops = new ArrayList();
				// The plain strand and the strand with an added 3' A are scanned separately.
				// hairpinLoopsB is kept so that detail lines can mark loops from the added-A
				// strand.
				hairpinLoops.AddRange (CalcTemplateLoops (testStrand));

				ArrayList hairpinLoopsB = new ArrayList();
				hairpinLoopsB.AddRange (CalcTemplateLoops (testStrandA));

				hairpinLoops.AddRange (hairpinLoopsB);

				// If there are no hairpins, result is already initialized
				if(hairpinLoops.Count > 0)
				{
					// For detailed results (for result windows)
					NumberFormatInfo resultProvider = new CultureInfo ("en-US", false).NumberFormat;

					// Sort the array containing all hairpins by penalty
					hairpinLoops.Sort();
					// Numbers are zero-padded to the digit count of the total, e.g. 12 loops give
					// "01".."12", so the labels sort as text.
					int num = 1;
					int width = hairpinLoops.Count.ToString().Length;
					foreach(HairpinLoop curLoop in hairpinLoops)
					{
						// Capping at 100 happens before the report threshold and before the worst
						// penalty is read.
						if(curLoop.Penalty > 100)
							curLoop.Penalty = 100;

						// Only loops above 0.5 are listed, but every loop takes part in the
						// worst-penalty choice.
						if(curLoop.Penalty > 0.5)
						{
							string detail = curLoop.ToString (primerSet.BiotinylatedPrimer.Reverse, true)
								+ (hairpinLoopsB.Contains (curLoop) ? "\n\n  Added A at 3' end of template" : "\n")
								+ "\n  Loop size: " + String.Format (resultProvider, "{0:0}", curLoop.LoopSize)
								+ "\n  Penalty:   " + String.Format (resultProvider, "{0:0}", curLoop.Penalty);

							AddResult ("Template loop " + num.ToString().PadLeft (width, '0'), detail, false);

							num++;
						}
					}

					// After Sort, index 0 is taken as the worst loop. This relies on the sort
					// order that HairpinLoop defines.
					double worstPenalty = ((HairpinLoop) hairpinLoops[0]).Penalty;
					AddWarning (worstPenalty);

					// Calculate the penalty
					result.Penalty = worstPenalty;
				}

				// Stored even when no loop was found, so the empty result is cached as well.
				if(primerSet.BiotinylatedPrimer.Reverse)
					primerSet.PCRPrimers.ReverseTemplateLoops = result;
				else
					primerSet.PCRPrimers.ForwardTemplateLoops = result;

				return result;
			}
			catch(Exception ex)
			{
				throw new NorlaroException ("Template loop analysis failed.", ex);
			}
		}


		/// <summary>
		/// Penalizes a given HairpinLoop
		/// </summary>
		/// <remarks>There can be more hairpin loops than one with the same primer.</remarks>
		/// <param name="obj"></param>
		public void Penalize (object obj)
		{ 
			// Each failed precondition zeroes the penalty and returns before any annealing is
			// scored.
			HairpinLoop hairpinLoop = (HairpinLoop) obj;
			Annealing annealing = hairpinLoop.Annealing;

			if(minMatches > hairpinLoop.Matches)
			{
				hairpinLoop.Penalty = 0;
				return;
			}

			if(minEndMatches > hairpinLoop.EndMatches)
			{
				hairpinLoop.Penalty = 0;
				return;
			}

			if(hairpinLoop.FivePrimeOverhang <= 0)
			{
				hairpinLoop.Penalty = 0;
				return;
			}

			if(!IsExtendable (annealing))
			{
				hairpinLoop.Penalty = 0;
				return;
			}

			// Calculate penalty, reduce it for large loop sizes
			hairpinLoop.Penalty = CalculateAnnealingPenalty (annealing);

			// Reduce penalty for large loop sizes
			// Value of d for large loopsizes is set to put a penalty of 1% at 50
			double d = Math.Log (0.01)/43;
			// d = ln(0.01)/43, so at loop size 50 (43 past 7) the exponential is 0.01. The
			// multiplier is then 1 - factor*0.99, e.g. factor 1 gives 0.01, and it rises toward 1
			// near size 7.
			if(hairpinLoop.LoopSize > OPTIMAL_LOOP_SIZE)
				hairpinLoop.Penalty *= (1-largeLoopPenaltyFactor*(1 - Math.Exp (d*(hairpinLoop.LoopSize - OPTIMAL_LOOP_SIZE))));

			// Check cases like  :|||::::::::
			//                  ..TTTGGGGGGTTT
			if(annealing.Bonds.Length > 6 &&
				annealing.Bonds[0] && annealing.Bonds[1] && annealing.Bonds[2] &&
				hairpinLoop.LoopSize > END_LOOP_SIZE_HAIRPIN &&
				GapSize (3, annealing) > 3 &&
				hairpinLoop.Penalty > 20)
					hairpinLoop.Penalty = 20;
		}


		/// <summary>
		/// Calculates penalty for an annealing between 5' end of the biotinylated PCR primer and
		/// suspected hairpin. It is responsible for discriminating between safe and
		/// unsafe hairpins. The factors that are considered to be rightfully present in
		/// safe hairpins are simply zeroed (not calculated). These include, for example,
		/// 5' end mispriming onto itself etc.
		/// </summary>
		/// <param name="annealing">annealing to be examined</param>
		/// <returns>calculates the penalty</returns>
		public double CalculateAnnealingPenalty (Annealing annealing)
		{
			double penalty = 0;

			if(annealing.Length > 0)
			{
				penalty = initialPenalty;

				double[] weight = Weight (annealing.Bonds.Length, weightEndCount, weightEnd,
											minWeightPercentage, slopeSpan, AnnealingAnalysis.SlopeMaximum.Left);

				// The result is floored at 0 but not capped. The cap at 100 is applied in Analyze.
				penalty += CalculateAnnealing (annealing, weight, addedComplementarity, true);

				// Penalty should now be a number between 0 and ~100
				if(penalty < 0)
					penalty = 0;
			}

			return penalty;
		}


		/// <summary>
		/// Checks if an annealing between 5' end of PCR primer and HairpinLoop is likely to be extendable
		/// (still a hairpin). The hybrid should be blocked.
		/// </summary>
		/// <remarks>Where the receptor is less than four bases downstream of the priming site, <code>IsExtendable</code>
		/// returns false.
		/// </remarks>
		/// <param name="annealing">annealing to be examined for extendability</param>
		/// <returns>confidence whether the briding is extendable</returns>
		private bool IsExtendable (Annealing annealing)
		{
			// Make sure that overhangs are not calculated 
			// above the real 5' end of the biotinylated PCR primer.
			//
			// Primer:     GTTACCTGGTCAT-GTTAAAAAAAGTGCGATCTGACATTAGCATGTGATAGTGCTATCGC
			//
			//                     &&&&
			// Template:    CGGTGCTAATGTTTTTTTCACGCTAGACTGTTAATCGTACACTATCACGATAGCGGGT
			//
			//             &&
			//                    &&&&
			// Template:  CCACCGAGTTACCTGGTCAATCCCCCCGTGCGATCTGACATTAGCATGTGATAGTGCTATCGC
			// Forw.:                     C&&&&
			// Rev.:         AAAAAAAGTGCGATCTGACATTAGCATGTGAT
			//
			//             &&
			//                    &&&&
			// Template:  CCACCGAGTTACCTGGTCAAGTTTTTTTCACGCTAGACTGTTAATCGTACACTATCACGATAGCGGGT
			//
			//             &&
			// Template:  CCACCGAGTTACCTGGTCAATCCCCCCCTGCGATCTGACATTAGCATGTGATAGTGCTATCGC
			// Rev.:         ATCGCGATCTGACATTAGCATGTC
			// Forw.: GGACCACCGAGTTACCTGGTCAATCCCCCC
			//

			if(annealing.Bonds.Length > 3)
			{
				// The first bond is required. After 3, 2 or 1 leading bonds the largest allowed
				// gap is 8, 2 or 1. Annealings of 3 bonds or fewer always count as extendable.
				if(annealing.Bonds[0])
				{
					if(annealing.Bonds[1] && annealing.Bonds[2])
					{
						if(GapSize (3, annealing) > 8)
							return false;
					}
					else if(annealing.Bonds[1])
					{
						if(GapSize (2, annealing) > 2)
							return false;
					}
					else if(GapSize (1, annealing) > 1)
						return false;
				}
				else
					return false;
			}

			return true;
		}


		/// <summary>
		/// Checks for runs of non-bonded thymidine residues for allele-specificity profile positions
		/// close to the polymerase. This routine will check proper allele-specificity runs which can
		/// effectively help primer block when there is an unknown sequence far from the 5' end of the primer.
		/// </summary>
		/// <remarks>
		/// For example:<p>
		/// <b>...AAANAACCCAAAA</b><br>
		/// <b>TT N TT GGG TTTT</b>
		/// </remarks>
		/// <param name="start">upstream limit to check</param>
		/// <param name="annealing">annealing to be checked for gaps</param>
		/// <returns></returns>
		private int GapSize (int start, Annealing annealing)
		{
			// Returns the offset from start to the first pair of consecutive bonds, or 0 if start
			// is bonded or past the end. Returns the full length when no such pair exists.
			int annealingLength = annealing.Bonds.Length;

			if(start > annealingLength)
				return 0;

			if(annealing.Bonds[start])
				return 0;

			for(int pos = start +1; pos < annealingLength -1; pos ++)
				if(annealing.Bonds[pos] && annealing.Bonds[pos +1])
					return (pos - start);

			return annealingLength;
		}


		/// <summary>
		/// Calculates hairpin loops (if present) for the specified template. This method
		/// finds all possible hairpin loops for a given template (no filtering for the
		/// maximum number of hairpin loops, etc.).
		/// </summary>
		/// <remarks>
		/// The method will check all allele-specific sequences of a given template by finding
		/// all substrings of the length of the gene specific primer, finding corresponding
		/// reverse complementary strand that may be present on the 3' end of the template. It
		/// will add a new HairpinLoop object to the array for each pair satisfying such criteria.
		/// Parameters for HairpinLoop object will describe the base hairpin loop, it will be
		/// assigned later by using the <code>TemplateLoopAnalysis.Penalize()</code> function.
		/// </remarks>
		/// <param name="template">template for which hairpin loops will be checked</param>
		/// <returns>collection of strings representing all hairpin loops in the template</returns>
		private ArrayList CalcTemplateLoops (Template template)
		{
			// Expects the template to be at least annealingMaxLength long, since its 3' tail of
			// that length is reversed and its first three letters are used for matching.
			ArrayList loops = new ArrayList();

			// Since the routine is intended to check loops formed between 5' end of the primer
			// and the 3' end of the amplicon only, this variable will be used locally to check primers
			// that are reverse complementary to the 3' end of the amplicon string.
			string reverseTemplate = Sequence.Sequence.GetReverseSequence (template.ToString().Substring (template.Length - annealingMaxLength));

			// Find penultimate and 3' end of the template
			string lastLetter = reverseTemplate.Substring (0, 3);

			// Iterate through all polymorphisms in the template to get allele-specific fields
			ArrayList allelicSubstrings = new ArrayList();
			// Collects a substring for every offset of every allele of each polymorphism and of
			// each conserved stretch, so all sliding positions are tested.
			foreach(Subsequence subsequence in template.Subsequences)
			{
				// Case of polymorphic sequence
				if(subsequence is Polymorphism)
				{
					Polymorphism polymorphism = (Polymorphism) subsequence;

					// Iterate through all possible combinations
					for(int i=0; i<polymorphism.Alleles.Count; i++)
					{
						for(int j = 0; j<polymorphism.Alleles[i].ToString().Length; j++)
							allelicSubstrings.AddRange (template.AllelicSubstrings (new PrimingPosition (subsequence, j),
								i, annealingMaxLength, true));
					}
				}

				// Case of conserved sequence
				else if(subsequence is ConservedSequence)
				{
					// This loop goes through all the conserved sequence. The idea is to imitate sliding
					// of the primer through the sequence and thus check for all possible substrings
					// in the template.
					for(int j = 0; j<subsequence.ToString().Length; j++)
						allelicSubstrings.AddRange (template.AllelicSubstrings (new PrimingPosition (subsequence, j),
							-1, annealingMaxLength, true));
				}
			}

			HairpinLoop hairpinLoop;
			// A substring is kept only if it has at least 3 bases, its first base matches, and its
			// second or third base matches the 3' tail.
			foreach(AllelicSubstring allelicSubstring in allelicSubstrings)
			{
				// Make reverse complementary strand to check if it's a substring of the 3' end of amplicon
				string hairpinLoopSequence = Sequence.Sequence.GetReverseSequence (allelicSubstring.Sequence);

				// The minimum annealing is: two bases of the penultimate + one base of 3' end
				if(allelicSubstring.Sequence.Length >= 3 && lastLetter[0] == hairpinLoopSequence[0] &&
					(lastLetter[1] == hairpinLoopSequence[1] || lastLetter[2] == hairpinLoopSequence[2]))
				{

					PrimingSite primingSite = new PrimingSite (this, null, template,
						allelicSubstring, true);

					hairpinLoop = MakeHairpin (primingSite, template, minMatches, annealingMaxLength);

					if(hairpinLoop != null)
						loops.Add (hairpinLoop);
				}
			}

			return loops;
		}


		/// <summary>
		/// Creates a hairpin loop from a priming site and a template.
		/// </summary>
		/// <param name="primingSite">input primingSite for which to create a hairpin loop</param>
		/// <param name="template">template for which hairpin loop is analyzed</param>
		/// <param name="minAnnealingLength">minimum annealing length</param>
		/// <param name="maxAnnealingLength">maximum annealing length</param>
		/// <returns>HairpinLoop (if there is enough space) - otherwise null</returns>
		private HairpinLoop MakeHairpin (PrimingSite primingSite, Template template,
											int minAnnealingLength, int maxAnnealingLength)
		{
			// Why <code>AlleleSpecificityProfile()</code> is accessed twice?
			//
			// First one excludes the missing bases at the 3' end of the 
			// string until we make the string.
			//
			// Second one takes into consideration missing bases at the 5' end
			// when we calculate priming position for the allelic substring
			// created in the front.
			//
			// From the priming site we created a substring of which the length is potentially
			// anywhere from 1 to primingSite.ToString().Length (allele specific primer). First,
			// we create an allelic substring of the maximum length (equal to ultimate annealing
			// length across primer + template hybrid). However, we must use a template allele
			// specificity profile to assure that the allelic substring will not "jump across" another
			// polymorphism, or it will be out of the template all together.
			string sequence = template.ToString (primingSite.AlleleSpecificityProfile());

			// Then the priming position is created.
			int primingPosition = template.AlleleSpecificPosition (primingSite.PrimingPosition, primingSite.AlleleSpecificityProfile());

			try
			{
				// Requires more than 2*min+3 bases after the priming position, e.g. min 4 needs
				// over 11, to leave room for a stem on both sides and a loop.
				if((sequence.Length - primingPosition) > 2 * minAnnealingLength + 3)
				{
					HairpinLoop hairpinLoop = new HairpinLoop (
						sequence, primingPosition, maxAnnealingLength, this);

					return hairpinLoop;
				}
				else
					return null;
			}
			catch(Exception ex)
			{
				// A thread abort is rethrown. Any other failure just means that no hairpin is
				// formed at this site.
				if(ex is System.Threading.ThreadAbortException)
					throw ex;

				return null;
			}
		}
	}
}
