/*
 * Runs the program and handles the menu and label clicks of the main MDI form. Most handlers get
 * the active assay window, the active assay or the active project window from
 * SingletonEventManager, then pass the request on to AssayWindow, ProjectWindow, CAssay or
 * CProject. Each handler runs inside a try block that either shows the exception message or
 * ignores the exception. Saving first writes to the known path and falls back to a save dialog,
 * which repeats until a save succeeds or the user cancels. Edit commands act on the last focused
 * control that the event manager recorded.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Telvonix.SequenceFramework.Analysis;
using FrameworkAssayDesign;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.Gui.Controls;
using Region = Telvonix.SequenceFramework.Analysis.Region;

namespace GUIAssayDesign
{	
	public partial class MainWindow : Form
	{
		#region Constructor and System created
		#region Class Constructor
		/// <summary>
		/// Windows Forms dialogs and the clipboard need a single-threaded apartment, so the entry
		/// point is marked STAThread.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Without a command-line argument the form gets an empty string rather than null.
			string openArgument = "";
			if (args.Length > 0)
			{
				openArgument = args[0];
			}
			// Only an exception with exactly the disposed-MainWindow message leads to
			// Application.Exit. Any other exception is ignored, and Main then returns, which ends
			// the process.
			try
			{
				Application.Run(new MainWindow(openArgument));
			}
			catch(Exception b)
			{
				string errorText = "Cannot access a disposed object named \"MainWindow\"";
				if(b.Message == errorText)
					Application.Exit();
			}
		}
		#endregion Class Constructor
		#endregion Constructor and System created

		#region Event Handler
		/// <summary>
		/// Any failure while creating the assay is ignored, so the click then has no visible
		/// effect.
		/// </summary>
		private void mnNewAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.NewAssay();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates an assay in the freeAssays project window, gives it the default application type
		/// and shows it maximized. The size is set before maximizing and is used when the window is
		/// restored: with a 1200x800 client area and a 250-pixel panel1, the window is 940x790. The
		/// report item is disabled because a new assay has no combination results.
		/// </summary>
		private void NewAssay() 
		{
			CAssay assayObj = freeAssays.AddNewAssay();
			assayObj.ApplicationType = defaultAssayType;
			AssayWindow activeAssayWin = new AssayWindow(assayObj, freeAssays);
			activeAssayWin.MdiParent = this;
			activeAssayWin.Size = new System.Drawing.Size(ClientSize.Width - panel1.Width - 10, ClientSize.Height -10);
			activeAssayWin.WindowState = FormWindowState.Maximized;
			activeAssayWin.RefreshAssayBackground();
			activeAssayWin.Show();
			this.AssayEnabled = true;
			this.mnViewReport.Enabled = false;
		}

		/// <summary>
		/// Opens an empty, unsaved project in its own MDI child window and enables the project menu
		/// items.
		/// </summary>
		private void mnNewProject_Click(object sender, System.EventArgs e)
		{
			try
			{
				CProject newProjectObj = new CProject();
				ProjectWindow newProjWin = new ProjectWindow(newProjectObj);	
				newProjWin.MdiParent = this;
				newProjWin.Show();
				this.ProjectEnabled = true;
                
			}
			catch
			{
			}
		}

		private void mnOpenAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				// SaveOpenXMLPopup is given an OpenFileDialog here even though the variable is
				// named saveFileDialog. An empty returned path means no file was chosen.
				OpenFileDialog saveFileDialog = new OpenFileDialog();
				string filePath = this.SaveOpenXMLPopup(saveFileDialog, "Open assay");
				
				if(filePath != "")
					this.OpenAssay(filePath);   
			}
			catch(Exception c)
			{
				MessageBox.Show(c.Message, POPUPCAPTION);
			}
		}

		/// <summary>
		/// Loads the assay into freeAssays. If loading fails, a message is shown and assayObj stays
		/// null, so no window is created.
		/// </summary>
		private void OpenAssay(string filePath) 
		{
			CAssay assayObj = null;
			try
			{
				assayObj = (CAssay) freeAssays.AddExistingAssay(filePath);
			}
			catch(Exception c)
			{
				MessageBox.Show("Could not open the specified assay due to the following reason:\n" + c.Message, POPUPCAPTION);
			}
			
			if (assayObj != null)
			{
				AssayWindow activeAssayWin = new AssayWindow(assayObj, freeAssays);
				activeAssayWin.MdiParent = this;
				// Passing the loaded assay with null event args makes the new window show the
				// assay's current primer set before it appears.
				activeAssayWin.OnSelectedPrimerSetChanged(assayObj, null);
				activeAssayWin.Show();
				this.AssayEnabled = true;

				// The report item is enabled only when combination results exist. A null or empty
				// result list leaves the item as it was.
				if(assayObj.Results.CombinationResults != null && assayObj.Results.CombinationResults.Count > 0)
				{
					mnViewReport.Enabled = true;
				}

				// The sequence editor must be told the stored target region, or it would not
				// highlight it after loading.
				activeAssayWin.SequenceEditTextBox.TargetRegion = assayObj.Sequence.TargetRegion;

				plPCRandSeqPrimersList.RedrawList();
				// Check if there is a final primer set
				plPCRandSeqPrimersList.RedrawFinal(activeAssay.Results.FinalPrimerSet);
			}
		}

		private void mnOpenProject_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog saveFileDialog = new OpenFileDialog();
				// The file path is checked against open projects so that one project file is never
				// shown in two windows.
				string filePath = this.SaveOpenXMLPopup(saveFileDialog, "Open project");

				if(filePath != "")
				{
					if (UniqueProjectPath(filePath))
					{
						CProject project = new CProject(filePath);
						ProjectWindow newProjWin = new ProjectWindow(project);
						newProjWin.MdiParent = this;
						newProjWin.Show();
						this.ProjectEnabled = true;
					} 
					else 
					{
						MessageBox.Show("Project \"" + filePath +"\" already open!" , POPUPCAPTION);
					}
				}			
			}
			catch
			{
			}
		}

		/// <summary>
		/// FlushInfoToAssay writes the form fields into the assay and returns their errors as text.
		/// An empty string means the assay may be saved.
		/// </summary>
		private void mnSaveAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					string str = FlushInfoToAssay();
					if(str != string.Empty)
					{
						MessageBox.Show(this,"Before saving the assay, resolve the following errors:\n" + str, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						// Both save items are disabled while the save runs so the user cannot
						// start a second save. They are enabled again on the normal path and in
						// the catch block.
						mnSaveAssay.Enabled = false;
						mnSaveAssayAs.Enabled = false;
						bool save = SaveAssay(activeAssay);
						if(save)
						{
							// After a successful save, the assay name and the window title take
							// the name derived from the saved path.
							activeAssayWindow.AssayObject.AssayName = activeAssayWindow.AssayObject.PathToName();
							this.Text = "Assay Design - " + activeAssayWindow.AssayObject.PathToName();
						}
						mnSaveAssay.Enabled = true;
						mnSaveAssayAs.Enabled = true;
					}
				}
			}
			catch
			{
				mnSaveAssay.Enabled = true;
				mnSaveAssayAs.Enabled = true;
			}
		}

		private void mnSaveAssayAs_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this.activeAssayWindow != null) 
				{

					// Uses the same validation as Save, but SaveAssayAs always opens the dialog
					// instead of trying the stored path first.
					string str = FlushInfoToAssay();
					if(str != string.Empty)
					{
						MessageBox.Show(this,"Before saving the assay, resolve the following errors:\n" + str, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						mnSaveAssay.Enabled = false;
						mnSaveAssayAs.Enabled = false;
						// The title and name follow the path only when the assay was saved.
						if(SaveAssayAs(activeAssay))
						{
							activeAssayWindow.AssayObject.AssayName = activeAssayWindow.AssayObject.PathToName();
							this.Text = "Assay Design - " + activeAssayWindow.AssayObject.PathToName();
						}
						mnSaveAssay.Enabled = true;
						mnSaveAssayAs.Enabled = true;
					}
				}
			}
			catch
			{
				// The save items are enabled again after any failure so the menu is never left
				// disabled.
				mnSaveAssay.Enabled = true;
				mnSaveAssayAs.Enabled = true;
			}
		}

		/// <summary> Saves assay to the assay path. If this file is not found, activate save dialog. </summary>
		public static bool SaveAssay(CAssay assayObj) 
		{
			// Returns true when the direct save works. Returns the result of SaveAssayAs when it
			// does not. Returns false when no final primer set is chosen or when access is denied.
			// Any other exception goes back to the caller.
			try
			{
				// if there is results from combinations then one final primer has to be set before save or save as
				if(assayObj.Results.CombinationResults.Count > 0 && assayObj.Results.FinalPrimerSet == null)
				{
					MessageBox.Show("Please set one of the primer sets to final before saving", "Assay Design Save Problem");
					return false;
				}
				if(!assayObj.SaveAssay()) //if the path is null or and error occur in save the save as is activated :)
				{
					// The method is static and has no form of its own, so it sets the cursor on
					// the main window through the event manager.
					SingletonEventManager.Instance.MainWindowInstance.Cursor = System.Windows.Forms.Cursors.WaitCursor;
					bool saveAs = SaveAssayAs(assayObj);
					SingletonEventManager.Instance.MainWindowInstance.Cursor = System.Windows.Forms.Cursors.Default;
					return saveAs;
				}
			}
			catch ( UnauthorizedAccessException e )
			{
				// The cursor is reset here in case the exception came while the wait cursor was
				// showing.
				SingletonEventManager.Instance.MainWindowInstance.Cursor = System.Windows.Forms.Cursors.Default;
				MessageBox.Show( e.Message, "Couldn't Save Assay", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return false;
			}
		
			return true;
		}

		/// <summary>
		/// Shows a save dialog again and again until the assay is written or the user cancels. It
		/// returns true only after a successful write.
		/// </summary>
		public static bool SaveAssayAs(CAssay assayObj) 
		{
			bool saved;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.Title = "Save Assay As";
			do 
			{
				// if there is results from combinations then one final primer has to be set before save or save as
				if(assayObj.Results.CombinationResults.Count > 0 && assayObj.Results.FinalPrimerSet == null)
				{
					MessageBox.Show("Please set one of the primer sets to final before saving", "Assay Design Save Problem");
					return false;
				}				
				// saved starts each pass as true, so only a failed SaveAssayAs call makes the loop
				// show the dialog again.
				saved = true;
				// The dialog opens with the assay's name as the suggested file name.
				saveFileDialog.FileName = assayObj.AssayName;
				DialogResult dialogResult = saveFileDialog.ShowDialog();
				if(dialogResult == DialogResult.OK) 
				{
					// Set the wait cursor
					SingletonEventManager.Instance.MainWindowInstance.Cursor = System.Windows.Forms.Cursors.WaitCursor;
					
					string assayPath = saveFileDialog.FileName;
					// A false result is reported as an existing assay with that name. The loop
					// then asks for another path.
					saved = assayObj.SaveAssayAs(assayPath);

					// Set the default cursor
					SingletonEventManager.Instance.MainWindowInstance.Cursor = System.Windows.Forms.Cursors.Default;
					if(!saved)
					{
						MessageBox.Show("Assay with that name already exist", POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				} 
				else if(dialogResult == DialogResult.Cancel) 
				{
					// Cancel stops the loop and returns false, so the callers leave the name and
					// title unchanged.
					return false;
				}
			} while(!saved);
			return true;
		}
		

		private void mnSaveProject_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				// freeAssays holds assays that belong to no project, so it is never saved as a
				// project.
				if(activeProjectWin != null && activeProjectWin != freeAssays)
				{
					SaveProject(activeProjectWin);
				}
			}
			catch(Exception c)
			{
				MessageBox.Show(c.Message, POPUPCAPTION);
			}
		}

		private void mnSaveProjectAs_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				CProject activeProject = activeProjectWin.ProjectObject;
				// Both save commands ignore the freeAssays window.
				if(activeProjectWin != null && activeProjectWin != freeAssays)
				{
					activeProjectWin.SaveAssays(); // The Assays have to be saved first, because the lastly opened Assay doesn't exist in the project
					SaveProjectAs(activeProject);
				}
			}
			catch(Exception c)
			{
				MessageBox.Show(c.Message, POPUPCAPTION);
			}
		}

		private void SaveProject(ProjectWindow activeProjectWin)
		{	
			activeProjectWin.SaveAssays(); // The Assays have to be saved first, because the lastly opened Assay doesn't exist in the project
			CProject activeProject = activeProjectWin.ProjectObject;
			// SaveProject returns false when the project has no file yet, and SaveProjectAs then
			// asks for one.
			if(activeProject.SaveProject()== false) 
			{
				// The Project hasn't been saved before, use SaveProjectAs solution instead.
				SaveProjectAs(activeProject);
			}
		}

		/// <summary>
		/// Shows the save dialog until the chosen path is not used by another open project. If the
		/// user cancels, saved stays true, the loop ends and nothing is written.
		/// </summary>
		private void SaveProjectAs(CProject projectObj)
		{
			bool saved;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.InitialDirectory = "C:\\" ;
			saveFileDialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*" ;
			saveFileDialog.FilterIndex = 1 ;
			saveFileDialog.Title = "Save project as";
			
			do 
			{
				saved = true;
				saveFileDialog.FileName = projectObj.ProjectName;
				if (saveFileDialog.ShowDialog() == DialogResult.OK) 
				{
					string projectPath = saveFileDialog.FileName;
					// The same uniqueness rule as when opening a project keeps two windows from
					// sharing one file.
					if(UniqueProjectPath(projectPath))
					{
						projectObj.SaveProjectAs(projectPath);
					} 
					else 
					{
						MessageBox.Show("Project with that name already exist", POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
						saved = false;
					}
				}
			} while(!saved);
		}

		private void mnCloseAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				// AssayList runs after the window closes so the assay list reflects the removal.
				if(activeAssayWindow != null)
				{
					activeAssayWindow.Close();
					AssayList();
				}
			}
			catch
			{
			}
		}

		private void mnCloseProject_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				CProject activeProject = activeProjectWin.ProjectObject;
				if(activeProjectWin != null && activeProjectWin != freeAssays)
				{
					String popupQuestion = "Do you want to save your project before closing?";
					// The user is asked about saving only when the project has unsaved edits. The
					// window closes whatever the answer is.
					if (activeProject.ProjectEdited && MessageBox.Show(popupQuestion, POPUPCAPTION, MessageBoxButtons.YesNo) == DialogResult.Yes) 
					{
						SaveProject(activeProjectWin);
					}
					activeProjectWin.Close();
				}
			}
			catch(Exception c)
			{
				MessageBox.Show(c.Message, POPUPCAPTION);
			}
			
		}

		private void mnAddNewAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				if(activeProjectWin != null && activeProjectWin != freeAssays)
				{
					// New assays can be added only to a real project, never to the freeAssays
					// window.
					activeProjectWin.AddNewAssay();
				}
			}
			catch
			{
			}
		}

		private void mnAddExistingAssay_Click(object sender, System.EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				OpenFileDialog openFileDialog = new OpenFileDialog();
				// An empty path means the dialog was cancelled, and nothing is added.
				string filePath = this.SaveOpenXMLPopup(openFileDialog, "Open file");
				if(filePath != "")
					activeProjectWin.AddExistingAssay(filePath);
			}
			catch
			{
			}
		}

		private void mnRemoveAssay_Click(object sender, EventArgs e)
		{
			try
			{
				ProjectWindow activeProjectWin = SingletonEventManager.Instance.ActiveProjectWindow;
				// The current assay is removed only from a real project, and only when an assay is
				// active.
				if(activeProjectWin != null && activeProjectWin != freeAssays && this.activeAssay != null)
				{
					activeProjectWin.RemoveAssay(this.activeAssay);
				}
			}
			catch
			{
			}
		}

		private void mnRunComplete_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The report item is disabled before the design starts, because the results it
				// would show are about to be replaced.
				mnViewReport.Enabled = false;
				if(activeAssayWindow != null)
				{
					activeAssayWindow.StartCompleteDesign(true);
				}
			}
			catch
			{
			}
		}

		private void mnStopAnalysis_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					this.activeAssayWindow.OnStopClick(sender, e);
				}
				// The default settings item is enabled again even when no assay window is active.
				mnDefaultSettings.Enabled = true;
			}
			catch
			{
			}
		}

		private void mnViewReport_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The report is opened only when the active window's assay has results and an
				// active assay is set.
				if(this.activeAssayWindow.AssayObject.Results != null && this.activeAssay != null)
				{
					Report report = new Report(this.activeAssay);
					report.Show();
				}
			}
			catch
			{
			}
		}

		private void mnSetReversePCRRegion_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					// SetRegions takes the region kind as a string key: "reverse", "forward" or
					// "target". Hiding the primer region state and setting PCRRegionsChecked then
					// makes the new regions visible.
					activeAssayWindow.SetRegions("reverse");	
					activeAssayWindow.PrimerView.PrimerRegionState = PrimerRegionState.Hidden;
					this.activeAssay.PCRRegionsChecked = true;
				}
			}
			catch
			{
			}
		}

		private void mnSetForwardPCRRegion_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					activeAssayWindow.SetRegions("forward");
					activeAssayWindow.PrimerView.PrimerRegionState = PrimerRegionState.Hidden;
					this.activeAssay.PCRRegionsChecked = true;				
				}
			}
			catch
			{
			}
		}

		private void mnClearPCRRegions_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A region from 0 to 0 counts as cleared. Both PCR primer regions are reset
				// together.
				this.activeAssay.Sequence.ForwardPCRPrimerRegion = new Region(0, 0);
				this.activeAssay.Sequence.ReversePCRPrimerRegion = new Region(0, 0);
			}
			catch
			{
			}
		}

		private void mnSetTargetRegion_Click(object sender, System.EventArgs e)
		{
			if (this.activeAssayWindow != null) 
			{
				try 
				{
					String popupMessage = "Assay results will be lost if region is changed  \nDo you want to proceed?";
					// ClearAnalysisResults shows the warning. The target region changes only when
					// it returns true. The results of the active primers are then removed and the
					// active primer set is analyzed again against the new region.
					if ( this.activeAssayWindow.ClearAnalysisResults( popupMessage ) ) 
					{
						activeAssayWindow.SetRegions("target");
						
						this.activeAssay.RemoveAnalysisResultFromActivePrimers(false); 
						this.activeAssay.ReAnalyzeActivePrimerSet( ); // Reanalyze the activePrimerSet 
					}
				} 
				catch(NorlaroException ex) 
				{
					MessageBox.Show(this, "Could not set target region.\n" + ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

			}
		}

		private void mnSetupBatch_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog batchFolderBrowser = new FolderBrowserDialog();
			// The folder browser opens at the last chosen batch folder, or at My Documents the
			// first time. The stored folder changes only on OK.
			if(this.BatchDirectory != null)
			{
				batchFolderBrowser.SelectedPath = this.BatchDirectory;
			} 
			else 
			{
				batchFolderBrowser.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}

			batchFolderBrowser.ShowNewFolderButton = true;
			batchFolderBrowser.Description = "Batch Assay Design Results Folder";
			if (batchFolderBrowser.ShowDialog() == DialogResult.OK) 
			{
				this.BatchDirectory = batchFolderBrowser.SelectedPath;
			}
		}

		private void mnClearTargetRegion_Click(object sender, System.EventArgs e)
		{
			try
			{		
				String popupMessage = "Primers and assay results will be lost if region is changed  \nDo you want to proceed?";
				// Works like setting the target region, except that the target is reset to the
				// empty region 0 to 0.
				if ( this.activeAssayWindow.ClearAnalysisResults( popupMessage ) ) 
				{
					this.activeAssay.Sequence.TargetRegion = new Region(0, 0);
					
					this.activeAssay.RemoveAnalysisResultFromActivePrimers(false); 
					this.activeAssay.ReAnalyzeActivePrimerSet( ); // Reanalyze the activePrimerSet 
				}
			}
			catch
			{
			}
		}		
		
		private void mnSetSequencingPrimer_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					this.activeAssayWindow.SetSequencingPrimer();
				}
			}
			catch(NorlaroException b)
			{
				MessageBox.Show(this, b.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}	

		/// <summary>
		/// The true argument asks for a biotinylated PCR primer. The handler below passes false for
		/// a primer without biotin.
		/// </summary>
		private void mnBiotinPCRPrimer_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					this.activeAssayWindow.SetPCRPrimer(true);
				}
				
			}
			catch(NorlaroException b)
			{
				MessageBox.Show(this, b.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void mnNoBiotinPCRPrimer_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					this.activeAssayWindow.SetPCRPrimer(false);
				}
				
			}
			catch(NorlaroException b)
			{
				MessageBox.Show(this, b.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

		}

		private void mnAlignPosition_Click(object sender, EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{					
					// The position passed is the absolute sequence position: the selection start
					// inside the view plus the view's offset. With an offset of 100 and a
					// selection start of 25, it is 125.
					AlignPosition alignForm = new AlignPosition(activeAssay, activeAssayWindow.PrimerView.SelectionStart + activeAssayWindow.PrimerView.SequenceOffset);					
					alignForm.ShowDialog();					
				}
			}
			catch
			{
			}
	
		}

		#region Assay Menu Toggles
		/// <summary>
		/// Each toggle sets the assay flag to the opposite of the menu item's current check mark.
		/// The check mark itself is not changed here.
		/// </summary>
		private void mnFreeEnergy_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(mnFreeEnergy.Checked)
				{
					this.activeAssay.GibbsGraphChecked = false;
				}
				else
				{
					this.activeAssay.GibbsGraphChecked = true;
				}
			}
			catch
			{
			}
		}

		private void mnMeltingTemp_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(mnMeltingTemp.Checked)
				{
					this.activeAssay.MeltTempGraphChecked = false;
				}
				else
				{
					this.activeAssay.MeltTempGraphChecked = true;
				}
			}
			catch
			{
			}
		}

		private void mnViewRegions_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(mnViewRegions.Checked)
				{
					this.activeAssay.PCRRegionsChecked = false;
				}
				else 
				{
					this.activeAssay.PCRRegionsChecked = true;
				}
			}
			catch
			{
			}
		}
		#endregion Assay Menu Toggles

		private void mnZoomIn_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					Font currentFont = activeAssayWindow.PrimerView.Font;
					// The size grows by one point per click while it is below 18 points. With
					// whole-point sizes it stops at 18, for example 17 becomes 18. The new Font
					// uses the regular style.
					if(currentFont.SizeInPoints < 18)
					{
						float newSize = currentFont.SizeInPoints + 1.0f;
						activeAssayWindow.PrimerView.Font = new Font(currentFont.FontFamily , newSize);
						activeAssayWindow.PrimerView.Refresh();
					}
				}
			}
			catch
			{
			}
		}

		private void mnZoomOut_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
				{
					Font currentFont = activeAssayWindow.PrimerView.Font;
					// The size shrinks by one point per click while it is above 6 points. With
					// whole-point sizes it stops at 6.
					if(currentFont.SizeInPoints > 6 )
					{
						float newSize = currentFont.SizeInPoints - 1.0f;
						activeAssayWindow.PrimerView.Font = new Font(currentFont.FontFamily , newSize);
						activeAssayWindow.PrimerView.Refresh();
					}
				}
			}
			catch
			{
			}
		}
		#endregion Event Handler

		#region View Handlers

		/// <summary>
		/// Enables or disables the primer and polymorphism fields from the active assay's state. An
		/// empty template sequence disables the primer boxes and resets the arrow images to the
		/// first image-list entries.
		/// </summary>
		private void SetEnabledTextFields()
		{
			if( activeAssay.Sequence.TemplateSequence.Length > 0 ) 
			{
				CompleteForwardPCRPrimerTextBox.Enabled = true;
				CompleteReversePCRPrimerTextBox.Enabled = true;

				// The sequencing-primer box is read-only when the biotinylated primer is the
				// sequencing primer.
				if(activeAssay.BiotinylatedPrimer == PrimerType.SequencingPrimer)
					CompleteSequencePrimerTextBox.Enabled = false;
				else
					CompleteSequencePrimerTextBox.Enabled = true;
				// The polymorphism fields are locked while an analysis runs. When unlocked, the
				// save-to-list and remove labels are also made visible.
				if(activeAssay.Analyzing)
				{
					this.tbPolyName.Enabled = false;
					this.tbPosition.Enabled = false;
					this.tbVariation.Enabled = false;
					this.cbAlleles.Enabled = false;
					this.lblTarget.Enabled = false;
					this.lblSaveToList.Enabled = false;
					this.lblRemove.Enabled = false;
				}
				else
				{
					this.tbPolyName.Enabled = true;
					this.tbPosition.Enabled = true;
					this.tbVariation.Enabled = true;
					this.cbAlleles.Enabled = true;
					this.lblTarget.Enabled = true;
					this.lblSaveToList.Visible = this.lblSaveToList.Enabled = true;
					this.lblRemove.Visible = this.lblRemove.Enabled = true;
				}

			} 
			else
			{
				CompleteForwardPCRPrimerTextBox.Enabled = false;
				CompleteReversePCRPrimerTextBox.Enabled = false;
				CompleteSequencePrimerTextBox.Enabled = false;
				PolyNameTextBox.Enabled = false;

				pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];
				pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];
				pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[2];
			}
		}

		private void lblSave_Click(object sender, EventArgs e)
		{
			try
			{
				if(activeAssay.ActivePrimerSet != null)
				{
					// Adds the active primer set to the result list using the chosen sort order
					// and the unique-sequencing-primer option. A non-negative answer is the index
					// of an identical set already in the list, which is scrolled into view and
					// shown 1-based, so index 2 appears as "#3".
					int answer = activeAssay.AddActivePrimerSetToList(ConvertSortOrder(cboSortOrder.SelectedItem.ToString()), cbUniqueSeqPrimer.Checked);
					if(answer >= 0)
					{
						plPCRandSeqPrimersList.EnsureVisible((PrimerSet)activeAssay.Results.CombinationResults[answer]);
						MessageBox.Show("The new primer set already exists in result list as #" + (answer+1), POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					else 
					{
						try
						{	
							plPCRandSeqPrimersList.EnsureVisible((PrimerSet)activeAssay.Results.CombinationResults[1 - answer]);
						}
						catch
						{}
					}
				}
			}
			catch
			{
			}
		}

		private void lblNew_Click(object sender, EventArgs e)
		{
			try
			{
				// The active primer set is cleared only when the primer fields are editable. The
				// biotin choice and both primer directions are still reset.
				if(this.tbCompleteForwardPCRPrimer.Enabled)
				{
					activeAssay.SetActivePrimerSet(null);
				}

				this.activeAssay.BiotinylatedPrimer = PrimerType.None;
				this.activeAssay.SequencingPrimerDesign.GenerateForwardPrimers = true;
				this.activeAssay.SequencingPrimerDesign.GenerateReversePrimers = true;

				this.reverseSeqPCRPrimer = false;
				// The fields are refreshed after the reset so that their enabled state matches
				// PrimerType.None.
				this.SetEnabledTextFields();
			}
			catch(Exception)
			{
			}

		}
		private void lblBio_Click(object sender, EventArgs e)
		{
			try
			{
				// The selection popup is offered only when no sequencing primer is active and the
				// primer fields are editable. It opens 48 pixels left of and 5 pixels below the
				// mouse.
				if(this.activeAssay.ActiveSequencingPrimer == null && this.tbCompleteForwardPCRPrimer.Enabled)
				{
					this.primerSetSelection = new PrimerSetSelection();
					this.primerSetSelection.Left = MousePosition.X - 48;
					this.primerSetSelection.Top = MousePosition.Y + 5;

					DialogResult answer = this.primerSetSelection.ShowDialog(this.lblNew);
					// The dialog result decides the biotinylated primer: Ignore gives None, No
					// gives ForwardPCRPrimer with the reverse flag set, and OK gives
					// ReversePCRPrimer. Yes leaves everything as it was.
					switch(answer)
					{
						case DialogResult.Ignore: // Sequencing Primer
							this.activeAssay.BiotinylatedPrimer = PrimerType.None;
							this.reverseSeqPCRPrimer = false;
							this.SetEnabledTextFields();
							break;
						case DialogResult.No: // Reverse PCR/Sequencing Primer
							this.activeAssay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
							this.reverseSeqPCRPrimer = true;
							this.SetEnabledTextFields();
							break;
						case DialogResult.OK: // PCR Primer
							this.activeAssay.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
							this.reverseSeqPCRPrimer = false;
							this.SetEnabledTextFields();
							break;
						case DialogResult.Yes:
							// Do nothing
							break;	
					}
					// The score label's background is reset after any answer, including Yes.
					this.lblCompleteScore.BackColor = Color.Transparent;
				}

			}
			catch
			{
			}
		}

		private void mnShowHelp_Click(object sender, EventArgs e)
		{
			try
			{
				ShowHelp();
			}
			catch
			{
			}
		}

		private void mnShowAbout_Click(object sender, EventArgs e)
		{
			try
			{
				aboutWindow = new About();
				aboutWindow.ShowDialog();
			}
			catch
			{
			}
		}
		
		private void mnSettings_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The settings edit the project of the freeAssays window. The dialog is modal, so
				// Activate runs only after it closes.
				AssaySettings settingsWin = new AssaySettings(this.freeAssays.ProjectObject,false,true);
				settingsWin.ShowDialog();
				settingsWin.Activate();
			}
			catch
			{
			}
		}

		private void mnCut_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Cut acts on the control that last had focus, because the menu click moves focus
				// away from it. Other control types are ignored.
				Object focusedObject = SingletonEventManager.Instance.LastFocusedObject;
				if(focusedObject is TextBox)
				{
					((TextBox)focusedObject).Cut();
				}
				else if(focusedObject is ExtendedRichTextBox)
				{
					((ExtendedRichTextBox)focusedObject).Cut();
				}

			}
			catch
			{
			}
		}

		private void mnCopy_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Unlike Cut and Paste, Copy also works on the primer view.
				Object focusedObject = SingletonEventManager.Instance.LastFocusedObject;
				if(focusedObject is TextBox)
				{
					((TextBox)focusedObject).Copy();
				}
				else if(focusedObject is ExtendedRichTextBox)
				{
					((ExtendedRichTextBox)focusedObject).Copy();
				}
				else if(focusedObject is PrimerViewControl)
				{
					((PrimerViewControl)focusedObject).Copy();
				}
			}
			catch
			{
			}
		}

		private void mnPaste_Click(object sender, System.EventArgs e)
		{
			try
			{
				Object focusedObject = SingletonEventManager.Instance.LastFocusedObject;
				if(focusedObject is TextBox)
				{
					// Text pasted into the three complete-primer boxes goes to pastePrimers, which
					// prepares it for the box it is pasted into. Every other text box uses the
					// normal paste.
					if(((TextBox)focusedObject).Name == "tbCompleteForwardPCRPrimer" ||
						((TextBox)focusedObject).Name == "tbCompleteReversePCRPrimer" ||
						((TextBox)focusedObject).Name == "tbCompleteSequencePrimer")
					{
						IDataObject iData = Clipboard.GetDataObject();
						String data = (String)(iData.GetData(DataFormats.Text));

						// Pass the data from the clipboard to the functions preparing if for the primer portion to which is pasted
						// Test is needed for empty string in data
						if(data != "")
						{
							this.pastePrimers(data, focusedObject);
						}
					}
					else
					{
						((TextBox)focusedObject).Paste();
					}
				}
				else if(focusedObject is ExtendedRichTextBox)
				{
					((ExtendedRichTextBox)focusedObject).Paste();
				}
			}
			catch
			{
			}
		}
		#endregion View Handlers
	}
}
