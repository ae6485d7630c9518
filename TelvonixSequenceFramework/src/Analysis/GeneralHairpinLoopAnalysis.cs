/*
 * Finds and scores hairpin loops in a primer. Analyze gets candidates from CalcAllHairpins, which
 * builds a HairpinLoop for each shift and passes this analysis to it. Analyze then lists each
 * notable hairpin as a result, and reports the first one after sorting as the step's penalty.
 * Penalize zeroes hairpins with too few end matches or matches. Otherwise it takes the subclass's
 * CalculateAnnealingPenalty and scales that down for loops longer than seven bases.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Globalization;
	using System.Collections;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Interfaces;
	using Telvonix.SequenceFramework.Sequence;

	using System.Xml;


	public abstract class GeneralHairpinLoopAnalysis : AnnealingAnalysis, IPenalizing
	{
		/// <summary>
		/// Loops up to 7 bases keep their full penalty. Loops between 8 and 15 are scaled linearly,
		/// and loops above 15 get the full large-loop reduction.
		/// </summary>
		protected const int START_LOOP_SIZE_INTERVAL = 7;
		protected const int END_LOOP_SIZE_INTERVAL = 15;

		protected double temperature;     
		protected double largeLoopPenaltyFactor;

		/// <summary>
		///    This method is to be implemented by the different analyses
		///    (different complementarity methods).
		/// </summary>
		protected abstract double CalculateAnnealingPenalty(Annealing annealing);

		/// <summary>
		/// Default constructor
		/// </summary>
		public GeneralHairpinLoopAnalysis() : base()
		{
		}

		public GeneralHairpinLoopAnalysis(XmlNode setup,XmlNode warnings,AssayType assayType, PrimerReactionType primerReactionType) : base(setup, warnings, assayType, primerReactionType) 
		{
			try
			{
				CultureInfo British = new CultureInfo(1033);

				//generic hairpin loop
				this.temperature         = Double.Parse(setup.SelectSingleNode("MethodParameters/Temperature").InnerText, British.NumberFormat);
				this.largeLoopPenaltyFactor = Double.Parse(setup.SelectSingleNode("MethodParameters/LargeLoopPenaltyFactor").InnerText, British.NumberFormat);
			}
			catch (Exception e)
			{
				throw new NorlaroException("General hairpin loop analysis initialization failed.",e);
			}
		}

		public virtual AnalysisStepResult Analyze(Primer primer)
		{
			try
			{
				// Each call starts a fresh result that carries this step's type, name, description
				// and score weight.
				this.result = new AnalysisStepResult(this.Type, this.Name,this.Description);
				this.result.ScoreWeight = this.ScoreWeight;			

				NumberFormatInfo nfi = new CultureInfo(1033).NumberFormat;

				// get all the hairpins
				ArrayList hairpins = CalcAllHairpins(primer);
				if(hairpins.Count>0)
				{
					// The step penalty is read from the first element after this sort, so
					// HairpinLoop's ordering decides which hairpin's penalty is reported.
					hairpins.Sort();

					int i=1;
					// This is the digit count of the hairpin total. With 12 hairpins it is 2,
					// giving labels "Hairpin 01" to "Hairpin 12" that also sort correctly as text.
					int max = hairpins.Count.ToString().Length;
				
					foreach(HairpinLoop hairpin in hairpins)
					{
						// The cap is written back to the hairpin, so the penalty read after the
						// loop is at most 100.
						if(hairpin.Penalty>100)
						{
							hairpin.Penalty=100;
						}

						// Only hairpins above 0.5 are listed. i advances only for listed hairpins,
						// so the numbering has no gaps.
						if(hairpin.Penalty >0.5)
						{
							string field = hairpin.ToString(primer.Reverse,false)
										+ "\n\n  Loop size: " + String.Format(nfi,"{0:0}",hairpin.LoopSize)
										+ "\n  Penalty:   " + String.Format(nfi,"{0:0}",hairpin.Penalty);

							this.AddResult("Hairpin "+i.ToString().PadLeft(max,'0'),field,false);
							i++;
						}
					}

					double penalty = ((HairpinLoop)hairpins[0]).Penalty;

					this.result.Penalty = penalty;
					this.AddWarning(penalty);
				}

			}
			catch (Exception e)
			{
				throw new NorlaroException("Hairpin loop analysis failed.",e);
			}

			return this.result;
		}

		public virtual void Penalize(object obj)
		{
			HairpinLoop hairpin = (HairpinLoop)obj;

			if (minEndMatches>hairpin.EndMatches)
			{
				hairpin.Penalty = 0;
				return;
			}

			if (minMatches>hairpin.Matches)
			{
				hairpin.Penalty = 0;
				return;
			}

			// calculate the penalty
			hairpin.Penalty = CalculateAnnealingPenalty(hairpin.Annealing);

			// This is 8, the span over which the partial reduction grows.
			double interval = END_LOOP_SIZE_INTERVAL - START_LOOP_SIZE_INTERVAL;

			// large loop penalty
			if(hairpin.LoopSize> END_LOOP_SIZE_INTERVAL)
			{
				hairpin.Penalty = Math.Max(0d, hairpin.Penalty*(1-this.largeLoopPenaltyFactor));
			}			
			else if(hairpin.LoopSize> START_LOOP_SIZE_INTERVAL)
			{
				// Example: with a loop size of 11 and a factor of 0.5, (11-7)/8 is 0.5, so the
				// multiplier is 0.75 and a penalty of 40 becomes 30.
				hairpin.Penalty = Math.Max(0d, hairpin.Penalty*(1-(this.largeLoopPenaltyFactor*((hairpin.LoopSize-START_LOOP_SIZE_INTERVAL)/interval))));	
			}
		}

		/// <summary>
		/// Adds the loop-size term to the delta-G of the leftmost cluster, which is divided by
		/// 1000.
		/// </summary>
		protected virtual double CalcDeltaG(HairpinLoop hp)
		{
			string seq = hp.Annealing.ClusterSequence(ClusterType.LEFTMOST_CLUSTER,true);

			// calculate delta-G
			double deltaG = Thermodynamics.deltaG(seq, this.temperature)/1000;

			double loopDeltaG = hp.LoopSizeDeltaG(hp.LoopSize);

			return deltaG + loopDeltaG;
		}

		/// <summary>
		///    Generates a list of all possible hairpins.
		/// </summary>
		protected virtual ArrayList CalcAllHairpins(Primer primer)
		{
			ArrayList hairpins = new ArrayList();

			// allow "nicks" to be out of primer bounds
			string seq = primer.ToString();
			int primerLength = primer.Length;
			// For a 20-base primer, shifts run from -15 to 15, which gives 31 candidates.
			int maxLindent = primerLength-5;	// strip:						.....PPPPPPPPPP
			int maxRindent = -maxLindent;		// strip:	pppppPPPPPPPPPPpppppppp.....

			for(int i=maxRindent; i<=maxLindent; i++)
			{
				HairpinLoop hp = new HairpinLoop(primer.ToString(),i,primer.Length, this);
				// Only candidates whose penalty came out positive are kept.
				if (hp.Penalty>0)
				{
					hairpins.Add(hp);
				}
			}
			return hairpins;
		}


	}
}
