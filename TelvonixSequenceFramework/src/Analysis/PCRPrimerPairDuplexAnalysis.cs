/*
 * Scores a duplex formed by a PCR primer pair and checks both strand ends for partial annealing.
 * If either end qualifies, the private CalculateAnnealing weighs every position twice, once with
 * an end-weighted profile and once with its mirror, and keeps the worse side. Otherwise the
 * inherited non-extendable scoring is used. Non-partial results are capped at 99 and all results
 * floored at 0.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Collections;
	using System.Xml;

	using Telvonix.SequenceFramework.Exceptions;
    using Telvonix.SequenceFramework.Sequence;

	public class PCRPrimerPairDuplexAnalysis : GeneralDuplexFormationAnalysis
	{
		public PCRPrimerPairDuplexAnalysis () : base ()
		{
		}

		public PCRPrimerPairDuplexAnalysis (XmlNode setup, XmlNode warnings, AssayType assayType) : base (setup, warnings, assayType, PrimerReactionType.PCR)
		{
		}

		protected override double CalculateAnnealingPenalty (Annealing annealing)
		{
			double penalty = 0;
			if (annealing.Length > 0)
			{
				// These sentinels apply when there are no clusters. They keep the lower test
				// false, and the upper test false unless UpperStrand.Length - PositionShift is
				// below 1.
				int lowerStrandStart = 1000000;
				int upperStrandEnd = -1;
				if (annealing.Clusters.Count > 0)
				{
					lowerStrandStart = ((Cluster)annealing.Clusters[0]).Start;
					upperStrandEnd = ((Cluster)annealing.Clusters[annealing.Clusters.Count - 1]).Start + ((Cluster)annealing.Clusters[annealing.Clusters.Count - 1]).Length;
				}
				bool partialLowerStrandAnnealing;
				if (annealing.PositionShift > 0 && lowerStrandStart < 2)
				{
					partialLowerStrandAnnealing = true;
				}
				else
				{
					partialLowerStrandAnnealing = false;
				}
				bool partialUpperStrandAnnealing;
				// The upper end is partial when the shifted lower strand runs past the upper
				// strand and the last cluster ends near it. Example: upper length 20, lower 18 and
				// shift 5 give 23 > 20 and a threshold of 20 - 5 - 2 = 13, so a last cluster
				// ending at 14 counts.
				if (annealing.LowerStrand.Length + annealing.PositionShift > annealing.UpperStrand.Length && upperStrandEnd > annealing.UpperStrand.Length - annealing.PositionShift - 2)
				{
					partialUpperStrandAnnealing = true;
				}
				else
				{
					partialUpperStrandAnnealing = false;
				}
				penalty = this.initialPenalty;
				if (partialLowerStrandAnnealing || partialUpperStrandAnnealing)
				{
					double[] weightLeft = this.Weight (annealing.Bonds.Length, this.weightEndCount, this.weightEnd, this.minWeightPercentage, this.slopeSpan, AnnealingAnalysis.SlopeMaximum.Left);
					double[] weightRight = (double[])weightLeft.Clone ();
					Array.Reverse (weightRight);
					penalty += CalculateAnnealing (annealing, weightLeft, weightRight, this.addedComplementarity);
				}
				else
				{
					double[] weight = this.Weight (annealing.Bonds.Length, this.weightEndNonExtendable);
					// This overwrites the initialPenalty set above, which survives only on the
					// partial branch.
					penalty = this.initialPenaltyNonExtendable;
					penalty += CalculateAnnealing (annealing, weight, this.addedComplementarityNonExtendable, false);
				}
				if (!partialLowerStrandAnnealing && !partialUpperStrandAnnealing && penalty >= 100)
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

		private double CalculateAnnealing (Annealing annealing, double[] weightLeft, double[] weightRight, double addedComplementarity)
		{
			// A positive shift offsets indexes into the upper strand and a negative one into the
			// lower strand, so index i pairs aligned bases.
			int upperShift = 0;
			int lowerShift = 0;
			if (annealing.PositionShift > 0)
			{
				upperShift = annealing.PositionShift;
			}
			else
			{
				lowerShift = -annealing.PositionShift;
			}

			double[,] scores;
			if (this.primerReactionType == PrimerReactionType.PCR)
			{
				scores = Annealing.PCRComplementarityScores (addedComplementarity);
			}
			else
			{
				scores = Annealing.SeqComplementarityScores (addedComplementarity);
			}

			double leftPenalty = 0;
			double rightPenalty = 0;
			if (annealing.LowerStrandThreeEndMatches == 0)
			{
				leftPenalty += this.endMismatchPenalty;
			}
			if (annealing.UpperStrandThreeEndMatches == 0)
			{
				rightPenalty += this.endMismatchPenalty;
			}

			// Padding the copy with 3 at both ends makes entries i, i+1 and i+2 the previous, own
			// and next bond type of position i. These form a three-digit key, so 1, 2, 3 give 123.
			// BondTypes needs at least Length entries.
			ArrayList bondTypes = (ArrayList)annealing.BondTypes.Clone ();
			bondTypes.Insert (0, 3);
			bondTypes.Add (3);

			for (int i = 0; i < annealing.Length; i++)
			{
				int bondPattern = 100 * (int)bondTypes[i] + 10 * (int)bondTypes[i + 1] + (int)bondTypes[i + 2];
				int upperIndex = Annealing.Bases.IndexOf (annealing.UpperStrand[i + upperShift]);
				int lowerIndex = Annealing.Bases.IndexOf (annealing.LowerStrand[i + lowerShift]);
				// A base missing from Annealing.Bases adds nothing to either side.
				if (upperIndex >= 0 && lowerIndex >= 0)
				{
					double bondWeight = (double)this.bondPatternWeights[bondPattern];
					leftPenalty += scores[upperIndex, lowerIndex] * weightLeft[i] * bondWeight;
					rightPenalty += scores[upperIndex, lowerIndex] * weightRight[i] * bondWeight;
				}
			}

			// End mismatch penalties were added per side above, and the larger side total wins.
			return leftPenalty > rightPenalty ? leftPenalty : rightPenalty;
		}
	}
}
