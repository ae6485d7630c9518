/*
 * Keeps the sequencing primer design settings as one parsed XML document and gives typed
 * read/write access to values inside it. The constructor sends its input through the Xml setter,
 * which parses the text, keeps the root and caches three required sections. The typed properties
 * edit the inner text of nodes under the GeneralSettings section in place, so the Xml getter
 * returns their changes. Only the two primer-generation flag setters raise
 * GenerateSeqPrimersChanged.
 */
using System;
using System.Xml;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Exceptions;
using System.Globalization;

namespace FrameworkAssayDesign 
{
	#region delegate declarations
		
		/// <summary>
		/// Delegate that repreesents wether assay primers should be generated in cycle
		/// </summary>
		public delegate void GenerateEventHandler(object o);

		/// <summary>
		/// Delegate that represents a change of melting temperature method
		/// </summary>
		public delegate void TmEventHandler(object o, MeltingTemperatureMethod method);
		
	#endregion

	/// <summary>
	/// Class that encapsulates nessary information for setting the parameters for sequencingprimer design.
	/// </summary>
	public class CSequencingPD
	{
		#region events
			/// <summary>
			/// Raised with this instance as argument after GenerateForwardPrimers or
			/// GenerateReversePrimers is assigned, even if the value is unchanged.
			/// </summary>
			public event GenerateEventHandler GenerateSeqPrimersChanged;
		#endregion
		
		private XmlNode sequencingPrimerDesign;
		
		private XmlNode primerCandidateGenerator;
		private XmlNode sequencingPrimerAnalysis;
		private XmlNode s2AAnalysis;
		
		public CSequencingPD(XmlNode defaultParam) 
		{
			try 
			{
				// A null defaultParam fails here, and a malformed one is wrapped twice, once by
				// the Xml setter and again below.
				this.Xml = defaultParam.OuterXml;
			} 
			catch (Exception e) 
			{
				throw new NorlaroException("Malformed Xml for sequencing primer settings", e);
			}
		}

		/// <summary>
		/// XML representation of sequencing primer params
		/// </summary>
		public string Xml 
		{
			get 
			{
				// Serialises the whole live document, so edits made through the typed properties
				// appear here.
				return this.sequencingPrimerDesign.OuterXml;
			}
			set 
			{
				//Create XmlNodes
				try 
				{
					XmlDocument d = new XmlDocument();
					d.LoadXml(value);

					// The root is replaced before the sections are checked, so if a later section
					// is missing, the root and any sections already read keep the new document.
					this.sequencingPrimerDesign = d.DocumentElement;

					// The path is taken from the document node, so the root element must be named
					// SequencingPrimerDesign or this returns null.
					this.PrimerCandidateGenerator = d.SelectSingleNode("SequencingPrimerDesign/GeneralSettings");

					if (this.PrimerCandidateGenerator == null) 
					{
						// The empty-message exception is caught below and rewrapped with the
						// malformed-settings message.
						throw new NorlaroException("", new Exception());
					}

					this.SequencingPrimerAnalysis = d.SelectSingleNode("SequencingPrimerDesign/SequencingPrimerAnalysis");
					if (this.SequencingPrimerAnalysis == null) 
					{
						throw new NorlaroException("", new Exception());
					}

					this.S2AAnalysis = d.SelectSingleNode("SequencingPrimerDesign/S2AAnalysis");
					if (this.S2AAnalysis == null) 
					{
						throw new NorlaroException("", new Exception());
					}
				}
				catch (Exception e) 
				{
					throw new NorlaroException("Malformed Xml for sequencing primer settings", e);
				}
			}
		}

		public bool GenerateForwardPrimers 
		{
			get 
			{
				// A missing node throws NullReferenceException; bool.Parse ignores case, and the
				// setter writes "True" or "False", so values round-trip.
				return bool.Parse(this.primerCandidateGenerator.SelectSingleNode("GenerateForwardPrimers").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("GenerateForwardPrimers").InnerText = value.ToString();
				if ( this.GenerateSeqPrimersChanged != null )
					this.GenerateSeqPrimersChanged(this);
			}
		}

		public bool GenerateReversePrimers 
		{
			get 
			{
				return bool.Parse(this.primerCandidateGenerator.SelectSingleNode("GenerateReversePrimers").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("GenerateReversePrimers").InnerText = value.ToString();
				if ( this.GenerateSeqPrimersChanged != null )
					this.GenerateSeqPrimersChanged(this);
			}
		}

		public double OptimalMeltingTemperature 
		{
			get 
			{
                // LCID 1033 with user overrides off fixes the period as decimal separator, so 60.5
                // is stored as "60.5" on any machine culture.
                CultureInfo cul = new CultureInfo(1033, false);
				return double.Parse(this.primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/OptimumTemperature").InnerText, cul.NumberFormat);
			}
			set 
			{
                CultureInfo cul = new CultureInfo(1033, false);
				this.primerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/OptimumTemperature").InnerText = value.ToString(cul.NumberFormat);
			}
		}

		public int MinDistance 
		{
			get 
			{
				// Parsed with the current culture; nothing here checks that MinDistance stays at
				// or below MaxDistance.
				return int.Parse(this.primerCandidateGenerator.SelectSingleNode("MinDistance").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("MinDistance").InnerText = value.ToString();
			}
		}

		public int MaxDistance 
		{
			get 
			{
				return int.Parse(this.primerCandidateGenerator.SelectSingleNode("MaxDistance").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("MaxDistance").InnerText = value.ToString();
			}
		}

		public int MinPrimerLength 
		{
			get 
			{
				return int.Parse(this.primerCandidateGenerator.SelectSingleNode("MinPrimerLength").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("MinPrimerLength").InnerText = value.ToString();
			}
		}

		public int MaxPrimerLength 
		{
			get 
			{
				return int.Parse(this.primerCandidateGenerator.SelectSingleNode("MaxPrimerLength").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("MaxPrimerLength").InnerText = value.ToString();
			}
		}

		public bool AllowPrimerOverSNP
		{
			get 
			{
				return bool.Parse(this.primerCandidateGenerator.SelectSingleNode("AllowPrimerOverSNP").InnerText);
			}
			set 
			{
				this.primerCandidateGenerator.SelectSingleNode("AllowPrimerOverSNP").InnerText = value.ToString();
			}
		}



		/// <summary>
		/// Every typed property resolves its node relative to this section, so assigning a
		/// different node redirects them all.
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



		public XmlNode SequencingPrimerAnalysis 
		{
			get 
			{
				return this.sequencingPrimerAnalysis;
			}
			set 
			{
				this.sequencingPrimerAnalysis = value;
			}
		}

		public XmlNode S2AAnalysis 
		{
			get 
			{
				return this.s2AAnalysis;
			}
			set 
			{
				this.s2AAnalysis = value;
			}
		}
	}
}
