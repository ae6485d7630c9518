using System;
using System.Xml;
using System.Globalization;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	//
	// ComplementarityAnalysis penalizes the priming sites of a primer by how well the primer anneals to them.
	//
	public class ComplementarityAnalysis : AnnealingAnalysis, IPenalizing
	{
        /// <summary>
        /// Both margins stay at -1 unless configured, and -1 means "not set". With neither set,
        /// isAcceptablePrimer starts counting mismatches at position 0.
        /// </summary>
        private int minPrimerLength;
        private int allowedSNPMargin = -1;
        private int allowedSNPMarginPercentage = -1;

        public ComplementarityAnalysis(
            XmlNode xml, 
            XmlNode general, 
            XmlNode warnings,
            AssayType assayType)
            : base(xml, warnings, assayType, PrimerReactionType.PCR)
        {
            try
            {
                CultureInfo myCulture = new CultureInfo(1033, false);

                // Locale 1033 fixes the number format, so decimal and group separators in the XML
                // parse the same on every machine.
                minPrimerLength = Int32.Parse(general.SelectSingleNode("MinPrimerLength").InnerText, myCulture.NumberFormat);

                // If both are configured, the percentage margin wins and the absolute margin is
                // never read.
                if (xml.SelectSingleNode("MethodParameters/AllowedSNPMarginPercentage") != null)
                    allowedSNPMarginPercentage = Int32.Parse(xml.SelectSingleNode("MethodParameters/AllowedSNPMarginPercentage").InnerText, myCulture.NumberFormat);
                else if (xml.SelectSingleNode("MethodParameters/AllowedSNPMargin") != null)
                    allowedSNPMargin = Int32.Parse(xml.SelectSingleNode("MethodParameters/AllowedSNPMargin").InnerText, myCulture.NumberFormat);
            }
            catch (Exception e)
            {
                // Any missing node or unparsable value ends up here, wrapped with the original
                // exception.
                throw new NorlaroException("Complementarity analysis initialization failed.", e);
            }
        }

        public AnalysisStepResult Analyze(Primer primer, Template template)
        {
            try
            {
                result = new AnalysisStepResult(Type, Name, Description);
                result.ScoreWeight = ScoreWeight;

                double penalty = 0;
                // The primer is scored by its worst priming site. A primer with no priming sites
                // scores 0.
                foreach (PrimingSite primingSite in primer.PrimingSites)
                {
                    Penalize(primingSite);

                    if (primingSite.ComplementarityPenalty > penalty)
                        penalty = primingSite.ComplementarityPenalty;
                }

                AddWarning(penalty);
                result.Penalty = penalty;

                return result;
            }
            catch (Exception e)
            {
                throw new NorlaroException("Complementarity analysis failed.", e);
            }
        }

        public void Penalize(object obj)
        {
            PrimingSite primingSite = (PrimingSite)obj;

            double penalty = CalculateAnnealingPenalty(primingSite);

            // Penalty and ComplementarityPenalty always get the same value here.
            primingSite.Penalty = penalty;
            primingSite.ComplementarityPenalty = penalty;
        }

        protected double CalculateAnnealingPenalty(PrimingSite primingSite)
        {
            Annealing annealing = primingSite.Annealing;
            double penalty = 0;

            if (annealing.Length > 0)
            {
                // A site that matches all the way along the 3'-end gets no penalty.
                if (annealing.Length == annealing.ThreeEndMatches)
                    return 0;

                // If there are less than minMatches in the primer, the primer is totally unspecific.
                if (Math.Max(minMatches, minPrimerLength - 2) > annealing.Matches)
                    return 100;

                // This is a strict comparison, so exactly minEndMatches 3'-end matches already
                // counts as failing and returns 100.
                bool endConditionsAreOkay = annealing.ThreeEndMatches > minEndMatches;
                double[] weight;
                double complementarityValue;
                // Reverse-priming sites take the weight peak on the left, forward sites on the
                // right. This keeps the peak at the 3'-end in both orientations.
                if (endConditionsAreOkay)
                {
                    // Calculate a weight for the annealing that gives penalty impact for mismatches close to the 
                    // 3'-end of the primer
                    if (primingSite.ReversePriming)
                    {
                        weight = Weight(
                            annealing.Length,
                            weightEndCount,
                            weightEnd,
                            minWeightPercentage,
                            slopeSpan,
                            SlopeMaximum.Left);
                    }
                    else
                    {
                        weight = Weight(
                            annealing.Length,
                            weightEndCount,
                            weightEnd,
                            minWeightPercentage,
                            slopeSpan,
                            SlopeMaximum.Right);
                    }

                    // Both initialPenalty and CalculateAnnealing are subtracted, so penalty =
                    // -initialPenalty - CalculateAnnealing(...).
                    penalty = -initialPenalty;
                    complementarityValue = addedComplementarity;
                }
                else  // Do not calculate on primers that are not specially designed or have taken a shift to prioritize high Tm values
                {
                    return 100;
                }

                penalty -= CalculateAnnealing(
                    annealing,
                    weight,
                    complementarityValue,
                    false);

                // cap and lower the penalty of the annealing.
                penalty = (penalty > 100.0) ? 100 : ((penalty < 1.0) ? 1 : penalty);

				// check if the primer is a acceptable primer, that is ok except a few SNPs at the 3'-end
				bool acceptablePrimer = isAcceptablePrimer(annealing);

				// require a high penalty for primers that are not acceptable
				if (penalty < 25.0 && !acceptablePrimer)
					penalty = 25;
				// preferable to have the primer as a second choice rather than having a new primer to replace it
				else if (penalty >= 25.0)
				{
					// Acceptable primers always end below 25, and unacceptable ones at 25 or more.
					// A score of exactly 24 marks an acceptable primer that scored badly.
					if (acceptablePrimer)
						// accepted ok (the complementarity analysis can return error but still accept it)
						penalty = 24.0;
				}
            }
            // This is 0 when the annealing is empty; otherwise, once the clamp is reached, it lies
            // within 1..100.
            return penalty;
        }

		/// <summary>
		/// Bonds are put in a common orientation first. Positions before startLocation must all
		/// bond, and at most 2 mismatches are allowed from there on. For example, 20 bonds at 15%
		/// give startLocation (20*15)/100 = 3, so bonds 0..2 must all be present.
		/// </summary>
		private bool isAcceptablePrimer(Annealing annealing)
		{
			BondsArray bonds;
			if (annealing.Reverse)
				bonds = annealing.Bonds;
			else
				bonds = annealing.Bonds.ReverseSequence;
			
			// The number of mismatching bonds accepted after the start location
			int acceptedMismatches = 2;

			// the start location from where mismatches are allowed
			int startLocation = 0;

			// Integer division rounds down, and a percentage over 100 would run past the bonds
			// array. The absolute margin is clamped to the length instead.
			if (allowedSNPMarginPercentage >= 0)
				startLocation = ( bonds.Length * allowedSNPMarginPercentage ) / 100;
			else if (allowedSNPMargin >= 0)
				startLocation = Math.Min(allowedSNPMargin, bonds.Length);

			// check if all bonds are existent until startLocation
			for (int i = 0; i < startLocation; i++)
			{
				if (!bonds[i])
					return false;
			}

			// Check if the amount of mismatches at the 3'-end is acceptable
			int nrMismatches = 0;
			for (int i = startLocation; i < bonds.Length; i++)
			{
				if (!bonds[i])
					nrMismatches++;
			}

			if (nrMismatches > acceptedMismatches)
				return false;

			return true;
		}
    }
}
