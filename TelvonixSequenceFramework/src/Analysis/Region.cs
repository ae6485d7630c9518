/*
 * Holds a start and a length; End is their sum, e.g. start 10 and length 5 give 15.
 */
namespace Telvonix.SequenceFramework.Analysis
{
	public class Region
	{
		int start;
		int length;

		public Region() : this(0, 0)
		{
		}

		public Region(int start, int length)
		{
			this.start = start;
			this.length = length;
		}

		public static Region Empty
		{
			get { return new Region(0, 0); }
		}

		public int Start
		{
			get{return this.start;}
			set{this.start = value;}
		}

		public int Length
		{
			get{ return this.length;}
			set{this.length = value;}
		}

		public int End
		{
			get{ return this.start + this.length;}
		}

		/// <summary>
		/// True only when both Start and Length are zero or negative; Empty returns a new instance
		/// on each call.
		/// </summary>
		public bool IsEmpty
		{
			get{ return ( (this.Length > 0 || this.Start > 0) ? false : true);}
		}
	}
}
