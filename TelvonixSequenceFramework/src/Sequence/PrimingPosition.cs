/*
 * Marks a priming point as an offset within a target subsequence. Two positions are equal only
 * when they refer to the same target instance and have the same offset. The ==, !=, Equals and
 * GetHashCode members all apply this identity-based rule, so positions work consistently as keys
 * in hash-based collections.
 */
using System;

using Telvonix.SequenceFramework.Analysis;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// A PrimingPosition defines a subsequence-relative (target) offset from which an annealing begins.
	/// </summary>
	public class PrimingPosition
	{
		private Subsequence target;
		private int offset;

		/// <summary>
		/// Leaves Target null and Offset 0 until the setters fill them in.
		/// </summary>
		public PrimingPosition()
		{
		}

		public PrimingPosition( Subsequence tgt, int offset )
		{
			this.target = tgt;
			this.offset = offset;
		}

		public static bool operator == (PrimingPosition p1, PrimingPosition p2)
		{
			if ( (object)p1 == null && (object)p2 == null )
			{
				return true;
			}

			if ( (object)p1 == null || (object)p2 == null )
			{
				return false;
			}

			return ( (object)p1.Target == (object)p2.Target && p1.Offset == p2.Offset );
		}

		public static bool operator != (PrimingPosition p1, PrimingPosition p2)
		{
			return !(p1 == p2);
		}

		public override int GetHashCode()
		{
			// Uses the target's identity hash rather than its own hash, so it agrees with the
			// reference comparison in ==.
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode( target ) ^ offset;
		}

		public override bool Equals(object obj)
		{
			// For any object that is not a PrimingPosition, this falls back to the base class's
			// reference equality.
			if (obj is PrimingPosition)
				return (this == (PrimingPosition) obj);
			else
				return base.Equals (obj);
		} // Equals

		public Subsequence Target
		{
            get { return target; }
            set { target = value; }
		}

		public int Offset
		{
            get { return offset; }
            set { offset = value; }
		}
	}
}
