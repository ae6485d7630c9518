/*
 * Models one strand folding back on itself. The sequence is split into an upper arm, a turn of 5
 * or 6 bases and a reversed lower arm. The arms are annealed with loopPosition as the offset, the
 * unpaired loop size is derived, and the result is passed to an IPenalizing step. The constructor
 * and Load call CalculateStrands, CreateAnnealing and CalculateLoopSize in that order, because
 * each step reads fields set by the one before it. ToStringRev and ToStringFwd draw three-line
 * diagrams, and LoopSizeDeltaG gives a per-size table value.
 */
using System;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;

namespace Telvonix.SequenceFramework.Sequence
{
	public class HairpinLoop : IComparable, ITestCase
	{
		private double			penalty;
		private int				annealingMaxLength;
		private int				loopPosition;
		private string			sequence;
		private string			upperStrand;
		private string			lowerStrand;
		private string			turn;
		private int				loopSize;
		private Annealing		annealing;
		private IPenalizing		analysisStep;



		public HairpinLoop()
		{
		}


		public virtual Annealing Annealing
		{
			get { return annealing; }
		}

		public virtual int LoopSize
		{
			get { return loopSize; }
		}

		public virtual int LongestMatch
		{
			get { return annealing.ClusterSequence(ClusterType.LARGEST_CLUSTER, true).Length; }
		}

		public virtual int Matches
		{
			get { return annealing.Matches; }
		}

		/// <summary>
		/// Counts bonds in an unbroken run starting at index 0. Bonds T,T,F,T give 2, and T,T,T
		/// give 3 because no false is found. A false first bond gives 0.
		/// </summary>
		public virtual int EndMatches
		{
			get
			{
				int	matches = 0;
				BondsArray bonds = annealing.Bonds;
				if (bonds.Length > 0 && bonds[0])
				{
					matches = bonds.IndexOf(false);
					if (matches == -1)
						matches = bonds.LastIndexOf(true) + 1;
				}
				return matches;
			}
		}

		/// <summary>
		/// Both overhangs come from loopPosition's sign, so a value of 3 means a 5' overhang of 3
		/// and a 3' overhang of -3.
		/// </summary>
		public virtual int ThreePrimeOverhang
		{
			get { return -loopPosition; }
		}

		public virtual int FivePrimeOverhang
		{
			get { return loopPosition; }
		}

		public virtual bool BluntEnds
		{
			get { return loopPosition == 0; }
		}

		public virtual double Penalty
		{
			get { return penalty; }
			set { penalty = value; }
		}



		/// <summary>
		/// Penalize runs last, once strands, annealing and loop size exist for the step to read.
		/// </summary>
		public HairpinLoop(string sequence, int loopPosition, int annealingMaxLength, IPenalizing analysisStep)
		{
			this.sequence = sequence;
			this.loopPosition = loopPosition;
			this.annealingMaxLength = annealingMaxLength;

			this.analysisStep = analysisStep;

			CalculateStrands();
			CreateAnnealing();
			CalculateLoopSize();

			analysisStep.Penalize(this);
		}


		/// <summary>
		/// A turn of 6 is used when length plus loopPosition is even and 5 otherwise, so the
		/// halving below is exact. The upper arm ends up loopPosition bases longer than the lower
		/// arm. For length 20 and loopPosition 2, the upper arm is bases 0-7, the turn is 8-13 and
		/// the lower arm is 14-19 reversed.
		/// </summary>
		private void CalculateStrands()
		{
			int turnSize = (sequence.Length + loopPosition) % 2 == 0 ? 6 : 5;

			upperStrand = sequence.Substring(0, (sequence.Length + loopPosition - turnSize)/2);

			turn = sequence.Substring(upperStrand.Length, turnSize);

			lowerStrand = Sequence.GetReverseSequence(
				sequence.Substring(upperStrand.Length + turnSize));

			// Annealing cannot span more than the lower arm, so the maximum is capped to its
			// length.
			if (lowerStrand.Length < annealingMaxLength) 
				annealingMaxLength = lowerStrand.Length;
		}


		private void CreateAnnealing() 
		{
			int positionShift = loopPosition;

			annealing = new Annealing(upperStrand, lowerStrand, positionShift, annealingMaxLength, true);
			annealing.FilterFivePrimeBonds();
		}


		/// <summary>
		/// Bases beyond the last paired position on each arm, plus the turn, count as loop. For
		/// length 20, loopPosition 0 and last bond at index 4, the paired arm is 5 and the loop is
		/// 20 - 0 - 10 = 10.
		/// </summary>
		private void CalculateLoopSize()
		{
			int pairedArmLength = annealing.Bonds.LastIndexOf(true) + 1;
			loopSize = sequence.Length - Math.Abs(loopPosition) - 2 * pairedArmLength;
		}



		#region IComparable Members

		/// <summary>
		/// Higher penalty sorts first, and at equal penalty the smaller loop sorts first.
		/// </summary>
		public int CompareTo(object o)
		{
			HairpinLoop loop = (HairpinLoop) o;

			if (loop.Penalty < this.Penalty)
				return -1;
			else if (loop.Penalty == this.Penalty)
			{
				if (loop.LoopSize < this.LoopSize)
					return 1;
				else if (loop.LoopSize > this.LoopSize) 
					return -1;
				else
					return 0;
			}
			else
				return 1;
		}
		#endregion



		public override string ToString()
		{
			return ToString(false, false);
		}


		public string ToString(bool reverse, bool isTemplate)
		{
			if (reverse)
				return ToStringRev(isTemplate);
			else
				return ToStringFwd(isTemplate);
		}


		/// <summary>
		/// Generates a string representing the beads for printing in Format 1, i.e.
		/// the 3' bead is on the left side and the 5' plus 1 (Biotin) is on the right.
		/// This is the commonly dsired format.
		/// </summary>
		/// <returns></returns>
		public string ToStringRev(bool isTemplate)
		{
			// For a 6-base turn, the last three turn bases head the lower line, "(" marks the
			// fold, and the first three, reversed, head the upper line. A 5-base turn puts its
			// middle base on the bonds line instead.
			string prefix = " -3'";
		    string suffix = " -5'";
			if (isTemplate)	suffix = " -Biotin-5'";

		    string turnPrefix, turnMiddle, turnPostfix;
			if (turn.Length == 6) 
			{
		        turnPrefix = turn.Substring(3);
				turnMiddle = "(";
		        turnPostfix = Sequence.GetReverseSequence(turn.Substring(0, 3));
			} 
			else 
			{
		        turnPrefix = turn.Substring(3);
				turnMiddle = turn.Substring(2, 1);
		        turnPostfix = Sequence.GetReverseSequence(turn.Substring(0, 2));
			}
		    
			BondsArray bonds = this.Annealing.Bonds.ReverseSequence;
		    string bondsString = bonds.ToString();
			// Padding widens the bond marks by the turn bases that sit in front of both strand
			// lines, so each mark stays under its base.
			bondsString = bondsString.PadLeft(Math.Min(
				upperStrand.Length,lowerStrand.Length) + (turn.Length == 6 ? 3 : 2));

		    string lowerStrandString = Sequence.GetReverseSequence(lowerStrand);
		    string upperStrandString = Sequence.GetReverseSequence(upperStrand);

		    // Long loops are shortened next to the turn. For loopSize 60 and a 6-base turn, cut =
		    // (60 - 34) / 2 = 13 characters are dropped from each arm. The bonds line loses cut -
		    // 3 characters, so the added "..." keeps the columns aligned.
		    if (loopSize > 40 + turn.Length) 
			{
				int cut = (loopSize - (40 - turn.Length)) / 2;
				lowerStrandString = "..." + lowerStrandString.Substring(cut);
				upperStrandString = "..." + upperStrandString.Substring(cut);
				bondsString = bondsString.Substring(cut - "...".Length);
			}
		    
			// Far ends longer than 40 plus the bond count are cut off and marked with a trailing
			// "...".
			if (lowerStrandString.Length > 40 + this.Annealing.Bonds.Length)
				lowerStrandString = lowerStrandString.Substring(0, 40 + this.Annealing.Bonds.Length) + "...";
			if (upperStrandString.Length > 40 + this.Annealing.Bonds.Length)
				upperStrandString = upperStrandString.Substring(0, 40 + this.Annealing.Bonds.Length) + "...";

		    string lowerLine = " " + turnPrefix + lowerStrandString + prefix;
		    string middleLine = turnMiddle + bondsString;
		    string upperLine = " " + turnPostfix + upperStrandString + suffix;

		    return lowerLine + "\n" + middleLine + "\n" + upperLine; 
		}


		/// <summary>
		/// Generates a string representing the beads for priting in Format 2, i.e.
		/// The 3' bead is on the right and the 5' plus 1 (biotin) is on the left.
		/// This is generally not the desired format.
		/// </summary>
		/// <returns></returns>
		public string ToStringFwd(bool isTemplate)
		{
			// Arms run 5' to 3' toward the turn on the right. For a 6-base turn, ")" marks the
			// fold on the bonds line.
			string prefix = "5'- ";
		    string suffix = "3'- ";
			if (isTemplate) prefix = "5'-Biotin- ";
		    
			string turnPrefix, turnMiddle, turnPostfix;
		    if (turn.Length == 6) 
			{
		        turnPrefix = turn.Substring(0, 3).ToString();
				turnMiddle = ")";
		        turnPostfix = Sequence.GetReverseSequence(turn.Substring(3));
			} 
			else 
			{
		        turnPrefix = turn.Substring(0, 2).ToString();
		        turnMiddle = turn.Substring(2, 1).ToString();
		        turnPostfix = Sequence.GetReverseSequence(turn.Substring(3));
			}

			string upperStrandString = upperStrand;
		    string lowerStrandString = lowerStrand;

		    if (loopSize > 40 + turn.Length) 
			{
		        // The same cut as in ToStringRev, taken from the turn-side end of each arm before
		        // the turn bases are appended.
		        int cut = (loopSize - (40 - turn.Length)) / 2;
				upperStrandString = upperStrandString.Substring(0, upperStrand.Length - cut) + "...";
				lowerStrandString = lowerStrandString.Substring(0, lowerStrand.Length - cut) + "...";
			}
    
			upperStrandString += turnPrefix;
		    lowerStrandString += turnPostfix;
		    
			if (upperStrandString.Length > 40 + this.Annealing.Bonds.Length)
				upperStrandString = "..." + upperStrandString.Substring(upperStrandString.Length - (40 + this.Annealing.Bonds.Length));
		    
		    string bondsString = this.Annealing.Bonds.ToString();

		    // Left padding lines the bond marks up with the longer strand's end after its label is
		    // added.
		    if (loopPosition >= 0)
		        bondsString = bondsString.PadLeft(bondsString.Length + upperStrandString.Length - lowerStrandString.Length + prefix.Length);
		    else
		        bondsString = bondsString.PadLeft(bondsString.Length + lowerStrandString.Length - upperStrandString.Length + suffix.Length);

		    upperStrandString = prefix + upperStrandString;
		    lowerStrandString = suffix + lowerStrandString;

			bondsString = bondsString.PadRight(Math.Max(upperStrandString.Length, lowerStrandString.Length)) + turnMiddle;

			// The shorter strand is padded on the left so that both strands end at the turn
			// column.
			if (loopPosition >= 0)
		        lowerStrandString = lowerStrandString.PadLeft(upperStrandString.Length);
		    else
		        upperStrandString = upperStrandString.PadLeft(lowerStrandString.Length);

		    return upperStrandString + "\n" + bondsString + "\n" + lowerStrandString;
		}



		/// <summary>
		/// Works on the loop size passed in, not on the field. Sizes below 3 throw, sizes 3 to 31
		/// come from the table, and larger sizes go to CalcLargeLoopSizeDeltaG.
		/// </summary>
		public virtual double LoopSizeDeltaG(int loopSize)
		{
			if (loopSize < 3) throw new SystemException("Bad loop size");

			double loopSizeDeltaG = 0.0;
			switch (loopSize)
			{
				case 3: loopSizeDeltaG = 5.2; break;
				case 4: loopSizeDeltaG = 4.5; break;
				case 5: loopSizeDeltaG = 4.4; break;
				case 6: loopSizeDeltaG = 4.3; break;
				case 7: loopSizeDeltaG = 4.1; break;
				case 8: loopSizeDeltaG = 4.1; break;
				case 9: loopSizeDeltaG = 4.2; break;
				case 10: loopSizeDeltaG = 4.3; break;
				case 11: loopSizeDeltaG = 4.5; break;
				case 12: loopSizeDeltaG = 4.9; break;
				case 13: loopSizeDeltaG = 5.2; break;
				case 14: loopSizeDeltaG = 5.6; break;
				case 15: loopSizeDeltaG = 5.8; break;
				case 16: loopSizeDeltaG = 6.1; break;
				case 17: loopSizeDeltaG = 6.4; break;
				case 18: loopSizeDeltaG = 6.7; break;
				case 19: loopSizeDeltaG = 6.9; break;
				case 20: loopSizeDeltaG = 7.1; break;
				case 21: loopSizeDeltaG = 7.3; break;
				case 22: loopSizeDeltaG = 7.5; break;
				case 23: loopSizeDeltaG = 7.7; break;
				case 24: loopSizeDeltaG = 7.9; break;
				case 25: loopSizeDeltaG = 8.1; break;
				case 26: loopSizeDeltaG = 8.3; break;
				case 27: loopSizeDeltaG = 8.4; break;
				case 28: loopSizeDeltaG = 8.6; break;
				case 29: loopSizeDeltaG = 8.8; break;
				case 30: loopSizeDeltaG = 8.9; break;
				case 31: loopSizeDeltaG = 9.1; break;
				default:
					loopSizeDeltaG = CalcLargeLoopSizeDeltaG(loopSize); break;
			}
			return loopSizeDeltaG;
		}



		/// <summary>
		/// Step function by bands: 32-39 gives 9.7, 65-69 gives 11.7, 90-99 gives 12.2, and 100 or
		/// more keeps 12.3.
		/// </summary>
		private double CalcLargeLoopSizeDeltaG(int loopSize) 
		{
			double penalty = 12.3;

			if (loopSize < 100 && loopSize >= 90) 
				penalty = 12.2;
			else if (loopSize < 90 && loopSize >= 80) 
				penalty = 12.1;
			else if (loopSize < 80 && loopSize >= 70) 
				penalty = 11.9;
			else if (loopSize < 70 && loopSize >= 65) 
				penalty = 11.7;
			else if (loopSize < 65 && loopSize >= 60) 
				penalty = 11.5;
			else if (loopSize < 60 && loopSize >= 55) 
				penalty = 11.3;
			else if (loopSize < 55 && loopSize >= 50) 
				penalty = 11.0;
			else if (loopSize < 50 && loopSize >= 45) 
				penalty = 10.6;
			else if (loopSize < 45 && loopSize >= 40) 
				penalty = 10.2;
			else if (loopSize < 40 && loopSize >= 32) 
				penalty = 9.7;

			return penalty;
		}

		#region ITestCase Members

		/// <summary>
		/// Unlike the constructor, Load does not call Penalize, so Penalty stays at its default
		/// unless set afterwards.
		/// </summary>
		public void Load(System.Xml.XmlNode xmlTestCase)
		{
			sequence = xmlTestCase.SelectSingleNode("Sequence").InnerText;
			loopPosition = int.Parse(xmlTestCase.SelectSingleNode("LoopPosition").InnerText);

			try 
			{
				// A missing node or a non-numeric value falls back to the sequence length, which
				// CalculateStrands then caps to the lower arm.
				annealingMaxLength = int.Parse(xmlTestCase.SelectSingleNode("AnnealingMaxLength").InnerText);
			}
			catch 
			{
				annealingMaxLength = sequence.Length;
			}

			CalculateStrands();
			CreateAnnealing();
			CalculateLoopSize();
		}

		#endregion
	}
}
