/*
 * Finds template windows where a primer could anneal and scores each one as a priming site. The
 * site at the primer's intended position is kept, and the rest are reported as misprimings; the
 * highest clamped mispriming penalty becomes the step penalty. Analyze builds sites through
 * CalcAllPrimingSites with the QualifiedAnnealing prefilter, sorts them and splits them by the
 * autoposition or fixed-position path, then formats each mispriming. Penalize scores a site with
 * the inherited thresholds and weights. CopyPrimingSites moves a source primer's sites to another
 * primer, truncating and re-scoring them into a separate result.
 */
using System;
using System.Xml;
using System.Text; 
using System.Collections;
using System.Globalization;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
    public class MisprimingAnalysis : AnnealingAnalysis, IPenalizing
    {
        private const int PRESENTATION_LENGTH = 80;
        /// <summary>
        /// Assigned by Penalize when a site lacks the minimum end or total matches. Being far below
        /// the 0.5 cut-off, such sites never become misprimings.
        /// </summary>
        private const int MINIMUM_PENALTY = -100000;

        #region Constructors

        public MisprimingAnalysis(XmlNode xml, XmlNode warnings, AssayType assayType, PrimerReactionType primerReactionType) : base(xml, warnings, assayType, primerReactionType)
        {
        }

        #endregion Constructors


        /// <summary>
        /// Analyses the given primer and produce an analysis result. For primers a new priming site is added for
        /// the best priming site if noBestPrimingSite is set to true otherwise the specified priming site in the
        /// primer is used. All good priming sites, except the specified priming site, and all minor misprimings
        /// are added as misprimings. Also an analysis result is created. 
        /// </summary>
        /// <param name="primer"> a primer whose priming sites and analysis results are set.</param>
        /// <param name="template"> the template with overlap in the primer that will be used for position transformation. </param>
        /// <param name="autoPosition"> if set to true all priming sites regardless of the primer position setting will be used.</param>
        /// <param name="alignOffset"> Offset that is used to be able to handle alignment offsets. </param>
        /// <returns> a AnalysisStepResult containing the analysis result values for a mispriming in the given primer.</returns>
        public AnalysisStepResult Analyze(Primer primer, Template template, bool autoPosition, int alignOffset)
        {
            try
            {
                result = new AnalysisStepResult(Type, Name, Description);

                // Sites come from both strands for PCR primers and from the primer's own direction
                // otherwise. minEndMatches and minMatches are the inherited threshold fields.
                ArrayList allPrimingSites = CalcAllPrimingSites(primer, template, minEndMatches, minMatches);
                
                result.ScoreWeight = ScoreWeight;

                double maxPenalty = 0;
                // Sorting uses PrimingSite's own ordering. The autoposition path depends on this
                // order, because later sites at the same position replace earlier ones there.
                allPrimingSites.Sort();

                if (autoPosition)
                    AddMisprimingsAutoposition(primer, template, allPrimingSites);
                else
                    AddMisprimings(primer, template, allPrimingSites);
                    
                int count = 1;

                NumberFormatInfo format = (new CultureInfo("en-US", false)).NumberFormat;

                // This is the digit count of the mispriming total, used to zero-pad the labels so
                // they sort as text. For example, 12 sites give 'Mispriming 01' to 'Mispriming
                // 12'.
                int  widthString =  primer.AllMisprimingSites.Count.ToString().Length;

                foreach (PrimingSite ps in primer.AllMisprimingSites)
                {
                    // Penalties are clamped to 0–100 on the stored site itself, so
                    // primer.AllMisprimingSites keeps the clamped values.
                    if (ps.Penalty > 100)
                        ps.Penalty = 100;
                    else if (ps.Penalty < 0) 
                        ps.Penalty = 0;

                    int position = template.AlleleSpecificPosition(ps.PrimingPosition, ps.AlleleSpecificityProfile());

                    ps.Annealing.DeltaG(ClusterType.THREE_PRIME_CLUSTER);
                    ps.Annealing.DeltaG();
                            
                    StringBuilder val = new StringBuilder(ps.Annealing.ToAnnotatedString(true));
                    // The reported position is shifted by alignOffset and then increased by one,
                    // so position 99 with offset 5 is shown as 105.
                    val.Append("\n\n   Mispriming 3' position: "); val.Append(position + alignOffset + 1);
                    val.Append("\n   Penalty:                "); val.AppendFormat(format, "{0:0}", ps.Penalty);

                    if (ps.Penalty > maxPenalty)
                        maxPenalty = ps.Penalty;

                    AddResult("Mispriming " + count.ToString().PadLeft(widthString, '0'), val, true);
                    count = count + 1;
                }
                // maxPenalty starts at 0, so a primer without misprimings gets a penalty of 0.
                AddWarning(maxPenalty);
                result.Penalty = maxPenalty;
                return result;
            }
            catch(Exception ex)
            {
                throw new NorlaroException("Mispriming analysis failed. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Used when the primer's position is not fixed: it discards the existing sites and chooses
        /// the position itself. Every site at the chosen position and strand becomes an intended
        /// priming site, and every other site with penalty above 0.5 becomes a mispriming.
        /// </summary>
        private void AddMisprimingsAutoposition(Primer primer, Template template, ArrayList allPrimingSites)
        {
            primer.PrimingSites.Clear();
            primer.AllMisprimingSites.Clear();

            //Keep one PrimingSite per position in the primer's direction, the last one in sorted order
            Hashtable psFiltered = new Hashtable();
            // The table is keyed by PrimingPosition, so for each position only the last site in
            // sorted order that matches the primer's strand survives.
            foreach (PrimingSite ps in allPrimingSites)
            {
                if (ps.ReversePriming == primer.Reverse)
                {
                    if (psFiltered[ps.PrimingPosition] == null)
                        psFiltered.Add(ps.PrimingPosition, ps);
                    else 
                        psFiltered[ps.PrimingPosition] = ps;
                }
            }


            // select the primer position with highest penalty
            double maxPenalty = double.MinValue;
            PrimingSite selectedPS = null;
            // The retained site with the highest penalty decides the primer's position. Sites on
            // the opposite strand are never candidates.
            foreach (DictionaryEntry psItem in psFiltered)
            {
                PrimingSite ps = (PrimingSite)psItem.Value;
                if (ps.Penalty > maxPenalty)
                {
                    maxPenalty = ps.Penalty;
                    selectedPS = ps;
                }
            }
            
            // Fails when no site in the primer's direction was found, for example when every
            // window failed the QualifiedAnnealing prefilter.
            if (selectedPS == null)
                throw new Exception("\nNo valid priming site was detected.");

            primer.PrimingPosition = selectedPS.PrimingPosition;

            // The position is assigned before this check, so a failure here leaves the primer's
            // PrimingPosition already changed while both site lists are still empty.
            if (!template.ValidPrimingSite(selectedPS))
                throw new Exception("\nThe best priming site was found over an InDel or Unknown sequence.");

            // collect all mispriming sites
            foreach (PrimingSite ps in allPrimingSites)
                if (ps.PrimingPosition == selectedPS.PrimingPosition && ps.ReversePriming == primer.Reverse)
                    primer.PrimingSites.Add(ps);
                else if (ps.Penalty > 0.5)
                    primer.AllMisprimingSites.Add(ps);
        }

        /// <summary>
        /// Used when the primer's position is already set. Any site that differs from it in
        /// position or strand and has a penalty above 0.5 becomes a mispriming. Unlike the
        /// autoposition path, the existing PrimingSites are kept.
        /// </summary>
        private void AddMisprimings(Primer primer, Template template, ArrayList allPrimingSites)
        {
            if (allPrimingSites.Count == 0)
                throw new Exception("No stable priming site was detected.");

            primer.AllMisprimingSites.Clear();

            foreach (PrimingSite ps in allPrimingSites)
                if ((ps.PrimingPosition != primer.PrimingPosition) || (ps.ReversePriming != primer.Reverse))
                    if (ps.Penalty > 0.5)
                        primer.AllMisprimingSites.Add(ps);

            // Intended sites are built from the template only when the primer has none yet. A
            // polymorphism target gives one set of allelic substrings per allele, a conserved
            // target uses allele index -1, and any other target type gives none.
            if (primer.PrimingSites.Count == 0)
            {
                PrimingPosition position = primer.PrimingPosition;
                Subsequence targetSubsequence = position.Target;
                ArrayList substrings = new ArrayList();

                if (targetSubsequence is Polymorphism)
                    for (int i = 0; i < ((Polymorphism)targetSubsequence).Alleles.Count; i++)
                        substrings.AddRange(template.AllelicSubstrings(position, i, primer.Length, primer.Reverse));
                else if (targetSubsequence is ConservedSequence)
                    substrings.AddRange(template.AllelicSubstrings(position, -1, primer.Length, primer.Reverse));

                foreach (AllelicSubstring substring in substrings)
                    primer.PrimingSites.Add(new PrimingSite(this, primer, template, substring, primer.Reverse));
            }
        }

        
        /// <summary>
        /// Reverse sites come first, then forward sites. A PCRPrimer is scanned on both strands
        /// whatever its Reverse flag.
        /// </summary>
        private ArrayList CalcAllPrimingSites(Primer primer, Template template, int minEndMatches, int minMatches)
		{
			ArrayList allPrimingSites = new ArrayList();

			if (primer.Reverse || primer is PCRPrimer)
				allPrimingSites.AddRange(CalcReversePrimingSites(primer, template, minEndMatches, minMatches));
			if (!primer.Reverse || primer is PCRPrimer)
				allPrimingSites.AddRange(CalcForwardPrimingSites(primer, template, minEndMatches, minMatches));
			return allPrimingSites;
		}

		private ArrayList CalcReversePrimingSites(Primer primer, Template template, int minEndMatches, int minMatches)
		{
            ArrayList primingSites = new ArrayList(); 

			// Every window has the primer's length, so the prefilter compares strings of equal
			// length.
			ArrayList substrings = template.ReverseAllelicSubstrings(primer.Length);

			foreach (AllelicSubstring substring in substrings)
				if (QualifiedAnnealing(substring.Sequence, primer.ToString(), this.minMatches))
				{
					try
					{
						PrimingSite ps = new PrimingSite(this, primer, template, substring, true);
						primingSites.Add(ps);
					}
					catch(Exception ex)
					{
						// Windows whose PrimingSite construction throws IndexOutOfRangeException
						// are dropped without a site, while any other exception aborts the scan.
						if (!(ex is IndexOutOfRangeException))
							throw ex;
					}
				}
			return primingSites;
		}

        /// <summary>
        /// A cheap prefilter run before building a PrimingSite. It walks both strings from their
        /// last characters, counts positions with identical characters, and succeeds as soon as the
        /// count reaches minMatches. A mismatch on the last character raises the requirement by 2
        /// if the second-last characters match and by 3 otherwise. For example, minMatches 10 with
        /// a mismatched last and matched second-last character needs 12 matching positions.
        /// </summary>
        bool QualifiedAnnealing(string upper, string lower, int minMatches)
        {
            int upperLength = upper.Length;
            int lowerLength = lower.Length;

            //Take shortest length
            int minLength = Math.Min(upperLength, lowerLength);

            // This compares against the unadjusted threshold, so strings shorter than it cannot
            // qualify.
            if (minLength < minMatches)
                return false;
              
            int pairs = 0;

            if (upper[upperLength-1] != lower[lowerLength-1])
            {
                if (upper[upperLength-2] == lower[lowerLength-2])
                {
                    minMatches = minMatches+2;
                }
                else
                {
                    minMatches = minMatches+3;
                }
            }

            // The indices move in step from the ends, so with unequal lengths only the overlap
            // ending at the last characters is compared.
            for (int i = upperLength - 1, j = lowerLength - 1; i >= 0 && j >= 0; i--, j--)
            {
                if (upper[i] == lower[j]) 
                {
                    pairs = pairs + 1;
                    if (pairs == minMatches)
                    {
                        return true;
                    }
                }

            }

            return false;
              
        }

        /// <summary>
        /// Mirrors the reverse scan on forward windows, marking the resulting sites as forward
        /// priming.
        /// </summary>
        private ArrayList CalcForwardPrimingSites(Primer primer, Template template, int minEndMatches, int minMatches)
		{
            ArrayList primingSites = new ArrayList();

            ArrayList substrings = template.ForwardAllelicSubstrings(primer.Length);

			foreach (AllelicSubstring substring in substrings)
                if (QualifiedAnnealing(substring.Sequence, primer.ToString(), this.minMatches))
                {
					try
					{
						PrimingSite ps = new PrimingSite(this, primer, template, substring, false);
						primingSites.Add(ps);
					}
					catch(Exception ex)
					{
						if (!(ex is IndexOutOfRangeException))
							throw ex;
					}
				}
			return primingSites;
        }

        /// <summary>
        /// Each intended site is copied to destPrimer as a truncated copy from GetTruncated.
        /// Misprimings with a positive penalty are also truncated, then re-penalized, clamped and
        /// reported.
        /// </summary>
        public void CopyPrimingSites(Primer sourcePrimer, Primer destPrimer, int alignOffset)
        {
            NumberFormatInfo format = (new CultureInfo("en-US", false)).NumberFormat;

            int fromTemplatePosition;
            int toTemplatePosition;
            int fromPrimerPosition;
            int toPrimerPosition;

            foreach (PrimingSite ps in sourcePrimer.PrimingSites)
            {
                if (ps.ReversePriming)
                {
                    fromTemplatePosition = 0;
                    toTemplatePosition = sourcePrimer.Template.Length;
                    fromPrimerPosition = 0;
                    toPrimerPosition = destPrimer.Length;
                }
                else
                {
                    // For forward sites the truncation starts at the length difference, so a
                    // 25-base source and a 20-base destination give 5.
                    fromTemplatePosition = sourcePrimer.Length - destPrimer.Length;
                    toTemplatePosition = destPrimer.Length;
                    fromPrimerPosition = 0;
                    toPrimerPosition = sourcePrimer.Template.Length;
                }
                destPrimer.PrimingSites.Add(ps.GetTruncated(fromTemplatePosition, toTemplatePosition, fromPrimerPosition, toPrimerPosition));
            }

            // A separate result object is built and attached to destPrimer, instead of the
            // inherited result used by Analyze.
            AnalysisStepResult stepResult = new AnalysisStepResult(Type, Name, Description);
            stepResult.ScoreWeight = ScoreWeight;

            PrimingSite truncated;
            double maxPenalty = 0;

            int count = 1;

            int widthString = sourcePrimer.AllMisprimingSites.Count.ToString().Length;
            foreach (PrimingSite ps in sourcePrimer.AllMisprimingSites)
            {
                if (ps.Penalty > 0)
                {
                    if (ps.ReversePriming)
                    {
                        fromTemplatePosition = 0;
                        toTemplatePosition = sourcePrimer.Template.Length;
                        fromPrimerPosition = 0;
                        toPrimerPosition = destPrimer.Length;
                    }
                    else
                    {
                        fromTemplatePosition = sourcePrimer.Length - destPrimer.Length;
                        toTemplatePosition = destPrimer.Length;
                        fromPrimerPosition = 0;
                        toPrimerPosition = sourcePrimer.Template.Length;
                    }
                    truncated = ps.GetTruncated(fromTemplatePosition, toTemplatePosition, fromPrimerPosition, toPrimerPosition);
                    // The truncated copy is scored again. It is added to destPrimer before
                    // clamping, and the clamp below then acts on that same object.
                    Penalize(truncated);
                    destPrimer.AllMisprimingSites.Add(truncated);

                    if (truncated.Penalty > 100)
                        truncated.Penalty = 100;
                    else
                        if (truncated.Penalty < 0) truncated.Penalty = 0;

                    if (truncated.Penalty > maxPenalty)
                        maxPenalty = truncated.Penalty;

                    int position = sourcePrimer.Template.AlleleSpecificPosition(truncated.PrimingPosition, truncated.AlleleSpecificityProfile());

                    double deltaG3EndCluster   = truncated.Annealing.DeltaG(ClusterType.THREE_PRIME_CLUSTER); 
                    double deltaGStableCluster = truncated.Annealing.DeltaG(); 

                    StringBuilder val = new StringBuilder(truncated.Annealing.ToAnnotatedString(true));
                    val.Append("\n\n   Mispriming 3' position:         "); val.Append(position + alignOffset + 1);
                    // Unlike Analyze, this entry also lists both delta G values with two decimals
                    // in kcal/mol.
                    val.Append("\n   Delta G of 3' end cluster:      "); val.AppendFormat(format, "{0:0.00}", deltaG3EndCluster);val.Append(" kcal/mol");
                    val.Append("\n   Delta G of most stable cluster: "); val.AppendFormat(format, "{0:0.00}", deltaGStableCluster);val.Append(" kcal/mol");
                    val.Append("\n   Penalty:                        "); val.AppendFormat(format, "{0:0}", truncated.Penalty);

                    stepResult.AddResult("Mispriming " + count.ToString().PadLeft(widthString, '0'), val, true);
                    count++;
                }
            }

            AddWarning(stepResult, maxPenalty);
            stepResult.Penalty = maxPenalty;
            destPrimer.AddAnalysisResult(stepResult);
        }

        /// <summary>
        /// Scores one site from its annealing. A site lacking the minimum 3' end matches or total
        /// matches gets MINIMUM_PENALTY at once, and an empty annealing keeps 0. Otherwise the
        /// penalty is a base value plus CalculateAnnealing weighted by a step function, with
        /// separate base, weight and complementarity terms for extendable and non-extendable
        /// annealings.
        /// </summary>
        public void Penalize(object obj)
        {
            PrimingSite ps = (PrimingSite)obj;
            Annealing annealing = ps.Annealing;
            double penalty = 0;

            //Test for minimum end match / first if case to speed up algoritm since assays may have a component with a lot of primer space.
            if (minEndMatches > annealing.ThreeEndMatches)
            {
                ps.Penalty = MINIMUM_PENALTY;
                return;
            }

            if (minMatches > annealing.Matches)
            {
                ps.Penalty = MINIMUM_PENALTY;
                return; 
            }
                
            if (annealing.Length > 0)
            {
                bool isExtendable;
                // Extendability follows the PCR rule (a bond at one of the two 3'-most positions)
                // or the sequencing rule (a bond at the 3' end with limited gaps after it).
                if (primerReactionType == PrimerReactionType.PCR)
                    isExtendable = IsExtendablePCR(annealing, ps.ReversePriming);
                else
                    isExtendable = IsExtendableSeq(annealing, ps.ReversePriming);

                double[] stepfunction;
                double addedComplementarityPenalty;

                if (isExtendable) 
                {
                    // Reverse sites weight toward the left end of the bond array and forward sites
                    // toward the right. These are the same ends that IsExtendablePCR and
                    // IsExtendableSeq treat as 3'.
                    if (ps.ReversePriming)
                        stepfunction = Weight(annealing.Length, weightEndCount, weightEnd, minWeightPercentage, slopeSpan, SlopeMaximum.Left);
                    else
                        stepfunction = Weight(annealing.Length, weightEndCount, weightEnd, minWeightPercentage, slopeSpan, SlopeMaximum.Right);

                    penalty = initialPenalty;
                    addedComplementarityPenalty = addedComplementarity;

                    // An extendable annealing with no matching 3' end bases still gets the extra
                    // end mismatch penalty.
                    if (annealing.ThreeEndMatches == 0)
                        penalty = penalty + endMismatchPenalty;

                } 
                else
                {
                    stepfunction = Weight(annealing.Bonds.Length, weightEndNonExtendable);
                    penalty = initialPenaltyNonExtendable;
                    addedComplementarityPenalty = addedComplementarityNonExtendable;
                }

                penalty = penalty + CalculateAnnealing(ps.Annealing, stepfunction, addedComplementarityPenalty, false);

                // Non-extendable sequencing sites are capped at 49, so they stay below 50.
                if (!isExtendable && penalty >= 50 && primerReactionType == PrimerReactionType.Sequencing)
                    penalty = 49;

            }
            ps.Penalty = penalty;
        }

        //PCR primers should only be extend from the first two bonds
        //if no bond in the primer is found the primer is considered non-extendable
        bool IsExtendablePCR(Annealing annealing, bool is_reverse)
        {
            // Reverse sites check bonds 0 and 1, and forward sites check the last two. A one-bond
            // array uses its only bond, and an empty array is not extendable.
            bool extendable = false;
            int bondsLength = annealing.Bonds.Length;

            if (bondsLength > 1)
            {
                if (is_reverse)
                    extendable = (annealing.Bonds[0] || annealing.Bonds[1]);
                else
                    extendable = (annealing.Bonds[bondsLength - 1] || annealing.Bonds[bondsLength - 2]);
            }
            else if (bondsLength == 1)
                extendable = annealing.Bonds[0];

            return extendable;
        }

        //Sequencing primers should only be extend from the first three bonds
        //if no bond in the primer is found the primer is considered non-extendable
        bool IsExtendableSeq(Annealing annealing, bool is_reverse)
        {
            // With more than three bond types, the 3'-most bond must exist. The run of up to three
            // bonds from that end sets the largest gap allowed after it: a run of 3 allows 3, a
            // run of 2 allows 2 and a run of 1 allows 1. Example for reverse: bonds T T F F T T
            // give ReverseGapSize(2) = 2 and count as extendable, while T T F F F T T give 3 and
            // do not. Four or fewer bond types skip all checks and count as extendable.
            int bondsTypeLength = annealing.BondTypes.Count;

            if (bondsTypeLength > 3)
            {
                if (is_reverse)
                {
                    if (annealing.Bonds[0])
                    {
                        if (annealing.Bonds[1] && annealing.Bonds[2])
                        {
                            if (ReverseGapSize(3, annealing) > 3)
                                return false;
                        }
                        else if (annealing.Bonds[1])
                        {
                            if (ReverseGapSize(2, annealing) > 2)
                                return false;
                        }
                        else
                        {
                            if (ReverseGapSize(1, annealing) > 1)
                                return false;
                        }
                    }
                    else
                        return false;
                }
                else
                {
                    if (annealing.Bonds[bondsTypeLength - 1])
                    {
                        if (annealing.Bonds[bondsTypeLength - 2] && annealing.Bonds[bondsTypeLength - 3])
                        {
                            if (ForwardGapSize(bondsTypeLength - 4, annealing) > 3)
                                return false;
                        }
                        else if (annealing.Bonds[bondsTypeLength - 2])
                        {
                            if (ForwardGapSize(bondsTypeLength - 3, annealing) > 2)
                                return false;
                        }
                        else
                        {
                            if (ForwardGapSize(bondsTypeLength - 2, annealing) > 1)
                                return false;
                        }
                    }
                    else
                        return false;
                }
            }

            return true;
        }

        //number of non binding links from start in the reverse direction
        int ReverseGapSize(int start, Annealing annealing)
        {

            // Returns 0 if start is bonded. Otherwise it returns the distance to the first index i
            // after start where i and i+1 are both bonded. With no such pair it returns the array
            // length, which for arrays longer than three exceeds each limit used by
            // IsExtendableSeq.
            int length = annealing.Bonds.Length;

            // no gap
            if (annealing.Bonds[start])
                return 0;

            // gap of length at least 1
            for (int i = start + 1; i < length - 1; i++)
            {
                if (annealing.Bonds[i] && annealing.Bonds[i + 1])
                    return i - start;
            }

            //no bond found...
            return length;
        }

        //number of non binding links from start in the forward direction
        int ForwardGapSize(int start, Annealing annealing)
        {
            // Mirrors ReverseGapSize but scans toward index 0, checking the pair i and i-1. The
            // loop stops at i = 1, so index 0 is the last index reached.
            int length = annealing.Bonds.Length;

            // no gap
            if (annealing.Bonds[start])
                return 0;

            // gap of length at least 1
            for (int i = start - 1; i > 0; i--)
            {
                if (annealing.Bonds[i] && annealing.Bonds[i - 1])
                    return start - i;
            }

            //no bond found...
            return length;
        }

    }
}
