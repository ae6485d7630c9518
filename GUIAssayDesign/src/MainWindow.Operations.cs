/*
 * Menu handlers, primer-textbox syncing, sequence import, the license check and analysis-result
 * display for the main MDI form. The three primer textboxes are compared with the active assay's
 * primers through the Is*PrimerModified properties, and the SetComplete* methods push edited text
 * back into the assay, locking primers the user has typed. PrepareToRunAssay must run before a
 * design so that unlocked primers are cleared and locked ones are committed. Design events from
 * the analysis thread are re-posted to the form's thread, and they disable or re-enable the menus
 * through OperationsEnabled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;
using System.Security.Cryptography;

using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.Gui.Controls;


using FrameworkAssayDesign;



namespace GUIAssayDesign
{
	public partial class MainWindow : System.Windows.Forms.Form
	{
		#region [ Primer completing methods ]

		// completes the primer sent if there are paired tags at the front
		private void pastePrimers(string strPaste, object sender)
		{
			// The pattern matches the literal "ID:", so a match has length 3 whenever the text
			// contains it, and the primer pattern without a trailing word boundary is then chosen.
			Regex primerLine = new Regex(@"(ID:)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
			if(primerLine.Match(strPaste).Length == 3)
				// Selects primers from Telvonix Periodic Table files, skipping patient ID and sequence name
				primerLine = new Regex(@".*\b(?<1>[ACGT]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
			else
				primerLine = new Regex(@".*\b(?<1>[ACGT]+)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

			// find how many matches the regex have
			MatchCollection mc = primerLine.Matches(strPaste);

			string tbPaste = ((TextBox)sender).Name;

			// With two or more sequences, the matches fill the textboxes in order, starting at the
			// box that received the paste. Pasting three lines into the forward box fills forward,
			// reverse and sequencing. Pasting into the reverse box fills reverse and then
			// sequencing. Any later matches land on "None" and are ignored.
			if (mc.Count > 1)
			{
				foreach (Match m in primerLine.Matches(strPaste))
				{
					switch(tbPaste)
					{
						case "tbCompleteForwardPCRPrimer" :
							// A disabled box is skipped, but the target still advances, so that
							// match is dropped rather than moved to the next box.
							if(tbCompleteForwardPCRPrimer.Enabled)
							{
								tbCompleteForwardPCRPrimer.Text = m.Groups[1].ToString();
								SetCompleteForwardPCRPrimer();
							}
							tbPaste = "tbCompleteReversePCRPrimer";
							break;
						case "tbCompleteReversePCRPrimer" :
							if(tbCompleteReversePCRPrimer.Enabled)
							{
								tbCompleteReversePCRPrimer.Text = m.Groups[1].ToString();
								SetCompleteReversePCRPrimer();
							}
							tbPaste = "tbCompleteSequencePrimer";
							break;
						case "tbCompleteSequencePrimer" :
							if(tbCompleteSequencePrimer.Enabled)
							{
								tbCompleteSequencePrimer.Text = m.Groups[1].ToString();
								SetCompleteSequencingPrimer();
							}
							tbPaste = "None";
							break;
					}
				}
			}
			else ((TextBox)sender).Paste();
		}

		#endregion

		/// <summary>
		/// Acts on the last focused control recorded by the event manager rather than on sender.
		/// Other control types are ignored, and errors are swallowed.
		/// </summary>
		private void mnSelectAll_Click(object sender, EventArgs e)
		{
			try{
				if(SingletonEventManager.Instance.LastFocusedObject is System.Windows.Forms.TextBox)
				{
					((TextBox)SingletonEventManager.Instance.LastFocusedObject).SelectAll();
				}
				else if(SingletonEventManager.Instance.LastFocusedObject is ExtendedRichTextBox)
				{
					((ExtendedRichTextBox)SingletonEventManager.Instance.LastFocusedObject).SelectAll();
				}
				else if(SingletonEventManager.Instance.LastFocusedObject is PrimerViewControl)
				{
					((PrimerViewControl)SingletonEventManager.Instance.LastFocusedObject).SelectAll();
				}
			}
			catch{}
		}

		private void mnuFind_Click(object sender, EventArgs e)
		{
			try
			{
				if(activeAssayWindow != null)
					activeAssayWindow.ShowFind();
			}
			catch{}
		}

		/// <summary>
		/// Sets Edit menu items for the last focused control before the menu opens. Copy and Cut
		/// need a selection, and Select All is off when everything is already selected. This
		/// includes empty text, because 0 equals 0.
		/// </summary>
		private void mnEdit_Popup(object sender, EventArgs e)
		{
			try
			{
				if(SingletonEventManager.Instance.LastFocusedObject is System.Windows.Forms.TextBox)
				{
					TextBox tb = (TextBox)SingletonEventManager.Instance.LastFocusedObject;

					mnPaste.Enabled = true;
					if(tb.SelectionLength > 0)
					{
						mnCopy.Enabled = true;
						mnCut.Enabled = true;
					}
					else
					{
						mnCopy.Enabled = false;
						mnCut.Enabled = false;
					}

					if(tb.SelectionLength == tb.Text.Length)
					{
						mnSelectAll.Enabled = false;
					}
					else mnSelectAll.Enabled = true;

					// Among plain textboxes, only the find box enables Find.
					if(tb.Name == "txtFind")
						mnuFind.Enabled = true;
					else
						mnuFind.Enabled = false;
				}
				else if(SingletonEventManager.Instance.LastFocusedObject is ExtendedRichTextBox)
				{
					ExtendedRichTextBox tb = (ExtendedRichTextBox)SingletonEventManager.Instance.LastFocusedObject;

					mnPaste.Enabled = true;
					if(tb.SelectionLength > 0)
					{
						mnCopy.Enabled = true;
						mnCut.Enabled = true;
					}
					else
					{
						mnCopy.Enabled = false;
						mnCut.Enabled = false;
					}

					if(tb.SelectionLength == tb.Text.Length)
					{
						mnSelectAll.Enabled = false;
					}
					else mnSelectAll.Enabled = true;
					mnuFind.Enabled = true;
				}
				else if(SingletonEventManager.Instance.LastFocusedObject is PrimerViewControl)
				{
					PrimerViewControl tb = (PrimerViewControl)SingletonEventManager.Instance.LastFocusedObject;

					// The primer view is read-only here, so Paste and Cut stay off.
					mnPaste.Enabled = false;
					mnCut.Enabled = false;
					if(tb.SelectionLength > 0)
					{
						mnCopy.Enabled = true;
					}
					else
					{
						mnCopy.Enabled = false;
					}

					if(tb.SelectionLength == tb.Text.Length)
					{
						mnSelectAll.Enabled = false;
					}
					else mnSelectAll.Enabled = true;

					mnuFind.Enabled = true;
				}
				else if(SingletonEventManager.Instance.LastFocusedObject is System.Windows.Forms.ComboBox)
				{
					System.Windows.Forms.ComboBox cb = (System.Windows.Forms.ComboBox)SingletonEventManager.Instance.LastFocusedObject;

					mnPaste.Enabled = true;
					if(cb.SelectionLength > 0)
					{
						mnCopy.Enabled = true;
						mnCut.Enabled = true;
					}
					else
					{
						mnCopy.Enabled = false;
						mnCut.Enabled = false;
					}

					if(cb.SelectionLength == cb.Text.Length)
					{
						mnSelectAll.Enabled = false;
					}
					else mnSelectAll.Enabled = true;

					mnuFind.Enabled = false;
				}
				else
				{
					mnPaste.Enabled = false;
					mnCut.Enabled = false;
					mnCopy.Enabled = false;
					mnSelectAll.Enabled = false;
					mnuFind.Enabled = false;
				}
			}
			catch{}
		}

		private void lblDetails_Click(object sender, System.EventArgs e)
		{
			try
			{
				ShowReport();
			}
			catch{}
		}

		/// <summary>
		/// Marks the active primer set as final both in the list display and in the assay. The
		/// final index is taken from the list's current selection.
		/// </summary>
		private void lblFinal_Click(object sender, System.EventArgs e)
		{
			try
			{
				plPCRandSeqPrimersList.RedrawFinal(activeAssay.ActivePrimerSet);
				plPCRandSeqPrimersList.FinalIndex = plPCRandSeqPrimersList.SelectedIndex;
				activeAssay.SetFinalPrimerSet(activeAssay.ActivePrimerSet);
			}
			catch{}
		}

		/// <summary>
		/// Collects error messages from the active assay window and from this form, one per line.
		/// An empty result means both wrote without error.
		/// </summary>
		private string FlushInfoToAssay()
		{
			string result = string.Empty;
			string temp;
			if(activeAssayWindow != null)
				if((temp = activeAssayWindow.WriteSequenceInfoToAssay()) != string.Empty)
					result += temp + "\n";

			if((temp = WriteSequenceInfoToAssay()) != string.Empty)
				result += temp + "\n";

			return result;
		}

		/// <summary>
		/// Returns the chosen path, or an empty string on cancel, so callers test the length before
		/// using it.
		/// </summary>
		private string SaveOpenXMLPopup(FileDialog dialog, string dialogTitle)
		{
			string filePath = "";
			dialog.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*" ;
			dialog.FilterIndex = 1;
			dialog.Title = dialogTitle;
			if(dialog.ShowDialog() == DialogResult.OK)
				filePath = dialog.FileName;
			return filePath;
		}

		private string OpenTextPopup(FileDialog dialog, string dialogTitle)
		{
			string filePath = "";
			dialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			dialog.FilterIndex = 1;
			dialog.Title = dialogTitle;
			if(dialog.ShowDialog() == DialogResult.OK)
				filePath = dialog.FileName;
			return filePath;
		}

		private bool UniqueProjectPath(string filePath)
		{
			bool valid = true;
			return valid;
		}

		public Form[] CurrentWindows
		{
			get
			{
				return this.MdiChildren;
			}
		}

		/// <summary>
		/// Maps the exact sort-combo labels to sort orders, and the comparison is case-sensitive.
		/// "Seq position" gives SequencingPrimerPosition, while "seq position" or any other text
		/// falls back to PrimerSetScore.
		/// </summary>
		private Telvonix.SequenceFramework.Analysis.SortOrder ConvertSortOrder(string sortOrder)
		{
			if(sortOrder == "PCR score") return Telvonix.SequenceFramework.Analysis.SortOrder.PCRPairScore;
			if(sortOrder == "Seq score") return Telvonix.SequenceFramework.Analysis.SortOrder.SequencingPrimerScore;
			if(sortOrder == "Seq position") return Telvonix.SequenceFramework.Analysis.SortOrder.SequencingPrimerPosition;
			if(sortOrder == "Id") return Telvonix.SequenceFramework.Analysis.SortOrder.PrimerSetId;
			return Telvonix.SequenceFramework.Analysis.SortOrder.PrimerSetScore;
		}

		// this fills the objects - returns an error string - called when designing the assay, not when saving
		public string WriteSequenceInfoToAssay()
		{
			// The three primer setters show their own warnings. The returned message is from the
			// first exception that escapes them or SetPolymorphismName, and the remaining steps
			// are skipped.
			string result = string.Empty;
			try
			{
				SetCompleteForwardPCRPrimer();
				SetCompleteReversePCRPrimer();
				SetCompleteSequencingPrimer();
				SetPolymorphismName();
			}
			catch(Exception ex)
			{
				result = ex.Message;
			}
			return result;
		}

		// Locks primers if their textboxes may have been messed with.
		public void PrepareToRunAssay()
		{
			// Locking edited primers must come first. Otherwise the clearing step below would
			// erase text the user just typed.
			if(IsFwdPrimerModified)	activeAssay.ActiveFwdPrimerLocked = true;

			if(IsRevPrimerModified)	activeAssay.ActiveRevPrimerLocked = true;

			if(IsSeqPrimerModified)	activeAssay.ActiveSeqPrimerLocked = true;

			// remove user selected primer if option choosed.
			if(!activeAssay.ActiveFwdPrimerLocked)
			{
				// Clearing the box makes it differ from a non-null active primer, so the setter
				// sets the assay's primer to null.
				tbCompleteForwardPCRPrimer.Text = "";
				SetCompleteForwardPCRPrimer();
			}

			if(!activeAssay.ActiveRevPrimerLocked)
			{
				tbCompleteReversePCRPrimer.Text = "";
				SetCompleteReversePCRPrimer();
			}

			if(!activeAssay.ActiveSeqPrimerLocked)
			{
				tbCompleteSequencePrimer.Text = "";
				SetCompleteSequencingPrimer();
			}

			// Re-enter updated primers into the analyzer.
			if(activeAssay.ActiveFwdPrimerLocked)
				SetCompleteForwardPCRPrimer();

			if(activeAssay.ActiveRevPrimerLocked)
				SetCompleteReversePCRPrimer();

			if(activeAssay.ActiveSeqPrimerLocked)
				SetCompleteSequencingPrimer();
		}

		public AssayType DefaultAssayType
		{
			get
			{
				return defaultAssayType;
			}
			set
			{
				defaultAssayType = value;
			}
		}

		/// <summary>
		/// Turned off by OnDesignStarted and back on by OnDesignComplete or OnDesignFailed, so the
		/// user cannot edit the assay during a design run.
		/// </summary>
		public void OperationsEnabled(bool enable)
		{
			try
			{
				mnViewReport.Enabled = enable;
				mnDefaultSettings.Enabled = enable;
				mnRunBatch.Enabled = enable;
				mnSetupBatch.Enabled = enable;
				mnImportSequence.Enabled = enable;
				tbPolyName.Enabled = enable;
				tbPosition.Enabled = enable;
				tbVariation.Enabled = enable;
				cbAlleles.Enabled = enable;
				mnPCRRegions.Enabled = enable;
				mnSaveAssay.Enabled = enable;
				mnSaveAssayAs.Enabled = enable;
				mnCloseAssay.Enabled = enable;
				mnCloseAll.Enabled = enable;
				mnPCRRegions.Enabled = enable;
				mnTargetRegion.Enabled = enable;
				mnAlignPosition.Enabled = enable;
				mnSetPCRPrimer.Enabled = enable;
				mnSetSeqPrimer.Enabled = enable;
				plPCRandSeqPrimersList.Available = enable;
				lblTarget.Enabled = enable;
			}
			catch{}
		}

		public bool PrimerListAccess
		{
			set
			{
				plPCRandSeqPrimersList.Available = value;
			}
		}

		/// <summary>
		/// Does nothing unless the textbox differs from the active primer's text. An empty box
		/// clears the forward primer. Otherwise a forward primer is built on the template and made
		/// active, and the assay's forward lock is set because the text is non-empty.
		/// </summary>
		private void SetCompleteForwardPCRPrimer()
		{
			if(IsFwdPrimerModified)
			{
				try
				{
					if(tbCompleteForwardPCRPrimer.Text == "")
					{
						activeAssay.SetActiveFwdPCRPrimer(null);
					}
					else
					{
						PCRPrimer primer = new PCRPrimer(tbCompleteForwardPCRPrimer.Text);

						primer.Template = activeAssay.Sequence.TemplateSequence;
						primer.Reverse = false;
						// Copies positional information from the replaced primer to the new. Human error in newly typed primer positions should not matter.
						if(!manualFwdPCRPrimer && activeAssay.ActiveFwdPCRPrimer != null)
							primer.PrimingPosition = activeAssay.ActiveFwdPCRPrimer.PrimingPosition;

						activeAssay.SetActiveFwdPCRPrimer(primer, manualFwdPCRPrimer);
						
						activeAssay.ActiveFwdPrimerLocked = (tbCompleteForwardPCRPrimer.Text == "") ? false : true;
					}
				}
				catch(Exception ex)
				{ MessageBox.Show(ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
			}
		}

		private void SetCompleteReversePCRPrimer()
		{
			if(IsRevPrimerModified)
			{
				try
				{
					// Lock follows the box: empty unlocks and non-empty locks. It is set before
					// the primer is built, so it stays set even if construction throws.
					activeAssay.ActiveRevPrimerLocked = (tbCompleteReversePCRPrimer.Text == "") ? false : true;

					if(tbCompleteReversePCRPrimer.Text == "")
					{
						activeAssay.SetActiveRevPCRPrimer(null);
					}
					else
					{
						PCRPrimer primer = new PCRPrimer(tbCompleteReversePCRPrimer.Text);
						primer.Template = activeAssay.Sequence.TemplateSequence;
						primer.Reverse = true;
						// Copies positional information from the replaced primer to the new. Human error in newly typed primer positions should not matter.
						if(!manualRevPCRPrimer && activeAssay.ActiveRevPCRPrimer != null)
							primer.PrimingPosition = activeAssay.ActiveRevPCRPrimer.PrimingPosition;

						activeAssay.SetActiveRevPCRPrimer(primer, manualRevPCRPrimer);
						
						activeAssay.ActiveRevPrimerLocked = (tbCompleteReversePCRPrimer.Text == "") ? false : true;
					}
				}
				catch(Exception ex)
				{ MessageBox.Show(ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
			}
		}

		private void SetCompleteSequencingPrimer()
		{
			if(IsSeqPrimerModified)
			{
				try
				{
					if(tbCompleteSequencePrimer.Text == "")
					{
						activeAssay.SetActiveSequencingPrimer(null);
					}
					else
					{
						SequencingPrimer primer = new SequencingPrimer(tbCompleteSequencePrimer.Text);
						primer.Template = activeAssay.Sequence.TemplateSequence;
						// Unlike the PCR primers, the strand comes from the reverseSeqPCRPrimer
						// field instead of being fixed.
						primer.Reverse = reverseSeqPCRPrimer;
						// Copies positional information from the replaced primer to the new. Human error in newly typed primer positions should not matter.
						if(!manualSeqPrimer && activeAssay.ActiveSequencingPrimer != null)
						{
							primer.PrimingPosition = activeAssay.ActiveSequencingPrimer.PrimingPosition;
							// Called after the position is copied, so the calculation uses the
							// inherited position.
							primer.CalculateSequenceToAnalyze(true);
						}

						activeAssay.SetActiveSequencingPrimer(primer, manualSeqPrimer);
						
						activeAssay.ActiveSeqPrimerLocked = (tbCompleteSequencePrimer.Text == "") ? false : true;
					}
				}
				catch(Exception ex)
				{ MessageBox.Show(ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
			}
		}

		#region [ Public properties for ActiveWindow ]
		public string BatchDirectory
		{
			get
			{
				return batchDirectory;
			}
			set
			{
				batchDirectory = value;
			}
		}

		private bool ProjectEnabled
		{
			set
			{
				mnProject.Enabled = value;
				mnSaveProject.Enabled = value;
				mnSaveProjectAs.Enabled = value;
				mnCloseProject.Enabled = value;
			}
		}

		private bool AssayEnabled
		{
			set
			{
				mnAssay.Enabled = value;
				mnSaveAssay.Enabled = value;
				mnSaveAssayAs.Enabled = value;
				mnCloseAssay.Enabled = value;
				mnCloseAll.Enabled = value;
				mnRunBatch.Enabled = value;
				mnEdit.Enabled = value;
			}
		}

		/// <summary>
		/// True when the forward textbox text differs from the active primer's text, with no primer
		/// compared as "". Always false when no assay is active.
		/// </summary>
		public bool IsFwdPrimerModified
		{
			get
			{
				if(activeAssay != null)
					return tbCompleteForwardPCRPrimer.Text != (activeAssay.ActiveFwdPCRPrimer == null ? "" : activeAssay.ActiveFwdPCRPrimer.ToString());
				return false;
			}
		}
	
		public bool IsRevPrimerModified
		{
			get
			{
				if(activeAssay != null)
					return tbCompleteReversePCRPrimer.Text != (activeAssay.ActiveRevPCRPrimer == null ? "" : activeAssay.ActiveRevPCRPrimer.ToString());
				return false;
			}
		}

		public bool IsSeqPrimerModified
		{
			get
			{
				if(activeAssay != null)
					return tbCompleteSequencePrimer.Text != (activeAssay.ActiveSequencingPrimer == null ? "" : activeAssay.ActiveSequencingPrimer.ToString());
				return false;
			}
		}

		/// <summary>
		/// These accessors let other windows read and write the form's primer and polymorphism
		/// boxes directly.
		/// </summary>
		public TextBox CompleteForwardPCRPrimerTextBox
		{
			get
			{
				return tbCompleteForwardPCRPrimer;
			}
		}

		public TextBox CompleteReversePCRPrimerTextBox
		{
			get
			{
				return tbCompleteReversePCRPrimer;
			}
		}

		public TextBox CompleteSequencePrimerTextBox
		{
			get
			{
				return tbCompleteSequencePrimer;
			}
		}

		public TextBox PolyNameTextBox
		{
			get
			{
				return tbPolyName;
			}
		}

		public TextBox PolyPositionTextBox
		{
			get
			{
				return tbPosition;
			}
		}

		public TextBox VariationTextBox
		{
			get
			{
				return tbVariation;
			}
		}

		#endregion


		/// <summary>
		/// Picks the import format from the first line of the file: "&gt;" for FASTA, which may
		/// hold several records, "ID" for EMBL and "LOCUS" for GenBank. An empty file does nothing.
		/// Any exception, including the length limit, ends in a warning box.
		/// </summary>
		private void mnImportSequence_Click(object sender, System.EventArgs e)
		{
			AssayWindow	newWindow;
			string
				fileName = string.Empty,
				testLine = string.Empty,
				importedSequence = string.Empty;

			try
			{
				fileName = OpenTextPopup(new OpenFileDialog(), "Import Sequence");
				if(fileName.Length > 0)
				{
					using(StreamReader sr = new StreamReader(fileName))
					{
						testLine = sr.ReadLine();
						if(testLine != null)
						{
							if(testLine.StartsWith(">", StringComparison.Ordinal))
							{
								ImportMultipleFasta(fileName);
							}
							else if (testLine.StartsWith("ID", StringComparison.Ordinal))
							{
								CAssay newAssay = freeAssays.AddNewAssay();
								newWindow = new AssayWindow(newAssay, freeAssays);
								importedSequence = newAssay.ImportEMBL(fileName);
								// A sequence of 10000 or more characters aborts before the window
								// is shown.
								if(importedSequence.Length >= 10000)
									throw new NorlaroException("Could not import sequence: \r\nSequence too long; more than 10000 tokens.");
								newWindow.SetInitialSequence(importedSequence);

								newWindow.MdiParent = this;
								newWindow.Show();
								this.AssayEnabled = true;
							}	
							else if (testLine.StartsWith("LOCUS", StringComparison.Ordinal))
							{
								CAssay newAssay = freeAssays.AddNewAssay();
								newWindow = new AssayWindow(newAssay, freeAssays);
								importedSequence = newAssay.ImportGenBank(fileName);
								if(importedSequence.Length >= 10000)
									throw new NorlaroException("Could not import sequence: \r\nSequence too long; more than 10000 tokens.");

								newWindow.SetInitialSequence(importedSequence);
								newWindow.MdiParent = this;
								newWindow.Show();
								this.AssayEnabled = true;
							}	
							else
							{
								MessageBox.Show("Unknown or unsupported sequence format.", POPUPCAPTION, MessageBoxButtons.OK, 
									MessageBoxIcon.Warning);
							}								
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Each record becomes its own assay and window, typed with the default assay type.
		/// </summary>
		public void ImportMultipleFasta(string filepath)
		{
			CAssay		newAssay;
			AssayWindow	newWindowAssayWindow;
			FileInfo	info = new FileInfo(filepath);
			long		fileLength = info.Length;
			string		sequenceName = "";
			try
			{
				if(filepath.Length > 0)
				{
					using(StreamReader reader = new StreamReader(filepath))
					{
						// The same reader is passed to ImportFASTA on every pass, so the loop
						// advances only as that call consumes input. It stops when Peek reports
						// end of stream.
						while(reader.Peek() != -1)
						{
							// ASSAY MGMT
							newAssay = freeAssays.AddNewAssay();
							// Import the sequence
							sequenceName = newAssay.ImportFASTA(reader);
							newAssay.ApplicationType = defaultAssayType;
							newWindowAssayWindow = new AssayWindow(newAssay, freeAssays);
							newWindowAssayWindow.SetInitialSequence((sequenceName.ToString()));
							newWindowAssayWindow.MdiParent = this;
							newWindowAssayWindow.Show();
							this.AssayEnabled = true;
							newWindowAssayWindow.RefreshAssayBackground();
						}
					}
				}
			}
			catch(Exception ex)
			{
				// The first failure ends the loop, and windows already opened for earlier records
				// stay open.
				MessageBox.Show("Could not import sequences: " + ex.Message, POPUPCAPTION);
			}
		}

		/// <summary>
		/// checks licenses and general application status (if this is the first visit, etc)
		/// </summary>
		/// <returns>true if we are ok and can procceed with execution. False otherwise</returns>
		private bool checkLicenses()
		{
			// Returns true at once if the stored license file checks out. Otherwise the splash
			// screen is hidden while the license dialog is modal, and the dialog's outcome is
			// returned. Any exception counts as not licensed.
			try
			{
				if(readDecryptAndCheck())
				{
					return true;
				}
				else
				{
					if(splashScreen != null)
						splashScreen.Hide();
					bool isOk = showLicenseWindow();
					if(splashScreen != null)
						splashScreen.Show();
					return isOk;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// shows the license window.
		/// if aborted, kills the application
		/// </summary>
		/// <returns>false if killed the application</returns>
		private bool showLicenseWindow()
		{
			// Abort closes the main form and returns false. Every other dialog result is treated
			// as success.
			licenseWindow = new LicenseWindow();
			DialogResult dr = licenseWindow.ShowDialog(this);
			if(dr == DialogResult.Abort)
			{
				this.Close();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads strPCFFile from the user's application data folder and decrypts it with the
		/// default symmetric algorithm, using the key and IV taken as ASCII bytes. The XML is then
		/// parsed, and the method returns true if any product node has installed="yes" and a code
		/// other than "ALL". A missing file returns false. A missing attribute throws, which
		/// checkLicenses turns into false.
		/// </summary>
		private bool readDecryptAndCheck()
		{
			ASCIIEncoding encoding = new ASCIIEncoding();

			// decrypt code:
			byte[] keyArray = encoding.GetBytes("LICENSE_KEY_HERE");
			byte[] ivArray = encoding.GetBytes("LICENSE_IV__HERE");

			string xmlString = "";
			// decrypt the file
			if(File.Exists(System.Windows.Forms.Application.UserAppDataPath + "/" + strPCFFile))
			{
				byte[] outBuffer;
				FileStream fsIn = new FileStream(System.Windows.Forms.Application.UserAppDataPath + "/" + strPCFFile, FileMode.Open, FileAccess.Read);
				// The buffer is sized to the file's length, and a single Read fills it from the
				// decrypting stream.
				outBuffer = new byte[fsIn.Length];
				SymmetricAlgorithm symm = SymmetricAlgorithm.Create();
				ICryptoTransform transform = symm.CreateDecryptor(keyArray, ivArray);
				CryptoStream outCryptoStream = new CryptoStream(fsIn, transform, CryptoStreamMode.Read);
				outCryptoStream.Read(outBuffer, 0, (int)outBuffer.Length);
				xmlString = encoding.GetString(outBuffer, 0, (int)outBuffer.Length);
				// Clearing the resolver stops LoadXml from fetching external DTDs or entities.
				xmlLicenses.XmlResolver = null;
				xmlLicenses.LoadXml(xmlString);
				outCryptoStream.Close();
				fsIn.Close();

				XmlNodeList elements = xmlLicenses.SelectNodes("pyroconfig/installed-products/product");
				bool toReturn = false;
				for(int i = 0; i < elements.Count; i++)
				{
					XmlNode n = elements.Item(i);
					string s = n.SelectSingleNode("@installed").InnerText;
					string t = n.SelectSingleNode("@code").InnerText;

					if((string.Compare(s, "yes") == 0) && (string.Compare(t, "ALL") != 0))
					{
						toReturn = true;
					}
				}
				return toReturn;

			}
			else
			{
				return false;
			}
		}

		public void ShowPrimerSets(PrimerCollection primers)
		{
			// When called from the thread named "analysisThread", the display is marshalled to the
			// UI thread. EndInvoke blocks the analysis thread until the list has been updated.
			if(System.Threading.Thread.CurrentThread.Name != null && System.Threading.Thread.CurrentThread.Name.Equals("analysisThread"))
			{
				object[] args = new Object[] { primers };
				ShowAnalysisResults temp = new ShowAnalysisResults(ShowPrimerSetsOnUiThread);
				this.EndInvoke(this.BeginInvoke(temp, args));
			}
			else
			{
				this.ShowPrimerSetsOnUiThread(primers);
			}
		}

		/// <summary>
		/// Shows the primer sets and marks the assay's final set. The selection goes to the active
		/// set, or to the first row when there is none. The active-set handler is then raised so
		/// dependent views refresh.
		/// </summary>
		public void ShowPrimerSetsOnUiThread(PrimerCollection primers)
		{
			plPCRandSeqPrimersList.PrimerSets = primers;
			if(primers != null)
			{
				plPCRandSeqPrimersList.RedrawFinal(activeAssay.Results.FinalPrimerSet);
				plPCRandSeqPrimersList.FinalIndex = primers.IndexOf(activeAssay.Results.FinalPrimerSet);
			}
			if(activeAssay != null)
			{
				if(activeAssay.ActivePrimerSet == null)
				{
					plPCRandSeqPrimersList.SelectedIndex = 0;
				}
				else if(primers != null)
				{
					plPCRandSeqPrimersList.SelectedIndex = primers.IndexOf(activeAssay.ActivePrimerSet);
				}		
				if(activeAssay.ActivePrimerSet != null)
				{
					OnActivePrimerSetChanged(activeAssay, null);
				}
			}
		}

		/// <summary>
		/// Writes each frame's method to the console, starting with this method itself. File and
		/// line information is not collected.
		/// </summary>
		private void PrintStackTrace()
		{
			StackTrace stackTrace = new StackTrace(false);

			for(int i = 0; i < stackTrace.FrameCount; i++)
			{
				StackFrame  sf = stackTrace.GetFrame(i);
				System.Console.WriteLine("Method: {0}", sf.GetMethod());
			}
		}

		private void ShowReport()
		{
			try
			{
				// A report is opened only when a primer set is active, and any error is swallowed.
				if(activeAssay.ActivePrimerSet != null)
				{
					Report r = new Report(activeAssay);
					r.Show();
				}
			}
			catch
			{}
		}

		private void OnDesignStarted(CAssay assay, EventArgs e)
		{
			// When PostToOwnThread returns true, it has taken the call with the same assay and
			// arguments, and this invocation returns without acting.
			if (SingletonEventManager.PostToOwnThread(this, new AssayHandler(OnDesignStarted), assay, e)) return;
			OperationsEnabled(false);
		}
	
		private void OnDesignComplete(CAssay assay, EventArgs e)
		{
			if (SingletonEventManager.PostToOwnThread(this, new AssayHandler(OnDesignComplete), assay, e)) return;
			OperationsEnabled(true);
		}

		private void OnDesignFailed(CAssay assay, NorlaroExceptionArgs e)
		{
			if (SingletonEventManager.PostToOwnThread(this, new AnalysisFailureHandler(OnDesignFailed), assay, e)) return;
			OperationsEnabled(true);
			try
			{
				// The report stays available after a failure only if some combination results were
				// produced.
				if(activeAssayWindow.AssayObject.Results.CombinationResults != null && activeAssayWindow.AssayObject.Results.CombinationResults.Count > 0)
				{
					mnViewReport.Enabled = true;
				}
				else
				{
					mnViewReport.Enabled = false;
				}

			}
			catch {}
		}
	}
}
