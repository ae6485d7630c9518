/*
 * Models a run of unknown bases that is stored only as a count and always rendered as that many N
 * characters. Its two static parsers scan a source string from a given index. One reads a dotted
 * numeric form and the other a literal run of N's. Each adds the new object to the caller's list
 * and returns the index of the last character it consumed, so the caller can resume after it.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Represents a stretch of unknown bases.
	/// </summary>
	public class UnknownSequence : Polymorphism
	{
		#region Members
		static string typeName = "Unknown Sequence";
		#endregion

		#region Constructors
		public UnknownSequence()
			: this("")
		{
		}

		public UnknownSequence(string seq)
			: this(seq, 0)
		{
		}

		public UnknownSequence(string seq, int pos)
			: base(seq, pos)
		{
		}
		#endregion

		#region From Class Subsequence
		public override SubsequenceType Type
		{
			get { return SubsequenceType.Unknown; }
		}

		public override void SetSequence(string seq)
		{
			// A leading digit means the text is a base count, for example "25" gives length 25.
			// Counts above 999, or too large for an int, are rejected with the text's position and
			// length.
			if ("0123456789".IndexOf(seq[0]) >= 0)
			{
				try
				{
					this.length = Int32.Parse(seq);
				}
				catch (Exception ex)
				{
					if (ex is OverflowException)
						throw new InvalidUnknownSequenceException("Unknown sequence too long: " + seq, position, seq.Length);

					throw new InvalidUnknownSequenceException("Expected a numeric value but found: " + seq, ex, position, seq.Length);
				}

				if (this.length > 999)
					throw new InvalidUnknownSequenceException("Unknown sequence too long: " + seq, position, seq.Length);
			}
			else if (seq[0] == 'N')
			{
				// A literal N run is measured by its length, so "NNNN" gives 4; the characters
				// after the first are not checked here.
				length = seq.Length;
			}
			else
				throw new InvalidUnknownSequenceException("Expected a numeric value but found: " + seq, position, seq.Length);

			// The stored sequence and the single allele are rebuilt as the N string, so later
			// reads never see the typed digits.
			this.sequence = ToString();
			this.alleles = new ArrayList();
			this.alleles.Add(this.ToString());
		}

		public static int CreateUnknownSequence(ArrayList subSequences, string seq, int idx)
		{
			int next;
			int end;
			UnknownSequence unknownSequence;
			Regex regex;
			Match match;

			regex = new Regex("[^.?0123456789]");

			if (seq.Substring(idx).StartsWith("...") == false)
			{
				match = regex.Match(seq.Substring(idx));
				end = match.Index > 0 ? match.Index : seq.Substring(idx).Length;
				throw new InvalidUnknownSequenceException("Failed to parse unkown sequence. Should start with ...", idx, end);
			}

			// A difference below 4 covers both missing closing dots, where IndexOf gives -1, and
			// an empty body such as "......".
			next = seq.IndexOf("...", idx + 3);
			if ((next - idx) < 4)
			{
				Match m = regex.Match(seq.Substring(idx));
				int o = m.Index > 0 ? m.Index : seq.Substring(idx).Length;
				throw new InvalidUnknownSequenceException("Failed to parse unknown sequence. No termination (...) found.", idx, o);
			}

			// Only digits, dots and question marks may appear between the delimiters; any other
			// character is reported as a parse failure.
			for (int i = idx + 3; i < next; ++i)
			{
				string s = seq.Substring(i, 1);
				if (regex.IsMatch(s))
				{
					throw new InvalidUnknownSequenceException("Failed to parse unknown sequence. No termination (...) found.", idx, 3);
				}
			}

			try
			{
				unknownSequence = new UnknownSequence(seq.Substring(idx + 3, next - idx - 3), idx);
				subSequences.Add(unknownSequence);
			}
			catch (SequenceException ex)
			{
				ex.Position = idx + 3;
				throw ex;
			}

			// For "...25..." at index 0, next is 5 and 7 is returned, the last dot of the closing
			// delimiter.
			return next + 2;
		}

		public static int CreateIUPACUnknownSequence(ArrayList subSequences, string seq, int idx)
		{
			int end;
			UnknownSequence unknownSequence;
			Regex regex;

			// Match the last N
			regex = new Regex("[^N]");

			if (seq.Substring(idx).StartsWith("NN") == false)
			{
				throw new InvalidUnknownSequenceException("Failed to parse unkown sequence. Should start with NN", idx);
			}

			// Capture all N's
			Match m = regex.Match(seq.Substring(idx));
			// After the NN check a non-N match can't sit at index 0, so Index 0 means no match and
			// the run extends to the string's end; for "NNNNA" end is 4.
			end = m.Index > 0 ? m.Index : seq.Substring(idx).Length;

			string s = seq.Substring(idx, end);

			try
			{
				unknownSequence = new UnknownSequence(s.Length.ToString(), idx);
				subSequences.Add(unknownSequence);
			}
			catch (SequenceException ex)
			{
				ex.Position = idx + 3;
				throw ex;
			}

			// Returns the index of the last N, 3 in that example, following the same last-consumed
			// convention as the dotted parser.
			return idx + end - 1;
		}

		public override int Length
		{
			get
			{
				return this.length;
			}
		}

		public override string ToString()
		{
			return new string('N', length);
		}
		
		public override string Representation
		{
			get
			{
				return new string('N', length);
			}
		}

		public override string ExpandedSequence
		{
			get
			{
				return this.ToString();
			}
		}

		public override string ComplementarySequence
		{
			get
			{
				return this.ToString();
			}
		}

		public override string ReverseComplementarySequence
		{
			get
			{
				return this.ToString();
			}
		}

		public override string ReverseSequence
		{
			get
			{
				return this.ToString();
			}
		}

		public override string TypeName
		{
			get { return typeName; }
		}

		public override int SelectedAllele
		{
			get { return this.selectedAllele; }
			set { this.selectedAllele = value; }
		}

		public override void ConcatenateSubsequences(Subsequence s2)
		{
			// Appending another N run, for example "NNNN" plus "NN", reparses through the N branch
			// of SetSequence to length 6.
			SetSequence(sequence + s2.Representation);
		}

		/// <summary>
		/// Every base is a single N in every notation, so positions map one to one.
		/// </summary>
		public override int MapPosition(int pos, SequenceOutputNotation notation)
		{
			// Position and expanded or any other type of notations is the same.
			return pos;
		}
		#endregion
	}
}
