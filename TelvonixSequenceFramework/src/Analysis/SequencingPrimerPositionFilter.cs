/*
 * Keeps the first entry of each group whose sequencing primers match in both representation and
 * global priming position, and keeps the input order. Entries may be sequencing primers or primer
 * sets; any other entry throws NorlaroException.
 */
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// Filters out entries whose sequencing primers share representation and priming position.
	/// </summary>
	public class SequencingPrimerPositionFilter: IResultFilter
	{
		public SequencingPrimerPositionFilter()
		{
		}


		public PrimerCollection Filter (PrimerCollection inCollection)
		{
			PrimerCollection outCollection = new PrimerCollection();

			SequencingPrimer primer;
			foreach(object obj in inCollection)
			{
				if(obj is SequencingPrimer)
					primer = (SequencingPrimer) obj;
				else if(obj is PrimerSet)
					primer = ((PrimerSet) obj).SequencingPrimer;
				else
					throw new NorlaroException ("Cannot filter the collection proprely");

				// Later duplicates are dropped, so which entry survives depends on the input
				// order.
				if(IndexOf (primer, outCollection) == -1)
					outCollection.Add (obj);
			}

			return outCollection;
		}



		private int IndexOf (SequencingPrimer inPrimer, PrimerCollection inCollection)
		{
			SequencingPrimer primer;
			int index = 0;
			foreach(object obj in inCollection)
			{
				++index;
				if(obj is SequencingPrimer)
					primer = (SequencingPrimer) obj;
				else if(obj is PrimerSet)
					primer = ((PrimerSet) obj).SequencingPrimer;
				else
					throw new NorlaroException ("Wrong input to function IndexOf");

				if(inPrimer.Representation == primer.Representation &&
				   inPrimer.GlobalPrimingPosition == primer.GlobalPrimingPosition)
					return index;

				++index;
			}

			// Filter only checks for -1 versus any other value; the positive result is not used as
			// a position.
			return -1;
		}
	}
}
