/*
 * Parses a DNA sequence text into an ordered list of subsequences (conserved stretches and
 * polymorphisms such as SNPs, insertions/deletions, repeats and unknown sections) and answers
 * questions about it in several notations. SetSequence normalises the text, ParseSequence builds
 * the linked subsequence list, and UpdatePositions then recomputes offsets starting from the first
 * subsequence. SubsequenceAtPosition and PositionMapper translate positions between the as-typed,
 * preferred-allele and expanded texts, and the editing methods rebuild the list afterwards. The
 * same state is also saved to a binary buffer or XML and read back. Allele-specific substrings of
 * a given length are enumerated and cached per length. The subsequence list, the cached sequence
 * string and the length field must be refreshed together after any change.
 */
#region Using Directives
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Interfaces;
#endregion

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Base class for sequences made up of conserved and polymorphic subsequences.
	/// </summary>
	public abstract class Sequence : IComparable, IXml, IResult
	{
		/// <summary>
		/// Cached preferred-allele text. It is set from ToString after parsing, and it is returned
		/// by Representation and ExpandedSequence when no subsequence list exists.
		/// </summary>
		protected string sequence = null;
		protected int baseOffsetIndex = 0;
		protected long id = 0;
		

		/// <summary>
		/// Ordered subsequences, each linked to its neighbours through PreviousSubsequence and
		/// NextSubsequence. It stays null until a parse or the XML setter runs.
		/// ComplementarySequence, ReverseSequence and the allelic-substring code iterate it without
		/// a null check, so they need it to be set.
		/// </summary>
		protected ArrayList subsequences = null;

		/// <summary>
		/// Set only by the (string, int) constructor. CompareTo orders sequences by this value.
		/// </summary>
		protected int position = 0;
		protected int posInRepresentation = 0;
		protected int posInExpanded = 0;
		/// <summary>
		/// Length of the preferred-allele text. Only SetSequence, InsertSubsequence and the XML
		/// setter refresh it, so Length is stale until one of them runs.
		/// </summary>
		protected int length = 0;

		protected double annealingTemperature;
		protected double meltingTemperature;
		protected MeltingTemperatureMethod meltingTemperatureMethod;
		protected double optimalMeltingTemperature;

		/// <summary>
		/// Strand flag. The class only stores it and round-trips it through
		/// WriteToStream/ReadFromStream and the XML property.
		/// </summary>
		protected bool reverse = false;
		protected string name;

		// Create the hashtables
		private Hashtable reverseAllelicSubstrings = new Hashtable();
		/// <summary>
		/// Per-length caches of allelic substrings, keyed by the requested length. Each is filled
		/// on the first request for a length. Nothing in this class removes entries, so results
		/// computed before an edit stay in the cache.
		/// </summary>
		private Hashtable forwardAllelicSubstrings = new Hashtable();

		/// <summary>
		/// Controls GetChosenRepresentation. The setter accepts only PreferredAllele and AsTyped.
		/// </summary>
		protected SequenceOutputNotation sequenceNotation = SequenceOutputNotation.PreferredAllele;

		/// <summary>
		/// An empty text parses to an empty subsequence list, so Length is 0 and the string
		/// properties return "".
		/// </summary>
		public Sequence()
			: this(string.Empty)
		{}

		public Sequence(string seq)
			: this(seq, 0)
		{}

		/// <summary>
		/// The position is assigned before parsing, so a SequenceValidationException raised by
		/// SetSequence already reports it.
		/// </summary>
		public Sequence(string seq, int pos)
		{
			position = pos;
			SetSequence(seq);
		}

		/// <summary>
		/// Position is left at 0 here, and the assay type is passed through to the parser.
		/// </summary>
		public Sequence(string seq, AssayType assayType)
		{
			SetSequence(seq, assayType);
		}

		protected const double PRIMER_CONCENTRATION = 0.33;
		protected const double SALT_CONCENTRATION = 50.0;

		/// <summary>
		/// Sets the sequence.
		/// </summary>
		/// <param name="seq">String containing the actual sequence in IUPAC notation</param>
		public virtual void SetSequence(string seq)
		{
			// Parsing defaults to the Genotyping assay type.
			SetSequence(seq, AssayType.Genotyping);
		}

		/// <summary>
		/// Sets the sequence.
		/// </summary>
		/// <param name="seq">String containing the actual sequence in IUPAC notation</param>
		/// <param name="assayType">The assay type to validate the sequence against.</param>
		public virtual void SetSequence(string seq, AssayType assayType)
		{
			// The 10000 limit is checked on the raw input before whitespace is removed, so spaces
			// and line breaks count towards it. A null seq throws inside the try and comes back as
			// a SequenceValidationException. SequenceExceptions from the parser are passed on
			// unchanged.
			try
			{
				if (seq.Length >= 10000)
				{
					throw new SequenceException("The maximum sequence length is 10000 characters");
				}
				// Input is upper-cased here, before ParseSequence runs. The parser copies any
				// character it does not recognise into conserved text.
				string toParse = seq.ToUpper();
				toParse = RemoveWhitespaces(toParse);
				toParse = TranslateSpecialChars(toParse);

				subsequences = ParseSequence(toParse, assayType);
				// The cache and length are taken in preferred-allele notation, not as typed.
				sequence = ToString();
				length = sequence.Length;

				// Positions are recalculated only after the list exists, because UpdatePositions
				// starts from its first element.
				UpdatePositions(0);
			}
			catch (SequenceException se)
			{
				throw se;
			}
			catch (Exception e)
			{
				throw new SequenceValidationException("Could not parse sequence: " + seq, e, Position);
			}
		}

		public double OptimalMeltingTemperature
		{
			get { return optimalMeltingTemperature; }
			set { optimalMeltingTemperature = value; }
		}

		/// <summary>
		/// Only stored here. WriteToStream writes it at full precision, while the XML getter rounds
		/// it to one decimal.
		/// </summary>
		public double MeltingTemperature
		{
			get { return meltingTemperature; }
			set { meltingTemperature = value; }
		}

		public MeltingTemperatureMethod MeltingTemperatureMethod
		{
			get { return meltingTemperatureMethod; }
			set { meltingTemperatureMethod = value; }
		}

		/// <summary>
		/// Rewrites slash-separated SNPs as single IUPAC codes, one SNP per recursion. For
		/// "ACA/G/TTC" the first slash is at 3, so the SNP starts at 2 with size 3. Because seq[5]
		/// is '/', it grows to 5 ("A/G/T"). seq[7] is 'T', so it stops there. The result is "AC" +
		/// SNP.ToIUPAC("A/G/T") + ConvertToIUPAC("TC"). Text without a slash is returned as is.
		/// </summary>
		public static string ConvertToIUPAC(string seq)
		{
			// Find slash
			int slashPos = seq.IndexOf('/');
			if (slashPos == -1)
			{
				return seq;
			}
			int snpStart = slashPos - 1;
			int snpSize = 3;

			// Each further '/' adds one slash and one allele. The bound one short of the end keeps
			// the index check inside the string.
			while (((snpSize + snpStart) < (seq.Length - 1)) && (seq[snpStart + snpSize] == '/'))
			{
				snpSize += 2;
			}

			// Sanity check
			if ((snpStart < 0) || (snpStart + snpSize > seq.Length))
			{
				// This catches a slash at index 0 (snpStart -1) or an allele missing after the
				// last slash, as in "AC/", where 1 + 3 > 3.
				throw new InvalidSNPException("Illegal input. Slash found at sequence termination.");
			}
			string res = seq.Substring(0, snpStart) + SNP.ToIUPAC(seq.Substring(snpStart, snpSize));
			return res + ConvertToIUPAC(seq.Substring(snpStart + snpSize));
		}

		/// <summary>
		/// Preferred-allele text: each subsequence's ToString in order. It is empty before parsing.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (subsequences != null)
			{
				foreach (Subsequence s in subsequences)
				{
					sb.Append(s);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Same as ToString, except that SNPs are written as their single IUPAC code.
		/// </summary>
		public virtual string ToIUPACString()
		{
			StringBuilder sb = new StringBuilder();

			if (subsequences != null)
			{
				foreach (Subsequence s in subsequences)
				{
					if (s is SNP)
					{
						sb.Append(((SNP)s).ToIUPAC());
					}
					else
					{
						sb.Append(s);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The profile is parallel to Subsequences and must be at least as long. For a
		/// polymorphism, -1 writes its own text and any other value picks that allele index.
		/// Entries for non-polymorphic subsequences are ignored.
		/// </summary>
		public virtual string ToString(int[] alleleSpecificityProfile)
		{
			StringBuilder sb = new StringBuilder();

			// First, we will create an SNP array consisting of the preferred values.
			for (int i = 0; i < Subsequences.Count; i++)
			{
				// Check if subsequence is a polymorphism
				if (Subsequences[i] is Polymorphism)
				{
					if (alleleSpecificityProfile[i] == -1)
					{
						// -1 means add the representation of the polymorphism - not a specific allele.
						sb.Append(Subsequences[i].ToString());
					}
					else
					{
						// Add the specific allele.
						sb.Append(((Polymorphism)Subsequences[i]).Alleles[alleleSpecificityProfile[i]]);
					}
				}
				else
				{
					sb.Append(Subsequences[i].ToString());
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Complements each piece in place without reversing the order, using the profile the same
		/// way as ToString(int[]). Non-polymorphic pieces always contribute their
		/// ComplementarySequence.
		/// </summary>
		public virtual string ToComplementaryString(int[] alleleSpecificityProfile)
		{
			StringBuilder sb = new StringBuilder();

			// First, we will create an SNP array consisting of the preferred values.
			for (int i = 0; i < Subsequences.Count; i++)
			{
				// Check if subsequence is a polymorphism
				if (Subsequences[i] is Polymorphism)
				{
					if (alleleSpecificityProfile[i] == -1)
					{
						// -1 means add the representation of the polymorphism - not a specific allele.
						sb.Append(((Sequence)Subsequences[i]).ComplementarySequence);
					}
					else
					{
						// Add the specific allele.
						sb.Append(((Polymorphism)Subsequences[i]).ComplementaryAlleles[alleleSpecificityProfile[i]]);
					}
				}
				else if (Subsequences[i] is ConservedSequence)
				{
					sb.Append(((ConservedSequence)Subsequences[i]).ComplementarySequence);
				}
				else
				{
					sb.Append(((Sequence)Subsequences[i]).ComplementarySequence);
				}
			}

			return sb.ToString();
		}

		public virtual string ToAnnotatedString()
		{
			StringBuilder sb = new StringBuilder("5'- ");
			sb.Append(ToString());
			sb.Append(" -3'");
			return sb.ToString();
		}

		/// <summary>
		/// As-typed text, with polymorphisms in their original notation. Before parsing it falls
		/// back to the cached preferred-allele string.
		/// </summary>
		public virtual string Representation
		{
			get
			{
				if (subsequences != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Subsequence s in subsequences)
					{
						sb.Append(s.Representation);
					}
					return sb.ToString();
				}
				else
				{
					return sequence;
				}
			}
		}

		public virtual string ExpandedSequence
		{
			get
			{
				if (subsequences != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Subsequence s in subsequences)
					{
						sb.Append(s.ExpandedSequence);
					}
					return sb.ToString();
				}
				else
				{
					return sequence;
				}
			}
		}

		/// <summary>
		/// Any value other than PreferredAllele or AsTyped, including Expanded and Mixed, throws.
		/// </summary>
		public virtual SequenceOutputNotation SequenceNotation
		{
			get { return sequenceNotation; }
			
			set
			{
				switch (value)
				{
					case SequenceOutputNotation.PreferredAllele:
					case SequenceOutputNotation.AsTyped:
					
						sequenceNotation = value;
						break;

					default:
						throw new Exception("SequenceNotation can only be PreferredAllele or AsTyped");
				}
			}
		}

		/// <summary>
		/// Lets each subsequence choose its own notation through its SequenceNotation. Without a
		/// list, the whole sequence uses its own setting.
		/// </summary>
		public virtual string MixedRepresentation
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (subsequences != null)
				{
					foreach (Subsequence s in subsequences)
					{
						sb.Append(s.GetChosenRepresentation());
					}
				}
				else
				{
					return GetChosenRepresentation();
				}

				return sb.ToString();
			}
		}

		protected virtual string GetChosenRepresentation()
		{
			if (sequenceNotation == SequenceOutputNotation.AsTyped)
			{
				return Representation;
			}
			else
			{
				return ToString();
			}
		}

		/// <summary>
		/// The default length is Length - start. Length is measured in preferred-allele characters,
		/// while start is an as-typed position.
		/// </summary>
		public virtual string RepresentationSubstring(int start)
		{
			return RepresentationSubstring(start, Length - start, false);
		}

		public virtual string RepresentationSubstring(int start, int length)
		{
			return RepresentationSubstring(start, length, false);
		}

		public virtual string RepresentationSubstring(int start, bool keepPolymorphismsIntact)
		{
			return RepresentationSubstring(start, Length - start, keepPolymorphismsIntact);
		}

		/// <summary>
		/// Works in as-typed coordinates. Take pieces "ACGT"(0-3), "A/G"(4-6) and "TTAA"(7-10),
		/// with start 2 and length 6. ssStart is the first piece and ssEnd, found at position 7, is
		/// the third. The loop adds "GT" and then "A/G". subEnd is 2 + 6 - 7 = 1, which adds "T"
		/// for "GTA/GT". Only a polymorphism at the start is dropped by keepPolymorphismsIntact. A
		/// range that ends inside one still cuts into its text.
		/// </summary>
		public virtual string RepresentationSubstring(int start, int preferredLength, bool keepPolymorphismsIntact)
		{
			// Calucate the length
			Subsequence ssStart = SubsequenceAtPosition(start, SequenceOutputNotation.AsTyped, IncludeAdjacent.Right);
			// Right adjacency makes an end that falls exactly on a boundary belong to the
			// following subsequence.
			Subsequence ssEnd = SubsequenceAtPosition(start + preferredLength - 1, SequenceOutputNotation.AsTyped, IncludeAdjacent.Right);

			// Special case - if both ends are in the same polymorphism return null if the keepPolymorphismsIntact flag is set.

			if((ssStart == ssEnd) && keepPolymorphismsIntact )
			{
				// When the whole range lies inside one polymorphism and it must stay intact, there
				// is nothing to return.
				if(ssStart is Polymorphism)
				{
					return null;
				}
			}
			
			// Calcalute how far into ssStart the subsequence is:
			int subStart = start - ssStart.PosInRepresentation;

			// If keepPolymorphismsIntact flag is set, we will ignore polymorphisms in beginning of the string.
			if(keepPolymorphismsIntact && ssStart is Polymorphism )
			{
				// Skipping a leading polymorphism does not move start. With start 5 and length 3
				// in the example above, subEnd becomes 5 + 3 - 7 = 1, and only "T" is returned.
				ssStart = ssStart.NextSubsequence;
				subStart = 0;
			}

			// Now build string up till ssEnd
			string retVal = string.Empty;

			// Walks the NextSubsequence links, so the links and PosInRepresentation must be up to
			// date.
			while(ssStart != ssEnd)
			{
				retVal += ssStart.Representation.Substring(subStart);
				ssStart = ssStart.NextSubsequence;
				subStart = 0;
			}
			int subEnd = start + preferredLength - ssStart.PosInRepresentation;

			retVal += ssStart.Representation.Substring(subStart, subEnd - subStart);
			return retVal;
		}

		public bool Reverse
		{
			get
			{
				return reverse;
			}
			set
			{
				reverse = value;
			}
		}
		
		/// <summary>
		/// Percentage of 'C' and 'G' characters in the as-typed text. Slashes, brackets and
		/// ambiguity codes still count in the denominator. "ACGT" gives 2/4*100 = 50, and "A/G"
		/// gives 1/3*100, about 33.3.
		/// </summary>
		public virtual double GCContent
		{
			get
			{
				string seq = Representation;
				if(seq == string.Empty)
				{
					return 0.0D;
				}
				double gcContent = 0.0D;
				for(int i = 0; i < seq.Length; i++)
				{
					char c = seq[i];
					gcContent += c == 'C' || c == 'G' ? 1 : 0;
				}
				return gcContent/seq.Length * 100.0D;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		
		#region IComparable implementation
		/// <summary>
		/// Orders sequences by ascending Position. The cast throws if o is not a Sequence.
		/// </summary>
		public virtual int CompareTo(object o)
		{
			return Position - ((Sequence)o).Position;
		}
		#endregion
		
		public virtual int Length
		{
			get
			{
				return length;
			}
		}
		
		/// <summary>
		/// Recomputed from the subsequences on every call. It is 0 before parsing.
		/// </summary>
		public virtual int ExpandedLength
		{
			get
			{
				int expLength = 0;
				if (subsequences != null)
				{
					foreach (Subsequence s in subsequences)
					{
						expLength += s.ExpandedSequence.Length;
					}
				}
				return expLength;
			}
		}

		public long ID
		{
			get {return id; }
			set {id = value; }
		}

		public virtual int PosInRepresentation
		{
			get
			{
				return posInRepresentation;
			}

			set
			{
				posInRepresentation = value;
			}
		}

		public virtual int PosInExpanded
		{
			get
			{
				return posInExpanded;
			}

			set
			{
				posInExpanded = value;
			}
		}


		public virtual int AlleleSpecificPosition(PrimingPosition primingPosition)
		{
			return AlleleSpecificPosition(primingPosition, AlleleSpecificityProfile);
		}

		/// <summary>
		/// Finds the target's start offset in a text built with the given profile, then adds the
		/// priming offset. For "ACG" followed by a SNP whose profile picks a one-letter allele, a
		/// target third with offset 2 gives 3 + 1 + 2 = 6. A target not in the list makes IndexOf
		/// return -1, so only the offset is returned.
		/// </summary>
		public virtual int AlleleSpecificPosition(PrimingPosition primingPosition, int[] alleleSpecificityProfile)
		{
			int LEN = 0;
			for (int k = 0, i = Subsequences.IndexOf(primingPosition.Target); k < i; k++)
			{
				// Add the length of the preferred allele.
				Subsequence s = (Subsequence)Subsequences[k];
				// Polymorphisms marked -1, and every other piece, contribute their ToString
				// length.
				if ((s is Polymorphism) && (alleleSpecificityProfile[k] != -1))
				{
					LEN += ((Polymorphism)s).Alleles[alleleSpecificityProfile[k]].ToString().Length;
				}
				else
				{
					LEN += s.ToString().Length;
				}
			}
			LEN += primingPosition.Offset;

			return LEN;
		}

		/// <summary>
		/// Converts a position between preferred-allele and expanded text by summing, for every
		/// subsequence before the one that holds the position, its length under each profile.
		/// Suppose "ACG", then a polymorphism with a 0-length preferred allele and a 2-length last
		/// allele, then "TTTT". Preferred position 5 falls in the third piece (index 3). The sums
		/// are 3 and 5, so the result is 5 + 5 - 3 = 7.
		/// </summary>
		public virtual int AlleleSpecificPositionMapper(int position, SequenceOutputNotation fromNotation, SequenceOutputNotation toNotation, IncludeAdjacent adjacent)
		{

			// Calculate endpoints based on preferred allele.

			int aspecificPos_New = 0;
			int aspecificPos_Old = 0;

			// Allow calling this function in either SequenceNotation.PreferredAllele or SequenceNotation.Expanded notation.
			if (fromNotation != SequenceOutputNotation.PreferredAllele || toNotation != SequenceOutputNotation.Expanded)
			{
				// Only the two directions between PreferredAllele and Expanded are accepted. Every
				// other pair throws.
				if (toNotation != SequenceOutputNotation.PreferredAllele || fromNotation != SequenceOutputNotation.Expanded)
				{
					throw new NorlaroException("Conversion in AlleleSpecificPositionMapper has to between Expanded and Preferred notation.");
				}
			}

			// Calculate the subsequence in the given SequenceNotation.
			int index;
			// Only the returned index is used. It is one past the list index of the subsequence
			// that holds the position.
			SubsequenceAtPosition(position, fromNotation, adjacent, out index);

			// First, allocate an allele specific position profile.
			int[] fromProfile;
			int[] toProfile;

			switch (fromNotation)
			{
				case SequenceOutputNotation.PreferredAllele:
					fromProfile = AlleleSpecificityProfile;
					break;
				default:
					fromProfile = ExpandedAlleleSpecificityProfile;
					break;
			}

			switch (toNotation)
			{
				case SequenceOutputNotation.PreferredAllele:
					toProfile = AlleleSpecificityProfile;
					break;
				default:
					toProfile = ExpandedAlleleSpecificityProfile;
					break;
			}

			// Calculate the aspecificPos in both py preferred allele and expanded notation.
			for (int i = 0; i < index - 1; i++)
			{
				// Non-polymorphic pieces have the same length in both notations, so the position
				// shifts only by the difference in allele lengths.
				Subsequence s = (Subsequence)Subsequences[i];
				if ((s is Polymorphism) && (toProfile[i] != -1))
				{
					Polymorphism p = (Polymorphism)s;
					aspecificPos_New += p.Alleles[toProfile[i]].ToString().Length;
					aspecificPos_Old += p.Alleles[fromProfile[i]].ToString().Length;
				}
				else
				{
					aspecificPos_New += s.ToString().Length;
					aspecificPos_Old += s.ToString().Length;
				}
			}
			// Add the position which might be one in the last polymorphism.
			aspecificPos_New += position - aspecificPos_Old;

			return aspecificPos_New;
		}
		
		public virtual int Position
		{
			get
			{
				return position;
			}
		}

		public void ResetPositions()
		{
			UpdatePositions(0);
		}

		/// <summary>
		/// Only the first subsequence is called, with the same start value for all three of its
		/// arguments. The list must be linked first.
		/// </summary>
		protected virtual void UpdatePositions(int start)
		{
			if (subsequences != null && subsequences.Count > 0)
			{
				((Subsequence)subsequences[0]).UpdatePositions(start, start, start);
			}
		}

		/// <summary>
		/// Removes a range from the chosen text, then re-parses the remainder, which replaces every
		/// subsequence object. Any notation other than PreferredAllele uses the as-typed text. For
		/// "ACGTAC", start 1 and len 2 returns "CG" and leaves "ATAC". start 4 and len 2 reaches
		/// the end, so the second branch cuts "AC". A start at or past the end returns "" and
		/// changes nothing.
		/// </summary>
		public virtual string DeleteBases(int start, int len, SequenceOutputNotation notation)
		{
			string seq = string.Empty;
			switch (notation)
			{
				case SequenceOutputNotation.AsTyped:
					seq = Representation;
					break;
				case SequenceOutputNotation.PreferredAllele:
					seq = ToString();
					break;
				default:
					seq = Representation;
					break;
			}

			string retVal;

			// This branch needs the range to end before the last character. A range that reaches
			// or passes the end falls through and is cut at the end of the text.
			if (start + len < seq.Length)
			{
				retVal = seq.Substring(start, len);
				seq = seq.Remove(start, len);
				SetSequence(seq);
				return retVal;
			}
			if (start < seq.Length)
			{
				retVal = seq.Substring(start);
				seq = seq.Remove(start, seq.Length - start);
				SetSequence(seq);
				return retVal;
			}

			return string.Empty;
		}

		public virtual void InsertBases(string bases, int start, int len, SequenceOutputNotation notation)
		{
		}

		/// <summary>
		/// Replaces len characters at start with bases by re-parsing only the affected
		/// subsequences, so neighbours keep their objects. PreferredAllele coordinates are first
		/// mapped to as-typed ones. A boundary subsequence that the edit cuts into contributes its
		/// kept prefix or suffix to the text that is re-parsed. The return value is the list of
		/// freshly parsed subsequences. Some of them may afterwards be merged into a neighbour by
		/// ConcatenateSubsequences and no longer appear in Subsequences.
		/// </summary>
		public virtual ArrayList InsertSubsequence(string bases, int start, int len, SequenceOutputNotation notation)
		{
			string newSS;

			ArrayList retVal = new ArrayList();

			// Special case: They - want to delete the seqeunce.
			if (bases == "" && len == 0)
			{
				// An empty replacement of an empty range changes nothing.
				return retVal;
			}

			// What is the start position in terms of a AsTyped sequence?
			int startPos;
			int deleteLen;
			switch (notation)
			{
				case SequenceOutputNotation.PreferredAllele:
					// Both ends are mapped separately, so a range that spans a polymorphism gets
					// its as-typed width.
					startPos = PositionMapper(start, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.AsTyped);
					deleteLen = PositionMapper(start + len, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.AsTyped) - startPos;
					break;
				default:
					startPos = start;
					deleteLen = len;
					break;
			}

			// Include the adjacent subsequences when the inserted text begins or ends
			// with characters that continue a polymorphism.
			bool hasLeft = false;
			// hasLeft pulls in the subsequence before the start, and hasRight the one after the
			// end. This lets the parser see a whole polymorphism when the edit touches its
			// notation.
			bool hasRight = false;
			if (bases.Length > 0)
			{
				// Closing brackets, allele separators and digits at the start of the text can only
				// continue something to the left.
				switch (bases[0])
				{
					case ')':
					case ',':
					case '/':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
					case ']':
						hasLeft = true;
						break;

					default:
						hasLeft = false;
						break;
				}

				// Separators or an opening bracket at the end of the text can only continue into
				// the text on the right.
				switch (bases[bases.Length - 1])
				{
					case ')':
					case ',':
					case '/':
					case '[':
						hasRight = true;
						break;
					default:
						hasRight = false;
						break;
				}
			}
			else
			{
				// The last true base replaced, i.e. position in the sequence where the replacement ends
				int playingPos = startPos + deleteLen;
				// A pure deletion next to a '/' would split a SNP, so the neighbour on that side
				// is included.
				if (playingPos < Representation.Length
					&& Representation[playingPos] == '/')
				{
					hasLeft = true;
				}
				else if (startPos > 0
					&& Representation[startPos - 1] == '/')
				{
					hasRight = true;
				}
			}

			// PosInRepresentation values are read below, so positions are refreshed before the
			// lookup.
			UpdatePositions(0);
			int lSubsequenceIndex;
			int rSubsequenceIndex;
			// With No adjacency, a start on a boundary returns null and lIdx is the index of the
			// subsequence beginning there. A start inside a subsequence returns it, and lIdx is
			// its index + 1. With Left adjacency on a boundary, the previous subsequence is
			// returned and lIdx is its index + 1.
			Subsequence leftSubsequence = SubsequenceAtPosition(startPos,
																SequenceOutputNotation.AsTyped,
																(hasLeft
																	 ? IncludeAdjacent.Left
																	 : IncludeAdjacent.No),
																out lSubsequenceIndex
				);
			Subsequence rightSubsequence = SubsequenceAtPosition(startPos + deleteLen,
																 SequenceOutputNotation.AsTyped,
																 (hasRight
																	  ? IncludeAdjacent.Right
																	  : IncludeAdjacent.No),
																 out rSubsequenceIndex
				);
			// After this decrement, rIdx is the index of the right subsequence, or the index of
			// the last whole subsequence before a null end.
			rSubsequenceIndex -= 1;

			// Both ends lie on boundaries. For pieces "ACGT","A/G","TTAA", replacing typed 4..7
			// with "C" gives lIdx 1 and rIdx 1. The SNP is removed and "C" is parsed in at 1, and
			// the merge later joins everything into "ACGTCTTAA".
			if (leftSubsequence == null && rightSubsequence == null)
			{
				// Delete subsequences started from th end. 
				for (int i = rSubsequenceIndex; i >= lSubsequenceIndex; i--)
				{
					// Removing from the highest index down keeps the lower indices valid.
					subsequences.RemoveAt(i);
				}

				retVal = ParseSequence(bases);
				subsequences.InsertRange(lSubsequenceIndex, retVal);
			}
			else if (leftSubsequence == null)
			{
				// Delete subsequences started from th end. 
				for (int i = rSubsequenceIndex - 1; i >= lSubsequenceIndex; i--)
				{
					subsequences.RemoveAt(i);
				}

				newSS = rightSubsequence.Representation;

				// Only the part of the right subsequence after the replaced range is kept and
				// re-parsed behind bases.
				newSS = newSS.Substring((startPos + deleteLen - rightSubsequence.PosInRepresentation));
				newSS = bases + newSS;

				retVal = ParseSequence(newSS);
				// The right subsequence is removed by reference. Its old index was rIdx, past
				// lIdx, so lIdx is still the insertion point.
				subsequences.Remove(rightSubsequence);
				subsequences.InsertRange(lSubsequenceIndex, retVal);
			}
			else if (rightSubsequence == null)
			{
				// Delete subsequences started from th end. 
				for (int i = rSubsequenceIndex; i >= lSubsequenceIndex; i--)
				{
					subsequences.RemoveAt(i);
				}
				newSS = leftSubsequence.Representation;

				// Only the part of the left subsequence before start is kept, and bases are
				// appended to it.
				newSS = newSS.Substring(0, (startPos - leftSubsequence.PosInRepresentation));
				newSS += bases;


				retVal = ParseSequence(newSS);
				subsequences.Remove(leftSubsequence);
				// lIdx - 1 is the left subsequence's old index, so the new pieces take its place.
				subsequences.InsertRange(lSubsequenceIndex - 1, retVal);
			}
			else
			{
				// Delete subsequences started from th end. 
				for (int i = rSubsequenceIndex - 1; i >= lSubsequenceIndex; i--)
				{
					subsequences.RemoveAt(i);
				}
				string prefix;
				string suffix;

				prefix = leftSubsequence.Representation;
				suffix = rightSubsequence.Representation;

				// When the edit is inside a single subsequence, left and right are the same
				// object. The removal loop then runs zero times, and the prefix and suffix come
				// from the same text. For "TTAA" at typed 7, replacing 2 characters from typed 8
				// with "G" gives "T" + "G" + "A".
				prefix = prefix.Substring(0, (startPos - leftSubsequence.PosInRepresentation));
				suffix = suffix.Substring((startPos + deleteLen - rightSubsequence.PosInRepresentation));
				newSS = prefix + bases + suffix;


				retVal = ParseSequence(newSS);
				subsequences.Remove(leftSubsequence);
				// If right is the same object as left, this Remove finds nothing and leaves the
				// list unchanged.
				subsequences.Remove(rightSubsequence);
				subsequences.InsertRange(lSubsequenceIndex - 1, retVal);
			}
			// Merging, relinking and repositioning must happen in this order, because positions
			// follow the links. Only the length field is refreshed; the cached sequence string is
			// not rewritten here.
			ConcatenateSubsequences();
			UpdateConnections();
			UpdatePositions(0);
			length = ToString().Length;
			return retVal;
		}

		/// <summary>
		/// Relinks neighbours after the list has been edited. The first element's previous link and
		/// the last element's next link are not touched.
		/// </summary>
		public void UpdateConnections()
		{
			// Build connections
			int i = 0;
			foreach (Subsequence s in subsequences)
			{
				if (i > 0)
				{
					s.PreviousSubsequence = (Subsequence)subsequences[i - 1];
				}
				if (i < subsequences.Count - 1)
				{
					s.NextSubsequence = (Subsequence)subsequences[i + 1];
				}
				i++;
			}
		}

		/// <summary>
		/// Maps a position between AsTyped, PreferredAllele and Expanded text. It sums the lengths
		/// of the subsequences before the one holding pos in all three notations, then asks that
		/// subsequence to map the inner offset. Take "ACGT","A/G","TTAA" with a one-character
		/// preferred SNP text. Typed position 8 falls in the third piece, so the sums are 7 typed
		/// and 5 preferred. The result is 5 plus the third piece's MapPosition(1). Results are
		/// capped at the target text's length.
		/// </summary>
		public virtual int PositionMapper(int pos, SequenceOutputNotation fromNotation, SequenceOutputNotation toNotation)
		{
			if (pos == 0)
			{
				// Just a shortcut.
				return 0;
			}

			string TypedStr = Representation;
			string ExpandedStr = ExpandedSequence;
			string PreferredStr = ToString();

			int index;
			int posInPreferred = 0;
			int posInExpanded = 0;
			int posInAsTyped = 0;
			// First, get the correct subsequence.
			Subsequence ss = SubsequenceAtPosition(pos, fromNotation, IncludeAdjacent.Right, out index);
			// A null subsequence means pos is at or past the end, and the method then returns the
			// full length of the target text below.
			if (ss != null)
			{

				// Calculate the position of the subsequence in both preferred and expanded notation
				for (int i = 0; i < index - 1; i++)
				{
					// index is one past the holding subsequence, so the loop covers exactly the
					// pieces before it.
					posInAsTyped += ((Subsequence)subsequences[i]).Representation.Length;
					posInExpanded += ((Subsequence)subsequences[i]).ExpandedSequence.Length;
					posInPreferred += ((Subsequence)subsequences[i]).ToString().Length;
				}

				// Now add the position in the given subsequence
				switch (fromNotation)
				{
					case SequenceOutputNotation.PreferredAllele:
						switch (toNotation)
						{
							case SequenceOutputNotation.AsTyped:
								posInAsTyped += ss.MapPosition(pos - posInPreferred, fromNotation);
								if (posInAsTyped > Representation.Length)
								{
									return Representation.Length;
								}
								return posInAsTyped;
							case SequenceOutputNotation.Expanded:
								posInExpanded += ss.MapPosition(pos - posInPreferred, fromNotation);
								if (posInExpanded > ExpandedSequence.Length)
								{
									return ExpandedSequence.Length;
								}
								return posInExpanded;
							case SequenceOutputNotation.PreferredAllele:
								return pos;

							default: throw new Exception("PositionMapper only works for PreferredAllele, AsTyped or ExpandedSequence");
						}

					case SequenceOutputNotation.AsTyped:
						switch (toNotation)
						{
							case SequenceOutputNotation.PreferredAllele:
								posInPreferred += ss.MapPosition(pos - posInAsTyped, fromNotation);
								if (posInPreferred > ToString().Length)
								{
									return ToString().Length;
								}
								return posInPreferred;
							case SequenceOutputNotation.Expanded:
								posInExpanded += ss.MapPosition(pos - posInAsTyped, fromNotation);
								if (posInExpanded > ExpandedSequence.Length)
								{
									return ExpandedSequence.Length;
								}
								return posInExpanded;
							case SequenceOutputNotation.AsTyped:
								return pos;

							default: throw new Exception("PositionMapper only works for PreferredAllele, AsTyped or ExpandedSequence");
						}

					case SequenceOutputNotation.Expanded:
						switch (toNotation)
						{
							case SequenceOutputNotation.PreferredAllele:
								posInPreferred += ss.MapPosition(pos - posInExpanded, fromNotation);
								if (posInPreferred > ToString().Length)
								{
									return ToString().Length;
								}
								return posInPreferred;
							case SequenceOutputNotation.AsTyped:
								posInAsTyped += ss.MapPosition(pos - posInExpanded, fromNotation);
								if (posInAsTyped > Representation.Length)
								{
									return Representation.Length;
								}
								return posInAsTyped;
							case SequenceOutputNotation.Expanded:
								return pos;

							default: throw new Exception("PositionMapper only works for PreferredAllele, AsTyped or ExpandedSequence");
						}

					default: throw new Exception("PositionMapper only works for PreferredAllele, AsTyped or ExpandedSequence");
				}

			}
			// Also reached for a position past the end. Mixed is not handled there and throws.
			switch (toNotation)
			{
				case SequenceOutputNotation.PreferredAllele:
				return ToString().Length;
				case SequenceOutputNotation.Expanded:
				return ExpandedSequence.Length;
				case SequenceOutputNotation.AsTyped:
				return Representation.Length;

				default: throw new Exception("PositionMapper only works for PreferredAllele or AsTyped");
			}
		}

		/// <summary>
		/// Merges each run of adjacent conserved subsequences into its first member. Stepping i
		/// back re-checks the same slot, so runs of three or more collapse fully. Polymorphisms are
		/// never merged. Links are not updated here, so callers relink with UpdateConnections.
		/// </summary>
		public void ConcatenateSubsequences()
		{
			if (subsequences == null)
			{
				return;
			}
			for (int i = 1; i < subsequences.Count; i++)
			{
				if (((Subsequence)subsequences[i]).Type == ((Subsequence)subsequences[i - 1]).Type)
				{
					Subsequence Me;
					switch (((Subsequence)subsequences[i]).Type)
					{
						case SubsequenceType.Conserved:
							Me = (Subsequence)subsequences[i - 1];
							Me.ConcatenateSubsequences((Subsequence)subsequences[i]);
							subsequences.Remove(subsequences[i]);
							i--;
							break;

						default:
							break;
					}
				}
			}
		}
		/// <summary>
		/// Text-level replace followed by a full re-parse. For "ACGTAC", start 1, len 2 and "TT"
		/// give "ATTTAC". start 4 and len 2 reach the end, so the tail is replaced, giving "ACGT" +
		/// newSeq. Any start at or past the end appends newSeq.
		/// </summary>
		public virtual void InsertSequence(string newSeq, int start, int len, SequenceOutputNotation notation)
		{
			string seq = string.Empty;
			switch (notation)
			{
				case SequenceOutputNotation.AsTyped:
					seq = Representation;
					break;
				case SequenceOutputNotation.PreferredAllele:
					seq = ToString();
					break;
				default:
					seq = Representation;
					break;
			}

			if (start + len < seq.Length)
			{
				seq = seq.Remove(start, len);
				seq = seq.Insert(start, newSeq);
			}
			else if (start < seq.Length)
			{
				seq = seq.Substring(0, start) + newSeq;
			}
			else
			{
				seq += newSeq;
			}
			SetSequence(seq);
		}

		/// <summary>
		/// Defaults to Left adjacency, so a boundary position returns the subsequence that ends
		/// there.
		/// </summary>
		public Subsequence SubsequenceAtPosition(int seqPos, SequenceOutputNotation notation)
		{
			int dummy;
			return SubsequenceAtPosition(seqPos, notation, IncludeAdjacent.Left, out dummy);
		}

		public Subsequence SubsequenceAtPosition(int seqPos, SequenceOutputNotation notation, IncludeAdjacent adjacent)
		{
			int dummy;
			return SubsequenceAtPosition(seqPos, notation, adjacent, out dummy);
		}

		/// <summary>
		/// Walks the cumulative end offsets in the chosen notation. With typed lengths 4, 3 and 4,
		/// seqPos 4 gives index 0 and pos 1 for Left, null and pos 1 for No, and index 1 and pos 2
		/// for Right. seqPos 5 gives index 1 and pos 2 for every mode. seqPos 0 with Left returns
		/// null and pos 0. pos is one past the returned subsequence's index, or the boundary index
		/// when null comes back for No. An empty or missing list returns null and pos 0.
		/// </summary>
		public Subsequence SubsequenceAtPosition(int seqPos, SequenceOutputNotation notation, IncludeAdjacent adjacent, out int pos)
		{
			pos = 0;
			if(subsequences == null || subsequences.Count == 0)
			{
				return null;
			}
			
			int seqStart = 0;
			int seqEnd = 0;
			for(int i = 0; i < subsequences.Count; i++)
			{
				Subsequence s = (Subsequence)subsequences[i];
				switch (notation)
				{
					case SequenceOutputNotation.AsTyped:
						seqEnd = seqStart + s.Representation.Length;
						break;
					case SequenceOutputNotation.PreferredAllele:
						seqEnd = seqStart + s.ToString().Length;
						break;
					case SequenceOutputNotation.Expanded:
						seqEnd = seqStart + s.ExpandedSequence.Length;
						break;
					case SequenceOutputNotation.Mixed:
						seqEnd = seqStart + s.MixedRepresentation.Length;
						break;
				}
				
				// Check if seqPos is matching the start of a subsequence. 
				if (seqStart == seqPos)
				{	
					// Only an exact start boundary makes the adjacency mode matter. Inside a
					// subsequence, every mode returns it.
					switch(adjacent)
					{
						
						case IncludeAdjacent.Left:
							// Special case: If not first subsequence, return previous one
							if (i > 0)
							{
								pos = i;
								return (Subsequence)subsequences[i - 1];
							}
							
							// Return null to indicate first subsequence
							pos = 0;
							return null;
						
						case IncludeAdjacent.No:
							pos = i;
							return null;
						
						case IncludeAdjacent.Right:
							// If this subsequence is marked as empty, skip it
							if (seqStart != seqEnd)
							{
								// A zero-length subsequence, such as an empty allele, is not
								// returned. The search moves on to the next one.
								pos = i + 1;
								return s;
							}
							else
							{
								break;
							}
						default:
							seqStart = seqEnd;
							continue;
					}
				}
				
				// Check if the subsequence covers the intresting position: 
				if (seqEnd > seqPos)
				{
					// The first subsequence whose end lies past seqPos holds the position.
					pos = i + 1;
					return s;
				}

				seqStart = seqEnd;
			}
			
			// Special case: Last subsequence
			pos = subsequences.Count;
			// Reached when seqPos is at or beyond the total length. pos is set to Count, and only
			// Left returns the last subsequence.
			switch(adjacent)
			{
				case IncludeAdjacent.No:
					return null;
				
				case IncludeAdjacent.Right:
					return null;
				
				case IncludeAdjacent.Left:
				default:
					return (Subsequence)subsequences[subsequences.Count-1];
			}
		}
		
		
		/// <summary>
		/// Returns the live list, not a copy. Callers that change it must relink and reposition it.
		/// </summary>
		public ArrayList Subsequences
		{
			get
			{
				return subsequences;
			}
		}

		public virtual string ComplementaryRepresentation
		{
			get
			{
				string compRep = string.Empty;
				// Without a parsed list, the stored text is returned as is, not complemented.
				if (subsequences == null)
				{
					if (sequence != null)
					{
						return sequence;
					}
					else
					{
						return compRep;
					}
				}
				else
				{
					foreach (Subsequence ss in subsequences)
					{
						compRep += ss.ComplementaryRepresentation;
					}
				}
				return compRep;
			}
		}

		public virtual string ReverseComplementaryRepresentation
		{
			get
			{
				string compRep = string.Empty;
				if (subsequences == null)
				{
					if (sequence != null)
					{
						return sequence;
					}
					else
					{
						return compRep;
					}
				}
				else
				{
					foreach (Subsequence ss in subsequences)
					{
						// Prepending each piece's reverse complement reverses the order of the
						// pieces as well as the bases inside each one.
						compRep = ss.ReverseComplementaryRepresentation + compRep;
					}
				}
				return compRep;
			}
		}

		public virtual string ComplementarySequence
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (Subsequence ss in subsequences)
				{
					sb.Append(ss.ComplementarySequence);
				}
				return sb.ToString();
			}
		}
		public virtual string ReverseSequence
		{
			get
			{
				string seq = string.Empty;
				foreach (Subsequence ss in subsequences)
				{
					seq = ss.ReverseSequence + seq;
				}
				return seq;
			}
		}
		public virtual string ReverseComplementarySequence
		{
			get
			{
				string revCompSeq = string.Empty;
				foreach (Subsequence ss in subsequences)
				{
					revCompSeq = ss.ReverseComplementarySequence + revCompSeq;
				}
				return revCompSeq;
			}
		}

		#region abstract
		#region static stuff
		/// <summary>
		/// Used by RemoveNonBaseCharacters. Only these four upper-case letters count as bases.
		/// </summary>
		public static string AllowedBases = "ACGT";
		public static string IUPACBases = "MRWSYKBDHVN";

		/// <summary>
		/// Binary layout, in order: name ("" when null), reverse flag, a stripped text, the melting
		/// temperature, a short polymorphism count, then one block per polymorphism. Conserved
		/// pieces are written in preferred form and polymorphisms in as-typed form, so re-parsing
		/// the text rebuilds the same list. ReadFromStream reads the fields in exactly this order.
		/// </summary>
		public virtual byte[] WriteToStream()
		{

			MemoryStream ms = new MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);
			
			string strippedSeq = string.Empty;
			ArrayList polyData = new ArrayList();
			int polyCount = 1;
			// Build a string representation of the sequence
			if (subsequences == null)
			{
				strippedSeq = sequence;
			}
			else
			{
				foreach (Subsequence ss in subsequences)
				{
					if (ss.Type == SubsequenceType.Conserved)
					{
						strippedSeq += ss.ToString();
					}
					else
					{
						// Each block holds a short list index, the name, and the selected allele
						// as a short. The index is only meaningful against the list produced by
						// re-parsing the stripped text.
						MemoryStream PolyStream = new MemoryStream();
						PDEXBinaryWriter bwPoly = new PDEXBinaryWriter(PolyStream);

						strippedSeq += ss.Representation;
						// Write position
						bwPoly.Write((short)(subsequences.IndexOf(ss)));

						// Write name of the polymorphism
						if (ss.Name != null)
						{
							bwPoly.Write(ss.Name);
						}
						else
						{
							bwPoly.Write(string.Empty);
						}

						// Write allele selection
						bwPoly.Write((short)((Polymorphism)ss).SelectedAllele);

						polyCount++;
						// Trimming Capacity to Length makes GetBuffer return exactly the written
						// bytes, without unused tail space.
						PolyStream.Capacity = (int)PolyStream.Length;
						polyData.Add(PolyStream.GetBuffer());
					}
				}
			}

			if (Name != null)
			{
				bw.Write(Name);
			}
			else
			{
				bw.Write(string.Empty);
			}

			bw.Write(reverse);
			bw.Write(strippedSeq);
			bw.Write(meltingTemperature);
			// Write polymorphisms
			if (subsequences != null && subsequences.Count > 0)
			{
				// Indices and the count are written as shorts, so they rely on lists of at most
				// short.MaxValue entries.
				bw.Write((short)polyData.Count);
				foreach (byte[] data in polyData)
				{
					bw.Write(data);
				}
			}
			else
			{
				bw.Write((short)0);
			}

			// Same trimming as for each block, so the returned array is exactly the serialised
			// data.
			ms.Capacity = (int)ms.Length;

			bw.Close();
			ms.Close();

			return ms.GetBuffer();
		}

		/// <summary>
		/// Reads the fields in the order WriteToStream writes them, then re-parses the text. The
		/// template argument is not read.
		/// </summary>
		public virtual void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);

			string strippedSeq = string.Empty;
			ArrayList polyData = new ArrayList();
			
			name = br.ReadString();
			reverse = br.ReadBoolean();
			strippedSeq = br.ReadString();
			meltingTemperature = br.ReadDouble();

			int polyCount = br.ReadInt16();

			// Re-parsing rebuilds every subsequence, so the polymorphism indices that follow must
			// match the list this text yields.
			SetSequence(strippedSeq);

			// Iterate over polymorphisms
			for (int i = 0; i < polyCount; i++)
			{
				// Get position
				int position = br.ReadInt16();

				// The cast throws if the stored index does not point at a polymorphism in the
				// re-parsed list.
				Polymorphism pm = (Polymorphism)subsequences[position];
				
				// Get name.
				string polyName = br.ReadString();

				int selAllele = br.ReadInt16();

				// Apply settings
				pm.Name = polyName;
				pm.SelectedAllele = selAllele;
			}

			br.Close();
			ms.Close();
		}

		#region interface IXml
		/// <summary>
		/// Builds a ParsedSequence element holding Sequence, Name, Reverse and MeltingTemperature.
		/// The Sequence text keeps conserved pieces and replaces each polymorphism with a
		/// placeholder "{n}", numbered from 1. A matching Polymorphism element carries its type,
		/// name, representation and alleles. "ACGT", a SNP, then "TTAA" produces the text
		/// "ACGT{1}TTAA". Any exception produces "".
		/// </summary>
		public virtual string Xml
		{
			get
			{
				// Create dom
				XmlDocument xml = new XmlDocument();
				// The temperature is formatted with a fixed culture's number format, so the
				// decimal separator does not depend on the machine settings. The format keeps one
				// decimal.
				xml.LoadXml("<ParsedSequence/>");

				try
				{
					// Obtain number format
					NumberFormatInfo nf = new CultureInfo(1033, false).NumberFormat;

					XmlElement seqElem = xml.CreateElement("Sequence");
					XmlNode nameElem = xml.CreateElement("Name");
					nameElem.InnerText = Name;

					string strippedSeq = string.Empty;
					int polyCount = 1;

					xml.DocumentElement.AppendChild(seqElem);
					xml.DocumentElement.AppendChild(nameElem);

					nameElem = xml.CreateElement("Reverse");
					nameElem.InnerText = reverse.ToString();
					xml.DocumentElement.AppendChild(nameElem);

					nameElem = xml.CreateElement("MeltingTemperature");
					nameElem.InnerText = string.Format(nf, "{0:0.0}", MeltingTemperature);
					xml.DocumentElement.AppendChild(nameElem);

					// Build a string representation of the sequence
					if (subsequences == null)
					{
						strippedSeq = sequence;
					}
					else
					{
						foreach (Subsequence ss in subsequences)
						{
							if (ss.Type == SubsequenceType.Conserved)
							{
								strippedSeq += ((Sequence)ss).ToString();
							}
							else
							{
								strippedSeq += "{" + polyCount + "}";

								// Create polymorphism node
								XmlElement polyElem = xml.CreateElement("Polymorphism");
								polyElem.SetAttribute("id", polyCount.ToString());
								polyElem.SetAttribute("type", ss.Type.ToString());
								xml.DocumentElement.AppendChild(polyElem);

								// Add name
								XmlElement el = xml.CreateElement("Name");
								el.InnerText = ss.Name;
								polyElem.AppendChild(el);

								// Add representation
								el = xml.CreateElement("Representation");
								el.InnerText = ss.Representation;
								polyElem.AppendChild(el);

								// Write the alleles
								int alleleIndex = 0;
								// Each allele gets a preferred flag, which is "true" only at the
								// SelectedAllele index. The setter restores the selection from
								// these flags.
								if (((Polymorphism)ss).Alleles != null)
								{
									foreach (string allele in ((Polymorphism)ss).Alleles)
									{
										el = xml.CreateElement("Allele");
										if (alleleIndex == (((Polymorphism)ss).SelectedAllele))
										{
											el.SetAttribute("preferred", "true");
										}
										else
										{
											el.SetAttribute("preferred", "false");
										}
										el.InnerText = allele;
										polyElem.AppendChild(el);
										alleleIndex++;
									}
								}
								polyCount++;
							}
						}
					}

					seqElem.InnerText = strippedSeq;
					return xml.OuterXml;
				}
				catch
				{
					return string.Empty;
				}
			}

			// Rebuilds the subsequence list from the format the getter writes. Name, Reverse and
			// MeltingTemperature are optional, while Sequence is required. Unlike SetSequence, the
			// text is neither upper-cased nor passed through ParseSequence. Each placeholder
			// becomes a subsequence of the type named in its element. Any failure, such as a
			// missing '}', Polymorphism element or preferred attribute, comes out as an
			// XMLException.
			set
			{
				try
				{
					// Obtain number format
					CultureInfo ci = new CultureInfo(1033, false);
				
					// Create dom
					XmlDocument xml = new XmlDocument();
					// With no resolver set, the document is loaded without fetching external
					// resources.
					xml.XmlResolver = null;

					// Open xml data
					xml.LoadXml(value);

					int pos = 0;
					int prevPos = 0;
					int prevConLen = 0;

					// Get the beef
					string str = xml.DocumentElement.SelectSingleNode("Sequence").InnerText;

					XmlNode current;

					// Get the name
					current = xml.DocumentElement.SelectSingleNode("Name");
					if (current != null)
					{
						name = current.InnerText;
					}

					// Is this one in reverse order
					current = xml.DocumentElement.SelectSingleNode("Reverse");
					if (current != null)
					{
						reverse = bool.Parse(current.InnerText);
					}

					// Get the melting temperature
					current = xml.DocumentElement.SelectSingleNode("MeltingTemperature");
					if (current != null)
					{
						// An unparsable temperature is ignored, and the previous value is kept.
						try
						{
							MeltingTemperature = double.Parse(current.InnerText, ci.NumberFormat);
						}
						catch {}
					}

					// The list is replaced only after the header fields have been read. Those
					// fields stay changed even if parsing fails later.
					subsequences = new ArrayList();

					// Start parsing
					pos = str.IndexOf("{");
					// pos is the next '{', and prevPos is the first character after the previous
					// placeholder. prevConLen holds the preferred-notation length built so far and
					// is passed to each new subsequence as its position.
					while (pos != -1)
					{
						int endPos = str.IndexOf("}", pos);
						string polyIndex = str.Substring(pos + 1, endPos - pos - 1);

						// Add conserved sequence
						if (pos != prevPos)
						{
							// Text between two placeholders becomes a conserved piece. Adjacent
							// placeholders add nothing.
							ConservedSequence cs = new ConservedSequence(str.Substring(prevPos, pos - prevPos), prevConLen);
							prevConLen += cs.Length;
							subsequences.Add(cs);
						}
						prevPos = endPos + 1;

						// The placeholder number is looked up by the id attribute. A missing
						// element throws, and the exception is wrapped below.
						XmlNode polyNode = xml.DocumentElement.SelectSingleNode("Polymorphism[@id='" + polyIndex + "']");
						string type = polyNode.Attributes["type"].Value;

						if (type.Equals(SubsequenceType.SNP.ToString()))
						{
							// Get all alleles
							ArrayList alleles = new ArrayList();
							string rep = polyNode.SelectSingleNode("Representation").InnerText;

							// Create SNP
							SNP snp = new SNP(rep, prevConLen);

							// Get name
							current = polyNode.SelectSingleNode("Name");
							if (current != null)
							{
								snp.Name = current.InnerText;
							}

							// Get all alleles
							XmlNodeList nl = polyNode.SelectNodes("Allele");
							int i = 0;
							foreach (XmlNode node in nl)
							{
								// Surrounding whitespace and line breaks are trimmed, so
								// pretty-printed XML yields the same allele text.
								string allele = node.InnerText.Trim(new char[] {' ', '\r', '\n', '\t', (char) 11, '\x000c'});
								alleles.Add(allele);

								// If several alleles are marked preferred, the last one wins. If
								// none is marked, SelectedAllele keeps whatever the constructor
								// gave it.
								if (node.Attributes["preferred"].Value.Equals("true"))
								{
									snp.SelectedAllele = i;
								}
								i++;
							}
							snp.Alleles = alleles;

							// The next piece's position follows this polymorphism's preferred
							// text.
							prevConLen += snp.ToString().Length;
							subsequences.Add(snp);
						}
						else if (type.Equals(SubsequenceType.InDel.ToString()))
						{
							// Get all alleles
							ArrayList alleles = new ArrayList();
							// The stored representation includes the surrounding brackets. The
							// first and last characters are cut off before the text reaches the
							// constructor.
							string rep = polyNode.SelectSingleNode("Representation").InnerText;

							// Strip the []
							rep = rep.Substring(1, rep.Length - 2);

							// Create InDel
							InDel indel = new InDel(rep, prevConLen);

							// Get name
							current = polyNode.SelectSingleNode("Name");
							if (current != null)
							{
								indel.Name = current.InnerText;
							}

							// Get all alleles
							XmlNodeList nl = polyNode.SelectNodes("Allele");
							int i = 0;
							foreach (XmlNode node in nl)
							{
								string allele = node.InnerText.Trim(new char[] {' ', '\r', '\n', '\t', (char) 11, '\x000c'});
								alleles.Add(allele);

								if (node.Attributes["preferred"].Value.Equals("true"))
								{
									indel.SelectedAllele = i;
								}
								i++;
							}
							indel.Alleles = alleles;

							prevConLen += indel.ToString().Length;
							subsequences.Add(indel);
						}
						else if (type.Equals(SubsequenceType.Repeat.ToString()))
						{
							// Get all alleles
							ArrayList alleles = new ArrayList();
							string rep = polyNode.SelectSingleNode("Representation").InnerText;

							// Create repeat
							Repeat repeat = new Repeat(rep, prevConLen);

							// Get name
							current = polyNode.SelectSingleNode("Name");
							if (current != null)
							{
								repeat.Name = current.InnerText;
							}

							// Get all alleles
							XmlNodeList nl = polyNode.SelectNodes("Allele");
							int i = 0;
							foreach (XmlNode node in nl)
							{
								string allele = node.InnerText.Trim(new char[] {' ', '\r', '\n', '\t', (char) 11, '\x000c'});
								alleles.Add(allele);

								if (node.Attributes["preferred"].Value.Equals("true"))
								{
									repeat.SelectedAllele = i;
								}
								i++;
							}
							repeat.Alleles = alleles;

							prevConLen += repeat.ToString().Length;
							subsequences.Add(repeat);
						}
						else if (type.Equals(SubsequenceType.Unknown.ToString()))
						{
							// Get all alleles
							ArrayList alleles = new ArrayList();
							// A type that matches none of these branches adds no subsequence, so
							// its placeholder disappears from the rebuilt sequence.
							string rep = polyNode.SelectSingleNode("Representation").InnerText;

							UnknownSequence snp = new UnknownSequence(rep, prevConLen);

							// Get name
							current = polyNode.SelectSingleNode("Name");
							if (current != null)
							{
								snp.Name = current.InnerText;
							}

							// Get all alleles
							XmlNodeList nl = polyNode.SelectNodes("Allele");
							int i = 0;
							foreach (XmlNode node in nl)
							{
								string allele = node.InnerText.Trim(new char[] {' ', '\r', '\n', '\t', (char) 11, '\x000c'});
								alleles.Add(allele);

								if (node.Attributes["preferred"].Value.Equals("true"))
								{
									snp.SelectedAllele = i;
								}
								i++;
							}
							snp.Alleles = alleles;

							prevConLen += snp.ToString().Length;
							subsequences.Add(snp);
						}
						// The search continues after the current '{'.
						pos = str.IndexOf("{", pos + 1);
					}

					// Check if last conserved sequence was added. 
					if (prevPos != str.Length)
					{
						// Text after the last placeholder becomes the final conserved piece. Its
						// length is not added to prevConLen because nothing follows it.
						ConservedSequence cs = new ConservedSequence(str.Substring(prevPos), prevConLen);
						
						subsequences.Add(cs);
					}
					// Links come first, because position updating starts at the first subsequence.
					// After that, the cache and length are taken from the preferred text.
					UpdateConnections();
					UpdatePositions(0);
					sequence = ToString();
					length = sequence.Length;
				}
				catch (Exception e)
				{
					throw new XMLException("Malformed Xml", e);
				}
			}
		}
		#endregion

		#endregion
		#endregion

		/// <summary>
		/// Splits the text into space-separated groups. "ACGTACGTAC" with group size 4 gives "ACGT
		/// ACGT AC". groupSize must be positive: with 0 the recursion gets the same string back
		/// every time.
		/// </summary>
		public static string FormatSequence(string seq, int groupSize)
		{
			if (seq.Length <= groupSize)
			{
				return seq;
			}
			StringBuilder res = new StringBuilder(seq.Substring(0, groupSize));
			res.Append(' ');
			res.Append(FormatSequence(seq.Substring(groupSize), groupSize));

			return res.ToString();
		}

		#region parsing
		/// <summary>
		/// Cleans pasted text before parsing. It upper-cases the text and drops spaces, tabs and
		/// backslashes. Runs of digits are removed when they sit at the ends or next to a line
		/// break, and then the line breaks are removed. "1 acgt\n61 ttaa" becomes "1ACGT\n61TTAA".
		/// "61" is next to '\n', so it goes, then "1" at the start goes, and the result is
		/// "ACGTTTAA".
		/// </summary>
		public static string PreParseInput(string s)
		{
			string modS = s.ToUpper();
			if (s.Length > 0)
			{
				// Remove extra spaces
				modS = modS.Replace(" ", "");
				modS = modS.Replace("\t", "");

				// Remove leading back slashes
				modS = modS.Replace("\\", "");

				// Remove positions added by usersI
				Regex r = new Regex("[0-9]+");
				MatchCollection matches = r.Matches(modS);
				// Matches are handled from last to first, so removing one does not shift the
				// indices of the matches still to be handled.
				for (int matchIdx = matches.Count - 1; matchIdx >= 0; matchIdx--)
				{
					int startIdx = matches[matchIdx].Index;
					int len = matches[matchIdx].Length;
					int endIdx = startIdx + len;
					if (startIdx == 0 || endIdx == modS.Length)
					{
						// Allways remove matches at the start or end
						modS = modS.Remove(startIdx, len);
						continue;
					}
					else
					{
						char before = modS[startIdx - 1];
						char atEnd = modS[endIdx];

						// Digits after ')' or ',' belong to polymorphism notation, such as repeat
						// counts, and are kept.
						if (before == ')' || before == ',')
						{
							// Leave if position inside polymorphism
							continue;
						}

						// Check if position between new lines
						if (before == '\r' || before == '\n' || atEnd == '\r' || atEnd == '\n')
						{
							// Digits that are not next to a line break or bracket notation, such
							// as "AC12GT", stay in the text.
							modS = modS.Remove(startIdx, len);
						}
					}
				}


				// Line breaks are removed last, because the number check above uses them.
				modS = modS.Replace("\n", "");
				modS = modS.Replace("\r", "");
			}

			return modS;
		}

		public static ArrayList ParseSequence(string seq)
		{
			return ParseSequence(seq, AssayType.Genotyping);
		}

		/// <summary>
		/// Parses a sequence into an array of conserved sequences and subsequences.
		/// </summary>
		/// <param name="seq">The sequence to parse.</param>
		/// <param name="assayType">The type of assay the array is desinged for.</param>
		/// <returns>A parsed array.</returns>
		public static ArrayList ParseSequence(string seq, AssayType assayType)
		{
			// Scans the text once, one character at a time. Ordinary characters collect in sb as
			// conserved text. A special character first flushes sb as a ConservedSequence and then
			// hands control to a factory that appends the polymorphism and returns an index. Every
			// character not listed below, digits and lower case included, goes into conserved
			// text, so callers that skip SetSequence must upper-case the text themselves. The
			// result is returned with neighbour links set.
			try
			{
				ArrayList result = new ArrayList();
				// conStart is an index into the parsed text, where the current conserved run
				// began. It is not a position in any output notation.
				int conStart = 0;

				// String buer used to collect conserved sequence
				StringBuilder sb = new StringBuilder();

				// collect sequence to previous then mark starting indicies for conserved sequence subsequences
				for (int i = 0; i < seq.Length; i++)
				{
					char c = seq[i];
					switch (c)
					{
						// A dot starts an unknown section. The factory returns the last index it
						// consumed, and the loop's increment moves past it.
						case '.': // index positions
							if (sb.Length > 0)
							{
								// Store previous status into a conserved sequqence
								result.Add(new ConservedSequence(sb.ToString(), conStart));
								sb = new StringBuilder();
							}
							i = UnknownSequence.CreateUnknownSequence(result, seq, i);
							conStart = i + 1;
							break;
						// These are ambiguity codes standing alone. A code followed by '/' is left
						// for the '/' case.
						case 'K':
						case 'M':
						case 'R':
						case 'Y':
						case 'S':
						case 'W':
						case 'H':
						case 'B':
						case 'V':
						case 'D':
						case 'N':
							if ((i < seq.Length - 1) && seq[i + 1] == '/')
							{
								// part of greater polymorphism skip
							}
							else
							{
								// Store previous status into a conserved sequqence
								if (sb.Length > 0)
								{
									result.Add(new ConservedSequence(sb.ToString(), conStart));
									sb = new StringBuilder();
								}
								// "NN" starts a run of unknown bases. A single N, or any other
								// code, becomes an IUPAC SNP.
								if (c == 'N' && i < seq.Length - 1 && seq[i + 1] == 'N')
								{
									i = UnknownSequence.CreateIUPACUnknownSequence(result, seq, i);
								}
								else
								{
									i = SNP.CreateIUPACSNP(result, seq, i);
								}
								conStart = i + 1;
							}
							break;
						// A slash-style SNP includes the character before the slash. That
						// character is already in sb and is dropped from the conserved text.
						case '/':
							// check if illegal start
							if (i == (seq.Length - 1) && i > 0 && (seq[i - 1] != '.'))
							{
								throw new InvalidSNPException("Illegal input. Slash found at sequence termination.", i);
							}

							// Create text sequqnce out of previous stored information
							if (sb.Length > 1)
							{
								// When sb holds only that one character, no conserved piece is
								// emitted.
								sb.Length = sb.Length - 1;
								result.Add(new ConservedSequence(sb.ToString(), conStart));
							}

							// CreateSNP's return value is treated as the next unread index.
							// Storing it and stepping back one lets the loop increment land on it.
							i = SNP.CreateSNP(result, seq, i);

							conStart = i;
							--i;
							sb = new StringBuilder();
							break;
						// A bracket starts an insertion/deletion. Its factory returns the index of
						// the last consumed character.
						case '[': // insertion/deletion start
							// Create text sequqnce out of previous stored information
							if (sb.Length > 0)
							{
								result.Add(new ConservedSequence(sb.ToString(), conStart));
								sb = new StringBuilder();
							}
							i = InDel.CreateInDel(result, seq, i);
							conStart = i + 1;

							break;

						default:
							sb.Append(c);
							break;
					}
				}

				// At this point the last conserved sequence is EXCEPT if last subsequence is SNP 
				if (sb.Length > 0)
				{
					// Text after the last special character is flushed here.
					result.Add(new ConservedSequence(sb.ToString(), conStart));
				}



				// Now, with result we update internal stuff
				int tmp = 0;
				// Same linking as UpdateConnections, applied to the new list.
				foreach (Subsequence ss in result)
				{
					if (tmp > 0)
					{
						ss.PreviousSubsequence = (Subsequence)result[tmp - 1];
					}
					if (tmp < result.Count - 1)
					{
						ss.NextSubsequence = (Subsequence)result[tmp + 1];
					}
					tmp++;
				}

				return result;
			}
			catch (SequenceException se)
			{
				throw se;
			}
			catch (Exception e)
			{
				// Unexpected errors are wrapped with the input text, while SequenceExceptions pass
				// through as they are.
				throw new SequenceException("Could not parse sequence: " + seq, e);
			}
		}

		/// <summary>
		/// Keeps only upper-case A, C, G and T. "ac-GT/N" becomes "GT".
		/// </summary>
		public static string RemoveNonBaseCharacters(string s)
		{
			string baseS = string.Empty;
			for (int i = 0; i < s.Length; i++)
			{
				if (AllowedBases.IndexOf(s[i]) != -1)
				{
					baseS += s[i];
				}
			}

			return baseS;
		}

		public static string RemoveWhitespaces(string seq)
		{
			// Replacing with null deletes each occurrence.
			seq = seq.Replace(" ", null);
			seq = seq.Replace("\t", null);
			seq = seq.Replace("\r", null);
			seq = seq.Replace("\v", null);
			seq = seq.Replace("\f", null);
			seq = seq.Replace("\n", null);

			return seq;
		}

		public static string TranslateSpecialChars(string seq)
		{
			// A single ellipsis character becomes three dots, so the parser treats it like typed
			// dots.
			seq = seq.Replace("…", "...");
			return seq;
		}

		public static string GetReverseComplementarySequence(string seq)
		{
			// Reverses first, then complements each character. The order does not change the
			// result.
			string revSeq = GetReverseSequence(seq);
			revSeq = GetComplementarySequence(revSeq);
			return revSeq;
		}

		public static string GetReverseSequence(string seq)
		{
			StringBuilder revSeq = new StringBuilder();
			for (int i = seq.Length - 1; i >= 0; i--)
			{
				revSeq.Append(seq[i]);
			}

			return revSeq.ToString();
		}

		/// <summary>
		/// A, C, G and T swap with their pair. Other characters are looked up in SNP's
		/// ambiguity-code table, and the complement is read from the same index of the parallel
		/// table. Characters in neither table are copied unchanged.
		/// </summary>
		public static string GetComplementarySequence(string seq)
		{
			StringBuilder compSeq = new StringBuilder();
			for (int i = 0; i < seq.Length; i++)
			{
				char ch = '\x0000';
				switch (seq[i])
				{
					case 'A':
						ch = 'T';
						break;
					case 'C':
						ch = 'G';
						break;
					case 'G':
						ch = 'C';
						break;
					case 'T':
						ch = 'A';
						break;
					default:
						int SNPSequenceIndex = SNP.SNPIUPACCodes.IndexOf(seq[i]);
						if (SNPSequenceIndex == -1)
						{
							ch = seq[i];
						}
						else
						{
							ch = SNP.ComplementarySNPIUPACCodes[SNPSequenceIndex];
						}
						break;
				}

				// A NUL input that is not in the code table comes out as NUL and is dropped here.
				if (ch != '\x0000')
				{
					compSeq.Append(ch);
				}
			}

			return compSeq.ToString();
		}
		#endregion

		#region ALLELIC SUBSTRING COMPUTATIONS

		public ArrayList ForwardAllelicSubstrings(int length)
		{
			// Returns the cached list for this length, or computes and caches it on a miss. The
			// same list instance is returned on later calls.
			ArrayList res = (ArrayList)forwardAllelicSubstrings[length];
			if (res == null)
			{
				res = CalcForwardAllelicSubstrings(length);
			}

			return res;
		}

		public ArrayList ReverseAllelicSubstrings(int length)
		{
			ArrayList res = (ArrayList)reverseAllelicSubstrings[length];
			if (res == null)
			{
				res = CalcReverseAllelicSubstrings(length);
			}
			return res;
		}

		/// <summary>
		/// Enumerates every reverse-direction substring of the given length that starts at each
		/// allele offset of each polymorphism and at each offset of each conserved piece.
		/// Subsequences of any other kind are skipped. The result is added to the cache, and Add is
		/// reached only on a miss, so the key is new.
		/// </summary>
		private ArrayList CalcReverseAllelicSubstrings(int length)
		{
			ArrayList res = new ArrayList();

			foreach (Subsequence ss in Subsequences)
			{
				if (ss is Polymorphism)
				{
					Polymorphism p = (Polymorphism)ss;
					for (int alleleIdx = 0; alleleIdx < p.Alleles.Count; alleleIdx++)
					{
						// Foreach position in the allele
						int len = ((string)p.Alleles[alleleIdx]).Length;
						for (int offset = 0; offset < len; offset++)
						{
							res.AddRange(AllelicSubstrings(
								new PrimingPosition(ss, offset),
								alleleIdx, length, true));
						}
					}
				}
				else if (ss is ConservedSequence)
				{
					// Foreach position in conserved sequeunce
					int len = ss.Length;
					for (int offset = 0; offset < len; offset++)
					{
						res.AddRange(AllelicSubstrings(
							new PrimingPosition(ss, offset),
							-1, length, true));
					}
				}
			}

			// Add to hashtable
			reverseAllelicSubstrings.Add(length, res);
			return res;
		}

		/// <summary>
		/// Forward-direction counterpart of CalcReverseAllelicSubstrings, with the same walk and
		/// caching.
		/// </summary>
		private ArrayList CalcForwardAllelicSubstrings(int length)
		{
			ArrayList res = new ArrayList();

			foreach (Subsequence ss in Subsequences)
			{
				if (ss is Polymorphism)
				{
					Polymorphism p = (Polymorphism)ss;
					for (int alleleIdx = 0; alleleIdx < p.Alleles.Count; alleleIdx++)
					{
						// Foreach position in the allele
						int len = ((string)p.Alleles[alleleIdx]).Length;
						for (int offset = 0; offset < len; offset++)
						{
							res.AddRange(AllelicSubstrings(
								new PrimingPosition(ss, offset),
								alleleIdx, length, false));
						}
					}
				}
				else if (ss is ConservedSequence)
				{
					// Foreach position in conserved sequeunce
					int len = ss.Length;
					for (int offset = 0; offset < len; offset++)
					{
						res.AddRange(AllelicSubstrings(
							new PrimingPosition(ss, offset),
							-1, length, false));
					}
				}
			}

			// Add to hashtable
			forwardAllelicSubstrings.Add(length, res);
			return res;
		}

		/// <summary>
		/// Builds the allele-specific strings of the given length anchored at one priming position.
		/// The profile starts all -1, and only the target slot records the allele used. Forward
		/// strings end at the offset and read leftwards. Reverse strings start at the offset, read
		/// rightwards and are reverse-complemented. Every result is given as a left position and
		/// then a right position.
		/// </summary>
		public virtual ArrayList AllelicSubstrings(PrimingPosition primingPosition,
			int startAlleleIdx, int length, bool reverse)
		{
			string substring;
			if (primingPosition.Target is Polymorphism)
			{
				substring = (string)((Polymorphism)primingPosition.Target).Alleles[startAlleleIdx];
			}
			else
			{
				substring = primingPosition.Target.ToString();
				startAlleleIdx = -1;
			}

			ArrayList res = new ArrayList();
			// One profile slot per subsequence, indexed like Subsequences.
			int[] alleleSpecificityProfile = new int[Subsequences.Count];

			// Initialize to preferred
			for (int i = 0; i < Subsequences.Count; i++)
			{
				alleleSpecificityProfile[i] = -1;
			}
			alleleSpecificityProfile[Subsequences.IndexOf(primingPosition.Target)] = startAlleleIdx;

			// In reverse we need to read leftwards
			if (reverse)
			{
				// Reverse strings that fit inside the target are cut directly. In "ACGTACGT",
				// offset 2 and length 3 take "GTA", whose reverse complement is "TAC", and the
				// right end is offset 4. An exact fit goes through the recursion instead, which
				// stops at once.
				if (substring.Length > primingPosition.Offset + length)
				{
					res.Add(new AllelicSubstring(
						GetReverseComplementarySequence(
						substring.Substring(primingPosition.Offset, length)), alleleSpecificityProfile,
						primingPosition,
						new PrimingPosition(primingPosition.Target, primingPosition.Offset + length - 1)));
				}
				else
				{
					string curRes = substring.Substring(primingPosition.Offset);

					// The remaining text of the target is extended rightwards from the next
					// subsequence.
					GenerateReverseAllelicCombinations(Subsequences.IndexOf(
						primingPosition.Target) + 1,
						curRes, alleleSpecificityProfile, length, primingPosition, res);
				}
			}
			else
			{
				// Forward strings that fit are cut back from the offset. In "ACGTACGT", offset 5
				// and length 4 give "GTAC", spanning offsets 2 to 5.
				if (primingPosition.Offset + 1 >= length)
				{
					substring = substring.Substring(
						primingPosition.Offset - length + 1, length);

					res.Add(new AllelicSubstring(substring, alleleSpecificityProfile,
						new PrimingPosition(primingPosition.Target, primingPosition.Offset - length + 1),
						primingPosition
						));
				}
				else
				{
					// Get all polymorphic combinations
					string curRes = substring.Substring(0, primingPosition.Offset + 1);
					// The target's prefix up to and including the offset is extended leftwards
					// from the previous subsequence.
					GenerateForwardAllelicCombinations(Subsequences.IndexOf(
						primingPosition.Target) - 1,
						curRes, alleleSpecificityProfile, length, primingPosition, res);
				}
			}

			return res;
		}

		private void GenerateReverseAllelicCombinations(int subseqIdx, string substring,
			int[] alleleSpecificityProfile, int length,
			PrimingPosition primingPosition, ArrayList result)
		{
			// Stops when the string has the requested length or no subsequences are left. In the
			// second case the string is shorter than length and is still emitted, ending at the
			// last character of the last subsequence.
			if (subseqIdx >= subsequences.Count ||
				substring.Length == length)
			{
				result.Add(new AllelicSubstring(
					GetReverseComplementarySequence(substring),
					alleleSpecificityProfile,
					primingPosition,
					new PrimingPosition((Subsequence)Subsequences[subseqIdx - 1], ((Subsequence)Subsequences[subseqIdx - 1]).Length - 1))
					);
				return;
			}
			Subsequence s = (Subsequence)Subsequences[subseqIdx];
			if (s is Polymorphism)
			{
				// Foreach allele
				Polymorphism p = (Polymorphism)s;
				// Each allele starts its own branch with a copy of the profile, so sibling
				// branches do not share the allele choices.
				for (int alleleIdx = 0; alleleIdx < p.Alleles.Count; alleleIdx++)
				{
					// Copy alleleSpecificityProfile
					int[] clone = (int[])alleleSpecificityProfile.Clone();
					clone[subseqIdx] = alleleIdx;

					string allele = (string)p.Alleles[alleleIdx];

					// Check if we can terminate with this allele
					if (substring.Length + allele.Length >= length)
					{
						// Only the characters still needed are taken. "AC" with length 5 and next
						// text "GTT…" gives "ACGTT", reverse-complemented to "AACGT", with the
						// right end at offset 5 - 2 - 1 = 2.
						allele = allele.Substring(0, length - substring.Length);
						string res = substring + allele;
						result.Add(new AllelicSubstring(GetReverseComplementarySequence(res),
							clone,
							primingPosition,
							new PrimingPosition(s, length - substring.Length - 1)));
					}
					else
					{
						GenerateReverseAllelicCombinations(subseqIdx + 1, substring + allele,
							clone, length, primingPosition, result);
					}


				}
			}
			else
			{
				// Conserved steps pass the profile on without copying, since they record nothing
				// in it.
				string str = s.ToString();

				if (substring.Length + str.Length >= length)
				{
					str = str.Substring(0, length - substring.Length);
					string res = substring + str;

					result.Add(new AllelicSubstring(GetReverseComplementarySequence(res),
						alleleSpecificityProfile,
						primingPosition,
						new PrimingPosition(s, length - substring.Length - 1)));
				}
				else
				{
					GenerateReverseAllelicCombinations(subseqIdx + 1, substring + str,
						alleleSpecificityProfile, length, primingPosition, result);
				}
			}
		}

		/// <summary>
		/// Mirror of the reverse walk that prepends text going leftwards. When the walk passes the
		/// first subsequence, the text is shorter than length. It is still emitted, with its start
		/// at offset 0 of the first subsequence.
		/// </summary>
		private void GenerateForwardAllelicCombinations(int subseqIdx, string substring,
			int[] alleleSpecificityProfile, int length,
			PrimingPosition primingPosition, ArrayList result)
		{
			if (subseqIdx < 0 || substring.Length == length)
			{
				result.Add(new AllelicSubstring(substring, alleleSpecificityProfile,
					new PrimingPosition((Subsequence)Subsequences[0], 0),
					primingPosition
					));
				return;
			}
			Subsequence s = (Subsequence)Subsequences[subseqIdx];
			if (s is Polymorphism)
			{
				// Foreach allele
				Polymorphism p = (Polymorphism)s;
				for (int alleleIdx = 0; alleleIdx < p.Alleles.Count; alleleIdx++)
				{
					// Copy alleleSpecificityProfile
					int[] clone = (int[])alleleSpecificityProfile.Clone();
					clone[subseqIdx] = alleleIdx;

					string allele = (string)p.Alleles[alleleIdx];

					// Check if we can terminate with this allele
					if (substring.Length + allele.Length >= length)
					{
						// Determine where in allele the subsequence starts
						int offset = allele.Length + substring.Length - length;
						// The start offset inside the allele is the number of leading characters
						// not needed. An allele of length 3 with 3 characters collected and length
						// 5 starts at offset 1.
						allele = allele.Substring(allele.Length + substring.Length - length);
						result.Add(new AllelicSubstring(allele + substring, clone,
							new PrimingPosition(s, offset),
							primingPosition
							));
					}
					else
					{
						GenerateForwardAllelicCombinations(subseqIdx - 1, allele + substring,
							clone, length, primingPosition, result);
					}


				}
			}
			else
			{
				string str = s.ToString();

				if (substring.Length + str.Length >= length)
				{
					// Determine where in allele the subsequence starts
					int offset = str.Length + substring.Length - length;
					// For "GT" collected, length 5 and previous text "AACC", the offset is 4 + 2 -
					// 5 = 1. "ACC" is kept and "ACCGT" starts at offset 1.
					str = str.Substring(offset);

					result.Add(new AllelicSubstring(str + substring, alleleSpecificityProfile,
						new PrimingPosition(s, offset),
						primingPosition
						));
				}
				else
				{
					GenerateForwardAllelicCombinations(subseqIdx - 1, str + substring,
						alleleSpecificityProfile, length, primingPosition, result);
				}
			}
		}

		/// <summary>
		/// The preferred profile holds each polymorphism's SelectedAllele, and -1 everywhere else.
		/// </summary>
		public virtual int[] AlleleSpecificityProfile
		{
			get
			{
				int[] specificityProfile = new int[Subsequences.Count];
				for(int i = 0; i < Subsequences.Count; i++)
				{
					Subsequence ss = (Subsequence)Subsequences[i];
					if(ss is Polymorphism)
					{
						specificityProfile[i] = ((Polymorphism)ss).SelectedAllele;
					}
					else
					{
						specificityProfile[i] = -1;
					}
				}
				return specificityProfile;
			}
		}

		public virtual int[] ExpandedAlleleSpecificityProfile
		{
			get
			{
				int[] specificityProfile = new int[Subsequences.Count];
				for (int i = 0; i < Subsequences.Count; i++)
				{
					Subsequence ss = (Subsequence)Subsequences[i];
					if (ss is Polymorphism)
					{
						// The expanded profile uses each polymorphism's last allele. An empty
						// allele list gives -1, which the profile consumers treat as the
						// polymorphism's own text.
						specificityProfile[i] = ((Polymorphism)ss).Alleles.Count - 1;
					}
					else
					{
						specificityProfile[i] = -1;
					}
				}
				return specificityProfile;
			}
		}

		/// <summary>
		/// start and end are subsequence indices, while ampliconStart and length are measured
		/// against each subsequence's Position. SNPs always add their full IUPAC code, whatever the
		/// offset. Take pieces at 0 ("ACGTA"), 5 (a SNP) and 6 ("TTAAC"), with ampliconStart 2 and
		/// length 7. They give "GTA", the SNP code, and 2 + 7 - 6 = 3 characters "TTA", 7 in total.
		/// </summary>
		public string GetIUPACSubString(int start, int end, int ampliconStart, int length)
		{
			string result = string.Empty;
			StringBuilder sb = new StringBuilder();
			Subsequence ss = (Subsequence)Subsequences[start];
			if (start == end)
			{
				int offset = ampliconStart - ss.Position;
				if (ss is SNP)
				{
					sb.Append(((SNP)ss).ToIUPAC());
				}
				else
				{
					// When the range lies inside one subsequence, offset and length select it
					// directly.
					sb.Append(ss.ToString().Substring(offset, length));
				}

			}
			else
			{
				int offset = ampliconStart - ss.Position;
				if (ss is SNP)
				{
					sb.Append(((SNP)ss).ToIUPAC());
				}
				else
				{
					sb.Append(ss.ToString().Substring(offset));
				}
				// Filling in the middle...
				for (int i = start + 1; i < end; i++)
				{
					Subsequence subseq = (Subsequence)Subsequences[i];
					if (subseq is SNP)
					{
						sb.Append(((SNP)subseq).ToIUPAC());
					}
					else
					{
						sb.Append(subsequences[i]);
					}
				}
				// Now the end
				Subsequence endsubseq = (Subsequence)Subsequences[end];
				if (endsubseq is SNP)
				{
					sb.Append(((SNP)endsubseq).ToIUPAC());
				}
				else
				{
					// The end piece supplies only the characters up to ampliconStart + length.
					int len = ampliconStart + length - endsubseq.Position;
					sb.Append(endsubseq.ToString().Substring(0, len));
				}
			}
			result = sb.ToString();
			return result;
		}
		#endregion

		/// <summary>
		/// Single-character form of GetComplementarySequence with the same tables. An unmatched NUL
		/// is returned here rather than dropped.
		/// </summary>
		public static char GetComplementaryBase(char seq)
		{
			char compSeq = '\x0000';
			switch (seq)
			{
				case 'A':
					compSeq = 'T';
					break;
				case 'C':
					compSeq = 'G';
					break;
				case 'G':
					compSeq = 'C';
					break;
				case 'T':
					compSeq = 'A';
					break;
				default:
					int SNPSequenceIndex = SNP.SNPIUPACCodes.IndexOf(seq);
					if (SNPSequenceIndex == -1)
					{
						compSeq = seq;
					}
					else
					{
						compSeq = SNP.ComplementarySNPIUPACCodes[SNPSequenceIndex];
					}
					break;
			}
			return compSeq;
		}

	}
}
