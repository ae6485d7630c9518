namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// A run of neighbouring bonds in an annealing.
	/// </summary>
	public class Cluster
	{
		/// <summary>
		/// Start is an index into the overlap strings, not into the full strands; Length is the
		/// number of adjacent bonds.
		/// </summary>
		public int Start;
		public int Length;

		public Cluster(int start, int length)
		{
			Start = start;
			Length = length;
		}
	}
}
