/*
 * Represents a bracketed insertion or deletion whose allele list always starts with an empty
 * allele for the deletion, followed by the alleles parsed from the bracket content. CreateInDel
 * reads one bracket out of a larger text and appends a new InDel to the caller's list. SetSequence
 * rebuilds the alleles and keeps length equal to the selected allele. MapPosition converts offsets
 * between the bracketed text and the allele text.
 */
using System;
using System.Collections;

using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// InDel represents an insertion/deletion in the form [ATC].
	/// The first allele is empty (the deletion) and the following alleles
	/// read the bracketed sequence.
	/// </summary>
	public class InDel : Polymorphism
	{
		private static string	typeName = "DIP";
		protected static char	BASE_MASK = 'i';

		
		
		public InDel() : this("")
		{
		}



		public InDel(string seq) : this(seq, 0)
		{
		}



		public InDel(string seq, int pos) : base(seq, pos)
		{
			// Index 1 is the first non-empty allele, because 0 is the deletion.
			SelectedAllele = 1;
		}



		/// <summary>
		/// idx is the position of '['. For "AC[GT]A" and idx 2, the closing bracket is at 5,
		/// InDel("GT", 2) is added, and 5 is returned so the caller resumes after it. A missing ']'
		/// makes IndexOf return -1, below idx. "[]" is rejected as empty.
		/// </summary>
		public static int CreateInDel(ArrayList subsequences, string seq, int idx)
		{
			int openSets = idx;
			int closeSets = seq.IndexOf(']', openSets);

			if (closeSets < openSets)
			{
				throw new InvalidInDelException(
					"Missing terminating parenthesis in InDel\n", idx);
			}

			else if (closeSets == openSets + 1) 
			{
				throw new InvalidInDelException(
					"Empty InDel.\n", idx, 2);
			}

			else 
			{		
				InDel inDel = new InDel(seq.Substring(openSets + 1, closeSets - openSets - 1), openSets);

				subsequences.Add(inDel);
			}

			return closeSets;
		}



		public override void SetSequence(string seq)
		{
			ArrayList	alleles = new ArrayList();
			
			// Plain A/C/G/T text becomes a single allele. Any failure falls back to SNP parsing,
			// and an InvalidSNPException from it is reraised with this InDel's Position.
			try 
			{
				ConservedSequenceValidator v = new ConservedSequenceValidator();
				v.Validate(seq);
				alleles.Add(seq);
			}
			catch
			{
				try 
				{
					alleles = SNP.ParseSNP(seq, Position);
					SNP.ToIUPAC(seq);
				}
				catch (Exception ex) 
				{
					if (ex is InvalidSNPException)
						throw new InvalidSNPException(ex.Message, Position);
					else
						throw ex;
				}
			}

			this.alleles = new ArrayList();
			// Every allele index therefore shifts by one, so index 1 holds the first parsed
			// allele.
			this.alleles.Add(""); // silent / missing / deletion
			this.alleles.AddRange(alleles);
			this.sequence = seq;

			// Length tracks the selected allele, not the bracketed text.
			length = ToString().Length;
		}


		/// <summary>
		/// For sequence "GT" shown as "[GT]", AsTyped maps 2 to 1 and 3 to 2. PreferredAllele maps
		/// 1 to 2, and maps its end, 2, to itself. Position 0 always maps to 0.
		/// </summary>
		public override int MapPosition(int pos, SequenceOutputNotation notation)
		{
			if (pos == 0) return 0;
				if (notation == SequenceOutputNotation.Mixed)
				notation = sequenceNotation;

			switch (notation)
			{
				case SequenceOutputNotation.PreferredAllele:
					if (pos == ToString().Length)
						return ToString().Length;
					else
						return pos + 1;
				case SequenceOutputNotation.Expanded:
					if (pos == ExpandedSequence.Length)
						return ExpandedSequence.Length;
					else
						return pos + 1;
				case SequenceOutputNotation.AsTyped:
					if (ToString().Length == 0 || pos < 2)
						return 0;
					else if (pos >= Representation.Length - 1)
						return ToString().Length;
					else
						return pos - 1;
				default:
					throw new Exception("MapPosition only works for PreferredAllele, AsTyped or ExpandedSequence");
			}
		}


		public override void ConcatenateSubsequences(Subsequence s2)
		{
			SetSequence(sequence+s2.ToString());
		}


		/// <summary>
		/// The bases go into the bracket content, and the allele list is then rebuilt from the
		/// result.
		/// </summary>
		public override void InsertBases(string bases, int start, int length, SequenceOutputNotation notation)
		{
			string newSequence = sequence.Insert(start, bases);
			SetSequence(newSequence);
		}


		public override string ToString()
		{
			return (string) alleles[selectedAllele];
		}

		public override string Representation
		{
			get 
			{
				string rep = "[" + sequence + "]";
				return rep;
			}
		}

		public override string ExpandedSequence
		{
			// The expanded form is the last allele in the list.
			get { return (string) alleles[alleles.Count - 1]; }
		}


		public override string ComplementaryRepresentation
		{
			get 
			{
				string rep = "[";
				rep += Sequence.GetComplementarySequence(sequence);
				rep += "]";
				return rep;
			}
		}


		public override string ReverseComplementaryRepresentation
		{
			get 
			{
				string rep = "[";
				rep += Sequence.GetReverseComplementarySequence(sequence);
				rep += "]";
				return rep;
			}
		}


		public override string ComplementarySequence
		{
			get { return Sequence.GetComplementarySequence(ToString()); }
		}


		public override string ReverseComplementarySequence
		{
			// The reverse complement of the selected allele.
			get { return Sequence.GetReverseComplementarySequence(ToString()); }
		}


		public override string ReverseSequence
		{
			get { return ToString(); }
		}


		public override SubsequenceType Type
		{
			get { return SubsequenceType.InDel; }
		}


		public override string TypeName
		{
			get { return typeName; }
		}
	}
}
