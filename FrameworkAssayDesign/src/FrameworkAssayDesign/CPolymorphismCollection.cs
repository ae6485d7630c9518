/*
 * Mirrors the assay collection for CPolymorphism: an ArrayList whose Add admits only CPolymorphism
 * objects and whose index returns typed items within 0 to Count-1, throwing a plain Exception
 * otherwise.
 */
using System;
using System.Collections;
namespace FrameworkAssayDesign
{	
	public class CPolymorphismCollection : ArrayList
	{		
		#region constructors

		public CPolymorphismCollection( ICollection c) : base( c )
		{
        }
		
		public CPolymorphismCollection( int capacity ) : base( capacity )
		{
        }
		
		public CPolymorphismCollection() : base()
		{
        }

		#endregion constructors
	
	
		#region overrides of ArrayList methods

        public override int Add(object obj)
        {
			// A null argument also fails this test and ends in the throwing branch.
			if (obj is CPolymorphism)
				return base.Add(obj);
			else
				throw new Exception("Cannot add " + obj.ToString() + " to a CPolymorphism");
		}
		#endregion
	
	
        public int Add(CPolymorphism assay)
        {
            // Goes straight to ArrayList.Add; the parameter type already keeps out other kinds.
            return base.Add((object) assay);
        }

        #region named operations
    
        public CPolymorphism this[int idx] 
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
                // Example: with Count 2, idx 2 or -1 throws; idx 1 returns the last item.
                if ((idx >= 0) && (idx < this.Count))
                    return (CPolymorphism) base[idx];		
                else
                    throw new Exception("Index out of range.");
            }
        }
        #endregion
	} /* end class CPolymorphismCollection */	
}
