/*
 * A Primer whose constructors chain down to the base constructors, filling in an empty sequence,
 * the forward strand, position 0 and no template as defaults, and then tag the instance with
 * PrimerType.PCRPrimer.
 */
namespace Telvonix.SequenceFramework.Sequence
{
    public class PCRPrimer : Primer
    {
        public PCRPrimer()
            : this("")
        {
        }

        public PCRPrimer(string seq)
            : this(seq, false)
        {
        }

        public PCRPrimer(string seq, bool reverse)
            : this(seq, 0, reverse)
        {
        }

        public PCRPrimer(string seq, int pos, bool reverse)
            : this(seq, pos, null, reverse)
        {
        }

        public PCRPrimer(string seq, int pos, Template templ, bool reverse)
            : base(seq, pos, templ, reverse)
        {
            this.TypeOfPrimer = PrimerType.PCRPrimer;
        }

        /// <summary>
        /// This overload uses the base path that takes no position, so PrimingPosition is left
        /// unset.
        /// </summary>
        public PCRPrimer(string seq, Template templ, bool reverse)
            : base(seq, templ, reverse)
        {
            this.TypeOfPrimer = PrimerType.PCRPrimer;
        }
    }
}
