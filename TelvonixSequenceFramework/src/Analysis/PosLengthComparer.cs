/*
 * Orders primers by absolute priming position, Target.Position plus Offset, ascending. At equal
 * positions the longer primer comes first, so at position 100 a length-20 primer precedes a
 * length-18 one.
 */
namespace Telvonix.SequenceFramework.Analysis
{
    using System.Collections;
    using Telvonix.SequenceFramework.Sequence;

    public class PosLengthComparer : IComparer
    {
        public int Compare(object p1, object p2)
        {
            int pos1 = ((Primer)p1).PrimingPosition.Target.Position + ((Primer)p1).PrimingPosition.Offset;
            int pos2 = ((Primer)p2).PrimingPosition.Target.Position + ((Primer)p2).PrimingPosition.Offset;
            if (pos1 < pos2) return -1;
            if (pos1 > pos2) return 1;

            if (((Primer)p1).Length < ((Primer)p2).Length) return 1;
            if (((Primer)p1).Length > ((Primer)p2).Length) return -1;

            return 0;
        }
    }
}
