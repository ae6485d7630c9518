namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Globalization;
	using System.Security;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Interfaces;
	using Telvonix.SequenceFramework.Sequence;

	using System.Xml;


	/// <summary>
	///    Result of an individual analysis step. Also acts as a container for 
	///    other analysis results.
	///    Summaries, should these be needed as in an overview for example,
	///    are a more elaborate version of the Penalty (0-100) result of the
	///    analysis step.
	/// </summary>
	public class AnalysisResult : Hashtable, IXml, IResult
	{
		/// <summary>
		/// Adds a result from an analysis step to this analysis result.
		/// </summary>
		public void AddAnalysisResult(AnalysisStepResult result)
		{
			// The Hashtable indexer returns null for a missing key, so a new step type is added
			// and an existing one is replaced; at most one result is kept per step type.
			AnalysisStepResult temp = (AnalysisStepResult)this[result.Type];

			if(temp!=null)
			{
				this[result.Type] = result;
			}
			else
			{
				this.Add(result.Type,result);
			}
		}

		/// <summary>
		/// Builds a fresh table keyed by step type on every read; each value is the step's own
		/// warning list, not a copy.
		/// </summary>
		public Hashtable Warnings
		{
			get
			{
				Hashtable warnings = new Hashtable();
				foreach(AnalysisStepResult aStepResult in this.Values)
				{
					warnings.Add(aStepResult.Type,aStepResult.Warnings);
				}

				return warnings;
			}
		}

		public string BriefXml
		{
			get
			{
				// Only steps with a severe warning are included, so a result with none yields just
				// the empty root element.
				string xml = "<AnalysisStepResults>";

				//Sort alphabetically
				ArrayList ResultNames = new ArrayList(this.Keys);
				// Keys are sorted so the output order is stable; Hashtable enumeration order is
				// not.
				ResultNames.Sort();

				foreach(string resultName in ResultNames)
				{
					AnalysisStepResult result = (AnalysisStepResult)this[resultName];

					if(result.AnyWarnings)
					{
						xml += result.BriefXml;
					}
				}

				xml+="</AnalysisStepResults>";
				return xml;
			}
		}

		public string Xml
		{
			get
			{
				string xml = "<AnalysisStepResults>";

				//Sort alphabetically
				ArrayList ResultNames = new ArrayList(this.Keys);
				ResultNames.Sort();

				foreach(string resultName in ResultNames)
				{
					AnalysisStepResult result = (AnalysisStepResult)this[resultName];

					xml+= result.Xml;
				}

				xml+="</AnalysisStepResults>";
				return xml;
			}
			set
			{
				XmlDocument xd = new XmlDocument();
				// Clearing the resolver stops the parser from fetching external DTDs or entities
				// named in the input.
				xd.XmlResolver = null;
				xd.LoadXml(value);

				// Each child element of the root is one step result; results read here are merged
				// into any already held, replacing those with the same type.
				XmlNodeList XmlFilterResults = xd.DocumentElement.ChildNodes;
				foreach(XmlNode node in XmlFilterResults)
				{
					AnalysisStepResult result = new AnalysisStepResult();
					result.Xml = node.OuterXml;

					this.AddAnalysisResult(result);
				}
			}
		}

		public byte[] WriteToStream()
		{
			MemoryStream ms = new MemoryStream();
			// Layout: a 16-bit count, then for each step its name, a 32-bit byte length and that
			// many bytes of step data, in sorted name order.
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);

			//Sort alphabetically
			ArrayList ResultNames = new ArrayList(this.Keys);
			ResultNames.Sort();

			// header
			bw.Write((short)ResultNames.Count);

			// iterate, adding each step result
			foreach(string resultName in ResultNames)
			{
				AnalysisStepResult result = (AnalysisStepResult)this[resultName];

				bw.Write(resultName);

				// and its serialized content
				byte[] data = result.WriteToStream();
				int length = data.GetLength(0);
				bw.Write(length);
				bw.Write(data);
			}

			// Trimming the capacity to the written length makes GetBuffer return exactly the
			// written bytes with no trailing zeros; GetBuffer still works after Close.
			ms.Capacity = (int)ms.Length;
			bw.Close();
			ms.Close();

			return ms.GetBuffer();
		}

		public void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);

			// header
			short results = br.ReadInt16();

			// iterate
			for (int i = 0; i < results; i++)
			{
				AnalysisStepResult result = new AnalysisStepResult();

				// The stored name is read to advance the stream but not used; the key comes from
				// the type stored inside the step data.
				string resultName = br.ReadString();					// result name
				int length = br.ReadInt32();							// data length
				// Reading by the length prefix keeps the outer stream aligned even if the inner
				// reader stops early.
				byte[] buffer = br.ReadBytes(length);					// content
				result.ReadFromStream(buffer, template);
				
				this.AddAnalysisResult(result);
			}

			br.Close();
			ms.Close();
		}
	}

	/// <summary>
	///    Result of an individual analysis step.
	///    Summaries, should these be needed as in an overview for example,
	///    are a more elaborate version of the Penalty (0-100) result of the
	///    analysis step.
	/// </summary>
	public class AnalysisStepResult : IXml,IResult
	{
		// name of the analysis step (for example TandemDuplicationAnalysis)
		private string type = null; 

		// logical name of the analysis step (ex. TandemDupilcation)
		private string name = null; 

		// description of the analysis step
		private string description = null;

		// resulting penalty of the analysis step
		private double penalty = 0;

		// score weight of the analysis step
		private double scoreWeight = 0;

		//true if we have a warning in any of the vector indexes
		private bool hasWarning = false;

		// results that should appear in formations,list,tables (not detailed drilling downs)
		// does not have all the results (detailed and brief)
		private SortedList briefResults = null;

		//contains all the result names and their values
		private SortedList verboseResults = null;
		
		//for each result you define what is the warning (if any)
		private ArrayList verboseWarnings = null;
		
		/// <summary>
		///    Constructor for no parameters.
		/// </summary>
		public AnalysisStepResult() : this("","","")
		{
		}

		/// <summary>
		///    Constructor for analysis step result.
		/// </summary>
		/// <param name="type">Type of the result.</param>
		/// <param name="name">Name of the result.</param>
		/// <param name="description">Description of the analysis step.</param>
		public AnalysisStepResult(string type, string name, string description)
		{
			// set class variables
			this.type = type;
			this.name = name;
			this.description = description;

			briefResults = new SortedList();
			verboseResults = new SortedList();
			verboseWarnings = new ArrayList();
		}

		public virtual string Type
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

		public virtual string Name
		{
			get 
			{
				return name;
			}
			set 
			{
				name = value;
			}
		}

		public virtual string Description
		{
			get 
			{
				return description;
			}
			set 
			{
				description = value;
			}
		}

		public virtual double Penalty
		{
			get 
			{
				return penalty;
			}
			set 
			{
				penalty = value;
			}
		}

		public virtual double Score
		{
			get 
			{
				// Score and penalty are two views of one field: a penalty of 30 gives a score of
				// 70.
				return 100.00-penalty;
			}
			set 
			{
				penalty = 100.00-value;
			}
		}

		public virtual double ScoreWeight
		{
			get 
			{
				return scoreWeight;
			}
			set 
			{
				scoreWeight = value;
			}
		}


		/// <summary>
		///    Adds a intermediate result to the analysis step.
		/// </summary>
		/// <param name="key">The hashtable key that is used to identify the result.</param>
		/// <param name="aResult">Result to be added.</param>
		/// <param name="includeInBrief">Will this object be written to BriefXML?</param>
		public virtual void AddResult(string key, object aResult,bool includeInBrief)
		{
			// SortedList.Add throws on a duplicate key, so each intermediate result name may be
			// added only once per step.
			verboseResults.Add(key,aResult);

			if(includeInBrief)
			{
				// The brief list shares the same object with the verbose list; only its membership
				// is written out.
				briefResults.Add(key,aResult);
			}
		}
		

		public virtual void AddWarning(object aWarning, bool severeWarning)
		{
			// The flag is combined, so once a severe warning is added the step stays severe.
			hasWarning = hasWarning || severeWarning;
			verboseWarnings.Add(aWarning);
		}

		public ArrayList Warnings
		{
			get
			{
				return this.verboseWarnings;
			}
		}

		public virtual bool AnyWarnings // severe warnings
		{
			get
			{
				return hasWarning;
			}
		}

		/// <summary>
		///    Gets the XML representation, a brief one,
		///    of this object.
		/// </summary>
		public string BriefXml
		{
			get
			{
				// The number format is not used in the brief form; only text and the flag are
				// written.
				NumberFormatInfo nfi = new CultureInfo(1033,false).NumberFormat;
				StringBuilder xml = new StringBuilder();
				xml.Append("<");
				xml.Append(Type);
				xml.Append(">");

				if(hasWarning)
				{
				// write out the warnings
					foreach(string warning in verboseWarnings)
					{
						xml.Append("<Warning>");
						xml.Append(SecurityElement.Escape(warning));
						xml.Append("</Warning>\n");
					}
				}
			
				xml.Append("<SevereWarning>");
				xml.Append(hasWarning.ToString());
				xml.Append("</SevereWarning>");
				xml.Append("</");
				xml.Append(Type);
				xml.Append(">");

				return xml.ToString();
			}
		}

		/// <summary>
		///    Gets the XML representation of this object.
		/// </summary>
		public string Xml
		{
			get
			{
				NumberFormatInfo nfi = new CultureInfo(1033,false).NumberFormat;
				StringBuilder xml = new StringBuilder();
				xml.Append("<");
				xml.Append(Type);
				xml.Append(">");

				// write out the results
				foreach(string key in verboseResults.Keys)
				{
					// Keys and values are escaped, so characters such as < or & in them stay
					// well-formed XML.
					xml.Append("<IntermediateResult name=\"");
					xml.Append(SecurityElement.Escape(key));
					xml.Append("\" space=\"preserve\" brief=\"");
					xml.Append(briefResults.Contains(key).ToString());
					xml.Append("\">");
					xml.Append(SecurityElement.Escape(verboseResults[key].ToString()));
					xml.Append("</IntermediateResult>\n");
				}

				// write out the warnings
				foreach(string warning in verboseWarnings)
				{
					xml.Append("<Warning>");
					xml.Append(SecurityElement.Escape(warning));
					xml.Append("</Warning>\n");
				}

				xml.Append("<SevereWarning>");
				xml.Append(hasWarning.ToString());
				xml.Append("</SevereWarning>");

				// write out penalty
				xml.Append("<Penalty>");
				// The penalty is rounded to a whole number here, so a reload gets 43 back for
				// 42.6; the binary form keeps the full double.
				xml.AppendFormat(nfi,"{0:0}", Math.Round(Penalty,0));
				xml.Append("</Penalty>");

				// write out score weight
				xml.Append("<ScoreWeight>");
				xml.AppendFormat(nfi,"{0:0.00}", ScoreWeight);
				xml.Append("</ScoreWeight>");

				xml.Append("</");
				xml.Append(Type);
				xml.Append(">");

				return xml.ToString();
			}
			set
			{
				string xml = value;
				// The culture with LCID 1033 fixes the decimal separator so values read back the
				// same on any machine locale.
				CultureInfo nfi = new CultureInfo(1033,false);

				XmlDocument xd = new XmlDocument();
				xd.XmlResolver = null;
				xd.LoadXml(xml);

				this.Type = xd.DocumentElement.Name;

				// get results
				XmlNodeList nodes = xd.DocumentElement.SelectNodes("IntermediateResult");
				foreach(XmlNode aNode in nodes)
				{
					// A missing name or brief attribute makes this throw a NullReferenceException.
					string key = aNode.Attributes["name"].InnerText;
					string aResult = aNode.InnerText;
					bool   brief = Boolean.Parse(aNode.Attributes["brief"].InnerText);
					this.AddResult(key,aResult,brief);
				}

				// get warnings
				nodes = xd.DocumentElement.SelectNodes("Warning");
				foreach(XmlNode aNode in nodes)
				{
					string aWarning = aNode.InnerText;
					// Warnings are added as non-severe; the saved severity flag is applied
					// afterwards and overrides them.
					AddWarning(aWarning,false);
				}


				// get penalty
				this.Penalty = Double.Parse(xd.DocumentElement.SelectSingleNode("Penalty").InnerText, nfi.NumberFormat);
				this.ScoreWeight = Double.Parse(xd.DocumentElement.SelectSingleNode("ScoreWeight").InnerText, nfi.NumberFormat);
				// Penalty, ScoreWeight and SevereWarning are required; a missing element makes
				// SelectSingleNode return null and this throw.
				this.hasWarning =  Boolean.Parse(xd.DocumentElement.SelectSingleNode("SevereWarning").InnerText);
			}
		}

		public byte[] WriteToStream()
		{
			MemoryStream ms = new MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);

			bw.Write(Type);

			// write intermediate results
			bw.Write((short)verboseResults.Keys.Count);
			foreach(string key in verboseResults.Keys)
			{
				bw.Write(key);
				bw.Write(briefResults.Contains(key));
				// Values are stored by ToString, so they always come back as strings whatever type
				// was added.
				bw.Write(verboseResults[key].ToString());
			}

			// write warnings
			bw.Write((short)verboseWarnings.Count);
			foreach(string warning in verboseWarnings)
			{
				bw.Write(warning);
			}
			// The severe flag is written after the warnings so the reader can set it once they are
			// added.
			bw.Write(hasWarning);

			// write penalty
			bw.Write(Penalty);

			// write score weight
			bw.Write(ScoreWeight);

			// Trimmed so GetBuffer returns only the written bytes.
			ms.Capacity = (int)ms.Length;
			bw.Close();
			ms.Close();

			return ms.GetBuffer();
		}

		/// <summary>
		/// Fields must be read in exactly the order WriteToStream writes them.
		/// </summary>
		public void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);

			// header
			this.type = br.ReadString();

			// intermediate results
			short results = br.ReadInt16();
			for (int i = 0; i < results; i++)
			{
				string key = br.ReadString();
				bool incBrief= br.ReadBoolean();
				string aResult = br.ReadString();
				this.AddResult(key,aResult,incBrief);
			}

			// warnings
			results = br.ReadInt16();
			for (int i = 0; i < results; i++)
			{
				string aWarning = br.ReadString();
				this.AddWarning(aWarning,false);
			}
			this.hasWarning = br.ReadBoolean();

			// penalty
			this.penalty = br.ReadDouble();

			// score weight
			this.scoreWeight = br.ReadDouble();

			br.Close();
			ms.Close();
		}
	}
}
