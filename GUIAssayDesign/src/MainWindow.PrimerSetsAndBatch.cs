using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using Telvonix.SequenceFramework.Sequence;
using Telvonix;
using FrameworkAssayDesign;
using Telvonix.Gui.Controls;

namespace GUIAssayDesign
{
    /// <summary>
    /// Main window of the application.
    /// </summary>
    public partial class MainWindow : System.Windows.Forms.Form
    {
        #region Members
        enum ImportType {FASTA, EMBL, GENBANK};
        enum SequenceRegion {ForwardPCRRegion, ReversePCRRegion,Target};
        
        #endregion
        #region Event handlers: Assays
        /// <summary>
        /// Event handler: called when a primer set is deleted from the combination analysis
        /// </summary>
        /// <param name="ps">unused</param>
        /// <param name="e">unused</param>
        private void OnCombinationItemDelete(PrimerSet ps, EventArgs e)
        {
            try
            {
                // The list is sorted again after the removal with the current sort order and
                // unique sequencing primer option.
                activeAssay.RemoveActivePrimerSetFromList(ConvertSortOrder(
                    cboSortOrder.SelectedItem.ToString()),cbUniqueSeqPrimer.Checked);
            }
            catch
            {
            }
        }
        
        private void OnCombinationItemFinal(PrimerSet ps, EventArgs e)
        {
            try
            {
                activeAssay.SetFinalPrimerSet(ps);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Event handler: called when the result of an assys has been changed
        /// </summary>
        /// <param name="c">unused</param>
        /// <param name="e">unused</param>
        private void OnSequenceCombinationChanged(CResults c, EventArgs e)
        {
            try
            {
                ShowPrimerSets(activeAssay.Results.CombinationResults);
            }
            catch
            {
            }
        }
         
        #endregion
        #region Get set Handle Sequences Design Window
        /// <summary>
        /// Event handler: Called when a texbox for a manual PCR and/or sequencing primer is changed
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void tbCompleteForwardPCRPrimer_Leave(object sender, EventArgs e)
        {
            try
            {
                SetCompleteForwardPCRPrimer();
            }
            catch
            {
            }
        }
        private void tbCompleteReversePCRPrimer_Leave(object sender, EventArgs e)
        {
            try
            {
                SetCompleteReversePCRPrimer();
            }
            catch
            {
            }
        }
        private void tbCompleteSequencePrimer_Leave(object sender, EventArgs e)
        {
            try
            {
                SetCompleteSequencingPrimer();
            }
            catch
            {
            }
        }

        private void pcbCompleteLockPCRPrimerF_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // A lock can only be toggled while an assay is loaded and not being analyzed. The
                // check box is flipped first and its new state is then copied to the assay, so the
                // two always agree.
                if (activeAssay != null && !activeAssay.Analyzing)
                {
                    pcbCompleteLockPCRPrimerF.Checked = !pcbCompleteLockPCRPrimerF.Checked;
                    activeAssay.ActiveFwdPrimerLocked = pcbCompleteLockPCRPrimerF.Checked;
                }
            }
            catch
            { }
        }

        private void pcbCompleteLockPCRPrimerR_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (activeAssay != null && !activeAssay.Analyzing)
                {
                    pcbCompleteLockPCRPrimerR.Checked = !pcbCompleteLockPCRPrimerR.Checked;
                    activeAssay.ActiveRevPrimerLocked = pcbCompleteLockPCRPrimerR.Checked;
                }
            }
            catch
            { }
        }

        private void pcbCompleteLockSequencePrimer_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (activeAssay != null && !activeAssay.Analyzing)
                {
                    pcbCompleteLockSequencePrimer.Checked = !pcbCompleteLockSequencePrimer.Checked;
                    activeAssay.ActiveSeqPrimerLocked = pcbCompleteLockSequencePrimer.Checked;
                }
            }
            catch
            { }
        }

        private void cboSortOrder_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (activeAssay != null)
                {
 
                    // Sorting uses the selected text, turned into a sort order, and the unique
                    // sequencing primer option; the assay stores the index so the choice can be
                    // restored later.
                    activeAssay.SortPrimerSetResults(ConvertSortOrder(cboSortOrder.SelectedItem.ToString()),cbUniqueSeqPrimer.Checked);
                    activeAssay.SortOrder=cboSortOrder.SelectedIndex; 
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Event handlers: MDI
        /// <summary>
        /// Event handler: called when this window has been deactivated
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate (e);
        }
        /// <summary>
        /// Event handler: called when user double clicks on splitter
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void splitter1_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                this.mnViewOverview_Click(sender, e);
            }
            catch
            {
            }
        }

        #endregion
        #region Event handlers: Internal class communication
        /// <summary>
        /// Event handler: called when primer view has received focus
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnPrimerViewGotFocus(object sender, EventArgs e)
        {
            // On focus, the menus are enabled from the primer view state rather than the text
            // editor state.
            this.OnSetPrimerViewOptionsChanged(sender, e);
        }
        /// <summary>
        /// Event handler: called when primer view has been lost
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnPrimerViewLostFocus(object sender, EventArgs e)
        {
            // While the primer view has no focus, setting primers from the menu is disabled and
            // the region menus follow the text editor instead.
            this.mnSetSeqPrimer.Enabled = false;
            this.mnSetPCRPrimer.Enabled = false;
            this.OnSetTextEditOptionsChanged(sender, e);

        }
        /// <summary>
        /// Event handler: Update the region options from the text editor
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnSetTextEditOptionsChanged(object sender, EventArgs e)
        {
            if (activeAssayWindow != null)
            {
                this.mnPCRRegions.Enabled = this.activeAssayWindow.PCRRegionsTextEditEnabled;
                this.mnSetForwardPCRRegion.Enabled = this.activeAssayWindow.SetForwardPCRRegionsEnabled;
                this.mnSetReversePCRRegion.Enabled = this.activeAssayWindow.SetReversePCRRegionsEnabled;
                this.mnClearPCRRegion.Enabled = this.activeAssayWindow.ClearPCRRegionEnabled;
                this.mnViewRegions.Enabled = this.activeAssayWindow.ViewPCRRegionsEnabled;

                this.mnTargetRegion.Enabled = this.activeAssayWindow.TargetRegionTextEditEnabled;
                this.mnSetTargetRegion.Enabled = this.activeAssayWindow.SetTargetTextEditEnabled;
                this.mnClearTargetRegion.Enabled = this.activeAssayWindow.ClearTargetTextEditEnabled;
            }
        }
        /// <summary>
        /// Event handler: Update the primer options from the primer view context menu
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnSetPrimerViewOptionsChanged(object sender, EventArgs e)
        {
            if (activeAssayWindow != null)
            {
                this.mnSetSeqPrimer.Enabled = this.activeAssayWindow.SetSeqPrimerEnabled;
                this.mnSetPCRPrimer.Enabled = this.activeAssayWindow.PCRPrimerMenuEnabled;
                this.mnBiotinPCRPrimer.Enabled = this.activeAssayWindow.SetBiotinPCRPrimerEnabled;
                this.mnNoBiotinPCRPrimer.Enabled = this.activeAssayWindow.SetNoBiotinPCRPrimerEnabled;
                this.mnPCRRegions.Enabled = this.activeAssayWindow.PCRRegionsPrimerViewEnabled;
                this.mnSetForwardPCRRegion.Enabled = this.activeAssayWindow.SetForwardPCRRegionViewEnabled;
                this.mnSetReversePCRRegion.Enabled = this.activeAssayWindow.SetReversePCRRegionsViewEnabled;
                this.mnClearPCRRegion.Enabled = this.activeAssayWindow.ClearPCRRegionsEnabled;
                this.mnViewRegions.Enabled = this.activeAssayWindow.ViewPCRRegionsEnabled;

                this.mnTargetRegion.Enabled = this.activeAssayWindow.TargetRegionViewEnabled;
                this.mnSetTargetRegion.Enabled = this.activeAssayWindow.SetTargetViewEnabled;
                this.mnClearTargetRegion.Enabled = this.activeAssayWindow.ClearTargetViewEnabled;
            }
        }
        /// <summary>
        /// Event handler: Update the combination of forward/reverse biotin primers
        /// when the number generated forward/reverse primers has been changed
        /// </summary>
        /// <param name="sender">unused</param>
        private void OnGenerateSeqPrimersChanged(object sender)
        {
            // The three checks are exclusive; when neither forward nor reverse primers are
            // generated, the biotinylated primer setting stays as it was.
            if ((activeAssay.SequencingPrimerDesign.GenerateForwardPrimers) && (activeAssay.SequencingPrimerDesign.GenerateReversePrimers))
                activeAssay.BiotinylatedPrimer = PrimerType.None;
            if (activeAssay.SequencingPrimerDesign.GenerateForwardPrimers && !(activeAssay.SequencingPrimerDesign.GenerateReversePrimers))
                activeAssay.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
            if (!(activeAssay.SequencingPrimerDesign.GenerateForwardPrimers) && activeAssay.SequencingPrimerDesign.GenerateReversePrimers)
                activeAssay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
            SetEnabledTextFields();
        }

        #endregion
        #region Batch
        private static Mutex batchMutex= new Mutex();

        /// <summary>
        /// Event handler: called when batch window has closed.
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnBatchClosed(object sender, EventArgs e)
        {
            ArrayList l=AssayList();
            // After a batch, an assay is made active again only when none is active, and then the
            // first assay of the project is chosen.
            if (activeAssay == null && l.Count > 0)
                OnActiveAssayChanged((CAssay)l[0], EventArgs.Empty);
        }
        /// <summary>
        /// Event handler: called when the run batch button is pressed
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnRunBatch(object sender, EventArgs e)
        {
            string errors=null;
            // FlushInfoToAssay returns an empty string when there is nothing to report; any other
            // text lists errors that must be resolved before the batch may start.
            if ((errors=this.FlushInfoToAssay()) != string.Empty)
            {
                MessageBox.Show(this,"Before running batch, resolve the following errors:\n"+errors, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // An empty project gives no batch to run, so no thread or batch window is created.
            if (AssayList() == null || AssayList().Count == 0) 
                return;
            batchWindow = new BatchDesign(this);
            // The batch runs on its own thread so that the modal batch window stays responsive
            // while the assays are designed.
            Thread runBatchThread=new Thread(new ThreadStart(RunBatch));
            runBatchThread.Name="batchThread";
            runBatchThread.Priority = ThreadPriority.Normal;
            runBatchThread.Start();
            // The Closed handler is attached after the thread has started but before ShowDialog,
            // so it is in place by the time the window can close.
            batchWindow.Closed += new EventHandler(OnBatchClosed);
            // ShowDialog blocks this handler until the batch window closes, so the abort check
            // below runs only after the user has closed it; a batch still running at that point is
            // aborted.
            batchWindow.ShowDialog();
            if (runBatchThread.IsAlive)
                runBatchThread.Abort();
        }

        /// <summary>
        /// Event handler: called when an analysis has been done. Show the results
        /// </summary>
        /// <param name="p">the primers to show</param>
        private void activeAssay_AnalysisProgressResults(PrimerCollection p)
        {
            ShowPrimerSets(p);
        }

        /// <summary>
        /// Event handler: Clipboard functionality after right clicking on primer textbox
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void ctmPrimersCopy_Click(object sender, System.EventArgs e)
        { 
            ((TextBox)ctmPrimers.SourceControl).Copy(); 
        }

        /// <summary>
        /// Event handler: Clipboard functionality after right clicking on primer textbox
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void ctmPrimersCopyAll_Click(object sender, System.EventArgs e)
        {
            // The forward PCR, reverse PCR and sequencing primers are copied in that order, one
            // per line and separated by CRLF; empty boxes still give their empty lines.
            string copyText = tbCompleteForwardPCRPrimer.Text + "\r\n" + tbCompleteReversePCRPrimer.Text + "\r\n" + tbCompleteSequencePrimer.Text;
            Clipboard.SetDataObject(copyText);
        }

        /// <summary>
        /// Event handler: Clipboard functionality after right clicking on primer textbox
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void ctmPrimersPaste_Click(object sender, System.EventArgs e)
        { 
            this.mnPaste_Click(sender, e); 
        }

        /// <summary>
        /// Event handler: Clipboard functionality after right clicking on primer textbox
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void ctmPrimersClear_Click(object sender, System.EventArgs e)
        { 
            ((TextBox)ctmPrimers.SourceControl).Clear(); 
        }

        /// <summary>
        /// Sets the target
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickSetTargetRegion(object sender, EventArgs e)
        {
            // selectedPolymorphismIndex is 1-based: it is valid from 1 up to the number of current
            // polymorphisms, and the list is indexed with it minus one.
            if ((selectedPolymorphismIndex >0)&& (selectedPolymorphismIndex <=currentPolymorphisms.Count) && (activeAssayWindow!=null))
            {
                try
                {
                    // ClearAnalysisResults asks the user to confirm, and nothing is changed when
                    // the user declines.
                    if (activeAssayWindow.ClearAnalysisResults("Assay results will be lost if the target region is changed.\nDo you want to proceed?"))
                    {
                        int previousSelectedPolymorphism=selectedPolymorphismIndex;
                        CPolymorphism p ;
                        p =(CPolymorphism)currentPolymorphisms[selectedPolymorphismIndex -1];                      
                        this.activeAssay.SetTargetRegion(p.Polymorphism);
                        //The visible polymorphisms has been changed, so update the shown polymorphism
                        if(previousSelectedPolymorphism <=currentPolymorphisms.Count)
                        {
                            this.selectedPolymorphismIndex = previousSelectedPolymorphism;
                            this.ShowPolymorphism(this.selectedPolymorphismIndex);
                            this.UpdateNavigatorControls();
                        }
                        // The flag is set before the call so that OnPreferredAllelesChanged
                        // updates the preferred allele for the new target.
                        updatePreferredAllele = true;
                        OnPreferredAllelesChanged(activeAssay.Sequence,e);
                       
                        //changing target region, then delete all analysis to execute new search
                        activeAssay.RemoveAnalysisResultFromActivePrimers(false);
                        activeAssay.ReAnalyzeActivePrimerSet();
                      }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not set target region.\n"+ex.Message,POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

		/// <summary>
		/// Show help documents
		/// </summary>
		private void ShowHelp()
		{
			if (activeAssayWindow != null)
			{
				foreach (Control c in activeAssayWindow.Controls)
				{
					if (c.ContainsFocus)
					{
						// Help is chosen from the focused child control, by its name, of the
						// active assay window; the sequence tabs sit in the panel that holds
						// tcSequence. An empty sequence always shows topic 10.
						if (c.Name == "pnlWizard")
						{
							new NorlaroHelp(30, this);
						}
						else if (c.Controls.ContainsKey("tcSequence"))
						{
							//check if there are any sequence in design tab
							if (activeAssay.Sequence.Representation.ToString() == "")
							{
								new NorlaroHelp(10, this);
							}
							else
							{
								TabControl seqTab = (TabControl)c.Controls["tcSequence"];
								// The topic follows the selected sequence tab (0, 1 or 2); any
								// other tab shows no help.
								switch (seqTab.SelectedIndex)
								{
									case 0:
										new NorlaroHelp(50, this);
										break;
									case 1:
										new NorlaroHelp(60, this);
										break;
									case 2:
										new NorlaroHelp(70, this);
										break;
									default:
										break;
								}
							}
						}
					}
				}

				// These panel checks run after the control loop as well, so more than one help
				// topic can be opened.
				if (panel1.ContainsFocus)
				{
					if (sequenceOverview.NumVisibleCharacters > 0)
					{
						new NorlaroHelp(80, this);
					}
					else
					{
						new NorlaroHelp(10, this);
					}
				}
				else if (pnlAnalysisResults.ContainsFocus)
				{
					if (this.plPCRandSeqPrimersList.PrimerSets.Count > 0)
					{
						new NorlaroHelp(90, this);
					}
					else
					{
						new NorlaroHelp(10, this);
					}
				}
				else if (pnlPolymorphismsSetup.ContainsFocus)
				{
					if (currentPolymorphisms.Count > 0)
					{
						new NorlaroHelp(110, this);
					}
					else
					{
						new NorlaroHelp(10, this);
					}
				}
			}
		}

        public delegate void ShowAnalysisResults(PrimerCollection primers);
        
        /// <summary>
        /// Returns the assay windows of the MDI. The MDI client is expected
        /// at a fixed position in the control collection
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAssayWindows()
        {
            ArrayList w = new ArrayList();
            // The MDI client is looked up by position, at index 2 of the form's controls; when
            // another control sits at that index, an empty list is returned.
            if (this.Controls[2] is MdiClient)
            {
                foreach (object t in ((MdiClient)this.Controls[2]).MdiChildren)
                {
                    // Only AssayWindow children are returned; other MDI children are skipped.
                    if (t is AssayWindow)
                        w.Add(t);
                }
            }
            return w;
        }



        private void RunBatch()
        {
            ArrayList l = AssayList();
            batchWindow.AssayList =l;
            batchWindow.BatchDirectory = BatchDirectory;
            // The assay list and directory are handed to the batch window before this check, so it
            // holds them even when there is nothing to run.
            if (l == null || l.Count == 0) return;
            //save all the assays.
            PrepareToRunAssay();
            batchWindow.RunBatch();
        }

        private ArrayList AssayList()
        {
            ProjectWindow pw = SingletonEventManager.Instance.ActiveProjectWindow;
            CProject p=pw.ProjectObject;
            return p.AssayList;
        }
        #endregion






        #region Handling of sequences

        /// <summary>
        /// Update the state of the report button. The report
        /// button is enabled when a PCR/sequencing primer
        /// has been chosen
        /// </summary>
        public void UpdateReportChoice()
        {
            // The report can only be chosen when all three primers, forward PCR, reverse PCR and
            // sequencing, are filled in.
            if (tbCompleteForwardPCRPrimer.Text == "" || tbCompleteReversePCRPrimer.Text == "" ||
                tbCompleteSequencePrimer.Text == "")
            {
                mnViewReport.Enabled = false;
                activeAssayWindow.EnableReportButton = false;
            }
            else
            {
                mnViewReport.Enabled = true;
                activeAssayWindow.EnableReportButton = true;
            }
        }
        #endregion
    }
}
