using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// ConservedSequenceValidator accepts sequences made up of the bases
	/// A, C, G and T only.
	/// </summary>
	public class ConservedSequenceValidator : SequenceValidator 
	{
		/// <summary>
		/// Validate checks every character of the given sequence. If the sequence
		/// is invalid, a sequence validation exception is thrown.
		/// </summary>
		/// <param name="seq"> sequence to validate </param>
		/// <returns> the number of characters checked </returns>
		public override int Validate(string seq)
		{
			// i and cidx always advance together, so the return value equals seq.Length. An empty
			// string returns 0.
			int i = 0;
			for(int cidx = 0; cidx < seq.Length; i++, cidx++)
			{
				// Only upper-case A, C, G and T are accepted; lower case and ambiguity codes
				// throw, with the offending index as the position.
				switch(seq[cidx])
				{
					case 'A': 
					case 'C': 
					case 'G': 
					case 'T': 
						break;
					default:
						throw new SequenceValidationException(
							"Incorrect character in conserved sequence: "+seq[cidx], cidx);
				}
			}
			return i;
		}
	}
}
