using System.Xml;

using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Hairpin loop analysis of the sequencing primer.
	/// </summary>
	public class SeqHairpinLoopAnalysis : GeneralHairpinLoopAnalysis
	{
		/// <summary>
		/// Creates an uninitialized instance.
		/// </summary>
		public SeqHairpinLoopAnalysis ()
		{
		}


		/// <summary>
		/// Creates an instance of the class and initializes it.
		/// </summary>
		public SeqHairpinLoopAnalysis (XmlNode setup, XmlNode warnings, AssayType assayType) :
		base (setup, warnings, assayType, PrimerReactionType.Sequencing)
		{
		}


		/// <summary>
		/// Calculates penalty of a hairpin loop annealing of the sequencing primer.
		/// </summary>
		protected override double CalculateAnnealingPenalty (Annealing annealing)
		{
			double penalty = 0;

			if(annealing.Length > 0)
			{
				bool extendable = true;
				// A hairpin is treated as non-extendable when its shift is not positive or it has
				// fewer than minEndMatches 3' matches. It then uses its own weight, initial
				// penalty and added complementarity.
				if(annealing.PositionShift <= 0 || annealing.ThreeEndMatches < minEndMatches)
					extendable = false;

				double[] weight;
				double addedComplementarityLocal;
				if(extendable)
				{
					weight = Weight (annealing.Bonds.Length, weightEndCount, weightEnd,
						minWeightPercentage, slopeSpan, AnnealingAnalysis.SlopeMaximum.Left);

					penalty = initialPenalty;
					addedComplementarityLocal = addedComplementarity;

					if(annealing.ThreeEndMatches == 0)
						penalty += endMismatchPenalty;
				}
				else
				{
					weight = Weight (annealing.Bonds.Length, weightEndNonExtendable);
					penalty = initialPenaltyNonExtendable;
					addedComplementarityLocal = addedComplementarityNonExtendable;
				}

				penalty += CalculateAnnealing (annealing, weight, addedComplementarityLocal, true);

				// A non-extendable hairpin is capped at 49, below 50. The cap is checked before
				// the floor at 0.
				if(!extendable && penalty >= 50)
					return 49;

				// Penalty should now be a number between 0 and ~100
				if(penalty < 0)
					penalty = 0;
			}

			return penalty;
		}
	}
}
