/*
 * Keeps PCR primer design settings as an XML tree and exposes them as typed properties. Setting
 * Xml parses the text into a new XmlDocument and caches three sections under the PCRPrimerDesign
 * root. The length, SNP and melting-temperature properties read and write inner text of nodes in
 * the GeneralSettings section, so their writes show up in the Xml getter's output. Setting
 * TmAlgorithm also raises TmAlgorithmChanged.
 */
using System;
using System.Xml;
using System.Globalization;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace FrameworkAssayDesign
{
    public class CPCRPrimerDesign
	{
        /// <summary>
        /// Raised on every TmAlgorithm set, even when the stored method does not change, carrying
        /// the method actually stored.
        /// </summary>
        public event TmEventHandler TmAlgorithmChanged;

        private XmlNode pcrPrimerDesign;
        private XmlNode primerCandidateGenerator;
        private XmlNode pcrPrimerAnalysis;
        private XmlNode pcrPrimerPairAnalysis;

		#region Constructor
        public CPCRPrimerDesign(XmlNode defaultParam)
        {
            try
            {
                // The Xml setter below replaces this with the root of a parsed copy, so the
                // caller's node is not edited afterwards.
                this.pcrPrimerDesign = defaultParam;
                this.Xml = defaultParam.OuterXml;
            }
            catch (Exception e)
            {
                // Errors from the Xml setter are already NorlaroExceptions; this wraps them a
                // second time, and also covers a null defaultParam.
                throw new NorlaroException("Malformed Xml for PCR primer settings", e);
            }
        }
		#endregion
		
		#region Properties
        public string Xml
        {
            get
            {
                return pcrPrimerDesign.OuterXml;
            }
            set
            {
                try
                {
                    // Read the XML
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the text are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(value);
                    this.pcrPrimerDesign = xmlDoc.DocumentElement;

                    // The paths are relative to the document, so the root must be named
                    // PCRPrimerDesign. A missing section throws after earlier fields were already
                    // reassigned, so a failed set can leave the object pointing partly at the new
                    // tree.
                    this.PrimerCandidateGenerator= xmlDoc.SelectSingleNode("PCRPrimerDesign/GeneralSettings");
                    if (this.PrimerCandidateGenerator == null)
                    {
                        // The empty-message exception only jumps to the catch below, which rewraps
                        // it with a descriptive message.
                        throw new NorlaroException(string.Empty, new Exception());
                    }

                    this.PCRPrimerAnalysis = xmlDoc.SelectSingleNode("PCRPrimerDesign/PCRPrimerAnalysis");
                    if (this.PCRPrimerAnalysis == null)
                    {
                        throw new NorlaroException(string.Empty, new Exception());
                    }

                    this.PCRPrimerPairAnalysis = xmlDoc.SelectSingleNode("PCRPrimerDesign/PCRPrimerPairAnalysis");
                    if (this.PCRPrimerPairAnalysis == null)
                    {
                        throw new NorlaroException(string.Empty, new Exception());
                    }
                }
                catch (Exception e)
                {
                    throw new NorlaroException("Malformed Xml for PCR primer settings", e);
                }
            }
        }

        public double MinMeltingTemperature
        {
            get
            {
                // LCID 1033 is en-US and false ignores user overrides, so the text is read with a
                // dot decimal point whatever the machine culture; "58.5" gives 58.5.
                CultureInfo enUS = new CultureInfo(1033, false);

                // A missing MinimumTemperature node makes SelectSingleNode return null and the
                // InnerText access throw.
                return Double.Parse(primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MinimumTemperature").InnerText,
                                    enUS.NumberFormat);
            }
        }

        public double MaxMeltingTemperature
        {
            get
            {
                CultureInfo enUS = new CultureInfo(1033, false);

                return Double.Parse(primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MaximumTemperature").InnerText,
                                    enUS.NumberFormat);
            }
        }

        public double OptimalMeltingTemperature
        {
            get
            {
                // Reads both limits the same way as the two properties above and returns their
                // midpoint, e.g. min 55 and max 65 give 60.
                CultureInfo enUS = new CultureInfo(1033, false);
                double min, max;

                min = Double.Parse(primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MinimumTemperature").InnerText,
                                    enUS.NumberFormat);
                max = Double.Parse(primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/MaximumTemperature").InnerText,
                                    enUS.NumberFormat);
                return (max + min) * 0.5;
            }
        }

        public string TmAlgorithm
        {
            get
            {
                return primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/Algorithm/Selected").InnerText;
            }
            set
            {
                // An unrecognised name falls back to NearestNeighbor instead of throwing, so the
                // stored text is always one of the three names.
                MeltingTemperatureMethod method = MeltingTemperatureMethod.NearestNeighbor;
                if (value.Equals(MeltingTemperatureMethod.NearestNeighbor.ToString()))
                {
                    method = MeltingTemperatureMethod.NearestNeighbor;
                }
                else if (value.Equals(MeltingTemperatureMethod.GCContent.ToString()))
                {
                    method = MeltingTemperatureMethod.GCContent;
                }
                else if (value.Equals(MeltingTemperatureMethod.ATx2_GCx4.ToString()))
                {
                    method = MeltingTemperatureMethod.ATx2_GCx4;
                }

                // The enum's own ToString is written, so the stored text is exactly the member
                // name, which the getter then returns.
                primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/Algorithm/Selected").InnerText = method.ToString();

                // The event fires only after the XML is updated, so handlers reading TmAlgorithm
                // see the new value.
                if (TmAlgorithmChanged != null)
                    TmAlgorithmChanged(this, method);
            }
        }

        public bool AllowPrimerOverSNP
        {
            get
            {
                // Boolean.Parse accepts True or False in any letter case; the setter writes the
                // form bool.ToString produces.
                return Boolean.Parse(primerCandidateGenerator.SelectSingleNode("AllowPrimerOverSNP").InnerText);
            }
            set
            {
                primerCandidateGenerator.SelectSingleNode("AllowPrimerOverSNP").InnerText = value.ToString();
            }
        }

        public int MinPrimerLength
        {
            get
            {
                // Unlike the temperatures, the integer settings are parsed and written with the
                // current culture.
                return Int32.Parse(primerCandidateGenerator.SelectSingleNode("MinPrimerLength").InnerText);
            }
            set
            {
                // Any int is stored unchecked; nothing here keeps the minimum at or below
                // MaxPrimerLength.
                primerCandidateGenerator.SelectSingleNode("MinPrimerLength").InnerText = value.ToString();
            }
        }

        public int MaxPrimerLength
        {
            get
            {
                return Int32.Parse(primerCandidateGenerator.SelectSingleNode("MaxPrimerLength").InnerText);
            }
            set
            {
                primerCandidateGenerator.SelectSingleNode("MaxPrimerLength").InnerText = value.ToString();
            }
        }

        public int MinAmpliconLength
        {
            get
            {
                // Amplicon bounds follow the same pattern: plain text under GeneralSettings, with
                // no check between minimum and maximum.
                return Int32.Parse(primerCandidateGenerator.SelectSingleNode("MinAmpliconLength").InnerText);
            }
            set
            {
                primerCandidateGenerator.SelectSingleNode("MinAmpliconLength").InnerText = value.ToString();
            }
        }

        public int MaxAmpliconLength
        {
            get
            {
                return Int32.Parse(primerCandidateGenerator.SelectSingleNode("MaxAmpliconLength").InnerText);
            }
            set
            {
                primerCandidateGenerator.SelectSingleNode("MaxAmpliconLength").InnerText = value.ToString();
            }
        }

        /// <summary>
        /// Assigning a node from another tree redirects all the typed settings to it, and their
        /// edits then no longer appear in Xml.
        /// </summary>
        public XmlNode PrimerCandidateGenerator
        {
            get
            {
                return this.primerCandidateGenerator;
            }
            set
            {
                this.primerCandidateGenerator = value;
            }
        }

        /// <summary>
        /// None of the typed properties in this class read this section or the pair-analysis one.
        /// </summary>
        public XmlNode PCRPrimerAnalysis
        {
            get
            {
                return this.pcrPrimerAnalysis;
            }
            set
            {
                this.pcrPrimerAnalysis = value;
            }
        }

        public XmlNode PCRPrimerPairAnalysis
        {
            get
            {
                return this.pcrPrimerPairAnalysis;
            }
            set
            {
                this.pcrPrimerPairAnalysis = value;
            }
        }
		#endregion
	}
}
