/*
 * Pairs a subsequence string with an allele-specificity profile and a left and a right priming
 * position, all stored exactly as passed in and replaceable through the properties. The priming
 * position for a primer direction is chosen from the two stored positions. Instances print as
 * their sequence and sort by it.
 */
using System;

using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// An AllelicSubstring represents a Substring (subsequence of a Sequence) in combination with the required
	/// allele-specificity (i.e. its base patterning) and the priming positions.
	/// </summary>
	public class AllelicSubstring : IComparable
	{
		private string sequence;
		private int[] alleleSpecificityProfile;
		private PrimingPosition leftPrimingPosition;
		private PrimingPosition rightPrimingPosition;

		/// <summary>
		/// The profile array and both positions are stored by reference, so later changes the
		/// caller makes to them show through here.
		/// </summary>
		public AllelicSubstring( string sequence, int[] alleleSpecificityProfile, 
			PrimingPosition leftPrimingPosition, PrimingPosition rightPrimingPosition )
		{
			this.sequence = sequence;
			this.alleleSpecificityProfile = alleleSpecificityProfile;
			this.leftPrimingPosition = leftPrimingPosition;
			this.rightPrimingPosition = rightPrimingPosition;
		}

        public string Sequence
        {
			get { return this.sequence; }
            set { sequence = value; }
        }

		public int[] AlleleSpecificityProfile
		{
			get { return this.alleleSpecificityProfile; }
			set { this.alleleSpecificityProfile = value; }
		}

		public PrimingPosition LeftPrimingPosition
		{
			get { return this.leftPrimingPosition; }
			set { this.leftPrimingPosition = value; }
		}

		public PrimingPosition RightPrimingPosition
		{
			get { return this.rightPrimingPosition; }
			set { this.rightPrimingPosition = value; }
		}

		/// <summary>
		/// A reverse primer takes the left position and any other primer the right one, the same
		/// left-for-reverse choice PrimingSite.PrimingPosition makes.
		/// </summary>
		public PrimingPosition PrimingPosition( bool reversePrimer )
		{
			if( reversePrimer )
				return LeftPrimingPosition;
			else
				return RightPrimingPosition;
		}

        public override string ToString()
        {
			return this.Sequence.ToString();
        }

        /// <summary>
        /// The cast requires obj to be an AllelicSubstring, and the order is the one
        /// string.CompareTo gives for the two sequence strings.
        /// </summary>
        public int CompareTo(object obj)
        {
			return this.Sequence.CompareTo( ((AllelicSubstring) obj).Sequence );
        }
	}
}
