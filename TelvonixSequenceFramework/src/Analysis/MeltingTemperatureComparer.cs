/*
 * Orders primers by the distance of their melting temperature from an optimum given at
 * construction, nearest first, with equal distances comparing as 0. For example, with an optimum
 * of 60, a primer at 58 sorts before one at 63.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Collections;

	using Telvonix.SequenceFramework.Sequence;

	public class MeltingTemperatureComparer : IComparer
	{
		private double optimalTm = 0;

		/// <summary>
		/// Constructor.
		/// </summary>
		public MeltingTemperatureComparer(double optimalTm)
		{
			this.optimalTm = optimalTm;
		}

		public int Compare (object p1, object p2)
		{
			return Compare((Primer)p1,(Primer)p2);
		}

		public int Compare(Primer p1, Primer p2)
		{
			double diff1 = Math.Abs(p1.MeltingTemperature-optimalTm);
			double diff2 = Math.Abs(p2.MeltingTemperature-optimalTm);

			if (diff1<diff2)
				return -1;

			if (diff2<diff1)
				return 1;

			return 0;
		}
	}
}
