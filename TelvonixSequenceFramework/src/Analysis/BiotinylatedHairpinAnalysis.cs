/*
 * Scores hairpins for sequencing primers. Any hairpin whose five-prime overhang is below a
 * configured minimum is given no penalty. Otherwise the general checks run, and the annealing
 * penalty is the initial penalty plus complementarity, weighted flat through weightEndCount bonds
 * and then sloping down to the right.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Globalization;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Sequence;

	using System.Xml;


	public class BiotinylatedHairpinAnalysis : GeneralHairpinLoopAnalysis
	{
		private int minFivePrimeOverhang;

		/// <summary>
		/// Constructor.
		/// </summary>
		public BiotinylatedHairpinAnalysis(XmlNode setup,XmlNode warnings,AssayType assayType) : base(setup,warnings,assayType,PrimerReactionType.Sequencing) 
		{
			try
			{
				CultureInfo British = new CultureInfo(1033);

				this.minFivePrimeOverhang  = Int32.Parse(setup.SelectSingleNode("MethodParameters/MinFivePrimeOverhang").InnerText, British.NumberFormat);
			}
			catch (Exception e)
			{
				throw new NorlaroException("Hairpin loop analysis initialization failed.",e);
			}
		}

		public override void Penalize(object obj)
		{
			HairpinLoop hairpin = (HairpinLoop)obj;

			// A hairpin with less overhang than minFivePrimeOverhang gets 0 and returns before the
			// base class's match and loop-size checks are reached.
			if (this.minFivePrimeOverhang > hairpin.FivePrimeOverhang)
			{
				hairpin.Penalty = 0;
				return;
			}

			base.Penalize(obj);
		}

		protected override double CalculateAnnealingPenalty(Annealing annealing)
		{
			// use starting penalty only once,never if empty sequences
			// or nonextendable (i.e. start from method-calculation's case 1)
			double penalty = 0;

			// An empty annealing returns 0, so the initial penalty is never charged for it.
			if (annealing.Length > 0)
			{
				//btw, this is not a case 1
				penalty = this.initialPenalty;
				double[] weights = Weight(annealing.Bonds.Length,
					this.weightEndCount,
					this.weightEnd, 
					this.minWeightPercentage,
					this.slopeSpan,
					SlopeMaximum.Left);

				penalty+=CalculateAnnealing(annealing,weights,this.addedComplementarity, true);
				// The sum of initial penalty and complementarity is floored at 0 when it comes out
				// negative.
				if (penalty<0)
				{
					penalty = 0;
				}
			}

			return penalty;
		}
	}
}
