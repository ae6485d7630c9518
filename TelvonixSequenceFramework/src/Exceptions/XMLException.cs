using System;

namespace Telvonix.SequenceFramework.Exceptions
{
	/// <summary>
	/// Summary description for XMLException.
	/// </summary>
	public class XMLException : NorlaroException
	{
		/// <summary>
		/// Thin wrapper over NorlaroException so XML failures can be caught apart from other errors.
		/// </summary>
		public XMLException() : base()
		{
		}

		public XMLException(string message) : base(message)
		{
		}

		public XMLException(string message, Exception innerException) : base(message, innerException)
		{
		}

	}
}
