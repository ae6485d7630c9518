namespace ICSharpCode.SharpZipLib.Zip
{
	#region CompressionMethod enumeration

	/// <summary>
	/// Defines internal values for different compression methods.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// The data is not compressed
		/// </summary>
		Stored = 0,
		/// <summary>
		/// The data is compressed using standard Zip compression
		/// </summary>
		Deflated = 8,
	}
	#endregion
}
