/*
 * Orders primers by how far their length lies from an optimum, or by plain length when the optimum
 * is negative.
 */
using System;
using System.Collections;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis
{
	public class PrimerLengthComparer : IComparer
	{
		double optimumLength = 0.0;
		
		public PrimerLengthComparer(double optimumLength)
		{
			this.optimumLength = optimumLength;
		}

		public int Compare(Object p1, Object p2)
		{
			return Compare((Primer)p1, (Primer)p2);
		}
		public int Compare(Primer p1, Primer p2)
		{
			if (this.optimumLength < 0)
			{
				return p1.Length - p2.Length;
			}
			else
			{
				// The difference is truncated to int, so gaps under one count as equal; for
				// example, optimum 20.3 ranks lengths 20 and 21 the same.
				return (int)(Math.Abs(p1.Length - this.optimumLength) - Math.Abs(p2.Length - this.optimumLength));
			}
		}
	}
}
