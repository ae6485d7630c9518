/*
 * Holds a forward and a reverse PCR primer, the amplicon between them, pair-level analysis results
 * and a combined penalty. When both primers are present, the forward primer's Template rebuilds
 * the amplicon in the constructor, in either primer setter and in the Xml setter. The penalty is
 * recalculated in those same places and in AddAnalysisResult. It merges weighted step penalties
 * with both primers' own penalties as a capped root of summed squares. Score is 100 minus the
 * penalty, and CompareTo ranks pairs by Score.
 */
using Telvonix.SequenceFramework.Analysis;
using System;
using System.Xml;
using System.Text;
using System.Globalization;

namespace Telvonix.SequenceFramework.Sequence
{
	public class PCRPrimerPair : IAnalyzable, IComparable, Telvonix.SequenceFramework.Interfaces.IXml
	{
		/* Fields */
		private AnalysisResult analysisResults;
		private PCRPrimer forwardPrimer;
		private PCRPrimer reversePrimer;
		/// <summary>
		/// Stays null until both primers are set, because only the forward primer's Template builds
		/// it from the two primers.
		/// </summary>
		private Template amplicon;
		private AnalysisStepResult reverseTemplateLoops;
		private AnalysisStepResult forwardTemplateLoops;

		private double penalty = 0;
		private int Id = 0;

		/// <summary>
		/// With both primers null, no amplicon is built and there are no results yet, so the
		/// penalty starts at 0.
		/// </summary>
		public PCRPrimerPair()
			: this(null, null)
		{
		}

		public PCRPrimerPair(PCRPrimer fwd, PCRPrimer rev)
		{
			analysisResults = new AnalysisResult();
			forwardPrimer = fwd;
			reversePrimer = rev;
			if (forwardPrimer != null && reversePrimer != null)
			{
				amplicon = forwardPrimer.Template.PCRAmplicon(forwardPrimer, reversePrimer);
			}
            CalculatePenalty();
		}

		public AnalysisStepResult ReverseTemplateLoops
		{
			get
			{
				return reverseTemplateLoops;
			}
			set
			{
				reverseTemplateLoops = value;
			}
		}

		public AnalysisStepResult ForwardTemplateLoops
		{
			get
			{
				return forwardTemplateLoops;
			}
			set
			{
				forwardTemplateLoops = value;
			}
		}

		public virtual int CompareTo(object o)
		{
			// Throws InvalidCastException for anything that isn't a PCRPrimerPair.
			return this.CompareTo((PCRPrimerPair)o);
		}

		public virtual int CompareTo(PCRPrimerPair primerPair)
		{
			// The cast truncates toward zero. Scores 80.7 and 80.2 give 0 and count as equal, and
			// 62.6 against 70 gives -7. A higher score compares greater, so an ascending sort puts
			// the worst pair first.
			return (int)(this.Score - primerPair.Score);
		}

		public Template Amplicon
		{
			get
			{
				return amplicon;
			}
		}

		public PCRPrimer ForwardPrimer
		{
			get
			{
				return forwardPrimer;
			}
			set
			{
				forwardPrimer = value;
				// The amplicon is rebuilt only when both primers are non-null, so setting one to
				// null keeps the previous amplicon.
				if (forwardPrimer != null && reversePrimer != null)
				{
					amplicon = forwardPrimer.Template.PCRAmplicon(forwardPrimer, reversePrimer);
				}
				this.CalculatePenalty();
			}
		}

		public PCRPrimer ReversePrimer
		{
			get
			{
				return reversePrimer;
			}
			set
			{
				reversePrimer = value;
				if (forwardPrimer != null && reversePrimer != null)
				{
					amplicon = forwardPrimer.Template.PCRAmplicon(forwardPrimer, reversePrimer);
				}
				this.CalculatePenalty();
			}
		}

		public AnalysisResult AnalysisResult
		{
			get
			{
				return analysisResults;
			}
		}

		public void AddAnalysisResult(AnalysisStepResult result)
		{
			analysisResults.AddAnalysisResult(result);
			this.CalculatePenalty();
		}

		public int ID
		{
			get
			{
				return Id;
			}
			set
			{
				Id = value;
			}
		}

		public double Penalty
		{
			get
			{
				return penalty;
			}
		}

		public void CalculatePenalty()
		{
			penalty = 0;
			// Each present primer first recalculates its own penalty, so its Penalty value is
			// current when it is folded in below.
			if (this.forwardPrimer != null)
			{
				this.forwardPrimer.CalculatePenalty();
			}
			if (this.reversePrimer != null)
			{
				this.reversePrimer.CalculatePenalty();
			}
			// Without pair-level results the pair's penalty stays 0, whatever the primers' own
			// penalties are.
			if (analysisResults != null && analysisResults.Count > 0)
			{
				double squaresToSum = 0;
				foreach (AnalysisStepResult asr in analysisResults.Values)
				{
					// A pair-level step at exactly 100 forces the maximum whatever its weight, and
					// the sum stops there.
					if (asr.Penalty == 100.0)
					{
						penalty = 100.0;
						return;
					}
					squaresToSum += Math.Pow(asr.Penalty * asr.ScoreWeight, 2);
				}

				// Primer penalties enter unweighted and are read through the properties, so both
				// primers must be set once results exist.
				if (this.ForwardPrimer.Penalty == 100.0)
				{
					penalty = 100.0;
					return;
				}
				squaresToSum += Math.Pow(this.ForwardPrimer.Penalty, 2);

				if (this.ReversePrimer.Penalty == 100.0)
				{
					penalty = 100.0;
					return;
				}
				squaresToSum += Math.Pow(this.ReversePrimer.Penalty, 2);

				// Example: steps 30 at weight 1 and 40 at weight 0.5 give 900 + 400, and primer
				// penalties 10 and 0 add 100. The square root of 1400 is about 37.4, which makes
				// the Score about 62.6. Larger sums are capped at 100.
				penalty = Math.Sqrt(squaresToSum);
				if (penalty > 100)
				{
					penalty = 100;
				}
			}
		}

		public double Score
		{
			get
			{
				return (100.0 - this.Penalty);
			}
		}

		public string BriefXml
		{
			get
			{
				// The en-US format keeps '.' as the decimal separator whatever the thread culture.
				// "{0:0}" rounds the score to a whole number, so 62.6 is written as 63.
				NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
				StringBuilder sb = new StringBuilder();

				sb.Append("<PCRPrimerPair>");
				sb.Append("<Score>");
				sb.AppendFormat(nfi, "{0:0}", this.Score);
				sb.Append("</Score>");
				sb.Append("<AmpliconLength>");
				sb.Append(this.Amplicon.Length);
				sb.Append("</AmpliconLength>");
				sb.Append("<GCContent>");
				sb.AppendFormat(nfi, "{0:0.0}", this.Amplicon.GCContent);
				sb.Append("</GCContent>");				
				sb.Append(forwardPrimer.BriefXml);
				sb.Append(reversePrimer.BriefXml);
				sb.Append(analysisResults.BriefXml);
				sb.Append("</PCRPrimerPair>");

				return sb.ToString();
			}
		}

		public string Xml
		{
			get
			{
				NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
				StringBuilder sb = new StringBuilder("<PCRPrimerPair>");
				
				sb.Append("<Score>");
				sb.AppendFormat(nfi, "{0:0}", this.Score);
				sb.Append("</Score>");
				sb.Append("<AmpliconLength>");
				sb.Append(this.Amplicon.Length);
				sb.Append("</AmpliconLength>");
				sb.Append("<GCContent>");
				sb.AppendFormat(nfi, "{0:0.0}", this.Amplicon.GCContent);
				sb.Append("</GCContent>");
				sb.Append(forwardPrimer.Xml);
				sb.Append(reversePrimer.Xml);
				sb.Append(analysisResults.Xml);
				sb.Append("</PCRPrimerPair>");
				return sb.ToString();
            }
            set
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(value);
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    // Matched by exact name, and it replaces the current results entirely.
                    if (node.Name.Equals("AnalysisStepResults"))
                    {
                        this.analysisResults = new AnalysisResult();
                        this.analysisResults.Xml = node.OuterXml;
                    }
                    else
                    {
                        // Any element whose name contains ParsedSequence becomes a PCRPrimer. Its
                        // Reverse flag after loading picks the slot, so a later primer of the same
                        // strand overwrites an earlier one.
                        if (node.Name.IndexOf("ParsedSequence") != -1)
                        {
                            PCRPrimer primer = new PCRPrimer();
                            primer.Xml = node.OuterXml;
                            if (primer.Reverse == false)
                            {
                                // The fields are set directly, bypassing the setters, so the
                                // amplicon and the penalty are recalculated once the loop ends.
                                this.forwardPrimer = primer;
                            }
                            else
                            {
                                this.reversePrimer = primer;
                            }
                        }
                    }
                }
                if (forwardPrimer != null && reversePrimer != null)
                {
                    amplicon = forwardPrimer.Template.PCRAmplicon(forwardPrimer, reversePrimer);
                }
                this.CalculatePenalty();
            }
        }
    }
}
