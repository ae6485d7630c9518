using System;
using System.Xml;
using System.Text;
using System.Globalization;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using System.Collections;

namespace Telvonix.SequenceFramework.Analysis
{
	//
	// DuplexFormationAnalysis analyzes two primers against each other. The penalty depends on how many basepairs that
	// can be formed. Interaction with the polymerase is not included.
	//
	public abstract class GeneralDuplexFormationAnalysis : AnnealingAnalysis, IPenalizing
    {
        /// <summary>
        /// The threshold is picked by whether the 3'-end has any matches. Duplexes with a DeltaG
        /// above it get zero penalty.
        /// </summary>
        protected double maxDeltaGEndMatch;						//! Maximum DeltaG allowed for three end matches
        protected double maxDeltaGEndMismatch;  				//! Maximum DeltaG allowed for three end mismatches
		
		protected abstract double CalculateAnnealingPenalty(Annealing annealing);

		#region Constructors
		
		/// <summary>
		/// This parameterless constructor reads no setup, so both DeltaG limits stay 0.
		/// </summary>
		public GeneralDuplexFormationAnalysis()
        {}

		public GeneralDuplexFormationAnalysis(XmlNode setup, XmlNode warnings, AssayType assayType, PrimerReactionType primerReactionType)
			: base(setup, warnings, assayType, primerReactionType)
        {
			CultureInfo myCulture = new CultureInfo(1033, false);

			// Both nodes are required. A missing one throws here, and unlike the other
			// constructors it is not wrapped in a NorlaroException.
			maxDeltaGEndMatch = Double.Parse(setup.SelectSingleNode("MethodParameters/MaxDeltaGEndMatch").InnerText, myCulture.NumberFormat);
			maxDeltaGEndMismatch = Double.Parse(setup.SelectSingleNode("MethodParameters/MaxDeltaGEndMismatch").InnerText, myCulture.NumberFormat);
		}
		#endregion

		/// <summary>
		/// Analyzes a primer pair ( or a sequencingprimer and nested pcr primer) for duplex formation
		/// </summary>
		/// <param name="p1">The first primer</param>
		/// <param name="p2">the second primer</param>
		/// <returns>AnalysisStepResult</returns>
		public virtual AnalysisStepResult Analyze(Primer p1, Primer p2)
		{
			try
			{
				result = new AnalysisStepResult(Type, Name, Description);
				result.ScoreWeight = ScoreWeight;

				NumberFormatInfo numberFormat = new CultureInfo(1033).NumberFormat;
			
				// No duplexes leaves result.Penalty unset and adds no warning.
				ArrayList duplices = CalcAllDuplices(p1, p2);
				if (duplices.Count > 0)
				{
					duplices.Sort();

					// Create a format switch <00i>
					int strSize = duplices.Count.ToString().Length;

					int j = 1;
					// The cap is applied to every duplex before the first one is read as the
					// overall penalty, so that value never exceeds 100.
					foreach (Duplex duplex in duplices)
					{
						// cap and lower the penalty of the duplex formation
						if (duplex.Penalty > Convert.ToDouble(100.0))
							duplex.Penalty = Convert.ToDouble(100.0);

						// store results if the penalty is larger than zero
						if (duplex.Penalty > 0.5)
						{
							StringBuilder s = new StringBuilder(duplex.Annealing.ToAnnotatedString(false));
							s.Append("\n\n  Penalty: ");
							s.AppendFormat(numberFormat, "{0:0}", duplex.Penalty);
							
							AddResult("Duplex " + j.ToString().PadLeft(strSize, '0'), s.ToString(), false);
							// j only advances for listed duplexes, so the labels stay consecutive
							// even when some duplexes are skipped.
							j++;
						}
					}
					// The first element after sorting is reported as the pair's penalty, so
					// changing Duplex ordering changes this result.
					double penalty = ((Duplex)duplices[0]).Penalty;
					result.Penalty = penalty;
					AddWarning(penalty);
				}

				return result;
			}
			catch (Exception e)
			{
				throw new NorlaroException("Duplex formation analysis failed.", e);
			}
		}
		
		public virtual void Penalize(object obj)
		{
			Duplex duplex = (Duplex)obj;
			// Too few matches means no penalty. The DeltaG check and the full calculation are
			// skipped.
			if (minMatches > duplex.Annealing.Matches)
			{
				duplex.Penalty = 0;
				return;
			}

			double maxDelta;
			if (duplex.Annealing.ThreeEndMatches > 0)
				maxDelta = maxDeltaGEndMatch;
			else
				maxDelta = maxDeltaGEndMismatch;


			// Only a DeltaG at or below the limit (more stable) is scored.
			if (maxDelta < duplex.Annealing.DeltaG())
			{
				duplex.Penalty = 0;
			}
			else
			{
				//involves calculation
				duplex.Penalty = CalculateAnnealingPenalty(duplex.Annealing);
			}
	}
		/// <summary>
		/// Offsets run from -(p2 length) + minMatches to (p1 length) - minMatches, inclusive. For
		/// example, two 20-mers with minMatches 4 give offsets -16..16, 33 alignments. Alignments
		/// with fewer than minMatches matches are dropped.
		/// </summary>
		protected virtual ArrayList CalcAllDuplices(Primer p1, Primer p2)
		{			
			ArrayList duplexes = new ArrayList();
			string vfSeq = p1.ToString();
			string vrSeq = p2.ReverseSequence;

			// Shift the sequences so that all match-combinations are processed. Start 
			// with the match of minimum size in the upper right corner /
			//                (primerLen-primer) 
			//                               /
			//                              /
			//                             /
			//                            /-- (This is the 3'-end)
			//                           /
			//                          /
			//                         /
			//                        /
			//                       /
			//                      /
			//           (primer) --
			int start = -vrSeq.Length + minMatches;

			// End with the match of minimum size in the lower left
			//                (primerLen-primer) --
			//                                      \
			//                                       \
			//                                        \
			//                                         \
			//                                          \-- (This is the 3'-end)
			//                                           \
			//                                            \
			//                                             \
			//                                              \
			//                                               \
			//                                                \
			//                             (primer) -----------
			int end = vfSeq.Length - minMatches;

			// Loop from start to end and skip each position with too few matches.
			for (int i = start; i <= end; i++)
			{					
				Duplex d = new Duplex(
					new Annealing(vfSeq, vrSeq, i, vfSeq.Length, true),
					this as IPenalizing);

				if (d.Matches < minMatches)
					continue;
				
				duplexes.Add(d);
			}
			return duplexes;
		}
    }
}
