using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.Gui.Controls;
using FrameworkAssayDesign;

namespace GUIAssayDesign
{
	/// <summary>
	/// The main window of the application
	/// </summary>
	public partial class MainWindow : System.Windows.Forms.Form
	{
 		#region Private Methods

		#region Events

		/// <summary>
		/// Fired when the active reverse PCR primer changes
		/// </summary>
		/// <param name="assay">The parent assay</param>
		/// <param name="e">Associated arguments</param>
        private void OnActiveRevPCRPrimerChanged (CAssay assay, EventArgs e)
        {
			try
			{
				if (null != assay.ActiveRevPCRPrimer)
				{
					tbCompleteReversePCRPrimer.Enabled = true;
					tbCompleteReversePCRPrimer.Text = assay.ActiveRevPCRPrimer.Representation;
					manualRevPCRPrimer = false;
				}
				else
				{
					tbCompleteReversePCRPrimer.Text = "";
					manualRevPCRPrimer = true;
				}

				lblReversePCRPrimerId.Text = "";

				//Update text controls
				SetEnabledTextFields();
			}
			catch
			{
			}
        }
			
		
		/// <summary>
		/// Responds to the fact that a new sequencing primer has been selected; either a custom one or a generated one.
		/// </summary>
		/// <param name="assay">The parent assay</param>
		/// <param name="e">Associated arguments</param>
        private void OnActiveSequencingPrimerChanged(CAssay assay, EventArgs e) 
        {
			try
			{
				if(null != assay.ActiveSequencingPrimer)
				{
					tbCompleteSequencePrimer.Enabled = true;
					tbCompleteSequencePrimer.Text = assay.ActiveSequencingPrimer.Representation;
					manualSeqPrimer = false;
				}
				else
				{
					tbCompleteSequencePrimer.Text = "";
					manualSeqPrimer = true;
				}

				lblSequencePrimerId.Text = "";

				//Update text controls
				SetEnabledTextFields();
			}
			catch
			{
			}
        }
		
		/// <summary>
		/// Fired when the active assay window changes
		/// </summary>
		/// <param name="assayWindow">The new active window</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnAssayWindowActivated(AssayWindow assayWindow, EventArgs e)
		{
			// Nothing changes when the same window is activated again, which keeps its handlers
			// from being attached twice.
			if(activeAssayWindow != assayWindow)
			{
				if (activeAssayWindow != null)
				{
					// The assay is read before activeAssayWindow is replaced, so
					// GenerateSeqPrimersChanged is removed from the outgoing window's assay and
					// not from the incoming one.
					CAssay assay = activeAssayWindow.AssayObject;

					activeAssayWindow.VisibleRegionChanged -= new EventHandler(OnVisibleRegionChanged);
					activeAssayWindow.PolymorphismSelected -= new PrimerViewControl.PolymorphismClickDelegate(OnPolymorphismSelected);
					activeAssayWindow.PrimerViewGotFocus -=new EventHandler(OnPrimerViewGotFocus);
					activeAssayWindow.PrimerViewLostFocus -=new EventHandler(OnPrimerViewLostFocus);
					activeAssayWindow.SetPrimerViewOptionsChanged -= new EventHandler(OnSetPrimerViewOptionsChanged);
					activeAssayWindow.SetTextEditOptionsChanged -= new EventHandler(OnSetTextEditOptionsChanged);
					// Every handler attached below must have a matching removal here, or switching
					// windows would leave the old window still calling into this form.
					assay.SequencingPrimerDesign.GenerateSeqPrimersChanged -= new GenerateEventHandler(OnGenerateSeqPrimersChanged);
				}

				activeAssayWindow = assayWindow;

				if (assayWindow != null)
				{
					CAssay assay = assayWindow.AssayObject;

					// A new assay has no path, so its name is shown instead
					if (activeAssayWindow.AssayObject.Path == null)
					{
						this.Text = "Assay Design - " + assayWindow.AssayObject.AssayName;					
					}
					else
					{
						this.Text = "Assay Design - " + assayWindow.AssayObject.PathToName();
					}

					mnCloseAssay.Enabled = true;
					mnSaveAssay.Enabled = true;
					mnSaveAssayAs.Enabled = true;

					activeAssayWindow.VisibleRegionChanged += new EventHandler(OnVisibleRegionChanged);
					activeAssayWindow.PolymorphismSelected += new PrimerViewControl.PolymorphismClickDelegate(OnPolymorphismSelected);
					activeAssayWindow.PrimerViewGotFocus +=new EventHandler(OnPrimerViewGotFocus);
					activeAssayWindow.PrimerViewLostFocus +=new EventHandler(OnPrimerViewLostFocus);
					activeAssayWindow.SetPrimerViewOptionsChanged += new EventHandler(OnSetPrimerViewOptionsChanged);
					activeAssayWindow.SetTextEditOptionsChanged +=new EventHandler(OnSetTextEditOptionsChanged);
					assay.SequencingPrimerDesign.GenerateSeqPrimersChanged += new GenerateEventHandler(OnGenerateSeqPrimersChanged);
				}
				else
				{
					this.Text = "Assay Design ";
					mnCloseAssay.Enabled = false;
					mnSaveAssay.Enabled = false;
					mnSaveAssayAs.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Fired when the offset of the analysis changes
		/// </summary>
		/// <param name="a">The Assay</param>
		/// <param name="e">Arguments associated with the event</param>
		private void OnAlignOffsetChanged(CAssay a, EventArgs e)
		{
			// selectedPolymorphismIndex is 1-based, so the list entry is one before it; the shown
			// position is also 1-based and shifted by the alignment offset. Example: Position 9
			// with AlignOffset "-3" shows 9 + 1 - 3 = 7. AlignOffset is parsed as a base-10
			// integer string.
			CPolymorphism cp = (CPolymorphism)currentPolymorphisms[selectedPolymorphismIndex-1];
			int pos = cp.Position + 1 + Convert.ToInt32(activeAssay.AlignOffset,10);
			tbPosition.Text = pos.ToString();
		}

		/// <summary>
		/// Fired when the active assay changes the name of the active primer set.
		/// </summary>
		/// <param name="a">The Assay</param>
		/// <param name="e">Arguments associated with the event</param>
		private void OnActivePrimerSetNameChanged(CAssay a, EventArgs e)
		{
			plPCRandSeqPrimersList.RedrawList();
		}
	
		/// <summary>
		/// Fired when the active primer set changes
		/// </summary>
		/// <param name="a">The Assay</param>
		/// <param name="e">Arguments associated with the event</param>
		private void OnActivePrimerSetChanged(CAssay a, EventArgs e)
		{
			if (SingletonEventManager.PostToOwnThread(this, new AssayHandler(OnActivePrimerSetChanged), a, e)) return;
			try
			{
				// Bug 18260.
				// Do not get into this function if PS cannot be applied to the analysis 
				// because it will cause problems when the user clicks to Edit a selected primer.  
				if (null != activeAssay.ActivePrimerSet && !activeAssay.Analyzing)
				{
					// Primer ids are cut to at most this many characters for their labels;
					// "ABCDEF" is shown as "ABCD".
					const int MAX_PRIMER_NAME_LEN = 4;

					tbCompleteSequencePrimer.Enabled = true;
					tbCompleteForwardPCRPrimer.Enabled  = true;
					tbCompleteReversePCRPrimer.Enabled  = true;

					// PCR primers can't be unSet in the current solution, hence they are either given or generated
					tbCompleteForwardPCRPrimer.Text = activeAssay.ActivePrimerSet.PCRPrimers.ForwardPrimer.Representation;
					tbCompleteReversePCRPrimer.Text = activeAssay.ActivePrimerSet.PCRPrimers.ReversePrimer.Representation;

					tbCompleteSequencePrimer.Text = activeAssay.ActivePrimerSet.SequencingPrimer.Representation;
					
					manualFwdPCRPrimer = false;
					manualRevPCRPrimer = false;
					manualSeqPrimer = false;
				
					// Set primer names in set tab
					if (activeAssay.ActivePrimerSet.SequencingPrimer.Name.ToString().Length > MAX_PRIMER_NAME_LEN)
						lblSequencePrimerId.Text = activeAssay.ActivePrimerSet.SequencingPrimer.Name.Substring(0,MAX_PRIMER_NAME_LEN);
					else
						lblSequencePrimerId.Text = activeAssay.ActivePrimerSet.SequencingPrimer.Name.ToString();

					if (activeAssay.ActivePrimerSet.PCRPrimers.ForwardPrimer.Name.ToString().Length > MAX_PRIMER_NAME_LEN)
						lblForwardPCRPrimerId.Text = activeAssay.ActivePrimerSet.PCRPrimers.ForwardPrimer.Name.Substring(0,MAX_PRIMER_NAME_LEN);
					else
						lblForwardPCRPrimerId.Text = activeAssay.ActivePrimerSet.PCRPrimers.ForwardPrimer.Name.ToString();
				
					if (activeAssay.ActivePrimerSet.PCRPrimers.ReversePrimer.Name.ToString().Length > MAX_PRIMER_NAME_LEN)
						lblReversePCRPrimerId.Text = activeAssay.ActivePrimerSet.PCRPrimers.ReversePrimer.Name.Substring(0,MAX_PRIMER_NAME_LEN);
					else
						lblReversePCRPrimerId.Text = activeAssay.ActivePrimerSet.PCRPrimers.ReversePrimer.Name.ToString();

					lblCompleteScore.Text = Convert.ToInt32(activeAssay.ActivePrimerSet.Score).ToString();

					// The score bands are strict: above 88 is high, above 60 is medium, above 40
					// is low, and anything else, including exactly 40, is discard. The label shows
					// the score converted to int, which rounds it, so the text can read 89 while
					// the color is medium for a score such as 88.6.
					if (activeAssay.ActivePrimerSet.Score > Scoring.QHighMin)
						lblCompleteScore.BackColor = PrimerListPanel.HighQualityColor;
					else if (activeAssay.ActivePrimerSet.Score > Scoring.QMediumMin)	
						lblCompleteScore.BackColor = PrimerListPanel.MediumQualityColor;
					else if (activeAssay.ActivePrimerSet.Score > Scoring.QLowMin)
						lblCompleteScore.BackColor = PrimerListPanel.LowQualityColor;
					else
						lblCompleteScore.BackColor = PrimerListPanel.DiscardQualityColor;

					reverseSeqPCRPrimer = this.activeAssay.ActivePrimerSet.SequencingPrimer.Reverse;					
					if (this.activeAssay.ActivePrimerSet.SequencingPrimer.Reverse)
					{
						// Change image index to reverse track type.
						pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[2];
						pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];
						pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[0];
						// Assay library contains sequences and their reverse counterparts, if sequence is reverse then
						// in order to find the sequence region the reverse sequences must be considered. Currently this 
						// lib selection is based on assay.BiotinylatedPrimer and this information is reflected in the Sequence Tab 
						activeAssay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
					}
					else	
					{
						pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];
						pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[3];
						pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[1];
						activeAssay.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
					}

					lblCompleteIndex.Text = activeAssay.ActivePrimerSet.Id.ToString();					
				}
				else
				{				
					tbCompleteForwardPCRPrimer.Text  = ""; 
					tbCompleteReversePCRPrimer.Text  = "";
					tbCompleteSequencePrimer.Text = "";

					lblForwardPCRPrimerId.Text  = ""; 
					lblReversePCRPrimerId.Text  = "";
					lblSequencePrimerId.Text = "";
					
					pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];	
					pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];	
					pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[2];	

					lblCompleteScore.Text = "";
					lblCompleteIndex.Text = "?";

					manualFwdPCRPrimer = true;
					manualRevPCRPrimer = true;
					manualSeqPrimer = true;
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Release events of current active assay
		/// </summary>
		private void ReleaseActiveAssayEvents()
		{
			if (null != activeAssay)
			{
				activeAssay.MeltTempGraphCheckedChanged -= new AssayHandler(OnMeltingTempChanged);
				activeAssay.GibbsGraphCheckedChanged -= new AssayHandler(OnFreeEnergyChanged);
				activeAssay.PCRRegionCheckedChanged -= new AssayHandler(OnPCRRegionsChanged);
				activeAssay.PrimerDesignStarted -= new AssayHandler(OnDesignStarted);
				activeAssay.PrimerDesignComplete -= new AssayHandler(OnDesignComplete);
				activeAssay.PrimerDesignFailed -= new AnalysisFailureHandler(OnDesignFailed);
				activeAssay.Results.CombinationResultsChanged -= new ResultHandler(OnSequenceCombinationChanged);
				activeAssay.AlignOffsetChanged -= new AssayHandler(OnAlignOffsetChanged);
				activeAssay.ActivePrimerSetChanged -= new AssayHandler(OnActivePrimerSetChanged);
				activeAssay.ActiveFwdPCRPrimerChanged -= new AssayHandler(OnActiveFwdPCRPrimerChanged);
				activeAssay.ActiveRevPCRPrimerChanged -= new AssayHandler(OnActiveRevPCRPrimerChanged);
				activeAssay.ActiveSequencingPrimerChanged -= new AssayHandler(OnActiveSequencingPrimerChanged);

				activeAssay.ActiveFwdPrimerLockedChanged -= new AssayHandler(OnActiveFwdPrimerLockedChanged);
				activeAssay.ActiveRevPrimerLockedChanged -= new AssayHandler(OnActiveRevPrimerLockedChanged);
				activeAssay.ActiveSeqPrimerLockedChanged -= new AssayHandler(OnActiveSeqPrimerLockedChanged);

				activeAssay.BiotinylatedPrimerChanged -= new AssayHandler(OnBiotinylatedPrimerChanged);
				activeAssay.Sequence.SequenceChanged -= new SequenceHandler(OnSequenceChanged);
				activeAssay.Sequence.PreferredAllelesChanged -= new SequenceHandler(OnPreferredAllelesChanged);
				activeAssay.Sequence.TemplateLengthChanged -= new SequenceHandler(OnTemplateLengthChanged);
				activeAssay.ActivePrimerSetNameChanged -= new AssayHandler(OnActivePrimerSetNameChanged);

				activeAssay.AnalysisProgressResults -= new Telvonix.SequenceFramework.Analysis.AnalysisProgressResultsEventHandler(activeAssay_AnalysisProgressResults);
			}			
		}
		
		/// <summary>
		/// Setup events for new active assay
		/// </summary>
		private void SetActiveAssayEvents()
		{
			if (null != activeAssay)
			{
				activeAssay.MeltTempGraphCheckedChanged += new AssayHandler(OnMeltingTempChanged);
				activeAssay.GibbsGraphCheckedChanged += new AssayHandler(OnFreeEnergyChanged);
				activeAssay.PCRRegionCheckedChanged += new AssayHandler(OnPCRRegionsChanged);
				activeAssay.PrimerDesignStarted += new AssayHandler(OnDesignStarted);
				activeAssay.PrimerDesignComplete += new AssayHandler(OnDesignComplete);
				activeAssay.PrimerDesignFailed += new AnalysisFailureHandler(OnDesignFailed);
				activeAssay.Results.CombinationResultsChanged += new ResultHandler(OnSequenceCombinationChanged);
				activeAssay.AlignOffsetChanged += new AssayHandler(OnAlignOffsetChanged);
				activeAssay.ActivePrimerSetChanged += new AssayHandler(OnActivePrimerSetChanged);
				activeAssay.ActiveFwdPCRPrimerChanged += new AssayHandler(OnActiveFwdPCRPrimerChanged);
				activeAssay.ActiveRevPCRPrimerChanged += new AssayHandler(OnActiveRevPCRPrimerChanged);
				activeAssay.ActiveSequencingPrimerChanged += new AssayHandler(OnActiveSequencingPrimerChanged);

				activeAssay.ActiveFwdPrimerLockedChanged += new AssayHandler(OnActiveFwdPrimerLockedChanged);						
				activeAssay.ActiveRevPrimerLockedChanged += new AssayHandler(OnActiveRevPrimerLockedChanged);						
				activeAssay.ActiveSeqPrimerLockedChanged += new AssayHandler(OnActiveSeqPrimerLockedChanged);						

				activeAssay.BiotinylatedPrimerChanged += new AssayHandler(OnBiotinylatedPrimerChanged);						
				activeAssay.Sequence.PreferredAllelesChanged += new SequenceHandler(OnPreferredAllelesChanged);
				activeAssay.Sequence.TemplateLengthChanged += new SequenceHandler(OnTemplateLengthChanged);
				activeAssay.ActivePrimerSetNameChanged += new AssayHandler(OnActivePrimerSetNameChanged);

				activeAssay.AnalysisProgressResults += new AnalysisProgressResultsEventHandler(activeAssay_AnalysisProgressResults);
			}
		}

		/// <summary>
		/// Fired when the active assay changes
		/// </summary>
		/// <param name="assay">The new active assay</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnActiveAssayChanged(CAssay assay, EventArgs e)
		{
			// Assay is null if there are no loaded assay windows.
			if (activeAssay != assay || assay == null)
			{
				// Handlers must be removed from the outgoing assay before activeAssay is replaced,
				// because both release methods work on the current value of activeAssay; after the
				// swap the old assay could no longer be reached and would keep calling into this
				// window.
				ReleaseActiveAssayEvents();				

				// ReleaseOverviewEvents also removes OnSequenceChanged from
				// Sequence.SequenceChanged, which ReleaseActiveAssayEvents has already removed;
				// removing a handler that is not attached does nothing, so running both is
				// harmless.
				ReleaseOverviewEvents();

				if (null != activeAssay)
				{
					// Store current texts in order to show them if the same assay becomes active
					// again.
					activeAssay.LatestForwardPCRPrimer  = tbCompleteForwardPCRPrimer.Text; 
					activeAssay.LatestReversePCRPrimer  = tbCompleteReversePCRPrimer.Text; 
					activeAssay.LatestSequencePrimer	= tbCompleteSequencePrimer.Text; 
				}
			
				activeAssay = assay;
				if (assay != null)
				{
					// Disable functions during analysis
					mnPCRRegions.Enabled = !assay.Analyzing;
					mnCloseAssay.Enabled = !assay.Analyzing;
					mnPCRRegions.Enabled = !assay.Analyzing;
					mnTargetRegion.Enabled = !assay.Analyzing;
					mnAlignPosition.Enabled = !assay.Analyzing;				
					mnSetPCRPrimer.Enabled = !assay.Analyzing;					
					mnSetSeqPrimer.Enabled = !assay.Analyzing;					

					cboSortOrder.SelectedIndex = activeAssay.SortOrder;
					cbUniqueSeqPrimer.Checked = activeAssay.Filter;
					
					//Initialize primer to lock
					pcbCompleteLockPCRPrimerF.Checked=activeAssay.ActiveFwdPrimerLocked;
					pcbCompleteLockPCRPrimerR.Checked=activeAssay.ActiveRevPrimerLocked;
					pcbCompleteLockSequencePrimer.Checked=activeAssay.ActiveSeqPrimerLocked;
					
					manualFwdPCRPrimer = true;	//In new assay all primers are manual
					manualRevPCRPrimer = true;
					manualSeqPrimer = true;

					tbPosition.ReadOnly = true;
					tbVariation.ReadOnly = true;

					AssayEnabled = true;
	
					// Handlers are attached only after activeAssay holds the new assay, because
					// SetActiveAssayEvents subscribes to whatever activeAssay is at that moment.
					SetActiveAssayEvents();					

					this.UpdatePolymorphisms();

					ShowPrimerSets(activeAssay.Results.CombinationResults);

					this.SetEnabledTextFields();
					this.SetBiotinylatedPrimer();
					// This call fills the primer boxes from the active primer set or clears them;
					// the saved texts must be restored after it, or this call would overwrite
					// them.
					OnActivePrimerSetChanged(assay, e);
					// Show texts of PCR primers and sequencing primer (if not empty)					

					if (activeAssay.LatestForwardPCRPrimer.Length > 0)
					{
						tbCompleteForwardPCRPrimer.Text  = activeAssay.LatestForwardPCRPrimer; 
						activeAssay.LatestForwardPCRPrimer = "";
					}

					if (activeAssay.LatestReversePCRPrimer.Length > 0)
					{
						tbCompleteReversePCRPrimer.Text  = activeAssay.LatestReversePCRPrimer; 
						activeAssay.LatestReversePCRPrimer = "";
					}

					if (activeAssay.LatestSequencePrimer.Length > 0)
					{
						tbCompleteSequencePrimer.Text  = activeAssay.LatestSequencePrimer; 
						activeAssay.LatestSequencePrimer = "";
					}					
				}
				else
				{
					// Show blank alignment when sequence tab has been changed in a
					// window and the window gets closed.
					if (freeAssays.ProjectObject.Count == 0)
					{
						ClearAnalysisResult();

						this.UpdatePolymorphisms();

						this.ShowPrimerSets(null);

						AssayEnabled = false;
						CompleteForwardPCRPrimerTextBox.Enabled = false;
						CompleteReversePCRPrimerTextBox.Enabled = false;
						CompleteSequencePrimerTextBox.Enabled = false;
						PolyNameTextBox.Enabled = false;					
					}
				}

				// RefreshOverview runs in both branches. It resets the overview to defaults and,
				// when there is an active assay, attaches the overview handlers again.
				RefreshOverview();

				// A full collection is forced after switching assays so that objects of the old
				// assay are reclaimed straight away.
				System.GC.Collect();
			}
		}

		/// <summary>
		/// Fired when the active project window changes
		/// </summary>
		/// <param name="projectWindow">The new active window</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnProjectWindowActivated(ProjectWindow projectWindow, EventArgs e)
		{
			// freeAssays is the built-in project for assays that belong to no project, so it turns
			// project functions off and leaves the title unchanged.
			if (null != projectWindow)
			{
				if (projectWindow == freeAssays)
				{
					ProjectEnabled = false;
				}
				else
				{
					CProject project = projectWindow.ProjectObject;				
				
					this.Text = "Assay Design - " + project.ProjectName;

					if (projectWindow != freeAssays)
						ProjectEnabled = true;
				}
			}
			else
			{
				// No open projects
				this.Text = "Assay Design ";

				ProjectEnabled = false;
			}
		}		
		
		/// <summary>
		/// Fired when the "Show melting temperature" menu item changes
		/// </summary>
		/// <param name="assay">The assay that the setting in question belongs to</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnMeltingTempChanged(CAssay assay, EventArgs e)
		{
			mnMeltingTemp.Checked = activeAssay.MeltTempGraphChecked;
		}
		
		/// <summary>
		/// Fired when the "Show Free Energy" menu item changes
		/// </summary>
		/// <param name="assay">The assay that the setting in question belongs to</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnFreeEnergyChanged(CAssay assay, EventArgs e)
		{
			mnFreeEnergy.Checked = activeAssay.GibbsGraphChecked;
		}
	
		/// <summary>
		/// Fired when the "Show PCR regions" menu item changes
		/// </summary>
		/// <param name="assay">The assay that the setting in question belongs to</param>
		/// <param name="e">Arguments associated with the event</param>
		public void OnPCRRegionsChanged(CAssay assay, EventArgs e)
		{
			mnViewRegions.Checked = activeAssay.PCRRegionsChecked;
		}
			#endregion

		/// <summary>
		/// Release events from overview panel.
		/// </summary>
		private void ReleaseOverviewEvents()
		{			
			if (null != activeAssay)
			{
				activeAssay.Sequence.SequenceChanged -= new SequenceHandler(OnSequenceChanged);
				activeAssay.Sequence.ForwardPCRPrimerRegionChanged -= new SequenceHandler(OnSequenceChanged);
				activeAssay.Sequence.ReversePCRPrimerRegionChanged -= new SequenceHandler(OnSequenceChanged);
				activeAssay.ActiveFwdPCRPrimerChanged -= new AssayHandler(OnPCRPrimerPairChanged);
				activeAssay.ActiveRevPCRPrimerChanged -= new AssayHandler(OnPCRPrimerPairChanged);
				activeAssay.ActiveSequencingPrimerChanged -= new AssayHandler(OnSequencingPrimerChanged);
				activeAssay.ActivePrimerSetChanged -= new AssayHandler(OnPrimerSetChanged);
				activeAssay.Sequence.TargetRegionChanged -= new SequenceHandler(OnSequenceChanged);
			}
		}

		/// <summary>
		/// Set events from overview panel.
		/// </summary>
		private void SetOverviewEvents()
		{
			if (null != activeAssay)
			{
				activeAssay.Sequence.SequenceChanged += new SequenceHandler(OnSequenceChanged);
				activeAssay.Sequence.ForwardPCRPrimerRegionChanged += new SequenceHandler(OnSequenceChanged);
				activeAssay.Sequence.ReversePCRPrimerRegionChanged += new SequenceHandler(OnSequenceChanged);
				activeAssay.ActiveFwdPCRPrimerChanged += new AssayHandler(OnPCRPrimerPairChanged);
				activeAssay.ActiveRevPCRPrimerChanged += new AssayHandler(OnPCRPrimerPairChanged);
				activeAssay.ActiveSequencingPrimerChanged += new AssayHandler(OnSequencingPrimerChanged);
				activeAssay.ActivePrimerSetChanged += new AssayHandler(OnPrimerSetChanged);
				activeAssay.Sequence.TargetRegionChanged += new SequenceHandler(OnSequenceChanged);
			}
		}

		/// <summary>
		/// Refresh values in overview panel
		/// </summary>
		private void RefreshOverview()
		{
			// Initialize to default
			UpdatePCRPrimerPair(null, null);
			UpdateSequencingPrimer(null);
			UpdateSequence(null);
			// Every overview part is reset first, so an assay that lacks a sequence, a window or
			// results never shows data from the previous assay.
			UpdateVisibleRegions(new Telvonix.SequenceFramework.Analysis.Region(0,0));

			if (null == activeAssay)
				return;

			// This must come after the null check; SetOverviewEvents does nothing without an
			// active assay.
			SetOverviewEvents();

			// Update with correct data from analysis.
			if (null != activeAssay.Sequence)
				UpdateSequence(activeAssay.Sequence);

			if (activeAssayWindow != null)
				UpdateVisibleRegions(activeAssayWindow.VisibleSequenceRegion);

			if (null != activeAssay.Results)
			{
				PrimerSet ps = activeAssay.ActivePrimerSet;
				SequencingPrimer sp = activeAssay.ActiveSequencingPrimer;

				// The active primer set takes priority; without one, the separately chosen active
				// primers are shown.
				if (null != ps)
				{
					UpdatePCRPrimerPair(ps.PCRPrimers.ForwardPrimer, ps.PCRPrimers.ReversePrimer);
					UpdateSequencingPrimer(ps.SequencingPrimer);
				}
				else
				{
					UpdatePCRPrimerPair(activeAssay.ActiveFwdPCRPrimer, activeAssay.ActiveRevPCRPrimer);
					UpdateSequencingPrimer(sp);
				}
			}
		}

		#region Event Listeners

		/// <summary>
		/// Fired when the visible region of an assay window changes
		/// </summary>
		/// <param name="o">The sender of the event</param>
		/// <param name="args">Arguments associated with the event</param>
		private void OnVisibleRegionChanged(object o, EventArgs args)
		{
			// Events from any window other than the one holding the active assay are ignored.
			if (activeAssay == ((AssayWindow)o).AssayObject)
				UpdateVisibleRegions(((AssayWindow)o).VisibleSequenceRegion);
		}
		
		/// <summary>
		/// Fired when a polymorphism is selected in the primer view
		/// </summary>
		/// <param name="poly">The polymorphism that was selected</param>
		/// <param name="args">The arguments associated with the event</param>
		private void OnPolymorphismSelected(Polymorphism poly, EventArgs args)
		{
			if (currentPolymorphisms != null)
			{
				for (int i = 0; i < currentPolymorphisms.Count; i++)
				{
					if (((CPolymorphism)currentPolymorphisms[i]).Polymorphism == poly)
					{
						// The stored index is 1-based, one more than the list index, to match
						// OnAlignOffsetChanged and ShowPolymorphism. The loop does not stop at a
						// match, so if the same polymorphism appears twice the last match wins.
						selectedPolymorphismIndex = i + 1;
						ShowPolymorphism(i + 1);
						UpdateNavigatorControls();
					}
				}
			}
		}
		
		/// <summary>
		/// Fired when the PCR primer pair changes
		/// </summary>
		/// <param name="assay">The assay that the primer pair came from</param>
		/// <param name="args">Attributes associated with the event</param>
        private void OnPCRPrimerPairChanged(CAssay assay, EventArgs args)
        {
            UpdatePCRPrimerPair(assay.ActiveFwdPCRPrimer, assay.ActiveRevPCRPrimer);
        }
		
		/// <summary>
		/// Fired when the sequencing primer has changed, typically this
		/// happens when the sort order or filter setting changes
		/// </summary>
		/// <param name="assay">The assay that the sequencing primer came from</param>
		/// <param name="args">Attributes associated with the event</param>
        private void OnSequencingPrimerChanged(CAssay assay, EventArgs args)
        {
            UpdateSequencingPrimer(assay.ActiveSequencingPrimer);
        }
		
		/// <summary>
		/// Fired when the primer set changes
		/// </summary>
		/// <param name="assay">The assay that the sequencing primer came from</param>
		/// <param name="args">Arguments associated with the event</param>
		private void OnPrimerSetChanged(CAssay assay, EventArgs args)
		{
			if (SingletonEventManager.PostToOwnThread(this, new AssayHandler(OnPrimerSetChanged), assay, args)) return;
			if (assay.ActivePrimerSet != null)
			{
				UpdatePCRPrimerPair(assay.ActivePrimerSet.PCRPrimers.ForwardPrimer, assay.ActivePrimerSet.PCRPrimers.ReversePrimer);
				UpdateSequencingPrimer(assay.ActivePrimerSet.SequencingPrimer);
			}
			else
			{
				UpdatePCRPrimerPair(null, null);
				UpdateSequencingPrimer(null);
			}
		}

		/// <summary>
		/// Fired when the sequence changes
		/// </summary>
		/// <param name="sequence">The sequence that changed</param>
		/// <param name="args">The arguments associated with the event</param>
		private void OnSequenceChanged(CSequence sequence, EventArgs args)
		{
			UpdatePolymorphisms();
			UpdateSequence(sequence);
		}

		private void OnChangeOverviewCenter(int position)
		{
			if (activeAssayWindow != null)
				activeAssayWindow.CenterPosition(position);
		}		
		
		#endregion

		#region Other stuff
		
		private void mnViewOverview_Click(object sender, System.EventArgs e)
		{
            try
            {
                // A panel narrower than 50 counts as hidden, so it is shown at width 270;
                // otherwise it is collapsed to 0.
                if (pnlTools.Width < 50)
                {
                    pnlTools.Width = 270;
                    mnViewOverview.Text = "Hide results panel";
                }
                else
                {
                    pnlTools.Width = 0;
                    mnViewOverview.Text = "Show results panel";
                }
            }
            catch
            {
            }
		}

		/// <summary>
		/// Exits the application when the window is closed and closing
		/// has not been cancelled.
		/// </summary>
		/// <param name="e">A CancelEventArgs that indicates if the window has been cancelled</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing this form ends Application.Run, so a cancel keeps the application open.
			// Application.Exit is not called here: under Mono it raises Closing again on this form
			// (without end) and on every assay window, asking again whether to save.
			if (!e.Cancel)
			{
				base.OnClosing(e);
			}
		}
		#endregion

		#region Load and Close

		private void MainWindow_Load(object sender, System.EventArgs e)
		{
            try
            {
                // An empty assay is created at startup only when no assay window is active yet.
                if (activeAssayWindow == null)
                    NewAssay();

                if (null != splashScreen)
                    splashScreen.Dispose();
            }
            catch
            {
            }
		}
		#endregion

		#region Menu stuff

		/// <summary>
		/// Exits the program
		/// </summary>
		private void mnExit_Click(object sender, System.EventArgs e)
		{
            try
            {
                if (null != activeAssayWindow)
                {
                    // The sequence info is written to the assay before Close so that it is stored
                    // before the windows shut down.
                    WriteSequenceInfoToAssay();
                    activeAssayWindow.WriteSequenceInfoToAssay();
                }

                Close();
            }
            catch
            {
            }
		}
	
		/// <summary>
		/// Close all open assay windows
		/// </summary>
		private void OnCloseAllAssays(Object sender, System.EventArgs e)
		{
			ArrayList assayWindows = GetAssayWindows();

			if (assayWindows != null)
			{
				foreach (AssayWindow aw in assayWindows)
				{
					if (aw != null)
					{
						// Sequence info is written before each window closes so its data is saved.
						WriteSequenceInfoToAssay();
						aw.WriteSequenceInfoToAssay();
						aw.Close();
					}
				}
			}
		}
		
		#endregion
		
		/// <summary>
		/// Close an assay window
		/// </summary>
		/// <param name="assay">Assay to close</param>
		public void CloseAssayWindow(CAssay assay)
		{
			ArrayList assayWindows = GetAssayWindows();

			if (assayWindows != null)
				foreach(AssayWindow aw in assayWindows)
				{
					if (assay == aw.AssayObject)
					{						
						// Only the first window that holds this assay is closed, without saving.
						aw.CloseWithoutSaving();
						return;
					}
				}
			// This is reached only when no open window holds the assay, including when the window
			// list is null.
			throw new NorlaroException("Could not close " + assay.AssayName);
		}

		/// <summary>
		/// Occurs when the user selects another primer set from the combination results. New primers
		/// are considered.  
		/// </summary>
		/// <param name="ps">selected solution.</param>
		/// <param name="e">parameters</param>
		private void OnCombinationItemSelected(PrimerSet ps, System.EventArgs e)
		{
            try
            {
                activeAssay.SetActivePrimerSet(ps);                
            }
            catch
            {
            }
		}

		/// <summary>
		/// Fired when the user double clicks one of the generation/combination results. Causes
		/// a sequence report to be generated.
		/// </summary>
		/// <param name="ps">The result solution</param>
		/// <param name="e">Event arguments</param>
		private void OnCombinationItemDoubleClicked(PrimerSet ps, System.EventArgs e)
		{
			try
			{
				ShowReport();
			}
			catch
			{
			}
		}

		#endregion
	}
}
