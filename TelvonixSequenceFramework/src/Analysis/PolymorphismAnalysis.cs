/*
 * Penalises a sequencing primer by the balance of A and T alleles among the target region's
 * polymorphisms. The penalty is 0 when the counts tie, are both zero, or favour the primer's
 * direction, and 15 otherwise.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Xml;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Sequence;

	public class PolymorphismAnalysis : AnalysisStep
	{
		public PolymorphismAnalysis(XmlNode xmlAnalysis, XmlNode warnings, AssayType assayType) : base (xmlAnalysis, warnings, assayType)
		{
		}
        
        public AnalysisStepResult Analyze (SequencingPrimer sp, Telvonix.SequenceFramework.Sequence.Sequence targetRegion)
		{
			try
			{
				int nrAAlleles = 0;
				int nrTAlleles = 0;
				result = new AnalysisStepResult (Type, Name, Description);
				result.ScoreWeight = ScoreWeight;
				double penalty = 0;

				foreach (Subsequence subseq in targetRegion.Subsequences)
				{
					if (subseq is Polymorphism)
					{
						Polymorphism poly = (Polymorphism)subseq;
						foreach (string allele in poly.Alleles)
						{
							// A SNP allele counts only when it is exactly "A" or "T".
							if (subseq is SNP)
							{
								if (allele == "A")
								{
									++nrAAlleles;
								}
								else if (allele == "T")
								{
									++nrTAlleles;
								}
							}
							else if (subseq is InDel)
							{
								// For an InDel, the number of split pieces minus one counts that
								// letter: "AAT" splits on A into three pieces and adds 2 A. T is
								// counted only when the allele holds no A.
								string[] aParts = allele.Split ('A');
								string[] tParts = allele.Split ('T');
								if (aParts.GetUpperBound (0) > 0)
								{
									nrAAlleles += aParts.GetUpperBound (0);
								}
								else if (tParts.GetUpperBound (0) > 0)
								{
									nrTAlleles += tParts.GetUpperBound (0);
								}
							}
						}
					}
				}

				if (nrTAlleles != nrAAlleles && (nrAAlleles + nrTAlleles) > 0)
				{
					// This is reached only with unequal counts, so a forward primer needs more T
					// and a reverse primer more A to score 0.
					if ((nrTAlleles >= nrAAlleles && !sp.Reverse) || (nrTAlleles < nrAAlleles && sp.Reverse))
					{
						penalty = 0;
					}
					else
					{
						penalty = 15;
					}
				}

				AddWarning (penalty);	// Do this before rounding to get an accurate score compilation
				this.result.Penalty = Math.Round (penalty);
				return this.result;
			}
			catch (Exception ex)
			{
				throw new NorlaroException ("Polymorphism analysis failed.", ex);
			}
		}

	}
}
