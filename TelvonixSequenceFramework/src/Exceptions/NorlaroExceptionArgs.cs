using System;

namespace Telvonix.SequenceFramework.Exceptions
{
	/// <summary>
	/// Summary description for NorlaroExceptionArgs.
	/// </summary>
	public class NorlaroExceptionArgs : System.EventArgs
	{
		/// <summary>
		/// Message text carried with the event; set once by the constructor and not checked for
		/// null.
		/// </summary>
		public string errorMessage;

		public NorlaroExceptionArgs(string error)
		{
			errorMessage = error;
		}
	}
}
