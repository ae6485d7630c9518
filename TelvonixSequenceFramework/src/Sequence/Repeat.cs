using System;
using System.Collections;
using System.Globalization;
using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// A repeat written as "(unit)count,count". Each count yields one allele made of the unit
	/// repeated that many times.
	/// </summary>
	public class Repeat : Polymorphism
	{
		private ArrayList repeatCounts = null;

		/// <summary>
		/// Constructor for class Repeat.
		/// </summary>
		public Repeat() : this( "" )
		{
		}

		/// <summary>
		/// Constructor for class Repeat.
		/// </summary>
		/// <param name="seq">The polymorphism repeat.</param>
		public Repeat( string seq ) : this( seq, 0 )
		{
		}

		/// <summary>
		/// Constructor for class Repeat.
		/// </summary>
		/// <param name="seq">The polymorphism repeat.</param>
		/// <param name="pos">The position of the first nucleotide of the subsequence in
		/// the template sequence.
		/// </param>
		public Repeat( string seq, int pos ) : base( seq, pos )
		{
		}

		public override SubsequenceType Type
		{
			get { return SubsequenceType.Repeat; }
		}

		public override string TypeName
		{
			get { return typeName; }
		}

		public string RepeatString
		{
			get { return this.sequence; }
		}

		public ArrayList RepeatCounts
		{
			get { return this.repeatCounts; }
		}

		/// <summary>
		/// Builds a Repeat from the notation starting at the given index. Adds this
		/// subsequence to the supplied ArrayList and returns the
		/// position in the string of the last character of the subsequence representation.
		/// </summary>
		/// <param name="subsequences">The ArrayList to which the subsequence should be added.</param>
		/// <param name="seq">The sequence.</param>
		/// <param name="idx">The index of the first character in the notation.</param>
		/// <returns>The index of the last character of the notation.</returns>
		public static int CreateRepeat( ArrayList subsequences, string seq, int idx )
		{
			// Scans from the opening parenthesis to ')', then over digits, commas and dashes. For
			// example, "AC(GGA)9,12T" with idx 2 finds ')' at 6 and stops at 10, giving
			// "(GGA)9,12". Without a ')', IndexOf gives -1, so lastIdx is -1 and the call throws.
			int startIdx = idx;
			idx = seq.IndexOf(')', startIdx) +1;
			while( idx < seq.Length && IsRepeatChar( seq[idx] ) )
			{
				idx++;
			}
			int lastIdx = idx-1;
			if( lastIdx < 0 || lastIdx < startIdx ) 
				throw new InvalidRepeatException( "Missing terminating parenthesis in repeat.", startIdx );

			try
			{
				subsequences.Add( new Repeat( seq.Substring(startIdx, lastIdx+1-startIdx), startIdx ) );
				return lastIdx;
			}
			catch( SequenceException e )
			{
				// The inner position and length are kept so the error still points into the input.
				throw new InvalidRepeatException( "Could not create Repeat: " + e.Message, e, e.Position, e.Length );
			}
			catch( Exception e )
			{
				throw new InvalidRepeatException( "Could not create Repeat: " + seq, e, startIdx );
			}
		}

		/// <summary>
		/// The first allele is written out in full. Each step up between consecutive counts follows
		/// in brackets. For example, "(GGA)9,12" gives nine GGA units, then "[GGAGGAGGA]". A count
		/// that does not increase yields "[]". Reversal is applied before complementing.
		/// </summary>
		public string InDelNotation(bool reverse, bool complementary)
		{
			String wholeAlleleString = this.alleles[0].ToString();
			String repeatString = this.sequence;
			if (reverse)
			{
				wholeAlleleString = Sequence.GetReverseSequence(wholeAlleleString);
				repeatString = Sequence.GetReverseSequence(repeatString);
			}
			if (complementary)
			{
				wholeAlleleString = Sequence.GetComplementarySequence(wholeAlleleString);
				repeatString = Sequence.GetComplementarySequence(repeatString);			
			}

			for (int i=1; i<this.repeatCounts.Count; i++)
			{
				String repeatBit = "";
				for (int j=(int)(this.repeatCounts[i-1]); j<(int)(this.repeatCounts[i]); j++)
					repeatBit += repeatString;
				wholeAlleleString += ("[" + repeatBit + "]");
			}
			return wholeAlleleString;
		}

        /// <summary>
        /// Sets the sequence for this subsequence from a repeat notation such as "(GGA)9,12".
        /// </summary>
        /// <param name="seq">A string representing the sequence for this subsequence.</param>
		public override void SetSequence( string seq )
		{
			try 
			{
				CultureInfo enUsCulture = new CultureInfo(1033);

				// For "(GGA)9,12": separatorIdx is 1 and innerLength is 3, so the unit is "GGA"
				// and the trace is "9,12".
				int separatorIdx = seq.IndexOf('(') +1;
				int innerLength = seq.IndexOf(')') - separatorIdx;
				this.sequence = seq.Substring(separatorIdx, innerLength);

				string trace = seq.Substring(separatorIdx+innerLength+1);
				// The error covers the unit plus both parentheses.
				if (trace.Length < 1) 
					throw new InvalidRepeatException( "Missing repeat counts:\n" + seq, this.Position, innerLength+2 );

				ArrayList sortedCountStrings = new ArrayList( trace.Split(',') );
				this.repeatCounts = new ArrayList();
				this.alleles = new ArrayList();

				ConservedSequenceValidator csv = new ConservedSequenceValidator();
				csv.Validate( this.sequence );

				int idx = separatorIdx+innerLength;
				foreach (string s in sortedCountStrings) 
				{
					int repeatCount = 0;
					try 
					{
						repeatCount = Int32.Parse(s, enUsCulture);
					} 
					catch (Exception e) 
					{
						throw new InvalidRepeatException( "Could not parse Repeat notation from input sequence: " + seq, e, idx+this.Position+1 );
					}
					this.repeatCounts.Add(repeatCount);
					System.Text.StringBuilder all = new System.Text.StringBuilder();
					
					for (int j = 0; j < repeatCount; j++)
						all.Append(this.sequence);
					this.alleles.Add(all.ToString());

					// The reported error position moves 2 per count, which matches one-digit
					// counts followed by a comma.
					idx += 2;
				}

				// Must follow allele creation, since ToString reads the selected allele.
				this.length = this.ToString().Length;
			}
			catch( SequenceValidationException sve )
			{
				// Validator positions are relative to the unit. They are shifted by the repeat
				// position plus 1 for '('.
				sve.Position += this.Position+1;
				throw sve;
			}
			catch( SequenceException se )
			{
				// Rethrown here so that the general handler below does not wrap it.
				throw se;
			}
			catch( Exception e )
			{
				throw new InvalidRepeatException( "Cannot create repeat from input sequence: " + seq, e, this.Position );
			}
		}

		/// <summary>
		/// Maps a position inside the allele string onto the notation. With unit "GGA" in
		/// PreferredAllele, pos 4 maps to 4 % 3 + 1 = 2 and pos 3 maps to 0. The end of the string
		/// maps to the end of the notation.
		/// </summary>
		public override int MapPosition( int pos, SequenceOutputNotation notation )
		{
			if( pos == 0 ) return 0;

			if( notation == SequenceOutputNotation.Mixed ) 
				notation = this.sequenceNotation;

			switch( notation )
			{
				case SequenceOutputNotation.PreferredAllele:
				{
					if( pos == this.ToString().Length )
						return this.Representation.Length;
			
					if( (pos % this.sequence.Length) == 0 )
						return 0;
					return (pos % this.sequence.Length) +1;
				}
				case SequenceOutputNotation.Expanded:
				{
					if( pos == this.ExpandedSequence.Length ) 
						return this.Representation.Length;
			
					if( (pos % this.sequence.Length) == 0 )
						return 0;
					return (pos % this.sequence.Length) +1;
				}
				case SequenceOutputNotation.AsTyped:
				{
					if( this.ToString().Length == 0 )
						return 0;

					if( pos < 2 )
						return 0;
					// Past the unit, or at the end of the notation, the position maps to the full
					// allele length.
					if( pos == this.Representation.Length || pos > this.sequence.Length )
						return this.ToString().Length;
					return pos-1;
				}
				default:
					throw new Exception( "MapPosition only works for PreferredAllele or AsTyped" );
			}
		}

		public override void ConcatenateSubsequences(Subsequence s2)
		{
			SetSequence( CreateRepeatString( sequence+s2.ToString(), this.repeatCounts ) );
		}

		public override void InsertBases(string bases, int start, int length, SequenceOutputNotation notation)
		{
			SetSequence( CreateRepeatString( sequence.Insert( start, bases ), this.repeatCounts ) );
		}

		/// <summary>
		/// Converts the Repeat to a string representation.
		/// </summary>
		/// <returns>The string represenation of the Repeat.</returns>
		public override string ToString()
		{
			return (string)alleles[selectedAllele];
		}

		/// <summary>
		/// Returns the string representation of the Repeat, which uses the notation "(GGA)9,12" where
		/// GGA is the repeat consensus, and 9 and 12 are the repeat counts.
		/// </summary>
		public override string Representation
		{
			get 
			{ 
				string repeatString = CreateRepeatString( this.sequence, this.repeatCounts );
				return repeatString;
			}
		}

		/// <summary>
		/// Returns the expanded sequence of the last allele.
		/// </summary>
		public override string ExpandedSequence
		{
			// This is the last allele in the order typed, which is not necessarily the longest.
			get { return (string)alleles[alleles.Count-1]; }
		}

		/// <summary>
		/// counts must hold at least one entry. For example, "GGA" with 9 and 12 gives "(GGA)9,12".
		/// </summary>
		private static string CreateRepeatString( string repeatSeq, ArrayList counts)
		{
			System.Text.StringBuilder rep = new System.Text.StringBuilder();
			rep.Append('(');
			rep.Append(repeatSeq);
			rep.Append(')');
			rep.Append((int)counts[0]);
			for(int i=1; i < counts.Count; i++)
			{
				rep.Append(',');
				rep.Append((int)counts[i]);
			}

			return rep.ToString();
		}

		/// <summary>
		/// Returns the complementary repeat representation.
		/// </summary>
		public override string ComplementaryRepresentation
		{
			get
			{
				string repeatString = Sequence.GetComplementarySequence( this.sequence );
				repeatString = CreateRepeatString( repeatString, this.repeatCounts );
				return repeatString;
			}
		}

		/// <summary>
		/// Returns the reverse complementary repeat representation.
		/// </summary>
		public override string ReverseComplementaryRepresentation
		{
			get
			{
				string repeatString = Sequence.GetReverseComplementarySequence( this.sequence );
				repeatString = CreateRepeatString( repeatString, this.repeatCounts );
				return repeatString;
			}
		}

		/// <summary>
		/// Returns the complementary sequence.
		/// </summary>
		public override string ComplementarySequence
		{
			get
			{
				return Sequence.GetComplementarySequence(this.alleles[this.selectedAllele].ToString());
			}
		}

		/// <summary>
		/// Returns the reverse-complementary sequence.
		/// </summary>
		public override string ReverseComplementarySequence
		{
			get
			{
				return Sequence.GetReverseComplementarySequence(this.alleles[this.selectedAllele].ToString());
			}
		}

		/// <summary>
		/// Returns the reverse sequence.
		/// </summary>
		public override string ReverseSequence
		{
            get
            {
                return Sequence.GetReverseSequence(this.alleles[this.selectedAllele].ToString());
            }
        }

		/// <summary>
		/// Validates whether a char is valid in this representation (0-9 and comma and dash).
		/// </summary>
		/// <param name="ch">The char to be validated.</param>
		/// <returns>True if valid. False otherwise.</returns>
		protected static bool IsRepeatChar(char ch) 
		{
			// The dash is accepted while scanning. Each comma-separated piece must still parse as
			// an integer in SetSequence.
			string repeatChars = "0123456789,-";
			return (repeatChars.IndexOf(ch)==-1) ? false : true;
		}

		private static string typeName = "STR";
		protected static char BASE_MASK = 'r';
	}
}
