/*
 * Hosts one CProject in a form with Simplex and Multiplex tabs and passes assay work, such as
 * adding, saving and removing, to the project and its assays. Where a plain save fails, it asks
 * for a save path through file dialogs. Whenever the form is entered it raises ProjectActivated
 * with the project itself as sender, so listeners can track which project is current. SaveProject
 * walks the edited assays before closing and reports whether closing may go on.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using FrameworkAssayDesign;

namespace GUIAssayDesign
{
	/// <summary>
	/// Summary description for ProjectWindow.
	/// </summary>
	public class ProjectWindow : System.Windows.Forms.Form
	{
		private FrameworkAssayDesign.ProjectHandler aa;		// Do not change the name of this variable, this is used by reflexion thus making it case sensitive!

		private FrameworkAssayDesign.CProject project;
		private System.Windows.Forms.ListView lvAssayList;
		private System.Windows.Forms.TabControl tcAssayTab;
		private System.Windows.Forms.TabPage tbSimplex;
		private System.Windows.Forms.TabPage tbMultiplex;
		/// <summary>
		/// The accessors are Synchronized, so adding or removing a handler locks this form instance
		/// while aa changes.
		/// </summary>
		public event FrameworkAssayDesign.ProjectHandler ProjectActivated {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { aa += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { aa -= value; }
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProjectWindow(FrameworkAssayDesign.CProject project)
		{
			InitializeComponent();
			this.project=project;
			SingletonEventManager.Instance.Register(this);		// Hooks up the ProjectActivated event
			ArrayList a = this.project.AssayList;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lvAssayList = new System.Windows.Forms.ListView();
			this.tcAssayTab = new System.Windows.Forms.TabControl();
			this.tbSimplex = new System.Windows.Forms.TabPage();
			this.tbMultiplex = new System.Windows.Forms.TabPage();
			this.tcAssayTab.SuspendLayout();
			this.tbSimplex.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvAssayList
			// 
			this.lvAssayList.Name = "lvAssayList";
			this.lvAssayList.Size = new System.Drawing.Size(800, 408);
			this.lvAssayList.TabIndex = 0;
			// 
			// tcAssayTab
			// 
			this.tcAssayTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.tbSimplex,
																					 this.tbMultiplex});
			this.tcAssayTab.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tcAssayTab.Location = new System.Drawing.Point(0, 86);
			this.tcAssayTab.Name = "tcAssayTab";
			this.tcAssayTab.SelectedIndex = 0;
			this.tcAssayTab.Size = new System.Drawing.Size(936, 504);
			this.tcAssayTab.TabIndex = 1;
			// 
			// tbSimplex
			// 
			this.tbSimplex.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lvAssayList});
			this.tbSimplex.Location = new System.Drawing.Point(4, 22);
			this.tbSimplex.Name = "tbSimplex";
			this.tbSimplex.Size = new System.Drawing.Size(928, 478);
			this.tbSimplex.TabIndex = 0;
			this.tbSimplex.Text = "Simplex";
			// 
			// tbMultiplex
			// 
			this.tbMultiplex.Location = new System.Drawing.Point(4, 22);
			this.tbMultiplex.Name = "tbMultiplex";
			this.tbMultiplex.Size = new System.Drawing.Size(928, 478);
			this.tbMultiplex.TabIndex = 1;
			this.tbMultiplex.Text = "Multiplex";
			// 
			// ProjectWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(936, 590);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tcAssayTab});
			this.Name = "ProjectWindow";
			this.Text = "Project window";
			this.Enter += new System.EventHandler(this.OnProjectWindowEntered);
			this.tcAssayTab.ResumeLayout(false);
			this.tbSimplex.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public FrameworkAssayDesign.CAssay AddNewAssay()
		{
			return this.project.AddNewAssay();
		}

		public FrameworkAssayDesign.CAssay AddExistingAssay(string assayPath)
		{
			FrameworkAssayDesign.CAssay assay=this.project.AddExistingAssay(assayPath);
			// A null assay means the project refused the path as already open; the message is
			// shown and null still goes back to the caller.
			if(assay==null)
				MessageBox.Show("Assay \""+assayPath+"\" is already open!");
			return assay;
		}
		
		public void SaveAssay(FrameworkAssayDesign.CAssay assay)
		{
			// A false result from the assay's own save falls back to asking for a path.
			if(!assay.SaveAssay())
			{
				this.SaveAssayAs(assay);
			}
		}

		public void SaveAssayAs(FrameworkAssayDesign.CAssay assay)
		{
			string assayPath;
			SaveFileDialog sd=new SaveFileDialog();
			sd.InitialDirectory = "C:\\" ;
			sd.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*" ;
			sd.FilterIndex = 1;
			sd.Title = "Save Assay As";
			bool unique=false;
			// Repeats while the chosen path is already in the project; cancelling leaves unique
			// true, so the loop ends with nothing saved.
			do
			{
			unique=true;
			if(sd.ShowDialog() == DialogResult.OK)
			{
				assayPath=sd.FileName;
				unique=this.project.UniqueAssayPath(assayPath);
				if(unique)
				{
					this.project.SaveAssayAs(assayPath, assay);
				}
				else
				{
					MessageBox.Show("Assay already exist in project!");
				}
			}
			}while(unique==false);
		}

		/// <summary>
		/// The assay is removed whether the user answers Yes or No, unless a chosen save fails or is cancelled.
		/// </summary>
		public void RemoveAssay(FrameworkAssayDesign.CAssay assay)
		{
			string message="Save assay before removing";
			if(assay.AssayEdited)
			{
				if(MessageBox.Show("", message, MessageBoxButtons.YesNo)==DialogResult.Yes)
				{
					if(!MainWindow.SaveAssay(assay))
						return;
				}
			}
			this.project.RemoveAssay(assay);
		}

		public void SaveAssays()
		{
			string assayPath;
			ArrayList aa=this.project.AssayList;
			// The local aa hides the event field of the same name inside this method. For each
			// assay whose own save fails, a false result from SaveAssayAs is taken as a name clash
			// and the dialog reopens, while cancelling moves on to the next assay.
			for(int i=0; i<aa.Count;i++)
			{
				CAssay assay=(CAssay) aa[i];
				if(!assay.SaveAssay())
				{
					SaveFileDialog sd=new SaveFileDialog();
					sd.InitialDirectory = "C:\\" ;
					sd.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*" ;
					sd.FilterIndex = 1;
					sd.Title = "Save Assay As";
					bool unique=false;
					do
					{
						unique=true;
						if(sd.ShowDialog() == DialogResult.OK)
						{
							assayPath=sd.FileName;
							unique=assay.SaveAssayAs(assayPath);
							if(!unique)
							{
								MessageBox.Show("Assay with that name already exist");
							}
						}
					}while(unique==false);
				}
			}
		}

		public bool SaveProject()
		{
			ArrayList aa=this.project.AssayList;
			for(int i=0; i<aa.Count;i++)
			{
				CAssay assay=(CAssay) aa[i];
				if(assay.AssayEdited)
				{
					// Cancel, or Yes followed by a failed save, returns false at once and leaves
					// later assays unasked. With three assays and only the first edited, No skips
					// that one and the loop goes on.
					DialogResult dr= MessageBox.Show(this, "Do you want to save " + assay.AssayName + " before closing?", "Unsaved data", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
					if(dr==DialogResult.Cancel)
						return false;
					else if(dr==DialogResult.Yes)
					{
						if(!MainWindow.SaveAssay(assay))
							return false;
					}
				}
			}
			return true;
		}

		private void OnProjectWindowEntered(Object sender, EventArgs e)
		{
			// Raised only when a handler exists; the project, not this form, is passed as sender.
			if(aa!=null)
				this.aa(this.ProjectObject, new EventArgs());
		}
		public FrameworkAssayDesign.CProject ProjectObject
		{
			get
			{
				return project;
			}
		}
	}
}
