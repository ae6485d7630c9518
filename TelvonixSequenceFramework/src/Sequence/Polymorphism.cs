using System;
using System.Collections;

using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Polymorphism is the parent class to all the polymorphism types. It is 
	/// abstract as it cannot exist on  its own, and can only be an element of 
	/// a Sequence.
	/// </summary>
	public abstract class Polymorphism : Subsequence
	{
		protected int			selectedAllele = 0;
		protected ArrayList		alleles = null;
		private	  ArrayList		_complementaryAlleles = null;

		public Polymorphism() : this("")
		{
		}


		public Polymorphism(string seq) : this(seq, 0)
		{
		}


		public Polymorphism(string seq, int pos) : base(seq, pos)
		{
		}


		#region Polymorphism Members
		public virtual int SelectedAllele
		{
			get { return selectedAllele; }
			set 
			{ 
				// length follows the chosen allele. The index is not range-checked here, so an
				// invalid one fails later in ToString.
				selectedAllele = value;
				length = ToString().Length;
			}
		}
		public string LastAllele
		{
			get { return (string) alleles[alleles.Count - 1]; }
		}
		public virtual ArrayList Alleles
		{
			get { return alleles; }
			set 
			{ 
				alleles = value;
				// Replacing the alleles drops the cached complements so they are rebuilt from the
				// new list.
				_complementaryAlleles = null;
			}
		}
		public ArrayList ComplementaryAlleles
		{
			get
			{
				// The complements are built once on first use. Changing the contents of the same
				// list in place does not refresh them.
				if (_complementaryAlleles == null)
				{
					_complementaryAlleles = new ArrayList(Alleles.Count);
					for (int i = 0; i < Alleles.Count; i++)
						_complementaryAlleles.Add(Sequence.GetComplementarySequence(Alleles[i].ToString()));
				}
				return _complementaryAlleles;
			}
		}


		/// <summary>
		/// Creates a mask for the given sequence.  The mask is created as a
		/// special character (example BASE_MASK) for each character in seq.
		/// 
		/// NOTE: In .NET char is 2 bytes
		/// </summary>
		/// <param name="seq">sequence for which to create mask</param>
		/// <returns>a mask of length seq.length composed of bytes whose value is BASE_MASK</returns>
		public static string CreateMask(string seq)
		{
			// Returns one mask character per base, so an empty seq gives an empty string.
			return new string(Polymorphism.BASE_MASK, seq.Length);
		}
		#endregion
		
		protected static char BASE_MASK = '\0';

		#region Sequence Types
		public abstract string		TypeName {get;}
		#endregion



		#region Inverted Subsequence Surrogates
		public abstract override string ComplementarySequence {get; }
		public abstract override string ReverseComplementarySequence {get; }
		public abstract override string ReverseSequence {get; }
		#endregion
	}
}
