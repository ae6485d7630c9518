/*
 * Models a primer as a conserved sequence bound to a Template, a strand flag and a
 * PrimingPosition. The PrimingPosition pins the 3' end to a template subsequence plus an offset.
 * Added analysis step results feed CalculatePenalty, which combines their weighted penalties as a
 * capped root of summed squares, and Score is 100 minus that. Priming and mispriming sites are
 * kept as lists that an allele specificity profile can narrow. The primer round-trips through XML
 * and a length-prefixed binary form, both layered on the base class's serialization, and both
 * readers need the template to resolve positions.
 */
using Telvonix.SequenceFramework.Analysis;
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;
using System.Globalization;

namespace Telvonix.SequenceFramework.Sequence
{
	public class Primer : ConservedSequence, Telvonix.SequenceFramework.Analysis.IAnalyzable, IComparable, Telvonix.SequenceFramework.Interfaces.IResult
	{
		/* Fields */
		private Template template;
		private PrimerType type = PrimerType.Primer;
		/// <summary>
		/// Target.Position + Offset is the absolute 3' end coordinate used by the XML output and by
		/// GlobalPrimingPosition.
		/// </summary>
		private PrimingPosition primingPosition;
		private ArrayList primingSites = new ArrayList();
		private ArrayList misprimingSites = new ArrayList();
		protected double penalty = 0.0;

		private AnalysisResult analysisResults;
		
		/// <summary>
		/// Initializes the global internal variables(length, forward/reverse flag, nucleotidesequence, nucleotidecomposition, GC/AT-content) 
		/// to null/false and sets the bond values, initial site and penalty values.
		/// </summary>
		public Primer()
			: this("", false)
		{
		}

		/// <summary>
		/// Initializes the global internal variables(length, forward/reverse flag, nucleotidesequence, nucleotidecomposition, GC/AT-content) 
		/// to the given values and sets the bond values, initial site and penalty values.
		/// </summary>
		/// <param name="seq">Nucleotide sequence</param>
		/// <param name="reverse">DNA strand (Leading: false, Lagging: true)</param>
		public Primer(string seq, bool reverse)
			: this(seq, 0, reverse)
		{
		}

		/// <summary>
		/// Initializes the global internal variables(length, forward/reverse flag, nucleotidesequence, nucleotidecomposition, GC/AT-content) 
		/// to the given values and sets the bond values, initial site and penalty values.
		/// </summary>
		/// <param name="seq">Nucleotide sequence</param>
		/// <param name="pos">Position</param>
		/// <param name="reverse">DNA strand (Leading: false, Lagging: true)</param>
		public Primer(string seq, int pos, bool reverse)
			: this(seq, pos, null, reverse)
		{
		}

		/// <summary>
		/// Initializes the global internal variables(length, forward/reverse flag, nucleotidesequence, nucleotidecomposition, GC/AT-content) 
		/// to the given values and sets the bond values, initial site and penalty values.
		/// </summary>
		/// <param name="seq">Nucleotide sequence</param>
		/// <param name="pos">Position</param>
		/// <param name="templ">Template</param>
		/// <param name="reverse">DNA strand (Leading: false, Lagging: true)</param>
		public Primer(string seq, int pos, Template templ, bool reverse)
			: base(seq, pos)
		{
			template = templ;
			Reverse = reverse;
			analysisResults = new AnalysisResult();
			if (template != null)
			{
				int index;
				// The lookup takes pos + 1 and may return a subsequence starting before it.
				// Subtracting ss.Position makes Target.Position + Offset equal pos again, so pos
				// 105 in a subsequence at 100 gives offset 5.
				Subsequence ss = template.SubsequenceAtPosition(pos + 1, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left, out index);
				this.PrimingPosition = new PrimingPosition(ss, pos - ss.Position);
			}
            // The result set is still empty here, so the initial penalty is 0.
            CalculatePenalty();
		}

		/// <summary>
		/// Initializes the global internal variables(length, forward/reverse flag, nucleotidesequence, nucleotidecomposition, GC/AT-content) 
		/// to the given values and sets the bond values, initial site and penalty values.
		/// </summary>
		/// <param name="seq">Nucleotide sequence</param>
		/// <param name="templ">Template</param>
		/// <param name="reverse">DNA strand (Leading: false, Lagging: true)</param>
		public Primer(string seq, Template templ, bool reverse)
			: base(seq, 0)
		{
			// PrimingPosition stays unset here, so it must be assigned before Xml, BriefXml or
			// GlobalPrimingPosition is read.
			template = templ;
			Reverse = reverse;
			analysisResults = new AnalysisResult();
			CalculatePenalty();
		}

		public override void SetSequence(string seq)
		{
			base.SetSequence(seq);
			// All analysis results are discarded along with the old sequence. The cached penalty
			// is not recomputed here, so CalculatePenalty must run to bring it in line.
			analysisResults = new AnalysisResult();
		}

		public virtual PrimerType TypeOfPrimer
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public override int CompareTo(object o)
		{
			return (this.CompareTo((Primer)o));
		}

		public virtual int CompareTo(Primer primer)
		{
			// Ranks by distance from the optimal melting temperature. Tm 62 against an optimum of
			// 60 gives 2, another primer's 57 against 60 gives 3, and Math.Round(2 - 3) = -1 puts
			// this primer first. Differences under 0.5 round to 0, and exact halves round to even.
			double thisDiff = Math.Abs(this.MeltingTemperature - this.optimalMeltingTemperature);
			double compareDiff = Math.Abs(primer.MeltingTemperature - primer.OptimalMeltingTemperature);
			return (int)Math.Round(thisDiff - compareDiff);
		}

		public void AddAnalysisResult(AnalysisStepResult result)
		{
			analysisResults.AddAnalysisResult(result);
			this.CalculatePenalty();
		}

		public AnalysisResult AnalysisResult
		{
			get
			{
				return analysisResults;
			}
		}

		public virtual double Penalty
		{
			get
			{
				return penalty;
			}
		}

		public virtual void CalculatePenalty()
		{
			penalty = 0;
			// With no results the penalty stays 0, which gives a Score of 100.
			if (analysisResults != null && analysisResults.Count > 0)
			{
				double squaresToSum = 0;
				foreach (AnalysisStepResult asr in analysisResults.Values)
				{
					// A step at exactly 100 forces the maximum only when its weight is positive;
					// at weight 0 it adds nothing.
					if (asr.Penalty == 100.0 && (asr.ScoreWeight) > 0)
					{
						penalty = 100.0;
						return;
					}
					squaresToSum += Math.Pow(asr.Penalty * (asr.ScoreWeight), 2);
				}
				// Example: steps 60 and 90, both at weight 1, give 3600 + 8100 = 11700, whose root
				// of about 108.2 is capped to 100. Steps 30 and 40 give exactly 50.
				penalty = Math.Sqrt(squaresToSum);
				if (penalty > 100)
				{
					penalty = 100;
				}
			}
		}

		public virtual double Score
		{
			get
			{
				return (100.0 - this.Penalty);
			}
		}

		public virtual Template Template
		{
			get
			{
				return template;
			}
			set
			{
				template = value;
			}
		}

		public ArrayList PrimingSites
		{
			get
			{
				return primingSites;
			}
			set
			{
				primingSites = value;
			}
		}

		public PrimingSite PrimingSite(int[] alleleSpecificityProfile)
		{
			// Returns the first site in list order that fits the profile, or null when none does.
			foreach (PrimingSite ps in primingSites)
			{
				if (ps.ValidAlleleSpecificity(alleleSpecificityProfile))
				{
					return ps;
				}
			}
			return null;
		}

		public ArrayList AllMisprimingSites
		{
			get
			{
				return misprimingSites;
			}
			set
			{
				misprimingSites = value;
			}
		}

		public ArrayList MisprimingSites(int[] alleleSpecificityProfile)
		{
			// Builds a new list of every matching mispriming site, which is empty when none match;
			// the stored list is left untouched.
			ArrayList actualMisprimings = new ArrayList();
			foreach (PrimingSite ps in misprimingSites)
			{
				if (ps.ValidAlleleSpecificity(alleleSpecificityProfile))
				{
					actualMisprimings.Add(ps);
				}
			}
			return actualMisprimings;
		}

		public virtual PrimingPosition PrimingPosition
		{
			get
			{
				return primingPosition;
			}
			set
			{
				primingPosition = value;
			}
		}

		public virtual int GlobalPrimingPosition
		{
			get
			{
				// Returns the lower end of the bound stretch on either strand. With
				// Target.Position 100, Offset 5 and Length 20, a reverse primer gives 105, its 3'
				// end. A forward primer gives 105 - 20 + 1 = 86, its 5' end.
				if (reverse)
				{
					return (primingPosition.Target.Position + primingPosition.Offset);
				}
				else
				{
					return (primingPosition.Target.Position + primingPosition.Offset - this.Length + 1);
				}
			}
		}

		public virtual string BriefXml
		{
			get
			{
				NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
				StringBuilder sb = new StringBuilder();

				sb.Append("<ParsedSequence type='Conserved'>");
				sb.Append("<Sequence>");
				sb.Append(this.ToString());
				sb.Append("</Sequence>");
				sb.Append("<Name>");
				sb.Append((name != null) ? (name) : (string.Empty));
				sb.Append("</Name>");
				sb.Append("<Reverse>");
				sb.Append(reverse);
				sb.Append("</Reverse>");
				sb.Append("<End3PrimingPosition>");
				sb.Append(this.PrimingPosition.Target.Position + this.PrimingPosition.Offset);
				sb.Append("</End3PrimingPosition>");
				int pos;
				// The 5' end lies below the 3' end on the forward strand and above it on the
				// reverse strand. With a 3' end of 105 and length 20, forward gives 86 and reverse
				// gives 124.
				if (this.Reverse)
				{
					pos = this.PrimingPosition.Target.Position + this.PrimingPosition.Offset + length - 1;
				}
				else
				{
					pos = this.PrimingPosition.Target.Position + this.PrimingPosition.Offset - length + 1;
				}
				sb.Append("<End5PrimingPosition>");
				sb.Append(pos);
				sb.Append("</End5PrimingPosition>");
				sb.Append("<MeltingTemperature>");
				sb.AppendFormat(nfi, "{0:0.0}", this.MeltingTemperature);
				sb.Append("</MeltingTemperature>");
				sb.Append("<GCContent>");
				sb.AppendFormat(nfi, "{0:0.0}", this.GCContent);
				sb.Append("</GCContent>");
				sb.Append(this.AnalysisResult.BriefXml);
				sb.Append("</ParsedSequence>");

				return sb.ToString();
			}
		}

		public override string Xml
		{
			get
			{
				// Starts from the base class's XML, parsed into a DOM so attributes and extra
				// elements can be added under its root.
				string xml = base.Xml;
				XmlDocument document = new XmlDocument();
				document.LoadXml(xml);
				XmlElement element = document.DocumentElement;
				element.SetAttribute("type", Type.ToString());
				element.SetAttribute("primerType", TypeOfPrimer.ToString());
				NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
				
				element = document.CreateElement("Score");
				element.InnerText = string.Format(nfi, "{0:0}", this.Score);
				document.DocumentElement.AppendChild(element);
						
				element = document.CreateElement("End3PrimingPosition");
				int pos = this.PrimingPosition.Target.Position + this.PrimingPosition.Offset;
				element.InnerText = pos.ToString();
				document.DocumentElement.AppendChild(element);
				
				element = document.CreateElement("End5PrimingPosition");
                if (this.Reverse)
                {
					pos = this.PrimingPosition.Target.Position + this.PrimingPosition.Offset + length - 1;
				}
				else
				{
					pos = this.PrimingPosition.Target.Position + this.PrimingPosition.Offset - length + 1;
				}
				element.InnerText = pos.ToString();
				document.DocumentElement.AppendChild(element);	
				
				element = document.CreateElement("GCContent");
				element.InnerText = string.Format(nfi, "{0:0.0}", this.GCContent);
				document.DocumentElement.AppendChild(element);

				element = document.CreateElement("PrimingSites");
				foreach (PrimingSite ps in this.PrimingSites)
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(ps.Xml);
					// Each site serializes to its own XML string, and the parsed root must be
					// imported into this document before it can be appended.
					element.AppendChild(document.ImportNode(doc.DocumentElement, true));
				}
				document.DocumentElement.AppendChild(element);
				
				element = document.CreateElement("MisprimingSites");
				foreach (PrimingSite ps in this.misprimingSites)
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(ps.Xml);
					element.AppendChild(document.ImportNode(doc.DocumentElement, true));
				}
				document.DocumentElement.AppendChild(element);
				
				if (analysisResults != null)
				{
					string arXml = analysisResults.Xml;
					XmlDocument arDoc = new XmlDocument();
					arDoc.LoadXml(arXml);
					XmlNode xmlNode = document.ImportNode(arDoc.DocumentElement, true);
					document.DocumentElement.AppendChild(xmlNode);
				}

				return document.OuterXml;
			}
			set
			{
				XmlDocument document = new XmlDocument();
				document.LoadXml(value);
				// The base class reads its part first. SetSequence then clears the analysis
				// results, so they have to be loaded after it, as below.
				base.Xml = document.OuterXml;
				string seq = document.DocumentElement.SelectSingleNode("Sequence").InnerText;
				this.SetSequence(seq);

				primingPosition = new PrimingPosition();
				// The stored 3' end coordinate is resolved against Template, which must be set
				// before this setter runs.
				int pos = int.Parse(document.DocumentElement.SelectSingleNode("End3PrimingPosition").InnerText);
				primingPosition.Target = this.Template.SubsequenceAtPosition(pos, SequenceOutputNotation.PreferredAllele);
				// The offset is relative to the subsequence found, so Target.Position + Offset
				// gives back the stored coordinate.
				primingPosition.Offset = pos - primingPosition.Target.Position;
				
                XmlNode analysisResultsNode = document.DocumentElement.SelectSingleNode("AnalysisStepResults");
				if (analysisResultsNode != null)
				{
					this.AnalysisResult.Xml = analysisResultsNode.OuterXml;
					this.CalculatePenalty();
				}

				// Both site lists are replaced, not merged, and each site is rebuilt against this
				// primer's template.
				XmlNode primingSitesNode = document.DocumentElement.SelectSingleNode("PrimingSites");
				primingSites = new ArrayList();
				foreach (XmlNode psNode in primingSitesNode.ChildNodes)
				{
					PrimingSite ps = new PrimingSite(psNode, template);
					primingSites.Add(ps);
				}

				primingSitesNode = document.DocumentElement.SelectSingleNode("MisprimingSites");
				misprimingSites = new ArrayList();
				foreach (XmlNode psNode in primingSitesNode.ChildNodes)
				{
					PrimingSite ps = new PrimingSite(psNode, template);
					misprimingSites.Add(ps);
				}
			}
		}

		public override byte[] WriteToStream()
		{
			MemoryStream memoryStreamWriter = new MemoryStream();
			PDEXBinaryWriter binaryWriter = new PDEXBinaryWriter(memoryStreamWriter);

			// The layout is written in this order: an int32 length and the base bytes, then the
			// int16 index of the target in template.Subsequences, then the int16 offset. Next come
			// an int16 site count with each site length-prefixed, and the same again for
			// mispriming sites. Last is the int32 length of the results block, or 0 when there are
			// no results.
			int length = 0;
			byte[] buffer = base.WriteToStream();
			length = buffer.GetLength(0);
			binaryWriter.Write(length);
			binaryWriter.Write(buffer);

			int index = template.Subsequences.IndexOf(this.PrimingPosition.Target);
			// Index and offset are written as 16-bit values, so they must lie within -32768..32767
			// to read back unchanged.
			binaryWriter.Write((short)index);
			binaryWriter.Write((short)this.PrimingPosition.Offset);

			binaryWriter.Write((short)this.PrimingSites.Count);
			foreach (PrimingSite ps in this.PrimingSites)
			{
				buffer = ps.WriteToStream();
				length = buffer.GetLength(0);
				binaryWriter.Write(length);
				binaryWriter.Write(buffer);
			}

			binaryWriter.Write((short)this.misprimingSites.Count);
			foreach (PrimingSite ps in this.misprimingSites)
			{
				buffer = ps.WriteToStream();
				length = buffer.GetLength(0);
				binaryWriter.Write(length);
				binaryWriter.Write(buffer);
			}
			
			if (analysisResults != null && analysisResults.Count > 0)
			{
				byte[] arBuffer = analysisResults.WriteToStream();
				length = arBuffer.GetLength(0);
				binaryWriter.Write(length);
				binaryWriter.Write(arBuffer);
			}
			else
			{
				length = 0;
				binaryWriter.Write(length);
			}

			// Trimming the capacity to the written length makes GetBuffer return exactly the
			// written bytes instead of the larger internal buffer.
			memoryStreamWriter.Capacity = (int)memoryStreamWriter.Length;
			binaryWriter.Close();
			memoryStreamWriter.Close();
			return memoryStreamWriter.GetBuffer();
		}

		public override void ReadFromStream(byte[] data, Template template)
		{
			this.template = template;
			MemoryStream memoryReader = new MemoryStream(data);
			PDEXBinaryReader binaryReader=new PDEXBinaryReader(memoryReader);

			// Fields are read in the exact order WriteToStream writes them, so a change on one
			// side must be mirrored on the other.
			int length = binaryReader.ReadInt32();
			byte[] buffer = binaryReader.ReadBytes(length);
			base.ReadFromStream(buffer, template);

			
			primingPosition = new PrimingPosition();
			int index = binaryReader.ReadInt16();
			primingPosition.Target = (Subsequence)this.template.Subsequences[index];
			primingPosition.Offset = binaryReader.ReadInt16();

			// Sites are appended to the existing lists, which aren't cleared first.
			int psCount = binaryReader.ReadInt16();
			for (int n = 0; n < psCount; n++)
			{
				length = binaryReader.ReadInt32();
				buffer = binaryReader.ReadBytes(length);
				PrimingSite ps = new PrimingSite(buffer, this.template);
				ps.ReadFromStream(buffer, template);
				primingSites.Add(ps);
			}

			psCount = binaryReader.ReadInt16();
			for (int n = 0; n < psCount; n++)
			{
				length = binaryReader.ReadInt32();
				buffer = binaryReader.ReadBytes(length);
				PrimingSite ps = new PrimingSite(buffer, this.template);
				this.misprimingSites.Add(ps);
			}

			length = binaryReader.ReadInt32();
			// A zero length means no results, and the penalty is recalculated only when results
			// were read.
			if (length > 0)
			{
				byte[] arbuffer = binaryReader.ReadBytes(length);
				analysisResults.ReadFromStream(arbuffer, template);
				this.CalculatePenalty();
			}
			
			binaryReader.Close();
			memoryReader.Close();
		}
	}
}
