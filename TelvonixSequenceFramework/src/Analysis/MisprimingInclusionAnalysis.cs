/*
 * Collects the sequencing primer's mispriming sites that lie between the PCR primers' outer
 * priming positions. It re-scores the sites that run past an amplicon edge and reports each kept
 * site as a numbered text entry. Analyze filters and truncates the sites, then hands the list to
 * GenerateTextualResultForAllMisPrimings, which sorts it and caps penalties. When auto-positioning
 * is on, the list then goes to CheckIfPrimerInsideAmplicon, which may move sites into the
 * sequencing primer's PrimingSites. The list, the site objects and the primer set are changed in
 * place along this path, so the step penalty and the final priming position depend on this call
 * order.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Xml;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Sequence;

	public class MisprimingInclusionAnalysis : AnalysisStep
	{
		public MisprimingInclusionAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType) : base (setup, warnings, assayType)
		{
		}

		/// <summary>
		/// Returns null when the sequencing primer ends up with no priming site. Exceptions from
		/// the scoring are wrapped in a NorlaroException.
		/// </summary>
		public AnalysisStepResult Analyze(PrimerSet primerSet, Template template, MisprimingAnalysis mpa, bool autoPosSeqPrimer)
		{
			// The method returns the sites where the sequencing primer is not complementary to the template strand.
			// If autoPosSeqPrimer is set to 'true', the the returned site is always the best site found (and it has been included
			// in primerset.)

			AnalysisStepResult newResult = new AnalysisStepResult(Type, Name, Description);

			try
			{
				newResult.ScoreWeight = this.ScoreWeight;

				ArrayList includedMisprimings = new ArrayList();

                if (primerSet.SequencingPrimer.AllMisprimingSites != null)
				{
                    int start, end;

					// The amplicon bounds are the forward primer's left end and the reverse
					// primer's right end. They are mapped again for each site because the
					// allele-specific position depends on that site's profile, and a site is kept
					// only if its position lies in [start, end], both ends included.
					PrimingPosition forwardPrimingPosition = primerSet.PCRPrimers.ForwardPrimer.PrimingSite(template.AlleleSpecificityProfile).LeftPrimingPosition;
					PrimingPosition reversePrimingPosition = primerSet.PCRPrimers.ReversePrimer.PrimingSite(template.AlleleSpecificityProfile).RightPrimingPosition;

                    foreach( PrimingSite mp in primerSet.SequencingPrimer.AllMisprimingSites )
					{
                        int[] profile = mp.AlleleSpecificityProfile();
						int alleleSpecificPosition = template.AlleleSpecificPosition (mp.PrimingPosition, profile);
						start = template.AlleleSpecificPosition (forwardPrimingPosition, profile);
						end = template.AlleleSpecificPosition (reversePrimingPosition, profile);

						if (alleleSpecificPosition >= start && alleleSpecificPosition <= end)
						{
                            // At least a part of the mispriming site is in the assembly region
							PrimingSite truncatedMisPriming = null;
							// A site needs truncation when the primer's span crosses an amplicon
							// edge: upward toward end for reverse primers, downward toward start
							// for forward ones. Example: with start 50 and length 20, a forward
							// site at 60 gives 40 < 50 and is truncated, while one at 100 gives 80
							// and is kept whole.
							if ((primerSet.SequencingPrimer.Reverse && alleleSpecificPosition + primerSet.SequencingPrimer.Length >= end) ||
								(!primerSet.SequencingPrimer.Reverse && alleleSpecificPosition - primerSet.SequencingPrimer.Length < start))
							{
                                // For this mispriming site, it is no the case that all sequencing is done across it
								// Cut the mispriming site into pieces as of the regions the sequencing hasn't reached that far
                                if (primerSet.SequencingPrimer.Reverse)
								{
                                    // The two strands swap the argument pairs: the amplicon span
                                    // (start, end - start + 1) and the primer span (0, Length)
                                    // trade places.
                                    truncatedMisPriming = mp.GetTruncated (start, end - start + 1, 0, primerSet.SequencingPrimer.Length);
								}
								else
								{
                                    truncatedMisPriming = mp.GetTruncated (0, primerSet.SequencingPrimer.Length, start, end - start + 1);
								}
							}

							// A truncated site is re-scored by the mispriming analysis and kept
							// only with a positive penalty. When no truncation was needed, or
							// GetTruncated returned null, the untouched site is kept.
							if (truncatedMisPriming != null) 
							{
								mpa.Penalize (truncatedMisPriming);
								if (truncatedMisPriming.Penalty > 0)
								{
									includedMisprimings.Add(truncatedMisPriming);
								}
							}
							else 
							{
								includedMisprimings.Add(mp);
							}
						}
					}
				}

				double penalty = 0;
				// This runs before auto-positioning, so sites later moved into the primer's
				// priming sites still appear in the text result.
				GenerateTextualResultForAllMisPrimings(includedMisprimings, template, newResult);

				if(autoPosSeqPrimer)
				{
					CheckIfPrimerInsideAmplicon(includedMisprimings, primerSet, template);
				}

				if (includedMisprimings.Count > 0)
				{
					// The first entry in the order left by the sort supplies the step penalty,
					// already capped at 100. After CheckIfPrimerInsideAmplicon removals this may
					// be a different site; an empty list gives 0.
					penalty = (((PrimingSite)includedMisprimings[0]).Penalty);
				}

				newResult.Penalty = penalty;
				// result points at newResult only around the AddWarning call; the local newResult
				// is what gets returned.
				result = newResult;
				AddWarning (penalty);
				result = null;
			}
			catch (Exception ex)
			{
				throw new NorlaroException("Mispriming inclusion analysis failed.", ex);
			}

			// This runs outside the try, so anything thrown here reaches the caller unwrapped.
			if(primerSet.SequencingPrimer.PrimingSites.Count > 0)
			{
				primerSet.SequencingPrimer.PrimingPosition = ((PrimingSite)primerSet.SequencingPrimer.PrimingSites[0]).PrimingPosition;
			}
			else
			{
				return null;
			}

			return newResult;
		}

		/// <summary>
		/// Sorts the caller's list in place and caps each site's Penalty at 100 on the site object
		/// itself. Labels are zero-padded to the digit count of the total, so 12 sites give names
		/// from Mispriming 01 to Mispriming 12.
		/// </summary>
		private static void GenerateTextualResultForAllMisPrimings(ArrayList includedMisprimings, Template template, AnalysisStepResult newResult)
		{
			if (includedMisprimings.Count > 0)
			{
				includedMisprimings.Sort();
				int misPrimingIdx = 1;
				NumberFormatInfo nf = new CultureInfo(1033, false).NumberFormat;

				int misprimingCountDigits = includedMisprimings.Count.ToString().Length;

				foreach (PrimingSite mispriming in includedMisprimings)
				{
					if(mispriming.Penalty > 100)
					{
						mispriming.Penalty = 100;
					}
					GenerateTextualResultForSingleMisPrimingPos (mispriming, template, misPrimingIdx, nf, misprimingCountDigits, newResult);
					misPrimingIdx++;
				}
			}
		}

		private static void GenerateTextualResultForSingleMisPrimingPos (PrimingSite mispriming, Template template, int misPrimingIdx, NumberFormatInfo nf, int misprimingCountDigits, AnalysisStepResult newResult)
		{
            // The 3' position is shown 1-based, hence the +1, and the {0:0} format prints the
            // penalty rounded to a whole number.
            int msPrimerAbsoluteStart = template.AlleleSpecificPosition (mispriming.PrimingPosition, mispriming.AlleleSpecificityProfile());
            mispriming.Annealing.DeltaG (ClusterType.THREE_PRIME_CLUSTER);
            mispriming.Annealing.DeltaG ();
			string textual;
            textual = mispriming.Annealing.ToAnnotatedString (true)
                                        + "\n\n   Mispriming 3' position: " + (msPrimerAbsoluteStart+1).ToString()
                                        + "\n   Penalty:                " + string.Format (nf, "{0:0}", mispriming.Penalty);
            newResult.AddResult ("Mispriming " + misPrimingIdx.ToString().PadLeft(misprimingCountDigits, '0'), textual, true);
		}

		/// <summary>
		/// Acts only when the first priming site reaches past either amplicon bound, mapped with
		/// that site's profile. It then clears PrimingSites and moves in the first same-strand
		/// included site lying fully inside the bounds, plus later same-strand sites whose
		/// PrimingPosition is == to it. If none qualifies, PrimingSites stays empty and Analyze
		/// returns null.
		/// </summary>
		private void CheckIfPrimerInsideAmplicon(ArrayList includedMisprimings, PrimerSet primerSet, Template template)
		{
			//Select the best priming site that is inside the amplicon
			bool primeSiteChanged = false;
			if(primerSet.SequencingPrimer.PrimingSites != null && primerSet.SequencingPrimer.PrimingSites.Count > 0)
			{
				PrimingSite firstPrimeSite = (PrimingSite)primerSet.SequencingPrimer.PrimingSites[0];
				int reversePrimerPos = template.AlleleSpecificPosition (primerSet.PCRPrimers.ReversePrimer.PrimingSite(template.AlleleSpecificityProfile).RightPrimingPosition, firstPrimeSite.AlleleSpecificityProfile());
				int forwardPrimerPos = template.AlleleSpecificPosition (primerSet.PCRPrimers.ForwardPrimer.PrimingSite(template.AlleleSpecificityProfile).LeftPrimingPosition, firstPrimeSite.AlleleSpecificityProfile());
				if((template.AlleleSpecificPosition (firstPrimeSite.RightPrimingPosition) > reversePrimerPos) || (template.AlleleSpecificPosition (firstPrimeSite.LeftPrimingPosition) < forwardPrimerPos))
				{
					primerSet.SequencingPrimer.PrimingSites.Clear();
					if(includedMisprimings.Count > 0)
					{
						for(int i = 0 ; i < includedMisprimings.Count ; i++)
						{
							PrimingSite currentPS = (PrimingSite)includedMisprimings[i];
							if(currentPS.ReversePriming == primerSet.SequencingPrimer.Reverse)
							{
								if(!primeSiteChanged)
								{
									if((template.AlleleSpecificPosition(currentPS.RightPrimingPosition) <= reversePrimerPos) && (template.AlleleSpecificPosition(currentPS.LeftPrimingPosition) >= forwardPrimerPos))
									{
										firstPrimeSite = currentPS;
										primerSet.SequencingPrimer.PrimingSites.Add(currentPS);
										// Remove shifts later entries down by one, so i steps back
										// to examine the entry that now occupies this index.
										includedMisprimings.Remove(currentPS);
										primeSiteChanged = true;
									
										//Start over for each primesite if it's the same plus strand
										i--;
									}
								}
								else if(firstPrimeSite.PrimingPosition == currentPS.PrimingPosition)
								{
									primerSet.SequencingPrimer.PrimingSites.Add(currentPS);
									includedMisprimings.Remove(currentPS);
									//Start over for each primesite if it's the same plus strand
									i--;
								}
							}
						}
					}
				}
			}
		}
	}
}
