using System;
using System.Xml;
using System.IO;
using Telvonix.SequenceFramework.Analysis;

namespace Telvonix.SequenceFramework.Sequence
{	
	/// <summary>
	/// The Sequencing Primer class parses a sequencing primer from a string.
	/// </summary>
	public class SequencingPrimer: Primer
	{	

		/// <summary>
		/// The stretch this primer reads when extended along the template. It is null until it is
		/// calculated or loaded.
		/// </summary>
		SequenceToAnalyze s2a = null;

		public SequencingPrimer():this(""){}

		public SequencingPrimer(string seq):this(seq, false){}
		
		public SequencingPrimer(string seq, bool reverse):this(seq, 0, reverse){}

		public SequencingPrimer(string seq, int pos, bool reverse):this(seq, pos, null, reverse){}
	 
		public SequencingPrimer(string seq, int pos, Template templ, bool reverse):base(seq, pos, templ, reverse)
		{
			TypeOfPrimer = PrimerType.SequencingPrimer;
			
			// The sequence synthesized will not change anymore, so we can figure out
			// what it is going to look like
			if(templ !=null)
				CalculateSequenceToAnalyze(true);
		}
		
		public SequencingPrimer(string seq, Template templ, bool reverse):base(seq, templ, reverse)
		{
			TypeOfPrimer = PrimerType.SequencingPrimer;
		}
		
		public override PrimingPosition PrimingPosition 
		{
			get { return base.PrimingPosition;}
			set 
			{ 
				base.PrimingPosition = value; 
				// Changing where the primer anneals changes what gets read, so the read stretch is
				// rebuilt from scratch.
				if(this.Template != null)
					CalculateSequenceToAnalyze(true);
			}
		
		}

		
		public SequenceToAnalyze S2A 
		{
			get { return s2a; }
			set 
			{
				// Try to avoid resetting penalties
				if(s2a == null ||  value == null ||  !s2a.ToString().Equals(value.ToString()))
				{
					s2a = value;
					CalculatePenalty();
				}
			}
		}
		
		public override void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);
			int length = br.ReadInt32();
			byte[] buffer = br.ReadBytes(length);
			base.ReadFromStream(buffer, template);
			
			// Read in s2a -- the sequence that is sequenced
			
			length = br.ReadInt32();
			
			// A length of zero marks a primer that was saved without a read stretch, and no
			// further data follows it.
			if(length != 0)
			{
				buffer = br.ReadBytes(length);
				s2a = new SequenceToAnalyze();
				s2a.ReadFromStream(buffer, template);
				// The analysis results follow the stretch in a separate length-prefixed block.
				// Zero means there are none.
				length = br.ReadInt32();
				if(length > 0)
				{
					buffer = br.ReadBytes(length);
					s2a.AnalysisResult.ReadFromStream(buffer, template);
				}
			}
			
			// The penalty is rebuilt from the loaded data because penalties are never written to
			// the stream.
			CalculatePenalty();
		}
		
		public override byte[] WriteToStream()
		{
			MemoryStream ms = new MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);
			byte[] buffer = base.WriteToStream();
			int length = buffer.GetLength(0);
			bw.Write(length);
			bw.Write(buffer);	
			
			// S2A
			if(s2a!=null)
			{
				buffer = s2a.WriteToStream();
				length = buffer.GetLength(0);
				bw.Write(length);
				bw.Write(buffer);
				buffer = s2a.AnalysisResult.WriteToStream();
				length = buffer.GetLength(0);
				bw.Write(length);
				bw.Write(buffer);	
			}
			else
			{
				// A zero length tells ReadFromStream that no read stretch and no results block
				// follow.
				length = 0;
				bw.Write(length);
			}
			
			ms.Capacity = (int) ms.Length;		
			ms.Close();
			bw.Close();
			
			return ms.GetBuffer();
		}
		
		public override string BriefXml 
		{
			get
			{
				//Get Xml from Primer
				XmlDocument xmldoc =  new XmlDocument();
				xmldoc.LoadXml(base.BriefXml);
				//make new Xml
				string xml="<ParsedSequence type='Conserved' primerType='SequencingPrimer'>";
				//add Primer Xml to new Xml
				xml+=xmldoc.DocumentElement.InnerXml;
				//add SA2 Xml to new Xml
				xml+=this.s2a.BriefXml;
				//close new XML
				xml+="</ParsedSequence>";
				return xml;
				
			}
		}
		
		public override string Xml
		{
			get
			{
				//Get Xml from Primer
				XmlDocument xmldoc =  new XmlDocument();
				xmldoc.LoadXml(base.Xml);
				//make new Xml
				string xml="<ParsedSequence type='Conserved' primerType='SequencingPrimer'>";
				//add Primer Xml to new Xml
				xml+=xmldoc.DocumentElement.InnerXml;
				//add SA2 Xml to new Xml
				if(s2a != null)
					xml+=s2a.Xml;
				//close new XML
				xml+="</ParsedSequence>";
				return xml;
				
			}
			set
			{
				base.Xml = value;
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.LoadXml(value);
				//add S2A if there is one
				XmlNode s2aNode = xmldoc.DocumentElement.SelectSingleNode("SequenceToAnalyze");
				if(s2aNode != null)
				{
					S2A = new SequenceToAnalyze();
					S2A.Xml = s2aNode.OuterXml;
				}
			}
		}
			

		
		public override Template Template
		{
			get
			{
				return base.Template;
			}
			set
			{
				base.Template = value;
				
				// This makes sure that the template is analyzed in case a primingposition has been set
				// but the setting of the analyzed sequence to the sequence was ignored due to lack of 
				// template (priming position is set before template)
				
				if(this.PrimingPosition!=null) 
					CalculateSequenceToAnalyze(true);								
			
			}
		}		
		
		/// <summary>
		/// This method calculates the sequence that the sequencing primer is to 
		/// prime on (sequence to analyze).
		/// </summary>

		public void CalculateSequenceToAnalyze(bool reanalyze)
		{
			string sequence = "";
			Subsequence startAt = null;
			Subsequence endAt = null;
			System.Collections.ArrayList names = new System.Collections.ArrayList();
			Region sequencedRegion = new Region(this.Template.TargetRegion.Start, this.Template.TargetRegion.Length);
			// This margin is the number of bases to read beyond the target region's end. The walk
			// cuts the margin short at a non-conserved subsequence once no more than 15 bases of
			// it remain.
			int initiallyToSkip=25;
			int startOfTarget=0;
			int endOfTarget=0;
			
			Subsequence primerTarget = this.PrimingPosition.Target;

			// For other primer targets, the sequence stays empty and both target bounds stay 0.
			if(primerTarget is ConservedSequence || primerTarget is SNP)
			{
				if(!this.Reverse)
				{
					// Region starts are 0-based and subsequence positions are 1-based, hence the
					// +1.
					startAt = this.Template.SubsequenceAtPosition(this.Template.TargetRegion.Start+1, SequenceOutputNotation.PreferredAllele);
					//This is to support empty TargetRegions
					if(this.Template.TargetRegion.Length<1)
					{
						//endAt is first BP if empty region
						endAt = startAt;
					}
					else
					{
						endAt = this.Template.SubsequenceAtPosition(this.Template.TargetRegion.End, SequenceOutputNotation.PreferredAllele);
					}
					
					int i = this.PrimingPosition.Offset;
					
					// The first subsequence to be sequenced is a segment of the primer target because the
					// target has reverse complimentarity with the primer so it can anneal and polymerase ignite
					if(primerTarget is Repeat)
					{
						sequence = ((Repeat)primerTarget).InDelNotation(false, false);
					}
					else
					{
						sequence = primerTarget.Representation;
					}
					
					
					if(primerTarget == endAt)
					{	
						
						// When the primer anneals inside the last target subsequence and that
						// subsequence already covers target plus margin, the read is cut from it
						// alone.
						if(this.PrimingPosition.Offset+1+this.Template.TargetRegion.Length+initiallyToSkip < sequence.Length)
						{
							sequence = sequence.Substring(i+1, this.Template.TargetRegion.Length + initiallyToSkip);
							initiallyToSkip=0;
						}
						else
						{
							// Otherwise the margin is reduced by the number of bases this
							// subsequence already supplies beyond the target end.
							initiallyToSkip = initiallyToSkip -  (primerTarget.Position + sequence.Length - this.Template.TargetRegion.End); 
							sequence = sequence.Substring(i+1);
						}
						
						names.Add(primerTarget.Name);
					}
					else if(i < sequence.Length)
					{
						sequence = sequence.Substring(i+1);
					}
					else
					{
						sequence = "";
					}
					
					
					// The name is added only for a non-empty read, and once for the end target, so that
					// names stay aligned with the subsequences of the new S2A.
					if(sequence.CompareTo(String.Empty)!=0 && primerTarget != endAt)
					{
						names.Add(primerTarget.Name);
					}
					

					if(primerTarget == startAt)
					{
						startOfTarget = 1;
					}
					if(primerTarget == endAt)
					{
						endOfTarget = 1;
					}
					
					// This creates the part of the sequence from the Target of the primer to the
					// target of the template - basically where the sequence diverges from the 
					// template.
			
					bool done=false;
					while((primerTarget = primerTarget.NextSubsequence) != null && !done)
					{	
						string representation;
						if(primerTarget is Repeat)
						{
							representation = ((Repeat)primerTarget).InDelNotation(false, false);
						}
						else
						{
							representation = primerTarget.Representation;
						}
						
						names.Add(primerTarget.Name);	

						// Past the target end, conserved stretches are trimmed to the remaining
						// margin and polymorphic ones are taken whole, or they end the walk.
						if(primerTarget.Position >= endAt.Position)
						{
							// add enough after to endTemplate to
							// for the sequence to pass the quality segment
							// Note, also add for SNP-alternatives
							if(primerTarget is ConservedSequence)
							{
								if(primerTarget == endAt)
								{
									//this gives position+25(default)
									initiallyToSkip = this.Template.TargetRegion.End - primerTarget.Position + 25;
								}
								
								sequence+=representation.Substring(0, Math.Min(initiallyToSkip, representation.Length));
								initiallyToSkip-= Math.Min(initiallyToSkip, representation.Length);
							}
							else if(initiallyToSkip > 15) 
							{
								sequence+=representation;
								if(primerTarget != endAt)
								{
									initiallyToSkip-=primerTarget.Length;
								}
							}
							else
							{
								done=true;
							}
							
							if(initiallyToSkip<=0)
							{
								done = true;
							}
						}
						else{sequence+= representation;}
						
						if(primerTarget == startAt)
						{
							// Recorded after the append, so for a multi-base subsequence this is
							// the position of its last base.
							startOfTarget = sequence.Length;
						}
						if(primerTarget == endAt)
						{
							endOfTarget = sequence.Length;
						}
						
					}
				}
				else //Reverse
				{
					startAt = this.Template.SubsequenceAtPosition(this.Template.TargetRegion.End, SequenceOutputNotation.PreferredAllele);
					endAt = this.Template.SubsequenceAtPosition(this.Template.TargetRegion.Start+1, SequenceOutputNotation.PreferredAllele);

					int i = this.PrimingPosition.Offset;
					if(primerTarget is Repeat)
					{
						// Reading goes toward lower template positions, so every piece is reverse
						// complemented before it is appended.
						sequence = ((Repeat)primerTarget).InDelNotation(true, true);
					}
					else
					{
						sequence = primerTarget.ReverseComplementaryRepresentation;
					}
					
					int initialLeft;
					int tarLength;
					int newInitRight1;

					if(primerTarget == endAt)
					{
						initialLeft = this.Template.TargetRegion.End - primerTarget.Position;
						tarLength = this.Template.TargetRegion.Length;
						newInitRight1 = this.PrimingPosition.Offset - initialLeft;
						
						// The first condition keeps the Substring start and length from going
						// negative.
						if(sequence.Length - this.PrimingPosition.Offset + newInitRight1 + tarLength + initiallyToSkip>= 0 && newInitRight1 - this.PrimingPosition.Offset + tarLength + initiallyToSkip < 0)
						{
							sequence = sequence.Substring(sequence.Length - this.PrimingPosition.Offset, newInitRight1  + tarLength + initiallyToSkip);
							initiallyToSkip = 0;
						}
						else
						{
							sequence = sequence.Substring(sequence.Length - this.PrimingPosition.Offset);
							initiallyToSkip = initiallyToSkip - (this.Template.TargetRegion.Start-primerTarget.Position);
						}
						names.Add(primerTarget.Name);
					}
					else
					{
						// An offset at either end of the target leaves nothing of it to read
						// beyond the primer.
						if(i<sequence.Length-1 && i > 0)
						{
							sequence = sequence.Substring(sequence.Length -i);
							names.Add(primerTarget.Name);
						}
						else
						{
							sequence = "";
						}
					}

					
					if(primerTarget == startAt)
					{
						startOfTarget = 1;
					}
					if(primerTarget == endAt)
					{
						endOfTarget = 1;
					}
					
					// This creates the part of the sequence from the Target of the primer to the
					// target of the template - basically where the sequence diverges from the 
					// template.
					bool done=false;
					// In the reverse direction, the walk moves to earlier subsequences and endAt
					// is the target region's first base.
					while((primerTarget = primerTarget.PreviousSubsequence) != null && !done)
					{
						string representation;
						if(primerTarget is Repeat)
						{
							representation = ((Repeat)primerTarget).InDelNotation(true, true);
						}
						else
						{
							representation = primerTarget.ReverseComplementaryRepresentation;
						}

						names.Add(primerTarget.Name);
					
						if(primerTarget.Position <= endAt.Position)
						{
							// add enough after to endTemplate to
							// for the sequence to pass the quality segment
							// Note, also add for SNP-alternatives
							if(primerTarget is ConservedSequence)
							{
								if(primerTarget == endAt)
								{
									//this gives position+25(default)
									initiallyToSkip = primerTarget.Position + primerTarget.Length - this.Template.TargetRegion.Start + 25;
								}
								
								sequence+= representation.Substring(0, Math.Min(initiallyToSkip, representation.Length));
								initiallyToSkip-= Math.Min(initiallyToSkip, representation.Length);
							}
							else if(initiallyToSkip > 15) 
							{
								sequence+= representation;
								if(primerTarget != endAt)
								{
									initiallyToSkip-=primerTarget.Length;
								}
							}
							else
							{
								done=true;
							}
							
							if(initiallyToSkip<=0)
							{
								done = true;
							}
						
						}
						else{sequence+= representation;}
						
						if(primerTarget == startAt)
						{
							startOfTarget = sequence.Length;
						}
						if(primerTarget == endAt)
						{
							endOfTarget = sequence.Length;
						}
						
					}
					
				}
			}

			
			SequenceToAnalyze newS2A;

			if(S2A == null || reanalyze)
			{
				newS2A = new SequenceToAnalyze(sequence);
				newS2A.TargetStartPos = startOfTarget;
				newS2A.TargetEndPos = endOfTarget;
				S2A = newS2A;
			}
			else
			{
				newS2A = S2A;
			}
				
			int nameIndex=0;

			// Parsing the sequence may split or merge pieces differently from the template walk.
			// If the names run out, the exception is swallowed and the rest keep their default
			// names.
			try // This is sort of a hack to make sure the names of the subsequences are correct
			{
				for(int i=0; i<newS2A.Subsequences.Count; i++)
				{
					Subsequence subseq = (Subsequence) newS2A.Subsequences[i];
					subseq.Name = (string) names[nameIndex];

					// Runs of adjacent InDel subsequences share the name of the single template
					// subsequence they came from.
					while(subseq.Type == SubsequenceType.InDel && 
						subseq.NextSubsequence !=null && subseq.NextSubsequence.Type == subseq.Type)
					{
						subseq = subseq.NextSubsequence;
						subseq.Name = (string) names[nameIndex];
						i++;
					}
					
					nameIndex++;	
				}
			}
			catch{}

			
			newS2A.Reverse = Reverse;			
			
		}
		
		public override double Penalty
		{
			get { return penalty; }
		}
		
		/// <summary>
		/// Calculates the penalty for the sequencing primer.
		/// </summary>
		/// 
		public override void CalculatePenalty()
		{
			base.CalculatePenalty();
			
			// No need to evaluate the results of analysis of the S2A in case the penalty of the primer is at
			// max.
			
			penalty=base.Penalty;
			
			// A primer already at full penalty skips scoring of the read stretch.
			if(penalty==100)
			return;
			
			if(S2A !=null)
			{
				if(this.S2A.AnalysisResult!=null)
				{
				double sqmean;
				sqmean = Math.Pow(penalty, 2);
				
				// The read stretch is rescored here, so its penalty reflects its current results
				// before it is combined with the primer penalty.
				s2a.CalculatePenalty();
				sqmean += Math.Pow(s2a.Penalty, 2);
				// The two penalties are combined as the root of the sum of squares. For example,
				// 60 and 80 give 100.
				penalty = Math.Sqrt(sqmean);
				}
			}
			if(penalty > 100) penalty=100;
		}
		
		public override double Score
		{
			get
			{
				return 100-Penalty;
			}
		}
	}	// End SequencingPrimer
}
