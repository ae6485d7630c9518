using System;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// A template is a SequenceCollection used when designing telvonix assays.
	/// All parameters are calculated for a template, and all optimizations are done on a template in order to find suitable assays.
	/// This template must NOT contain making characters, meaning that all SNPs must be typed as expanded.
	/// </summary>
	public class Template : Sequence
	{
		#region Members
		/// <summary>
		/// Stores the complementary strand of this template.
		/// </summary>
		private Template complementary;
		/// <summary>
		/// Saves the target of this template. If the target is null the template is too wide, and a
		/// specific object may not be found.
		/// </summary>
		private Polymorphism target;
		/// <summary>
		/// Stores the assay region (optional)
		/// </summary>
		private Region targetRegion;
		#endregion

		#region Constructors
		/// <summary>
		/// Create an empty template.
		/// </summary>
		public Template()
			: this("")
		{
		}

		/// <summary>
		/// Create a text with the specified sequence.
		/// </summary>
		/// <param name="seq">The representation of this object.</param>
		public Template(string seq)
			: this(seq, 0)
		{
		}

		/// <summary>
		/// Create a new wtate with the specified sequence and position.
		/// </summary>
		/// <param name="seq">The representation of this object.</param>
		/// <param name="pos">The position of this object.</param>
		public Template(string seq, int pos)
			: base(seq, pos)
		{
		}

		/// <summary>
		/// Creates a new sequence with the specified assay type.
		/// </summary>
		/// <param name="seq">The sequence representation.</param>
		/// <param name="assayType">The assay type.</param>
		public Template(string seq, AssayType assayType)
			: base(seq, assayType)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Checks if this template is identical with another template.
		/// </summary>
		/// <param name="templ">The template to compare with.</param>
		/// <returns>Returns true if this template is identical with template, otherwise false.</returns>
		public bool IdenticalTo(Template templ)
		{
			bool rc = false;
			// All five properties must match; equal sequence text alone does not make two
			// templates identical.
			if ((Representation == templ.Representation)
				&& (ToString() == templ.ToString())
				&& (Name == templ.Name)
				&& (ID == templ.ID)
				&& (Position == templ.Position))
				rc = true;
			return rc;
		}

		/// <summary>
		/// Gets the reverse complementary strand. Reverse strands are used to place Sequence Primers.
		/// An object of the same type is returned, with the reverse complementary representation of the
		/// sequence. If upper/lower casing existed, it will be reversed. SNPs and Indels will have a reversed
		/// selection as well (if the preferred allele is G (R) it will be changed to Y). The position of the reverse
		/// starnd will remain unchangehed.
		/// </summary>
		public Template ReverseComplementaryStrand
		{
			// The cached strand is rebuilt whenever its reverse complement no longer matches this
			// template's text, so edits to this template are picked up on the next read.
			get
			{
				// can't check of the sequence is identical, StringBuilder may re-arrange the sequence, but the actual
				// representation stays the same
				if ((complementary == null)
					|| (!complementary.ReverseComplementarySequence.Equals(ToString())))
				{
					// Create complementary sequence
					complementary = new Template(ReverseComplementaryRepresentation, Position);
					// make sure that the same name is used
					complementary.Name = name;
					// The two strands point back at each other, so reading the property twice on
					// the new strand returns this template instead of building a third object.
					complementary.Reverse = !Reverse;
					complementary.ReverseComplementaryStrand = this;
				}

				return complementary;
			}
			set
			{
				// Create complementary sequence
				complementary = value;
			}
		}

		/// <summary>
		/// The polymorphism targeted by a template.
		/// </summary>
		public virtual Polymorphism Target
		{
			set { target = value; }
			get { return target; }
		}

		/// <summary>
		/// The region targeted by a template.
		/// </summary>
		public virtual Region TargetRegion
		{
			set { targetRegion = value; }
			get { return targetRegion; }
		}

		/// <summary>
		/// Checks if a primingsite is valid i.e. verifies that primingsite contains no unknown bases or indels.
		/// </summary>
		/// <param name="primingSite">The priming site to check for validity.</param>
		public bool ValidPrimingSite(PrimingSite primingSite)
		{
			//
			// Check for unknown or indels between the pcr primers.
			//
			int startSubsequenceIdx = subsequences.IndexOf(primingSite.LeftPrimingPosition.Target);
			// A priming site whose primers target subsequences outside this template is rejected
			// rather than scanned.
			int endSubsequenceIdx = subsequences.IndexOf(primingSite.RightPrimingPosition.Target);
			if (startSubsequenceIdx < 0 || endSubsequenceIdx < 0)
				return false;

			// SNPs are allowed between the primers; any other polymorphism, such as an InDel or
			// unknown stretch, makes the site invalid.
			for (int i = startSubsequenceIdx; i <= endSubsequenceIdx; ++i)
			{
				// indel or n check.
				if (((Subsequence)subsequences[i]) is Polymorphism && !(subsequences[i] is SNP))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Create an amplicon according to the specified PCR primers. The amplicon is aligned with the template.
		/// </summary>
		/// <param name="forward">The forward primer priming on this template.</param>
		/// <param name="reverse">The reverse primer priming of this template.</param>
		/// <returns>An amplicon as a text.</returns>
		public virtual Template PCRAmplicon(PCRPrimer forward, PCRPrimer reverse)
		{
			// To build an amplicon, first find the subsequences corresponding
			// to both primers. Then insert the middle sequences between both
			// primers, including the auxilliary bases.
			// The auxilliary bases are the part of the primer that aren't really
			// overlapping the template.
			string str = string.Empty;
			int forwardIdx = subsequences.IndexOf(forward.PrimingPosition.Target);
			if (forwardIdx == -1)
				throw new NorlaroException( "No amplicon could be generated. The forward PCR primer is generated on another template." );

			int reverseIdx = subsequences.IndexOf(reverse.PrimingPosition.Target);
			if (reverseIdx == -1)
				throw new NorlaroException( "No amplicon could be generated. The reverse PCR primer is generated on another template." );

			// Positive when the forward primer's 3' end runs past the reverse primer's start.
			// Example: forward at 10 with length 20 and reverse at 25 give an overlap of 5 bases.
			int overlapping = forward.GlobalPrimingPosition + forward.Length - reverse.GlobalPrimingPosition;
			// A forward primer ending beyond the reverse primer's end cannot produce an amplicon.
			if (forward.GlobalPrimingPosition + forward.Length > reverse.GlobalPrimingPosition + reverse.Length)
				throw new NorlaroException( "No amplicon could be generated.");

			if (overlapping > 0)
			{
				// If the primer priming sites are overlapping, concatenate the forward primer with the
				// concatenation of the reverse primer (including the head) and the reverse complementary
				// sequences minus the overlapping part.
				str = forward.ToString() + reverse.ReverseComplementarySequence.Substring(overlapping);
			}
			else
			{

				// Both primers sit in one subsequence, so the bases between them come straight
				// from that subsequence's representation.
				if (forwardIdx == reverseIdx)
				{
					// The head and tail belongs to the same subsequence. I.e. the
					// pcr primers are not separated by any other subsequences (nor
					// do they themselves span other subsequences),
					// In this case the amplicon is calculated manually using the template.
					// Start by getting the same number of characters as the amplicon length.
					str = forward.PrimingPosition.Target.Representation.Substring(0, reverse.PrimingPosition.Offset);
					// Remove the head
					str = str.Substring(forward.PrimingPosition.Offset + 1);
					// Concatenate the forward primer with the captured template
					// then append the reverse complementary reverse primer.
					str = forward.ToString() + str + reverse.ReverseComplementarySequence;
				}
				else
				{
					// Create amplicon
					for (int i = forwardIdx + 1; i < reverseIdx; ++i)
						str += ((Sequence)subsequences[i]).Representation;
					// Forward primer, then the rest of its subsequence after the offset, the whole
					// subsequences in between, the start of the reverse primer's subsequence up to
					// its offset, and finally the reverse complementary reverse primer.
					str = forward.ToString() + forward.PrimingPosition.Target.Representation.Substring(forward.PrimingPosition.Offset + 1)
						+ str + reverse.PrimingPosition.Target.Representation.Substring(0, reverse.PrimingPosition.Offset) + reverse.ReverseComplementarySequence;
				}
			}

			// Create amplicon
			return new Template(str, forward.GlobalPrimingPosition);
		}

		/// <summary>
		/// Gets the sequence generating a primer. The sequence returned is represented as a reverse complementary strand.
		/// An exception is thrown if a SNP, Indel, or Unknown sequences is spanned over.
		/// </summary>
		/// <param name="ampliconEnd">The amplicon 3' end.</param>
		/// <param name="primerLength">The primer length.</param>
		/// <param name="pos">To be filled by this method.</param>
		public virtual String ReversePrimerSequence(int ampliconEnd, int primerLength, ref PrimingPosition pos)
		{
			// The primer occupies [ampliconEnd - primerLength, ampliconEnd), so both ends must lie
			// inside the template.
			if (ampliconEnd > this.Length || ampliconEnd - primerLength < 0)
			{
				throw new NorlaroException("The reverse primer is outside the template.");
			}
			// Get the touching sequences
			Subsequence s = SubsequenceAtPosition(ampliconEnd, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			// The adjacency flags choose the subsequence on the primer side when a position falls
			// on a boundary.
			Subsequence s2 = SubsequenceAtPosition(ampliconEnd-primerLength, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Right);
			int idx1 = 0;
			int idx2 = 0;
			// When no subsequence is found the index stays 0, so the scan starts at or ends on the
			// first subsequence.
			if (s != null)
				idx2 = subsequences.IndexOf(s);
			if (s2 != null)
				idx1 = subsequences.IndexOf(s2);

			// If any of the touching sequences are SNP, Indel or any of the subsequences over which this
			// primer is spanned are SNP, Indel, then throw an exception. A conserved sequence ending with an SNP or Indel
			// is ok, however.
			for (int i = idx1; i <= idx2; ++i)
				if (subsequences[i] is Polymorphism && !(subsequences[i] is SNP))
					throw new NorlaroException("Primers are not allowed over InDels or Unknown sequences.");

			// end is (!) the first base of the sequence that will separate the two
			// primers. That is the 3' end of the reverse primer
			// start is (!) the last base, that is the 5' end of the reverse primer, minus 1
			// representation is reversed (i.e. 3'->5').
			pos.Target = s2;
			// Offset of the primer's 5' template base inside s2. Example: a primer starting at 40
			// in a subsequence at 35 gives offset 5.
			pos.Offset = (ampliconEnd-primerLength) - s2.Position;
			string primerSequence = GetIUPACSubString(idx1, idx2, ampliconEnd - primerLength, primerLength);

			// The template substring is read 5'->3' on the forward strand and returned as the
			// reverse complement, which is the reverse primer itself.
			return Sequence.GetReverseComplementarySequence(primerSequence);
		}

		/// <summary>
		/// Gets the sequence generating a primer. An exception is thrown if a SNP, Indel, or Unknown sequences is spanned
		/// over.
		/// </summary>
		/// <param name="ampliconStart">The amplicon 5' end.</param>
		/// <param name="primerLength">The primer length.</param>
		/// <param name="pos">To be filled by this method.</param>
		public virtual String ForwardPrimerSequence(int ampliconStart, int primerLength, ref PrimingPosition pos)
		{
			// The primer occupies [ampliconStart, ampliconStart + primerLength), which must fit in
			// the template.
			if (ampliconStart < 0 || (this.Length < ampliconStart + primerLength))
			{
				throw new NorlaroException("The forward primer is outside the template.");
			}
			// Get the touching sequences
			Subsequence s = SubsequenceAtPosition(ampliconStart, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Right);
			Subsequence s2 = SubsequenceAtPosition(ampliconStart + primerLength, SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left);
			int idx1 = 0;
			int idx2 = 0;
			if (s != null)
				idx1 = subsequences.IndexOf(s);
			if (s2 != null)
				idx2 = subsequences.IndexOf(s2);

			// If any of the touching sequences are SNP, Indel or any of the subsequences over which this
			// primer is spanned are SNP, Indel, then throw an exception. A conserved sequence ending with an SNP or Indel
			// is ok, however.
			for (int i = idx1; i <= idx2; ++i)
				if (subsequences[i] is Polymorphism && !(subsequences[i] is SNP))
					throw new NorlaroException("Primers are not allowed over InDels or Unknown sequences.");
			// end is the first base outside the sequence so it
			// has to be adjusted downwards (the last base of the sequence that will seperate the two primers)
			// start is (!) the first base, that is the 5' end of the forward primer - 1 minus the size of the forward primer
			pos.Target = s2;
			// Offset of the primer's last (3') base inside s2, hence the -1. Example: start 10,
			// length 20 and s2 at 25 give offset 4.
			pos.Offset = (ampliconStart + primerLength) - s2.Position - 1;
			String primerSequence = GetIUPACSubString(idx1, idx2, ampliconStart, primerLength);

			return primerSequence;
		}
		#endregion

		#region Utility Components for Result Presentation

		/// <summary>
		/// Builds the aligned text: primer and annealing rows above and below the amplicon,
		/// numbered at the amplicon row. Any exception is returned as its message instead of being
		/// thrown.
		/// </summary>
		public static string TemplateAndPrimerAnnealing(Template t, PrimerSet ps, int rowLength, int groupSize)
		{
			string str;
			try
			{
				string amplicon = ps.PCRPrimers.Amplicon.ToIUPACString();
				PrimingSite siteForward = ps.PCRPrimers.ForwardPrimer.PrimingSite(t.AlleleSpecificityProfile);
				PrimingSite siteReverse = ps.PCRPrimers.ReversePrimer.PrimingSite(t.AlleleSpecificityProfile);
				PrimingSite siteSequential = ps.SequencingPrimer.PrimingSite(t.AlleleSpecificityProfile);
				string forwardSequence = ps.PCRPrimers.ForwardPrimer.ToString();
				string forwardAnnealing = siteForward.Annealing.Bonds.ToString();
				string reverseSequence = ps.PCRPrimers.ReversePrimer.ReverseSequence;
				string reverseAnnealing = siteReverse.Annealing.Bonds.ToString();
				string sequentialSequence = ps.SequencingPrimer.Reverse ? ps.SequencingPrimer.ReverseSequence : ps.SequencingPrimer.ToString();
				string sequentialAnnealing = siteSequential.Annealing.Bonds.ToString();

				// Calculate end position of reverse primer
				// calculate the difference in number of characters to be printed and see if there are indels involved in the printing.
				int start = ps.PCRPrimers.Amplicon.Position;
				int end = start + ps.PCRPrimers.Amplicon.Length;
				// Width of the left margin holding the row's start position, sized from the
				// largest number that can be printed.
				string space = new String(' ', end.ToString().Length + 1);
				// The reverse rows are right-aligned under the amplicon's 3' end.
				reverseSequence = reverseSequence.PadLeft(amplicon.Length, ' ');
				reverseAnnealing = reverseAnnealing.PadLeft(amplicon.Length, ' ');
				// Shifts the sequencing primer rows to its priming position relative to the
				// amplicon start.
				string seq_offset = new String(' ', siteSequential.LeftPosition - start);
				sequentialSequence = seq_offset + sequentialSequence;
				sequentialAnnealing = seq_offset + sequentialAnnealing;

				// Need to take care of InDel length
				int counter = 0;
				foreach (Subsequence s in t.Subsequences)
				{
					if (s is InDel)
					{
						int ss_pos = s.Position;
						int len = s.ExpandedSequence.Length;
						// Only InDels lying fully inside the amplicon are bracketed.
						if (ss_pos >= start && ss_pos + len < end)
						{
							// fix insertion
							int insert1 = ss_pos - start + (counter * 2);
							int insert2 = (ss_pos + len) - start + 1 + (counter * 2);
							amplicon = amplicon.Insert(insert1, "[");
							amplicon = amplicon.Insert(insert2, "]");
							counter++;
							// Blanks are inserted into the other rows at the same columns, but
							// only where the row reaches that far, so the columns stay aligned
							// with the amplicon.
							if (insert1 < forwardSequence.Length)
							{
								forwardSequence = forwardSequence.Insert(insert1, " ");
								forwardAnnealing = forwardAnnealing.Insert(insert1, " ");
							}
							if (insert2 < forwardSequence.Length)
							{
								forwardSequence = forwardSequence.Insert(insert2, " ");
								forwardAnnealing = forwardAnnealing.Insert(insert2, " ");
							}
							reverseSequence = reverseSequence.Insert(insert1, " ");
							reverseSequence = reverseSequence.Insert(insert2, " ");
							reverseAnnealing = reverseAnnealing.Insert(insert1, " ");
							reverseAnnealing = reverseAnnealing.Insert(insert2, " ");
							if (insert1 < sequentialSequence.Length)
							{
								sequentialSequence = sequentialSequence.Insert(insert1, " ");
								sequentialAnnealing = sequentialAnnealing.Insert(insert1, " ");
							}
							if(insert2 < sequentialAnnealing.Length)
							{
								sequentialSequence = sequentialSequence.Insert(insert2, " ");
								sequentialAnnealing = sequentialAnnealing.Insert(insert2, " ");
							}
						}
					}
				}
				string[] seqs = new string[7];
				int sequencePosition = 0;
				// The sequencing primer goes above the amplicon when it primes forward and below
				// it when it primes in reverse; sequencePosition records which row carries
				// numbering.
				if (!siteSequential.ReversePriming)
				{
					seqs[0] = forwardSequence;
					seqs[1] = forwardAnnealing;
					seqs[2] = sequentialSequence;
					seqs[3] = sequentialAnnealing;
					seqs[4] = amplicon;
					seqs[5] = reverseAnnealing;
					seqs[6] = reverseSequence;
					sequencePosition = 4; //Position of the amplicon
				}
				else
				{
					seqs[0] = forwardSequence;
					seqs[1] = forwardAnnealing;
					seqs[2] = amplicon;
					seqs[3] = sequentialAnnealing;
					seqs[4] = sequentialSequence;
					seqs[5] = reverseAnnealing;
					seqs[6] = reverseSequence;
					sequencePosition = 2; //Position of the amplicon
				}

				string result = "";
				for (int i = 0; i < 7; i++)
				{
					seqs[i] = Template.GroupString(seqs[i], groupSize, " ");
				}
				result = "";
				int count = start + 1;
				string new_position;
				// Allows for group separators inside a row. Example: rowLength 60 gives 66
				// characters per printed row.
				int outputLength = rowLength + (rowLength / 10); // (rowLength div 10) due to spaces
				// Rows are written in blocks until the amplicon row runs out; shorter rows stop
				// appearing once they are empty.
				while (seqs[sequencePosition].Length > 0)
				{
					for (int i = 0; i < 7; i++)
					{
						if (i == sequencePosition)
						{
							new_position = count.ToString();
							string workingString = seqs[i].Substring(0, Math.Min(outputLength, seqs[i].Length));
							for (int j = 0; j < workingString.Length; j++)
							{
								// Brackets and spaces are layout only and are not counted as bases
								// in the position numbering.
								if (workingString[j] != '[' && workingString[j] != ']' && workingString[j] != ' ')
									count += 1;
							}
						}
						else
						{
							new_position = "";
						}
						if (seqs[i].Length > 0)
						{
							new_position = new_position.PadLeft(space.Length, ' ') + " ";
							result += new_position + seqs[i].Substring(0, Math.Min(outputLength, seqs[i].Length));
							seqs[i] = seqs[i].Remove(0, Math.Min(outputLength, seqs[i].Length));
							if (i == sequencePosition && seqs[i].Length == 0)
								result += " " + count.ToString();
							result += "\n";
						}
					}
				}
				str = result;
			}
			catch (Exception ex)
			{
				str = ex.Message;
			}
			return str;
		}

		/// <summary>
		/// Splits g into chunks of 'length' characters separated by 'space', with no separator
		/// after the last chunk. Example: "ACGTACG" with length 3 gives "ACG TAC G".
		/// </summary>
		public static string GroupString(string g, int length, string space)
		{
			string result = "";
			for (int i = 0; i < g.Length; i += length)
			{
				if (i + length < g.Length)
				{
					result += g.Substring(i, length) + space;
				}
				else
				{
					result += g.Substring(i);
				}
			}
			return result;
		}
		#endregion
	}
}
