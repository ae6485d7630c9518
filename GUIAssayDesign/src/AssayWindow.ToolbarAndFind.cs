/*
 * Handles the assay window's user events: sequence editor feedback that moves between edit and
 * parse modes, status bar position updates as tabs and selections change, toolbar and context menu
 * actions, primer view zoom, and a find panel that searches the sequence. Typing or pressing
 * Return in parse mode asks, through ClearAnalysisResults, before discarding analysis results and
 * entering edit mode; Return outside parse mode, Revert and leaving the text tab go back to parse
 * mode. The last normalized search string is kept in findString so F3 and Shift+F3 can repeat it.
 * Many handlers catch and ignore every exception.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;

using FrameworkAssayDesign;

namespace GUIAssayDesign
{
	public partial class AssayWindow : Form
	{
		private static System.Threading.Mutex analysis_mutex = new System.Threading.Mutex();

        delegate void ShowAnalysisResults(PrimerCollection primers, int intTab, bool switchTab);

        #region Eventhandlers
        /// <summary>
        /// Only feedback events arriving outside edit mode are checked. If the user agrees to lose
        /// results, the window enters edit mode and the active primers drop their analysis results;
        /// if not, the event is marked Handled so the sender sees the change was declined.
        /// Framework exceptions are shown in a message box.
        /// </summary>
        private void OnTextChanging(object o, System.EventArgs e)
		{
			if(e is FeedBackEventArgs && mode != AssayWindow.Mode.Edit)
			{
				try
				{
					if(ClearAnalysisResults("Primers and assay results will be lost if sequence is edited. \nDo you want to proceed?"))
					{
						SetEditMode();
						this.assay.RemoveAnalysisResultFromActivePrimers(true);
					}
					else
					{
						((FeedBackEventArgs)e).Handled = true;
					}
				}
				catch(NorlaroException ex)
				{
					MessageBox.Show(this, ex.Message, POPUPCAPTION);
				}
			}
		}

		/// <summary>
		/// Return works as a toggle: outside parse mode it parses the text again; in parse mode it
		/// asks before discarding assay results and switches to edit mode, as OnTextChanging does.
		/// </summary>
		private void OnTextBoxReturn(object o, System.EventArgs e)
		{
			if(e is FeedBackEventArgs)
			{
				if(mode != Mode.Parse)
				{
					SetParseMode(false);
				}
				else
				{
					try
					{
						if(ClearAnalysisResults("Assay results will be lost if sequence is edited \nDo you want to proceed?"))
						{
							SetEditMode();
							this.assay.RemoveAnalysisResultFromActivePrimers(true);
						}
						else
						{
							((FeedBackEventArgs)e).Handled = true;
						}
					}
					catch(NorlaroException ex)
					{
						MessageBox.Show(this, ex.Message, POPUPCAPTION);
					}
				}
			}
		}

		/// <summary>
		/// The previous polymorphism tooltip is disposed on every call and rebuilt only in parse
		/// mode, when the hovered index falls inside a polymorphism.
		/// </summary>
		private void OnMouseIdxChanged(object o, MouseEventArgs e)
		{
			this.ttPoly.Dispose();
			if(e != null)
			{
				if(mode == Mode.Parse)
				{
					if(e is MouseIdxEventArgs)
					{
						string toolTipText;
						int index = ((MouseIdxEventArgs)e).Index;
						int start, stop;
						ICollection clones = this.assay.Sequence.GetPolymorphisms();
						foreach(CPolymorphism pol in clones)
						{
							start = pol.Position;
							// The span is inclusive, e.g. position 10 with a 3-base preferred
							// allele covers indices 10 to 12.
							stop = (start + pol.PreferredAllele.Length) -1;
							if(index >= start && index <= stop)
							{
								ttPoly = new System.Windows.Forms.ToolTip(this.components);
								ttPoly.InitialDelay = EMSIZE;
								// Repeats show a placeholder and their length instead of the
								// allele representation; in both forms the position is mapped to
								// preferred-allele notation and made 1-based.
								if(pol.Polymorphism.Type == SubsequenceType.Repeat)
								{
									toolTipText = pol.Name + ": NNN..NN\nPosition: " + (sequenceEditor.SequenceEdit.MapPosition(pol.Position, SequenceOutputNotation.PreferredAllele) + 1).ToString() + "\nLength: " + pol.Polymorphism.Length.ToString();
								}
								else
								{
									toolTipText = pol.Name + ": " + pol.Representation.ToString() + "\nPosition: " + (sequenceEditor.SequenceEdit.MapPosition(pol.Position, SequenceOutputNotation.PreferredAllele) + 1).ToString();
								}
								ttPoly.SetToolTip(this.sequenceEditor.SequenceEdit, toolTipText);
							}
						}
					}
				}
			}
		}

		private void OnRevertPressed(object o, System.EventArgs e)
		{
			if(mode == Mode.Edit)
			{
				SetParseMode(false);
			}

		}

		private void OnInitialTextSet(object o, System.EventArgs e)
		{
			SetParseMode(false);
		}

		/// <summary>
		/// In parse mode the selection indices are used directly; otherwise both ends are mapped
		/// into preferred-allele notation and the length is their difference.
		/// </summary>
		private void OnSelectionChanged(object o, System.EventArgs e)
		{
			// suppressSelectionEvent lets code change the selection without the status bar and primer
			// view following it.
			if( !( suppressSelectionEvent))
			{
				int start, stop, len;
				if(mode == Mode.Parse)
				{
					start = sequenceEditor.SequenceEdit.SelectionStart;
					len = sequenceEditor.SequenceEdit.SelectionLength;
				}
				else
				{
					start = sequenceEditor.SequenceEdit.MapPosition(sequenceEditor.SequenceEdit.SelectionStart, SequenceOutputNotation.PreferredAllele);
					stop = sequenceEditor.SequenceEdit.MapPosition((sequenceEditor.SequenceEdit.SelectionLength) + sequenceEditor.SequenceEdit.SelectionStart, SequenceOutputNotation.PreferredAllele);
					len = stop - start;
				}
				// A negative start shows "--". Otherwise the shown position is 1-based and shifted
				// by the sequence offset, e.g. start 4 with offset 100 shows 105, and the primer
				// view selects at least one base.
				if ( start >= 0)
				{
					int displayPosition = start + this.sequenceEditor.SequenceEdit.SequenceOffset + 1;
					this.sbpBasePosition.Text = "Position: "+displayPosition.ToString();
					primerView.Select(start, (len > 0) ? len : 1);
				}
				else
				{
					this.sbpBasePosition.Text = "Position: --";
				}
				
			}

			// Runs even while selection events are suppressed, so the edit menu state still
			// follows the selection.
			UpdateTextEditMenu();
		}
        #endregion

        #region Updategui
        /// <summary>
        /// The status bar position depends on the tab: the text tab uses the editor caret, the
        /// sequence tab uses the primer view selection only when it has a template, and the notes
        /// tab clears it.
        /// </summary>
        private void SelectedTabChanged(object sender, System.EventArgs e)
		{
			int s;
			if((object)this.tcSequence.SelectedTab == (object)this.tpTextEdit)
			{
				if(this.sequenceEditor.SequenceEdit.Text.Length > 0)
				{
					s = this.sequenceEditor.SequenceEdit.SelectionStart  + this.sequenceEditor.SequenceEdit.SequenceOffset + 1;
					this.sbpBasePosition.Text = "Position: " + s.ToString();
				}
				else
				{
					this.sbpBasePosition.Text =string.Empty;
				}
				this.sequenceEditor.SequenceEdit.Focus();
			}
			if((object)this.tcSequence.SelectedTab == (object)this.tpSequence)
			{
				if(this.primerView.Template != null)
				{
					s = this.primerView.SelectionStart + this.primerView.SequenceOffset + 1;
					this.sbpBasePosition.Text = "Position: " + s.ToString();
				}
				else
				{
					this.sbpBasePosition.Text =string.Empty;
				}
				
			}
			if((object)this.tcSequence.SelectedTab == (object)this.tpNotes)
			{
				this.sbpBasePosition.Text = string.Empty;
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			if((object)this.tcSequence.SelectedTab == (object)this.tpTextEdit)
			{
				 this.sequenceEditor.SequenceEdit.Focus(); //Focus has to be set on Activation, or the style of the selection will not be redrawn
			}
			base.OnActivated (e);
		}

		/// <summary>
		/// Leaving the text tab returns to parse mode unless already there and clears the position
		/// text.
		/// </summary>
		private void tpTextEdit_Leave(object sender, System.EventArgs e)
		{
			try
			{
				if (mode != Mode.Parse)
				{
					SetParseMode(false);
				}
				this.sbpBasePosition.Text = string.Empty;
			}
			catch
			{
			}
		}
		#endregion 

		/*************/
		/*Toolbar events*/
		/*************/
		#region Toolbar
		private void OnAnalyseClick(object sender, System.EventArgs e)
		{
			base.Focus();
			StartCompleteDesign(true);
		}

		/// <summary>
		/// A new Report window is opened on each click, but only when the assay has results.
		/// </summary>
		private void OnReportClick(object sender, System.EventArgs e)
		{
			try
			{
				base.Focus();
				if(this.assay != null && this.assay.Results != null)
				{
					this.report = new Report(this.assay);
					this.report.Show();
				}
			}
			catch 
			{
			}
			
		}

		private void OnImportClick(object sender, System.EventArgs e)
		{
			base.Focus();
			try
			{
                // Confirmation is asked only when something would be lost: combination results,
                // any active primer, or editor text. Cancelling leaves the assay untouched.
                if (assay.Results.CombinationResults != null && assay.Results.CombinationResults.Count > 0 ||
                    assay.ActiveFwdPCRPrimer != null || 
                    assay.ActiveRevPCRPrimer != null || 
                    assay.ActiveSequencingPrimer != null || 
                    SequenceEditTextBox.Text != "")
                {
                    if (MessageBox.Show("This assay will be replaced with the imported data", "Assay Import", MessageBoxButtons.OKCancel) != DialogResult.OK)
                        return;
                }
                
                // Results are removed before importing, and the report button is disabled because
                // no results remain.
                assay.ForceRemovalOfAnalysisResults();
				imgBtnReport.Enabled = false;
				if(ImportSequence())
				{
					// After a successful import only the primers' results are cleared.
					assay.RemoveAnalysisResultFromActivePrimers(true); // remove result from primers not sequence.
				}
            }
			catch(NorlaroException ex)
            {
                MessageBox.Show(this, ex.Message, POPUPCAPTION);
            }
        }
                
        /// <summary>
        /// notify is set when an analysis thread is still running or combination results exist, and
        /// is handed to the settings dialog.
        /// </summary>
        private void OnSettingsClick(object sender, System.EventArgs e)
		{
			bool notify = false;
			base.Focus();
            
            if (this.assay.Results != null)
			{
				if (this.analysisThread != null && analysisThread.IsAlive || this.assay.Results.CombinationResults != null && assay.Results.CombinationResults.Count > 0)
				{
					notify = true;
				}
			}
		
			AssaySettings Settings = new AssaySettings(this.assay, this.parentProject.ProjectObject, notify, false);
            // The dialog is modal, so Activate runs only after it closes.
            Settings.ShowDialog();
			Settings.Activate();
		}

		/// <summary>
		/// Aborts the analysis thread and clears the Analyzing flag; does nothing when no thread
		/// was ever started.
		/// </summary>
		public void OnStopClick(object sender, System.EventArgs e)
		{
			base.Focus();
			if (analysisThread != null)
			{
				analysisThread.Abort(); 
				AssayObject.Analyzing = false; 
			}
		}

		/// <summary>
		/// The save button is disabled during the save and re-enabled on both the normal and the
		/// exception path.
		/// </summary>
		private void OnSaveClick(object sender, System.EventArgs e)
		{
			try
			{
				this.imgBtnSave.Enabled = false;
				base.Focus();
				string ret = WriteSequenceInfoToAssay();
				// An empty return from WriteSequenceInfoToAssay is treated as success; any other
				// string skips saving.
				if (ret == string.Empty)
				{
					SingletonEventManager.Instance.MainWindowInstance.WriteSequenceInfoToAssay();
					bool saved = MainWindow.SaveAssay(AssayObject);
					if (saved)
					{
						// On a successful save the assay name is taken from its path and shown in
						// the caption of the window two levels up.
						AssayObject.AssayName = AssayObject.PathToName();
						this.Parent.Parent.Text = "Assay Design - " + AssayObject.AssayName;
					}
				}
				this.imgBtnSave.Enabled = true;
			}
			catch
			{
				this.imgBtnSave.Enabled = true;
			}
		}
		#endregion
		#region contextMenu
	
        /// <summary>
        /// The three primer menu items share one pattern: framework exceptions become warning
        /// boxes; the flag passed to SetPCRPrimer selects biotin or no biotin.
        /// </summary>
        private void mnSetSequencingPrimer_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetSequencingPrimer();
            }
            catch (NorlaroException ex)
            {
                MessageBox.Show(this, ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void mnBiotinPCRPrimer_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetPCRPrimer(true);
            }
            catch (NorlaroException ex)
            {
                MessageBox.Show(this, ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void mnNoBiotinPCRPrimer_Click(object sender, System.EventArgs e)
        {
            try
            {
                SetPCRPrimer(false);
            }
            catch (NorlaroException ex)
            {
                MessageBox.Show(this, ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        /*************/
        /*Other events*/
        /*************/
        #region Events
        private void txtUserName_Leave(object sender, System.EventArgs e)
		{
			try
			{
				this.assay.User = this.txtUserName.Text;
			}
			catch
			{
			}
		}

		private void mnRevert_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.sequenceEditor.SequenceEdit.Revert();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Zoom in grows the font by one point only while it is below 18 points, so 17 becomes 18
		/// and further clicks do nothing.
		/// </summary>
		private void mnZoomIn_Click(object sender, System.EventArgs e)
		{
			try
			{
				Font curFont = this.primerView.Font;
				if (curFont.SizeInPoints < 18.0F)
				{
					float nFontSize = curFont.SizeInPoints + 1.0F;
					this.primerView.Font = new Font(curFont.FontFamily, nFontSize); 
					this.primerView.Refresh();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Zoom out shrinks by one point only while above 6 points.
		/// </summary>
		private void mnZoomOut_Click(object sender, System.EventArgs e)
		{
			try
			{
				Font curFont = this.primerView.Font;
				if (curFont.SizeInPoints > 6.0F)
				{
					float nFontSize = curFont.SizeInPoints - 1.0F;
					this.primerView.Font = new Font(curFont.FontFamily, nFontSize); 
					this.primerView.Refresh();
				}
			}
			catch
			{
			}
		}

		private void OnGotFocus(object sender, System.EventArgs e)
		{
			if((object)this.tcSequence.SelectedTab == (object)this.tpTextEdit)
			{
				this.sequenceEditor.SequenceEdit.Focus();
			}
		}

		#endregion

		#region keyboard::find
		/// <summary>
		/// The panel is shown at a fixed height of 72; btnClose hides it by setting the height to
		/// 0.
		/// </summary>
		public void ShowFind()
		{
			this.pnlFind.Visible = true;
			this.pnlFind.Height = 72;
		}

		/// <summary>
		/// F3 repeats the last search, backwards with Shift, only when a search string exists; the
		/// return skips the zoom checks. Zoom needs Control alone with plus or minus from the main
		/// keys or the keypad.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown (e);
			try
			{
				if(e.KeyCode == Keys.F3) //FindNext
				{
					if (findString != null  && findString.Length > 0)
					{
						if ((e.Modifiers & Keys.Shift) == Keys.Shift)
						{
							this.FindPrevious(findString);
						}
						else
						{
							this.FindNext(findString);
						}
						return;
					}
				}
				if((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add))
				{
					mnZoomIn_Click(this, EventArgs.Empty);
				}
				if((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract))
				{
					mnZoomOut_Click(this, EventArgs.Empty);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// The search string is uppercased with whitespace removed and stored for F3. The preferred
		/// sequence is searched, or when empty the editor text without spaces and line breaks.
		/// </summary>
		private void FindNext(string find)
		{
			this.sbpErrorText.Text = string.Empty;
			this.findString = Sequence.RemoveWhitespaces(find.ToUpper());
			string s = this.assay.Sequence.Preferred;
			if(s == null || s.Length == 0)
			{
				s = this.sequenceEditor.SequenceEdit.Text.Replace(" ", string.Empty);
				s = s.Replace("\r", string.Empty);
				s = s.Replace("\n", string.Empty);
			}
			int start = this.sequenceEditor.SequenceEdit.SelectionStart;
			// With a selection the search starts one past its start, so the current match is not
			// found again.
			if(sequenceEditor.SequenceEdit.SelectionLength > 0)
			{
				start++;
			}
			if(s.Length >= start)
			{
				int index = s.IndexOf(findString, start);
				if(index >- 1)
				{
					this.sequenceEditor.SequenceEdit.Select(index, findString.Length);
					this.sequenceEditor.Focus();
					this.primerView.CenterPosition(index);
				}
				else
				{
					// Resetting the selection to 0 makes the next search start from the top.
					this.sequenceEditor.SequenceEdit.Select(0,0);
					this.sbpErrorText.Text = "Not found.";
				}
			}
			else
			{
				this.sequenceEditor.SequenceEdit.Select(0,0);
				FindNext(this.findString);
			}
		}

		/// <summary>
		/// Only text before the caret is searched, by LastIndexOf on that prefix, so a match must
		/// end before the caret: with the caret at 10, "ACG" at 7 to 9 is found. Math.Min keeps
		/// Substring inside the sequence.
		/// </summary>
		private void FindPrevious(string find)
		{
			this.sbpErrorText.Text = string.Empty;
			this.findString = Sequence.RemoveWhitespaces(find.ToUpper());
			string s = this.assay.Sequence.Preferred;
			if(s == null || s.Length == 0)
			{
				s = this.sequenceEditor.SequenceEdit.Text.Replace(" ", string.Empty);
				s = s.Replace("\r", string.Empty);
				s = s.Replace("\n", string.Empty);
			}
			int start = this.sequenceEditor.SequenceEdit.SelectionStart; 
			s = s.Substring(0, Math.Min(start, s.Length));
			int index = s.LastIndexOf(this.findString);
			if(index >- 1)
			{
				this.sequenceEditor.SequenceEdit.Select(index, findString.Length);
				this.sequenceEditor.Focus();
				this.primerView.CenterPosition(index);
			}
			else
			{
				// Moving the caret to the end makes the next backward search start from the
				// bottom.
				this.sequenceEditor.SequenceEdit.Select(this.sequenceEditor.SequenceEdit.Text.Length, 0);
				this.sbpErrorText.Text = "Not found.";
			}
        }

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				FindNext(ReadTheSearchStringFromGUI());
			}
			catch
			{
			}
		}

		private void btnPrevious_Click(object sender, System.EventArgs e)
		{		
			try
			{
				FindPrevious(ReadTheSearchStringFromGUI());
			}
			catch
			{
			}
		}

		/// <summary>
		/// The typed text is uppercased, then transformed by the exact text of the chosen
		/// direction; reverse complementary applies reverse then complement, and any other item
		/// leaves the text as typed.
		/// </summary>
		private string ReadTheSearchStringFromGUI()
		{
			string findstr = this.txtFind.Text.ToUpper();

			if (this.cbSearchDirection.SelectedItem.ToString() == "Reverse sequence")
			{
				findstr = Sequence.GetReverseSequence(findstr);
			}
			else if (this.cbSearchDirection.SelectedItem.ToString() == "Forward complementary sequence")
			{
				findstr = Sequence.GetComplementarySequence(findstr);
			}
			else if (this.cbSearchDirection.SelectedItem.ToString() == "Reverse complementary sequence")
			{
				findstr = Sequence.GetReverseSequence(findstr);
				findstr = Sequence.GetComplementarySequence(findstr);
			}

			return findstr;
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.pnlFind.Visible = false;
				this.pnlFind.Height = 0;
				if((object)this.tcSequence.SelectedTab == (object)this.tpTextEdit)
				{
					this.SequenceEditTextBox.Focus();
				}
			}
			catch
			{
			}
		}
		#endregion

		private void AssayWindow_Enter(object sender, System.EventArgs e)
		{
			try
			{
				base.Focus();
			}
			catch
			{
			}
		}

		#region Copy to clipboard
		/// <summary>
		/// In edit mode the raw editor text is copied; otherwise the assay sequence representation.
		/// </summary>
		private void mnCopyRawSequence_Click(object sender, System.EventArgs e)
		{
			if(mode == AssayWindow.Mode.Edit)
			{
				Clipboard.SetDataObject(this.sequenceEditor.SequenceEdit.Text);
			}
			else
			{
				Clipboard.SetDataObject(this.assay.Sequence.Representation.ToString());
			}
		}
		#endregion

		#region Properties

		public string FindText
		{
			get
			{
				return this.txtFind.Text;
			}
			set
			{
				this.txtFind.Text = value;
			}
		}

		public void RefreshAssayBackground()
		{
			switch(this.assayType)
			{
				case "Genotyping":
				{
					break;
				}
				case "Allele quantification":
				{
					break;
				}
				case "Sequence analysis (SQA)":
				{
					break;
				}
			}
		}
		#endregion
	}
}
