/*
 * Models a single-position polymorphism. ParseSNP turns typed input (bases separated by slashes,
 * IUPAC ambiguity codes, or a mix) into an alphabetically ordered list of single-base alleles,
 * while the raw typed text is kept as Representation. CreateSNP and CreateIUPACSNP cut such an
 * element out of a longer input string and append it to a subsequence list. The two-way table from
 * InitIUPACCodes converts between slashed and coded forms, and SortBases first brings slashed
 * input into key order. ToString returns the selected allele, and the sequence properties build on
 * it.
 */
using System;
using FormatException=System.FormatException;
using System.Collections;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	public class SNP: Polymorphism
	{
		private static string typeName = "SNP";
		// IUPAC codes for all possible SNP combinations.
		public static string SNPIUPACCodes = "BDHKMNRSVWY";
		/// <summary>
		/// The complement table is aligned index by index with SNPIUPACCodes.
		/// </summary>
		public static string ComplementarySNPIUPACCodes = "VHDMKNYSBWR";

		public SNP():this("")
		{
		}

		public SNP(string seq):this(seq, 0)
		{
		}

		public SNP(string seq, int pos):base(seq, pos)
		{
		}
	
		//class methods
		public override SubsequenceType Type
		{
			get {return SubsequenceType.SNP;}
		}
		
		public override string TypeName{
			get { return typeName; }
		}
	
		/// <summary>
		/// Only the end of the element maps to an end; every other offset maps to 0. Example: typed
		/// "A/G" with "A" selected gives 3 for PreferredAllele position 1 and 0 for position 0, and
		/// AsTyped position 3 gives 1.
		/// </summary>
		public override int MapPosition(int pos, SequenceOutputNotation notation)
		{
			if(notation == SequenceOutputNotation.Mixed)
				notation = this.sequenceNotation;
			
			switch(notation)
			{
				case SequenceOutputNotation.PreferredAllele:
					if(pos == this.ToString().Length)
					{
						return this.Representation.Length;
					}
					else 
					{
						return 0;
					}
					
				case SequenceOutputNotation.Expanded:
					if(pos == this.ExpandedSequence.Length)
					{
						return this.Representation.Length;
					}
					else
					{
						return 0;
					}
				
				case SequenceOutputNotation.AsTyped:
					if(pos == this.Representation.Length)
					{
						return this.ToString().Length;
					}
					else
					{
						return 0;
					}
				
				default:
					throw new Exception("MapPosition only works for PreferredAllele or AsTyped");
			}
		}
		
		public override string ComplementaryRepresentation
		{
			get 
			{ 
				if(Representation.Length==1)
					return ComplementarySNPIUPACCodes[SNPIUPACCodes.IndexOf(Representation[0])].ToString();
				else
				{
					// Each allele is complemented, joined with slashes and sorted, so "A/G"
					// becomes "T/C" and then "C/T".
					string reverseComplement = Sequence.GetComplementarySequence(alleles[0].ToString());
					for(int i = 1; i < alleles.Count ; i++)
					{
						reverseComplement+= "/";
						reverseComplement+= Sequence.GetComplementarySequence(alleles[i].ToString());
					}
				
					return SortBases(reverseComplement);
				}
			}
		}
		
		public override string ReverseComplementaryRepresentation{get{return ComplementaryRepresentation;}}
		public override string ComplementarySequence{get{ return Sequence.GetComplementarySequence(ToString());}}
		public override string Representation{get{return this.sequence;}}
		/// <summary>
		/// The expansion of a SNP.
		/// </summary>
		/// <returns></returns>
		public override string ExpandedSequence{get{return ToString();}}
		public override string ReverseComplementarySequence{get{ return ComplementarySequence;}}
		public override string ReverseSequence{get{return this.ToString();}}
		
		/// <summary>
		/// Accepted characters collect in a scratch string, with codes expanded; errors report pos
		/// plus the character index.
		/// </summary>
		public static ArrayList ParseSNP(string seq, int pos)
		{
			string slashed="";
			int i=0;
			
			try
			{
				//convert slashed inputs
				foreach(char c in seq)
				{
    
					//allow IUPAC codes
					if(SNPIUPACCodes.IndexOf(c) != -1 && c != '/')
					{
						string slSNP = ToSlashed(c.ToString());
						ArrayList alSNP = new ArrayList(slSNP.Split(new Char[] {'/'}));
						
						//Check for repeats
						foreach(string alc in alSNP)
						{
							// Every base a code stands for must be new, so "AR" fails because R
							// adds A again.
							if(slashed.IndexOf(alc)> -1)
							{
								throw new InvalidSNPException("Repeated polymorphism found in SNP sequence: " + c + " = " + slSNP, pos + i );
							}
						}
						
						slashed += ToSlashed(c.ToString());
					}
					else if(Sequence.AllowedBases.IndexOf(c) != -1 || c == '/')
					{
						//check for repeats
						if(c != '/' && slashed.IndexOf(c) > -1)
						{
							throw new InvalidSNPException("Repeated polymorphism found in SNP sequence: " + c , pos + i);
						}
						else if(c == '/' && slashed.IndexOf(c) == i-1)
						{
							// Example: "A//C" fails at index 2 because the first slash in the
							// scratch string sits at index 1.
							throw new InvalidSNPException("Repeated slash found in SNP sequence." , pos + i);
						}
						else
						{
							slashed += c;
						}
					}
					else
						throw new InvalidSNPException("Could not create SNP from input sequence: " + seq, pos+i);
					
					i++;
				}
			}
			catch(NorlaroException pe)
			{
				// Exceptions of this type pass through unchanged, and any other failure is wrapped
				// with the start position.
				throw pe;
			}
			catch(Exception e)
			{
				throw new InvalidSNPException("Could not create SNP from input sequence: " + seq, e, pos);
			}
				
			//sort the bases
			int ACPos = slashed.Split(new Char[] {'A'}).GetUpperBound(0);
			// Each split yields one more piece than the letter's count, so an upper bound above 0
			// means the base occurs. Only A, C, G and T are rebuilt, in that order: "T/A" gives
			// the list [A, T], and empty input gives one empty string.
			int CCPos = slashed.Split(new Char[] {'C'}).GetUpperBound(0);
			int GCPos = slashed.Split(new Char[] {'G'}).GetUpperBound(0);
			int TCPos = slashed.Split(new Char[] {'T'}).GetUpperBound(0);
			
			slashed = "";
			
			if(ACPos > 0)
				slashed = "A";
			
			if(CCPos > 0)
			{
				if(slashed.Length > 0)
					slashed += "/C";
				else
					slashed = "C";
			}
			if(GCPos > 0)
			{
				if(slashed.Length > 0)
					slashed += "/G";
				else
					slashed = "G";
			}
			if(TCPos > 0)
			{
				if(slashed.Length > 0)
					slashed += "/T";
				else
					slashed = "T";
			}
						
			return new ArrayList(slashed.Split(new Char[] {'/'}));
		}
		
		public override void SetSequence(string seq)
		{
			// Parsing comes first, so invalid input throws before the alleles or the typed text
			// are replaced.
			alleles = ParseSNP(seq, this.Position);
			length = 1;
			sequence = seq;
		}
		
		public override void ConcatenateSubsequences(Subsequence s2)
		{
			// The other element's typed text is appended and the whole string is reparsed, so a
			// base present in both throws.
			this.SetSequence(this.sequence + s2.Representation);
		}
		
		public override void InsertBases(string bases, int start, int length, SequenceOutputNotation notation)
		{
			// Only the raw text is changed at start; length and notation are not used.
			sequence = sequence.Insert(start, bases);
			SetSequence(this.sequence);
		}
			
		public static int CreateIUPACSNP(ArrayList subsequences, string seq, int idx)
		{
			try
			{
				// Returns idx itself; an idx outside seq is rethrown as an invalid SNP.
				subsequences.Add(new SNP(seq.Substring(idx, 1), idx));
				return idx;
			}
			catch(Exception e)
			{
				throw new InvalidSNPException("Could not create SNP from input sequence: " + seq, e, idx);
			}
		}

		/// <summary>
		/// idx points at a slash. The SNP spans from the base before it to the base after the last
		/// chained slash, and the result is the index just past it. Example: "GA/C/TG" with idx 2
		/// grows offset from 3 to 5, takes "A/C/T" and returns 6.
		/// </summary>
		public static int CreateSNP(ArrayList subsequences, string seq, int idx)
		{
			if(idx == 0 || idx == seq.Length-1)
			{
				throw new InvalidSNPException("Illegal input. Slash found at sequence termination." , idx);
			}
			
			int startOffset = idx -1; //we have to include the first and last bases because we have a slashed input
			// it will be taken out again by the ParseSNP function.
			int offset = 3;	//1 added for next baseposition and one so we do not repeat the last base.
			//add 2 for every slash
			while(startOffset+offset < seq.Length && seq[startOffset+offset] == '/')
				offset+=2;
			
			int endPos = startOffset+offset;
			
			// A trailing slash pushes the end past the string, for example "A/C/" gives 5 against
			// length 4.
			if(endPos > seq.Length)
			{
				throw new InvalidSNPException("Illegal input. Incomplete SNP." , seq.Length-1);
			}
			
			//add the SNP without the bases that are a part of another subsequence
			subsequences.Add(new SNP(seq.Substring(startOffset, offset), startOffset));
			
			return endPos;
		}

		//convenience methods
		public override string ToString()
		{
			return (string) this.alleles[selectedAllele];
		}
		
		private static string SortBases(string slashed)
		{
			// The count assumes single-character alleles: "T/C" has length 3, which gives 2
			// elements.
			int length = (slashed.Length+1)/2;	//length of the substring - more overhead than needed...			
			
			//sort the bases in slashed into alphabetic order
			string [] stringarr;
			stringarr = slashed.Split(new Char[] {'/'});
			ArrayList sortable = new ArrayList(stringarr);
			sortable.Sort();
			
			//add the slashed elements in sorted order.
			string sls = (string)sortable[0];
			for(int i=1; i<length; i++)
				sls+="/"+sortable[i];	

			return sls;
		}
		
		public static string ToSlashed(string iupac)
		{
			// Because the table maps both ways, a slashed key such as "A/G" also converts, to "R".
			Hashtable codes = InitIUPACCodes();
			return codes[iupac].ToString();
		}
		
		public virtual string ToSlashed()
		{
			string dashed = "";
			for(int i = 0; i < this.alleles.Count ; i++)
			{
				dashed += (string) alleles[i];
				if(i < this.alleles.Count -1)
					dashed += "/";
			}
			
			return dashed;
		}
		
		public static string ToIUPAC(string slashed)
		{
			Hashtable codes = InitIUPACCodes();
			
			//sorting process of SNP
			string sortedSNP = SortBases(slashed);
			
			// Keys are stored in alphabetical order, so "G/A" must be sorted to find "R"; a single
			// base has no key and throws.
			if(codes.ContainsKey(sortedSNP))
			{
				return ((string) codes[sortedSNP]);
			}
			else
			{
				throw new InvalidSNPException("Illegal Single Nucleotide Polymorphism: '" + slashed + "'.");
			}
		}
		
		virtual public string ToIUPAC()
		{

			Hashtable codes = InitIUPACCodes();
			
			//sorting process of SNP
			string sortedSNP = SortBases(this.ToSlashed());
			
			if(codes.ContainsKey(sortedSNP))
			{
				return ((string) codes[sortedSNP]);
			}
			else
			{
				// Combinations without a code, such as a single allele, fall back to the selected
				// allele.
				return this.ToString();
			}
		}

		private static Hashtable InitIUPACCodes()
		{
			// A new table is built on every call, with eleven entries in each direction.
			Hashtable codes = new Hashtable();
			codes.Add("A/C","M");
			codes.Add("A/G","R");
			codes.Add("A/T","W");
			codes.Add("C/G","S");
			codes.Add("C/T","Y");
			codes.Add("G/T","K");
			codes.Add("A/C/G","V");
			codes.Add("A/C/T","H");
			codes.Add("A/G/T","D");
			codes.Add("C/G/T","B");
			codes.Add("A/C/G/T","N");

			//back conversion
			codes.Add("M","A/C");
			codes.Add("R","A/G");
			codes.Add("W","A/T");
			codes.Add("S","C/G");
			codes.Add("Y","C/T");
			codes.Add("K","G/T");
			codes.Add("V","A/C/G");
			codes.Add("H","A/C/T");
			codes.Add("D","A/G/T");
			codes.Add("B","C/G/T");
			codes.Add("N","A/C/G/T");
								
			return(codes);
		}

	}
}
