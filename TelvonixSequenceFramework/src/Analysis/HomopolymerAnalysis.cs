/*
 * Penalizes polymorphisms in a target region by the length of identical-base runs next to them.
 * Analyze calls Penalize, which walks the subsequences between FirstOfTarget and LastOfTarget and
 * keeps the first polymorphism plus the last one found after it. Each kept SNP or InDel is scored
 * with either the AQ helper or the general helper. The largest score, clamped to 0–100, is stored
 * on the sequence and copied into the result. Run lengths come from matching bases in the
 * neighbouring conserved subsequences. LengthComparer orders primers by length and primer pairs by
 * amplicon length.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	//
	// HomopolymerAnalysis penalizes polymorphisms in the target that are adjacent to homopolymer stretches.
	//
	public class HomopolymerAnalysis : AnalysisStep
    {
        /// <summary>
        /// All seven values are read once in the constructor and stay fixed. The discrimination
        /// factors scale a helper score after it has been multiplied by 100, and the initial
        /// penalties are added on top.
        /// </summary>
        private double indelDiscriminationPenaltyFactor;
        private double snpDiscriminationPenaltyFactor;
        private double initialSnpPenalty;
        private double initialIndelPenalty;
        private double peakHeightPenaltyFactor;
        private double outOfPhasePenaltyFactor;
        /// <summary>
        /// In the general SNP calculation, an allele whose run total exceeds this value minus one
        /// makes the helper return its maximum of 1 at once.
        /// </summary>
        private double maxSupportedHomopolymerHeight;

        public HomopolymerAnalysis(
            XmlNode setup, 
            XmlNode warnings,
            AssayType assayType)
            : base(setup, warnings, assayType)
        {
            try
            {
                // The en-US number format makes decimal points parse the same on any machine. A
                // missing node or bad value ends up as a NorlaroException.
                NumberFormatInfo numberFormat = new CultureInfo(1033, false).NumberFormat;

                // The XPath selects the MethodParameters element whose application attribute
                // equals the assay type, so each assay type needs its own block holding all seven
                // values.
                indelDiscriminationPenaltyFactor = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/IndelDiscriminationPenaltyFactor").InnerText, numberFormat);
                snpDiscriminationPenaltyFactor = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/SnpDiscriminationPenaltyFactor").InnerText, numberFormat);
                initialSnpPenalty = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/InitialSnpPenalty").InnerText, numberFormat);
                initialIndelPenalty = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/InitialIndelPenalty").InnerText, numberFormat);
                peakHeightPenaltyFactor = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/PeakHeightPenaltyFactor").InnerText, numberFormat);
                outOfPhasePenaltyFactor = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/OutOfPhasePenaltyFactor").InnerText, numberFormat);
                maxSupportedHomopolymerHeight = Double.Parse(setup.SelectSingleNode("MethodParameters[@application='" + assayType.ToString() + "']"
                    + "/MaxSupportedHomopolymerHeight").InnerText, numberFormat);
            }
            catch (Exception e)
            {
                throw new NorlaroException("Homopolymer analysis initialization failed.", e);
            }
        }       
        
        public AnalysisStepResult Analyze(SequenceToAnalyze s2a)
        {
            try
            {
                result = new AnalysisStepResult(Type, Name, Description);
                result.ScoreWeight = ScoreWeight;

                // Penalize writes s2a.Penalty, which is read back on the following lines, so it
                // must run first.
                Penalize(s2a);

                result.Penalty = s2a.Penalty;

                AddWarning(s2a.Penalty);
                
                return result;
            }
            catch (Exception e)
            {
                throw new NorlaroException("Homopolymer analysis failed.", e);
            }
        }

		public void Penalize(SequenceToAnalyze s2a)
        {
            double errorPenalty = 0;
            ArrayList polymorphisms = new ArrayList();
            
            // If either target marker is absent, nothing is scored and the penalty is zero.
            if (s2a.FirstOfTarget == null || s2a.LastOfTarget == null)
            {
                s2a.Penalty = 0;
                return;
            }

            // Set cursor positions to start of target, or to first subsequence if there is no target
            int firstOfTargetPos = s2a.Subsequences.IndexOf(s2a.FirstOfTarget);
            int lastOfTargetPos = s2a.Subsequences.IndexOf(s2a.LastOfTarget);

            // An index outside the list, such as -1 when a marker is not found among the
            // subsequences, falls back to the first or the last subsequence.
            firstOfTargetPos = (firstOfTargetPos >= 0 && firstOfTargetPos < s2a.Subsequences.Count) ? firstOfTargetPos : 0;
            lastOfTargetPos = (lastOfTargetPos >= 0 && lastOfTargetPos < s2a.Subsequences.Count) ? lastOfTargetPos : s2a.Subsequences.Count - 1;

            Subsequence subseq;
            bool hasPolymorphism = false;
            for (int i = firstOfTargetPos; i <= lastOfTargetPos; i++)
            {
                subseq = (Subsequence)s2a.Subsequences[i];
                
                if (subseq is Polymorphism)
                {
                    // At most two polymorphisms are kept: the first found and the latest found
                    // after it. For polymorphisms A, B and C the list ends as A, C.
                    if (!hasPolymorphism)
                    {
                        polymorphisms.Add(subseq);
                        hasPolymorphism = true;
                    }
                    else
                    {
                        if (polymorphisms.Count == 2)
                            polymorphisms.RemoveAt(1);
                        
                        polymorphisms.Add(subseq);
                    }
                }
            }            

            double maxPenalty = 0;
            foreach (Polymorphism polymorphism in polymorphisms)
            {
                if (polymorphism is SNP)
                {
                    // For AQ the SNP score is left uncapped until the final clamp. Example:
                    // initialSnpPenalty 10, a run total of 8 and factor 1 give 10 + 0.8·100·1 =
                    // 90.
                    if (assayType == AssayType.AQ)
                        errorPenalty = initialSnpPenalty + CalculateHomopolymerAQ((SNP)polymorphism) * 100 * snpDiscriminationPenaltyFactor;
                    else
                    {
                        errorPenalty = initialSnpPenalty + CalculateHomopolymer((SNP)polymorphism) * 100 * snpDiscriminationPenaltyFactor;
                        // Outside AQ, a SNP score of 100 or more is held at 99, so SNPs alone stay
                        // below the final upper bound.
                        errorPenalty = (errorPenalty >= 100) ? 99 : errorPenalty;
                    }
                }
                else if (polymorphism is InDel)
                {
                    // InDel scores are not capped at 99 for either assay type; only the final
                    // clamp to 100 limits them.
                    if (assayType == AssayType.AQ)
                        errorPenalty = initialIndelPenalty + CalculateHomopolymerAQ((InDel)polymorphism) * 100 * indelDiscriminationPenaltyFactor;
                    else
                        errorPenalty = initialIndelPenalty + CalculateHomopolymer((InDel)polymorphism) * 100 * indelDiscriminationPenaltyFactor;
                }

                maxPenalty = (errorPenalty > maxPenalty) ? errorPenalty : maxPenalty;
            }

            // Final clamp to the 0–100 range; with no kept polymorphisms maxPenalty stays 0.
            s2a.Penalty = (maxPenalty < 0) ? 0 : maxPenalty > 100 ? 100 : maxPenalty;  
        }

        /// <summary>
        /// Looks up each allele's first character in the neighbouring runs and returns a tenth of
        /// the largest run total; runs of 3 before and 2 after give 0.5.
        /// </summary>
        private double CalculateHomopolymerAQ(SNP snp)
        {
            double maxPenalty = 0;

            for (int i = 0; i < snp.Alleles.Count; i++)
            {
                char targetBase = snp.Alleles[i].ToString()[0];
                double precedingPeakHeight = CalculatePrecedingPeakHeight(targetBase, snp.PreviousSubsequence);
                double succeedingPeakHeight = CalculateSucceedingPeakHeight(targetBase, snp.NextSubsequence);
                double totalPeakHeight = precedingPeakHeight + succeedingPeakHeight;
                double allelePenalty = totalPeakHeight * 0.1;
                
                maxPenalty = Math.Max(maxPenalty, allelePenalty);
            }

            return maxPenalty;
        }

        /// <summary>
        /// Returns the root-mean-square over alleles of a per-allele value that is 0 when no
        /// neighbouring base matches the allele and grows toward 1 as the runs lengthen.
        /// </summary>
        private double CalculateHomopolymer(SNP snp)
        {
            double penaltyImpact = 0;
            double result = 0;

            for (int i = 0; i < snp.Alleles.Count; i++)
            {
                char targetBase = snp.Alleles[i].ToString()[0];
                double precedingPeakHeight = CalculatePrecedingPeakHeight(targetBase, snp.PreviousSubsequence);
                double succeedingPeakHeight = CalculateSucceedingPeakHeight(targetBase, snp.NextSubsequence);
                double totalPeakHeight = precedingPeakHeight + succeedingPeakHeight;

                // Run totals are whole numbers, so with a maximum of 5 a total of 5 returns 1
                // immediately while a total of 4 is scored normally.
                if (totalPeakHeight > (maxSupportedHomopolymerHeight - 1))
                    return 1;

                double factor = 1;
                // A run found only after the SNP, with none before it, uses
                // outOfPhasePenaltyFactor in place of 1.
                if (precedingPeakHeight == 0 && succeedingPeakHeight > 0)
                    factor = outOfPhasePenaltyFactor;
                
                // Both heights are stretched by 1 + (total − 1)·peakHeightPenaltyFactor, so with a
                // positive factor longer runs grow faster than linearly.
                precedingPeakHeight = precedingPeakHeight * (1 + (totalPeakHeight - 1)*peakHeightPenaltyFactor);
                succeedingPeakHeight = succeedingPeakHeight * (1 + (totalPeakHeight - 1) * peakHeightPenaltyFactor);

                // Example with factor 1 and peakHeightPenaltyFactor 0: heights 2 and 1 give
                // 2·(3.5/4 − 0.5) = 0.75.
                result = 2 * (((precedingPeakHeight + 0.5 + succeedingPeakHeight)/(precedingPeakHeight + succeedingPeakHeight + 1)) - 0.5) * factor;
                penaltyImpact += Math.Pow(result, 2);
            }

            // Takes the mean of the squares, then its root; alleles scoring 0.75 and 0 give
            // sqrt(0.5625/2) ≈ 0.53.
            penaltyImpact = penaltyImpact / snp.Alleles.Count;

            return Math.Sqrt(penaltyImpact);
        }

        /// <summary>
        /// Scores alleles from index 1 on, so allele 0 is skipped. numberOfBases is one plus the
        /// number of base changes, so AAG gives 2.
        /// </summary>
        private double CalculateHomopolymerAQ(InDel indel)
        {
            double maxPenalty = 0;

            for (int i=1;i<indel.Alleles.Count;i++)
            {
                string allele = indel.Alleles[i].ToString();
                int numberOfBases = 1;

                if (allele.Length > 1)
                {
                    for (int j = 0; j < allele.Length-1; j++)
                    {
                        char nucl = allele[j];
                        char nextNucl = allele[j + 1];
                        if (nucl != nextNucl)
                            numberOfBases++;
                    }
                }

                double allelePenalty;
                double precedingPeakHeight = CalculatePrecedingPeakHeight(allele[0], indel.PreviousSubsequence);
                double succeedingPeakHeight = CalculateSucceedingPeakHeight(allele[allele.Length-1], indel.NextSubsequence);

                // A single-base allele such as AAA adds both neighbouring runs; a mixed allele
                // uses only the longer run. Either result is scaled by 0.1.
                if (numberOfBases == 1)
                    allelePenalty = (precedingPeakHeight + succeedingPeakHeight) * 0.1;
                else
                    allelePenalty = Math.Max(succeedingPeakHeight, precedingPeakHeight) * 0.1;

                maxPenalty = Math.Max(maxPenalty, allelePenalty);
            }

            return maxPenalty;
        }

        /// <summary>
        /// Uses the same allele loop as the AQ variant but combines per-allele values as a
        /// root-mean-square over alleles from index 1, hence the divisor Alleles.Count − 1.
        /// </summary>
        private double CalculateHomopolymer(InDel indel)
        {
            double penaltyImpact = 0;
            double result = 0;

            for (int i = 1; i < indel.Alleles.Count; i++)
            {
                string allele = indel.Alleles[i].ToString();
                int numberOfBases = 1;

                if (allele.Length > 1)
                {
                    for (int j = 0; j < allele.Length - 1; j++)
                    {
                        char nucl = allele[j];
                        char nextNucl = allele[j + 1];
                        if (nucl != nextNucl)
                            numberOfBases++;
                    }
                }

                char base1 = allele[0];
                double precedingPeakHeight = CalculatePrecedingPeakHeight(base1, indel.PreviousSubsequence);

                char base2 = allele[allele.Length - 1];
                double succeedingPeakHeight = CalculateSucceedingPeakHeight(base2, indel.NextSubsequence);

                // Example for allele AA with a run of 1 before and 0 after: total 3, optimum 2,
                // result 2·(2/3 − 0.5) ≈ 0.33.
                if (numberOfBases == 1)
                {
                    double totalPeakHeight = precedingPeakHeight + allele.Length + succeedingPeakHeight;
                    double optimumPeakHeight = precedingPeakHeight + (allele.Length / 2.0) + succeedingPeakHeight;
                    result = 2 * ((optimumPeakHeight / totalPeakHeight) - 0.5);
                }
                else
                {
                    // For a mixed allele, counts the leading run of base1 and then the trailing
                    // run of base2. Both loops stop because the allele holds at least two distinct
                    // bases; for AAG, consecEqual1 is 2 and consecEqual2 is 1.
                    int consecEqual1 = 1;
                    while (allele[consecEqual1] == base1)
                        consecEqual1++;

                    double result1 = 2 * ((precedingPeakHeight + (consecEqual1 / 2.0)) / (precedingPeakHeight + consecEqual1) - 0.5);

                    int consecEqual2 = 1;
                    while (allele[allele.Length - consecEqual2 - 1] == base2)
                        consecEqual2++;

                    double result2 = 2 * (((succeedingPeakHeight) + (consecEqual2 / 2.0)) / (succeedingPeakHeight + consecEqual2) - 0.5);

                    // The scores for the two ends are combined as a root-mean-square.
                    result = Math.Sqrt(0.5 * (Math.Pow(result1, 2) + Math.Pow(result2, 2)));
                }
                penaltyImpact += Math.Pow(result, 2);
            }

            penaltyImpact = penaltyImpact / (indel.Alleles.Count - 1);

            return Math.Sqrt(penaltyImpact);
        }

        /// <summary>
        /// Counts the leading characters of the preceding subsequence's ReverseSequence that equal
        /// the given base. A neighbour that is not a ConservedSequence gives 0.
        /// </summary>
        private int CalculatePrecedingPeakHeight(char precedingBase, Subsequence precedingSubseq)
        {
            int consecEqual = 0;

            if (precedingSubseq is ConservedSequence)
            {
                string precedingSequence = precedingSubseq.ReverseSequence;

                while (consecEqual < precedingSequence.Length && precedingSequence[consecEqual] == precedingBase)
                    consecEqual++;
            }
            return consecEqual;
        }

        /// <summary>
        /// Counts identical bases from the start of the following conserved subsequence; 'GGAT'
        /// with base G gives 2, and any other neighbour type gives 0.
        /// </summary>
        private int CalculateSucceedingPeakHeight(char succeedingBase, Subsequence succeedingSubseq)
        {
            int consecEqual = 0;
            if (succeedingSubseq is ConservedSequence)
            {
                string succeedingSequence = succeedingSubseq.ToString();

                while (consecEqual < succeedingSequence.Length && succeedingSequence[consecEqual] == succeedingBase)
                    consecEqual++;
            }
            return consecEqual;
        }
    }

    /// <summary>
    /// Orders in ascending length; mismatched or other object types compare as equal (0).
    /// </summary>
    public class LengthComparer : IComparer
    {
        public LengthComparer()
        { }

        public int Compare(object p1, object p2)
        {
            if ((p1 is PCRPrimerPair) && (p2 is PCRPrimerPair))
                return Compare((PCRPrimerPair)p1, (PCRPrimerPair)p2);
            
            if ((p1 is Primer) && (p2 is Primer))
                return Compare((Primer)p1, (Primer)p2);
            

            return 0;
        }
        
        public int Compare(PCRPrimerPair p1, PCRPrimerPair p2)
        {
            // Both amplicons are built from the first pair's forward-primer template, so the
            // second pair's amplicon is also taken from that template.
            Template template = p1.ForwardPrimer.Template;
            return template.PCRAmplicon(p1.ForwardPrimer, p1.ReversePrimer).Length - template.PCRAmplicon(p2.ForwardPrimer, p2.ReversePrimer).Length;
        }

        public int Compare(Primer p1, Primer p2)
        {
            return p1.Length - p2.Length;
        }
    }
}
