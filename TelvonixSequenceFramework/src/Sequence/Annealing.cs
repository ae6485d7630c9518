using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Represents an annealing of two sequences.
	/// This class calculates bonds, clusters and deltaG values
	/// and has a text representation for display.
	/// </summary>
	/// <remarks>
	/// The last match in the upper sequence is opposite to the first base in the lower sequence.
	/// The first in the upper sequence is opposite the last in the lower sequence.
	/// </remarks>
	public class Annealing : IXml, IResult
	{
		/// <summary>
		/// Add to the left of the upper strand for annotated string
		/// </summary>
		public const string THIRD_END_LEFT = "3'- ";  

		/// <summary>
		/// Add to the right of the upper strand for annotated string
		/// </summary>
		public const string THIRD_END_RIGHT = " -3'";

		/// <summary>
		/// Add to the left of the lower strand for annotated string
		/// </summary>
		public const string FIFTH_END_LEFT = "5'- ";

		/// <summary>
		/// Add to the right of the lower strand for annotated string
		/// </summary>
		public const string FIFTH_END_RIGHT = " -5'";

		/// <summary>
		/// Add to the left of the lower strand for annotated string
		/// </summary>
		public const string FIFTH_BIOTIN_END_LEFT = "5'-Biotin- ";

		/// <summary>
		/// Add to the right of the lower strand for annotated string
		/// </summary>
		public const string FIFTH_BIOTIN_END_RIGHT = " -Biotin-5'";

		/// <summary>
		/// Bit in parameter in predicate method indicating to skip nothing
		/// (used in test method (protected virtual) to escape duplication
		/// of methods in derived classes (e.g. for extended overhangs)).
		/// </summary>
		private const System.Int32 SKIP_NOTHING = 0;

		/// <summary>
		/// Bit in parameter in predicate method indicating to skip the left-side
		/// annotation - used for annotated strings (not displayed overhangs, but useful).
		/// </summary>
		private const System.Int32 SKIP_LEFT_SIDE_ANNOTATION = 1;

		/// <summary>
		/// Bit in parameter in predicate method indicating to skip the right-side
		/// annotation - used for annotated strings (not displayed overhangs, but useful).
		/// </summary>
		private const System.Int32 SKIP_RIGHT_SIDE_ANNOTATION = 2;

		/// <summary>
		/// Margin in annualings when displayed (hung on template).
		/// N display positions to the left (when hung) and N to the right.
		/// </summary>
		public const int ANNEALING_MARGIN = 20;

		/// <summary>
		/// Value stored in BondsArray for a paired position; unpaired positions hold false.
		/// </summary>
		public const bool BOND = true;

		/// <summary>
		/// Added in the overhanging parts of annealings - to indicate trancuation.
		/// </summary>
		public const string ELLIPSIS = "...";
		/// <summary>
		/// Mismatch penalty; the score tables subtract addedCompl from it, so a larger addedCompl
		/// widens the gap between pairs and mismatches.
		/// </summary>
		private const int MISMATCHSCORE = -1;

		private const int GT_SCORE = 0;
		private const int GC_SCORE = 6;
		private const int AT_SCORE = 4;
		private const int AT_OR_GC_SCORE = 5;

		/// <summary>
		/// DNA bases in order.
		/// </summary>
		public static string Bases = "ACGT";

		/// <summary>
		/// Initializes a new instance of the <see cref="Annealing"/> class.
		/// </summary>
		/// <param name="upperStrand">The upper strand.</param>
		/// <param name="lowerStrand">The lower strand.</param>
		/// <param name="positionShift">The position shift.</param>
		/// <param name="annealingMaxLength">Maximum length of the annealing.</param>
		/// <param name="reverse">if set to <c>true</c> [reverse].</param>
		public Annealing(string upperStrand, string lowerStrand, 
			int positionShift, int annealingMaxLength, bool reverse)
		{			
			// Fields must be set before CreateOverlappingStrands, which reads all of them.
			this.upperStrand = upperStrand;
			this.lowerStrand = lowerStrand;
			this.positionShift = positionShift;
			this.annealingMaxLength = annealingMaxLength;			
			this.reverse = reverse;

			// Order matters: bonds are built from the overlap strings, and the 3' end counts read
			// the bond types. Clusters are left to be worked out on first use.
			CreateOverlappingStrands();
			CreateBonds();
			CalculateThreePrimerAnnealing();
			this.ClustersHaveBeenCalculated = false;
		}

		/// <summary>
		/// Restores the state written by WriteToStream; template is passed on but not read by
		/// ReadFromStream.
		/// </summary>
		public Annealing(byte [] data, Template template) 
		{
			ReadFromStream(data, template);
		}

		public Annealing(System.Xml.XmlNode xmlAnnealing)
		{
			// Goes through the Xml setter, which parses the fields and rebuilds overlap, bonds and
			// 3' end counts. clustersHaveBeenCalculated keeps its default false.
			Xml = xmlAnnealing.OuterXml;
		}

		private string upperStrand;
		private string lowerStrand;
		private int positionShift;
		private int annealingMaxLength;
		private bool reverse;
		private string upperStrandOverlap;
		private string lowerStrandOverlap;
		private BondsArray bonds;
		private ArrayList bondTypes;
		private ArrayList clusters;
		private ArrayList clusterDistances;

		/// <summary>
		/// Counts bond type 2 positions only; FilterFivePrimeBonds lowers it but FilterBonds does
		/// not.
		/// </summary>
		private int matches = 0;
		private int upperThreeEndMatches = 0;
		private int upperThreeEndMatchesInclGT = 0;
		private int lowerThreeEndMatches = 0;
		private int lowerThreeEndMatchesInclGT = 0;
		private int largestClusterIdx = 0;
		private bool clustersHaveBeenCalculated = false;

        /// <summary>
        /// Clusters are worked out lazily. A caller that changes bonds after the first read,
        /// through FilterBonds or FilterFivePrimeBonds, gets the old cluster list.
        /// </summary>
        public ArrayList Clusters 
        {
            get
            {
                if (!this.ClustersHaveBeenCalculated)
                {
                    this.CalculateClusters();
                }
                return clusters;
            }
            set
            {
                this.clusters = value;
            }
        }
        protected ArrayList ClusterDistances 
        {
            get
            {
                if (!this.ClustersHaveBeenCalculated)
                {
                    this.CalculateClusters();
                }
                return clusterDistances;
            }
            set
            {
                this.clusterDistances = value;
            }
        }
        protected int LargestClusterIdx
        {
            get
            {
                if (!this.ClustersHaveBeenCalculated)
                {
                    this.CalculateClusters();
                }
                return largestClusterIdx;
            }
            set
            {
                this.largestClusterIdx = value;
            }
        }

        private bool ClustersHaveBeenCalculated 
        {
            get
            {
                return clustersHaveBeenCalculated;
            }
            set 
            {
                this.clustersHaveBeenCalculated = value;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the upper strand.
        /// </summary>
        /// <value></value>
        public string UpperStrand
        {
            get { return upperStrand; }
        }

        /// <summary>
        /// Gets the lower strand.
        /// </summary>
        /// <value></value>
        public string LowerStrand 
        {
            get { return lowerStrand;}
        }

        /// <summary>
        /// Gets the bond map.
        /// </summary>
        /// <value>The bond map.</value>
        public BondsArray Bonds
        {
            get { return this.bonds; }
        }

        /// <summary>
        /// Gets the bond types.
        /// </summary>
        /// <value>The bond types.</value>
        public ArrayList BondTypes
        {
            get { return this.bondTypes; }
        }

        /// <summary>
        /// Gets the position shift.
        /// </summary>
        /// <value>The position shift.</value>
        public int PositionShift
        {
            get { return this.positionShift; }
        }

        /// <summary>
        /// Gets the upper strand three end matches.
        /// </summary>
        /// <value>The upper strand three end matches.</value>
        public int UpperStrandThreeEndMatches
        {
            get { return this.upperThreeEndMatches; }
        }

        /// <summary>
        /// Gets the lower strand three end matches.
        /// </summary>
        /// <value>The lower strand three end matches.</value>
        public int LowerStrandThreeEndMatches
        {
            get { return this.lowerThreeEndMatches; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Annealing"/> is reverse.
        /// </summary>
        /// <value><c>true</c> if reverse; otherwise, <c>false</c>.</value>
        public bool Reverse
        {
            get { return this.reverse; }
        }

        /// <summary>
        /// Gets the three end matches.
        /// </summary>
        /// <value>The three end matches.</value>
        public int ThreeEndMatches
        {
            get
            {
                if (this.reverse)
                {
                    return this.lowerThreeEndMatches;
                }
                else
                {
                    return this.upperThreeEndMatches;
                }
            }
        }

        /// <summary>
        /// Like ThreeEndMatches, but keeps counting through G-T pairs until the first mismatch.
        /// </summary>
        public int ThreeEndMatchesInclGT
        {
            get
            {
                if (this.reverse)
                {
                    return this.lowerThreeEndMatchesInclGT;
                }
                else
                {
                    return this.upperThreeEndMatchesInclGT;
                }
            }
        }
        /// <summary>
        /// Gets the matches.
        /// </summary>
        /// <value>The matches.</value>
        public int Matches
        {
            get { return this.matches; }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value></value>
        public virtual int Length
        {
            get { return bonds.Length; }
        }

        #endregion

        /// <summary>
        /// Returns the cluster sequence.
        /// </summary>
        /// <param name="clusterType">Type of the cluster.</param>
        /// <param name="ofUpperStrand">if set to <c>true</c> [of upper strand].</param>
        /// <returns></returns>
        public string ClusterSequence(ClusterType clusterType, bool ofUpperStrand)
        {
            // No bonds means no clusters; an empty string is returned rather than indexing an
            // empty list.
            if (Clusters.Count == 0)
            {
                return string.Empty;
            }

            Cluster clusterCount;
            switch (clusterType)
            {
                case ClusterType.LEFTMOST_CLUSTER:
                    clusterCount = (Cluster)Clusters[0];
                    break;
                case ClusterType.RIGHTMOST_CLUSTER:
                    clusterCount = (Cluster)Clusters[Clusters.Count - 1];
                    break;
                // For a reverse annealing the 3' end lies on the left of the overlap, so the
                // leftmost and rightmost clusters swap roles.
                case ClusterType.THREE_PRIME_CLUSTER:
                    if (reverse)
                    {
                        return ClusterSequence(ClusterType.LEFTMOST_CLUSTER, ofUpperStrand);
                    }
                    else
                    {
                        return ClusterSequence(ClusterType.RIGHTMOST_CLUSTER, ofUpperStrand);
                    }
                case ClusterType.FIVE_PRIME_CLUSTER:
                    if (reverse)
                    {
                        return ClusterSequence(ClusterType.RIGHTMOST_CLUSTER, ofUpperStrand);
                    }
                    else
                    {
                        return ClusterSequence(ClusterType.LEFTMOST_CLUSTER, ofUpperStrand);
                    }
                case ClusterType.LARGEST_CLUSTER:
                    clusterCount = (Cluster)Clusters[LargestClusterIdx];
                    break;
                default:
                    clusterCount = (Cluster)Clusters[0];
                    break;
            }

            // Cluster offsets index the overlap strings, so the full strands must not be used
            // here.
            string strand = ofUpperStrand ? upperStrandOverlap : lowerStrandOverlap;
            return strand.Substring(clusterCount.Start, clusterCount.Length);
        }

        /// <summary>
        /// Returns the cluster sequences of the upper strand.
        /// </summary>
        public ArrayList ClusterSequences
        {
            get
            {
                ArrayList sequences = new ArrayList();
                foreach (Cluster count in Clusters)
                {
                    sequences.Add(upperStrandOverlap.Substring(
                        count.Start, count.Length));
                }
                return sequences;
            }
        }

		/// <summary>
		/// Gives the deltaG value in kcal/mol.
		/// </summary>
		/// <returns>DeltaG value in kcal/mole.</returns>
        /// <param name="clusterType"></param>
        public virtual double DeltaG(ClusterType clusterType)
        {
            // Passed to Thermodynamics.deltaG; the result is divided by 1000, so a value of -8500
            // becomes -8.5 kcal/mol.
            const double stepSize = 25;

            return Thermodynamics.deltaG(ClusterSequence(clusterType, true), 
                stepSize) / 1000;
		}
        public virtual double DeltaG(Cluster cluster)
        {
            const double stepSize = 25;
            string seq = upperStrandOverlap.Substring(cluster.Start, cluster.Length);

            return Thermodynamics.deltaG(seq, stepSize) / 1000;
        }

        public virtual double DeltaG()
        {
            // Starting value 1000 is returned unchanged when there are no clusters; otherwise the
            // lowest cluster deltaG wins.
            double deltaG = 1000;
            double clusterDeltaG;
            foreach (Cluster count in Clusters)
            {
                clusterDeltaG = DeltaG(count);

                if (clusterDeltaG < deltaG)
                {
                    deltaG = clusterDeltaG;
                }
            }
            return deltaG;
        }

		/// <summary>
		/// Returns a string where the overhanging parts are made shorter than they are.
		/// </summary>
		/// <returns>A string with truncated overhang parts.</returns>
		public virtual string ToAnnotatedString(bool truncate)
		{
			string upperAnnotation = string.Empty;
			string lowerAnnotation = string.Empty;

			// The sign of the field picks which strand is shifted; this local holds only the size.
			int positionShift = Math.Abs(this.positionShift);
			int lowerStart=0, lowerEnd=lowerStrand.Length;
			int upperStart=0, upperEnd=upperStrand.Length;
			int lowerLength = lowerStrand.Length;
			int upperLength = upperStrand.Length;

			bool overhangLowerAtStart = false;
			bool overhangUpperAtStart = false;
			bool overhangLowerAtEnd = false;
			bool overhangUpperAtEnd = false;

			// Truncate overhanging parts
			if (truncate)
			{
                // Only shifts beyond margin plus ellipsis get cut. With the margin at 20 and a
                // 3-char ellipsis, a shift of 30 gives truncStart 7 and a displayed shift of 23.
                if (positionShift > ANNEALING_MARGIN + ELLIPSIS.Length)
                {
                    // The text is so big that something at the start should be cut off.
                    int truncStart = positionShift - (ANNEALING_MARGIN + ELLIPSIS.Length);
                    positionShift -= truncStart;

                    // Truncate the parts with greater length than ANNEALING_MARGIN
                    if (this.positionShift < 0)
                    {
                        overhangLowerAtStart = true;
                        lowerStart = truncStart + ELLIPSIS.Length;
                        lowerEnd = lowerStrand.Length - lowerStart;

                        lowerLength = lowerEnd + ELLIPSIS.Length;
                    }
                    else
                    {
                        overhangUpperAtStart = true;
                        upperStart = truncStart + ELLIPSIS.Length;
                        upperEnd = upperStrand.Length - upperStart;

                        upperLength = upperEnd + ELLIPSIS.Length;
                    }
                }

                // Lower end overhang is tested against twice margin plus ellipsis, which is 46;
                // the upper test below uses 40.
                if (lowerLength - upperStrand.Length > 
                    2 * (ANNEALING_MARGIN + ELLIPSIS.Length))
                {
                    lowerLength += ELLIPSIS.Length;
                    overhangLowerAtEnd = true;

                    if (overhangLowerAtStart)
                    {
                        lowerEnd = upperStrand.Length + 2 * (ANNEALING_MARGIN - ELLIPSIS.Length);
                    }
                    else
                    {
                        lowerEnd = upperStrand.Length + 40 - ELLIPSIS.Length;
                    }
                }
                                
                if (upperLength - lowerStrand.Length > 40)
                {
                    upperLength += ELLIPSIS.Length;
                    overhangUpperAtEnd = true;

                    if (overhangLowerAtStart)
                    {
                        upperEnd = lowerStrand.Length + 40 - 2*ELLIPSIS.Length;
                    }
                    else
                    {
                        upperEnd = lowerStrand.Length + 40 - ELLIPSIS.Length;
                    }
                }
            }

			// prepend elipses if needed, append directly if not
			if (overhangLowerAtStart)
			{
				lowerAnnotation = ELLIPSIS;
			}
			if (overhangUpperAtStart)
			{
				upperAnnotation = ELLIPSIS;
			}

			// append strands, with 5'-3' only on the ends, i.e. not with elipses
			upperAnnotation = FIFTH_END_LEFT + upperAnnotation;
			// The upper strand is printed with its 5' end on the left and the lower strand with
			// its 3' end on the left, so the two read antiparallel.
			lowerAnnotation = THIRD_END_LEFT + lowerAnnotation;

			if (overhangLowerAtEnd)
			{
				// Substring's second argument is a length, so lowerEnd is used as a count of
				// characters from lowerStart.
				lowerAnnotation += lowerStrand.Substring(lowerStart,lowerEnd) + "... -5'";
			}
			else
			{
				lowerAnnotation += lowerStrand.Substring(lowerStart,lowerEnd) + FIFTH_END_RIGHT;
			}

			if (overhangUpperAtEnd)
			{
                upperAnnotation += upperStrand.Substring(upperStart, upperEnd) + "... -3'";
			}
			else
			{
                upperAnnotation += upperStrand.Substring(upperStart, upperEnd) + THIRD_END_RIGHT;
			}

			
			// Pad left side so that the strand below aligns with the strand above
			if (this.positionShift > 0)
			{
				lowerAnnotation = lowerAnnotation.PadLeft(positionShift + lowerAnnotation.Length);
			}
			else
			{
				upperAnnotation = upperAnnotation.PadLeft(positionShift + upperAnnotation.Length);
			}

			// The bond row is padded by the shift plus the width of the 5' prefix so each '|' sits
			// under its pair in the overlap.
			string bondAnnotation = bonds.ToString().PadLeft(positionShift + bonds.Length + FIFTH_END_LEFT.Length);

            return upperAnnotation + "\n" + bondAnnotation + "\n" + lowerAnnotation;
		}
				
		/// <summary>
		/// Cuts both strands and builds a new annealing whose shift accounts for the removed
		/// prefixes, for example shift 5, upperStart 2 and lowerStart 0 give 3. Returns null when a
		/// range lies outside a strand.
		/// </summary>
		public Annealing GetTruncated(int upperStart, int upperLength, int lowerStart, int lowerLength)
		{
			string upper;
			string lower;
			int diff = 0;

			try
			{
				upper = upperStrand.Substring(upperStart, upperLength);
				lower = lowerStrand.Substring(lowerStart, lowerLength);
			}
			catch(ArgumentOutOfRangeException)
			{ // There was no substring of this degree of truncation.
				return null;
			}
			diff = positionShift - upperStart + lowerStart;

			// upper.Length is used as the maximum length, so the truncated overlap is never cut
			// further.
			return new Annealing(upper, lower, diff, upper.Length, reverse);
		}
			
		/// <summary>
		/// Gets the full match score.
		/// </summary>
		/// <param name="addedCompl">The added compl.</param>
		/// <returns></returns>
		public static double[,] FullMatchScore(double addedCompl)
		{
			// Rows and columns follow the order of Bases, ACGT, giving every base combination a
			// positive score of 4 to 6 plus addedCompl.
			double[,] tmp = new double[4,4];

			tmp[0,0] = 4 + addedCompl;
			tmp[0,1] = 5 + addedCompl;
			tmp[0,2] = 5 + addedCompl;
			tmp[0,3] = 4 + addedCompl;

			tmp[1,0] = 5 + addedCompl;
			tmp[1,1] = 6 + addedCompl;
			tmp[1,2] = 6 + addedCompl;
			tmp[1,3] = 5 + addedCompl;

			tmp[2,0] = 5 + addedCompl;
			tmp[2,1] = 6 + addedCompl;
			tmp[2,2] = 6 + addedCompl;
			tmp[2,3] = 5 + addedCompl;

			tmp[3,0] = 4 + addedCompl;
			tmp[3,1] = 5 + addedCompl;
			tmp[3,2] = 5 + addedCompl;
			tmp[3,3] = 4 + addedCompl;

			return tmp;
		}

		/// <summary>
		/// Gets the PCR complementarity scores.
		/// </summary>
		/// <param name="addedCompl">The added compl.</param>
		/// <returns></returns>
		public static double[,] PCRComplementarityScores(double addedCompl)
		{
			// Indices follow Bases: A=0, C=1, G=2, T=3. Only Watson-Crick pairs score positive.
			double[,] tmp = new double[4,4];

			tmp[0,0] = MISMATCHSCORE - addedCompl; // A - A
			tmp[0,1] = MISMATCHSCORE - addedCompl; // A - C
			tmp[0,2] = MISMATCHSCORE - addedCompl; // A - G
			tmp[0,3] = AT_SCORE + addedCompl; // A - T

			tmp[1,0] = MISMATCHSCORE - addedCompl; // C - A
			tmp[1,1] = MISMATCHSCORE - addedCompl; // C - C
			tmp[1,2] = GC_SCORE + addedCompl; // C - G
			tmp[1,3] = MISMATCHSCORE - addedCompl; // C - T

			tmp[2,0] = MISMATCHSCORE - addedCompl; // G - A
			tmp[2,1] = GC_SCORE + addedCompl; // G - C
			tmp[2,2] = MISMATCHSCORE - addedCompl; // G - G
			tmp[2,3] = MISMATCHSCORE - addedCompl; // G - T

			tmp[3,0] = AT_SCORE + addedCompl; // T - A
			tmp[3,1] = MISMATCHSCORE - addedCompl; // T - C
			tmp[3,2] = MISMATCHSCORE - addedCompl; // T - G
			tmp[3,3] = MISMATCHSCORE - addedCompl; // T - T

			return tmp;
		}

		/// <summary>
		/// Gives a bond score for sequence.
		/// </summary>
		/// <param name="addedCompl"></param>
		/// <returns></returns>
		public static double[,] SeqComplementarityScores(double addedCompl)
		{
			double[,] tmp = new double[4,4];
					
			// G-T and T-G are left out here, so they stay at the array default of 0, the same as
			// GT_SCORE.
			tmp[0,0] = MISMATCHSCORE - addedCompl; // A - A
			tmp[0,1] = MISMATCHSCORE - addedCompl; // A - C
			tmp[0,2] = MISMATCHSCORE - addedCompl; // A - G
			tmp[0,3] = AT_SCORE + addedCompl; // A - T
					
			tmp[1,0] = MISMATCHSCORE - addedCompl; // C - A
			tmp[1,1] = MISMATCHSCORE - addedCompl; // C - C
			tmp[1,2] = GC_SCORE + addedCompl; // C - G
			tmp[1,3] = MISMATCHSCORE - addedCompl; // C - T
					
			tmp[2,0] = MISMATCHSCORE - addedCompl; // G - A
			tmp[2,1] = GC_SCORE + addedCompl; // G - C
			tmp[2,2] = MISMATCHSCORE - addedCompl; // G - G

			tmp[3,0] = AT_SCORE + addedCompl; // T - A
			tmp[3,1] = MISMATCHSCORE - addedCompl; // T - C

			tmp[3,3] = MISMATCHSCORE - addedCompl; // T - T

			return tmp;
		}

		/// <summary>
		/// Keys are three-digit patterns of bond types (0, 1, 2, with 3 used as a key digit),
		/// written as integers. Leading zeros drop, so the pattern 022 is key 22. Every combination
		/// must be present, because a missing key makes the Hashtable return null.
		/// </summary>
		public static Hashtable PCRBondPatternWeights(double gapOpeningPenalty, double smallGapPenalty, double singleBondPenalty)
		{
			Hashtable bondPatternWeights = new Hashtable();
			bondPatternWeights.Add(222, 1d); 
			bondPatternWeights.Add(122, gapOpeningPenalty); // 122|  111
			bondPatternWeights.Add(22, gapOpeningPenalty); // 22|    11
			bondPatternWeights.Add(322, 1d); 

			bondPatternWeights.Add(223, 1d); 
			bondPatternWeights.Add(221, gapOpeningPenalty); // 221   111|
			bondPatternWeights.Add(121, singleBondPenalty); // 121   
			bondPatternWeights.Add(21, singleBondPenalty); // 21    
			bondPatternWeights.Add(321, gapOpeningPenalty); // 321|  111|

			bondPatternWeights.Add(123, gapOpeningPenalty); 
			bondPatternWeights.Add(220, gapOpeningPenalty); // 220   11
			bondPatternWeights.Add(120, singleBondPenalty); // 120   
			bondPatternWeights.Add(20, singleBondPenalty); // 20    
			bondPatternWeights.Add(320, gapOpeningPenalty); // 320|  11|

			bondPatternWeights.Add(23, gapOpeningPenalty); 
			bondPatternWeights.Add(212, smallGapPenalty);  // 212     |23
			bondPatternWeights.Add(112, gapOpeningPenalty);  // 112     |22

            bondPatternWeights.Add(12, 0d); // 12      
			bondPatternWeights.Add(312, 0d); // 312|      |

			bondPatternWeights.Add(213, 0d); // 213         |33
			bondPatternWeights.Add(211, 0d); // 211      

			bondPatternWeights.Add(111, 0d); // 111      
			bondPatternWeights.Add(11, 0d);  // 11      
            bondPatternWeights.Add(311, 0d); // 311|     

			bondPatternWeights.Add(113, 0d); // 113      |
			bondPatternWeights.Add(210, 0d); // 210      |
			bondPatternWeights.Add(110, 0d); // 110      |
			bondPatternWeights.Add(10, 0d);			
			bondPatternWeights.Add(310, 0d);

			bondPatternWeights.Add(13, 0d);
			bondPatternWeights.Add(202, smallGapPenalty);
			bondPatternWeights.Add(102, 0d);
			bondPatternWeights.Add(2, 0d);
			bondPatternWeights.Add(302, 0d);

			bondPatternWeights.Add(203, 0d);
			bondPatternWeights.Add(201, 0d);
			bondPatternWeights.Add(101, 0d);
			bondPatternWeights.Add(1, 0d);
			bondPatternWeights.Add(301, 0d);

			bondPatternWeights.Add(103, 0d);
			bondPatternWeights.Add(200, 0d);
			bondPatternWeights.Add(100, 0d);
			bondPatternWeights.Add(0, 0d);
			bondPatternWeights.Add(300, 0d);
			bondPatternWeights.Add(3, 0d);

			return bondPatternWeights;
		}

		/// <summary>
		/// Same set of keys as PCRBondPatternWeights but with different weights; the two tables
		/// must keep identical keys.
		/// </summary>
		public static Hashtable SeqBondPatternWeights(double gapOpeningPenalty, double smallGapPenalty, double singleBondPenalty)
		{
			Hashtable bondPatternWeights = new Hashtable();
			bondPatternWeights.Add(222, 1d); 
			bondPatternWeights.Add(122, 1d); // 1| 11
			bondPatternWeights.Add(22, gapOpeningPenalty); // |23
			bondPatternWeights.Add(322, 1d); 

			bondPatternWeights.Add(223, 1d); 
			bondPatternWeights.Add(221, 1d); // 11|
			bondPatternWeights.Add(121, 0d); // 11
			bondPatternWeights.Add(21, 0d); // 1|1
			bondPatternWeights.Add(321, 1d); // |11

			bondPatternWeights.Add(123, 1d); 
			bondPatternWeights.Add(220, gapOpeningPenalty);
			bondPatternWeights.Add(120, 0d); // 10
			bondPatternWeights.Add(20, 0d); // 1|0
			bondPatternWeights.Add(320, 0d); // |10

			bondPatternWeights.Add(23, 0d); 
			bondPatternWeights.Add(212, 1d); 
			bondPatternWeights.Add(112, gapOpeningPenalty);

            bondPatternWeights.Add(12, 0d); // 12      
			bondPatternWeights.Add(312, 0d);

			bondPatternWeights.Add(213, 0d);
			bondPatternWeights.Add(211, gapOpeningPenalty); // 21 1

			bondPatternWeights.Add(111, 0d);
			bondPatternWeights.Add(11, 0d);
			bondPatternWeights.Add(311, 0d);

			bondPatternWeights.Add(113, 0d);
			bondPatternWeights.Add(210, 0d);
			bondPatternWeights.Add(110, 0d);
			bondPatternWeights.Add(10, 0d);
			bondPatternWeights.Add(310, 0d);
            
			bondPatternWeights.Add(13, 0d);
			bondPatternWeights.Add(202, smallGapPenalty);
			bondPatternWeights.Add(102, smallGapPenalty);
			bondPatternWeights.Add(2, 0d);
			bondPatternWeights.Add(302, 0d);

			bondPatternWeights.Add(203, 0d);
			bondPatternWeights.Add(201, smallGapPenalty);
			bondPatternWeights.Add(101, smallGapPenalty);
			bondPatternWeights.Add(1, 0d);
			bondPatternWeights.Add(301, 0d);

			bondPatternWeights.Add(103, 0d);
			bondPatternWeights.Add(200, 0d);
			bondPatternWeights.Add(100, 0d);
			bondPatternWeights.Add(0, 0d);
			bondPatternWeights.Add(300, 0d);
			bondPatternWeights.Add(3, 0d);
			return bondPatternWeights;
		}


		/// <summary>
		/// Creates the overlapping strands.
		/// </summary>
		private void CreateOverlappingStrands()
		{
			// A negative shift means the lower strand starts left of the upper strand, so the
			// lower overlap begins at -positionShift. A shift larger than the overlapping length
			// makes Substring throw.
			if(positionShift < 0)
			{
				upperStrandOverlap = upperStrand.Substring(0, 
					Math.Min(upperStrand.Length, lowerStrand.Length + positionShift));
				lowerStrandOverlap = lowerStrand.Substring(-positionShift, upperStrandOverlap.Length);			
			}
			else
			{
				lowerStrandOverlap = lowerStrand.Substring(0, 
					Math.Min(lowerStrand.Length, upperStrand.Length - positionShift));
				upperStrandOverlap = upperStrand.Substring(positionShift, lowerStrandOverlap.Length);			
			}

			// cut the annealings if they are longer than the max length allowed
			if(upperStrandOverlap.Length > annealingMaxLength)
			{
				upperStrandOverlap = upperStrandOverlap.Substring(0, annealingMaxLength);
				lowerStrandOverlap = lowerStrandOverlap.Substring(0, annealingMaxLength);
			}
		}


		private string GetPaddedUpperStrand(string upper)
		{		
			if(positionShift < 0)
				return upper.PadLeft(upper.Length - positionShift); 
			else
				return upper;
		}

		private string GetPaddedLowerStrand(string lower)
		{		
			if(positionShift > 0)
				return lower.PadLeft(lower.Length + positionShift);
			else
				return lower;
		}

		/// <summary>
		/// Removes single bonds that have no neighbouring bonds.
		/// </summary>
		public void FilterBonds()
		{
			// Last(most 3' with respect to template....if reverse) should never exist...
			int length = Math.Min(bonds.Length, bondTypes.Count);

            if (length > 1)
            {
                if (reverse)
                {
                    // The scan direction follows the strand orientation. The 3' end bond, at index
                    // 0 when reverse, is removed if its only neighbour is unbonded.
                    for (int i = length - 2; i > 0; i--)
                    {
                        // Clip all bonds that are not surrounded by bonds.
                        if (bonds[i - 1] == false && bonds[i] == true && bonds[i + 1] == false)
                        {
                            bonds[i] = false;
                            bondTypes[i] = 0;
                        }
                    }

                    if (bonds[0] == true && bonds[1] == false)
                    {
                        bonds[0] = false;
                        bondTypes[0] = 0;
                    }
                }
                else
                {
                    for (int i = 1; i < length - 1; i++)
                    {
                        // Clip all bonds that are not surrounded by bonds.
                        if (bonds[i - 1] == false && bonds[i] == true && bonds[i + 1] == false)
                        {
                            bonds[i] = false;
                            bondTypes[i] = 0;
                        }
                    }

                    if (bonds[length - 1] == true && bonds[length - 2] == false)
                    {
                        bonds[length - 1] = false;
                        bondTypes[length - 1] = 0;
                    }
                }
            }
		}

		/// <summary>
		/// All overhanging(unpaired) bonds at the 3' end of the sequence/overhang, 
		/// are replaced by 'unbonds'.
		/// 
		/// Only used for PCR simulation.
		/// 
		/// 3'-GCATCGTAGCTCG-5' and 3'-GCGAGCTACGATGC-5'.
		/// 
		/// This should be called after any calculations (and will override the fraction count).
		/// </summary>
		public void FilterFivePrimeBonds() 
		{
			// Last never exists...
			int length = Math.Min(bonds.Length, bondTypes.Count);

            if (length > 1)
            {
                if (this.reverse)
                {
                    // Start at the 5' position
                    if (bonds[length - 1] == true && bonds[length - 2] == false)
                    {
                        bonds[length - 1] = false;
                        bondTypes[length - 1] = 0;
                        this.matches--;
                    }

                    // i - 1 not possible, since the last index(last-1 bond) is handled above
                    for (int i = length - 2; i > 0; i--)
                    {
                        if (bonds[i] == true)
                        {
                            if (bonds[i - 1] == true || bonds[i + 1] == true)
                            {
                                break;
                            }
                            else
                            {
                                bonds[i] = false;
                                bondTypes[i] = 0;
                                this.matches--;
                            }
                        }
                    }
                }
                else
                {
                    // Start at the 5' position
                    if (bonds[0] == true && bonds[1] == false)
                    {
                        bonds[0] = false;
                        bondTypes[0] = 0;
                        this.matches--;
                    }

                    for (int i = 1; i < length - 1; i++)
                    {
                        if (bonds[i] == true)
                        {
                            if (bonds[i - 1] == true || bonds[i + 1] == true)
                            {
                                break;
                            }
                            else
                            {
                                bonds[i] = false;
                                bondTypes[i] = 0;
                                this.matches--;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Type 2 is a complementary pair, 1 is a G-T wobble, 0 is anything else. Only type 2 sets
        /// a bond and counts as a match.
        /// </summary>
        private void CreateBonds()
        {
            int length = upperStrandOverlap.Length;

            bonds = new BondsArray(length, false);
            bondTypes = new ArrayList();

            char tmpUpStr, tmpLowStr;
            for (int i = 0; i < length; i++)
            {
                tmpUpStr = upperStrandOverlap[i];
                tmpLowStr = lowerStrandOverlap[i];

                if (tmpUpStr == Sequence.GetComplementaryBase(tmpLowStr))
                {
                    bondTypes.Add(2);
                    bonds[i] = true;
                    matches++;
                }
                else if (isGTBond(tmpLowStr, tmpUpStr))
                {
                    bondTypes.Add(1);
                }
                else
                {
                    bondTypes.Add(0);
                }
            }
        }

		private bool isGTBond(char lowerBase, char upperBase)
		{
			return (upperBase == 'G' && lowerBase == 'T') || 
				(upperBase == 'T' && lowerBase == 'G');
        }

        private void CalculateThreePrimerAnnealing()
        {
            // Reset 3'end matches
            this.lowerThreeEndMatches = 0;
            this.upperThreeEndMatches = 0;

            this.lowerThreeEndMatchesInclGT = 0;
            this.upperThreeEndMatchesInclGT = 0;

            bool gtBeforeBond = false;
            // The result is not used below; the counts read only the bond types.
            string lowerReverseComplement = Sequence.GetComplementarySequence(lowerStrandOverlap);
            int ol = upperStrandOverlap.Length;

            // lowerThreeEndMatches
            for (int i = 0; i < ol; i++)
            {
                if ((int)BondTypes[i] == 2)
                {
                    if (!gtBeforeBond)
                    {
                        lowerThreeEndMatches++;
                    }
                    lowerThreeEndMatchesInclGT++;
                }
                else if ((int)BondTypes[i] == 1)
                {
                    gtBeforeBond = true;
                    lowerThreeEndMatchesInclGT++;
                }
                else
                {
                    break;
                }
            }

            gtBeforeBond = false;

            // upperThreeEndMatches			
            for (int i = ol - 1; i >= 0; i--)
            {
                if ((int)BondTypes[i] == 2)
                {
                    if (!gtBeforeBond)
                    {
                        upperThreeEndMatches++;
                    }
                    upperThreeEndMatchesInclGT++;
                }
                else if ((int)BondTypes[i] == 1)
                {
                    gtBeforeBond = true;
                    upperThreeEndMatchesInclGT++;
                }
                else
                {
                    break;
                }
			}
		}

        /// <summary>
        /// Distances are the gaps between a cluster's start and the end of the previous one, so
        /// there is one fewer distance than clusters. A tie keeps the earlier cluster as the
        /// largest.
        /// </summary>
        private void CalculateClusters()
        {
            bool inCluster = false;
            int clusterStart = 0;
            int clusterLength = 0;
            int maxClusterLength = 0;
            int largestClusterIndex = 0;
            int overlapLength = this.upperStrandOverlap.Length;

            ArrayList clusters = new ArrayList();
            ArrayList clusterDistances = new ArrayList();

            for (int i = 0; i < overlapLength; i++)
            {
                if (!inCluster && bonds[i])
                {
                    inCluster = true;
                    clusterStart = i;
                    clusterLength = 1;
                    continue;
                }

                if (inCluster && bonds[i])
                {
                    clusterLength++;
                    continue;
                }

                if (inCluster && !bonds[i])
                {
                    if (clusters.Count > 0)
                    {
                        Cluster c = (Cluster)clusters[clusters.Count - 1];
                        clusterDistances.Add(clusterStart - (c.Start + c.Length));
                    }

                    clusters.Add(new Cluster(clusterStart, clusterLength));
                    inCluster = false;
                    if (clusterLength > maxClusterLength)
                    {
                        largestClusterIndex = clusters.Count - 1;
                        maxClusterLength = clusterLength;
                    }

                    continue;
                }
            }
            // A cluster still open at the end of the overlap is closed here. maxClusterLength is
            // not needed after this point.
            if (inCluster)
            {
                if (clusters.Count > 0)
                {
                    Cluster c = (Cluster)clusters[clusters.Count - 1];
                    clusterDistances.Add(clusterStart - (c.Start + c.Length));
                }
                clusters.Add(new Cluster(clusterStart, clusterLength));
                if (clusterLength > maxClusterLength)
                {
                    largestClusterIndex = clusters.Count - 1;
                }
            }

            // The property setters are used; the flag is set last so the getters do not call this
            // method again.
            this.LargestClusterIdx = largestClusterIndex;
            this.Clusters = clusters;
            this.ClusterDistances = clusterDistances;
            this.ClustersHaveBeenCalculated = true;
        }

        #region IXml members

        /// <summary>
        /// Only the inputs are stored, and the rest is rebuilt on load. Strand text is not escaped,
        /// so it must contain no XML markup characters.
        /// </summary>
        public virtual string Xml
        {
            get
            {
                string s = "<Annealing>";

                s += "<UpperStrand>" + this.upperStrand.ToString() + "</UpperStrand>";
                s += "<LowerStrand>" + this.lowerStrand.ToString() + "</LowerStrand>";
				
                s += "<PositionShift>" + this.positionShift + "</PositionShift>";
                s += "<AnnealingMaxLength>" + this.annealingMaxLength + "</AnnealingMaxLength>";
				
                s += "<Reverse>" + this.reverse.ToString() + "</Reverse>";

                s += "</Annealing>";

                return s;
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                // Turns off resolving of external entities and DTDs while the XML is parsed.
                doc.XmlResolver = null;
                doc.LoadXml(value);

                this.upperStrand = doc.DocumentElement.SelectSingleNode("UpperStrand").InnerText;
                this.lowerStrand = doc.DocumentElement.SelectSingleNode("LowerStrand").InnerText;
                this.positionShift = Int32.Parse(doc.DocumentElement.SelectSingleNode("PositionShift").InnerText);
                this.annealingMaxLength = Int32.Parse(doc.DocumentElement.SelectSingleNode("AnnealingMaxLength").InnerText);
                this.reverse = Boolean.Parse(doc.DocumentElement.SelectSingleNode("Reverse").InnerText);

                // Clusters are not reset here; the flag stays false only when the object comes
                // from the XmlNode constructor.
                this.CreateOverlappingStrands();
                this.CreateBonds();
                this.CalculateThreePrimerAnnealing();
            }
        }

        public byte[] WriteToStream()
        {
            MemoryStream ms = new MemoryStream();
            PDEXBinaryWriter writer = new PDEXBinaryWriter(ms);

            // Write the upper and lower strand to the stream
            writer.Write(this.upperStrand);
            writer.Write(this.lowerStrand);
            
            // Write the position shift.
            writer.Write((short)this.positionShift);

            writer.Write((short)this.annealingMaxLength);

            writer.Write(this.reverse);

            // Shrinking the capacity to the written length makes GetBuffer return exactly the
            // written bytes; it stays readable after Close.
            ms.Capacity = (int)ms.Length;

            writer.Close();
            ms.Close();

            return ms.GetBuffer();
        }

        public void ReadFromStream(byte[] data, Template template)
        {
            MemoryStream ms = new MemoryStream(data);
            PDEXBinaryReader reader = new PDEXBinaryReader(ms);

            // Read the upper and lower strand
            this.upperStrand = reader.ReadString();
            this.lowerStrand = reader.ReadString();

            // Read and set the position shift.
            this.positionShift = reader.ReadInt16();
            this.annealingMaxLength = reader.ReadInt16();

            // Read if it is reverse
            this.reverse = reader.ReadBoolean();

            reader.Close();
            ms.Close();

            // Create the overlapping strands and the bonds from the
            // given values.
            this.CreateOverlappingStrands();
            this.CreateBonds();

            this.CalculateThreePrimerAnnealing();
            this.ClustersHaveBeenCalculated = false;
        }

        #endregion
    }


    public class BondsArray
    {
        protected bool[] bonds;

        public BondsArray(bool[] bonds)
        {
            this.bonds = bonds;
        }

        public BondsArray(int length)
        {
            this.bonds = new bool[length];
        }

        public virtual int Length
        {
            get
            {
                return this.bonds.GetLength(0);
            }
        }

        public bool this[int index]
        {
            get
            {
                return this.bonds[index];
            }
            set
            {
                this.bonds[index] = value;
            }
        }

        public BondsArray ReverseSequence
        {
            get
            {
                int upperBound = bonds.GetUpperBound(0);
                bool[] reverse = new bool[upperBound + 1];

                for (int i = 0; i <= upperBound; i++)
                {
                    reverse[i] = bonds[upperBound - i];
                }

                return new BondsArray(reverse);
            }
        }

        /// <summary>
        /// Chains to the length constructor, then fills every element with initialValue.
        /// </summary>
        public BondsArray(int length, bool initialValue)
            : this(length)
        {
            for (int i = 0; i < length; i++)
            {
                this.bonds[i] = initialValue;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return this.bonds.GetEnumerator();
        }

        public virtual int IndexOf(bool val)
        {
            return Array.IndexOf(this.bonds, val);
        }

        public virtual int LastIndexOf(bool val)
        {
            return Array.LastIndexOf(this.bonds, val);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < this.Length; ++i)
            {
                if (this[i])
                {
                    sb.Append('|');
                }
                else
                {
					sb.Append(' ');
                }
            }
            return sb.ToString();
        }
    }

    public class PDEXBinaryWriter : System.IO.BinaryWriter
    {
        public PDEXBinaryWriter(System.IO.Stream output)
            : base(output)
        {
        }

        public PDEXBinaryWriter(System.IO.Stream output, System.Text.Encoding encoding)
            : base(output, encoding)
        {
        }

        /// <summary>
        /// The length prefix is a short of characters, not bytes, so strings over 32767 characters
        /// overflow. PDEXBinaryReader.ReadString expects this layout.
        /// </summary>
        public override void Write(string value)
        {
            char[] chars = value.ToCharArray();

            // Write the length of the string as a short(2 bytes)
            short length = (short)chars.GetLength(0);
            this.Write(length);

            this.Write(chars);
        }
    }
    public class PDEXBinaryReader : System.IO.BinaryReader
    {

        public PDEXBinaryReader(System.IO.Stream output)
            : base(output)
        {
        }

        public PDEXBinaryReader(System.IO.Stream output, System.Text.Encoding encoding)
            : base(output, encoding)
        {
        }

        /// <summary>
        /// Must match PDEXBinaryWriter.Write(string), reading a 16-bit character count and then
        /// that many characters.
        /// </summary>
        public override string ReadString()
        {
            int length = this.ReadInt16();
            char[] chars = this.ReadChars(length);

            return new string(chars);
        }
    }
}
