/*
 * Defines a validation-specific subtype of SequenceException, whose five constructors forward
 * their arguments to the matching base constructors, so handlers can catch validation failures
 * apart from other SequenceException errors.
 */
using System;

namespace Telvonix.SequenceFramework.Exceptions
{
	/// <summary>
	/// Summary description for SequenceValidationException.
	/// </summary>
	public class SequenceValidationException : SequenceException
	{
		/// <summary>
		/// The overloads add no state of their own: message, inner exception and pos reach
		/// SequenceException exactly as given.
		/// </summary>
		public SequenceValidationException(string message, Exception innerException):base(message,innerException) {}
		public SequenceValidationException(string message, Exception innerException, int pos):base(message,innerException,pos) {}
		public SequenceValidationException(string message, int pos):base(message,pos) {}
		public SequenceValidationException(string message):base(message) {}
		public SequenceValidationException():base() {}
	}

}
