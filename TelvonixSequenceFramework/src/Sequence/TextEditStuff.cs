using System;
using System.Collections;
using System.Text;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// One edit region, kept both in unmodified-text coordinates (Start/End) and in modified-text
	/// coordinates (EditStart/EditEnd).
	/// </summary>
	public class TextEdit
	{
		#region Fields
		int oldStart;
		int oldEnd;
		int newStart;
		int newEnd;
		string representation;
		#endregion

		#region Constructor
		/// <summary>
		/// General constructor for inserted/deleted/replaced text.
		/// </summary>
		/// <param name="start">Position in unmodified text to replace/insert/delete at.</param>
		/// <param name="length">Length in unmodified test being replaced/deleted. Zero for insert.</param>
		/// <param name="repr">Text that is replacing/being inserted.</param>
		/// <param name="offSet">Offset between the modified and the unmodified text at start.</param>
		public TextEdit(string repr, int start, int length, int offSet)
		{
			// offSet is the net length change of earlier edits, so subtracting it maps the
			// modified position back to the unmodified text.
			this.oldStart = start-offSet;
			this.oldEnd = start + length -offSet;
			this.newStart = start;
			this.newEnd = start + repr.Length;
			this.representation = repr;
		}
		#endregion

		/// <summary>
		/// Checks if the current edit is adjacent to an insert, if so it is inserted in the current edit object
		/// </summary>
		/// <param name="start">Start position of insert</param>
		/// <param name="repr">String representation of the insert.</param>
		public void Insert(int start, string repr)
		{
			int test1 = start;
			int test2 = start + repr.Length;
			int s2 = start;
				
			StringBuilder r2 = new StringBuilder(this.representation);

			// The insert must touch or fall within the edit's modified span, one position of slack
			// on the left; anything else throws.
			if(test1 <= this.newEnd && test2 >= (this.newStart - 1) )
			{
				for(int i=0; i <repr.Length ; i++)
				{
					// Characters go in one by one at increasing offsets, which keeps them in their
					// original order.
					r2.Insert(s2-this.newStart, repr[i].ToString());
					s2++;
				}
				this.representation = r2.ToString();
				this.newEnd += repr.Length;
			}
			else
			{
				throw new Exception("Can't insert edit: Region is not adjacent to current object ");
			}
		}

		/// <summary>
		/// Method that returns the string inserted over the positions specified that will
		/// be deleted.
		/// </summary>
		/// <param name="start">The start position of the deletino diff range</param>
		/// <param name="end">The end position of the deletino diff range</param>
		/// <returns>
		/// string with the inserted text over the specified positions. If not included in the diff
		/// string.empty is returned.
		/// </returns>
		public string Remainder(int start, int end)
		{
			// If start is at or past the edit's end, both cut points stay 0 and the whole
			// representation is returned.
			int start_part = 0;
			int end_part = 0;
			if (start < this.newEnd)
			{
				// The deleted range is clipped to the edit and the part between the clipped ends
				// is cut out. Example: edit at 10..15 "ABCDE", delete 12..14 gives "ABE".
				start_part = Math.Max(start, this.newStart)-this.newStart;
				end_part = Math.Min(end, this.newEnd)-this.newStart;
			}
			string rep = this.representation.Substring(0, start_part);
			rep += this.representation.Substring(end_part, (this.representation.Length-end_part));
			return rep;
		}
		#region Properties
		public int EditStart
		{
			get
			{
				return this.newStart;
			}
			set
			{
				this.newStart = value;
			}
		}
		public int EditEnd
		{
			get
			{
				return this.newEnd;
			}
			set
			{
				this.newEnd = value;
			}
		}
		/// <summary>
		/// Offset between start/end positions of modified text representation.
		/// </summary>
		public int Diff { get { return this.oldStart - this.oldEnd + this.representation.Length; } }
		/// <summary>
		/// Text representation of the modified area
		/// </summary>
		public string Representation { get { return this.representation; } }
		/// <summary>
		/// Start position of unmodified test where replacement occurs.
		/// Same as end position if insert only.
		/// </summary>
		public int Start { get { return this.oldStart; } }
		/// <summary>
		/// End position of unmodified text where replacement occurs.
		/// Same as start position if insert only.
		/// </summary>
		public int End { get { return this.oldEnd; } }
		/// <summary>
		/// Length of unmodified text where replacement occurs.
		/// </summary>
		public int Length { get { return this.oldEnd - this.oldStart; } }
		#endregion
	}

	/// <summary>
	/// Holds TextEdit objects ordered by position; the split into left, overlapping and right
	/// groups depends on that order.
	/// </summary>
	public class TextEditCollection : ArrayList
	{
		#region Constructors
		public TextEditCollection(ICollection c)
			: base(c)
		{

		}
		public TextEditCollection(int capacity)
			: base(capacity)
		{

		}
		public TextEditCollection()
			: base()
		{

		}
		#endregion

		/// <summary>
		/// Inserts representation at position in collection. If not adjacent or inside other object a new object of the 
		/// TextEdit class will be created, otherwise the insert will be changes in the adjacent object.
		/// </summary>
		/// <param name="start">Position of the insert.</param>
		/// <param name="repr">Text being inserted.</param>
		public void Insert(int start, string repr)
		{
			// Inserts are stored in upper case.
			repr = repr.ToUpper();			//selecting in Edit class assumes upper representation for now.
			int offSet = 0;
			ArrayList splitCollection = this.SubCollections(start, 0);
			TextEditCollection subColl;
			subColl = (TextEditCollection)splitCollection[0];
			foreach (TextEdit e in subColl)
			{
				// Net length change of all edits left of the insert, used to map it back to the
				// unmodified text.
				offSet = offSet + e.Diff;
			}

			subColl = (TextEditCollection)splitCollection[1];
			if (subColl.Count != 0)
			{
				// Merged into the first touching edit, otherwise added as a new edit right after
				// the left group so order is kept.
				subColl[0].Insert(start, repr);
			}
			else
			{
				this.Insert(((TextEditCollection)splitCollection[0]).Count, new TextEdit(repr, start, 0, offSet));
			}
			subColl = (TextEditCollection)splitCollection[2];
			foreach (TextEdit e in subColl)
			{
				// Later edits move right by the inserted length.
				e.EditStart = e.EditStart + repr.Length;
				e.EditEnd = e.EditEnd + repr.Length;
			}
		}

        /// <summary>
        /// Deletes text from the collection. If the word is inside an existing edit object 
        /// that part of the collection is adjusted to match the new change.
        /// </summary>
        /// <param name="start">Position of the deletion.</param>
        /// <param name="length">Length of the deleted text.</param>
        public void Delete(int start, int length)
        {
            int offSet = 0;
            int startPos = 0;
            int newDiff = 0;
            ArrayList splitCollection = this.SubCollections(start, length);
            TextEditCollection subColl;
            subColl = (TextEditCollection)splitCollection[0];
            foreach (TextEdit e in subColl)
            {
                offSet = offSet + e.Diff;
            }
            subColl = (TextEditCollection)splitCollection[1];
            string newRepr = "";
            // A merged edit starts at the earlier of the deletion start and the first touched
            // edit's start.
            startPos = (subColl.Count > 0) ? Math.Min(start, (subColl[0]).EditStart) : start;
            foreach (TextEdit e in subColl)
            {
                // Touched edits collapse into one: their surviving text is joined and their own
                // length changes are undone from the unmodified length.
                newRepr = newRepr + e.Remainder(start, start + length);
                newDiff = newDiff + e.Representation.Length - e.Length;
                this.Remove(e);
            }

            this.Insert(((TextEditCollection)splitCollection[0]).Count, new TextEdit(newRepr, startPos, length + newRepr.Length - newDiff, offSet));

            subColl = (TextEditCollection)splitCollection[2];
            foreach (TextEdit e in subColl)
            {
                // Later edits move left by the deleted length.
                e.EditStart = e.EditStart - length;
                e.EditEnd = e.EditEnd - length;
            }
        }

		/// <summary>
		/// Tries to return the offSet at position in collection. If it is inside an existing edit -1 is returned.
		/// </summary>
		/// <param name="pos">The position to check.</param>
        public int GetOffSetAtPosition(int pos)
        {
            int offSet = 0;
            TextEditCollection subColl;
            ArrayList splitCollection = this.SubCollections(pos, 0);
            subColl = ((TextEditCollection)splitCollection[0]);
            foreach (TextEdit e in subColl)
            {
                offSet = offSet + e.Diff;
            }
            subColl = (TextEditCollection)splitCollection[1];
            if (subColl.Count != 0)
            {
                // -1 means the position falls inside or touches an edit, where no single offset
                // applies.
                return -1;
            }
            else
            {
                return offSet;
            }
        }

        /// <summary>
        /// Returns three collections: edits ending before start, edits touching [start,
        /// start+length] (ends included), and edits starting after it.
        /// </summary>
        public ArrayList SubCollections(int start, int length)
        {
            TextEditCollection leftColl = new TextEditCollection();
            TextEditCollection workingColl = new TextEditCollection();
            TextEditCollection rightColl = new TextEditCollection();
            int editStart;
            int editEnd;
            int end = start + length;
            foreach (TextEdit e in this)
            {
                editStart = e.EditStart;
                editEnd = e.EditEnd;

                if (editEnd < start)
                {
                    leftColl.Add(e);
                }
                else if (editStart > end)
                {
                    rightColl.Add(e);
                }
                else
                {
                    workingColl.Add(e);
                }
            }
            ArrayList returnResult = new ArrayList();
            returnResult.Add(leftColl);
            returnResult.Add(workingColl);
            returnResult.Add(rightColl);
            return returnResult;
        }

		#region Overrides
		/// <summary>
		/// Only objects of TextEdit class can be added.
		/// </summary>
		/// <param name="obj">The object to add.</param>
		public override int Add(object obj)
		{
			if(obj is TextEdit)
			{
				return base.Add((TextEdit)obj);
			}
			else
				throw new Exception("Cannot add " + obj.ToString() + " to a TextEditCollection");
		}
		/// <summary>
		/// Only objects of TextEdit class can be inserted
		/// </summary>
		/// <param name="idx">The index to insert at.</param>
		/// <param name="obj">The object to insert.</param>
		public override void Insert(int idx, object obj)
		{
			if(obj is TextEdit)
			{
				base.Insert(idx, (TextEdit)obj);
			}
			else
				throw new Exception("Cannot insert " + obj.ToString() + " to a TextEditCollection");
		}
		public void Insert(int idx, TextEdit obj)
		{
			base.Insert(idx, obj);
		}

		public TextEdit this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= base.Count)
					throw new Exception("Index out of range.");
				else
					return (TextEdit)base[idx];
			}
			set
			{
				if (idx < 0 || idx >= base.Count)
					throw new Exception("Index out of range.");
				else
					base[idx] = value;
			}
		}
		#endregion
	}
}
