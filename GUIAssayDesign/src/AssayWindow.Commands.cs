/*
 * Keeps the assay object in step with this window's controls: description, notes and final primer
 * names are written back when their boxes lose focus, and the assay type combo is mapped to an
 * AssayType. It also closes the window behind a save prompt, runs the complete design on a
 * background thread, and turns menu items on or off from the current selection and the assay's
 * regions. Region and type changes first ask ClearAnalysisResults for consent, then drop the
 * active primers' analysis results and re-analyze. StartCompleteDesign writes the sequence info to
 * the assay, replaces any running analysisThread and ends in RunCompleteDesign, which waits on
 * analysis_mutex before calling RunComplete. Code on the analysis thread reaches controls only
 * through BeginInvoke or Error's PostToOwnThread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows.Forms;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.Gui.Controls ;
using Telvonix.SequenceFramework.Exceptions;

namespace GUIAssayDesign
{
	public partial class AssayWindow : System.Windows.Forms.Form
	{
		private void tbDescription_Leave(object sender, System.EventArgs e)
		{ //Makes sure assay object have the same description as text box
			try
			{
				// AssayEdited is set only when the text really differs, so leaving the box
				// unchanged does not mark the assay unsaved. OnClosing also calls this directly,
				// so text not yet committed by a Leave event still counts before the save prompt.
				if (assay.Description!=tbDescription.Text)
				{
					assay.Description=tbDescription.Text;
					assay.AssayEdited=true;
				}
			}
			catch {}
		}

		private void tbNotes_Leave(object sender, System.EventArgs e)
		{//Makes sure assay object have the same notes as text box
			try
			{
				// Same rule as the description box: the edited flag changes only on a real
				// difference, and any exception leaves the assay as it was without a message.
				if (assay.Notes!=tbNotes.Text)
				{
					assay.Notes=tbNotes.Text;
					assay.AssayEdited=true;
				}
			}
			catch {}
		}

		private void txtFinalForwardPrimerComment_Leave(object sender, System.EventArgs e)
		{
            try
            {
                // Nothing happens when there is no final primer set or the text equals the current
                // name. A name already used in the results is refused with a message, and the box
                // keeps the refused text.
                if (assay.Results.FinalPrimerSet != null)
                {
                    string oldName = assay.Results.FinalPrimerSet.PCRPrimers.ForwardPrimer.Name;
                    string newName = txtFinalForwardPrimerComment.Text;

                    if (newName != oldName)
                    {

                        if (assay.Results.IsUniquePrimerId(newName))
                        {
                            // The primer object itself is handed to the assay together with the
                            // new name, rather than its Name being set here.
                            assay.ChangeFinalPrimerSetPrimerName(assay.Results.FinalPrimerSet.PCRPrimers.ForwardPrimer, newName);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("The name already exist in the primer list");
                        }
                    }
                }
            }
            catch { }

		}

		private void txtFinalReversePrimerComment_Leave(object sender, System.EventArgs e)
		{            
            try
            {
                // Mirrors the forward primer handler for the reverse PCR primer of the final set,
                // with the same uniqueness check against the results.
                if (assay.Results.FinalPrimerSet != null)
                {
                    string oldName = assay.Results.FinalPrimerSet.PCRPrimers.ReversePrimer.Name;
                    string newName = txtFinalReversePrimerComment.Text;

                    if (newName != oldName)
                    {

                        if (assay.Results.IsUniquePrimerId(newName))
                        {
                            assay.ChangeFinalPrimerSetPrimerName(assay.Results.FinalPrimerSet.PCRPrimers.ReversePrimer, newName);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("The name already exist in the primer list");
                        }
                    }
                }
            }
            catch { }
		}

		private void txtFinalSequencingPrimerComment_Leave(object sender, System.EventArgs e)
		{
            try
            {

                // Same flow for the sequencing primer, which sits directly on the final primer set
                // rather than under PCRPrimers.
                if (assay.Results.FinalPrimerSet != null)
                {

                    string oldName = assay.Results.FinalPrimerSet.SequencingPrimer.Name;
                    string newName = txtFinalSequencingPrimerComment.Text;

                    if (newName != oldName)
                    {

                        if (assay.Results.IsUniquePrimerId(newName))
                        {
                            assay.ChangeFinalPrimerSetPrimerName(assay.Results.FinalPrimerSet.SequencingPrimer, newName);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("The name already exist in the primer list");
                        }
                    }
                }
            }
            catch { }
		}

		private void AssayTypeSelectedIndexChanged(object sender, System.EventArgs e)
		{
            // Acts only when the combo text differs from the remembered assayType and assayType is
            // set. While assayType is null, a selection change is ignored entirely.
            if (assayType != cbAssayType.Text && assayType != null)
            {
                try
                {
                    // If the user declines, the else branch puts the combo back on the previous
                    // assayType, so the assay keeps its old type.
                    if (ClearAnalysisResults("Assay results will be lost if assay type is changed.\nDo you want to proceed?"))
                    {
                        string tmpAssayType = cbAssayType.Text;

                        assayType = cbAssayType.Text;
                        string orgAssayType = assay.ApplicationType.ToString();

                        // When results already exist, the status bar asks for a re-analysis unless
                        // the chosen text matches the current type's enum name.
                        if (assay.Results != null && assay.Results.CombinationResults != null && assay.Results.CombinationResults.Count > 0)
                        {
                            if (assayType != assay.ApplicationType.ToString())
                            {
                                sbpErrorText.Text = "Please re-analyze to apply the new assay type setting";
                            }
                            else
                            {
                                sbpErrorText.Text = string.Empty;
                            }
                        }

                        // Combo text is mapped to AssayType. Any text other than "Genotyping" and
                        // "Sequence analysis (SQA)" becomes AQ, and label4 and lblS2A are hidden
                        // only for SQA.
                        if (assayType == "Genotyping")
                        {
                            assay.ApplicationType = AssayType.Genotyping;
                            label4.Visible = true;
                            lblS2A.Visible = true;

                        }
                        else if (assayType == "Sequence analysis (SQA)")
                        {

                            assay.ApplicationType = AssayType.SQA;
                            label4.Visible = false;
                            lblS2A.Visible = false;
                        }
                        else
                        {
                            assay.ApplicationType = AssayType.AQ;
                            label4.Visible = true;
                            lblS2A.Visible = true;
                        }

                        this.RefreshAssayBackground();
                        SingletonEventManager.Instance.MainWindowInstance.DefaultAssayType = assay.ApplicationType;

                        // orgAssayType is the enum name ("SQA"), while tmpAssayType is combo text.
                        // Parse mode is reset with true only when the change crosses the SQA
                        // boundary, e.g. Genotyping to "Sequence analysis (SQA)". Genotyping to AQ
                        // passes false.
                        if ((orgAssayType == "SQA" && tmpAssayType != "Sequence analysis (SQA)") || (orgAssayType != "SQA" && tmpAssayType == "Sequence analysis (SQA)"))
                        {
                            SetParseMode(true);
                        }
                        else
                        {
                            SetParseMode(false);
                        }

                        // Results tied to the old type are dropped and the active primer set is
                        // analyzed again under the new type.
                        assay.RemoveAnalysisResultFromActivePrimers(false);
                        assay.ReAnalyzeActivePrimerSet();

                        // The primer view gets a new melting temperature analysis, built from the
                        // candidate generator's MeltingTemperatureAnalysis node with the new
                        // application type.
                        this.primerView.MeltingTemperatureAnalysis = new MeltingTemperatureAnalysis(this.assay.PCRPrimerDesign.PrimerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis"), null, assay.ApplicationType, new PenaltyMaxLinLinMax());
                    }
                    else
                    {
                        cbAssayType.SelectedItem = assayType;
                    }
                }
                catch { }
            }
		}

		private void SetAssayType()
		{
			label4.Visible = true;
			lblS2A.Visible = true;
			// Combo indices are tied to types: Genotyping 0, AQ and any other type 1, SQA 2. The
			// combo's item order must match these indices. Only SQA hides label4 and lblS2A.
			switch (assay.ApplicationType)
			{
				case AssayType.Genotyping :
					cbAssayType.SelectedIndex = 0;
					break;
				case AssayType.SQA :
					cbAssayType.SelectedIndex = 2;
					label4.Visible = false;
					lblS2A.Visible = false;
					break;
				default :
					cbAssayType.SelectedIndex = 1;
					break;
			}
			this.RefreshAssayBackground();
		}

		private void SetSequenceAtStartup()
		{
            parsedSequence = assay.Sequence.Preferred;
            representationSequence = assay.Sequence.Representation;
            this.sequenceEditor.SetSequence(assay.Sequence.TemplateSequence);
			// An empty preferred sequence opens the text edit tab in edit mode; otherwise the
			// sequence tab opens in parse mode.
			if (assay.Sequence.Preferred.Length==0)
			{
				SetEditMode();
				tcSequence.SelectedTab = tpTextEdit;
			}
			else
			{
				SetParseMode(false);
				tcSequence.SelectedTab=tpSequence;
			}
			
			// The template is given to the primer view only when there is a parsed sequence.
			if(parsedSequence.Length>0)
			{
				primerView.Template = assay.Sequence.TemplateSequence;
			}
			// AlignOffset is a string parsed with Int32.Parse, so text that is not an integer
			// throws here.
			primerView.SequenceOffset=Int32.Parse(assay.AlignOffset);
		}

		public void Cut() 
		{
			// Cut, Copy, Paste and SelectAll act only while the text edit tab is selected; on any
			// other tab they do nothing.
			if (tcSequence.SelectedTab==tpTextEdit)
			{
				sequenceEditor.SequenceEdit.Cut();
			}
		}


		public void Copy() 
		{
			if (tcSequence.SelectedTab==tpTextEdit)
			{
				sequenceEditor.SequenceEdit.Copy();
			}
		}


		public void Paste() 
		{
			if (tcSequence.SelectedTab==tpTextEdit)
			{
				sequenceEditor.SequenceEdit.Paste();
			}
		}


		public void SelectAll() 
		{
			if (tcSequence.SelectedTab==tpTextEdit)
			{
				sequenceEditor.SequenceEdit.SelectAll();
			}
		}

		public void CloseWithoutSaving()
		{//Used when closing all assays from menu
			// Clearing AssayEdited before Close makes OnClosing skip its save prompt, so pending
			// edits are discarded.
			assay.AssayEdited=false;
			this.Close();
		}


		protected override void OnClosing(CancelEventArgs args)
		{
			// The window is activated first so the prompts below appear over this assay.
			this.Activate();
			// Closing is refused while an analysis runs; args.Cancel keeps the window open.
			if (Analysing())
			{
				MessageBox.Show("Please stop analysis before closing the assay","Close Assay",MessageBoxButtons.OK);
				args.Cancel=true;
				return;
			}
			// Pending notes and description are flushed into the assay so AssayEdited is current
			// before it is tested.
			tbNotes_Leave(this,EventArgs.Empty);
			tbDescription_Leave(this,EventArgs.Empty);
            string assayName;
            // An assay without a path is named by AssayName in the prompt; a saved one is named by
            // PathToName.
            if (this.AssayObject.Path == null)
            {
                assayName = this.AssayObject.AssayName.ToString();
            }
            else
            {
                assayName = this.AssayObject.PathToName();
            }
            string message = "Do you want to save '" + assayName + "' before it is closed?";

			if (assay.AssayEdited)
			{
				DialogResult res=MessageBox.Show(this,message,"Unsaved data",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question);
        		// Cancel keeps the window open, No closes without saving, and Yes validates and
        		// saves first.
        		if (res==DialogResult.Cancel)
        		{
					args.Cancel=true;
					return;
        		}
        		else if (res==DialogResult.Yes)
        		{
			        // The main window's sequence info is validated before this window's. The first
			        // non-empty error text stops the close and is shown to the user.
			        string errorMessage = SingletonEventManager.Instance.MainWindowInstance.WriteSequenceInfoToAssay();
					if (errorMessage != string.Empty)
					{
						MessageBox.Show(this,"Before saving the assay, resolve the following errors:\n" + errorMessage,POPUPCAPTION,MessageBoxButtons.OK, MessageBoxIcon.Warning);
						args.Cancel=true;
						return;
					}	

			        errorMessage = this.WriteSequenceInfoToAssay();
					if (errorMessage != string.Empty)
					{
						MessageBox.Show(this,"Before saving the assay, resolve the following errors:\n" + errorMessage,POPUPCAPTION,MessageBoxButtons.OK, MessageBoxIcon.Warning);
						args.Cancel=true;
						return;
					}	
								

					// A failed or declined save from MainWindow.SaveAssay cancels the close.
					args.Cancel  =	!MainWindow.SaveAssay(assay);
					if (args.Cancel) return;
				}
			}

			// A still-running analysis thread is aborted so it does not keep working after the
			// window closes.
			if (analysisThread != null)
			{
				if (analysisThread.IsAlive)
				{
					analysisThread.Abort();
				}
			}
		}


		public void CloseAssay_Click(object sender, System.EventArgs e)
		{
			// The assay is removed from the parent project; any exception is ignored.
			try
            {
				parentProject.ProjectObject.RemoveAssay(assay);
			}
            catch {}
		}

		/// <summary>
		/// Returns true once a new analysis thread has started, and false when
		/// WriteSequenceInfoToAssay reports errors. showErrorMessage decides whether that error box
		/// appears and which entry point the thread runs.
		/// </summary>
		public bool StartCompleteDesign(bool showErrorMessage)
		{		
			string errorMessage = WriteSequenceInfoToAssay();
			if (errorMessage == string.Empty)
			{
				
                SingletonEventManager.Instance.MainWindowInstance.PrepareToRunAssay();
				
                // The text edit tab's Leave handler is run as if the user left it, before the
                // analysis starts.
                this.tpTextEdit_Leave(this.tpTextEdit,EventArgs.Empty);
                
                // A previous analysis is aborted before a new one starts. Its finally block
                // releases analysis_mutex if it held it, so the new thread is not blocked forever.
                if (analysisThread != null)
                {
                  if (analysisThread.IsAlive)
                  {
                          analysisThread.Abort();
                  }    
                }

				if (showErrorMessage)
				{
					analysisThread = new Thread(new ThreadStart(RunCompleteDesignDialogs));
				}
				else
				{
					analysisThread = new Thread(new ThreadStart(RunCompleteDesignNoDialogs));
				}
				analysisThread.Name ="analysisThread";
				// BelowNormal priority keeps the window's thread ahead of the design work.
				analysisThread.Priority = ThreadPriority.BelowNormal;
				analysisThread.Start();
                return true;
			}
			else
			{
				if (showErrorMessage)
				{
					MessageBox.Show(this,"Errors in sequence have to be resolved before analyzing.",POPUPCAPTION,MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
            return false;
		}

		/// <summary>
		/// Parameterless wrappers exist because ThreadStart takes no arguments; they fix the
		/// showErrorMessage flag.
		/// </summary>
		public void RunCompleteDesignNoDialogs()
		{
			RunCompleteDesign(false);
		}
		public void RunCompleteDesignDialogs()
		{
			RunCompleteDesign(true);
		}


		public void Error(string error, bool showbox)
		{
			// Called off the window's thread, PostToOwnThread reposts this same call there and
			// returns true, so the lines below run only on the window's thread.
			if (SingletonEventManager.PostToOwnThread(this, new Action<string, bool>(Error), error, showbox)) return;
			assay.SignalDesignFailed(error);
			if (showbox)
			{
				MessageBox.Show(this,error,POPUPCAPTION,MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}


		/// <summary>
		/// Runs on the analysis thread. Waiting on analysis_mutex queues designs so that only one
		/// holder runs RunComplete at a time, and the status bar shows the queued state until the
		/// mutex is acquired. Controls are touched only on the window's own thread (under Mono this
		/// thread breaks them), so what is shown is posted there.
		/// </summary>
		private void RunCompleteDesign(bool showErrorMessage)
		{
			// Becomes true only after WaitOne returns. For example, a Stop while the thread is
			// still queued leaves it false, and finally then releases nothing this thread does not
			// own.
			bool holdsMutex = false;
			try
			{
				try
				{
					BeginInvoke(new MethodInvoker(delegate
					{
					pbAnalysis.Value = 0;
					DisableControls();
					sbpErrorText.Text="Analysis queued, waiting for my turn";
					}));
					analysis_mutex.WaitOne();
					holdsMutex = true;
					BeginInvoke(new MethodInvoker(delegate { sbpErrorText.Text=string.Empty; }));

					assay.RunComplete();
					// Results are sorted with the assay's stored sort order, cast to the analysis
					// SortOrder enum, and its filter.
					assay.SortPrimerSetResults((Telvonix.SequenceFramework.Analysis.SortOrder)assay.SortOrder,assay.Filter);
			
					BeginInvoke(new MethodInvoker(EnableControls));
				}
				catch (Exception e)
				{
					// After a failure, EnableControls turns the report button on first; it is then
					// kept on only if combination results exist.
					BeginInvoke(new MethodInvoker(delegate
					{
					EnableControls();
					if (assay.Results.CombinationResults != null && assay.Results.CombinationResults.Count > 0)
					{
						imgBtnReport.Enabled = true;
					}
					else
					{
						imgBtnReport.Enabled = false;
					}
					}));
					// An abort, as from Stop or a restart, reports its message without a box; any
					// other failure shows one.
					if (e.GetBaseException() is ThreadAbortException)
					{
						Error(e.Message,false);
					}
					else
                    {
						Error(e.Message,true); 
					}
				}
			}
			catch
			{
				// A ThreadAbortException is raised again at the end of the inner catch, so an
				// aborted run also lands here and signals failure a second time with an empty
				// message and no box.
				Error("",false);
			}
			finally
			{
				// Released after a run, a failure and a Stop alike: an aborted thread runs this too.
				if (holdsMutex)
					analysis_mutex.ReleaseMutex();
			}
		}


		private void DisableControls()
		{
			// Editing controls are locked for the run, and only the Stop button stays enabled.
			pbAnalysis.Value = 0;
			this.Cursor = Cursors.AppStarting;
			imgBtnAnalyse.AnimateImage();
			imgBtnAnalyse.Enabled=false; 
			sbpErrorText.Text = string.Empty;

			cbAssayType.Enabled=false;
            sequenceEditor.Enabled = false;
			primerView.Enabled=false;
			imgBtnImport.Enabled = false;
			imgBtnReport.Enabled = false;
			imgBtnSettings.Enabled = false;
			imgBtnSave.Enabled = false;
			imgBtnStop.Enabled = true;
			primerView.Locked=true;
		}

		private void EnableControls()
		{
			// Reverses DisableControls. It enables the report button unconditionally; the failure
			// path in RunCompleteDesign then corrects it.
			pbAnalysis.Value=0;
			this.Cursor = Cursors.Default;
			imgBtnAnalyse.Enabled=true;
			imgBtnAnalyse.stopAnimation();
			sbpErrorText.Text = string.Empty;
			cbAssayType.Enabled=true;
            sequenceEditor.Enabled = true;
            imgBtnImport.Enabled = true;
			imgBtnReport.Enabled=true;
			imgBtnSettings.Enabled=true;
			imgBtnSave.Enabled=true;
			imgBtnStop.Enabled=false;
			primerView.Locked=false;
			primerView.Enabled=true;
		}


		private void UpdateTextEditMenu()
		{
			// Every item starts disabled except Paste and is then enabled from the regions, the
			// mode and the selection.
			mnSetTargetTextbox.Enabled=false;			
			mnSetForwardPCRRegion.Enabled=false;
			mnSetReversePCRRegion.Enabled=false;
			mnPaste.Enabled = true;
			mnCut.Enabled=false;
			mnCopy.Enabled=false;
			mnCopyRawSequence.Enabled=false;
			mnPCRRegionsTextEdit.Enabled=false;
			mnTargetRegionTextEdit.Enabled=false;
			if (!assay.Sequence.TargetRegion.IsEmpty)
			{
				mnClearTargetTextbox.Enabled=true;
			}
			else
			{
				mnClearTargetTextbox.Enabled=false;
			}
			if (!assay.Sequence.ForwardPCRPrimerRegion.IsEmpty || !assay.Sequence.ReversePCRPrimerRegion.IsEmpty)
			{
				mnClearPCRRegion.Enabled=true;
				mnViewPCRRegions.Enabled=true;
			}
			else
			{
				mnClearPCRRegion.Enabled=false;
				mnViewPCRRegions.Enabled=false;
			}

			// Region editing from the text box is offered only in edit mode; in any other mode
			// Revert is offered instead.
			if (mode==Mode.Edit)
			{
				mnRevert.Enabled=false;
				mnPCRRegionsTextEdit.Enabled	= true;
				mnTargetRegionTextEdit.Enabled	= true;
			}
			else 
			{
				mnRevert.Enabled=true;
			}
			if (sequenceEditor.SequenceEdit.Text.Length > 0)
			{
				mnCopyRawSequence.Enabled = true;
			}
			if (sequenceEditor.SequenceEdit.SelectedText.Length > 0)
			{
				mnCut.Enabled=true;
				mnCopy.Enabled=true;
				if (mode==Mode.Edit)
				{
					// The region positions come from primerView's selection, although the guard
					// above checks the text box selection.
					int selStart = primerView.SelectionStart;
					int selEnd = primerView.SelectionStart + primerView.SelectionLength;
					
					// Set target needs the selection to start at or after the forward PCR region's
					// end, end at or before the reverse region's start, and pass
					// CheckPrimerValidity with an empty result. For example, with a forward region
					// ending at 40 and a reverse one starting at 200, a selection from 50 to 120
					// qualifies and one from 30 to 60 does not.
					if (assay.Sequence.ForwardPCRPrimerRegion.IsEmpty || selStart >= assay.Sequence.ForwardPCRPrimerRegion.End)
					{
						if (assay.Sequence.ReversePCRPrimerRegion.IsEmpty || selEnd <= assay.Sequence.ReversePCRPrimerRegion.Start)
						{
							if (assay.CheckPrimerValidity(assay.ActiveSequencingPrimer, assay.ActiveFwdPCRPrimer,assay.ActiveRevPCRPrimer, new Telvonix.SequenceFramework.Analysis.Region(primerView.SelectionStart,primerView.SelectionLength) )=="")
							{
								mnSetTargetTextbox.Enabled=true;
							}
						}
					}

					// A forward PCR region must end at or before the target's start, and a reverse
					// one start at or after its end. With a target from 100 to 150, a selection
					// from 60 to 100 can be forward and one from 150 to 180 reverse.
					if (assay.Sequence.TargetRegion.IsEmpty || selEnd <= assay.Sequence.TargetRegion.Start)
					{
						mnSetForwardPCRRegion.Enabled=true;
					}
					if (assay.Sequence.TargetRegion.IsEmpty || selStart >= assay.Sequence.TargetRegion.End)
					{
						mnSetReversePCRRegion.Enabled=true;
					}
				}
			}

			// Subscribers are told after the Enabled states are final, so they can read them.
			if(this.SetTextEditOptionsChanged != null)
			{
				this.SetTextEditOptionsChanged(this, EventArgs.Empty);
			}
		}


		private void UpdatePrimerViewMenu()
		{
			//Default all menu to true and check constraints later
			mnSetTargetView.Enabled=true;
			mnSetForwardPCRRegionView.Enabled=true;
			mnSetReversePCRRegionView.Enabled=true;
			if (!assay.Sequence.TargetRegion.IsEmpty)
			{
				mnClearTargetRegion.Enabled=true;
			}
			else
			{
				mnClearTargetRegion.Enabled=false;
			}
			if (!assay.Sequence.ForwardPCRPrimerRegion.IsEmpty || !assay.Sequence.ReversePCRPrimerRegion.IsEmpty)
			{
				mnClearPCRRegions.Enabled=true;
				mnViewPCRRegions.Enabled=true;
			}
			else
			{
				mnClearPCRRegions.Enabled=false;
				mnViewPCRRegions.Enabled=false;
			}

			// Here a selection ending exactly at the reverse region's start already blocks set
			// target. For example, with the reverse region starting at 200, a selection ending at
			// 200 cannot become the target.
			if (primerView.SelectionLength>0)
			{
				// menuItem9 and menuItem12 are enabled whenever something is selected.
				menuItem9.Enabled = true;
				menuItem12.Enabled = true;
				int	selStart = primerView.SelectionStart ;
				int	selEnd = primerView.SelectionStart + primerView.SelectionLength  ;

				//constraints target region
       			if (!assay.Sequence.ForwardPCRPrimerRegion.IsEmpty && selStart < assay.Sequence.ForwardPCRPrimerRegion.End)
					mnSetTargetView.Enabled=false;
				if (!assay.Sequence.ReversePCRPrimerRegion.IsEmpty && selEnd >= assay.Sequence.ReversePCRPrimerRegion.Start)
					mnSetTargetView.Enabled=false;
				if (!assay.Sequence.TargetRegion.IsEmpty && selEnd >assay.Sequence.TargetRegion.Start)
					mnSetForwardPCRRegionView.Enabled=false;
				if (!assay.Sequence.TargetRegion.IsEmpty && selStart < assay.Sequence.TargetRegion.End)
					mnSetReversePCRRegionView.Enabled=false;

				string parameterError = assay.CheckPrimerValidity(assay.ActiveSequencingPrimer, assay.ActiveFwdPCRPrimer,assay.ActiveRevPCRPrimer, new Telvonix.SequenceFramework.Analysis.Region(primerView.SelectionStart,primerView.SelectionLength));
				if  (parameterError.Length>0) mnSetTargetView.Enabled=false;
			}

			mnBiotinPCRPrimer.Enabled = false;
			mnNoBiotinPCRPrimer.Enabled = false;
			mnSetPrimer.Enabled = false;
			mnSetSequencingPrimer.Enabled = false;
			// SequencingPrimer is the fallback. A selection that is neither upstream, downstream
			// nor inside a PCR region keeps it, and no switch case matches, so all four primer
			// items stay disabled.
			PrimerType primerType=PrimerType.SequencingPrimer;
			
			if (primerView.SelectionLength>0)
			{
				int	selStart = primerView.SelectionStart ;
				int	selEnd = primerView.SelectionStart + primerView.SelectionLength  ;

				if (IsUpstream(selEnd))
				{
					primerType=PrimerType.ForwardPCRPrimer;
				}
				else if (IsDownstream(selStart))
				{
					primerType=PrimerType.ReversePCRPrimer;
				}
					
				//constraints target region
				else if (assay.Sequence.TargetRegion.IsEmpty)
				{
					// Without a target region, a selection lying wholly inside the forward or
					// reverse PCR region is classed by that region.
					if ((selStart >= assay.Sequence.ForwardPCRPrimerRegion.Start) && (selEnd <= assay.Sequence.ForwardPCRPrimerRegion.End))
					{//Upstream PCR-primer
						primerType=PrimerType.ForwardPCRPrimer;
					}
					else if ((selStart >= assay.Sequence.ReversePCRPrimerRegion.Start) && (selEnd <= assay.Sequence.ReversePCRPrimerRegion.End))
					{//Downstream PCR-primer
						primerType=PrimerType.ReversePCRPrimer;
					}
				}
				switch(primerType)
				{
					case PrimerType.ForwardPCRPrimer : 
					{
						mnSetPrimer.Enabled = true;
						
						// With no active PCR primers, the selection may also become the sequencing
						// primer. If no sequencing primer exists either, both biotin choices are
						// offered.
						if (this.assay.ActiveFwdPCRPrimer == null && this.assay.ActiveRevPCRPrimer == null)
						{
							mnSetSequencingPrimer.Enabled = true;
							if (this.assay.ActiveSequencingPrimer == null)
							{
								mnNoBiotinPCRPrimer.Enabled = true;
								mnBiotinPCRPrimer.Enabled = true;
							}
						}

						// If the reverse primer is biotinylated, this forward selection can be set
						// unbiotinylated or as the sequencing primer. If forward is already the
						// biotinylated side, only the biotin option is added; with neither, all
						// three are offered.
						if (this.assay.BiotinylatedPrimer == PrimerType.ReversePCRPrimer)
						{
							mnNoBiotinPCRPrimer.Enabled = true;
							mnSetSequencingPrimer.Enabled = true;
						}
						else if (this.assay.BiotinylatedPrimer == PrimerType.ForwardPCRPrimer)
						{
							mnBiotinPCRPrimer.Enabled = true;
						}
						else
						{
							mnNoBiotinPCRPrimer.Enabled = true;
							mnBiotinPCRPrimer.Enabled = true;
							mnSetSequencingPrimer.Enabled = true;
						}

						// A selection starting before the forward primer's priming position cannot
						// become the sequencing primer, and one starting after the sequencing
						// primer's position cannot become a PCR primer.
						if (primerView.ForwardPCRPrimer != null && selStart < primerView.ForwardPCRPrimer.GlobalPrimingPosition)
						{
							mnSetSequencingPrimer.Enabled = false;
						}
						if (primerView.SequencingPrimer !=null && selStart > primerView.SequencingPrimer.GlobalPrimingPosition)
						{
							mnSetPrimer.Enabled = false;
						}
						break;
					}
					case PrimerType.ReversePCRPrimer : 
					{
						mnSetPrimer.Enabled = true;

						if (this.assay.ActiveFwdPCRPrimer == null && this.assay.ActiveRevPCRPrimer == null)
						{
							mnSetSequencingPrimer.Enabled = true;
							if (this.assay.ActiveSequencingPrimer == null)
							{
								mnNoBiotinPCRPrimer.Enabled = true;
								mnBiotinPCRPrimer.Enabled = true;
							}
						}

						// Mirror of the forward case, with the roles of the forward and reverse
						// biotinylated primers swapped.
						if (this.assay.BiotinylatedPrimer == PrimerType.ForwardPCRPrimer)
						{
							mnNoBiotinPCRPrimer.Enabled = true;
							mnSetSequencingPrimer.Enabled = true;
						}
						else if (this.assay.BiotinylatedPrimer == PrimerType.ReversePCRPrimer)
						{
							mnBiotinPCRPrimer.Enabled = true;
						}
						else
						{
							mnNoBiotinPCRPrimer.Enabled = true;
							mnBiotinPCRPrimer.Enabled = true;
							mnSetSequencingPrimer.Enabled = true;
						}


						// Reverse checks use end positions. For example, a reverse primer at 300
						// with length 20 ends at 320, so a selection ending at 325 cannot become
						// the sequencing primer.
						if (primerView.ReversePCRPrimer != null && selEnd > (primerView.ReversePCRPrimer.GlobalPrimingPosition + primerView.ReversePCRPrimer.Length))
						{
							mnSetSequencingPrimer.Enabled = false;
						}
						if (primerView.SequencingPrimer !=null && selEnd < (primerView.SequencingPrimer.GlobalPrimingPosition + primerView.SequencingPrimer.Length))
						{
							mnSetPrimer.Enabled = false;
						}
						break;
					}
				}

				// The event is raised only when something is selected; with an empty selection
				// subscribers are not told.
				if(this.SetPrimerViewOptionsChanged != null)
				{
					SetPrimerViewOptionsChanged(this, EventArgs.Empty);
				}
			}
		}

    	private void mnSetTargetView_Click(object sender, System.EventArgs e)
    	{
		    try
		        {
			        if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?"))
		            {
				        // suppressSelectionEvent stays true while the region is set and the menu
				        // refreshed. It is reset on NorlaroException too, so it is not left true.
				        this.suppressSelectionEvent = true ;
				        if (primerView.SelectionLength>0)
				        {
					        SetRegions(SequenceRegion.Target); 
				        }
				        else
				        {
                            // An empty selection only warns; the code still refreshes and
                            // re-analyzes the active primer set.
                            MessageBox.Show(this, "Please, mark a region", POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				        }

                        this.setParseAppearance();
				        this.UpdatePrimerViewMenu();
				        this.suppressSelectionEvent = false ;
				        assay.RemoveAnalysisResultFromActivePrimers(false);
				        assay.ReAnalyzeActivePrimerSet();
		            }
		        }
		        catch (NorlaroException ex)
		        {
                    this.suppressSelectionEvent = false ;
                    MessageBox.Show(this, "Could not set target region.\n" + ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		        }
    	}


		private void mnSetTargetTextbox_Click(object sender, System.EventArgs e)
		{
			try
			{
                if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?"))
	            {
			        // Unlike the primer view version, there is no selection check and no
			        // suppressSelectionEvent, because the menu item is enabled only for a valid
			        // selection.
			        SetRegions(SequenceRegion.Target);
			        this.UpdateTextEditMenu();
			        assay.RemoveAnalysisResultFromActivePrimers(false);
			        assay.ReAnalyzeActivePrimerSet();
	                }
		        }
		        catch (NorlaroException ex)
		        {
                    MessageBox.Show(this, ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		        }
		}


		private void mnClearTargetRegion_Click(object sender, System.EventArgs e)
		{
            try
            {
                if (ClearAnalysisResults("Primers and assay results will be lost if region is changed  \nDo you want to proceed?"))
                {
                    // Clearing the target passes true to RemoveAnalysisResultFromActivePrimers,
                    // matching the prompt that primers are lost, and nothing is re-analyzed.
                    assay.Sequence.TargetRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                    this.UpdatePrimerViewMenu();
                    assay.RemoveAnalysisResultFromActivePrimers(true);
                }
            }
            catch (NorlaroException ex)
            {
                MessageBox.Show(this, ex.Message, POPUPCAPTION);
            }
		}


		private void mnSetForwardPCRRegionView_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?"))
				{
					this.suppressSelectionEvent = true ;
					SetRegions(SequenceRegion.ForwardPCRRegion);
					// Setting a PCR region also shows the regions in the primer view and marks
					// PCRRegionsChecked on the assay.
					this.primerView.PrimerRegionState = PrimerRegionState.Visible ;
					assay.PCRRegionsChecked = true ;
					UpdatePrimerViewMenu();
					this.suppressSelectionEvent = false ;
					assay.RemoveAnalysisResultFromActivePrimers(false);
					assay.ReAnalyzeActivePrimerSet();
				}
			}
			catch (NorlaroException ex)
			{
				this.suppressSelectionEvent = false ;
				MessageBox.Show(this,ex.Message,POPUPCAPTION);
			}
		}


		private void mnSetForwardPCRRegion_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?"))
				{
					// The text edit counterpart of the forward region handler refreshes the text
					// edit menu instead and does not touch suppressSelectionEvent.
					SetRegions(SequenceRegion.ForwardPCRRegion);
					this.primerView.PrimerRegionState = PrimerRegionState.Visible ;
					assay.PCRRegionsChecked = true ;
					UpdateTextEditMenu();
					assay.RemoveAnalysisResultFromActivePrimers(false);
					assay.ReAnalyzeActivePrimerSet();
				}
			}
			catch (NorlaroException ex)
			{
				MessageBox.Show(this,ex.Message,POPUPCAPTION);
			}

		}

		private void mnSetReversePCRRegion_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?"))
				{
					// Same flow as the forward region from the text box, applied to the reverse
					// PCR region.
					SetRegions(SequenceRegion.ReversePCRRegion);
					this.primerView.PrimerRegionState = PrimerRegionState.Visible ;
					assay.PCRRegionsChecked = true ;
					UpdateTextEditMenu();
					assay.RemoveAnalysisResultFromActivePrimers(false);
					assay.ReAnalyzeActivePrimerSet();
				}
			}
			catch (NorlaroException ex)
			{
				MessageBox.Show(this,ex.Message,POPUPCAPTION);
			}
		}
    }
}
