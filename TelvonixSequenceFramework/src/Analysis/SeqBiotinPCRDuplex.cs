using System.Xml;

using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// This class represents an analysis of duplex formation finding annealing between
	/// 5' region of the biotinylated PCR primer (<code>AnnealingStart</code> and 
	/// <code>AnnealingProportion</code> can specify 5'-region) and 3' end of the 
	/// sequencing primer. Maximum length of the annealing is specified in the 
	/// configuration file.
	/// </summary>
	public class SeqBiotinPCRDuplex : GeneralDuplexFormationAnalysis
	{
		/// <summary>
		/// Creates an uninitialized instance.
		/// </summary>
		public SeqBiotinPCRDuplex ()
		{
		}


		/// <summary>
		/// Creates an instance of the class and initializes it.
		/// </summary>
		public SeqBiotinPCRDuplex (XmlNode setup, XmlNode warnings, AssayType assayType) :
		base (setup, warnings, assayType, PrimerReactionType.Sequencing)
		{
		}


		/// <summary>
		/// Calculates penalty of the annealing between 5' region of the biotinylated PCR primer
		/// and 3' end of the sequencing primer.
		/// </summary>
		protected override double CalculateAnnealingPenalty (Annealing annealing)
		{
			double penalty = 0;

			if(annealing.Length > 0)
			{
				// Only a positive position shift with the first cluster starting at 0 counts as
				// mispriming. Every other annealing scores 0.
				bool mispriming = (annealing.PositionShift > 0 && annealing.Clusters.Count > 0 && ((Cluster) annealing.Clusters[0]).Start == 0);

				double[] weight;
				double addedComplementarityLocal;
				if(mispriming)
				{
					weight = Weight (annealing.Bonds.Length, weightEndCount, weightEnd,
						minWeightPercentage, slopeSpan, AnnealingAnalysis.SlopeMaximum.Left);

					penalty = initialPenalty;
					addedComplementarityLocal = addedComplementarity;

					// An extra penalty applies when not a single base matches at the 3' end.
					if(annealing.ThreeEndMatches == 0)
						penalty += endMismatchPenalty;
				}
				else
					return 0;

				// The annealing term is added on top of the initial and end penalties, and the sum
				// is then floored at 0.
				penalty += CalculateAnnealing (annealing, weight, addedComplementarityLocal, false);

				// Penalty should now be a number between 0 and ~100
				if(penalty < 0)
					penalty = 0;
			}

			return penalty;
		}
	}
}
