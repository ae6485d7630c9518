/*
 * Defines the framework's exception hierarchy, with NorlaroException as the common base that
 * analysis code wraps failures in. AnnealmentViolationException sits directly beneath it.
 * SequenceException adds a position and a length within a sequence. Four SequenceException
 * subclasses, for in/del, repeat, SNP and unknown-sequence characters, only forward to the
 * matching base constructors. SequenceException constructors chain into one another, so every path
 * ends at the message-and-inner-exception constructor before setting the position and then the
 * length.
 */
using System;

namespace Telvonix.SequenceFramework.Exceptions
{
	/// <summary>
	/// Exceptions specific for the Framework.
	/// </summary>
	public class NorlaroException: Exception
	{
		/// <summary>
		/// The parameterless form leaves Message to the System.Exception default.
		/// </summary>
		public NorlaroException ()
		{
		}


		public NorlaroException (String message) : base (message)
		{
		}


		/// <summary>
		/// Analysis steps use this to wrap any caught exception, so the original remains reachable
		/// through InnerException.
		/// </summary>
		public NorlaroException (String message, Exception innerException) : base (message, innerException)
		{
		}
	}


	/// <summary>
	/// Represents all the sequence exceptions.
	/// </summary>
	public class AnnealmentViolationException: NorlaroException
	{
		public AnnealmentViolationException()
		{
		}

		/// <summary>
		/// Takes a message only; there is no overload that accepts an inner exception.
		/// </summary>
		public AnnealmentViolationException (string s): base (s)
		{
		}
	}


	/// <summary>
	/// Represents exceptions concerned with the character strings.
	/// </summary>
	public class SequenceException : NorlaroException
	{
		/// <summary>
		/// Stays zero unless a constructor or the setter supplies a position.
		/// </summary>
		private int position;
		/// <summary>
		/// Defaults to one character when no length is given.
		/// </summary>
		private int length = 1;

		public SequenceException(string message, Exception innerException)
			:base(message, innerException)
		{
		}

		public SequenceException(string message, Exception innerException, int pos)
			:this(message, innerException)
		{
			position = pos;
		}
		/// <summary>
		/// Chains through the position overload, so the position is set before the length.
		/// </summary>
		public SequenceException(string message, Exception innerException, int pos, int len)
			:this(message, innerException, pos)
		{
			length = len;
		}
		/// <summary>
		/// Passes null as the inner exception, which is the same as having none.
		/// </summary>
		public SequenceException(string message, int pos)
			:this(message, null)
		{
			position = pos;
		}
		public SequenceException(string message, int pos, int len)
			:this(message, pos)
		{
			length = len;
		}
		public SequenceException(string message)
			:this(message, null)
		{
		}
		/// <summary>
		/// Delegates to the message constructor, so the position and length keep their defaults.
		/// </summary>
		public SequenceException()
			:this("")
		{
		}



		/// <summary>
		/// Can be set after construction, and ToString reads the current value.
		/// </summary>
		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}
		/// <summary>
		/// Can be set after construction, but ToString does not use it.
		/// </summary>
		public int Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		/// <summary>
		/// Appends only the position to the base text; Length is not shown.
		/// </summary>
		public override string ToString()
		{
			string s = base.ToString();

			// For example, position 42 adds a new line reading "Position in sequence: 42".
			s = s + "\nPosition in sequence: " + Position.ToString();
			return s;
		}
	}


	/// <summary>
	/// Represents an exception connected with illegal insertion or deletion 
	/// character found during the analysis.
	/// </summary>
	public class InvalidInDelException : SequenceException
	{
		/// <summary>
		/// Forwards to SequenceException without a position, so Position stays zero.
		/// </summary>
		public InvalidInDelException(string message, Exception innerException)
			:base(message, innerException)
		{
		}
		public InvalidInDelException(string message, Exception innerException, int pos)
			:base(message, innerException, pos)
		{
		}
		public InvalidInDelException(string message, Exception innerException, int pos, int len)
			:base(message, innerException, pos, len)
		{
		}
		public InvalidInDelException(string message, int pos)
			:base(message, pos)
		{
		}
		public InvalidInDelException(string message, int pos, int len)
			:base(message, pos, len)
		{
		}
		public InvalidInDelException(string message)
			:base(message)
		{
		}
		/// <summary>
		/// Implicitly calls SequenceException(), so this path also gets the default position and
		/// length.
		/// </summary>
		public InvalidInDelException()
		{
		}
	}


	/// <summary>
	/// Represents an exception connected with illegal repeat character found during
	/// the analysis.
	/// </summary>
	public class InvalidRepeatException : SequenceException
	{
		public InvalidRepeatException(string message, Exception innerException)
			:base(message, innerException)
		{
		}
		public InvalidRepeatException(string message, Exception innerException, int pos)
			:base(message, innerException, pos)
		{
		}
		public InvalidRepeatException(string message, Exception innerException, int pos, int len)
			:base(message, innerException, pos, len)
		{
		}
		public InvalidRepeatException(string message, int pos)
			:base(message, pos)
		{
		}
		public InvalidRepeatException(string message, int pos, int len)
			:base(message, pos, len)
		{
		}
		public InvalidRepeatException(string message)
			:base(message)
		{
		}
		/// <summary>
		/// Makes the same implicit base call as the other parameterless subclasses.
		/// </summary>
		public InvalidRepeatException()
		{
		}
	}


	/// <summary>
	/// Represents an exception connected with illegal single nucleotide polymorphism found during
	/// the analysis.
	/// </summary>
	public class InvalidSNPException : SequenceException
	{
		public InvalidSNPException(string message, Exception innerException)
			:base(message, innerException)
		{
		}
		public InvalidSNPException(string message, Exception innerException, int pos)
			:base(message, innerException, pos)
		{
		}
		public InvalidSNPException(string message, Exception innerException, int pos, int len)
			:base(message, innerException, pos, len)
		{
		}
		public InvalidSNPException(string message, int pos)
			:base(message, pos)
		{
		}
		public InvalidSNPException(string message, int pos, int len)
			:base(message, pos, len)
		{
		}
		public InvalidSNPException(string message)
			:base(message)
		{
		}
		public InvalidSNPException()
		{
		}
	}


	/// <summary>
	/// Represents an exception connected with undetermined character in the input 
	/// sequence.
	/// </summary>
	public class InvalidUnknownSequenceException : SequenceException
	{
		/// <summary>
		/// Like its sibling classes, each overload passes its arguments unchanged to the
		/// SequenceException constructor of the same shape.
		/// </summary>
		public InvalidUnknownSequenceException(string message, Exception innerException)
			:base(message, innerException)
		{
		}
		public InvalidUnknownSequenceException(string message, Exception innerException, int pos)
			:base(message, innerException, pos)
		{
		}
		public InvalidUnknownSequenceException(string message, Exception innerException, int pos, int len)
			:base(message, innerException, pos, len)
		{
		}
		public InvalidUnknownSequenceException(string message, int pos)
			:base(message, pos)
		{
		}
		public InvalidUnknownSequenceException(string message, int pos, int len)
			:base(message, pos, len)
		{
		}
		public InvalidUnknownSequenceException(string message)
			:base(message)
		{
		}
		public InvalidUnknownSequenceException()
		{
		}
	}
}
