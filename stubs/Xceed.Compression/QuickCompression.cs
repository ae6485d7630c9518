// Stand-in for the commercial Xceed.Compression library, which cannot be had. It holds only the members
// the assay code calls (QuickCompression.Compress/Decompress, Licenser.LicenseKey) and compresses with
// the framework's System.IO.Compression.DeflateStream.
using System.IO;
using System.IO.Compression;

namespace Xceed.Compression
{
	/// <summary>
	/// Holds the licence key the assay code sets before each call.
	/// </summary>
	public class Licenser
	{
		public static string LicenseKey { get; set; }
	}

	/// <summary>
	/// Compresses and decompresses a whole byte array in one call.
	/// </summary>
	public class QuickCompression
	{
		public static byte[] Compress(byte[] buffer)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
			{
				deflate.Write(buffer, 0, buffer.Length);
			}
			return output.ToArray();
		}

		public static byte[] Decompress(byte[] buffer)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(new MemoryStream(buffer), CompressionMode.Decompress))
			{
				deflate.CopyTo(output);
			}
			return output.ToArray();
		}
	}
}
