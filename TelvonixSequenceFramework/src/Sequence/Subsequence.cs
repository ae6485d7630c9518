using System;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Subsequence is the parent class to all the elements, which can make up a
	/// Sequence. It is abstract as it cannot exist on  its own, and can only be
	/// an element of a Sequence.
	/// </summary>
	public abstract class Subsequence : Sequence
	{
		/* Position surrogates from Sequence >>>>>> */
		private Subsequence		nextSubsequence = null;
		private Subsequence		previousSubsequence = null;
		/* <<<<<< */



		public Subsequence() : this("")
		{
		}



		public Subsequence(string seq) : this(seq, 0)
		{
		}



		public Subsequence(string seq, int pos) : base(seq, pos)
		{
		}



		#region Position surrogates from Sequence

		/// <summary>
		/// Assigns this element's start in preferred-allele, as-typed and expanded coordinates,
		/// then walks the chain forward. Each next element starts where this one ends, so ToString,
		/// Representation and ExpandedSequence must already reflect current content before this is
		/// called.
		/// </summary>
		public void UpdatePositions(int posInPref, int posInRepr, int posInExp)
		{
			position = posInPref;
			posInRepresentation = posInRepr;
			posInExpanded = posInExp;

			if(nextSubsequence != null)
			{
				// Recursion follows NextSubsequence to the end of the chain, so the chain must not
				// loop back on itself.
				nextSubsequence.UpdatePositions(
					posInPref+ToString().Length,
					posInRepr+Representation.Length,
					posInExp+ExpandedSequence.Length);
			}
		}

		public override int Position
		{
			get { return position; }
		}

		public override int PosInRepresentation
		{
			get { return posInRepresentation; }
		}


		/// <summary>
		/// NextSubsequence and PreviousSubsequence are plain links; setting one side does not
		/// update the other.
		/// </summary>
		public Subsequence NextSubsequence	
		{
			get { return nextSubsequence; }
			set { nextSubsequence = value; }
		}

		public Subsequence PreviousSubsequence
		{
			get { return previousSubsequence; }
			set { previousSubsequence = value; }
		}
		#endregion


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


		public abstract SubsequenceType		Type {get; }

		public abstract int			MapPosition(int pos, SequenceOutputNotation notation);
		public abstract void		ConcatenateSubsequences(Subsequence s2);

		public abstract override string	ComplementarySequence {get; }
		public abstract override string	ReverseComplementarySequence {get; }
		public abstract override string	ReverseSequence {get; }
	}
}
