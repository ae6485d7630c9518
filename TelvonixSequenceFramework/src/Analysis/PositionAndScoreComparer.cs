/*
 * Orders primers by allele-specific priming position ascending and, at equal positions, puts the
 * higher Score first. Both positions are mapped through the left primer's template, so both
 * primers are expected to share it.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	using System.Collections;

	using Telvonix.SequenceFramework.Sequence;

	public class PositionAndScoreComparer : IComparer
	{
        #region IComparer Members

        public int Compare(object left, object right)
        {
            // Any argument that is not a Primer fails the cast.
            return Compare((Primer)left, (Primer)right);
        }

        #endregion

        public int Compare(Primer left, Primer right)
        {
			Template template = left.Template;
			double diff = template.AlleleSpecificPosition (left.PrimingPosition) - template.AlleleSpecificPosition (right.PrimingPosition);

			if (diff > 0) return 1;
			if (diff < 0) return -1;
			diff = right.Score - left.Score;

			if (diff > 0) return 1;
			if (diff < 0) return -1;
			return 0;
        }
	}
}
