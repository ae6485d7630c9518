using System;
using System.Collections;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>Thermodynamic values of DNA helices.</summary>
	public sealed class Thermodynamics
	{ 
		/// <summary>
		/// Public and writable: assigning it changes the Celsius-to-kelvin offset used by every
		/// deltaG call.
		/// </summary>
		public static double ABSOLUTE_ZERO = -273.15;
		private static Hashtable deltaSTable;
		private static Hashtable deltaHTable;

		private Thermodynamics()
		{
		}


		/// <summary>
		/// Fills hash tables with known entropy and enthalpy dimer values
		/// </summary>
		static Thermodynamics()
		{
			// 25 keys cover every dimer of A, C, G, T and N. Any other character, including
			// lowercase, finds no entry and the unboxing cast throws.
			deltaSTable = new Hashtable (25);
			deltaHTable = new Hashtable (25);

			// Stacking entropies and enthalpies of the base dimers

			deltaSTable.Add ("AA", 240.0);
			deltaSTable.Add ("AC", 173.0);
			deltaSTable.Add ("AG", 208.0);
			deltaSTable.Add ("AT", 239.0);
			deltaSTable.Add ("AN", 215.0);
			deltaSTable.Add ("CA", 129.0);
			deltaSTable.Add ("CC", 266.0);
			deltaSTable.Add ("CG", 278.0);
			deltaSTable.Add ("CT", 208.0);
			deltaSTable.Add ("CN", 220.0);
			deltaSTable.Add ("GA", 135.0);
			deltaSTable.Add ("GC", 267.0);
			deltaSTable.Add ("GG", 266.0);
			deltaSTable.Add ("GT", 173.0);
			deltaSTable.Add ("GN", 210.0);
			deltaSTable.Add ("TA", 169.0);
			deltaSTable.Add ("TC", 135.0);
			deltaSTable.Add ("TG", 129.0);
			deltaSTable.Add ("TT", 240.0);
			deltaSTable.Add ("TN", 168.0);
			deltaSTable.Add ("NA", 168.0);
			deltaSTable.Add ("NC", 210.0);
			deltaSTable.Add ("NG", 220.0);
			deltaSTable.Add ("NT", 215.0);
			deltaSTable.Add ("NN", 203.0);

			deltaHTable.Add ("AA", 91.0);
			deltaHTable.Add ("AC", 65.0);
			deltaHTable.Add ("AG", 78.0);
			deltaHTable.Add ("AT", 86.0);
			deltaHTable.Add ("AN", 80.0);
			deltaHTable.Add ("CA", 58.0);
			deltaHTable.Add ("CC", 110.0);
			deltaHTable.Add ("CG", 119.0);
			deltaHTable.Add ("CT", 78.0);
			deltaHTable.Add ("CN", 91.0);
			deltaHTable.Add ("GA", 56.0);
			deltaHTable.Add ("GC", 111.0);
			deltaHTable.Add ("GG", 110.0);
			deltaHTable.Add ("GT", 65.0);
			deltaHTable.Add ("GN", 85.0);
			deltaHTable.Add ("TA", 60.0);
			deltaHTable.Add ("TC", 56.0);
			deltaHTable.Add ("TG", 58.0);
			deltaHTable.Add ("TT", 91.0);
			deltaHTable.Add ("TN", 66.0);
			deltaHTable.Add ("NA", 66.0);
			deltaHTable.Add ("NC", 85.0);
			deltaHTable.Add ("NG", 91.0);
			deltaHTable.Add ("NT", 80.0);
			deltaHTable.Add ("NN", 80.0);
		}


		/// <summary>
		/// Returns the enthalpy of the helix
		/// (summarized for individual base pairs)
		/// </summary>
		/// <param name="s">Input helix</param>
		/// <returns>Enthalpy of the input helix</returns>
		public static double deltaH (string s)
		{
			double sumDeltaH = 0;

			for(int i=0; i<s.Length-1; i++)
			{
				string dimer = s.Substring (i, 2);

				sumDeltaH += (double) deltaHTable[dimer];
			}

			// Sum scaled by -100, e.g. "AAC": 91+65=156 gives -15600. Strings shorter than 2 give
			// 0.
			return (sumDeltaH * -100);
		}


		/// <summary>
		/// Returns the entropy of the helix
		/// (summarized for individual base pairs)
		/// </summary>
		/// <param name="s">Input helix</param>
		/// <returns>Entropy of the input helix</returns>
		public static double deltaS (string s)
		{
			double sumDeltaS = 0;

			for(int i=0; i<s.Length-1; i++)
			{
				string dimer = s.Substring (i, 2);
				sumDeltaS += (double) deltaSTable[dimer];
			}

			// Sum scaled by -0.1, e.g. "AAC": 240+173=413 gives -41.3.
			return (sumDeltaS * -0.1);
		}


		/// <summary>
		/// Returns the free enthalpy of the helix (Gibbs free energy)
		/// for a given temperature.
		/// </summary>
		/// <param name="s">Input helix</param>
		/// <param name="temperature">Temperature at the moment</param>
		/// <returns>Gibbs free energy of the helix</returns>
		public static double deltaG (string s, double temperature)
		{
			// Celsius to kelvin, then dG = dH - T*dS using the scaled values from deltaH and
			// deltaS.
			double kelvin = temperature - ABSOLUTE_ZERO;
			double dH = deltaH (s);
			double dS = deltaS (s);
			return dH - (kelvin * dS);
		}
	}
}
