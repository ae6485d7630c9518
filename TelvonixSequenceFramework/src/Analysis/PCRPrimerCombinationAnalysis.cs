/*
 * Pairs every forward PCR primer with every reverse primer and returns the pairs sorted. The
 * constructor reads amplicon length limits from the general settings node.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System;
	using System.Globalization;
	using System.Xml;

	using Telvonix.SequenceFramework.Exceptions;
	using Telvonix.SequenceFramework.Sequence;

	public class PCRPrimerCombinationAnalysis : AnalysisStep
	{
		#region Member variables and properties
        private int minAmpliconLength;
		private int maxAmpliconLength;
		#endregion

		#region Constructor
		public PCRPrimerCombinationAnalysis(XmlNode xml, XmlNode general, XmlNode warnings, AssayType assayType) : base (xml, warnings, assayType)
		{
			// Both limits are parsed with en-US number rules; a missing node or a bad number is
			// rethrown wrapped.
			try
			{
				CultureInfo enUS = new CultureInfo ("en-US");
				minAmpliconLength = int.Parse (general.SelectSingleNode ("MinAmpliconLength " ).InnerText, enUS.NumberFormat);
				maxAmpliconLength = int.Parse (general.SelectSingleNode ("MaxAmpliconLength " ).InnerText, enUS.NumberFormat);
			}
			catch (Exception ex)
			{
				throw new NorlaroException ("PCR Combination analysis initialization failed.", ex);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sorts both input collections in place, then builds the full cross product. 3 forward and
		/// 4 reverse primers give 12 pairs, and an empty side gives an empty result.
		/// </summary>
		public PrimerCollection CombinePrimers (PrimerCollection forward, PrimerCollection reverse)
		{
			PrimerCollection combinedPrimers = new PrimerCollection ();

			forward.Sort ();
			reverse.Sort ();
			
			foreach (PCRPrimer f in forward)
			{
				foreach (PCRPrimer r in reverse)
				{
					PCRPrimerPair pair = new PCRPrimerPair (f, r);
					combinedPrimers.Add (pair);
				}
			}

			combinedPrimers.Sort ();

			return combinedPrimers;
		}
		#endregion
	}
}
