/*
 * Keeps a DNA-style sequence as a plain string buffer and renders it into this RichTextBox as
 * generated RTF. In AsTyped notation the buffer is wrapped into fixed-width lines. In
 * PreferredAllele notation it is grouped into blocks of ten characters separated by spaces and
 * line breaks. Keyboard, clipboard and typed edits go through InsertText and RemoveText, which
 * update the buffer and editedRegions, re-render through SetDisplayedText and then reposition the
 * caret. The hiding SelectionStart, SelectionLength and Select members translate between buffer
 * indices and displayed indices, so callers always work in buffer coordinates. FindRegions builds
 * sorted RTFTags from the template's polymorphisms and from the colored regions, SetRtfTags
 * splices them into each rendered chunk, and line numbers are written to the companion box given
 * to SetLineTextBox.
 */
using System;
using System.Collections;
using System.Text;

using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Forms;

using Telvonix.SequenceFramework;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Exceptions;

using Region = Telvonix.SequenceFramework.Analysis.Region;

namespace Telvonix.Gui.Controls
{
	/// <summary>
	/// We define an extended RichTextBox class that behaves like pyrograms and allows
	/// toggling for different representations of the sequence.
	/// </summary>
	public class ExtendedRichTextBox : RichTextBox
	{
		/// <summary>
		/// Selects both the rendering (SetAsTyped or SetAsPreferred) and the position arithmetic in
		/// BufferPosToDisplayedPos and DisplayedPosToBufferPos. SetInitialText refuses to run
		/// unless this is AsTyped.
		/// </summary>
		private SequenceOutputNotation	notation = SequenceOutputNotation.AsTyped;
		/// <summary>
		/// Last displayed character index reported through MouseIdxChanged. It starts at -1 so the
		/// first hover over any character is reported.
		/// </summary>
		private int						currMouseIdx = -1;
		/// <summary>
		/// Set when a Shift+navigation key is processed, so that OnKeyUp can raise NewSelection
		/// once Shift is released.
		/// </summary>
		private bool					selectionInProgress = false;
		/// <summary>
		/// Pointer position corrected by the parent's AutoScrollPosition, kept so OnMouseMove only
		/// reacts to real movement.
		/// </summary>
		private Point					lastMousePos = new Point();
		/// <summary>
		/// While true, OnSelectionChanged does nothing. It is set while Rtf is being replaced and
		/// during a left-button drag, and cleared on mouse up.
		/// </summary>
		private bool					ignoreSelection = false;
		/// <summary>
		/// Added to every line number written to tbLines, so the numbering can start at a position
		/// other than 1.
		/// </summary>
		private int						sequenceOffset = 0;
		/// <summary>
		/// Representation index of the first polymorphism, or the representation length if there is
		/// none. MapPosition returns AsTyped positions below it unchanged.
		/// </summary>
		private int						firstPolyIdx = -1;
		private bool					isModified = false;
		/// <summary>
		/// Displayed selection recorded at the last handled selection change. CaretPosition
		/// compares against it to find which end of the selection moved.
		/// </summary>
		private Region					prevSelection = new Region();

		public event EventHandler NewSelection;
        public event EventHandler HeightChanged;
		public event EventHandler DisplayedTextChanged;
		public event EventHandler TextChanging;
		public event EventHandler ReturnPressed;
		public event EventHandler RevertPressed;
		public event EventHandler InitialTextSet;
		public event MouseEventHandler MouseIdxChanged;
		public event CustomScrollEventHandler ScrollEvent;
		/// <summary>
		/// Color numbers used by \cf and \highlight. They are 1-based because COLORTABLE begins
		/// with an empty entry 0, so index 1 is REGIONS[0].
		/// </summary>
		private const int		TARGETCOLORIDX = 1;
		private const int		FWDCOLORIDX = 2;
		private const int		REVCOLORIDX = 3;
		private const int		ERRORCOLORIDX = 4;
		/// <summary>
		/// RTF fragments assembled by SetFontProperties and prepended to every rendered document.
		/// They stay null until that method runs.
		/// </summary>
		private String[]		REGIONS;
		private String			HEADER;
		private String			COLORTABLE;
		private String			FONTTABLE;
		private String			INITIALPROPERTIES;
		/// <summary>
		/// Buffer-coordinate ranges that FindRegions turns into color or bold tags. The primer and
		/// target ranges are shown only in PreferredAllele notation, and the error range only in
		/// AsTyped.
		/// </summary>
		private Region			forwardPCRPrimerRegion;
		private Region			reversePCRPrimerRegion;
		private Region			targetRegion;
		private Region			errorRegion;
		/// <summary>
		/// Companion box that receives one line number per rendered line. When it is null, no
		/// numbers are written.
		/// </summary>
		private RichTextBox		tbLines;
		/// <summary>
		/// Block size for PreferredAllele grouping, and the unit GetMaxLength rounds line lengths
		/// down to.
		/// </summary>
		private const int		SPACING = 10;
		/// <summary>
		/// Number of units requested per ScrollEvent when a drag leaves the parent vertically.
		/// </summary>
		private const int		SCROLLSTEP = 5;

		// custom
		private Template		template;
		/// <summary>
		/// RTFTag entries, each a buffer position plus the control word to insert there. They are
		/// kept sorted by FindRegions so SetRtfTags can consume them in order.
		/// </summary>
		ArrayList				RTFTags;
		TextEditCollection		editedRegions;
		/// <summary>
		/// The sequence without display spaces or line breaks. All edits and positions are
		/// expressed against this string.
		/// </summary>
		string					buffer;
		/// <summary>
		/// Buffer value at the last Text assignment, restored by Revert.
		/// </summary>
		string					original;

		public ExtendedRichTextBox()
		{
			notation = SequenceOutputNotation.AsTyped;
			buffer = "";
			editedRegions = new TextEditCollection();
			RTFTags = new ArrayList();
			forwardPCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
			reversePCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
			targetRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
			errorRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;

			// Width and font changes both re-render, because the line length from GetMaxLength
			// depends on the control width and on the measured character width.
			base.GotFocus  +=  new EventHandler(OnGotFocus);
			base.Resize += new EventHandler(OnMaxWidthChanged);
			base.FontChanged += new EventHandler(OnMaxWidthChanged);
			base.MouseUp += new MouseEventHandler(OnMouseUp);
			base.MouseMove += new MouseEventHandler(OnMouseMove);
			base.MouseDown += new MouseEventHandler(OnMouseDown);
			// Must run before any rendering, since HEADER, FONTTABLE, COLORTABLE and
			// INITIALPROPERTIES are null until set here.
			SetFontProperties();
		}

		private void SetFontProperties()
		{
			// RTF \fs takes half-points, so a 10 pt font gives \fs20 and a 10.5 pt font gives
			// \fs21.
			int fSize = (int)Math.Floor(2.0 * Font.SizeInPoints);
			HEADER = @"\rtf1\ansi\ansicpg1252\deff0\deflang1053";
			FONTTABLE = "{\\fonttbl{\\f0\\fnil\\fcharset0 " + Font.Name + ";}}";
			INITIALPROPERTIES = "\\viewkind4\\uc1\\pard\\f0\\fs" + fSize.ToString() + " ";
			REGIONS= new string[4];
			REGIONS[0] = @"\red240\green230\blue140;";    // yellowish 1
			REGIONS[1] = @"\red0\green0\blue255;";        // blue
			REGIONS[2] = @"\red0\green0\blue255;";
			REGIONS[3] = @"\red255\green0\blue0;";        // red
			String rgb = "";
			foreach(string s in REGIONS)
			{
				rgb += s;
			}
			// The leading ';' creates an empty auto-color entry 0, which \cf0 and \highlight0
			// return to.
			COLORTABLE = "{\\colortbl ;" + rgb + "}";
		}

		// to be called by the instantiating object
		public void SetLineTextBox(RichTextBox lines)
		{
			tbLines = lines;
		}

		/// <summary>
		/// Assigning through the Template property recomputes firstPolyIdx. The Text setter then
		/// trims the representation, stores it as original and clears the edit list. A null
		/// template leaves the current text in place.
		/// </summary>
		public void SetSequence(Template t)
		{
			Template = t;
			isModified = false;	// reset

			if(t != null)
				Text = template.Representation;	
		}


		#region Control keys

		/// <summary>
		/// Command keys that change text are handled here instead of by the base control, so every
		/// change passes through InsertText and RemoveText and the buffer stays consistent. While
		/// disabled, every command key is swallowed. Each edit path clears errorRegion first, so
		/// the error highlight disappears on the next re-render. A handler that throws returns
		/// false, which reports the key as unprocessed.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(!Enabled)
				return true;
			// Paste
			if ((keyData ==  (Keys.Control | Keys.V))
				|| (keyData == (Keys.Shift | Keys.Insert)))
			{
				try
				{
					errorRegion = null;
					Paste();
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Copy
			else if ((keyData == (Keys.Control | Keys.C)))
			{
				try
				{
					Copy();
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Revert
			else if ((keyData == (Keys.Control | Keys.Z)))
			{
				try
				{
					errorRegion = null;
					Revert();
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Cut
			else if ((keyData == (Keys.Control | Keys.X)))
			{
				try
				{
					errorRegion = null;
					Cut();
					return true;
				}
				catch
				{
					return false;
				}
			}
			// SelectAll
			else if ((keyData == (Keys.Control | Keys.A)))
			{
				try
				{
					SelectAll();
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Enter
			else if(keyData == Keys.Enter)
			{
				try
				{
					errorRegion = null;
					// Enter is never passed to the base control, so no line break can enter the
					// text. It returns true whether or not a ReturnPressed handler set Handled.
					FeedBackEventArgs ea = new FeedBackEventArgs();
					if(ReturnPressed != null)
					{
						ReturnPressed(this, ea);

						// if the event handler handled the keypress, then return
						if(ea.Handled)
						{
							return true;
						}
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Delete
			else if(keyData == Keys.Delete)
			{
				try
				{
					errorRegion = null;
					// With a selection, Delete removes it. Otherwise it removes the character
					// after the caret, but only when the caret is before the end of the buffer.
					// The third argument is the displayed end position that SetMarkerRemove walks
					// back from.
					if(SelectionLength > 0)
					{
						FeedBackEventArgs removingEA = new FeedBackEventArgs();
						if(TextChanging != null)
						{
							TextChanging(this, removingEA);
							if(removingEA.Handled)
							{
								return true;
							}
						}
						RemoveText(SelectionStart, SelectionLength, base.SelectionStart + base.SelectionLength);
					}
					else if(SelectionStart < buffer.Length) 
					{
						FeedBackEventArgs removingEA = new FeedBackEventArgs();
						if(TextChanging != null)
						{
							TextChanging(this, removingEA);
							if(removingEA.Handled)
							{
								return true;
							}
						}
						RemoveText(SelectionStart, 1, base.SelectionStart + 1);
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
				// Backspace
			else if(keyData == Keys.Back)
			{
				try
				{
					errorRegion = null;
					if(SelectionLength > 0)
					{
						FeedBackEventArgs removingEA = new FeedBackEventArgs();
						if(TextChanging != null)
						{
							TextChanging(this, removingEA);
							if(removingEA.Handled)
							{
								return true;
							}
						}
						RemoveText(SelectionStart, SelectionLength, base.SelectionStart + base.SelectionLength);
					}
					else if(SelectionStart > 0)
					{
						FeedBackEventArgs removingEA = new FeedBackEventArgs();
						if(TextChanging != null)
						{
							TextChanging(this, removingEA);
							if(removingEA.Handled)
							{
								return true;
							}
						}
						// Removes the buffer character before the caret. The displayed caret
						// itself serves as the end for caret placement.
						RemoveText(SelectionStart-1, 1, base.SelectionStart);
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
			// Space
			else if(keyData == Keys.Space)
			{
				return true; // consume the key, since we want to put the '-' in its place
			}
			// Selections
			else if( keyData == (Keys.Shift | Keys.Left)
				|| keyData == (Keys.Shift | Keys.Right)
				|| keyData == (Keys.Shift | Keys.Down)
				|| keyData == (Keys.Shift | Keys.Up)
				|| keyData == (Keys.Shift | Keys.Home)
				|| keyData == (Keys.Shift | Keys.End)
				|| keyData == (Keys.Shift | Keys.PageDown)
				|| keyData == (Keys.Shift | Keys.PageUp) )
			{
				// Only records the Shift selection and then falls through to the base control, so
				// the selection is still extended normally.
				selectionInProgress = true;
			}
			
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Returns the value used as KeyPress Handled. Control characters, space and backslash are
		/// rejected but still reported as handled, so the base control never inserts them; a
		/// backslash would otherwise open an RTF control word in the generated RTF. An accepted
		/// character replaces the selection and is uppercased, so 'a' becomes "A", and InsertText
		/// then reports true.
		/// </summary>
		private bool ProcessInput(char input)
		{
			bool retValue = false;
			try
			{
				// filter out all keys that are < SPACE (not on an printable character)
				if(input > ' ' && input != '\\')
				{
					errorRegion = null;

					FeedBackEventArgs ea = new FeedBackEventArgs();
					if(TextChanging != null)
					{
						TextChanging(this, ea);

						// if the event handler handled the keypress, then ignore it
						if(ea.Handled)
						{
							return true;
						}
					}
					retValue = RemoveText(SelectionStart, SelectionLength, base.SelectionStart + base.SelectionLength);
					retValue = InsertText(SelectionStart, input.ToString().ToUpper()) || retValue;
				}
				else
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
			return retValue;
		}

		#endregion

		/// <summary>
		/// Converts a buffer position to a template position. It returns -1 when editedRegions
		/// reports a negative offset at pos. In AsTyped notation, positions before the first
		/// polymorphism map to themselves. Later positions are shifted back by the edit offset and
		/// then translated through the template's PositionMapper from AsTyped to PreferredAllele,
		/// or stay 0 if there is no template. Other notations only subtract the offset.
		/// </summary>
		public int MapPosition(int pos, SequenceOutputNotation notation)
		{
			int idx = 0;
			int offset = editedRegions.GetOffSetAtPosition(pos);

			if(offset < 0)
				return -1;

			switch (notation)
			{
				case SequenceOutputNotation.AsTyped:
					if(pos < firstPolyIdx)
						return pos;
					if(template != null)
						idx = template.PositionMapper(pos-offset, SequenceOutputNotation.AsTyped, SequenceOutputNotation.PreferredAllele);
					break;
				default:
					idx = pos - offset;
					break;
			}

			return idx;	
		}

		/// <summary>
		/// Copies polymorphism names and selected alleles from the current template into
		/// newTemplate, then makes newTemplate current. Each edit splits both templates into an
		/// unchanged stretch before it. That stretch runs from the block index after the previous
		/// edit up to the block index at the edit's start, and SearchAndReplaceInfo matches the
		/// blocks inside it.
		/// </summary>
		public void TransferPolymorphismInfo(Template newTemplate)
		{
			// get all polymorphisms and lnkers of the new template
			int newStartIdx, curSubSeqIdxNew = 0;
			int newEndIdx;
			int oldStartIdx, curSubSeqIdxOld = 0;
			int oldEndIdx;
			bool betweenBlocks;

			foreach(TextEdit te in editedRegions)
			{
				newTemplate.SubsequenceAtPosition(te.EditStart, SequenceOutputNotation.AsTyped, IncludeAdjacent.Left, out newStartIdx);
				newTemplate.SubsequenceAtPosition(te.EditEnd, SequenceOutputNotation.AsTyped, IncludeAdjacent.Right, out newEndIdx);
				SubsequencesAtPosition(template, te.Representation, te.Start, te.End, out oldStartIdx, out oldEndIdx, out betweenBlocks);
				if(betweenBlocks)
					oldStartIdx = oldStartIdx + 1;
				SearchAndReplaceInfo(newTemplate, newStartIdx, curSubSeqIdxNew, oldStartIdx, curSubSeqIdxOld);
				curSubSeqIdxNew = newEndIdx;
				curSubSeqIdxOld = oldEndIdx;
			}

			// do last segment...
			newStartIdx = newTemplate.Subsequences.Count + 1;
			// Count+1 is an exclusive 1-based end, so the final pass covers every block after the
			// last edit on both sides.
			oldStartIdx = template.Subsequences.Count + 1; // since we get the first overlapping subseq -1...

			SearchAndReplaceInfo(newTemplate, newStartIdx, curSubSeqIdxNew, oldStartIdx, curSubSeqIdxOld);
			Template = newTemplate;
		}

		/// <summary>
		/// Walks new blocks (currentSubseqIdxNew, startIdxNew) and old blocks (currentSubseqIdxOld,
		/// startIdxOld) in step, using 1-based indices. The old index advances only on a
		/// representation match, so unmatched new blocks are skipped. For example, new A,X,B
		/// against old A,B pairs A with A, skips X, then pairs B with B. The walk stops when either
		/// range is used up.
		/// </summary>
		private void SearchAndReplaceInfo(Template newTemplate, int	startIdxNew, int currentSubseqIdxNew, int startIdxOld, int currentSubseqIdxOld)
		{
			Sequence newSub, oldSub;
			int idxNew = currentSubseqIdxNew + 1;
			int idxOld = currentSubseqIdxOld + 1;

			if(startIdxNew > currentSubseqIdxNew + 1)
			{
				for(; idxOld < startIdxOld && idxNew < startIdxNew; idxNew++)
				{
					newSub = (Sequence)newTemplate.Subsequences[idxNew-1];
					oldSub = (Sequence)template.Subsequences[idxOld-1];
					if(newSub.Representation == oldSub.Representation)
					{
						if(newSub is Polymorphism && oldSub is Polymorphism)
						{
							((Polymorphism)newSub).Name = ((Polymorphism)template.Subsequences[idxOld-1]).Name;
							((Polymorphism)newSub).SelectedAllele = ((Polymorphism)oldSub).SelectedAllele;
						}
						idxOld++;
					}
				}
			}
		}
		
		/// <summary>
		/// Finds the first and last old-template block indices touched by an edit of the given text
		/// spanning startInRepr..endInRepr. The IncludeAdjacent direction is chosen from the edited
		/// text's first and last characters. For an empty edit it is chosen from a '/' directly
		/// after the end or directly before the start. startBetweenBlocks is true when no block is
		/// found at the start position.
		/// </summary>
		private void SubsequencesAtPosition(Sequence seq, string bases, int startInRepr, int endInRepr, out int startPos, out int endPos, out bool startBetweenBlocks)
		{
			IncludeAdjacent	dirStart;
			IncludeAdjacent	dirEnd;

			if(bases.Length > 0)
			{
				switch(bases[0])
				{
					case ')': case ']': case ',': case '/':
					case '0': case '1': case '2': 
					case '3': case '4': case '5': 
					case '6': case '7': case '8': 
					case '9': 
						dirStart = IncludeAdjacent.Right;
						break;
					default:
						dirStart = IncludeAdjacent.No;
						break;
				}
				switch(bases[bases.Length-1])
				{
					case ')': case ',': case '/': case '[':
						dirEnd = IncludeAdjacent.Left;
						break;
					default:
						dirEnd = IncludeAdjacent.No;
						break;
				}
			}
			else
			{
				dirStart = IncludeAdjacent.No;
				dirEnd = IncludeAdjacent.No;
				// allow for insertion at start or end of alleles
				if(endInRepr < seq.Representation.Length
					&& seq.Representation[endInRepr] == '/')
					dirStart = IncludeAdjacent.Right;
				else if(startInRepr > 0
					&& seq.Representation[startInRepr-1] == '/')
					dirEnd = IncludeAdjacent.Left;
			}

			startBetweenBlocks = (seq.SubsequenceAtPosition(startInRepr, SequenceOutputNotation.AsTyped, dirStart, out startPos) == null);
			seq.SubsequenceAtPosition(endInRepr, SequenceOutputNotation.AsTyped, dirEnd, out endPos);
		}

		/// <summary>
		/// Takes a buffer range and selects the matching displayed range, ignoring negative input.
		/// In AsTyped with 50 characters per line, start 48 and length 5 become displayed 48..54, a
		/// length of 6, because one line break lies inside the range.
		/// </summary>
		public void Select(int start, int length)
		{
			if(start >= 0 && length >= 0)
			{
				int displayedStart = BufferPosToDisplayedPos(start);
				int	displayedEnd = BufferPosToDisplayedPos(start+length);
				int displayedLength = displayedEnd - displayedStart;
				base.Select(displayedStart, displayedLength);
			}
		}

		#region Cut,Copy

		/// <summary>
		/// TextChanging handlers can veto the cut. Otherwise the trimmed selection goes to the
		/// clipboard and is then removed. Any exception is swallowed.
		/// </summary>
		public void Cut()
		{
			try
			{
				if(TextChanging != null)
				{
					FeedBackEventArgs ea = new FeedBackEventArgs();
					TextChanging(this, ea);

					// if the event handler handled the keypress, then ignore it
					if(ea.Handled)
					{
						return;
					}
				}
				Clipboard.SetDataObject(SelectedText, true);
				RemoveText(SelectionStart, SelectionLength, base.SelectionStart + base.SelectionLength);
			}
			catch
			{
			}
		}

		public void Copy()
		{
			try
			{
				// SelectedText is already stripped of spaces and line breaks, so the clipboard
				// receives only the bare, uppercase sequence.
				Clipboard.SetDataObject(Trim(SelectedText), true);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Restores the text from the last Text assignment and drops all recorded edits.
		/// RevertPressed is then raised.
		/// </summary>
		public void Revert()
		{
			try
			{
				buffer = original;
				editedRegions.Clear();
				SetDisplayedText();
				isModified = false;
				if(RevertPressed != null)
					RevertPressed(this, EventArgs.Empty);
			}
			catch
			{
			}
		}

		/// <summary>
		/// TextChanging handlers can veto the paste. Exceptions are swallowed, so a failed paste
		/// leaves the text unchanged or partly updated without notice.
		/// </summary>
		public void Paste()
		{
			try
			{
				if (TextChanging != null)
				{
					FeedBackEventArgs ea = new FeedBackEventArgs();
					TextChanging(this, ea);

					// if the event handler handled the keypress, then ignore it
					if(ea.Handled)
					{
						return;
					}
				}
				// The selection is captured before any change, because RemoveText re-renders the
				// control and moves both the buffer and the displayed selection.
				int oldStart = SelectionStart;
				int oldLength = SelectionLength;
				int oldDisplayedStart = base.SelectionStart;
				int oldDisplayedLength = base.SelectionLength;
				DataFormats.Format df = DataFormats.GetFormat(DataFormats.UnicodeText);

				if (this.CanPaste(df))
				{
					IDataObject data = Clipboard.GetDataObject();
					if (data.GetDataPresent(DataFormats.UnicodeText))
					{
						string txt = Sequence.PreParseInput((string) data.GetData(DataFormats.UnicodeText));
						// Text returns the buffer. An empty buffer makes the pasted sequence the
						// initial text, which resets the template through SetInitialText.
						if(Text != String.Empty)
						{
							// text from clipboard can be inserted
							RemoveText(oldStart, oldLength, oldDisplayedStart+oldDisplayedLength);
							InsertText(oldStart, txt);
						}
						else
						{
							// text from clipboard is the initial sequence
							SetInitialText(txt);
						}
					}
				}
				else
				{
					MessageBox.Show("The data format that you attempted to paste is not supported by this control.");
				}
			}
			catch
			{
			}
		}
		#endregion

		/// <summary>
		/// The notation check throws before the try block, so it reaches the caller. Paste,
		/// however, swallows it. The whole text is recorded as one inserted edit at position 0.
		/// </summary>
		public void SetInitialText(string txt)
		{
			if (notation != SequenceOutputNotation.AsTyped)
			{
				throw new NorlaroException("Notation must be AsTyped");
			}
			
			try
			{
				Reset();
				InsertText(0,txt);
				if(InitialTextSet != null)
				{
					InitialTextSet(this, EventArgs.Empty);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Requires a non-null template. Assigning Text also sets original to "", so a later Revert
		/// returns to an empty buffer.
		/// </summary>
		public void Reset()
		{
			template.SetSequence("");
			Text = string.Empty;
			editedRegions.Clear();
		}

		#region Private helper functions
		
		/// <summary>
		/// Returns the number of buffer characters per rendered line. The character width is taken
		/// as 10/15 of the measured width of "X". For example, a control 615 wide with "X"
		/// measuring 15 gives width 10, so maxChars = floor(600/10) = 60. Then 60 - 60/10 + 1 = 55
		/// leaves room for block separators, and rounding down to a multiple of SPACING gives 50.
		/// The result is at least 1.
		/// </summary>
		private int GetMaxLength()
		{
			double charWidth = ((double) 10/ (double) 15)
				* this.CreateGraphics().MeasureString("X", this.Font).Width;
			int maxChars = (int)Math.Floor((double)(Size.Width - 15)/charWidth);
            int requiredSpace = (int)Math.Floor(maxChars - (Math.Floor((double)(maxChars/SPACING))) + 1);
            int rounded = (int)Math.Floor((double)requiredSpace/SPACING) * SPACING;
            return (rounded > 0 ? rounded : 1);
		}

		
		protected int Occurrences(string text, char token)
		{
			int count = 0;
			foreach (char tmp in text)
				count = (tmp == token ? count+1 : count);
			return count;
		}


		/// <summary>
		/// Places the caret after newly inserted text. Starting at the old displayed caret, it
		/// counts forward through the re-rendered text until length non-whitespace characters have
		/// passed, skipping separators added by the layout. For example, inserting "AB" at
		/// displayed 9 with the text now "A B" from 9 ends at 12. If too little text follows, the
		/// caret stays at oldStart.
		/// </summary>
		private void SetMarkerInsert(int oldStart, int length, String txt)
		{
			String marker = txt.Substring(oldStart, txt.Length - oldStart);
			int tmp = 0;
			int curPos = 0;
			if (marker.Length >= length)
			{
				while (curPos < length)
				{
					if (!Char.IsWhiteSpace(marker[tmp]))
						curPos++;
					tmp++;
				}
			}
			base.Select(tmp + oldStart, 0);
		}

		/// <summary>
		/// Places the caret after a removal. It walks back from oldEnd in the text as it was before
		/// the removal, counting characters until length non-whitespace ones are passed, then skips
		/// any further whitespace, and puts the caret at oldEnd minus the number of characters
		/// walked. For example, removing 'B' from "AAAAAAAAAA BC" with oldEnd 12 walks 'B' and the
		/// space, leaving the caret at 10.
		/// </summary>
		private void SetMarkerRemove(int oldEnd, int length, String txt)
		{
			if (oldEnd > 0)
			{
				int tmp = oldEnd - 1;
				int curPos = 0;
				int count = 0;

				while (curPos < length)
				{
					if (!Char.IsWhiteSpace(txt[tmp]))
						curPos++;
					count++;
					tmp--;
				}
				if(tmp > 0)
				{
					while(Char.IsWhiteSpace(txt[tmp]))
					{
						tmp--;
						count++;
					}
				}
				base.Select(oldEnd - count, 0);
			}
		}

		
		/// <summary>
		/// The displayed caret must be read before SetDisplayedText replaces the content. Empty
		/// text changes nothing and returns false.
		/// </summary>
		private bool InsertText(int start, string text)
		{
			if(text.Length > 0)
			{
				editedRegions.Insert(start, text);
				int oldDisplayedStart = base.SelectionStart;
				buffer = buffer.Insert(start, text);
				SetDisplayedText();
				SetMarkerInsert(oldDisplayedStart, text.Length, base.Text);
				isModified = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// start and length are buffer coordinates, while oldEnd is a displayed index into the text
		/// before removal. That is why base.Text is saved before re-rendering.
		/// </summary>
		private bool RemoveText(int start, int length, int oldEnd)
		{
			if(length > 0)
			{
				editedRegions.Delete(start, length);
				string oldText = base.Text;
				buffer = buffer.Remove(start, length);
				SetDisplayedText();
				SetMarkerRemove(oldEnd, length, oldText);
				isModified = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Re-renders the buffer in the current notation. The selection is saved in buffer
		/// coordinates, because assigning Rtf resets it, and is restored afterwards.
		/// ignoreSelection keeps the Rtf assignment from triggering scroll requests.
		/// DisplayedTextChanged is raised only for PreferredAllele.
		/// </summary>
		public void RefreshText()
		{
			int start = SelectionStart;
			int length = SelectionLength;
			base.SelectionBullet = false;
			switch (notation)
			{
				case SequenceOutputNotation.PreferredAllele:
					ignoreSelection = true;
					base.Rtf = SetAsPreferred(buffer, SPACING, GetMaxLength());
					ignoreSelection = false;
					Select(start, length);
					if(DisplayedTextChanged != null)
						DisplayedTextChanged(this, EventArgs.Empty);
					break;
				default:
					ignoreSelection = true;
					base.Rtf = SetAsTyped(buffer, GetMaxLength());
					ignoreSelection = false;
					Select(start, length);
					break;
			}
		}

		/// <summary>
		/// Renders only while focused. OnGotFocus renders again when focus returns.
		/// </summary>
		private void SetDisplayedText()
		{
            if (this.Focused) 
			{
				RefreshText();
                base.AutoWordSelection = false;
            }
        }

		/// <summary>
		/// Converts buffered position to a displayed index that can be used
		/// for highlighting purposes.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns>The index in the control</returns>
		private int BufferPosToDisplayedPos(int pos)
		{
			int iF;
			int iP;
			int maxChars = GetMaxLength();
			switch(notation)
			{
				case SequenceOutputNotation.PreferredAllele:
					iF = pos + (int)(Math.Floor((double)(pos/maxChars))*Math.Floor((double)(maxChars/SPACING)));
					iP = (int)Math.Floor((double)((pos % maxChars - 1)/SPACING));
					iP = (iP < 0 ? 0 : iP);
					break;
				default:
					iF = pos + ((int)Math.Floor((double)(pos/maxChars)));
					iP = 0;
					break;
			}
			return iF + iP;
		}

		/// <summary>
		/// Converts a position in the displayed RichTextBox to the corresponding
		/// position in the buffer.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns>The index in the underlying data</returns>
		private int DisplayedPosToBufferPos(int pos)
		{
			int idx;
			int maxChars = GetMaxLength();
			switch(notation)
			{
				case SequenceOutputNotation.PreferredAllele:
                    idx = pos - ((int)Math.Floor((double)(pos/11)));
					break;
				default:
					idx = pos - ((int)Math.Floor((double)(pos/(maxChars+1))));
					break;
			}
			return idx;
		}

		private String SetAsTyped(String buf, int interval)
		{
			StringBuilder retVal = new StringBuilder();
			int	numLines=0, rtfIdx = 0;
			String strLineNums = "";
			float height;

			// set the RichTextBox of and ensure that we have a buffer of text
			if (buf != null)
			{
				String lines = "";
				string str;
				int displayIndex = 0;
				int tmpIdx;
				int idx;

				numLines++;
				// set line numbers
				tmpIdx = buf.Length;
				if(editedRegions.Count > 0)
					tmpIdx = ((TextEdit)editedRegions[0]).EditStart;
				// Bold tags stop at the first edit, and lines starting at or after it show "-"
				// instead of a mapped number.
				FindRegions(tmpIdx, SequenceOutputNotation.AsTyped);
				while(displayIndex+interval < buf.Length)
				{
					str = buf.Substring(displayIndex, interval);
					SetRtfTags(ref str, ref rtfIdx, displayIndex);
					idx = MapPosition(displayIndex, SequenceOutputNotation.AsTyped)+ sequenceOffset + 1;
					strLineNums += (displayIndex+1 < tmpIdx ? idx.ToString() + "\n" : "-\n");
					lines = lines + str + @"\par ";
					displayIndex += interval; // first char is '1'
					numLines++;	
				}
				if(buf != "")
				{
					idx = MapPosition(displayIndex, SequenceOutputNotation.AsTyped)+ sequenceOffset + 1;
					strLineNums += (displayIndex+1 < tmpIdx ? idx.ToString() + "\n" : "-\n");
				}
				if(tbLines != null)
				{
					tbLines.Text = strLineNums;
					tbLines.Refresh();
				}
				str = buf.Substring(displayIndex, buf.Length - displayIndex);
				SetRtfTags(ref str, ref rtfIdx, displayIndex);
				lines = lines + str;
				// Braces are escaped after the tags are inserted. This is possible because the
				// tags contain no braces, and it keeps sequence text from opening RTF groups.
				lines = lines.Replace("{", "\\{");
				lines = lines.Replace("}", "\\}");
				retVal.Append(@"{" + HEADER + FONTTABLE + COLORTABLE + INITIALPROPERTIES);
				retVal.Append(lines);
				retVal.Append(@"}");
			}
            if(HeightChanged != null)
            {
                height = CreateGraphics().MeasureString("X", this.Font).Height;
                HeightChanged(this, new ControlHeightEventArgs((int)Math.Ceiling(numLines * height)));
            }

			return retVal.ToString();
		}

		/// <summary>
		/// Builds PreferredAllele RTF from spaceInterval blocks separated by spaces, with \par
		/// after the block that reaches rule. tbLines gets the buffer number of each line's first
		/// character. With returnInterval 50 and 120 characters, breaks follow the blocks at 40 and
		/// 90, giving markers 1, 51 and 101, and the last block (110..119) is appended without a
		/// separator.
		/// </summary>
		private String SetAsPreferred(String buf, int spaceInterval, int returnInterval)
		{
			// Ensure that spaceInterval is a denominator of returnInterval
			int rule = returnInterval - returnInterval%spaceInterval;
			int numLines = 0, rtfIdx = 0;
			int numMarkerLines;
			StringBuilder retVal = new StringBuilder();

			String lines = "";
			String markerLines = "";
			string str;
			int displayIndex = 0;
			float height;

			if (buf != null)
			{
				// Passing the buffer length makes every non-empty polymorphism that ends inside
				// the buffer bold.
				FindRegions(buf.Length, SequenceOutputNotation.PreferredAllele);
				// reset tables..
				displayIndex = 0;
				
				if(tbLines != null)
					tbLines.Clear();
				if(buf != "")
				{
					numMarkerLines = 1 + this.sequenceOffset;
					markerLines += numMarkerLines + "\n";
				}
				while (displayIndex+spaceInterval < buf.Length) // we have more than interval characters left
				{
					if (displayIndex + spaceInterval*2 > rule) 
					{
						// Display remaining chars of the line
						str = buf.Substring(displayIndex, spaceInterval);
						SetRtfTags(ref str, ref rtfIdx, displayIndex);
						lines = lines + str + @"\par ";
						displayIndex = displayIndex + spaceInterval;
						numMarkerLines = this.sequenceOffset + displayIndex + 1;
						markerLines += numMarkerLines + "\n";
						numLines++;
						// Reset the breakpoint
						rule = rule + returnInterval;                        
					} 
					else 
					{					
						// Display one interval
						str = buf.Substring(displayIndex, spaceInterval);
						SetRtfTags(ref str, ref rtfIdx, displayIndex);
						lines = lines + str + " ";    
						displayIndex = displayIndex + spaceInterval;
					}
				}
				if(tbLines != null)
				{
					tbLines.Text = markerLines;
					tbLines.Refresh();
				}
				str = buf.Substring(displayIndex, buf.Length - displayIndex);
				SetRtfTags(ref str, ref rtfIdx, displayIndex);
				lines += str;
				lines = lines.Replace("{", "\\{");
				lines = lines.Replace("}", "\\}");
				retVal.Append(@"{" + HEADER + FONTTABLE + COLORTABLE + INITIALPROPERTIES);
				retVal.Append(lines);
				retVal.Append(@"}");
			}
			if(HeightChanged != null)
			{
                height = CreateGraphics().MeasureString("X", this.Font).Height;
                HeightChanged(this, new ControlHeightEventArgs((int)Math.Ceiling(numLines * height)));
            }

			return retVal.ToString();
		}

		/// <summary>
		/// Inserts every unconsumed tag whose position is at or before the end of this chunk,
		/// shifted by the tag text already inserted. Because RTFTags is sorted, those tags form a
		/// prefix, and rtfStartIdx advances past them for the next chunk. A tag exactly at the
		/// chunk end lands at its end. For example, "ACGTACGTAC" at 10 with tags at 12 and 15
		/// becomes "AC\b GTA\b0 CGTAC".
		/// </summary>
		private void SetRtfTags(ref String buf, ref int rtfStartIdx, int startIdx)
		{
			RTFTag tag;
			int idx = startIdx + buf.Length;
			int added = 0;
			int numTagsAdded = 0;

			for(int i = rtfStartIdx; i < RTFTags.Count; i++)
			{
				tag = (RTFTag)RTFTags[i];
				if(tag.Position <= idx)
				{
					buf = buf.Insert((tag.Position - startIdx) + added, tag.Tag);
					added += tag.Tag.Length;
					numTagsAdded++;
				}
			}
			rtfStartIdx = rtfStartIdx + numTagsAdded;
		}
		
		/// <summary>
		/// Rebuilds RTFTags from scratch. Polymorphism spans use Position and ToString length for
		/// PreferredAllele, and PosInRepresentation and Representation length otherwise. Spans that
		/// are empty or end after stopPos are skipped. The region checks below test the field
		/// this.notation, not the parameter. The final sort is required by SetRtfTags.
		/// </summary>
		private void FindRegions(int stopPos, SequenceOutputNotation notation)
		{
			ArrayList seqBlocks = template.Subsequences;
			RTFTags.Clear();
            foreach (Subsequence obj in seqBlocks)
            {
                if (obj is Polymorphism)
                {
					switch(notation)
					{
						case SequenceOutputNotation.PreferredAllele:
							if(((Sequence)obj).Position + ((Sequence)obj).ToString().Length <= stopPos
								&& ((Sequence)obj).ToString().Length > 0)
							{
								RTFTags.Add(new RTFTag(((Sequence)obj).Position, "\\b "));
								RTFTags.Add(new RTFTag(((Sequence)obj).Position + ((Sequence)obj).ToString().Length, "\\b0 "));
			                
							}
							break;
						default:
							if(((Sequence)obj).PosInRepresentation + ((Sequence)obj).Representation.Length <= stopPos
								&& ((Sequence)obj).Representation.Length > 0)
							{
								RTFTags.Add(new RTFTag(((Sequence)obj).PosInRepresentation, "\\b "));
								RTFTags.Add(new RTFTag(((Sequence)obj).PosInRepresentation + ((Sequence)obj).Representation.Length, "\\b0 "));
							}
							break;
					}
                }
            }
			if(forwardPCRPrimerRegion != null && forwardPCRPrimerRegion.Length > 0)
				if(this.notation == SequenceOutputNotation.PreferredAllele)
				{
					RTFTags.Add(new RTFTag(forwardPCRPrimerRegion.Start, "\\cf" + FWDCOLORIDX + " "));
					RTFTags.Add(new RTFTag(forwardPCRPrimerRegion.End, "\\cf0 "));
				}
			if(targetRegion != null && targetRegion.Length > 0)
				if(this.notation == SequenceOutputNotation.PreferredAllele)
				{
					RTFTags.Add(new RTFTag(targetRegion.Start, "\\highlight" + TARGETCOLORIDX + " "));
					RTFTags.Add(new RTFTag(targetRegion.End, "\\highlight0 "));
				}
			if(reversePCRPrimerRegion != null && reversePCRPrimerRegion.Length > 0)
				if(this.notation == SequenceOutputNotation.PreferredAllele)
				{
					RTFTags.Add(new RTFTag(reversePCRPrimerRegion.Start, "\\cf" + REVCOLORIDX + " "));
					RTFTags.Add(new RTFTag(reversePCRPrimerRegion.End, "\\cf0 "));
				}
			if(errorRegion != null && errorRegion.Length > 0)
				if(this.notation == SequenceOutputNotation.AsTyped)
				{
					RTFTags.Add(new RTFTag(errorRegion.Start, "\\b "));
					RTFTags.Add(new RTFTag(errorRegion.End, "\\b0 "));
					RTFTags.Add(new RTFTag(errorRegion.Start, "\\cf" + ERRORCOLORIDX + " "));
					RTFTags.Add(new RTFTag(errorRegion.End, "\\cf0 "));
				}
			RTFTags.Sort(new RTFTagComparer());
		}

		/// <summary>
		/// Only the first polymorphism in Subsequences order counts.
		/// </summary>
		private void FindFirstPolymorphism()
		{
			if(template != null)
			{
				firstPolyIdx = template.Representation.Length;
				foreach(Subsequence s in template.Subsequences)
				{
					if(s is Polymorphism)
					{
						firstPolyIdx = s.PosInRepresentation;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Removes tabs, line breaks and spaces and uppercases the result, so display separators
		/// never reach the buffer or the clipboard.
		/// </summary>
		private string Trim(string str)
		{
			str = str.Replace("\t", "");
			str = str.Replace("\n", "");
			str = str.Replace("\r", "");
			str = str.Replace(" ", "");

			return str.ToUpper();
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Only the setter is overridden. It rebuilds the RTF header, because the font name and
		/// size are embedded in it.
		/// </summary>
		public override Font Font
		{
			set
			{
				base.Font = value;
				SetFontProperties();
			}
		}

		/// <summary>
		/// Each region setter re-renders, so the new coloring appears immediately while focused.
		/// </summary>
		public Region ForwardPCRPrimerRegion
		{
			get {return forwardPCRPrimerRegion;}
			set 
			{
				forwardPCRPrimerRegion = value;
				SetDisplayedText();
			}
		}

		public Region ReversePCRPrimerRegion
		{
			get {return reversePCRPrimerRegion;}
			set 
			{
				reversePCRPrimerRegion = value;
				SetDisplayedText();
			}
		}

		public Region TargetRegion
		{
			get {return targetRegion;}
			set 
			{
				targetRegion = value;
				SetDisplayedText();
			}
		}

		public Region ErrorRegion
		{
			get {return errorRegion;}
			set
			{
				errorRegion = value;
				SetDisplayedText();
			}
		}

		// sets the underlying sequence in preferred notation
		public void LoadPreferredSequence()
		{
			// Text is assigned before the notation changes. Assigning it also resets original and
			// the edit list.
			if(template != null)
			{
				Text = template.ToString();
				notation = SequenceOutputNotation.PreferredAllele;
			}
		}

		/// <summary>
		/// Hides the base property and works in buffer coordinates. A negative base value passes
		/// through unchanged, and negative assignments are ignored.
		/// </summary>
		public int SelectionStart
		{
			get 
			{
				return (base.SelectionStart >= 0 ? DisplayedPosToBufferPos(base.SelectionStart) : base.SelectionStart);
			}
			set 
			{
				if(value >= 0)
					base.SelectionStart = BufferPosToDisplayedPos(value);
			}
		}

		public int SelectionLength
		{
			get 
			{
				// Maps both ends separately, so separators inside the selection are not counted.
				// In PreferredAllele, displayed 8..13 gives 8..12, a length of 4.
				return (base.SelectionLength >= 0 ? DisplayedPosToBufferPos(base.SelectionStart + base.SelectionLength) - DisplayedPosToBufferPos(base.SelectionStart): base.SelectionLength);
			}
			set
			{
				if(value >= 0)
					base.SelectionLength = BufferPosToDisplayedPos(SelectionStart + value) - BufferPosToDisplayedPos(SelectionStart);
			}
		}

		/// <summary>
		/// Hides the base Text. The getter returns the buffer, not the displayed text with
		/// separators. The setter trims and uppercases, makes the result the Revert target, and
		/// clears the edit history.
		/// </summary>
		public string Text 
		{
			get {return buffer;}
			set
			{
				buffer = Trim(value);
				original = buffer;
				SetDisplayedText();
				editedRegions.Clear();
				isModified = false;
			}
		}

		public bool IsModified
		{
			get {return isModified;}
		}

		public SequenceOutputNotation Notation 
		{
			get {return notation;}
			set {notation = value;}
		}

		public TextEditCollection EditedRegions
		{
			get 
			{
				return editedRegions;
			}
		}

		/// <summary>
		/// Any template change recomputes firstPolyIdx, which MapPosition relies on.
		/// </summary>
		public Template Template
		{
			get { return template; }
			set 
			{
				template = value;
				FindFirstPolymorphism();
			}
		}
		
		public int SequenceOffset
		{
			get { return this.sequenceOffset; }
			set { this.sequenceOffset = value; SetDisplayedText(); }
		}
		#endregion

		#region Event handlers
		// default KeyPress event handler. It forwards all events to internal method 
		// for processing 
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			char c = e.KeyChar;
			// Handled comes from ProcessInput, which is true for every key it rejects or inserts,
			// so the base control never types a character itself.
			e.Handled = ProcessInput(c);
		}

		// to display the text in the currently selected notation
		private void OnGotFocus(object o, EventArgs e)
		{
			SetDisplayedText();
			base.AutoWordSelection = false;
		}

		private void OnMaxWidthChanged(object o, EventArgs e)
		{
			SetDisplayedText();
		}

		/// <summary>
		/// Ends the drag suppression. NewSelection is raised only after a left-button release that
		/// leaves a non-empty selection.
		/// </summary>
		private void OnMouseUp(object o, MouseEventArgs e)
		{
			ignoreSelection = false;
            if (e.Button == MouseButtons.Left) 
			{
                if (NewSelection != null && SelectionLength > 0)
					NewSelection(this, EventArgs.Empty);
            }
		}

		/// <summary>
		/// Releasing Shift after a Shift+navigation selection raises NewSelection. In that case
		/// base.OnKeyUp is not called.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e) 
		{
			if(e.KeyCode == Keys.ShiftKey && selectionInProgress)
			{
				selectionInProgress = false;
				if(NewSelection != null)
					NewSelection(this, EventArgs.Empty);
			}
			else 
				base.OnKeyUp(e);
		}

		private void OnMouseDown(object o, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Reports the buffer index under the pointer. The cast requires the parent to be a
		/// UserControl. During a left drag above or below the parent, ScrollEvent asks for
		/// SCROLLSTEP units in that direction. Outside the text area, MouseIdxChanged is raised
		/// with null arguments. Otherwise it is raised only when the character index changes and
		/// that character is not a line break or space.
		/// </summary>
		private void OnMouseMove(object o, MouseEventArgs e)
		{
			if(Text.Length > 0 && Lines.Length > 0)
			{
				int lastLineTopYCoord = base.GetPositionFromCharIndex(base.Text.Length-1).Y;
				// Holds the X coordinate of the last character, which the boundary test below
				// compares with e.X.
				int lastLineBtmYCoord = base.GetPositionFromCharIndex(base.Text.Length-1).X;
				int lineDelta = (int)this.CreateGraphics().MeasureString("X", base.Font).Height;
				int lineLengthXCoord = base.GetPositionFromCharIndex(base.Lines[0].Length-1).X;
				Point newMousePos = new Point(e.X, e.Y+((UserControl)base.Parent).AutoScrollPosition.Y);
				if(newMousePos.X != lastMousePos.X || newMousePos.Y != lastMousePos.Y)
				{
					if (e.Button == MouseButtons.Left) 
					{
						ignoreSelection = true;
						if(newMousePos.Y > base.Parent.Height && ScrollEvent != null)
						{
							ScrollEvent(this, new CustomScrollEventEventArgs(SCROLLSTEP));
						}
						else if(newMousePos.Y < 0 && ScrollEvent != null)
						{
							ScrollEvent(this, new CustomScrollEventEventArgs(-SCROLLSTEP));
						}
					}
				}
				lastMousePos = newMousePos;

				// check boundaries and do not update if none of the conditions are fulfilled
				if(e.Y > lastLineTopYCoord+lineDelta || (e.Y > lastLineTopYCoord && e.X > lastLineBtmYCoord)
					|| (e.X > lineLengthXCoord))
				{
					if(MouseIdxChanged != null)
						MouseIdxChanged(this, null);
					return;
				}

				int idx = (int)base.GetCharIndexFromPosition(new Point(e.X, e.Y));
				// send other event when the index has
				if(idx < base.Text.Length && currMouseIdx != idx)
				{
					currMouseIdx = idx;
					if(MouseIdxChanged != null && base.Text[idx] != '\r' && base.Text[idx] != '\n' && base.Text[idx] != ' ')
						MouseIdxChanged(this, new MouseIdxEventArgs(e, DisplayedPosToBufferPos(idx)));
				}
			}
		}

        /// <summary>
        /// Keeps the caret visible inside the scrolling parent. The caret's top and bottom are
        /// shifted by the parent's AutoScrollPosition, and scrolling is requested by the amount
        /// they fall outside. For example, with parent height 200 and caret bottom 230 at offset 0,
        /// ScrollEvent receives 30. The new selection is then recorded for CaretPosition.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            if (!ignoreSelection) 
			{
                base.OnSelectionChanged(e);

				int lineHeight = (int)this.CreateGraphics().MeasureString("X", this.Font).Height;
				int caretPos = this.CaretPosition;
				int topOfCaret = base.GetPositionFromCharIndex(caretPos).Y;
				int btmOfCaret = topOfCaret + lineHeight;
				int offset = ((UserControl)base.Parent).AutoScrollPosition.Y;

				if(btmOfCaret+offset > base.Parent.Height && ScrollEvent != null)
				{
					ScrollEvent(this, new CustomScrollEventEventArgs(btmOfCaret+offset-base.Parent.Height));
				}
				else if(topOfCaret+offset < 0 && ScrollEvent != null)
				{
					ScrollEvent(this, new CustomScrollEventEventArgs(topOfCaret+offset));
				}
				prevSelection.Start = base.SelectionStart;
				prevSelection.Length = base.SelectionLength;
            }
        }

		/// <summary>
		/// Returns the end of the selection that moved since the last recorded change: the start if
		/// it differs, otherwise the end if that differs, otherwise the start.
		/// </summary>
		public int CaretPosition
		{
			get
			{
				if(prevSelection.Start != base.SelectionStart)
					return base.SelectionStart;
				else if(prevSelection.End != (base.SelectionStart+base.SelectionLength))
					return base.SelectionStart+base.SelectionLength;
				return base.SelectionStart;
			}
		}

		public string SelectedText
		{
			// Displayed selection with separators removed and uppercased. Cut and Copy use this
			// text.
			get { return this.Trim(base.SelectedText); }
		}
		#endregion
	}
}
