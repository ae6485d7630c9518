/*
 * Scores a single primer's self-annealing (hairpin) for PCR by computing the penalty of one
 * annealing. An annealing with a positive shift and at least minEndMatches matches at the 3'-end
 * is treated as terminal and weighted with a slope peaking on the left. Every other annealing uses
 * the non-extendable weights and always carries endMismatchPenalty. The combined penalty is
 * floored at zero.
 */
using System.Xml;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	//
	// HairpinLoopAnalysis analyzes a single primer for self-annealing!
	//
	public class HairpinLoopAnalysis : GeneralHairpinLoopAnalysis
	{
		#region Constructors
		
		public HairpinLoopAnalysis()
		{}

		public HairpinLoopAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType)
			: base(setup, warnings, assayType, PrimerReactionType.PCR)
        {
		}

		#endregion	

        /// <summary>
        /// Calculates the penalty of the 'terminal' hairpin loop class
        /// </summary>
        /// <param name="annealing"></param>
        /// <returns></returns>
        protected override double CalculateAnnealingPenalty(Annealing annealing)
        {
            double penalty = 0;

            if (annealing.Length > 0)
            {
                bool terminalFormation = true;
                // Example: a shift of 2 with fewer 3'-end matches than minEndMatches is
                // non-terminal, as is any shift of 0 or less regardless of matches.
                if (annealing.PositionShift <= 0 || annealing.ThreeEndMatches < minEndMatches)
                    terminalFormation = false;

                double[] weight;
                double complementarityValue;

                if (terminalFormation)
                {
                    weight = Weight(annealing.Bonds.Length, weightEndCount, weightEnd, minWeightPercentage, slopeSpan, SlopeMaximum.Left);
                    penalty = initialPenalty;
                    complementarityValue = addedComplementarity;

                    // Because terminal formations need at least minEndMatches 3'-end matches, this
                    // branch is reached only when minEndMatches is 0 or less.
                    if (annealing.ThreeEndMatches == 0)
                        penalty += endMismatchPenalty;
                }
                else
                {
                    weight = Weight(annealing.Bonds.Length, weightEndNonExtendable);
                    penalty = initialPenaltyNonExtendable;
                    complementarityValue = addedComplementarityNonExtendable;
                    // Non-terminal formations always take endMismatchPenalty, so they start from
                    // initialPenaltyNonExtendable plus that amount.
                    penalty += endMismatchPenalty;
                }

                penalty += CalculateAnnealing(annealing, weight, complementarityValue, true);

                // The starting penalties and the annealing term are simply summed, so a negative
                // total is raised to zero here.
                if (penalty < 0)
                    penalty = 0;
            }
            return penalty;
        }
	}
}
