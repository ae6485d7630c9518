using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;

using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Region = Telvonix.SequenceFramework.Analysis.Region;

namespace Telvonix.Gui.Controls
{
	public partial class PrimerViewControl : System.Windows.Forms.UserControl
	{
		public static double ABSOLUTE_ZERO = -273.15;
		public delegate void PolymorphismClickDelegate(Polymorphism p, System.EventArgs args);
		public delegate void PrimerClickDelegate(MouseTarget p, System.EventArgs args);
		public delegate void RightMouseButtonUpOnPrimer(MouseTarget t, Primer p);

		#region CalcValues

		private void CalcDeltaValues()
		{
			deltaG = new ArrayList();
			string s = TemplateSequence;
			int primerLength = 5;
			if(s == null || s.Length == 0)
				return;

			minDG = double.MaxValue;
			maxDG = double.MinValue;
			// There are s.Length-primerLength+1 windows. A sequence shorter than the window adds
			// nothing, and minDG/maxDG are left at their extreme start values.
			for(int n=0; n <= s.Length-primerLength; n++)
			{
				string seq = s.Substring(n, primerLength);
				double d;

				try
				{
					// Each window's free energy is rounded to a whole number. A failing window is
					// stored as 0, and that 0 still takes part in the min/max range.
					d = Math.Round(Thermodynamics.deltaG(seq, 25));
				}
				catch
				{
					d = 0;
				}

				deltaG.Add(d);
				if(d > maxDG) maxDG = d;
				if(d < minDG) minDG = d;
			}
			
			// Shifts every value down by the largest one, so the maximum becomes 0 and all others
			// are negative. For example, -3, -7 and -5 become 0, -4 and -2.
			for(int n = 0; n < deltaG.Count; n++)
				deltaG[n] = (double)deltaG[n]-maxDG;
		}

		private double CalcMeltingTemperatures(string sequence)
		{
			double result;
			try
			{
				PCRPrimer primer = new PCRPrimer(sequence);
				// This sets the method on the shared analysis before each call, so a change to
				// MeltingTemperatureMethod applies on the next recalculation.
				MeltingTemperatureAnalysis.MeltingTemperatureMethod = MeltingTemperatureMethod;
				MeltingTemperatureAnalysis.Analyze(primer);
				result = primer.MeltingTemperature;
			}
			catch
			{
				// A sequence the primer or the analysis rejects counts as 0 °C, and that 0 pulls
				// minTm down.
				result = 0;
			}
			return result;
		}

		private void CalcMeltingTemperatures()
		{
			meltingTemperatures = new ArrayList();
			string s = TemplateSequence;
			int primerLength = meltingTemperaturePrimerLength;
			if(s == null || s.Length == 0)
				return;
			minTm = double.MaxValue;
			maxTm = double.MinValue;
			// While a PCR primer has focus, the window length follows that primer, so the profile
			// matches its length instead of meltingTemperaturePrimerLength.
			if(this.focusedControl == MouseTarget.ForwardPCRPrimer && ForwardPCRPrimer!=null && ForwardPCRPrimer.Length > 0)
				primerLength = ForwardPCRPrimer.Length;
			else if(focusedControl == MouseTarget.ReversePCRPrimer && ReversePCRPrimer!=null && ReversePCRPrimer.Length > 0)
				primerLength = ReversePCRPrimer.Length;

			for(int n=0; n <= s.Length-primerLength; n++)
			{
				string seq = s.Substring(n, primerLength);
				double d = CalcMeltingTemperatures(seq);
				meltingTemperatures.Add(d);
				if(d > maxTm) maxTm = d;
				if(d < minTm) minTm = d;
			}

			// Shifts every value down by the smallest one, so the minimum becomes 0. For example,
			// 52, 60 and 55 become 0, 8 and 5.
			for(int n = 0; n < meltingTemperatures.Count; n++)
				meltingTemperatures[n] = (double)meltingTemperatures[n]-minTm;
		}

		#endregion CalcValues

		protected override void OnPaintBackground(PaintEventArgs args)
		{
		}

		#region Events, Setters and Getters

		protected override void OnResize(EventArgs e)
		{
			float p = stringWidth;
			// With no cached character width, the width of "G" in the current font is measured and
			// reduced by 4 pixels.
			if(stringWidth == 0)
				p = (float)Math.Ceiling(this.CreateGraphics().MeasureString("G", this.Font).Width)-4; // HACK!

			// When the control is narrower than five characters, layout is skipped and the old
			// scrollbar and VISIBLE_CHARS stay as they were.
			if(Width < 5*p) return;

			// This is the number of columns after the left inset. For example, Width 296 and p 8
			// give 37-7+1 = 31.
			VISIBLE_CHARS = (int)(Width / p - SEQUENCE_INSET+1);
			base.OnResize (e);
			hScrollBar.Left = 6*(int)p+1;
			if(Height < AutoScrollMinSize.Height)
				hScrollBar.Width = Width - hScrollBar.Left-hScrollBar.Height;
			else
				hScrollBar.Width = Width - hScrollBar.Left;
			hScrollBar.Top = Height - hScrollBar.Height;

			int v = 0;
			// The scroll range is the sequence length plus 2, so the last bases can scroll fully
			// into view.
			if(TemplateSequence != null) v = TemplateSequence.Length+2;

			if(v >= 0)
				hScrollBar.Maximum = v;
			else
				hScrollBar.Maximum = 0;
			hScrollBar.Minimum = 0;
			hScrollBar.SmallChange = 1;
			// One page step equals one screen of characters.
			hScrollBar.LargeChange = VISIBLE_CHARS;
			if(v>=VISIBLE_CHARS)
				hScrollBar.Visible = true;
			else
				hScrollBar.Visible = false;
			
			// This repaints before raising VisibleRegionChanged, so handlers see the new layout.
			this.Refresh();
			if(VisibleRegionChanged!=null)
				VisibleRegionChanged(this, System.EventArgs.Empty);
		}

		[Description("Hide or show the PCR regions")]
		public PrimerRegionState PrimerRegionState
		{
			get{return primerRegionState;}
			set{primerRegionState = value; Refresh();}
		}

		public void CenterPosition(int position)
		{
			// A position at or beyond the end is ignored. Otherwise the position is placed
			// mid-screen, clamped at 0. For example, position 100 with 30 visible gives 85.
			if(position < TemplateSequence.Length)
				hScrollBar.Value = Math.Max(0, position - VISIBLE_CHARS/2);
		}

		[Description("Gets/sets a MeltingTemperatureAnalysis object to use when calculating Tm for primers")]
		public MeltingTemperatureAnalysis MeltingTemperatureAnalysis
		{
			get{return meltingTemperatureAnalysis;}
			set{meltingTemperatureAnalysis = value;}
		}

		[Description("Gets the visible region of the view (start and length)")]
		public Region VisibleRegion
		{
			get
			{
				// The start is one less than the scroll value, so a scroll value of 0 gives -1.
				Region r = new Region(hScrollBar.Value-1, VISIBLE_CHARS);
				return r;
			}
		}


		[Description("Gets the visible region of the view (start and length)")]
		public Region TargetRegion
		{
			get
			{
				return targetRegion;
			}
			set
			{
				targetRegion = value;
				Refresh();
			}
		}

		[Description("Gets/sets the font")]
		public override Font Font
		{
			get{ return base.Font; }
			set
			{
				base.Font = value;
				this.OnResize(null);
				Refresh();
			}
		}

		[Description("Gets/sets whether the user can move and resize primers and regions")]
		public bool Locked
		{
			get{return locked;}
			set{locked = value; Refresh();}
		}

		[Description("Gets the number of visible characters")]
		public int NumberOfVisibleCharacters
		{
			get{ return VISIBLE_CHARS; }
		}

		public void Select(int start, int length)
		{
			// Handle the case when selectionEnd and selectionStart are switched
			if(start+length == selectionStart && selectionStart > selectionEnd)
			{

				// This keeps the reversed orientation (start after end) and clamps the anchor to
				// the sequence end.
				selectionStart = start+length;
				selectionEnd = start;
				if(selectionStart > TemplateSequence.Length) selectionStart = TemplateSequence.Length;
				Refresh();
				return;
			}
			selectionStart = start;
			selectionEnd = start+length;
			// The end is clamped to the sequence length so SelectedText stays in range.
			if(selectionEnd > TemplateSequence.Length) selectionEnd = TemplateSequence.Length;
			Refresh();
		}

		[Description("Get/sets the start position of the selection")]
		public int SelectionStart
		{
			get
			{
				// Always returns the smaller of the two ends, whichever way the user dragged.
				if(selectionStart <= selectionEnd) return selectionStart;
				return selectionEnd;
			}
			set
			{
				selectionStart = value;
				Refresh();
			}
		}

		[Description("Get/sets the length of the selection")]
		public int SelectionLength
		{
			get
			{
				if(selectionStart < selectionEnd)
					return selectionEnd-selectionStart;
				return selectionStart-selectionEnd+1;
			}
			set
			{
				selectionEnd = selectionStart+value;
				if(selectionEnd > TemplateSequence.Length)
					selectionEnd = TemplateSequence.Length;
				Refresh();
			}
		}

		[Description("Get the selected text from the template sequence")]
		public string SelectedText
		{
			get
			{
				// A negative end means there is no selection, which gives an empty string.
				if(selectionEnd < 0) return "";
				string result;
				if(selectionEnd < selectionStart)
				{
					try
					{
						result = TemplateSequence.Substring(selectionEnd, selectionStart-selectionEnd);
					}
					catch
					{
						// If the length runs past the end, the text from that position to the end
						// is returned instead.
						result = TemplateSequence.Substring(selectionEnd);
					}
				}
				else
				{
					try
					{
						result = TemplateSequence.Substring(selectionStart, selectionEnd-selectionStart);
					}
					catch
					{
						result = TemplateSequence.Substring(selectionStart);
					}
				}
				return result;
			}
		}

		[Description("Gets/sets whether the Free Energy graph is visible")]
		public bool FreeEnergyGraph
		{
			get{return showFreeEnergy;}
			set{showFreeEnergy = value; Refresh();}
		}

		[Description("Gets/sets whether the Tm graph is visible")]
		public bool MeltingTemperatureGraph
		{
			get
			{
				// Sequences shorter than 21 bases never show the Tm graph, whatever the flag says.
				if(TemplateSequence == null || TemplateSequence.Length < 21)
					return false;
				return showMeltingTemperature;
			}
			set
			{
				if(showMeltingTemperature != value)
				{
					showMeltingTemperature = value;
					// The profile is recomputed only when the graph is switched on, so changes
					// made while it is hidden take effect then.
					if(showMeltingTemperature)
						CalcMeltingTemperatures();
					Refresh();
				}
			}
		}

		[Description("Gets/sets the length of primers to calculate Tm. Default is 20.")]
		public int MeltingTemperaturePrimerLength
		{
			get{return meltingTemperaturePrimerLength;}
			set
			{
				if(value != meltingTemperaturePrimerLength)
				{
					meltingTemperaturePrimerLength = value;
					CalcMeltingTemperatures();
				}
				Refresh();
			}
		}

		[Description("Gets/sets the template to show.")]
		public Template Template
		{
			get{return template;}
			set
			{
				template = value;
				// This clears the selection before the sequences are replaced, because Select
				// clamps against the current TemplateSequence.
				this.Select(-1,-1);
				if(template != null)
				{
					templateSequence = template.ToString();
					complTemplSequence = template.ComplementarySequence;
				}
				else
				{
					templateSequence = "";
					complTemplSequence = "";
				}
				// The profiles must be computed after the strings are set. OnResize then updates
				// the scroll range for the new length.
				CalcDeltaValues();
				CalcMeltingTemperatures();
				OnResize(System.EventArgs.Empty);
				Refresh();
			}
		}

		[Description("Get the sequence (as a string) of the template sequence.")]
		private string TemplateSequence
		{
			get
			{
				// A missing sequence is seen as an empty string, so callers need no null checks.
				if(templateSequence == null) return "";
				return templateSequence;
			}
		}

		[Description("Gets/sets the forward PCR region.")]
		public Region ForwardPCRPrimerRegion
		{
			get
			{
				if(forwardPCRPrimerRegion != null)
					return forwardPCRPrimerRegion;
				// A cleared region (for example after Delete) is reported as a new empty region at
				// 0, never as null.
				return new Region(0, 0);
			}
			set
			{
				forwardPCRPrimerRegion = value;
				Refresh();
			}
		}

		[Description("Gets/sets the reverse PCR region.")]
		public Region ReversePCRPrimerRegion
		{
			get
			{
				if(reversePCRPrimerRegion != null)
					return reversePCRPrimerRegion;
				return new Region(0, 0);
			}
			set
			{
				reversePCRPrimerRegion = value;
				Refresh();
			}
		}

		[Description("Gets/sets the image for warnings.")]
		public Image WarningImage
		{
			get{ return warningImage; }
			set{ warningImage = value; Refresh(); }
		}

		[Description("Gets/sets the image for the sequencing primer (shown in the left bar).")]
		public Image SequencingPrimerImage
		{
			get{ return spImage; }
			set{ spImage = value; Refresh(); }
		}

		[Description("Gets/sets the image for the forward PCR primer (shown in the left bar).")]
		public Image ForwardPrimerImage
		{
			get{ return fwdImage; }
			set{ fwdImage = value; Refresh(); }
		}

		[Description("Gets/sets the image for the reverse PCR primer (shown in the left bar).")]
		public Image ReversePrimerImage
		{
			get{ return revImage; }
			set{ revImage = value; Refresh(); }
		}

		[Description("Gets/sets the image for the biotin.")]
		public Image BiotinImage
		{
			get{ return biotinImage;}
			set{ biotinImage = value; Refresh(); }
		}

		[Description("Gets/sets the primer type (fwd/rev) that is biotinylated.")]
		public PrimerType BiotinylatedPrimer
		{
			get{ return biotinylatedPrimer;}
			set{ biotinylatedPrimer = value; Refresh(); }
		}

		[Description("Gets/sets forward PCR Primer (upper).")]
		public PCRPrimer ForwardPCRPrimer
		{
			get{ return forwardPCRPrimer; }
			set
			{
				 forwardPCRPrimer = value; 
				Refresh(); 
			}
		}

		[Description("Gets/sets an optional offset for position numbering")]
		public int SequenceOffset
		{
			get{ return sequenceOffset;}
			set{ sequenceOffset = value; Refresh();}
		}

		[Description("Gets/sets the method to use when calculating Tm")]
		public MeltingTemperatureMethod MeltingTemperatureMethod
		{
			get{ return meltingTemperatureMethod;}
			set
			{
				if(meltingTemperatureMethod != value)
				{
					meltingTemperatureMethod = value; 
					CalcMeltingTemperatures();
					Refresh();
				}
			}
		}

		[Description("Gets/sets the reverse PCR Primer")]
		public PCRPrimer ReversePCRPrimer
		{
			get{ return reversePCRPrimer; }
			set
			{
				reversePCRPrimer = value; 
				Refresh(); 
			}
		}

		[Description("Sets/gets the start of the region of interest. (Deprecated)")]
		public int RegionOfInterestStart
		{
			get{ return regionOfInterestStart; }
			set{ regionOfInterestStart = value; Refresh();}
		}

		[Description("Sets/gets the length of the region of interest. (Deprecated)")]
		public int RegionOfInterestLength
		{
			get{ return regionOfInterestLength; }
			set{ regionOfInterestLength = value; Refresh();}
		}

		[Description("Gets/sets the sequencing primer")]
		public SequencingPrimer SequencingPrimer
		{
			get{ return sequencingPrimer; }
			set{ sequencingPrimer = value; Refresh();}
		}

		public event EventHandler SelectionChanged = null;
		public event EventHandler ForwardPrimerChanged = null;
		public event EventHandler ReversePrimerChanged = null;
		public event EventHandler SequencingPrimerChanged = null;
		public event EventHandler VisibleRegionChanged = null;
		public event RightMouseButtonUpOnPrimer RightMouseButtonUp = null;
		public event PolymorphismClickDelegate PolymorphismClick = null;
		public event PrimerClickDelegate PrimerClick = null;
		public event EventHandler ForwardPCRPrimerRegionChanged = null;
		public event EventHandler ReversePCRPrimerRegionChanged = null;

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
		{
			// Delete is always consumed, even when nothing has focus, so it never reaches the base
			// handling.
			if(keyData == Keys.Delete)
			{
				switch(focusedControl)
				{
					case MouseTarget.ForwardPCRPrimer:
						ForwardPCRPrimer = null;
						if(ForwardPrimerChanged != null)
							ForwardPrimerChanged(this, System.EventArgs.Empty);
						break;
					case MouseTarget.ReversePCRPrimer:
						ReversePCRPrimer = null;
						if(ReversePrimerChanged != null)
							ReversePrimerChanged(this, System.EventArgs.Empty);
						break;
					case MouseTarget.SequencingPrimer:
						SequencingPrimer = null;
						if(SequencingPrimerChanged != null)
							SequencingPrimerChanged(this, System.EventArgs.Empty);
						break;
					case MouseTarget.ForwardPCRArea:
						ForwardPCRPrimerRegion = null;
						if(ForwardPCRPrimerRegionChanged!=null)
							ForwardPCRPrimerRegionChanged(this, System.EventArgs.Empty);
						break;
					case MouseTarget.ReversePCRArea:
						ReversePCRPrimerRegion = null;
						if(ReversePCRPrimerRegionChanged!=null)
							ReversePCRPrimerRegionChanged(this, System.EventArgs.Empty);
						break;
				}
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnClick(EventArgs e)
		{
			// A click in the left bar (the inset columns) toggles display of the primer whose row
			// was hit.
			if(mouseDownLocation.X < this.stringWidth*SEQUENCE_INSET)
			{
				if(mouseDownLocation.Y >= this.FORWARD_PRIMER_LOCATION.Y &&
					mouseDownLocation.Y <= this.FORWARD_PRIMER_LOCATION.Y+this.FORWARD_PRIMER_SIZE.Height)
				{
					showForwardPrimer = !showForwardPrimer;
					this.Refresh();
				}
				else if(mouseDownLocation.Y >= this.REVERSE_PRIMER_LOCATION.Y &&
					mouseDownLocation.Y <= this.REVERSE_PRIMER_LOCATION.Y+this.REVERSE_PRIMER_SIZE.Height)
				{
					showReversePrimer = !showReversePrimer;
					this.Refresh();
				}
				else if(mouseDownLocation.Y >= this.SEQUENCING_PRIMER_LOCATION.Y &&
					mouseDownLocation.Y <= this.SEQUENCING_PRIMER_LOCATION.Y+this.SEQUENCING_PRIMER_SIZE.Height)
				{
					showSequencingPrimer = !showSequencingPrimer;
					this.Refresh();
				}
			}
			base.OnClick (e);
		}

		protected override void OnKeyUp(KeyEventArgs args)
		{
			if(args.KeyData == Keys.Escape)
			{
				selectionEnd = -1;
				selectionStart = -1;
				this.Refresh();
			}
			else if(args.KeyData == Keys.Left)
			{
				selectionStart = Math.Max(selectionStart-1, -1);
				if(selectionStart == -1)
					selectionEnd = -1;
				else
					selectionEnd = selectionStart+1;
			}
			else if(args.KeyData == (Keys.Left|Keys.Shift))
			{
			}
			else if(args.KeyData == Keys.Right)
			{
				selectionStart = Math.Min(selectionStart+1, this.TemplateSequence.Length);
				if(selectionStart < this.TemplateSequence.Length)
					selectionEnd = selectionStart+1;
				else
					selectionEnd = -1;
			}
			else if(args.KeyData == (Keys.Right | Keys.Shift))
			{
				selectionEnd = Math.Min(selectionEnd+1, this.TemplateSequence.Length);
			}
			
			base.OnKeyUp (args);
		}

		private void PrimerView_MouseLeave(object o, EventArgs args)
		{
			try
			{
				Cursor = Cursors.Default;
				mouseDownLocation.X = -1;
				mouseDownLocation.Y = -1;
				this.Refresh();
			}
			catch {}
		}

		private void PrimerView_MouseUp(object  o, MouseEventArgs args)
		{
			try
			{
				if(focusedControl == MouseTarget.ForwardPCRPrimer && args.Button.Equals(MouseButtons.Left))
				{
					// Same point as mouse-down, with no edit, counts as a click. Anything else
					// counts as a change. Y is compared after adjusting for the scroll offset, as
					// it was stored at mouse-down.
					if(!editedPrimer && mouseDownLocation.X == args.X && mouseDownLocation.Y == args.Y-base.AutoScrollPosition.Y)
					{ if(PrimerClick != null)PrimerClick(MouseTarget.ForwardPCRPrimer, System.EventArgs.Empty); }
					else if(ForwardPrimerChanged != null)
						ForwardPrimerChanged(this, System.EventArgs.Empty);
					editedPrimer = false;
				}
				else if(focusedControl == MouseTarget.ReversePCRPrimer && args.Button.Equals(MouseButtons.Left))
				{
					if(!editedPrimer && mouseDownLocation.X == args.X && mouseDownLocation.Y == args.Y-base.AutoScrollPosition.Y)
					{ if(PrimerClick!=null)PrimerClick(MouseTarget.ReversePCRPrimer, System.EventArgs.Empty); }
					else if(ReversePrimerChanged != null)
						ReversePrimerChanged(this, System.EventArgs.Empty);
					editedPrimer = false;
				}
				else if(focusedControl == MouseTarget.SequencingPrimer && args.Button.Equals(MouseButtons.Left))
				{
					if(!editedPrimer && mouseDownLocation.X == args.X && mouseDownLocation.Y == args.Y-base.AutoScrollPosition.Y)
					{ if(PrimerClick!=null)PrimerClick(MouseTarget.SequencingPrimer, System.EventArgs.Empty); }
					else if(SequencingPrimerChanged != null)
						SequencingPrimerChanged(this, System.EventArgs.Empty);
					editedPrimer = false;
				}
				else if(this.mouseTarget == MouseTarget.ForwardPCRArea
					|| this.mouseTarget == MouseTarget.ForwardPCRAreaLeft
					|| this.mouseTarget == MouseTarget.ForwardPCRAreaRight)
				{
					// The region event is raised only when the drag actually changed start or
					// length compared with originalRegion.
					if((originalRegion.Start != ForwardPCRPrimerRegion.Start || originalRegion.Length != ForwardPCRPrimerRegion.Length) && this.ForwardPCRPrimerRegionChanged!=null)
						ForwardPCRPrimerRegionChanged(this, System.EventArgs.Empty);
				}
				else if(this.mouseTarget == MouseTarget.ReversePCRArea
					|| this.mouseTarget == MouseTarget.ReversePCRAreaLeft
					|| this.mouseTarget == MouseTarget.ReversePCRAreaRight)
				{
					if((originalRegion.Start != ReversePCRPrimerRegion.Start || originalRegion.Length != ReversePCRPrimerRegion.Length) && this.ReversePCRPrimerRegionChanged!=null)
						ReversePCRPrimerRegionChanged(this, System.EventArgs.Empty);
				}
				else if(args.Button.Equals(MouseButtons.Left))
				{
					// A left click outside primers and regions removes focus from any primer.
					focusedControl = MouseTarget.None;
					if(polymorhicPositions != null)
						foreach(PolymorphicPosition polymorph in polymorhicPositions)
						{
							// A polymorphism counts as clicked only if the mouse went down inside
							// its horizontal span and came up at the same point.
							if(mouseDownLocation.X >= polymorph.X && mouseDownLocation.X <= polymorph.X+polymorph.Width && mouseDownLocation.X == args.X)
							{
								if(mouseDownLocation.Y == args.Y-base.AutoScrollPosition.Y)
								{
									if(PolymorphismClick != null)
										PolymorphismClick(polymorph.Polymorphism, System.EventArgs.Empty);
								}
							}
						}
					if(SelectionChanged!=null)
						SelectionChanged(this, System.EventArgs.Empty);
					Refresh();
				}
				// Any mouse-up ends the current drag target.
				mouseTarget = MouseTarget.None;
			}
			catch {}
		}

		private void hScrollBar_ValueChanged(object sender, EventArgs args)
		{
			try
			{
				this.Focus();
				Refresh();
				if(this.VisibleRegionChanged != null)
					VisibleRegionChanged(this, args);
			}
			catch {}
		}

		private void PrimerView_MouseWheel(object o, System.Windows.Forms.MouseEventArgs args)
		{
			try
			{
				this.Focus();
				// A wheel notch of 120 moves one character. The result is clamped between 0 and
				// the last page start.
				int newPos = hScrollBar.Value-args.Delta/120;
				hScrollBar.Value = Math.Min(Math.Max(newPos, 0), Math.Max(hScrollBar.Maximum-VISIBLE_CHARS+1, 0));
			}
			catch {}
		}

		private void hScrollBar_MouseWheel(object sender, MouseEventArgs e)
		{
			try
			{
				this.Focus();
				this.Refresh();
			}
			catch {}
		}
		#endregion Events

		#region Warning calculation

		private bool isAcceptedPriming(int start, int end)
		{
			int firstPartner, lastPartner;
			Subsequence ss = template.SubsequenceAtPosition(start, 
				SequenceOutputNotation.SequencePosition, IncludeAdjacent.Before, out firstPartner);
			Subsequence es = template.SubsequenceAtPosition(end, 
				SequenceOutputNotation.SequencePosition, IncludeAdjacent.Before, out lastPartner);

			// Should be NO NON_SNP between start and end
			for(int n = firstPartner-1; n < lastPartner; n++)
			{
				// The loop starts at firstPartner-1, so the subsequence holding the start position
				// is included.
				Subsequence p = (Subsequence)template.Subsequences[n];
				// Check for non SNP polymorphisms
				if((p is Polymorphism) && !(p is SNP))
					return false;
			}
			return true;
		}

		// Gets the closes target position counted from the left or right side.
		private int GetTargetPosition(bool reverse)
		{
			// With no target region, the first non-complementary subsequence is used. If there is
			// none, the result is 0.
			int targetPosition = 0;
			if(TargetRegion != null && TargetRegion.Length > 0)
			{
				if(reverse)
					targetPosition = TargetRegion.End;
				else
					targetPosition = TargetRegion.Start;
			}
			else
			{
				foreach(Subsequence ss in Template.Subsequences)
				{
					if (ss.Type != SubsequenceType.Complementary)
					{
						if (reverse)
							targetPosition = ss.Position + ss.Length;
						else
							targetPosition = ss.Position;
						break;
					}
				}
			}
			return targetPosition;
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing );
		}

		public void Copy()
		{
			// Passing true keeps the text on the clipboard after the application exits.
			Clipboard.SetDataObject(this.SelectedText, true);
		}

		public void SelectAll()
		{
			// Nothing is selected and no event is raised when the template representation is
			// empty.
			if(this.Template.Representation.Length > 0)
			{
				this.Select(0, this.TemplateSequence.Length);
				if(this.SelectionChanged != null)
					this.SelectionChanged(this, EventArgs.Empty);
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.hScrollBar = new System.Windows.Forms.HScrollBar();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// hScrollBar
			// 
			this.hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.hScrollBar.LargeChange = 1;
			this.hScrollBar.Location = new System.Drawing.Point(40, 103);
			this.hScrollBar.Maximum = 0;
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new System.Drawing.Size(256, 17);
			this.hScrollBar.TabIndex = 0;
			this.hScrollBar.ValueChanged += new System.EventHandler(this.hScrollBar_ValueChanged);
			this.hScrollBar.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.hScrollBar_MouseWheel);
			// 
			// PrimerViewControl
			// 
			this.Controls.Add(this.hScrollBar);
			this.Name = "PrimerViewControl";
			this.Size = new System.Drawing.Size(296, 120);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PrimerView_MouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PrimerView_MouseMove);
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.PrimerView_MouseWheel);
			this.MouseLeave += new System.EventHandler(this.PrimerView_MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PrimerView_MouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		#region Drawing

		#region Drawing Constants

		const int SEQUENCE_INSET = 7;
		
		PointF FORWARD_PRIMER_LOCATION = new PointF();
		SizeF FORWARD_PRIMER_SIZE = new SizeF();
		PointF TEMPLATE_LOCATION = new PointF();
		SizeF TEMPLATE_SIZE = new SizeF();
		SizeF REVERSE_TEMPLATE_SIZE = new SizeF();
		PointF REVERSE_TEMPLATE_LOCATION = new PointF();
		SizeF REVERSE_PRIMER_SIZE = new SizeF();
		PointF SEQUENCING_PRIMER_LOCATION = new PointF();
		SizeF SEQUENCING_PRIMER_SIZE = new SizeF();
		PointF FORWARD_PCR_AREA_LOCATION = new PointF();
		SizeF FORWARD_PCR_AREA_SIZE = new SizeF();
		PointF REVERSE_PCR_AREA_LOCATION = new PointF();
		SizeF REVERSE_PCR_AREA_SIZE = new SizeF();
		PointF REVERSE_PRIMER_LOCATION = new PointF();

		#endregion Drawing Constants

		#region Instance Variables
		#region MeltingTemperature
		MeltingTemperatureAnalysis meltingTemperatureAnalysis;
		private IContainer components;
		#endregion MeltingTemperature

		Template template;

		// Mouse interaction
		bool editedPrimer = false;
		bool locked = false;

		// Primers and template
		Region forwardPCRPrimerRegion = null;
		Region reversePCRPrimerRegion = null;

		Region originalRegion = null;
		Region targetRegion = null;

		private bool showForwardPrimer = false, showReversePrimer = false, showSequencingPrimer = false;

		PrimerRegionState primerRegionState = PrimerRegionState.Both;

		// Images
		Image warningImage = null;
		Image spImage = null, fwdImage = null, revImage=null;
		Image biotinImage = null;
		PrimerType biotinylatedPrimer = PrimerType.Reverse;
		
		string templateSequence;
		string complTemplSequence;
		
		PCRPrimer forwardPCRPrimer;
		PCRPrimer reversePCRPrimer;
		SequencingPrimer sequencingPrimer;

		PointF mouseDownLocation = new PointF();

		private float stringWidth;
		private int sequenceOffset = 0, selectionStart = -1, selectionEnd = -1;
		private int VISIBLE_CHARS;
		private float GRAPH_HEIGHT;
		private float RULER_HEIGHT;

		// Thermochem
		bool showFreeEnergy;
		ArrayList deltaGRects;
		
		bool showMeltingTemperature;
		int meltingTemperaturePrimerLength = 20;
		ArrayList tmRects;
		MeltingTemperatureMethod meltingTemperatureMethod = MeltingTemperatureMethod.Wallace;
		
		int regionOfInterestStart;
		int regionOfInterestLength;
		ArrayList polymorhicPositions;
		ArrayList warnings;
		MouseTarget focusedControl;
		MouseTarget mouseTarget;
		float mouseDownOffsetX;

		// Brushes, pens & fonts
		SolidBrush highlightBackgroundColor;
		Pen freeEnergyGraphColor;
		SolidBrush rulerColor;
		SolidBrush sequenceColor;
		SolidBrush ampliconColor;
		SolidBrush polymorphismColor;
		#endregion Instance Variables

		#region CalcMelting

		ArrayList deltaG;
		ArrayList meltingTemperatures;
		double minTm, maxTm, minDG, maxDG;
		#endregion
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.HScrollBar hScrollBar;
	#endregion Drawing
		private string doh;
		private System.Windows.Forms.Timer dohTimer;
		private System.Windows.Forms.Timer dohdohTimer;
		private int dohPos;

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Each key restarts a 500 ms timer. If it fires, the typed buffer is cleared, so
				// only quickly typed keys build up.
				if(dohTimer != null)
				{
					dohTimer.Stop();
					dohTimer.Dispose();
				}
				doh += e.KeyCode.ToString();
				dohTimer = new Timer();
				dohTimer.Interval = 500;
				dohTimer.Tick += new EventHandler(dohTimer_Tick);
				// When the buffer matches this word, it is cleared and the animation starts.
				if(doh.Equals("PRADA"))
				{
					doh = string.Empty;
					StartPrada();
				}
				dohTimer.Start();
			}
			catch{}
			base.OnKeyDown (e);
		}

		private void StartPrada()
		{
			try
			{
				hScrollBar.Value = 0;
				dohPos = 0;
				// The buffer timer is disposed here so it cannot clear state during the animation.
				dohTimer.Dispose();
				if(dohdohTimer != null)
				{
					dohdohTimer.Stop();
					dohdohTimer.Dispose();
				}
				dohdohTimer = new Timer();
				// Each 150 ms tick runs one animation step.
				dohdohTimer.Interval = 150;
				dohdohTimer.Tick += new EventHandler(dohdohTimer_Tick);
				dohdohTimer.Start();
			}
			catch
			{
				// If the animation cannot start, the Template setter reloads the template and
				// rebuilds all derived data.
				Template = template;
				Refresh();				
			}
		}

		private void DoDohStep()
		{
			// Only the visible columns are changed, clamped to the sequence length.
			int a = Math.Max(hScrollBar.Value-1, 0);
			int b = Math.Min(templateSequence.Length, hScrollBar.Value+VISIBLE_CHARS);
			Random rand = new Random((int)DateTime.Now.Ticks);
			int n;
			for(n = a; n < b; n++)
			{
				if(n < deltaG.Count)
				{
					if(dohPos > VISIBLE_CHARS)
						deltaG[n] = (double)deltaG[n] + maxDG/20*(rand.NextDouble()-1);
					else if(n < deltaG.Count-1 && n< VISIBLE_CHARS-1)
						deltaG[n] = deltaG[n+1];
					else if(deltaG.Count > 0)
						deltaG[n] = deltaG[n-VISIBLE_CHARS+1];
				}
				if(n < meltingTemperatures.Count)
				{
					if(dohPos > VISIBLE_CHARS)
						meltingTemperatures[n] = (double)meltingTemperatures[n] - minTm/100*(rand.NextDouble()-1);
					else
						meltingTemperatures[n] = (double)meltingTemperatures[n] + minTm/100*(rand.NextDouble()-1);
				}
			}
			// After step 100, the selection blinks, on for two steps and off for two.
			if(dohPos > 100)
			{
				if(dohPos%4 < 2)
				{
					selectionStart = 0;
					selectionEnd = b;
				}
				else
				{
					selectionStart = -1;
					selectionEnd = -1;
				}
			}
			// The text is padded on both sides and shifted one character per step, which scrolls
			// it across the complementary row.
			string padding = new string(' ', a+b+1);
			padding = padding +" JOHN DOE - JANE ROE - MAX MUSTER - ERIKA MUSTER - ALEX SAMPLE - SAM EXAMPLE"+padding;
			padding = padding.Substring(Math.Min(dohPos, padding.Length));
			complTemplSequence = padding;
			this.Refresh();
			// At step 180 the timer stops, and reassigning Template restores the sequences and
			// profiles the animation overwrote.
			if(dohPos == 180)
			{
				dohdohTimer.Stop();
				dohdohTimer.Dispose();
				Template = template;
			}
			dohPos++;
		}

		private void dohTimer_Tick(object sender, EventArgs e)
		{
			// The buffer timer fires only once. It is disposed here and the typed buffer is
			// cleared.
			dohTimer.Dispose();
			doh = string.Empty;
		}

		private void dohdohTimer_Tick(object sender, EventArgs e)
		{
			this.DoDohStep();
		}
    }
}
