/*
 * Orders primers, PCR primer pairs and primer sets for sorting, with higher scores first, and acts
 * as a non-generic IComparer. The object overload checks the runtime type of both arguments and
 * passes them to a typed overload. Each typed overload takes right minus left, so larger scores
 * sort earlier, and then breaks ties. Primer sets are ordered by the stored SortOrder, which is
 * set by the constructor or by PrimerSetSortOrder. The position order also reads the target region
 * that only the two-argument constructor supplies.
 */
using System;
using System.Collections;

using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Compares primers, PCR primer pairs and primer sets by their scores.
	/// </summary>
	public class ScoreComparer : IComparer
	{
		/// <summary>
		/// Only DiffBySequencingPrimerPosition reads this, and it stays null when the parameterless
		/// constructor is used.
		/// </summary>
		private Region targetRegion;
		private SortOrder primerSetSortOrder = SortOrder.PrimerSetScore;


		public ScoreComparer ()
		{
		}


		public ScoreComparer (SortOrder sortOrder, Region targetRegion)
		{
			primerSetSortOrder = sortOrder;
			this.targetRegion = targetRegion;
		}


		public int Compare (Object left, Object right)
		{
			if(left is PCRPrimerPair && right is PCRPrimerPair)
				return Compare ((PCRPrimerPair) left, (PCRPrimerPair) right);

			if(left is Primer && right is Primer)
				return Compare ((Primer) left, (Primer) right);

			if(left is PrimerSet && right is PrimerSet)
				return Compare ((PrimerSet) left, (PrimerSet) right);
			// A pair of mixed types, or of types not listed above, compares as equal.
			return 0;
		}


		public int Compare (Primer left, Primer right)
		{
			double diff = right.Score - left.Score;

			// Differences above 0.5 are rounded, so left 80 and right 82.7 give 3. Smaller nonzero
			// differences become 1 or -1, so they never round to a tie.
			if(Math.Abs(diff) > 0.5)
				return (int) Math.Round (diff);
			else if(diff > 0)
				return 1;
			else if(diff < 0)
				return -1;
			else
				return 0;
		}


		public int Compare (PCRPrimerPair left, PCRPrimerPair right)
		{
			double diff = right.Score - left.Score;
			if(diff != 0)
			{
				if(Math.Abs(diff) > 0.5)
					return (int) Math.Round (diff);
				else if(diff > 0)
					return 1;
				else
					return -1;
			}

			// When the scores are equal, the shorter amplicon comes first.
			return left.Amplicon.Length - right.Amplicon.Length;
		}


		public int Compare (PrimerSet left, PrimerSet right)
		{
			double diff;
			// Every order except PrimerSetId falls back to ascending Id on a tie.
			// SequencingPrimerPosition first falls back to the set score and only then to Id.
			if(primerSetSortOrder == SortOrder.PCRPairScore)
			{
				if((diff = DiffByPCRPrimerPairScore (left, right)) == 0)
					diff = left.Id - right.Id;
			}
			else if(primerSetSortOrder == SortOrder.SequencingPrimerScore)
			{
				if((diff = DiffBySequencingPrimerScore (left, right)) == 0)
					diff = left.Id - right.Id;
			}
			else if(primerSetSortOrder == SortOrder.SequencingPrimerPosition)
			{
				if((diff = DiffBySequencingPrimerPosition (left, right)) == 0)
					if((diff = DiffByPrimerSetScore (left, right)) == 0)
						diff = left.Id - right.Id;
			}
			else if(primerSetSortOrder == SortOrder.PrimerSetId)
				diff = left.Id - right.Id;
			else if((diff = DiffByPrimerSetScore (left, right)) == 0)
				diff = left.Id - right.Id;

			// Only the sign of the double difference is returned, so fractional Id or score gaps
			// cannot collapse to zero.
			if(diff > 0)
				return  1;
			else if(diff < 0)
				return -1;
			else
				return 0;
		}


		private double DiffByPrimerSetScore (PrimerSet left, PrimerSet right)
		{
			return right.Score - left.Score;
		}


		private double DiffByPCRPrimerPairScore (PrimerSet left, PrimerSet right)
		{
			return right.PCRPrimers.Score - left.PCRPrimers.Score;
		}


		private double DiffBySequencingPrimerScore (PrimerSet left, PrimerSet right)
		{
			return right.SequencingPrimer.Score - left.SequencingPrimer.Score;
		}


		private double DiffBySequencingPrimerPosition (PrimerSet left, PrimerSet right)
		{
			// Measures the gap from each sequencing primer to the target region and sorts it
			// ascending. For example, a forward primer at 100 with length 20 and a region starting
			// at 130 gives 130 - 100 - 20 = 10.
			return (left.SequencingPrimer.Reverse  ? left.SequencingPrimer.GlobalPrimingPosition - targetRegion.End
													: targetRegion.Start - left.SequencingPrimer.GlobalPrimingPosition - left.SequencingPrimer.Length)
					- (right.SequencingPrimer.Reverse ? right.SequencingPrimer.GlobalPrimingPosition - targetRegion.End
													: targetRegion.Start - right.SequencingPrimer.GlobalPrimingPosition - right.SequencingPrimer.Length);
		}


		public SortOrder PrimerSetSortOrder
		{
			get
			{
				return primerSetSortOrder;
			}
			set
			{
				primerSetSortOrder = value;
			}
		}
	}
}
