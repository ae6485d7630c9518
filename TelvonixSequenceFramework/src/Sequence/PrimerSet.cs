/*
 * Scores one PCR primer pair together with one sequencing primer. Each constructor call, primer
 * assignment and added analysis result recomputes the penalty from the PCR pair and this set's own
 * step results. Only an explicit CalculatePenalty call adds the sequencing primer's penalty and
 * applies the band limits that MaxPenalty drives. Assigning a primer also rechecks that the
 * sequencing primer lies inside the PCR amplicon. Score, the XML output, equality and hashing all
 * build on the primers and on this penalty.
 */
using System;
using System.Globalization;
using System.Text;

using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// PrimerSet is a set of PCR and sequencing primers that are used together in an
	/// experiment.
	/// </summary>
	public class PrimerSet : IAnalyzable, IXml
	{
		private AnalysisResult analysisResults;
		private PCRPrimerPair pcrPrimers;
		private SequencingPrimer sequencingPrimer;
		private int id;
		/// <summary>
		/// Ranges from 0 to 100, and whichever of the two Calculate methods ran last sets it.
		/// </summary>
		private double penalty = 0;
		private bool bManualEdited;

		/// <summary>
		/// Stays true whenever either primer is null, because SetValidity only tests sets that have
		/// both primers.
		/// </summary>
		private bool validSet = true;

		/// <summary>
		/// With no primers and no results the penalty works out to sqrt(0) = 0 and the set counts
		/// as valid.
		/// </summary>
		public PrimerSet(): this( null, null )
		{
		}

		public PrimerSet( PCRPrimerPair pcr, SequencingPrimer seqPrim )
		{
            analysisResults = new AnalysisResult();
			pcrPrimers = pcr;
			sequencingPrimer = seqPrim;
			bManualEdited = false;
			CalculatePenaltyWithoutSequencingPrimer();

			SetValidity();
		}

		/// <summary>
		/// Returns the forward PCR primer when the sequencing primer reads in reverse, otherwise
		/// the reverse PCR primer, so it needs both primers to be set.
		/// </summary>
		public PCRPrimer BiotinylatedPrimer
		{
			get
			{
				if( sequencingPrimer.Reverse )
				{
					return pcrPrimers.ForwardPrimer;
				}
				else
				{
					return pcrPrimers.ReversePrimer;
				}
			}
		}

        public PCRPrimerPair PCRPrimers 
		{
			get
			{
				return pcrPrimers;
			}

			set
			{
				pcrPrimers = value;
				CalculatePenaltyWithoutSequencingPrimer();

				SetValidity();
			}
		}

        public SequencingPrimer SequencingPrimer 
		{
			get
			{
				return sequencingPrimer;
			}

			set
			{
				sequencingPrimer = value;
				// Recomputes the penalty without the sequencing primer, so a penalty from an
				// earlier CalculatePenalty call is replaced here.
				CalculatePenaltyWithoutSequencingPrimer();

				SetValidity();
			}
		}

		public void AddAnalysisResult( AnalysisStepResult result )
		{
			analysisResults.AddAnalysisResult( result );
			CalculatePenaltyWithoutSequencingPrimer();
		}

		public AnalysisResult AnalysisResult
        {
			get
			{
				return analysisResults;
			}
		}

		public double Penalty
		{
			get
			{
				return penalty;
			}
		}

		/// <summary>
		/// Combines the sequencing primer penalty, the PCR pair penalty and each step penalty times
		/// its weight as the square root of the sum of their squares. For example, a sequencing
		/// primer at 30 and a PCR pair at 40 with no steps give sqrt(900 + 1600) = 50.
		/// </summary>
		public void CalculatePenalty()
		{
			double tmpScore = 0;
			double seqScore = 0;
			double pcrScore = 0;

            //Subsequencing primer penalty
			if( this.SequencingPrimer != null )
            {
			    this.SequencingPrimer.CalculatePenalty();
				seqScore = this.SequencingPrimer.Penalty;
            }

			//PCR primer penalty			
			if( PCRPrimers != null )
            {
                PCRPrimers.CalculatePenalty();
				pcrScore = PCRPrimers.Penalty;
            }    

			// A single component at the maximum of 100 makes the whole set 100, with no band
			// adjustment.
			if( seqScore == 100 || pcrScore == 100 )
			{
				penalty = 100;
				return;
			}

			tmpScore = System.Math.Pow(seqScore, 2) + System.Math.Pow(pcrScore, 2);

			if( AnalysisResult != null && AnalysisResult.Count > 0 )
			{
                foreach (AnalysisStepResult stepResult in AnalysisResult.Values)
				{
					if( stepResult.Penalty == 100 )
					{
						penalty = 100;
						return;
					}

                    tmpScore += System.Math.Pow(stepResult.Penalty * stepResult.ScoreWeight, 2);
				}
			}

			penalty = System.Math.Sqrt(tmpScore);

			// Capped at 100, so Score never goes below 0.
			if ( penalty > 100 )
			{
				penalty = 100;
			}

			// bad-boy penalties
			{
				// Limits the penalty by the worst weighted step found in MaxPenalty. If that step
				// is above 50, a penalty under 12 becomes 13. Otherwise a penalty of 40 or more
				// becomes 39, and if the step is also below 25, a penalty of 12 or more becomes
				// 11. For example, a penalty of 50 with a worst step of 30 becomes 39, and a
				// penalty of 20 with a worst step of 10 becomes 11.
				double maxPenalty = this.MaxPenalty();
				if ( maxPenalty > 50 )
				{
					if( penalty < 12 )
					{	penalty = 13;  }
				}
				else if ( penalty >= 40 )
				{
					penalty = 39;
				}

				if( maxPenalty < 25 && penalty >= 12 )
				{
					penalty = 11;
				}
			}

		}

		public bool ValidSet
		{
			get
			{
				return validSet;
			}
		}

		/// <summary>
		/// The sequencing primer's span, from GlobalPrimingPosition to GlobalPrimingPosition +
		/// Length, must start no earlier than the forward primer and end no later than the reverse
		/// primer's end. For example, with a forward primer starting at 100 and a reverse primer at
		/// 300 of length 20 (end 320), a sequencing primer at 310 of length 15 ends at 325, so the
		/// set is invalid.
		/// </summary>
		private void SetValidity()
		{
			validSet = true;

			//Sequencing primer must fit
			if( this.SequencingPrimer != null && PCRPrimers != null )
			{
				int seq_priming_position_end = this.SequencingPrimer.GlobalPrimingPosition + this.SequencingPrimer.Length;
				int seq_priming_position_start = this.SequencingPrimer.GlobalPrimingPosition;

				int rev_primer_priming_end = PCRPrimers.ReversePrimer.GlobalPrimingPosition + PCRPrimers.ReversePrimer.Length;
				int fwd_primer_priming_start = PCRPrimers.ForwardPrimer.GlobalPrimingPosition;

				if ((seq_priming_position_end > rev_primer_priming_end) || (seq_priming_position_start < fwd_primer_priming_start))
				{
					validSet = false;
				}
			}
		}

		/// <summary>
		/// Uses the same root of the sum of squares as CalculatePenalty but leaves out the
		/// sequencing primer and the band limits. For example, a PCR pair at 30 and one step of 20
		/// with weight 2 give sqrt(900 + 1600) = 50.
		/// </summary>
		public void CalculatePenaltyWithoutSequencingPrimer()
		{
			double tmpScore = 0;
			double pcrScore = 0;

			//PCR primer penalty			
			if( PCRPrimers != null )
			{
                PCRPrimers.CalculatePenalty();
				pcrScore = PCRPrimers.Penalty;
			}    

			if( pcrScore == 100 )
			{
				penalty = 100;
				return;
			}

			tmpScore = System.Math.Pow(pcrScore, 2);

			if( AnalysisResult != null && AnalysisResult.Count > 0 )
			{
                foreach (AnalysisStepResult stepResult in AnalysisResult.Values)
				{
					if( stepResult.Penalty == 100 )
					{
						penalty = 100;
						return;
					}

                    tmpScore += System.Math.Pow(stepResult.Penalty * stepResult.ScoreWeight, 2);
				}            
			}

			penalty = System.Math.Sqrt(tmpScore);

			if ( penalty > 100 )
			{
				penalty = 100;
			}
		}

		/// <summary>
		/// Only steps with a positive weight count toward the maximum, and a null or empty result
		/// set gives 0.
		/// </summary>
		private double MaxPenaltyFromAnalysisResult(AnalysisResult ar)
		{
			double maxPenalty = 0.0;

			if( ar != null && ar.Count > 0 )
			{
                foreach (AnalysisStepResult stepResult in ar.Values)
				{
					if (stepResult.ScoreWeight > 0)
					{
						maxPenalty = System.Math.Max(maxPenalty, stepResult.Penalty);
					}
				}            
			}
			return maxPenalty;
		}

		/// <summary>
		/// Takes the highest penalty across six result sets: this set's own, the sequencing
		/// primer's, that primer's S2A's, the PCR pair's, and each PCR primer's.
		/// </summary>
		public double MaxPenalty()
		{
			double maxPenalty = 0.0;

			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.AnalysisResult));
			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.SequencingPrimer.AnalysisResult));
			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.SequencingPrimer.S2A.AnalysisResult));
			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.PCRPrimers.AnalysisResult));
			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.PCRPrimers.ForwardPrimer.AnalysisResult));
			maxPenalty = System.Math.Max(maxPenalty, this.MaxPenaltyFromAnalysisResult(this.PCRPrimers.ReversePrimer.AnalysisResult));
			return maxPenalty;
		}

		public double Score
		{
			get
			{
				return 100 - Penalty;
			}
		}

		public string BriefXml
		{
			get
			{
				NumberFormatInfo numberFormatInfo = new CultureInfo (1033, false).NumberFormat;
				StringBuilder sb = new StringBuilder();
				sb.Append("<PrimerSet>");
				// The same rounded score feeds both the Score element and the quality name, so the
				// two always match.
				int s = (int)System.Math.Round( Score );
				sb.Append("<Score>" + s + "</Score>" );
				sb.Append("<Quality>" + Scoring.GetQualityName(s) + "</Quality>");

				// Add the pcr primer pair
				sb.Append( pcrPrimers.BriefXml );
				// Add the sequencing primer
				sb.Append( sequencingPrimer.BriefXml );
				// Add the analysis steps
				sb.Append( analysisResults.BriefXml );

				sb.Append("</PrimerSet>");
				return sb.ToString();
			}
		}


		public string Xml
		{
			get
			{
				NumberFormatInfo numberFormatInfo = new CultureInfo (1033, false).NumberFormat;
				StringBuilder xml = new StringBuilder("<PrimerSet>");
				int s = (int) System.Math.Round( Score );
				xml.Append("<Score>" + s + "</Score>" );
				xml.Append("<Quality>" + Scoring.GetQualityName(s) + "</Quality>");

				// Add the pcr primer pair
				xml.Append( pcrPrimers.Xml );
				// Add the sequencing primer
				xml.Append( sequencingPrimer.Xml );
				// Add the analysis steps
				xml.Append( analysisResults.Xml );

				xml.Append("</PrimerSet>");
				return xml.ToString();
			}

			set
			{
				throw new Exception( "Method not implemented: PCRPrimerPair.Xml.Set" );
			}
		}

		public bool ManualEdited
		{
			get
			{
				return bManualEdited;
			}
			set
			{
				bManualEdited = value;
			}
		}

		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		/// <summary>
		/// Hashes the same values that Equals compares, so equal sets hash equally. Null parts are
		/// skipped, and unchecked lets the multiply-and-add steps wrap around on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				if( sequencingPrimer != null )
				{
					hash = hash * 31 + sequencingPrimer.ToString().GetHashCode();
					hash = hash * 31 + sequencingPrimer.Reverse.GetHashCode();
				}
				if( pcrPrimers != null && pcrPrimers.ForwardPrimer != null )
				{
					hash = hash * 31 + pcrPrimers.ForwardPrimer.ToString().GetHashCode();
				}
				if( pcrPrimers != null && pcrPrimers.ReversePrimer != null )
				{
					hash = hash * 31 + pcrPrimers.ReversePrimer.ToString().GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// Two sets are equal when their primer texts and sequencing direction match, whatever
		/// their Id, penalty or ManualEdited flag.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == null)
				return false;
			else
				return 
					(((PrimerSet)o).sequencingPrimer.ToString() == this.sequencingPrimer.ToString() &&
					((PrimerSet)o).pcrPrimers.ForwardPrimer.ToString() == this.pcrPrimers.ForwardPrimer.ToString() &&
					((PrimerSet)o).pcrPrimers.ReversePrimer.ToString() == this.pcrPrimers.ReversePrimer.ToString() &&
					((PrimerSet)o).sequencingPrimer.Reverse == this.sequencingPrimer.Reverse);
		}

		public static bool operator == (PrimerSet a, PrimerSet b)
		{
			// The casts to object test for null by reference, so the check does not call this
			// overloaded operator again.
			if ( (object)a == null && (object)b == null )
			{
				return true;
			}

			if ( (object)a == null || (object)b == null )
			{
				return false;
			}

			return a.Equals(b);
		}

		public static bool operator != (PrimerSet a, PrimerSet b)
		{
			if ( (object)a == null && (object)b == null )
			{
				return false;
			}

			if ( (object)a == null || (object)b == null )
			{
				return true;
			}

			return !a.Equals(b);
		}

        
    }
}
