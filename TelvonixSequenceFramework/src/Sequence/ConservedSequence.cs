/*
 * Stores a run of plain bases inside a larger sequence, where the typed, preferred and expanded
 * forms are the same text. SetSequence and InsertSequence check the new text with
 * ConservedSequenceValidator before storing it, and ConcatenateSubsequences goes through
 * SetSequence. Each of them shifts any error position by this subsequence's Position and resets
 * length to match the stored text. The complement and reverse views are computed on demand through
 * the static helpers on Sequence.
 */
using System;

using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// ConservedSequence holds a sequence of conserved bases as part of a SequencedRegion. 
	/// It exists as a subsequence of a sequenced region and inherits Contains<br />
	/// </summary>
	public class ConservedSequence : Subsequence 
	{

		public ConservedSequence() : this("")
		{
		}



		public ConservedSequence(string seq) : this(seq, 0)
		{
		}


		public ConservedSequence(string seq, int pos) : base(seq, pos) {}


		public override SubsequenceType Type
		{
			get { return SubsequenceType.Conserved; }
		}



		/// <summary>
		/// Replaces length characters at start with newSeq. With "ACGTAC", start 2 and length 2
		/// give "AC"+newSeq+"AC". If the span reaches or passes the end, everything from start on
		/// is replaced: start 4 and length 5 give "ACGT"+newSeq. A start at or past the end
		/// appends.
		/// </summary>
		public override	void InsertSequence(string newSeq, int start, int length, SequenceOutputNotation notation)
		{
			string s = sequence;
			if (s == null) s = "";

			try
			{
				ConservedSequenceValidator v = new ConservedSequenceValidator();
				v.Validate(newSeq);
			}
			catch(SequenceValidationException sve) 
			{
				// The validator reports an offset within the checked text, and adding Position
				// shifts it by where this subsequence begins.
				sve.Position += Position;
				throw sve;
			}

			if (start + length < s.Length)
			{
				s = s.Remove(start, length);
				s = s.Insert(start, newSeq);
			}
			else if (start < s.Length)
				s = s.Substring(0, start) + newSeq;
			else
				s += newSeq;

			sequence = s;
			this.length = sequence.Length;
		}

		/// <summary>
		/// Typed text and selected text are identical here, so offsets need no conversion.
		/// </summary>
		public override int MapPosition(int pos, SequenceOutputNotation notation)
		{
			return pos;
		}

		public override void ConcatenateSubsequences(Subsequence s2)
		{
			// Joined text is revalidated; a character other than A, C, G or T from s2 throws and
			// leaves the old text in place.
			SetSequence(sequence+s2.ToString());
		}

		public override void SetSequence(string seq)
		{
			try
			{
				ConservedSequenceValidator v = 
					new ConservedSequenceValidator();
				v.Validate(seq);
			}
			catch (SequenceValidationException sve)
			{
				sve.Position += Position;
				throw sve;
			}

			sequence = seq;
			length = sequence.Length;
		}
		

		public override string ToString()
		{

			return sequence;
		}

		public override string Representation
		{
			get 
			{
			    return sequence;
			}
		}

		public override string ExpandedSequence
		{
			get { return ToString(); }
		}

		public override string ComplementaryRepresentation
		{
			get { return ComplementarySequence;	}
		}

		public override string ReverseComplementaryRepresentation
		{
			get { return ReverseComplementarySequence; }
		}

		public override string ComplementarySequence
		{
			get 
			{
				return Sequence.GetComplementarySequence(sequence);
			}
		}

		public override string ReverseComplementarySequence
		{
			get
			{
				return Sequence.GetReverseComplementarySequence(sequence);
			}
		}

		public override string ReverseSequence
		{
			get
			{
				return Sequence.GetReverseSequence(sequence);
			}
		}


		public override string Xml
		{
			get
			{
				return base.Xml;
			}
			set
			{
				base.Xml = value;
			}
		}
	}
}
