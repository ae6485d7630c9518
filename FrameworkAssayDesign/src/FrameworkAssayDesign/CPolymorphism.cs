/*
 * Wraps a Polymorphism and forwards its properties, raising NameChanged or PreferredAlleleChanged
 * after the matching setter has updated the wrapped object. The preferred allele can be chosen by
 * index or by allele string; both paths record the old allele string first so the event can report
 * how the allele length changed.
 */
using System;
using Telvonix.SequenceFramework.Sequence;
using System.Collections;

namespace FrameworkAssayDesign
{
    public class CPolymorphism
	{
		#region Events
        public event PolymorphismHandler PreferredAlleleChanged;
        public event PolymorphismHandler NameChanged;

		#endregion Events
		
		#region Fields
        /// <summary>
        /// Every property reads or writes through this object, so changes made directly on it are
        /// seen here but raise no events.
        /// </summary>
        private Polymorphism polymorphism;


		#endregion Fields
		
		#region Constructors
		public CPolymorphism(Polymorphism p)
        {
            this.polymorphism = p;
        }

		#endregion Constructors

		#region properties
        
        public Polymorphism Polymorphism
        {
            get
            {
                return this.polymorphism;
            }
        }

        public string Name
        {
            get
            {
                return this.polymorphism.Name;
            }
            set
            {
                // NameChanged fires on every set, even when the name is unchanged, with empty
                // EventArgs.
                this.polymorphism.Name = value;
                if (NameChanged != null)
                    NameChanged(this, new EventArgs());
            }
        }

        public string Type
        {
            get
            {
                return this.polymorphism.TypeName;
            }
        }

        public int Position
        {
            get
            {
                return this.polymorphism.Position;
            }
        }

        public int PosInRepresentation
        {
            get
            {
                return this.polymorphism.PosInRepresentation;
            }
        }

        public int PreferredAlleleIdx
        {
            get
            {
                return this.polymorphism.SelectedAllele;
            }
            set
            {
                // An index outside 0 to Count-1 is ignored silently, unlike the string setter
                // below, which throws.
                if (value >= 0 && value < this.polymorphism.Alleles.Count)
                {
                    // The old allele must be read before SelectedAllele changes, or the event
                    // would report the new allele twice. Alleles are cast to string, so the list
                    // is expected to hold strings.
                    string oldAlleleString = (string)this.polymorphism.Alleles[this.polymorphism.SelectedAllele];
                    this.polymorphism.SelectedAllele = value;
                    if (this.PreferredAlleleChanged != null)
                        PreferredAlleleChanged(this, new PreferredAlleleChangedEventArgs((string)this.polymorphism.Alleles[value], oldAlleleString));
                }
            }
        }
        
        public string PreferredAllele
        {
            get
            {
                return (string)this.polymorphism.Alleles[this.polymorphism.SelectedAllele];
            }
            set
            {
                ArrayList a = this.polymorphism.Alleles;
                // IndexOf compares with Equals, so matching is case-sensitive and, with duplicate
                // alleles, the first one is chosen.
                int index = a.IndexOf(value);
                if (index >= 0)
                {
                    string oldAlleleString = (string)a[this.polymorphism.SelectedAllele];
                    this.polymorphism.SelectedAllele = index;
                    // The event fires even when the same allele is chosen again, giving a length
                    // difference of 0.
                    if (this.PreferredAlleleChanged != null)
                        PreferredAlleleChanged(this, new PreferredAlleleChangedEventArgs(value, oldAlleleString));
                }
                else
                {
                    throw new Exception("Assay does not exist in collectioIndex out of range");
                }
            }
        }

        public ArrayList Alleles
        {
            get
            {
                return this.polymorphism.Alleles;
            }
            set
            {
                this.polymorphism.Alleles = value;
            }
        }

        public string Representation
        {
            get
            {
                return this.polymorphism.Representation;
            }
        }
		#endregion properties
		
		#region Public methods

        public override string ToString()
        {
            return this.polymorphism.ToString();
        }
		#endregion Public methods
	}

    /// <summary>
    /// Carries the new and old preferred allele strings; only their length difference is exposed.
    /// </summary>
    public class PreferredAlleleChangedEventArgs : EventArgs
    {
        private string newPreferredAllele;
        private string oldPreferredAllele;

        public PreferredAlleleChangedEventArgs(string newPreferredAllele, string oldPreferredAllele)
        {
            this.newPreferredAllele = newPreferredAllele;
            this.oldPreferredAllele = oldPreferredAllele;
        }

        /// <summary>
        /// New length minus old: replacing "A" with "ACG" gives 2, the reverse gives -2.
        /// </summary>
        public int getLengthDifference()
        {
            return newPreferredAllele.Length - oldPreferredAllele.Length;
        }
    }
}
