namespace Telvonix.SequenceFramework.Interfaces
{
	/// <summary>
	/// Defines how an Result object serializes to byte stream and unserializes from byte stream.
	/// </summary>
	public interface IResult
	{
		byte[] WriteToStream();
		/// <summary>
		/// A template is passed on reading because the data is restored against it.
		/// </summary>
		void ReadFromStream(byte[] data, Telvonix.SequenceFramework.Sequence.Template template);
	}

	/// <summary>
	/// Defines how to switch between a human written xml string and its parsed form.
	/// </summary>
	public interface IXml
	{
		/// <summary>
		/// Setting Xml parses the text; getting it produces the text form.
		/// </summary>
		string Xml
		{
			get;
			set;
		}
	}
}
