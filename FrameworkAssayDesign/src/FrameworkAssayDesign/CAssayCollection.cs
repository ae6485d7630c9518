/*
 * An ArrayList that admits only CAssay objects through Add and returns items cast to CAssay
 * through a bounds-checked index, failing with a plain Exception otherwise.
 */
using System;
using System.Collections;
namespace FrameworkAssayDesign
{	
	public class CAssayCollection : ArrayList
	{		
		#region constructors

		public CAssayCollection( ICollection c) : base( c )
		{
		}
		
		public CAssayCollection( int capacity ) : base( capacity )
		{
		}
		
		public CAssayCollection() : base()
		{
		}

		#endregion constructors
	
	
		#region overrides of ArrayList methods

		public override int Add( object obj )
		{
            // Null also fails this test and ends in the throwing branch.
            if (obj is CAssay)
                return base.Add(obj);
            else
                throw new Exception("Cannot add " + obj.ToString() + " to a CAssayCollection");
		}
		#endregion
	
	
        public int Add(CAssay assay)
        {
            // Casting to object calls ArrayList.Add directly, bypassing the check above, which the
            // parameter type already guarantees.
            return base.Add((object) assay);
        }

        #region named operations
    
        /// <summary>
        /// This hides, not overrides, the ArrayList indexer, so code holding the list as an
        /// ArrayList gets untyped, unchecked access.
        /// </summary>
        public CAssay this[int idx] 
        {
            set
            {
                if ((idx >= 0) && (idx < this.Count))
                    base[idx] = value ;		
                else
                    throw new Exception("Index out of range.");
            }
            get
            {
                if ((idx >= 0) && (idx < this.Count))
                    return (CAssay) base[idx];		
                else
                    throw new Exception("Index out of range.");
            }
        }
        #endregion
    } /* end class CAssayCollection */

}
