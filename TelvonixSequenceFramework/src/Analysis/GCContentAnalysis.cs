/*
 * Penalizes a PCR primer pair by the spread of GC content across its forward primer, reverse
 * primer and amplicon. The constructor reads the maximum allowed difference and a plateau value
 * from the setup's MethodParameters. Any missing node or parse failure there is wrapped in a
 * NorlaroException. Analyze takes the largest of the three GC values minus the smallest and hands
 * that difference to the injected penalty function. The resulting penalty is stored on the result
 * and passed to AddWarning.
 */
using System;
using System.Xml;
using System.Globalization;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
    public class GCContentAnalysis : AnalysisStep
    {
        private double maxDiffGC;
        private double diffGCPlateau;

        /// <summary>
        /// Supplied by the caller; the shape of the penalty curve is defined entirely by this
        /// object, not by this class.
        /// </summary>
        private IPenaltyFunction penaltyFunction;

        public GCContentAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType, IPenaltyFunction penaltyfunc)
            : base(setup, warnings, assayType)
        {
            try
            {
                penaltyFunction = penaltyfunc;

                // Locale 1033 (en-US) makes decimal points in the setup parse the same way
                // regardless of the machine's culture.
                CultureInfo myCulture = new CultureInfo(1033);
                
                maxDiffGC = Double.Parse(setup.SelectSingleNode("MethodParameters/MaxGCDifference").InnerText, myCulture.NumberFormat);
                diffGCPlateau = Double.Parse(setup.SelectSingleNode("MethodParameters/DiffGCPlateau").InnerText, myCulture.NumberFormat);

            }
            catch (Exception e)
            {
                throw new NorlaroException("GC content analysis initialization failed.", e);
            }
        }

        public AnalysisStepResult Analyze(PCRPrimerPair primerPair)
        {
            try
            {
                result = new AnalysisStepResult(Type, Name, Description);
                result.ScoreWeight = ScoreWeight;

                double minValue, maxValue;

                // Example: forward 50, reverse 60 and amplicon 45 give a minimum of 45, a maximum
                // of 60 and a diffGC of 15.
                minValue = Math.Min(
                    Math.Min(primerPair.ForwardPrimer.GCContent, primerPair.ReversePrimer.GCContent),
                    primerPair.Amplicon.GCContent
                    );

                maxValue = Math.Max(
                    Math.Max(primerPair.ForwardPrimer.GCContent, primerPair.ReversePrimer.GCContent),
                    primerPair.Amplicon.GCContent
                    );

                // Calculate the GC content max diff error value
                double diffGC = maxValue - minValue;
                // The plateau is clipped so it never exceeds maxDiffGC; a plateau of 12 with a
                // maximum of 10 is passed as 10. The lower bounds 0 and 0 and the upper bound 99
                // are fixed here.
                double penaltyDiffGC = penaltyFunction.CalculatePenalty(
                    diffGC,
                    0,
                    maxDiffGC,
                    (diffGCPlateau <= maxDiffGC) ? diffGCPlateau : maxDiffGC,
                    0,
                    99);

                result.Penalty = penaltyDiffGC;

                AddWarning(penaltyDiffGC);
                return result;
            }
            catch (Exception e)
            {
                throw new NorlaroException("GC content analysis failed.", e);
            }
        }
    }
}
