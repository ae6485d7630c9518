/*
 * Scores primer end stability from free-energy values of 5-base windows. The constructor reads a
 * window count and thresholds from MethodParameters. Analyze averages the windows nearest the 3'
 * end and takes the lowest value among the rest. It then turns the two into a penalty of 0 to 99,
 * recorded on an AnalysisStepResult.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Telvonix.SequenceFramework.Analysis
{
	public class PrimerEndStabilityAnalysis : AnalysisStep
	{
		/// <summary>
		/// Number of windows, counted from the 3' end, that are averaged into the 3' value.
		/// </summary>
		int dG_mean_length;	
		double max_dG_5;
		double min_dG_3;
		double max_dG_3;
		/// <summary>
		/// A 3'−5' gap at or above okDeltaGDifference costs nothing; a gap at or below
		/// minDeltaGDifference costs the full penalty.
		/// </summary>
		double okDeltaGDifference;
		double minDeltaGDifference;

		public PrimerEndStabilityAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType)
			: base(setup, warnings, assayType)
		{
			try
			{
				CultureInfo CultureInfoUS = new CultureInfo(1033);

				dG_mean_length = int.Parse(setup.SelectSingleNode("MethodParameters/DeltaGMeanLength").InnerText);
				max_dG_5 = double.Parse(setup.SelectSingleNode("MethodParameters/MaxDeltaG5").InnerText, CultureInfoUS.NumberFormat);
				min_dG_3 = double.Parse(setup.SelectSingleNode("MethodParameters/MinDeltaG3").InnerText, CultureInfoUS.NumberFormat);
				max_dG_3 = double.Parse(setup.SelectSingleNode("MethodParameters/MaxDeltaG3").InnerText, CultureInfoUS.NumberFormat);
				okDeltaGDifference = double.Parse(setup.SelectSingleNode("MethodParameters/OKDeltaGDifference").InnerText, CultureInfoUS.NumberFormat);
				minDeltaGDifference = double.Parse(setup.SelectSingleNode("MethodParameters/MinDeltaGDifference").InnerText, CultureInfoUS.NumberFormat);
			}
			catch (Exception e)
			{
				throw new Exceptions.NorlaroException("Primer end stability analysis initialization failed.", e);
			}
		}

		public AnalysisStepResult Analyze(Sequence.Primer primer)
		{
			try
			{
				result = new AnalysisStepResult(Type, Name, Description);
				result.ScoreWeight = this.ScoreWeight;

				System.Globalization.NumberFormatInfo usNumberFormat = new System.Globalization.CultureInfo(1033).NumberFormat;

				double penalty = 0;
					// 5' stability.
					int endLen = 5;
					// A primer shorter than five bases is reported as skipped and keeps penalty 0.
					if (primer.Length < endLen)
					{
						AddResult("Stability", "Skipped analysis. Primer too short.", false);
					}
					else
					{
						double endDG = 0.0;
						// minDG starts at 0, so it stays at or below 0 even when every remaining
						// window is positive.
						double minDG = 0.0;
						int meanAdd = 0;
						// Window i is Substring(Length − 5 − i, 5), so i = 0 is the last five
						// bases. For a 20-mer with dG_mean_length 3, windows 0–2 are each divided
						// by 1000 and by 3, then summed. Windows 3–15 feed the minimum.
						for (int i = meanAdd; i <= primer.Length - endLen; i++)
						{
							if (i < this.dG_mean_length)
							{
								endDG += Telvonix.SequenceFramework.Sequence.Thermodynamics.deltaG(primer.ToString().Substring(primer.Length-endLen-i, endLen), 25) / 1000 / dG_mean_length;
							}
							else
							{
								minDG = Math.Min(minDG, Telvonix.SequenceFramework.Sequence.Thermodynamics.deltaG(primer.ToString().Substring(primer.Length-endLen-i, endLen), 25) / 1000);
							}
						}

						string message =
							"5' end delta G: " +
							String.Format(usNumberFormat, "{0:0.00}", minDG) +
							" kcal/mol\nMean 3' end delta G: " +
							String.Format(usNumberFormat, "{0:0.00}", endDG) +
							" kcal/mol\n";

						// The hard limits are checked in this order, and the first one hit sets
						// the full penalty. Only when all of them pass does the gap decide the
						// penalty.
						if (minDG > max_dG_5)
						{
							penalty = 100;
							message += "Delta G at 5' end is too high.";
						}
						else if (endDG < min_dG_3)
						{
							penalty = 100;
							message += "Delta G at 3' end is too low.";
						}
						else if (endDG > max_dG_3)
						{
							penalty = 100;
							message += "Delta G at 3' end is too high.";
						}
						else
						{
							// Now calculate the final penalty.
							double deltaGDiff = endDG - minDG;
							if (deltaGDiff >= okDeltaGDifference)
							{
								penalty = 0;
							}
							else if (deltaGDiff <= minDeltaGDifference)
							{
								penalty = 100;
								message += "Delta G difference between 5' end and 3' end is too small.";
							}
							else
							{
								// The penalty is linear between the thresholds. For example, min
								// 1, ok 3 and a gap of 2 give 100 − 100 × 1 / 2 = 50.
								penalty = 100 - 100 * (deltaGDiff - minDeltaGDifference) / (okDeltaGDifference - minDeltaGDifference);
							}
						}
						if (penalty == 100)
							penalty = 99;		// avoid that this test kills the primer candidate
						AddResult("Stability", message, false);
					}
				result.Penalty = penalty;
				AddWarning(penalty);
				return result;
			}
			catch (Exception e)
			{
				throw new Exceptions.NorlaroException("Primer end stability analysis failed.", e);
			}
		}
	}
}
