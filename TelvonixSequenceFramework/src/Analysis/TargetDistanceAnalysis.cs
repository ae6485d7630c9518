using System;
using System.Globalization;
using System.Xml;

using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Represents an analysis to find the distance between the target (SNP) location and the sequencing primer.
	/// </summary>
	public class TargetDistanceAnalysis : AnalysisStep
	{
		/// <summary>
		/// maxDistance is the maximum distance between the SNP and the sequencing primer.
		/// </summary>
		private double maxDistance;


		/// <summary>
		/// minDistance is the minimum distance between the SNP and the sequencing primer.
		/// </summary>
		private double minDistance;


		/// <summary>
		/// Initializes an analysis.
		/// </summary>
		/// <param name="xmlAnalysis">XML setup of the analysis (weight).</param>
		/// <param name="xmlGenerator">XML setup of the generator (sequencing primer weights and parameters).</param>
		/// <param name="warnings">XML definition of warnings.</param>
		public TargetDistanceAnalysis (XmlNode xmlAnalysis, XmlNode xmlGenerator, XmlNode warnings, AssayType assayType) :
		base (xmlAnalysis, warnings, assayType)
		{
			try
			{
				CultureInfo provider = new CultureInfo ("en-US");
				// Parsed with int.Parse under en-US, so a value with a fraction throws. A missing
				// node also throws, and both are wrapped in NorlaroException.
				maxDistance = int.Parse (xmlGenerator.SelectSingleNode ("MaxDistance").InnerText,
											provider.NumberFormat);
				minDistance = int.Parse (xmlGenerator.SelectSingleNode ("MinDistance").InnerText,
											provider.NumberFormat);
			}
			catch(Exception ex)
			{
				throw new NorlaroException ("Target distance analysis initialization failed.", ex);
			}
		}


		/// <summary>
		/// Analyzes the input primer to find the distance between the SNP and the sequencing primer.
		/// </summary>
		/// <remarks>Discourages primers too close to the target but not within the required distance.</remarks>
		/// <param name="primer">Primer to be analyzed.</param>
		/// <param name="TargetStart">The SNP position ini the sequence.</param>
		/// <param name="TargetLength">Length of the SNP motif.</param>
		/// <returns>Primer analysis result.</returns>
		public AnalysisStepResult Analyze (SequencingPrimer primer, int TargetStart, int TargetLength)
		{
			try
			{
				result = new AnalysisStepResult (Type, Name, Description);
				result.ScoreWeight = ScoreWeight;

				CultureInfo provider = new CultureInfo ("en-US");

				// The priming position is converted to allele-specific coordinates before the
				// distance is taken.
				int primingPosition = primer.Template.AlleleSpecificPosition (primer.PrimingPosition);

				int dist;
				// Forward: bases between the priming position and the target, e.g. target 50,
				// priming 40 gives 9. Reverse: priming 60, target 50, length 1 gives 9.
				if(!primer.Reverse)
					dist = TargetStart - primingPosition -1;
				else
					dist = primingPosition - TargetStart - TargetLength;

				double penalty = 0;
				// Both bounds are inclusive. Outside them the penalty is the full 100, with no
				// grading.
				if(dist > maxDistance || dist < minDistance)
				{
					penalty = 100;
					AddWarning (penalty);
				}

				result.Penalty = penalty;

				return result;
			}
			catch(Exception ex)
			{
				throw new NorlaroException ("Target distance analysis failed.", ex);
			}
		}
	}
}
