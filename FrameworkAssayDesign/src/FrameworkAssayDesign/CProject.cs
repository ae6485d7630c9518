using System;
using System.Xml;
using System.Collections;
using System.IO;
using Xceed.Compression;
using System.Xml.Serialization;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

namespace FrameworkAssayDesign
{
	public delegate void AssayHandler(CAssay assay, EventArgs e);

    /// <summary>
    /// A CProject is the representation of a 
    /// set of CAssays.
    /// </summary>
	public class CProject
	{
		#region Events
        public event AssayHandler ActiveAssayChanged;
        public event AssayHandler AssayRemoved;
        public event AssayHandler AssayAdded;
        public event ProjectHandler ProjectEmpty;
        public event ProjectHandler Edited;

		#endregion Events		

		#region Private constants


		private const string DEFAULTPROJECTNAME = "Untitled";
		private const string DEFAULTASSAYNAME = "Assay";
	
		

		#endregion Private constants
		
		#region Fields
		private string name;
        private string path;
		private bool isEdited;
        private int assayCounter = 0;
        private int activeAssayIdx;

		private CAssayCollection assays;

		#endregion Fields
		
		#region Constructors
        /// <summary>
        /// This constructor creates a new empty project. 
        /// Does not create anything on the hard disk.
        /// </summary>
        public CProject()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor interprets projectXmlPath as
        /// a reference to an XML file on disk which
        /// contains the reference to all PCR-assay
        /// files in the project. Throws an exception
        /// if the file is not found.
        /// </summary>
        /// <param name="projectXmlPath"></param>
        public CProject(string projectXmlPath)
        {
            InitializeComponent();
            LoadProject(projectXmlPath);
        }
		#endregion Constructors

        #region Component construction

        private void InitializeComponent()
        {
            this.name = DEFAULTPROJECTNAME;
            this.path = null;
            this.isEdited = false;
            this.activeAssayIdx = -1;

            this.name = PathToName();
            this.assays = new CAssayCollection();

            // Register event handlers at which point the project is defined
            // as edited, that is, unsaved
            this.AssayAdded += new AssayHandler(OnProjectEdit);
            this.AssayRemoved += new AssayHandler(OnProjectEdit);

            // Register event handlers at which point activeAssay
            // might have been changed
            this.AssayAdded += new AssayHandler(OnActiveAssayChanged);
            this.AssayRemoved += new AssayHandler(OnActiveAssayChanged);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the project to "path". If path is undefined,
        /// nothing is saved.
        /// </summary>
        /// <returns></returns>
        public bool SaveProject()
        {
            bool success;
            if (this.path != null)
            {
                // The name is taken from the file only while it still equals the default, so a
                // name set by hand survives saving.
                if (this.name == DEFAULTPROJECTNAME)
                {
                    this.name = PathToName();
                }
                XmlDocument xmlDoc = ToXml();
                xmlDoc.Save(path);
                // Only the project flag is cleared; ProjectEdited still reports true while any
                // assay has unsaved edits.
                isEdited = false;
                success = true;
            }
            else
            {
                success = false;
            }
            return success;

        }

        /// <summary>
        /// Saves the project to filePath and makes
        /// filePath the path of the project.
        /// </summary>
        public void SaveProjectAs(string filePath)
        {
            // The path is set before saving, so a failed Save still leaves the new path on the
            // project and the edited flag unchanged.
            this.path = filePath;
            XmlDocument xmlDoc = ToXml();
            xmlDoc.Save(filePath);
            if (this.name == DEFAULTPROJECTNAME)
            {
                this.name = PathToName();
            }

            this.isEdited = false;
        }

        public void SaveAssayAs(string filePath, CAssay assay)
        {
            int index = this.assays.IndexOf(assay);
            assay.SaveAssayAs(filePath);
        }

        public void SaveAssays()
        {
            for (int i=0; i < this.assays.Count; i++)
            {
                this.assays[i].SaveAssay();
            }
        }

        #region Assay Add methods 

        /// <summary>
        /// For the GUI:
        /// Add an previously stored assay
        /// </summary>
        public CAssay AddExistingAssay(string assayPath)
        {
            CAssay cAssay = null;
            if (this.UniqueAssayPath(assayPath))
            {
                cAssay = this.LoadAssay(assayPath);
            }
            return cAssay;
        }


        /// <summary>
        /// Creates a new, empty assay, for the
        /// GUI add button. 
        /// </summary>
        public CAssay AddNewAssay()
        {
            // The counter only grows, so numbers are not reused after removal: Assay1, Assay2,
            // then after removing Assay2 the next is Assay3.
            this.assayCounter++;
            CAssay assay = new CAssay(this, DEFAULTASSAYNAME + this.assayCounter.ToString());
            this.assays.Add(assay);
            // The new assay becomes active before AssayAdded fires, so the chained
            // ActiveAssayChanged handler reports it.
            this.activeAssayIdx = this.assays.Count - 1;
            if (this.AssayAdded != null)
                this.AssayAdded(assay, new EventArgs());
            assay.AssayPathChanged += new AssayHandler(OnAssayPathChanged);
            return assay;
        }

        #endregion

        /// <summary>
        /// For the GUI:
        /// Removes provided assay from the Project. 
        /// </summary>
        /// <param name="assay"></param>
        public void RemoveAssay(CAssay assay)
        {
            int index = this.assays.IndexOf(assay);

            if (index >= 0)
            {
                this.assays.Remove(assay);
                // The active assay always moves to the last one left, not a neighbour of the
                // removed one; -1 when the list becomes empty.
                this.activeAssayIdx = this.assays.Count - 1;

                if (this.AssayRemoved != null)
                    this.AssayRemoved(assay, new EventArgs());

                // The removed assay's results are cleared only after listeners have seen the
                // removal.
                assay.Results.ClearResults();
                if (assays.Count == 0 && this.ProjectEmpty != null)
                    ProjectEmpty(this, new EventArgs());
            }
            else
            {
                throw new Exception("Assay does not exist in collection");
            }
        }

        public XmlDocument ToXml()
		{
			XmlDocument xmlDoc = new XmlDocument();

			// Create root
			xmlDoc.AppendChild(xmlDoc.CreateElement("Project"));

			// Create child nodes					
			XmlElement node;
			node = xmlDoc.CreateElement("ProjectName");			
			node.InnerText = this.name;				
			xmlDoc.DocumentElement.AppendChild(node);

			XmlElement assayNode; 
			for (int i = 0 ; i < assays.Count  ; i++)
			{				
				// Each assay is written as an Assay element holding its file path; LoadProject
				// reads them back through "Project/Assay".
				assayNode = xmlDoc.CreateElement(CProject.DEFAULTASSAYNAME);
				assayNode.InnerText = ((CAssay) this.assays[i]).Path;				
				xmlDoc.DocumentElement.AppendChild(assayNode);
			}

			return xmlDoc;
		}

        /// <summary>
        /// Returns true if the project path is empty or if the 
        /// filePath does not exist in the Project
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool UniqueAssayPath(string filePath)
        {
            bool isUnique = true;
            for (int i = 0; isUnique && i < this.assays.Count; i++)
            {
                // An empty path never counts as a duplicate, so several unsaved assays can
                // coexist.
                if ((filePath.Length > 0) && (((CAssay)this.assays[i]).Path == filePath))
                {
                    isUnique = false;
                }
            }

            return isUnique;
        }

		#endregion Public methods
		
		#region Private methods
        
        /// <summary>
        /// Extracts the project name from the path attribute.
        /// </summary>
        /// <returns></returns>
        private string PathToName()
        {
            string name;
            if (this.path != null)
            {
                // A backslash or a slash ends a folder; the name is the text before the first
                // dot, so "a.b.xml" gives "a".
                string[] splitPath = this.path.Split('\\', '/');
                string fileName = splitPath[splitPath.Length - 1];

                name = ((string[])(fileName.Split(".".ToCharArray())))[0];
            }
            else
            {
                name = DEFAULTPROJECTNAME;
            }
            return name;
        }

        private CAssay GetAssay(int assayIdx)
        {
            CAssay returnAssay;
            // A negative index is not rejected here and would throw from the collection.
            if (assayIdx < this.assays.Count)
            {
                returnAssay = (CAssay)this.assays[assayIdx];
            }
            else 
            {
                returnAssay = null;
            }
            return returnAssay;
        }

        private void LoadProject(string path)
        {
            // The path is set before loading, so a load failure still leaves it on the project.
            this.path = path;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);

            // Save As writes the file before it names the project, so a first save holds the
            // default name; the name is then taken from the file's path.
            XmlNode nameNode = xmlDoc.SelectSingleNode("Project/ProjectName");
            if (nameNode != null && nameNode.InnerText != DEFAULTPROJECTNAME)
            {
                this.name = nameNode.InnerText;
            }
            else
            {
                this.name = PathToName();
            }

            // remove all assays
            this.assays.Clear();

            // read in all new assays
            XmlNodeList assays = xmlDoc.SelectNodes("Project/Assay");
            for (int i = 0 ; i < assays.Count ; i ++ )
            {
                LoadAssay(assays.Item(i).InnerText);
            }
            // Each LoadAssay raises AssayAdded, which marks the project edited, so the flag is
            // cleared only after all assays are loaded.
            isEdited = false;
        }

        /// <summary>
        /// Sets this project as the parent, activeAssayIdx and adds it to the collection of CAssays
        /// to this project. 
        /// Kind of a wrapper for CAssay(assay filePath, Project parent)
        /// </summary>
        /// <param name="assayPath"></param>
        /// <returns></returns>
        private CAssay LoadAssay(string assayPath)
        {
            CAssay addAssay = new CAssay(assayPath, this);
            addAssay.AssayPathChanged += new AssayHandler(OnAssayPathChanged);
            this.assays.Add(addAssay);
            // After a project load the last assay in file order is active.
            this.activeAssayIdx = this.assays.Count - 1;

            if (this.AssayAdded != null)
            {
                this.AssayAdded(addAssay, new EventArgs());
            }

            return addAssay;
        }

        private void OnProjectEdit(CAssay assay, EventArgs e)
        {
            this.isEdited = true;
            if (this.Edited != null)
                this.Edited(this, new EventArgs());
        }

        /// <summary>
        /// Subscribed so path changes can be tracked; it currently takes no action.
        /// </summary>
        private void OnAssayPathChanged(CAssay assay, EventArgs e)
        {
        }

        private void OnActiveAssayChanged(CAssay assay, EventArgs e)
        {
            // Reports the current ActiveAssay, not the assay that triggered the add or remove, and
            // may pass null.
            if (this.ActiveAssayChanged != null)
                this.ActiveAssayChanged(this.ActiveAssay, new EventArgs());
        }

        #endregion Private methods

		#region Properties
        /// <summary>
        /// Returns a reference to currently active assay
        /// </summary>
        public CAssay ActiveAssay
        {
            get
            {
                if (this.assays.Count > 0 && this.activeAssayIdx >= 0)
                {
                    return (CAssay)this.assays[activeAssayIdx];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reports the current number of assays in the project.
        /// </summary>
        /// <returns></returns>
        public int NrOfAssays
        {
            get 
            {
                return this.assays.Count;
            }
        }

        /// <summary>
        /// Returns the list of C#Assays
        /// </summary>
        /// <returns></returns>
        public ArrayList AssayList
        {
            get 
            {
                // Returns the live collection, so changes made through it bypass the add and
                // remove events and the edited flag.
                return this.assays;
            }
        }

        /// <summary>
        /// True if the project itself or any of its assays has unsaved changes; the loop stops at
        /// the first edited assay.
        /// </summary>
        public bool ProjectEdited
        {
            get
            {
                bool resEdited = false;
                for (int i = 0; !resEdited && i < this.assays.Count; i++)
                {
                    if ((this.assays[i]).AssayEdited)
                        resEdited = true;
                }
                return resEdited || isEdited;
            }
        }

        /// <summary>
        /// Gets and sets the name of the project. 
        /// </summary>
        /// <returns></returns>
        public string ProjectName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Reports the number of CAssays in assays
        /// </summary>
        public int Count
        {
            get
            {
                return this.assays.Count;
            }
        }

        /// <summary>
        /// Reports the path to where the project is stored
        /// or null if no such path exists
        /// </summary>
        public string Path
        {
            get
            {
                return this.path;
            }
        }
		#endregion Properties
	}
}
