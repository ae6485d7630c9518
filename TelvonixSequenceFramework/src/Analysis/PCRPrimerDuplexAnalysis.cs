/*
 * Turns a PCR primer annealing into a penalty. It uses end-weighted settings when the annealing
 * has a positive shift and its first cluster starts at position 0 or 1, and the non-extendable
 * settings otherwise.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System.Xml;

	using Telvonix.SequenceFramework.Exceptions;
    using Telvonix.SequenceFramework.Sequence;

	public class PCRPrimerDuplexAnalysis : GeneralDuplexFormationAnalysis
	{
		public PCRPrimerDuplexAnalysis () : base ()
		{
		}

		public PCRPrimerDuplexAnalysis (XmlNode setup, XmlNode warnings, AssayType assayType) : base (setup, warnings, assayType, PrimerReactionType.PCR)
		{
		}

		protected override double CalculateAnnealingPenalty (Annealing annealing)
		{
			double penalty = 0;
			if (annealing.Length > 0)
			{
				bool partialPrimerAnnealing = (annealing.PositionShift > 0 && annealing.Clusters.Count > 0 && ((Cluster)annealing.Clusters[0]).Start <= 1);
				double[] weight;
				double addedComplementarity;
				if (partialPrimerAnnealing)
				{
					weight = this.Weight (annealing.Bonds.Length, this.weightEndCount, this.weightEnd, this.minWeightPercentage, this.slopeSpan, AnnealingAnalysis.SlopeMaximum.Both);
					penalty = this.initialPenalty;
					addedComplementarity = this.addedComplementarity;
					// On the partial path, no matching bases at the 3' end add endMismatchPenalty
					// on top of the initial penalty.
					if (annealing.ThreeEndMatches == 0)
					{
						penalty += this.endMismatchPenalty;
					}
				}
				else
				{
					weight = this.Weight (annealing.Bonds.Length, this.weightEndNonExtendable);
					penalty = this.initialPenaltyNonExtendable;
					addedComplementarity = this.addedComplementarityNonExtendable;
				}
				penalty += CalculateAnnealing (annealing, weight, addedComplementarity, false);
				// Only the non-partial case is held to at most 99: a computed 130 becomes 99 there
				// but stays 130 when partial. Negative results become 0, and an empty annealing
				// scores 0.
				if (!partialPrimerAnnealing && penalty >= 100)
				{
					penalty = 99;
				}
				if (penalty < 0)
				{
					penalty = 0;
				}
			}
			return penalty;
		}
	}
}
