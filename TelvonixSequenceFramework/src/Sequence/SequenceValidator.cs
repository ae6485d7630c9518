using Telvonix.SequenceFramework.Exceptions;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// SequenceValidator can validate sequences. SequenceValidator is abstract
	/// and can only be used to fork subclasses that perform the actual validation.
	/// </summary>
	public abstract class SequenceValidator 
	{
		/// <summary>
		/// Validate checks the given sequence. If the sequence is invalid, 
		/// a sequence validation exception is thrown.
		/// </summary>
		/// <param name="seq"> sequence to validate </param>
		public abstract int Validate(string seq);
	}
}
