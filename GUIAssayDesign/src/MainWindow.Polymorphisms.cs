/*
 * Handles polymorphism editing and primer display for the main window. The form keeps its own
 * position-sorted copy of the active assay's polymorphisms in currentPolymorphisms, plus a 1-based
 * selectedPolymorphismIndex into that copy. The navigation, remove and save handlers move the
 * index, redraw the boxes through ShowPolymorphism and refresh the arrow buttons through
 * UpdateNavigatorControls. Primer and position text boxes are filtered as the user types. Assay
 * events update the lock check boxes, the primer arrow images and the sequence overview control.
 * Most handlers wrap their work in an empty catch, so an exception ends the handler silently.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using AxSHDocVw;
using System.Xml.Serialization;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using FrameworkAssayDesign;

using SHDocVw;

namespace GUIAssayDesign
{
	public partial class MainWindow :
		System.Windows.Forms.Form
	{

		/// <summary>
		/// Blanks the primer boxes, ids, locks and score on the complete-assay view. It sets the
		/// arrow images to the same indices (0, 1, 2) that SetBiotinylatedPrimer uses when no
		/// primer is biotinylated.
		/// </summary>
		private void ClearAnalysisResult()
		{
			pcbCompleteLockPCRPrimerF.Checked = false;
			pcbCompleteLockPCRPrimerR.Checked = false;
			pcbCompleteLockSequencePrimer.Checked = false;

			tbCompleteForwardPCRPrimer.Text = "";
			tbCompleteReversePCRPrimer.Text = "";
			tbCompleteSequencePrimer.Text = "";

			lblForwardPCRPrimerId.Text = "";
			lblReversePCRPrimerId.Text = "";
			lblSequencePrimerId.Text = "";

			pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];
			pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];
			pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[2];

			lblCompleteScore.Text = "";
			lblCompleteScore.BackColor = Color.Transparent;
			lblCompleteIndex.Text = "";
		}
		
		/// <summary>
		/// Keeps only the uppercase letters A, C, G and T, and reports every other character in one
		/// message box. The comparison is case-sensitive, so lowercase bases and spaces are removed
		/// too. For example, "ACxGt" returns "ACG" and reports "x, t".
		/// </summary>
		private string Filter(string strIn)
		{
			string removedChars = "";
			int i;
			string sOut = "";

			strIn.Trim();

			for (i = 0; i < strIn.Length; i++)
			{
				if (strIn.Substring(i, 1).Equals("A") || strIn.Substring(i, 1).Equals("C") ||
					strIn.Substring(i, 1).Equals("G") || strIn.Substring(i, 1).Equals("T"))
				{
					sOut = sOut + strIn.Substring(i, 1);
				}
				else
				{
					removedChars = removedChars + strIn.Substring(i, 1) + ", ";
				}
			}

			// Cuts the trailing ", " left by the loop. After this, a single removed character
			// leaves a length of exactly 1, which selects the singular message below.
			if (removedChars.Length > 1)
			{
				removedChars = removedChars.Substring(0, removedChars.Length - 2);
			}

			if (removedChars.Length == 1)
			{
				MessageBox.Show(this, "Removed letter " + removedChars + ". Only letters A, C, G or T are allowed.", POPUPCAPTION);
			}
			if (removedChars.Length > 1)
			{
				MessageBox.Show(this, "Removed letters " + removedChars + ". Only letters A, C, G or T are allowed.", POPUPCAPTION);
			}
			return sOut;
		}
		
		/// <summary>
		/// Keeps only the digits and puts back a minus sign if the input started with one. For
		/// example, "-1a2" gives "-12", while "12-3" gives "123" because only a leading minus
		/// counts.
		/// </summary>
		private string NumberFilter(string strIn)
		{
			int i;
			string Numbers = "0123456789";
			string sOut = "";

			for (i = 0; i < strIn.Length; i++)
			{
				if (Numbers.IndexOf(strIn.Substring(i, 1)) >= 0)
				{
					sOut = sOut + strIn.Substring(i, 1);
				}
			}

			if (strIn.Length > 0)
			{
				if (strIn.Substring(0, 1) == "-")
				{
					sOut = "-" + sOut;
				}
			}
			return sOut;
		}

		/// <summary>
		/// Filters the typed primer and keeps the caret where the user was typing. The caret moves
		/// back by the number of characters removed. For example, typing "x" at position 4 of
		/// "ACGxT" (length 5) leaves "ACGT" (length 4), and the caret goes to 4 + (4 - 5) = 3.
		/// </summary>
		private void tbCompleteForwardPCRPrimer_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int currpos;
				int tempLength = tbCompleteForwardPCRPrimer.Text.Length;
				currpos = tbCompleteForwardPCRPrimer.SelectionStart;
				tbCompleteForwardPCRPrimer.Text = Filter(tbCompleteForwardPCRPrimer.Text);
				tbCompleteForwardPCRPrimer.SelectionStart = currpos + (tbCompleteForwardPCRPrimer.Text.Length - tempLength);
				UpdateReportChoice();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same filtering and caret adjustment as the forward primer box, applied to the reverse
		/// PCR primer.
		/// </summary>
		private void tbCompleteReversePCRPrimer_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int currpos;
				int tempLength = tbCompleteReversePCRPrimer.Text.Length;
				currpos = tbCompleteReversePCRPrimer.SelectionStart;
				tbCompleteReversePCRPrimer.Text = Filter(tbCompleteReversePCRPrimer.Text);
				tbCompleteReversePCRPrimer.SelectionStart = currpos + (tbCompleteReversePCRPrimer.Text.Length - tempLength);
				UpdateReportChoice();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same filtering and caret adjustment, applied to the sequencing primer.
		/// </summary>
		private void tbCompleteSequencePrimer_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int currpos;
				int tempLength = tbCompleteSequencePrimer.Text.Length;
				currpos = tbCompleteSequencePrimer.SelectionStart;
				tbCompleteSequencePrimer.Text = Filter(tbCompleteSequencePrimer.Text);
				tbCompleteSequencePrimer.SelectionStart = currpos + (tbCompleteSequencePrimer.Text.Length - tempLength);
				UpdateReportChoice();
			}
			catch
			{
			}
		}

		private void UpdateVisibleRegions(Telvonix.SequenceFramework.Analysis.Region visibleRegion)
		{
			sequenceOverview.FirstVisibleCharacter = visibleRegion.Start;
			sequenceOverview.NumVisibleCharacters = visibleRegion.Length;
		}

		/// <summary>
		/// Copies the template, the PCR primer regions and the target window into the overview
		/// control. A null sequence clears all of them and sets the target to zero.
		/// </summary>
		private void UpdateSequence(CSequence sequence)
		{
			if (sequence != null)
			{
				sequenceOverview.Template = sequence.TemplateSequence;
				sequenceOverview.ForwardPCRRegion = sequence.ForwardPCRPrimerRegion;
				sequenceOverview.ReversePCRRegion = sequence.ReversePCRPrimerRegion;
				sequenceOverview.TargetStart = sequence.TargetRegion.Start;
				sequenceOverview.TargetLength = sequence.TargetRegion.Length;
			}
			else
			{
				sequenceOverview.Template = null;
				sequenceOverview.ForwardPCRRegion = null;
				sequenceOverview.ReversePCRRegion = null;
				sequenceOverview.TargetStart = 0;
				sequenceOverview.TargetLength = 0;
			}
			
		}

		private void UpdateSequencingPrimer(SequencingPrimer sequencingPrimer)
		{
			sequenceOverview.SequencingPrimer = sequencingPrimer;
		}

		private void UpdatePCRPrimerPair(PCRPrimer forwardPCRPrimer, PCRPrimer reversePCRPrimer)
		{
			sequenceOverview.ForwardPCRPrimer = forwardPCRPrimer;
			sequenceOverview.ReversePCRPrimer = reversePCRPrimer;
		}

		/// <summary>
		/// Commits the typed name only for an existing polymorphism; a new one gets its name
		/// through CreatePolymorphism. AssayEdited is set even when SetPolymorphismName rejects the
		/// name.
		/// </summary>
		private void tbPolyName_Leave(object sender, System.EventArgs e)
		{
			try
			{
				if (!bNewPolymorphism)
				{
					SetPolymorphismName();
					activeAssay.AssayEdited = true;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Validates the name box against the selected polymorphism and writes it back. An empty
		/// name, or a name already used by another entry, shows a message and returns focus to the
		/// box.
		/// </summary>
		private void SetPolymorphismName()
		{
			try
			{
				CPolymorphism polymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];

				if (tbPolyName.Text.Length == 0 && polymorphism != null)
				{
					MessageBox.Show("Polymorphism must have a name", "Polymorphism");
					tbPolyName.Focus();
				}
				else
				{
					CPolymorphism tempPolymorphism;
					int i = 0;
					bool b = false;
					// The loop skips the selected entry itself and stops at the first duplicate,
					// because b ends the loop condition.
					for(; i < currentPolymorphisms.Count && !b; i++)
					{
						if(i != selectedPolymorphismIndex - 1)
						{
							tempPolymorphism = (CPolymorphism) currentPolymorphisms[i];
							
							if(tempPolymorphism.Name == tbPolyName.Text)
							{
								MessageBox.Show("Cannot give a polymorphism a name that's already given to another polymorphism.", "Polymorphism");
								tbPolyName.Focus();
								b = true;
							}
						}
					} 
					if(!b)
					{
						// After a rename, every combination result recalculates its sequencing
						// primer's sequence to analyze.
						polymorphism.Name = (tbPolyName.Text).ToString();

						foreach (PrimerSet result in (ArrayList) activeAssay.Results.CombinationResults)
						{
							result.SequencingPrimer.CalculateSequenceToAnalyze(false);
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Marks the next selection change as a user choice. ShowPolymorphism sets SelectedIndex in
		/// code without this flag, so that redraw does not overwrite PreferredAllele.
		/// </summary>
		private void cbAlleles_Click(object sender, System.EventArgs e)
		{
			try
			{
				updatePreferredAllele = true;
			}
			catch
			{
			}
		}

		private void cbAlleles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				CPolymorphism polymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
				
				// The flag is used once and then cleared, so later code-driven index changes are
				// ignored.
				if (updatePreferredAllele)
				{
					updatePreferredAllele = false;
					// The combo items are added one per allele in the same order, so the selected
					// index maps directly to Alleles.
					polymorphism.PreferredAllele = polymorphism.Alleles[cbAlleles.SelectedIndex].ToString();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Parses the variation text as a Template and accepts it only if it yields exactly one
		/// subsequence that is a Polymorphism. If the constructor throws, this is reported as
		/// invalid characters. It returns true only when parsing passed.
		/// </summary>
		private bool CheckInvalidCharsInPolymorphism()
		{
			try
			{
				Template newPolymorphismTemplate = new Template(tbVariation.Text);
				if (newPolymorphismTemplate.Subsequences.Count == 1)
				{
					if (!(newPolymorphismTemplate.Subsequences[0] is Polymorphism))
					{
						MessageBox.Show(this, "New polymorphism is not a polymorphism.", "Polymorphism");
						return false;
					}
				}
				else
				{
					MessageBox.Show(this, "New polymorphism is not a single polymorphism.", "Polymorphism");					
					return false;
				}
			}
			catch
			{
				MessageBox.Show(this, "There are invalid characters in the new polymorphism.", "Polymorphism");
				return false;
			}
			return true;
		}


		private void lblSaveToList_Click(object sender, System.EventArgs e)
		{
			bool shouldSave = false;
			try
			{
				// While an existing polymorphism is shown, a click empties and unlocks the boxes
				// for a new one, which the next click saves.
				if (tbPosition.ReadOnly)
				{
					tbPosition.Focus();
					bNewPolymorphism = true;
					tbPosition.ReadOnly = false;
					tbVariation.ReadOnly = false;
					ShowPolymorphism(0);
					return;
				}
				// Reached only when the boxes are editable. Existing results must be discarded
				// before the sequence changes; if the user declines, shouldSave stays false and
				// nothing is created.
				if (CheckInvalidCharsInPolymorphism())
				{
					if (activeAssay.Results == null)
					{
						shouldSave = true;
					}
					else
					{
						shouldSave = activeAssayWindow.ClearAnalysisResults("Assay results will be lost if sequence is edited \nDo you want to proceed?");
					}
				
					if (shouldSave && !tbPosition.ReadOnly && !tbVariation.ReadOnly)
					{
						CreatePolymorphism(tbPosition.Text, tbVariation.Text, tbPolyName.Text);	
						// This runs after CreatePolymorphism even when CreatePolymorphism showed
						// an error and added nothing.
						activeAssay.RemoveAnalysisResultFromActivePrimers(false);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Navigation proceeds unless CheckIncompletePolymorphism answers No. Before moving, the
		/// shown name is written back to the entry being left, but only if that entry is an
		/// existing polymorphism.
		/// </summary>
		private void lblFirst_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (CheckIncompletePolymorphism() != DialogResult.No)
				{
					lblFirst.Focus();
					if (!bNewPolymorphism)
					{
						UpdatePolymorphism(selectedPolymorphismIndex);
					}
					selectedPolymorphismIndex = 1;
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					
					// Centers the overview on the newly selected polymorphism's stored position.
					CPolymorphism sortedPolymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
					
					if (sortedPolymorphism != null)
					{
						OnChangeOverviewCenter(sortedPolymorphism.Position); 
					}

					// Any unfinished new polymorphism is abandoned once the user navigates away.
					bNewPolymorphism = false;
					activeAssayWindow.SequenceEditTextBox.Focus();
				}
			}
			catch
			{
			}
		}

		private void lblLast_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (CheckIncompletePolymorphism() != DialogResult.No)
				{
					lblLast.Focus();
					if (!bNewPolymorphism)
					{
						UpdatePolymorphism(selectedPolymorphismIndex);
					}
					selectedPolymorphismIndex = currentPolymorphisms.Count;
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					
					CPolymorphism sortedPolymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
					
					if (sortedPolymorphism != null)
					{
						OnChangeOverviewCenter(sortedPolymorphism.Position); 
					}
					bNewPolymorphism = false;
					activeAssayWindow.SequenceEditTextBox.Focus();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Moves forward and wraps from the last entry to the first; otherwise it follows the same
		/// save-then-show sequence as lblFirst_Click.
		/// </summary>
		private void lblNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (CheckIncompletePolymorphism() != DialogResult.No && selectedPolymorphismIndex <= currentPolymorphisms.Count)
				{
					lblNext.Focus();
					if (!bNewPolymorphism)
					{
						UpdatePolymorphism(selectedPolymorphismIndex);
					}
					// At the end of the list the index wraps to 1. For example, with 3 entries,
					// Next from 3 selects 1.
					if (selectedPolymorphismIndex == currentPolymorphisms.Count)
					{
						selectedPolymorphismIndex = 1;
					}
					else
					{
						selectedPolymorphismIndex = selectedPolymorphismIndex + 1;
					}
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					
					CPolymorphism sortedPolymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
					
					if (sortedPolymorphism != null)
					{
						OnChangeOverviewCenter(sortedPolymorphism.Position); 
					}

					bNewPolymorphism = false;
					activeAssayWindow.SequenceEditTextBox.Focus();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Moves backward and wraps from the first entry to the last.
		/// </summary>
		private void lblPrevious_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (CheckIncompletePolymorphism() != DialogResult.No && selectedPolymorphismIndex > 0)
				{
					lblPrevious.Focus();
					if (!bNewPolymorphism)
					{
						UpdatePolymorphism(selectedPolymorphismIndex);
					}
					if (selectedPolymorphismIndex == 1)
					{
						selectedPolymorphismIndex = currentPolymorphisms.Count;
					}
					else
					{
						selectedPolymorphismIndex = selectedPolymorphismIndex - 1;
					}
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					
					CPolymorphism sortedPolymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
					
					if (sortedPolymorphism != null)
					{
						OnChangeOverviewCenter(sortedPolymorphism.Position); 
					}
					bNewPolymorphism = false;
					activeAssayWindow.SequenceEditTextBox.Focus();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes the selected polymorphism from the assay's sequence and steps the selection back
		/// one unless it is already on the first entry. For example, removing entry 3 of 3 selects
		/// entry 2.
		/// </summary>
		private void lblRemove_Click(object sender, System.EventArgs e)
		{
			try
			{
				CPolymorphism polymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];
				
				activeAssay.Sequence.RemovePolymorphism(polymorphism);
				
				if (selectedPolymorphismIndex > 1)
				{
					selectedPolymorphismIndex = selectedPolymorphismIndex - 1;
				}

				if (currentPolymorphisms.Count > 0)
				{
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					
					CPolymorphism sortedPolymorphism = (CPolymorphism) currentPolymorphisms[(int) (selectedPolymorphismIndex - 1)];

					if (sortedPolymorphism != null)
					{
						OnChangeOverviewCenter(sortedPolymorphism.Position);
					
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps only digits (and a leading minus) in the position box, adjusting the caret by the
		/// number of characters removed, as the primer boxes do.
		/// </summary>
		private void tbPosition_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int currpos;
				int tempLength = tbPosition.Text.Length;
				currpos = tbPosition.SelectionStart;
				tbPosition.Text = NumberFilter(tbPosition.Text);
				tbPosition.SelectionStart = currpos + (tbPosition.Text.Length - tempLength);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns Cancel when the position, variation and name boxes are all filled, meaning
		/// nothing is incomplete. For an incomplete new entry it returns the user's Yes or No. For
		/// an existing entry with an empty box it returns No after the message. Callers proceed on
		/// anything except No.
		/// </summary>
		private DialogResult CheckIncompletePolymorphism()
		{
			if (tbPosition.Text.Length == 0 || tbVariation.Text.Length == 0 || tbPolyName.Text.Length == 0)
			{
				DialogResult result;
				if (bNewPolymorphism)
				{
					result = MessageBox.Show(this, "New polymorphism not complete. Do you want to cancel the polymorphism?", "Polymorphism", MessageBoxButtons.YesNo);
				}
				else
				{
					MessageBox.Show(this, "The current polymorphism needs a name.", "Polymorphism", MessageBoxButtons.OK);
					result = DialogResult.No;
				}
				return result;
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Each arrow uses an even image index when enabled and the next odd one when disabled,
		/// matching DisableNavigatorControls. Previous and Next always stay enabled here because
		/// they wrap. First is disabled on entry 1 and Last on the final entry, so a one-entry list
		/// disables both.
		/// </summary>
		private void UpdateNavigatorControls()
		{
			// 0
			lblFirst.ImageIndex = 0;
			// 2
			lblPrevious.ImageIndex = 2;
			// 4
			lblNext.ImageIndex = 4;
			// 6
			lblLast.ImageIndex = 6;

			lblFirst.Enabled = true;
			lblPrevious.Enabled = true;
			lblNext.Enabled = true;
			lblLast.Enabled = true;

			if (selectedPolymorphismIndex == 1)
			{
				// 1
				lblFirst.ImageIndex = 1;
				lblFirst.Enabled = false;

				if (selectedPolymorphismIndex == currentPolymorphisms.Count)
				{
					// 7
					lblLast.ImageIndex = 7;
					lblLast.Enabled = false;
				}
			}
			else
			{
				if (selectedPolymorphismIndex == currentPolymorphisms.Count)
				{
					// 7
					lblLast.ImageIndex = 7;
					lblLast.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Greys out all four arrows using the odd image indices; used while no polymorphism is
		/// listed.
		/// </summary>
		private void DisableNavigatorControls()
		{
			// 1
			lblFirst.ImageIndex = 1;
			// 3
			lblPrevious.ImageIndex = 3;
			// 5
			lblNext.ImageIndex = 5;
			// 7
			lblLast.ImageIndex = 7;

			lblFirst.Enabled = false;
			lblPrevious.Enabled = false;
			lblNext.Enabled = false;
			lblLast.Enabled = false;
		}

		/// <summary>
		/// Clears the boxes, then rebuilds the local copy of the assay's polymorphisms and sorts it
		/// by position. An index of 0, or one beyond the new count, is reset to 1 before the entry
		/// is shown. While the assay is analyzing, the allele and name boxes are disabled.
		/// </summary>
		private void UpdatePolymorphisms()
		{
			tbPolyName.Text = "";
			tbPosition.Text = "";
			tbVariation.Text = "";
			cbAlleles.Items.Clear();
			cbAlleles.Text = "";
			tbType.Text = "";
			
			ShowCount(0, 0);
			DisableNavigatorControls();

			if (activeAssay != null)
			{
				currentPolymorphisms = new ArrayList(activeAssay.Sequence.GetPolymorphisms());
				if (currentPolymorphisms.Count > 0)
				{
					SortPolymorphisms();
					
					if (currentPolymorphisms.Count < selectedPolymorphismIndex || selectedPolymorphismIndex == 0)
					{
						selectedPolymorphismIndex = 1;
					}
					ShowPolymorphism(selectedPolymorphismIndex);
					UpdateNavigatorControls();
					if (activeAssay.Analyzing)
					{
						cbAlleles.Enabled = false;
						tbPolyName.Enabled = false;
					}
					else
					{
						cbAlleles.Enabled = true;
					}
				}
				else
				{
					cbAlleles.Enabled = false;
				}
			}
			else
			{
				cbAlleles.Enabled = false;
			}
		}

		/// <summary>
		/// Repeatedly picks the entry with the lowest Position, moves it into a new list, and
		/// replaces currentPolymorphisms when the old list is empty. The strict comparison keeps
		/// equal positions in their original order. For example, positions 30, 10, 20 become 10,
		/// 20, 30.
		/// </summary>
		private void SortPolymorphisms()
		{
			ArrayList SortedList = new ArrayList();

			while (currentPolymorphisms.Count > 0)
			{
				CPolymorphism minPolymorphism = (CPolymorphism) currentPolymorphisms[0];

				foreach (CPolymorphism polymorphism in currentPolymorphisms)
				{
					if (polymorphism.Position < minPolymorphism.Position)
					{
						minPolymorphism = polymorphism;
					}
				}

				SortedList.Add(minPolymorphism);
				currentPolymorphisms.Remove(minPolymorphism);
			}

			currentPolymorphisms = SortedList;	
		}

		/// <summary>
		/// Index 0 blanks the boxes and the count for entry of a new polymorphism. Any other index
		/// shows that 1-based entry read-only, so it cannot be edited in place.
		/// </summary>
		private void ShowPolymorphism(int index)
		{
			try
			{
				if (index == 0)
				{
					tbPolyName.Text = "";
					tbPosition.Text = "";
					tbVariation.Text = "";
					ShowCount(0, 0);
					
					cbAlleles.Items.Clear();
				} 
				else 
				{
					CPolymorphism polymorphism = (CPolymorphism) currentPolymorphisms[index - 1];

					tbPosition.ReadOnly = true;
					tbVariation.ReadOnly = true;
					tbPolyName.Text = polymorphism.Name;
					// Internal positions are 0-based and relative to the alignment; the display is
					// 1-based plus AlignOffset. For example, Position 9 with offset 100 shows 110.
					// CreatePolymorphism reverses both.
					int position = polymorphism.Position + 1 + Convert.ToInt32(activeAssay.AlignOffset, 10);
					tbPosition.Text = position.ToString();
					
					// Only the first 20 characters of the representation are shown; the same limit
					// applies to the allele names below.
					if (polymorphism.Representation.Length > 20)
					{
						tbVariation.Text = polymorphism.Representation.Substring(0, 20);
					}
					else
					{
						tbVariation.Text = polymorphism.Representation;
					}
					
					ShowCount(index, currentPolymorphisms.Count);
					
					ShowType(polymorphism);
					
					cbAlleles.Items.Clear();
					
					int pa = -1;
					
					// Alleles are numbered from 1 in the combo. The preferred allele is matched
					// against the full allele text, not the shortened display, and selected if
					// found.
					for (int i = 0; i < polymorphism.Alleles.Count; i++)
					{
						int count = i + 1;
						
						if (polymorphism.Alleles[i].ToString().Length > 20)
						{
							cbAlleles.Items.Add(count.ToString() + ". " + polymorphism.Alleles[i].ToString().Substring(0, 20));
						}
						else
						{
							cbAlleles.Items.Add(count.ToString() + ". " + polymorphism.Alleles[i].ToString());
						}

						if (polymorphism.Alleles[i].ToString() == polymorphism.PreferredAllele)
						{
							pa = i;
						}
					}
					
					if (pa > -1)
					{
						cbAlleles.SelectedIndex = pa;	
					}
				}	
			}
			catch
			{
			}
		}

		/// <summary>
		/// Maps the type code to a display label, folding DIP into InDel and STR into Repeat. An
		/// unrecognised code leaves the previous label in place.
		/// </summary>
		private void ShowType(CPolymorphism polymorphism)
		{
			switch(polymorphism.Type)
			{
				case "DIP":
				case "InDel":
					tbType.Text = "InDel";
					break;
				case "Repeat":
				case "STR":
					tbType.Text = "Repeat";
					break;
				case "SNP":
					tbType.Text = "SNP/Pointmut.";
					break;
				case "Unknown Sequence":
					tbType.Text = "Unknown sequence";
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Widens the count label by 7 pixels for each extra digit in either number, from a base of
		/// 34. For example, "12 of 105" gives 34 + 7 + 7 + 7 = 55. Next and Last are then moved to
		/// sit 5 pixels to the right of the label.
		/// </summary>
		private void ShowCount(int intCurrent, int intCount)
		{
			lbCount.Text = intCurrent.ToString() + " of " + intCount.ToString();

			lbCount.Width = 34;

			if (intCurrent > 9)
			{
				lbCount.Width = lbCount.Width + 7;
			}

			if (intCurrent > 99)
			{
				lbCount.Width = lbCount.Width + 7;
			}
			
			if (intCount > 9)
			{
				lbCount.Width = lbCount.Width + 7;
			}

			if (intCount > 99)
			{
				lbCount.Width = lbCount.Width + 7;
			}

						
			lblNext.Left = lbCount.Left + lbCount.Width + 5;
			lblLast.Left = lblNext.Left + lblNext.Width;
		}
		
		/// <summary>
		/// Same sizing as ShowCount, but with "?" in place of the current number, so only the total
		/// affects the width.
		/// </summary>
		private void ShowUncertainCount(int intCount)
		{
			lbCount.Text = "? of " + intCount.ToString();
			
			lbCount.Width = 34;
			
			if (intCount > 9)
			{
				lbCount.Width = lbCount.Width + 7;
			}
			
			if (intCount > 99)
			{
				lbCount.Width = lbCount.Width + 7;
			}
			
			lblNext.Left = lbCount.Left + lbCount.Width + 5;
			lblLast.Left = lblNext.Left + lblNext.Width;
		}

		/// <summary>
		/// Writes the name box into the entry at the given 1-based index, without the empty-name
		/// and duplicate-name checks that SetPolymorphismName performs.
		/// </summary>
		private void UpdatePolymorphism(int index)
		{
			try
			{
				CPolymorphism polymorphism = (CPolymorphism) currentPolymorphisms[index - 1];

				polymorphism.Name = tbPolyName.Text;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Converts the displayed position back to a stored position and adds the polymorphism to
		/// the assay's sequence. Conversion errors from the number parsing end up in the catch and
		/// are shown as a message.
		/// </summary>
		private void CreatePolymorphism(string strPosition, string strPoly, string strName)
		{
			try
			{
				if (strPosition.Length > 0 && strPoly.Length > 0)
				{
					int position = Convert.ToInt32(strPosition, 10);
					int offset = Convert.ToInt32(activeAssay.AlignOffset, 10);

					// The valid range is measured against the length of the preferred sequence's
					// text.
					int seqLength = activeAssay.Sequence.Preferred.ToString().Length;

					// The position entered is 1-based and includes AlignOffset, and it must lie
					// strictly between offset and offset + length. With offset 0 and length 50, 1
					// through 49 are accepted, and position p is stored as p-1-offset.
					if (position > offset && position < offset + seqLength)
					{
						activeAssay.Sequence.AddPolymorphism(position - 1 - offset, strPoly, strName);
					
						// Locking the boxes and clearing bNewPolymorphism returns the panel to
						// showing existing entries, so the next save click starts a new entry
						// again.
						tbPosition.ReadOnly = true;
						tbVariation.ReadOnly = true;

						bNewPolymorphism = false;
					}
					else
					{
						MessageBox.Show(this, "The new polymorphism is not within the sequence.", "Polymorphism");
						tbPosition.Focus();
					}
				}
				else
				{
					MessageBox.Show(this, "Position or Variation is missing.", "Polymorphism");
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(this, e.Message, "Polymorphism");
			}
		}

		/// <summary>
		/// A change of preferred allele rebuilds both the polymorphism list and the overview from
		/// the sequence.
		/// </summary>
		private void OnPreferredAllelesChanged(CSequence sequence, EventArgs args)
		{
			UpdatePolymorphisms();
			UpdateSequence(sequence);
		}

		private void OnTemplateLengthChanged(CSequence sequence, EventArgs args)
		{
			SetEnabledTextFields();
		}



		/// <summary>
		/// Mirrors the assay's lock flag into the check box. It reads activeAssay rather than the
		/// assay argument, and the two handlers below do the same.
		/// </summary>
		private void OnActiveFwdPrimerLockedChanged(CAssay assay, EventArgs e)
		{
			pcbCompleteLockPCRPrimerF.Checked = activeAssay.ActiveFwdPrimerLocked;
		}

		private void OnActiveRevPrimerLockedChanged(CAssay assay, EventArgs e)
		{
			pcbCompleteLockPCRPrimerR.Checked = activeAssay.ActiveRevPrimerLocked;
		}

		/// <summary>
		/// Chooses the arrow images to mark which PCR primer is biotinylated, with a matching
		/// sequencing-primer arrow. Any other value restores the default images and clears
		/// reverseSeqPCRPrimer.
		/// </summary>
		private void SetBiotinylatedPrimer()
		{
			switch (activeAssay.BiotinylatedPrimer)
			{
				case PrimerType.ForwardPCRPrimer:
					pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[2];
					pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];
					pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[0];
					break;
				case PrimerType.ReversePCRPrimer:
					pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];
					pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[3];
					pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[1];
					break;
				default:
					pbCompleteForwardPCRPrimer.Image = imlLargePCRArrows.Images[0];
					pbCompleteReversePCRPrimer.Image = imlLargePCRArrows.Images[1];
					pbCompleteSequencePrimer.Image = imlLargeSequenceArrows.Images[2];
					reverseSeqPCRPrimer = false;
					break;
			}
		}

		private void OnBiotinylatedPrimerChanged(CAssay assay, EventArgs e)
		{
			SetBiotinylatedPrimer();
		}

		private void OnActiveSeqPrimerLockedChanged(CAssay assay, EventArgs e)
		{
			pcbCompleteLockSequencePrimer.Checked = activeAssay.ActiveSeqPrimerLocked;
		}

		/// <summary>
		/// Re-sorts the primer-set results by the chosen order, with the unique-sequencing-primer
		/// option, and then stores that option as the assay's Filter.
		/// </summary>
		private void cbUniqueSeqPrimer_CheckedChanged(object sender, System.EventArgs e)
		{
			if(activeAssay !=  null)
			{
				activeAssay.SortPrimerSetResults(ConvertSortOrder(cboSortOrder.SelectedItem.ToString()), cbUniqueSeqPrimer.Checked);
				activeAssay.Filter = cbUniqueSeqPrimer.Checked;
			}
		}

		
		/// <summary>
		/// Shows the active forward primer's representation, or empties the box and marks the
		/// primer as manual when there is none. Setting Text also triggers
		/// tbCompleteForwardPCRPrimer_TextChanged, which filters it.
		/// </summary>
		private void OnActiveFwdPCRPrimerChanged(CAssay assay, EventArgs e)
		{
			try 
			{
				if (assay.ActiveFwdPCRPrimer != null)
				{
					tbCompleteForwardPCRPrimer.Enabled = true;
					tbCompleteForwardPCRPrimer.Text = assay.ActiveFwdPCRPrimer.Representation;
					manualFwdPCRPrimer = false;
				}
				else
				{
					tbCompleteForwardPCRPrimer.Text = "";
					manualFwdPCRPrimer = true;
				}
				lblForwardPCRPrimerId.Text = "";
				SetEnabledTextFields();
			}
			catch 
			{
			}
		}
	}
}
