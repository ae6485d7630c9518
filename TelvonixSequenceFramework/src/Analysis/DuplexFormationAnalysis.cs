/*
 * Scores how strongly two primers can pair into a duplex for a sequencing reaction. It supplies
 * the per-annealing penalty that GeneralDuplexFormationAnalysis.Penalize uses once an annealing
 * has at least minMatches matches and a DeltaG at or below the configured limit. Annealings are
 * split into terminal formations, weighted toward both ends with the regular penalty settings, and
 * other formations, weighted with the non-extendable settings. Non-terminal penalties are held
 * below 50 and every result is floored at zero.
 */
using System.Xml;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
    //
    // DuplexFormationAnalysis analyzes two primers against each other. The penalty depends on how many basepairs that
    // can be formed. Interaction with the polymerase is not included.
    //
    public class DuplexFormationAnalysis : GeneralDuplexFormationAnalysis
	{
		#region Constructors
		
		public DuplexFormationAnalysis()
        {}

		public DuplexFormationAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType)
			: base(setup, warnings, assayType, PrimerReactionType.Sequencing)
        {
		}
		#endregion
		
        /// <summary>
        /// calulates the annealing penalty of the annealing
        /// </summary>
        /// <param name="annealing"></param>
        /// <returns></returns>
        protected override double CalculateAnnealingPenalty(Annealing annealing)
        {
            double penalty = 0;
            // An empty annealing of length zero skips all scoring and yields a penalty of 0.
            if (annealing.Length > 0)
            {
                // A formation counts as terminal only when the shift is positive, at least one
                // cluster exists, and the first cluster starts at position 0 or 1; for example, a
                // first cluster starting at 3 makes it non-terminal.
                bool terminalFormation = (annealing.PositionShift > 0) && annealing.Clusters.Count > 0 && !(((Cluster)annealing.Clusters[0]).Start > 1);
                double[] weight;
                double complementarityValue;

                if (terminalFormation)
                {
                    // SlopeMaximum.Both spreads the extra weight toward both ends of the bonds,
                    // unlike the single-sided slopes used for complementarity and hairpins.
                    weight = Weight(annealing.Bonds.Length, weightEndCount, weightEnd, minWeightPercentage, slopeSpan, SlopeMaximum.Both);
                    penalty = initialPenalty;
                    complementarityValue = addedComplementarity;

                    // A terminal formation with no 3'-end matches also takes endMismatchPenalty on
                    // top of initialPenalty.
                    if (annealing.ThreeEndMatches == 0)
                        penalty += endMismatchPenalty;
                }
                else
                {
                    weight = Weight(annealing.Bonds.Length, weightEndNonExtendable);
                    penalty = initialPenaltyNonExtendable;
                    complementarityValue = addedComplementarityNonExtendable;
                }

                penalty += CalculateAnnealing(annealing, weight, complementarityValue, false);

                // Non-terminal formations are capped at 49, so a penalty of 50 or more can only
                // come from a terminal formation.
                if (!terminalFormation && (penalty >= 50.0))
                    penalty = 49;

                // The sum of the starting penalty and the annealing term is floored at zero, so
                // the returned value is never negative.
                if (penalty < 0)
                    penalty = 0;
            }
            return penalty;
        }

	}
}
