namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Collections;
	using System.Globalization;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Sequence;

	using System.Xml;


	public abstract class AnnealingAnalysis : AnalysisStep
	{
		protected enum SlopeMaximum
		{
			Left,
			Right,
			Both,
			None
		}

		protected PrimerReactionType primerReactionType;
		protected int minEndMatches;
		protected int minMatches;
		protected double weightEnd;
		protected int weightEndCount;
		protected int slopeSpan;
		protected double minWeightPercentage;
		protected double weightEndNonExtendable;
		protected double initialPenalty;
		protected double initialPenaltyNonExtendable;
		protected double addedComplementarity;
		protected double addedComplementarityNonExtendable;
		protected double endMismatchPenalty;
		protected double gapOpeningPenalty;
		protected double smallGapPenalty;
		protected double singleBondPenalty;
		protected Hashtable bondPatternWeights;

		/// <summary>
		/// Default constructor
		/// </summary>
		public AnnealingAnalysis() : base()
		{
		}

		public AnnealingAnalysis(XmlNode setup,XmlNode warnings,AssayType assayType, PrimerReactionType primerReactionType) : base(setup,warnings,assayType) 
		{
			try
			{
				this.primerReactionType = primerReactionType;

				// LCID 1033 is the en-US culture, so configured numbers must use a dot as the
				// decimal separator.
				CultureInfo British = new CultureInfo(1033,false);

				// Any missing node or bad number is caught below and rethrown as a NorlaroException
				// with the cause attached.
				this.minEndMatches     = Int32.Parse(setup.SelectSingleNode("MethodParameters/MinEndMatches").InnerText, British.NumberFormat);
				this.minMatches        = Int32.Parse(setup.SelectSingleNode("MethodParameters/MinMatches").InnerText, British.NumberFormat);

				this.weightEnd         = Double.Parse(setup.SelectSingleNode("MethodParameters/ComplementarityWeights/WeightEnd").InnerText, British.NumberFormat);
				this.weightEndCount    = Int32.Parse(setup.SelectSingleNode("MethodParameters/ComplementarityWeights/WeightEndCount").InnerText, British.NumberFormat);
				this.slopeSpan         = Int32.Parse(setup.SelectSingleNode("MethodParameters/ComplementarityWeights/SlopeSpan").InnerText, British.NumberFormat);
				this.minWeightPercentage = Double.Parse(setup.SelectSingleNode("MethodParameters/ComplementarityWeights/MinWeightPercentage").InnerText, British.NumberFormat);

				this.initialPenalty    = Double.Parse(setup.SelectSingleNode("MethodParameters/InitialPenalty").InnerText, British.NumberFormat);
				this.initialPenaltyNonExtendable    = Double.Parse(setup.SelectSingleNode("MethodParameters/InitialPenaltyNonExtendable").InnerText, British.NumberFormat);
				this.weightEndNonExtendable         = Double.Parse(setup.SelectSingleNode("MethodParameters/ComplementarityWeights/WeightEndNonExtendable").InnerText, British.NumberFormat);

				this.addedComplementarity         = Double.Parse(setup.SelectSingleNode("MethodParameters/AddedComplementarity").InnerText, British.NumberFormat);
				this.addedComplementarityNonExtendable         = Double.Parse(setup.SelectSingleNode("MethodParameters/AddedComplementarityNonExtendable").InnerText, British.NumberFormat);

				this.gapOpeningPenalty  = Double.Parse(setup.SelectSingleNode("MethodParameters/GapOpeningPenalty").InnerText, British.NumberFormat);
				this.smallGapPenalty  = Double.Parse(setup.SelectSingleNode("MethodParameters/SmallGapPenalty").InnerText, British.NumberFormat);
				// A single bond is always penalized at half the gap opening penalty; it is not
				// configurable.
				this.singleBondPenalty = 0.5*gapOpeningPenalty;

				// PCR and sequencing reactions use different bond pattern weight tables; the same
				// split applies to the complementarity scores.
				if(this.primerReactionType == PrimerReactionType.PCR)
				{
					this.bondPatternWeights = Annealing.PCRBondPatternWeights(this.gapOpeningPenalty,this.smallGapPenalty,this.singleBondPenalty);
				}
				else
				{
					this.bondPatternWeights = Annealing.SeqBondPatternWeights(this.gapOpeningPenalty,this.smallGapPenalty,this.singleBondPenalty);
				}

				// annealing-specific
				this.endMismatchPenalty   = Double.Parse(setup.SelectSingleNode("MethodParameters/EndMismatchPenalty").InnerText, British.NumberFormat);
			}
			catch (Exception e)
			{
				throw new NorlaroException("Annealing analysis initialization failed.",e);
			}
		}

		/// <summary>
		///    Calculates the complementarity at the site the primer or hairpin is
		///    bound (primer) or "nicked" (hairpin). This calculation method is used
		///    for both specific and other sites.
		/// </summary>
		/// <param name="annealing">Annealings to be calculated.</param>
		/// <param name="weight">Weight of each base</param>
		/// <param name="addedComplementarity">Added complementarity score</param>
		/// <param name="isHairpin">Is this hairpin analysis</param>
		protected virtual double CalculateAnnealing(Annealing annealing, double[] weight, double addedComplementarity, bool isHairpin)
		{
			// A positive shift offsets the upper strand index and a negative one the lower, so the
			// two strands line up at the same bond.
			int i=0, j=0;

			// set the vectors
			if(annealing.PositionShift>0)
			{
				i = annealing.PositionShift;
			}
			else
			{
				j = -annealing.PositionShift;
			}

			double[,] complementarityIndex;

			if(primerReactionType == PrimerReactionType.PCR)
			{
				complementarityIndex = Annealing.PCRComplementarityScores(addedComplementarity);
			}
			else
			{
				complementarityIndex = Annealing.SeqComplementarityScores(addedComplementarity);
			}

			double complementarity = 0;
			int bondPattern;

			// Cloned so the padding added below does not change the annealing's own bond list.
			ArrayList surroundingBonds = (ArrayList)annealing.BondTypes.Clone();
			// The bond list is padded with 3 before the first bond, and with 0 for a hairpin or 3
			// otherwise after the last, so every bond has a left and right neighbour.
			surroundingBonds.Insert(0,3);
			if(isHairpin)
			{
				surroundingBonds.Add(0);
			}
			else
			{
				surroundingBonds.Add(3);
			}


			string upperStrand = annealing.UpperStrand;			// with leading and trailing "-"
			string lowerStrand = annealing.LowerStrand;	
			for(int bond=0 ; bond<annealing.Length ; bond++)
			{
				// The pattern packs left, own and right bond types as three decimal digits; types
				// 3, 1 and 0 give 310. Each must be a single digit and the pattern must exist in
				// the weight table.
				bondPattern  = 100*(int)surroundingBonds[bond]+10*(int)surroundingBonds[bond+1]+(int)surroundingBonds[bond+2];
				char upper =upperStrand[bond+i];
				char lower =lowerStrand[bond+j];

				int a = Annealing.Bases.IndexOf(upper);
				int b = Annealing.Bases.IndexOf(lower);
				
				// Characters not in Annealing.Bases, such as the padding dashes, add nothing.
				if (a>=0 && b>=0)
				{
					complementarity+=complementarityIndex[a,b]*weight[bond]*(double)bondPatternWeights[bondPattern];
				}
			}

			return complementarity;
		}
		
		/// <summary>
		/// Gives every position the same weight, with no slope.
		/// </summary>
		protected virtual double[] Weight(int annealingLen, double maxWeight)
		{
			double[] weights = new double[annealingLen];

			for (int pos=0; pos<annealingLen; pos++)
			{
				weights[pos] = maxWeight;
			}

			return weights;
		}

		/// <summary>
		///    Generate the weights for a complementary strand.
		///    Gives the end "parts" a slope from maxWeight to minWeight
		///    from the 'point of plateau'. Both ends may have slopes or one of
		///    them. You may decide which end is to be used as start of the calculation.
		/// </summary>
		/// <param name="annealingLen">Length of the complementary parts. Used to iterate the array</param>
		/// <param name="plateau">Position after which there is no slope and before which no slope follows</param>
		/// <param name="maxWeight">Maximum weight</param>
		/// <param name="minWeightPercentage">Minimum weight, expressed as a percentage of the maximum weight</param>
		/// <param name="slopeInterval">The complete length of the hybridizing part. Position from which the slope starts</param>
		/// <param name="slopeMax">The maximum that is to be used as starting point of the slope</param>
		/// <returns>Weights of the complementary parts</returns>
		protected virtual double[] Weight(int annealingLen, int plateau, double maxWeight, double minWeightPercentage, int slopeInterval, SlopeMaximum slopeMax)
		{
			// minWeightPercentage is used as a fraction: 0.4 with maxWeight 10 gives a floor of 4.
			double minWeight = maxWeight*minWeightPercentage;
			// Weight falls linearly past the plateau and reaches the floor after slopeInterval -
			// plateau steps; with max 10, floor 4, plateau 2 and interval 8 the slope is 1. Equal
			// slopeInterval and plateau divide by zero.
			double slope = (maxWeight-minWeight)/(slopeInterval-plateau);
			double[] weights=new double[annealingLen];

			switch (slopeMax)
			{
				case SlopeMaximum.Left:
					for (int bond=0; bond<annealingLen; bond++)
					{
						if (bond<=plateau)
						{
							weights[bond] = maxWeight;
						}
						else
						{
							// Left slope: position 5 with plateau 2 and slope 1 gives 10 - 3 = 7,
							// clamped at the floor.
							weights[bond] = maxWeight-(bond-plateau)*slope;
							if (weights[bond]<minWeight)
							{
								weights[bond] = minWeight;
							}
						}
					}
					break;
				case SlopeMaximum.Right:
					// insert weights from the right end
					for (int bond=annealingLen-1; bond>=0; bond--)
					{
						// The right plateau covers the last plateau + 1 positions, mirroring the
						// left case.
						if (bond>=annealingLen-plateau-1)
						{
							weights[bond] = maxWeight;
						}
						else
						{
							weights[bond] = maxWeight-(annealingLen-plateau-1-bond)*slope;
							if (weights[bond]<minWeight)
							{
								weights[bond] = minWeight;
							}
						}
					}
					break;
				// Both and None slope from each end towards the centre, keeping full weight within
				// the plateau at either end.
				default:
					for (int bond=0; bond<annealingLen; bond++)
					{
						if (   bond <= plateau 
							|| annealingLen-bond-1 <= plateau
							)
						{
							weights[bond] = maxWeight;
						}
						else 
						{
							double center = annealingLen/2.0;
							if (bond<center)
							{
								weights[bond] = maxWeight-(bond-plateau)*slope;
							}
							else
							{
								weights[bond] = maxWeight-(annealingLen-plateau-bond-1)*slope;
							}
							
							if (weights[bond]<minWeight)
							{
								weights[bond] = minWeight;
							}
						}
					}
					break;
			}
			return weights;
		}
	}
}
