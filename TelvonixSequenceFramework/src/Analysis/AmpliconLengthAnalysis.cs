/*
 * Scores a PCR primer pair by the length of its amplicon. The constructor reads the minimum,
 * optimal and maximum lengths once from the general settings node. Each Analyze call builds a
 * fresh result that carries the step's score weight, asks the injected penalty function for a
 * penalty, and records that penalty with its warning. A failure in either phase is rethrown,
 * wrapped with a message naming the step.
 */
using System;
using System.Xml;
using System.Globalization;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Penalizes the amplicon length of a pair against Min/Optimal/MaxAmpliconLength of the
	/// general settings.
	/// </summary>
	public class AmpliconLengthAnalysis : AnalysisStep
	{
		private int minAmpliconLength;
		private int optimalAmpliconLength;
		private int maxAmpliconLength;

		IPenaltyFunction penaltyFunction;

		public AmpliconLengthAnalysis(XmlNode xml, XmlNode general, XmlNode warnings, AssayType assayType, IPenaltyFunction penaltyfunc) : base(xml, warnings, assayType)
		{
			try
			{
				penaltyFunction = penaltyfunc;

				// The second argument false ignores user overrides of the culture, so the lengths
				// parse the same way on every machine.
				CultureInfo cult = new CultureInfo("en-US", false);

				minAmpliconLength = int.Parse(general.SelectSingleNode("MinAmpliconLength").InnerText, cult.NumberFormat);
				optimalAmpliconLength = int.Parse(general.SelectSingleNode("OptimalAmpliconLength").InnerText, cult.NumberFormat);
				maxAmpliconLength = int.Parse(general.SelectSingleNode("MaxAmpliconLength").InnerText, cult.NumberFormat);
			}
			catch(Exception ex)
			{
				throw new NorlaroException("Amplicon length analysis initialization failed.", ex);
			}
		}

		public AnalysisStepResult Analyze(PCRPrimerPair pair)
		{
			try
			{
				result = new AnalysisStepResult(Type, Name, Description);
				result.ScoreWeight = ScoreWeight;

				// The penalty function takes the bounds in the order min, max, optimal, which is
				// not the order the fields are declared in.
				double penalty = penaltyFunction.CalculatePenalty(pair.Amplicon.Length, minAmpliconLength, maxAmpliconLength, optimalAmpliconLength);

				result.Penalty = penalty;
				AddWarning(penalty);
				return result;
			}
			catch(Exception ex)
			{
				throw new NorlaroException("Amplicon length analysis failed.", ex);
			}
		}
	}
}
