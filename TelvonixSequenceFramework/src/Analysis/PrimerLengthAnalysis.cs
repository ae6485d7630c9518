/*
 * Gives a primer penalty 100 when it is shorter than MinPrimerLength and 0 otherwise, then records
 * the result and any warning for that penalty.
 */
using System;
using System.Globalization;
using System.Xml;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis 
{
	/// <summary>
	/// Analysis of primer length.
	/// </summary>
	public class PrimerLengthAnalysis : AnalysisStep
	{
		int minPrimerLength;

		/// <summary>
		/// The threshold is read from the generator settings node, not from xmlAnalysis.
		/// </summary>
		public PrimerLengthAnalysis(XmlNode xmlAnalysis, XmlNode xmlGenerator, XmlNode warnings, AssayType assayType)
			: base(xmlAnalysis, warnings, assayType)
		{
			try
			{
				CultureInfo CultureInfoUS = new CultureInfo(1033);
				this.minPrimerLength = int.Parse(xmlGenerator.SelectSingleNode("MinPrimerLength").InnerText, CultureInfoUS.NumberFormat);
			}
			catch (Exception e)
			{
				throw new NorlaroException("Primer length analysis initialization failed.", e);
			}
		}

		public AnalysisStepResult Analyze(Primer primer)
		{
			try
			{
				result = new AnalysisStepResult(this.Type, this.Name, this.Description);
				result.ScoreWeight = this.ScoreWeight;
				double penalty = 0;
				if (primer.Length < this.minPrimerLength)
				{
					penalty = 100;
				}
				result.Penalty = penalty;
				AddWarning(penalty);
				return result;
			}
			catch (Exception e)
			{
				throw new NorlaroException("Primer length analysis failed.", e);
            }
		}
	}
}
