using System;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Accepts A, C, G and T. It also allows up to two IUPAC ambiguity codes, but only when they
	/// lie more than allowedSNPMargin bases from the 3' end.
	/// </summary>
	public class PrimerSequenceValidator : SequenceValidator
	{
		private int allowedSNPMargin;
		public PrimerSequenceValidator(int allowedSNPMargin)
		{
			this.allowedSNPMargin = allowedSNPMargin;
		}

		public override int Validate(string seq)
		{
			int length = seq.Length;
			// A margin of zero or less allows no ambiguity codes at all.
			int amountOfSNPsAllowedInSequence = (allowedSNPMargin > 0) ? 2 : 0;

			for (int n = 0; n < length; n++)
			{
				char nucleotide = seq[n];

				// We are only allowing two SNP, and only if they are not closer than allowedSNPMargin 
				// to the end of the sequence, all in asserted by the below code.
				if (bases.IndexOf(nucleotide) == -1)
				{
					if (basesIUPAC.IndexOf(nucleotide) != -1)
					{
						// length - n - 1 is the number of bases after position n. For example,
						// with length 20 and margin 3, index 16 has 3 bases after it and is
						// rejected, while index 15 has 4 and is allowed. The check is
						// case-sensitive, so lowercase bases are rejected.
						if ((amountOfSNPsAllowedInSequence > 0) && ((length - n - 1) > this.allowedSNPMargin))
						{
							amountOfSNPsAllowedInSequence--;
						}
						else
						{
							throw new SequenceValidationException("SNP too close to 3' end, or more than one SNP in primer sequence.");
						}
					}
					else
					{
						throw new SequenceValidationException("Invalid base in primer sequence: '" + nucleotide + "'");
					}
				}
			}
			// On success the sequence length is returned.
			return length;
		}

		public static string bases = "ACGT";
		public static string basesIUPAC = "MRWSYKBDHVN";
	}
}
