/*
 * Computes a primer's melting temperature with one of three formulas chosen in the XML setup,
 * stores it on the primer and scores it against a temperature window through the supplied penalty
 * function. The constructor parses the concentrations and the window once and precomputes the
 * concentration-dependent constants, so Analyze only applies the selected formula. The public Tm_
 * methods return bare values, while the private wrappers also record a formatted result entry.
 * Analyze writes Primer.MeltingTemperature, which the Tm difference analysis reads for both
 * primers of a pair, so this step has to run on each primer first.
 */
using System;
using System.Xml;
using System.Globalization; 

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
    public class MeltingTemperatureAnalysis : AnalysisStep 
    {
        private const double INITIATION_FACTOR = -15.1;
        private const double ABSOLUTE_ZERO = -273.15;

        private double saltConc;
        private double primerConc;
        Telvonix.SequenceFramework.Sequence.MeltingTemperatureMethod algorithm;

        double optTemp;
        double minTemp;
        double maxTemp;

        private IPenaltyFunction penaltyFunction;

        /// <summary>
        /// Precomputed from the constructor's concentrations, so each Analyze call only adds the
        /// sequence-dependent sums.
        /// </summary>
        private double nnPrimerConcFactor;
        private double nnSaltConcFactor;
        private double gcSaltConcFactor;

        /// <summary>
        /// Any missing node or unparsable number in the setup is rethrown as a NorlaroException, so a
        /// bad setup fails at construction, not during analysis.
        /// </summary>
        public MeltingTemperatureAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType, IPenaltyFunction penaltyfunc) : base(setup, warnings, assayType)
        {
            try
            {
                penaltyFunction = penaltyfunc;

                // Parsing with the en-US number format makes '.' the decimal separator whatever
                // the machine's culture, so the same setup file reads the same everywhere.
                CultureInfo cult = new CultureInfo("en-US", false);

                saltConc = double.Parse(setup.SelectSingleNode("MethodParameters/SaltConcentration").InnerText, cult.NumberFormat);
                primerConc = double.Parse(setup.SelectSingleNode("MethodParameters/PrimerConcentration").InnerText, cult.NumberFormat);

                minTemp = double.Parse(setup.SelectSingleNode("MethodParameters/MinimumTemperature").InnerText, cult.NumberFormat);

                //Calculate the Nearest Neighbor constants
                nnPrimerConcFactor = INITIATION_FACTOR  + 1.987 * Math.Log(primerConc / 1000000.0);
                // With primerConc 250 the primer term is -15.1 + 1.987·ln(0.00025) ≈ -31.58. With
                // saltConc 50 this salt term is -273.15 + 16.6·log10(0.05) ≈ -294.75, and the GC
                // term below is 81.5 - 21.6 ≈ 59.9. A zero concentration yields negative infinity
                // rather than an exception, so the catch below does not see it.
                nnSaltConcFactor   = ABSOLUTE_ZERO + 16.6 * Math.Log10(saltConc / 1000.0);

                //Calculate the GC-content constant
                gcSaltConcFactor = 81.5 + 16.6 * Math.Log10(saltConc / 1000.0);

                // The setup must give either an OptimumTemperature or a MaximumTemperature
                // element. Whichever is given, the other is derived so that the optimum sits
                // midway between minimum and maximum.
                if (setup.SelectSingleNode("MethodParameters/OptimumTemperature") != null)
                {
                    // Use and old style xml setup file with optimum and max temperatures.
                    optTemp = double.Parse(setup.SelectSingleNode("MethodParameters/OptimumTemperature").InnerText, cult.NumberFormat);
                    // Example: minimum 55 and optimum 60 give maximum 65.
                    maxTemp = minTemp + (optTemp-minTemp)*2.0;
                }
                else
                {
                    // Example: minimum 55 and maximum 65 give optimum 60. If neither optimum nor
                    // maximum is present, SelectSingleNode returns null, and the resulting
                    // exception is wrapped by the catch below.
                    maxTemp = double.Parse(setup.SelectSingleNode("MethodParameters/MaximumTemperature").InnerText, cult.NumberFormat);
                    optTemp =  0.5*(maxTemp + minTemp);
                }

                // If in XML there is a specific 'OptTemperaturePlateau' element then overwrite the plateau in the penalty function!
                // (this is to enable an easy to go back to the previous version)
                if (setup.SelectSingleNode("MethodParameters/OptTemperaturePlateau") != null)
                {
                    // This sets the plateau on the penalty function object passed in, so anything
                    // else holding the same instance sees the new plateau too.
                    penaltyFunction.Plateau = double.Parse(setup.SelectSingleNode("MethodParameters/OptTemperaturePlateau").InnerText, cult.NumberFormat);
                }
                

                string algorithmName  = setup.SelectSingleNode("MethodParameters/Algorithm/Selected").InnerText;
                // The setup name is matched case-sensitively against the enum names, and any other
                // name fails construction.
                if (algorithmName.Equals(MeltingTemperatureMethod.NearestNeighbor.ToString()) || algorithmName.Equals("NearestNeighbor")) 
                    algorithm = MeltingTemperatureMethod.NearestNeighbor;
                else if (algorithmName.Equals(MeltingTemperatureMethod.GCContent.ToString())) 
                    algorithm = MeltingTemperatureMethod.GCContent;
                else if (algorithmName.Equals(MeltingTemperatureMethod.ATx2_GCx4.ToString())) 
                    algorithm = MeltingTemperatureMethod.ATx2_GCx4;
                else 
                    throw new NorlaroException("MeltingTemperatureAnalysis: Unknown Algorithm: " + algorithmName);
            }
            catch(Exception ex)
            {
                throw new NorlaroException("Melting temperature analysis initialization failed.", ex);
            }
        }


        /// <summary>
        /// Analyses the given primer sequence and produce an analysis step result containing step type, step name,
        /// step description, analysis result list, warnings and penalty.
        /// </summary>
        /// <param name="primer"> a Primer containing the sequence of the primer.</param>
        /// <returns> a AnalysisStepResult containing the analysis result values.</returns>
        public AnalysisStepResult Analyze(Primer primer)
        {
            try
            {
                result = new AnalysisStepResult(Type, Name, Description);
                result.ScoreWeight = ScoreWeight;

                double Tm = 0.0;

                switch (algorithm)
                {
                    case MeltingTemperatureMethod.NearestNeighbor:
                        AddResult("Algorithm", algorithm.ToString(), false);
                        Tm = NearestNeighborTm(primer);
                        break;
                    case MeltingTemperatureMethod.GCContent:
                        AddResult("Algorithm", algorithm.ToString(), false);
                        Tm = GCContent(primer);
                        break;
                    case MeltingTemperatureMethod.ATx2_GCx4:
                        AddResult("Algorithm", algorithm.ToString(), false);
                        Tm = ATx2_GCx4(primer);
                        break;
                    // Reachable only if the public MeltingTemperatureMethod setter assigned a
                    // value other than the three handled cases.
                    default: 
                        AddResult("Error", "Unknown Algorithm", true);
                        throw new NorlaroException("MeltingTemperatureAnalysis: Unknown Algorithm: " + algorithm);
                }

                primer.MeltingTemperature = Tm;
                primer.MeltingTemperatureMethod = algorithm;

                // The penalty depends only on where Tm falls relative to the minimum, maximum and
                // optimum fixed in the constructor.
                double penalty = penaltyFunction.CalculatePenalty(Tm, minTemp, maxTemp, optTemp);

                result.Penalty = penalty;
                AddWarning(penalty);
                return result;
            }
            catch(Exception ex)
            {
                throw new NorlaroException("Melting temperature analysis failed.", ex);
            }
        }

        /// <summary>
        /// Setting this changes the formula used by later Analyze calls without repeating the
        /// constructor's name check.
        /// </summary>
        public Telvonix.SequenceFramework.Sequence.MeltingTemperatureMethod MeltingTemperatureMethod
        {
            get {return algorithm;}
            set {algorithm = value;}
        }

        
        /// <summary>
        /// Divides the sequence's enthalpy by its entropy plus the precomputed primer term, then
        /// adds the salt term. Only the two thermodynamic sums vary from call to call.
        /// </summary>
        public double Tm_NearestNeighbor(Primer primer)
        {
            string seq = primer.ToString();

            double dH = Thermodynamics.deltaH(seq);
            double dS = Thermodynamics.deltaS(seq);

            double Tm = dH/(dS + nnPrimerConcFactor) + nnSaltConcFactor;
                        
            return Tm;
        }

        public double Tm_GCContent(Primer primer)
        {
            double gcCount = 0.0;

            // Count the GCs in the primer.

            string seq = primer.ToString();
            // An empty primer returns 0 before the division by its length.
            if (primer.Length == 0)
                return 0.0;

            // Only uppercase C and G are counted. Lowercase or other symbols count as non-GC but
            // still add to the length in the formula below.
            foreach (char symbol in seq)
            {
                switch (symbol) 
                {
                    case 'C': 
                    case 'G': 
                        gcCount++;
                        break;
                }

            }
            // Calculate the melting temperature.
            double Tm = gcSaltConcFactor + (41.0 * gcCount - 500.0) / (double)primer.Length;

            // Example: a 20-mer with 10 G/C at salt 50 gives 59.9 + (410 - 500)/20 = 55.4.
            return Tm;
        }

        /// <summary>
        /// Adds 4 per uppercase G or C and 2 per uppercase A or T, while any other character adds
        /// nothing. A 20-mer with 10 GC and 10 AT gives 60, and an empty string gives 0.
        /// </summary>
        public double Tm_ATx2_GCx4(string primer)
        {
            double Tm = 0.0;

            for (int i=0; i<primer.Length; i++)
            {
                switch (primer[i]) 
                {
                    case 'C': 
                    case 'G': 
                        Tm += 4.0;
                        break;
                    case 'A':
                    case 'T':
                        Tm += 2.0;
                        break;
                }
            }
            return Tm;
        }

        

        /// <summary>
        /// Each private wrapper computes Tm with its public counterpart and also records it as a
        /// one-decimal 'Tm, °C' entry. Recording that entry is the only difference from calling the
        /// public method directly.
        /// </summary>
        private double NearestNeighborTm(Primer primer)
        {
            double Tm1 = Tm_NearestNeighbor(primer);

            NumberFormatInfo format = (new CultureInfo("en-US", false)).NumberFormat;
            format.CurrencyDecimalSeparator = ".";

            AddResult("Tm, °C", Tm1.ToString("0.0", format), true);
            return Tm1;
        }

        private double GCContent(Primer primer)
        {
            double Tm = Tm_GCContent(primer);

            NumberFormatInfo format = (new CultureInfo("en-US", false)).NumberFormat;
            format.CurrencyDecimalSeparator = ".";

            AddResult("Tm, °C", Tm.ToString("0.0", format), true);
            return Tm;
        }

        private double ATx2_GCx4(Primer primer)
        {
            double Tm = Tm_ATx2_GCx4(primer.ToString());

            NumberFormatInfo format = (new CultureInfo("en-US", false)).NumberFormat;
            format.CurrencyDecimalSeparator = ".";

            AddResult("Tm, °C", Tm.ToString("0.0", format), true);
            return Tm;
        }
    }
}
