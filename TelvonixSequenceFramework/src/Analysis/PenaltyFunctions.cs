/*
 * Maps a value against minimum, optimum and maximum onto a penalty, by default between 0 and 100,
 * using curves of different shapes. Every shape throws unless minimum <= optimum <= maximum. Only
 * PenaltyMaxLinLinMax uses Plateau; the others report 0 and ignore assignments.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using Telvonix.SequenceFramework.Exceptions;

	public class PenaltyMaxLinLinMax: IPenaltyFunction
	{
		public PenaltyMaxLinLinMax() {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{

			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// At or below minimum the penalty is maxPenalty. It then falls along a ramp scaled
			// from maxPenalty up to the plateau's lower edge, is minPenalty across the plateau,
			// rises along a ramp toward maximum, and is maxPenalty again from maximum on. Example:
			// minimum 10, optimum 30, maximum 50 and no plateau give 100 * (1 - 10 / 20) = 50 for
			// val 20, and 100 * 10 / 20 = 50 for val 40.
			if (val <= minimum)
				return maxPenalty;
			if (val <= optimum - halfPlateau)
				return maxPenalty * (1 - (val - minimum) / (optimum - halfPlateau - minimum));
			if (val <= optimum + halfPlateau)
				return minPenalty;
			if (val < maximum)
				return maxPenalty * (val - optimum - halfPlateau) / (maximum - optimum - halfPlateau);

			return maxPenalty;
		}

        /// <summary>
        /// Holds half the plateau width, so setting Plateau to 4 makes the flat band optimum ± 2.
        /// </summary>
        private double halfPlateau = 0;

        public double Plateau 
        {
            get {return halfPlateau * 2;}
            set {halfPlateau = 0.5 * value;}
        }
	}

	public class PenaltyMaxMinLinMax: IPenaltyFunction
	{
		public PenaltyMaxMinLinMax () : base () {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{
			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// At or beyond either bound the penalty is maxPenalty, and up to optimum it is
			// minPenalty. Between optimum and maximum it rises linearly: optimum 30, maximum 50
			// and val 40 give 50.
			if (val <= minimum || val >= maximum)
				return maxPenalty;
			if (val <= optimum)
				return minPenalty;
			
			return maxPenalty * (val - optimum) / (maximum - optimum);
		}

        public double Plateau 
        {
            get {return 0;}
            set {}
        }
	}

	public class PenaltyMaxMaxLinMin: IPenaltyFunction
	{
		public PenaltyMaxMaxLinMin () : base () {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{
			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// The penalty is maxPenalty up to optimum, falls toward 0 as val nears maximum, and is
			// minPenalty from maximum on. Minimum only takes part in the order check. Optimum 30,
			// maximum 50 and val 35 give 100 * (1 - 5 / 20) = 75.
			if (val <= optimum)
				return maxPenalty;
			if (val >= maximum)
				return minPenalty;
			
			return maxPenalty * (1 - (val - optimum) / (maximum - optimum));
		}
		public double Plateau 
        {
            get {return 0;}
            set {}
        }
	}
    
	public class PenaltyMaxLinMinMin: IPenaltyFunction
	{
		public PenaltyMaxLinMinMin () : base () {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{
			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// The penalty falls from maxPenalty at minimum toward 0 at optimum, then returns
			// minPenalty. Minimum 10, optimum 30 and val 15 give 75.
			if (val <= minimum)
				return maxPenalty;
			if (val <= optimum)
				return maxPenalty * (1 - (val - minimum) / (optimum - minimum));
			
			return minPenalty;
		}

        public double Plateau 
        {
            get {return 0;}
            set {}
        }
    }

	public class PenaltyMinMinMaxMax: IPenaltyFunction
	{
		public PenaltyMinMinMaxMax () : base () {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{
			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// This is a step: minPenalty up to and including optimum, maxPenalty above it,
			// whatever minimum and maximum are.
			if (val <= optimum)
				return minPenalty;
			
			return maxPenalty;
		}

        public double Plateau 
        {
            get {return 0;}
            set {}
        }
    }

	public class PenaltyMinMinLinMax: IPenaltyFunction
	{
		public PenaltyMinMinLinMax () : base () {}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum)
		{
			return CalculatePenalty (val, minimum, maximum, optimum, 0, 100);
		}

		public double CalculatePenalty (double val, double minimum, double maximum, double optimum, double minPenalty, double maxPenalty)
		{
			if (minimum > optimum	||
				minimum > maximum	||
				optimum > maximum)
			{
				throw new NorlaroException ("The following must hold: minimum <= optimum <=  maximum");
			}
			
			// The penalty is minPenalty up to optimum, rises linearly, and is maxPenalty from
			// maximum on. Optimum 30, maximum 50 and val 45 give 75.
			if (val <= optimum)
				return minPenalty;
			if (val >= maximum)
				return maxPenalty;

			return maxPenalty * (val - optimum) / (maximum - optimum);
		}

 		public double Plateau
        {
            get {return 0;}
            set {}
        }
    }
}
