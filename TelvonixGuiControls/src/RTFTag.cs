using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;

namespace Telvonix.Gui.Controls
{
    /// <summary>
    /// Pairs a formatting code with the text position where it is to be inserted.
    /// </summary>
    public class RTFTag
    {
        private int position;
        private string tag;

        public RTFTag(int p, string t)
        {
            position = p;
            tag = t;
        }

        public int Position
        {
            get { return position; }
        }

        public string Tag
        {
            get { return tag; }
        }
    }

    public class RTFTagComparer : IComparer
    {

        public RTFTagComparer()
        {
        }

        /// <summary>
        /// Implements the IComparer.Compare interface.
        /// </summary>
        /// <param name="left">Left object being compared. Must be a RTFTag object.</param>
        /// <param name="right">Right object being compared. Must be a RTFTag object.</param>
        /// <returns>-1 if left comes before right.
        /// 0 if left is the same as right.
        /// 1 if left comes after right.</returns>
        public int Compare(object left, object right)
        {
            if (left is RTFTag && right is RTFTag)
            {
                return Compare((RTFTag)left, (RTFTag)right);
            }
            return 0;
        }

        /// <summary>
        /// Faster comparer that resolves comparing the tags.
        /// </summary>
        /// <param name="left">Left object being compared.</param>
        /// <param name="right">Right object being compared.</param>
        /// <returns>-1 if left comes before right.
        /// 0 if left is the same as right.
        /// 1 if left comes after right.</returns>
        public int Compare(RTFTag left, RTFTag right)
        {
            // Tags sort by position first, for example position 3 comes before position 7.
            double calculationResult = left.Position - right.Position;
            if (calculationResult > 0)
            {
                return 1;
            }
            else if (calculationResult < 0)
            {
                return -1;
            }
            else
            {
                // At the same position, a bold-off code sorts before a bold-on code, so the
                // earlier run closes before the next one opens.
                if (left.Tag == @"\b0 " && right.Tag == @"\b ")
                {
                    return -1;
                }
                else if (left.Tag == @"\b " && right.Tag == @"\b0 ")
                {
                    return 1;
                }
                else
                {
                    // At the same position, the colour reset sorts before a code matching cf
                    // followed by digits 1 to 9, so the old colour ends before the new one begins.
                    string reset = @"\cf0 ";
                    Regex reColor = new Regex(@"cf[1-9]+");
                    MatchCollection mc = reColor.Matches(right.Tag);
                    if (left.Tag == reset && mc.Count > 0)
                    {
                        return -1;
                    }
                    mc = reColor.Matches(left.Tag);
                    if (mc.Count > 0 && right.Tag == reset)
                    {
                        return 1;
                    }
                }
            }
            // Any other pair at the same position counts as equal.
            return 0;
        }
    }
}
