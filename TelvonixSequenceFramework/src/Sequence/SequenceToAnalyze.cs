/*
 * Holds a sequence under analysis together with its step results, a target window, and a penalty
 * combined from those results, with Score defined as 100 minus the penalty. AddAnalysisResult
 * recomputes the penalty after each addition. The binary and XML forms wrap the base sequence's
 * own form and add the window or the results.
 */
using System;
using System.Text;
using Telvonix.SequenceFramework.Analysis;
using System.Xml;
using System.IO;
namespace Telvonix.SequenceFramework.Sequence {
 
	public class SequenceToAnalyze: Sequence, IAnalyzable, ITestCase
	{	
		double score=0.0;
		AnalysisResult analysisResults = null;
		/// <summary>
		/// These bounds are looked up in AsTyped notation by FirstOfTarget and LastOfTarget.
		/// </summary>
		private int targetStartPos=0;
		private int targetEndPos=0;
		protected double penalty=0.0;
		
		public SequenceToAnalyze():base(){
			analysisResults = new AnalysisResult();
		}
		
		public SequenceToAnalyze(String seq):base(seq){
			analysisResults = new AnalysisResult();
		}
		public int TargetStartPos {
			get { return targetStartPos; }
			set { targetStartPos = value;}
		}
		
		public int TargetEndPos {
			get { return targetEndPos; }
			set { targetEndPos = value;}
		}
		
		public Subsequence LastOfTarget {
			get { return (Subsequence) this.SubsequenceAtPosition(targetEndPos, Telvonix.SequenceFramework.Sequence.SequenceOutputNotation.AsTyped); }
		}
		
		public Subsequence FirstOfTarget {
			get { return (Subsequence) this.SubsequenceAtPosition(targetStartPos, Telvonix.SequenceFramework.Sequence.SequenceOutputNotation.AsTyped); }
		}
		
		public string BriefXml {
			get {
				StringBuilder sb = new StringBuilder("<SequenceToAnalyze>");
				sb.Append("<Sequence>");
				sb.Append(Representation);	
				sb.Append("</Sequence>");
				sb.Append(analysisResults.BriefXml);
				sb.Append("</SequenceToAnalyze>");
				return sb.ToString();
			}
		}
		
		public override string Xml{
			get {
				string xml="<SequenceToAnalyze>";
				xml+= "<Sequence>"+Representation+"</Sequence>";
				
				xml+=analysisResults.Xml;
				xml+="</SequenceToAnalyze>";
				return xml;
			}
			// Needs both the Sequence and the AnalysisStepResults nodes; the sequence is reparsed
			// before the results load.
			set {
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(value);
				SetSequence(xmlDoc.SelectSingleNode("SequenceToAnalyze/Sequence").InnerText);
				analysisResults.Xml= xmlDoc.SelectSingleNode("SequenceToAnalyze/AnalysisStepResults").OuterXml;
			}
		}
			

		/// <summary>
		/// Reads the layout WriteToStream writes: a 32-bit length, that many bytes for the base
		/// sequence, then start and end as 16-bit values.
		/// </summary>
		public override void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);
			int length = br.ReadInt32();
			byte[] buffer = br.ReadBytes(length);
			base.ReadFromStream(buffer, template);
			this.targetStartPos = br.ReadInt16();
			this.targetEndPos = br.ReadInt16();
			br.Close();
			ms.Close();
		}
		
		public override byte[] WriteToStream()
		{
			MemoryStream ms = new MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);
			byte[] buffer = base.WriteToStream();
			int length = buffer.GetLength(0);
			bw.Write(length);
			bw.Write(buffer);	
			// Positions are narrowed to 16 bits, so only values in that range come back unchanged.
			bw.Write((short) this.targetStartPos);
			bw.Write((short) this.targetEndPos);
			// Trimming capacity to the written length makes GetBuffer return only the written
			// bytes.
			ms.Capacity = (int) ms.Length;
			ms.Close();
			bw.Close();
			
			return ms.GetBuffer();
		}
		
		public void AddAnalysisResult(AnalysisStepResult result){
			analysisResults.AddAnalysisResult(result);
			
			//Everytime we add an analysisresult, we recalculate the
			//penalty/score.
			CalculatePenalty();
		}

		public AnalysisResult AnalysisResult {
			get { return analysisResults; }
		}

		public double Penalty
		{
			set { penalty = value; }
			get { return penalty; }
		}

		/// <summary>
		/// A result at penalty 100 with positive weight forces the maximum. Otherwise the penalty
		/// is the root of the summed squared weighted penalties, capped at 100. Example: 30 and 40,
		/// both at weight 1, give 50, so Score is 50. With no results, the previous penalty is
		/// kept.
		/// </summary>
		public void CalculatePenalty()
		{
			double sqmean = 0.0;
			if(AnalysisResult!=null && AnalysisResult.Count > 0){
				foreach( AnalysisStepResult analysisRes in AnalysisResult.Values) {
					if((analysisRes.Penalty ==  100) && (analysisRes.ScoreWeight > 0)) {
						penalty =  100;
						return;
					}
					
					sqmean += Math.Pow(analysisRes.Penalty* analysisRes.ScoreWeight, 2);
				}
				penalty = Math.Sqrt(sqmean) ;
			}
			if(penalty >  100) penalty= 100;
		}

		
		public double Score {
			get {return  100- penalty; }
			set { score = value; }
		}

		#region ITestCase Members
		/// <summary>
		/// A non-empty sequence gets a target from 1 to its length, and an empty one gets 0 and 0.
		/// </summary>
		public void Load(System.Xml.XmlNode xmlTestCase)
		{
			string sequence = xmlTestCase.SelectSingleNode("Sequence").InnerText;
			
			SetSequence(sequence);

			if(this.ToString().Length>0){
				TargetStartPos=1;
				TargetEndPos=this.ToString().Length;
			}else{
				TargetStartPos=0;
				TargetEndPos=0;
			}

		}
		#endregion
}

	
}
