/*
 * Pairs an Annealing of two strands with a penalty score so that candidate duplexes can be ranked.
 * The penalty comes either from an IPenalizing step run at construction or from the setter.
 * CompareTo puts higher penalties first and breaks ties with more matches. Load rebuilds the
 * annealing from an XML test case.
 */
using System;

using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;

namespace Telvonix.SequenceFramework.Sequence
{
	public class Duplex : IComparable, ITestCase
    {
		double			penalty = 0.0;

		Annealing 		annealing = null;
		public virtual Annealing		Annealing { get { return annealing; } }
		/// <summary>
		/// Bonds and Matches read through annealing, so a constructor or Load must have set it
		/// first.
		/// </summary>
		public			BondsArray		Bonds {get { return annealing.Bonds; } }
		public			int				Matches {get { return annealing.Matches; } }
		public			double			Penalty {get { return penalty; } set { penalty = value; } }



		public Duplex()
		{
		}



		public Duplex(Annealing annealing)
		{
			this.annealing = annealing;
		}


		public Duplex(Annealing annealing, IPenalizing analysisStep)
		{
			this.annealing = annealing;
			// Runs after annealing is assigned, so the step can read this duplex's Bonds and
			// Matches.
			analysisStep.Penalize(this);
		}

		#region IComparable Members
		
		/// <summary>
		/// Sorting descends: with penalties 5.0 and 2.0, the 5.0 duplex comes first, and at equal
		/// penalty 12 matches come before 9.
		/// </summary>
		public int CompareTo(object o)
		{
			Duplex	dupObj = (Duplex) o;

			if(dupObj.Penalty > Penalty)
				return 1;
			else if(dupObj.Penalty < Penalty)
				return -1;
			else
			{
				if(dupObj.Annealing.Matches > this.Annealing.Matches)
					return 1;
				else if(dupObj.Annealing.Matches < this.Annealing.Matches)
					return -1;
				else
					return 0;
			}
		}
		#endregion



		public override string ToString()
		{
			return annealing.ToAnnotatedString(false);
		}

		#region ITestCase Members

		public void Load(System.Xml.XmlNode xmlTestCase)
		{
			string upperStrand = xmlTestCase.SelectSingleNode("UpperSequence").InnerText;
			string lowerStrand = xmlTestCase.SelectSingleNode("LowerSequence").InnerText;
			int positionShift = int.Parse(xmlTestCase.SelectSingleNode("PositionShift").InnerText);

			// Uses the upper strand's length as the annealing's maximum length.
			this.annealing = new Annealing(upperStrand, lowerStrand, positionShift, upperStrand.Length, true);
		}
		#endregion
	}
}
