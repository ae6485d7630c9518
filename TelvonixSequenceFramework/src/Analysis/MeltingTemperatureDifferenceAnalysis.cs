using System;
using System.Xml;
using System.Globalization;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Penalizes the absolute Tm gap between the forward and reverse primers of a pair.
	/// </summary>
	public class MeltingTemperatureDifferenceAnalysis : AnalysisStep
	{
		private double allowedTmDifference;
        private double tmDifferencePlateau;

        IPenaltyFunction penaltyFunction;

		public MeltingTemperatureDifferenceAnalysis(XmlNode xml, XmlNode warnings, AssayType assayType, IPenaltyFunction penaltyfunc) : base(xml, warnings, assayType)
		{
            try
            {
                penaltyFunction = penaltyfunc;

                CultureInfo cult = new CultureInfo("en-US", false);

                allowedTmDifference = double.Parse(xml.SelectSingleNode("MethodParameters/MaxAllowedTmDifference").InnerText, cult.NumberFormat);
                tmDifferencePlateau = double.Parse(xml.SelectSingleNode("MethodParameters/TmDifferencePlateau").InnerText, cult.NumberFormat);
            }
            catch(Exception ex)
            {
                throw new NorlaroException("Melting temperature difference analysis initialization failed.", ex);
            }
		}

		/// <summary>
		/// Analyses the given primer pair and return the penalty for a difference in Tm between the two primers.
		/// </summary>
		/// <param name="pair"> the PCR primer pair whose forward and reverse primers are compared. </param>
		/// <returns> a AnalysisStepResult containing the analysis result values for the difference in Tm between the primers of the pair.</returns>
		public AnalysisStepResult Analyze(PCRPrimerPair pair)
		{
			try
			{
                result = new AnalysisStepResult(Type, Name, Description);
                result.ScoreWeight = ScoreWeight;

				// Both primers must already have MeltingTemperature set by the melting temperature
				// step.
				double difference = Math.Abs(pair.ForwardPrimer.MeltingTemperature - pair.ReversePrimer.MeltingTemperature);
                
                // The gap is scored over 0 to the allowed maximum. The plateau is capped at that
                // maximum so the optimum never lies outside the window.
                double penalty = penaltyFunction.CalculatePenalty(difference, 0, allowedTmDifference, tmDifferencePlateau <= allowedTmDifference ? tmDifferencePlateau : allowedTmDifference);
                
                result.Penalty = penalty;
				AddWarning(penalty);
				return result;
			}
			catch(Exception ex)
			{
				throw new NorlaroException("Melting temperature difference analysis failed.", ex);
			}
		}
	}
}
