using System;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Interfaces;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Represents quality intervals. A scoring in the interval 100-88 is high, 88-60 is medium, 60-40 is low and
	/// 40-0 is discard.
	/// </summary>
	public class Scoring
	{
		/// <summary>
		/// Band edges are shared: a lower band's Max equals the next band's Min, so ranges are
		/// [Min, Max). High's Max of 101 takes in a score of 100.
		/// </summary>
		public const int	QHighMax		= 101;
		public const int	QHighMin		= 88;
		public const string QHighName		= "High";
		public const int	QMediumMax	= 88;
		public const int	QMediumMin	= 60;
		public const string QMediumName	= "Medium";
		public const int	QLowMax		= 60;
		public const int	QLowMin		= 40;
		public const string QLowName		= "Low";
		public const int	QDiscardMax	= 40;
		public const int	QDiscardMin	= 0;
		public const string QDiscardName	= "Discard";

		#region Init
		private Scoring()
		{
			
		}
		#endregion

		/// <summary>
		/// Gets the lower bound for a quality such as high.
		/// </summary>
		/// <param name="quality">The quality name.</param>
		/// <returns>Returns the lowest value associated with quality</returns>
		public static int LowerQualityBound(string quality)
		{
			// -1 marks an unrecognised name; names are matched without regard to case.
			int rc = -1;
			switch(quality.ToLower())
			{
				case "high":
					rc = QHighMin;
					break;

				case "medium":
					rc = QMediumMin;
					break;

				case "low":
					rc = QLowMin;
					break;

				case "discard":
					rc = QDiscardMin;
					break;

				default:
					break;

			}

			if (rc == -1)
				throw new Exception("No matching quality: " + quality);

			return rc;
		}

		/// <summary>
		/// Gets the upper bound for a quality such as high.
		/// </summary>
		/// <param name="quality">The quality name.</param>
		/// <returns>Returns the highest value associated with quality</returns>
		public static int UpperQualityBound(string quality)
		{
			int rc = -1;
			switch(quality.ToLower())
			{
				case "high":
					rc = QHighMax;
					break;

				case "medium":
					rc = QMediumMax;
					break;

				case "low":
					rc = QLowMax;
					break;

				case "discard":
					rc = QDiscardMax;
					break;

				default:
					break;

			}

			if (rc == -1)
				throw new Exception("No matching quality: " + quality);

			return rc;
		}

		/// <summary>
		/// Gets the name of the quality corresponding to an arbitrary score.
		/// </summary>
		/// <param name="score">The score.</param>
		/// <returns>The name of the quality, for example medium.</returns>
		public static string GetQualityName(int score)
		{
			// Scores below 0 fall into Discard; scores above 100 still count as High.
			if (score >= QHighMin)
				return QHighName;
			else if (score >= QMediumMin)
				return QMediumName;
			else if (score >= QLowMin)
				return QLowName;
			else
				return QDiscardName;
		}

		/// <summary>
		/// Determines whether a score is in a quality interval. 
		/// </summary>
		/// <param name="quality">The quality.</param>
		/// <param name="score">The score to verify.</param>
		/// <returns>Returns 0 if this score is just in range, 1 if this score is above the range and -1 if this score is below</returns>
		public static int IsInRange(string quality, int score)
		{
			// Returns -1, 0 or 1 for below, inside or above the named band. High has nothing above
			// it and Discard nothing below it.
			if (quality.ToLower() == QHighName.ToLower())
			{
				if (score >= QHighMin)
					return 0;
				else
					return -1;
			}
			else if (quality.ToLower() == QMediumName.ToLower())
			{
				if (score >= QHighMin)
					return 1;
				else if (score >= QMediumMin)
					return 0;
				else
					return -1;
			}
			else if (quality.ToLower() == QLowName.ToLower())
			{
				if (score >= QMediumMin)
					return 1;
				else if (score >= QLowMin)
					return 0;
				else
					return -1;
			}
			else if (quality.ToLower() == QDiscardName.ToLower())
			{
				if (score >= QLowMin)
					return 1;

				return 0;
			}
			else
				throw new Exception("Invalid quality name: " + quality);
		}
	}
}
