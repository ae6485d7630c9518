/*
 * Draws a DNA template with its complementary strand, a position ruler, the forward and reverse
 * PCR primers, a sequencing primer, the two PCR regions and optional free-energy and Tm graphs,
 * and lets the user select bases and drag primers and regions with the mouse. Setting Template
 * turns it into strings, computes both graph profiles and then sizes the horizontal scroll bar in
 * OnResize. CalcLayout places every row from the font height, and OnPaint, HitTest and the mouse
 * handlers all read these shared layout fields. XOf, IndexAt and Boundary convert between pixels
 * and base positions using hScrollBar.Value. A press records what is under the mouse, a move drags
 * it through DragTo, and the release raises either a click event or a changed event.
 */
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
		/// <summary>
		/// Raised from PrimerView_MouseDown with the main target under the mouse and its primer;
		/// the primer is null for regions, the sequence rows and empty space.
		/// </summary>
		public delegate void RightMouseButtonUpOnPrimer(MouseTarget t, Primer p);

		public PrimerViewControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Measured once here; OnResize and CalcLayout fall back to measuring again while this
			// is still 0.
			stringWidth = MeasureCharacterWidth();
			// OnPaint draws every pixel from one off-screen bitmap.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// These brushes and the pen are created once and reused on every paint.
			highlightBackgroundColor = new SolidBrush(Color.FromArgb(49,106,197));
			freeEnergyGraphColor = new Pen(Color.Blue);
			rulerColor = new SolidBrush(Color.Gray);
			sequenceColor = new SolidBrush(Color.Black);
			ampliconColor = new SolidBrush(Color.FromArgb(240,238,225));
			polymorphismColor = new SolidBrush(Color.Red);
			deltaG = new ArrayList();
			meltingTemperatures = new ArrayList();
			deltaGRects = new ArrayList();
			tmRects = new ArrayList();
			polymorphicPositions = new ArrayList();
			warnings = new ArrayList();
		}

		#region CalcValues

		/// <summary>
		/// Slides a window of 5 bases over the template and stores one rounded free energy per
		/// window start, so a template of length L gives L-4 values. A window whose calculation
		/// throws counts as 0. The values are then shifted so that the largest one becomes 0 and
		/// all the others are negative. For example, -3, -7 and -5 become 0, -4 and -2. minDG and
		/// maxDG keep the unshifted range for DrawGraph and ToolTipText.
		/// </summary>
		private void CalcDeltaValues()
		{
			// The list is replaced before the empty check, so an empty template clears the old
			// graph.
			deltaG = new ArrayList();
			string s = TemplateSequence;
			int primerLength = 5;
			if(s == null || s.Length == 0)
				return;

			// A template shorter than the window adds no values, and the two bounds then stay at
			// these extremes.
			minDG = double.MaxValue;
			maxDG = double.MinValue;
			for(int n=0; n <= s.Length-primerLength; n++)
			{
				string seq = s.Substring(n, primerLength);
				double d;

				try
				{
					// The call takes 25 as its second argument; the result is rounded to a whole
					// number.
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
			
			// The shift by maxDG is undone in ToolTipText, which adds maxDG back before showing a
			// value.
			for(int n = 0; n < deltaG.Count; n++)
				deltaG[n] = (double)deltaG[n]-maxDG;
		}

		/// <summary>
		/// Builds a PCR primer from the bases and reads the melting temperature that the analysis
		/// writes into it. Any exception, for example from bases the primer cannot be built from,
		/// gives 0.
		/// </summary>
		private double CalcMeltingTemperatures(string sequence)
		{
			double result;
			try
			{
				PCRPrimer primer = new PCRPrimer(sequence);
				// The analysis method is set from this control's MeltingTemperatureMethod before
				// every analysis, so a change to that property applies to the next recomputation.
				MeltingTemperatureAnalysis.MeltingTemperatureMethod = MeltingTemperatureMethod;
				MeltingTemperatureAnalysis.Analyze(primer);
				result = primer.MeltingTemperature;
			}
			catch
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Computes one Tm per window start. The window is meltingTemperaturePrimerLength bases
		/// long (default 20), or the length of the focused PCR primer when it has bases, so the
		/// profile matches the primer being edited. All values are shifted so the lowest becomes 0.
		/// For example, 58, 62 and 60 become 0, 4 and 2. minTm and maxTm keep the unshifted range.
		/// </summary>
		private void CalcMeltingTemperatures()
		{
			meltingTemperatures = new ArrayList();
			string s = TemplateSequence;
			int primerLength = meltingTemperaturePrimerLength;
			if(s == null || s.Length == 0)
				return;
			minTm = double.MaxValue;
			maxTm = double.MinValue;
			// focusedControl is set by PrimerView_MouseDown, which calls this method again
			// whenever the focus changes while the graph is shown.
			if(this.focusedControl == MouseTarget.ForwardPCRPrimer && ForwardPCRPrimer!=null && ForwardPCRPrimer.Length > 0)
				primerLength = ForwardPCRPrimer.Length;
			else if(focusedControl == MouseTarget.ReversePCRPrimer && ReversePCRPrimer!=null && ReversePCRPrimer.Length > 0)
				primerLength = ReversePCRPrimer.Length;

			// For a template of length L and a window w there are L-w+1 values; a template shorter
			// than the window gives none.
			for(int n=0; n <= s.Length-primerLength; n++)
			{
				string seq = s.Substring(n, primerLength);
				double d = CalcMeltingTemperatures(seq);
				meltingTemperatures.Add(d);
				if(d > maxTm) maxTm = d;
				if(d < minTm) minTm = d;
			}

			for(int n = 0; n < meltingTemperatures.Count; n++)
				meltingTemperatures[n] = (double)meltingTemperatures[n]-minTm;
		}

		#endregion CalcValues

		/// <summary>
		/// Left empty so the background is not erased before OnPaint covers the whole control with
		/// its bitmap, which would flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs args)
		{
		}

		#region Events, Setters and Getters

		/// <summary>
		/// Recomputes how many bases fit and fits the scroll bar to the template length. It also
		/// runs from the Font setter and the Template setter, not only on real resizes.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			float p = stringWidth;
			// The fallback width is the padded string width minus 4 pixels, so it can differ
			// slightly from MeasureCharacterWidth.
			if(stringWidth == 0)
				p = (float)Math.Ceiling(this.CreateGraphics().MeasureString("G", this.Font).Width)-4; // HACK!

			// Below five character widths the method returns early, so VISIBLE_CHARS and the
			// scroll bar keep their previous settings and base.OnResize is not called.
			if(Width < 5*p) return;

			// Width over character width gives the column count, less the left bar. For example, a
			// width of 300 with 8-pixel characters gives 300/8-7+1 = 31.5, which is cut to 31.
			VISIBLE_CHARS = (int)(Width / p - SEQUENCE_INSET+1);
			base.OnResize (e);
			// The scroll bar starts just right of the left bar, which is six character widths
			// wide.
			hScrollBar.Left = 6*(int)p+1;
			// When the content is taller than the control, a vertical scroll bar takes the right
			// edge, so the horizontal one is shortened by its own height to leave room.
			if(Height < AutoScrollMinSize.Height)
				hScrollBar.Width = Width - hScrollBar.Left-hScrollBar.Height;
			else
				hScrollBar.Width = Width - hScrollBar.Left;
			hScrollBar.Top = Height - hScrollBar.Height;

			int v = 0;
			if(TemplateSequence != null) v = TemplateSequence.Length+2;

			if(v >= 0)
				hScrollBar.Maximum = v;
			else
				hScrollBar.Maximum = 0;
			hScrollBar.Minimum = 0;
			hScrollBar.SmallChange = 1;
			// With LargeChange equal to the visible count, the highest value the user can scroll
			// to is Maximum-VISIBLE_CHARS+1, so the last bases can reach the right edge.
			hScrollBar.LargeChange = VISIBLE_CHARS;
			// The bar is only shown when the template (plus 2) needs at least a full screen of
			// columns.
			if(v>=VISIBLE_CHARS)
				hScrollBar.Visible = true;
			else
				hScrollBar.Visible = false;
			
			// Listeners are told after the repaint, so a VisibleRegion read from the handler
			// matches what is drawn.
			this.Refresh();
			if(VisibleRegionChanged!=null)
				VisibleRegionChanged(this, System.EventArgs.Empty);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			// The character width is measured again for the new font (zoom in and out), before
			// OnResize uses it.
			stringWidth = MeasureCharacterWidth();
			base.OnFontChanged(e);
		}

		[Description("Hide or show the PCR regions")]
		public PrimerRegionState PrimerRegionState
		{
			get{return primerRegionState;}
			set{primerRegionState = value; Refresh();}
		}

		/// <summary>
		/// Scrolls so that the given base sits in the middle of the view; positions in the first
		/// half screen give 0, and positions at or beyond the template length are ignored.
		/// </summary>
		public void CenterPosition(int position)
		{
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
				// The first visible base is hScrollBar.Value-1, the one XOf places at the edge of
				// the left bar, so at Value 0 the start is -1.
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
				// The target is shaded behind both template rows in OnPaint.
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
				// Setting base.Font runs OnFontChanged first, so stringWidth is already measured
				// for the new font when OnResize recomputes the visible columns.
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

		/// <summary>
		/// Sets the selection from start for length bases, clamped to the template end. When a
		/// reversed selection (start after end) is set again to the same bases, its orientation is
		/// kept. For example, with selectionStart 10 and selectionEnd 4, Select(4, 6) gives 4+6 =
		/// 10, matching the start, so the fields stay 10 and 4. Select(-1,-1) leaves both fields
		/// negative, which OnPaint and SelectedText treat as no selection.
		/// </summary>
		public void Select(int start, int length)
		{
			// Handle the case when selectionEnd and selectionStart are switched
			if(start+length == selectionStart && selectionStart > selectionEnd)
			{

				selectionStart = start+length;
				selectionEnd = start;
				// The start of a reversed selection is its exclusive end, so it is the one clamped
				// here.
				if(selectionStart > TemplateSequence.Length) selectionStart = TemplateSequence.Length;
				Refresh();
				return;
			}
			selectionStart = start;
			selectionEnd = start+length;
			if(selectionEnd > TemplateSequence.Length) selectionEnd = TemplateSequence.Length;
			Refresh();
		}

		[Description("Get/sets the start position of the selection")]
		public int SelectionStart
		{
			get
			{
				// The getter hides orientation: it always returns the smaller of the two fields,
				// while the setter writes the raw start.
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
				// The length is the distance between the two fields in either direction, so a
				// reversed selection from 10 to 4 has length 6.
				if(selectionStart < selectionEnd)
					return selectionEnd-selectionStart;
				return selectionStart-selectionEnd;
			}
			set
			{
				// The end is measured from the raw start, so setting a length on a reversed
				// selection makes it forward.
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
				// selectionEnd below 0 means no selection.
				if(selectionEnd < 0) return "";
				string result;
				// For a reversed selection the text runs from the end field to the start field. If
				// Substring throws because the range runs past the template, the text up to the
				// template end is used instead.
				if(selectionEnd < selectionStart)
				{
					try
					{
						result = TemplateSequence.Substring(selectionEnd, selectionStart-selectionEnd);
					}
					catch
					{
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
				// The graph counts as hidden for templates under 21 bases whatever the flag says,
				// which also keeps CalcLayout from reserving room for it.
				if(TemplateSequence == null || TemplateSequence.Length < 21)
					return false;
				return showMeltingTemperature;
			}
			set
			{
				// The profile is only recomputed when the graph is switched on, so a hidden graph
				// costs nothing.
				if(showMeltingTemperature != value)
				{
					showMeltingTemperature = value;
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
				// Changing the length recomputes the profile even while the graph is hidden, so it
				// is ready when shown.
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
				// Clears the selection before the sequence strings change, so it never points into
				// the old template.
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
				// Both profiles read templateSequence, so they must run after it is set above, and
				// OnResize must run after them to fit the scroll bar to the new length.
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
				// Never returns null, so callers can read Length without a check.
				if(templateSequence == null) return "";
				return templateSequence;
			}
		}

		[Description("Gets/sets the forward PCR region.")]
		public Region ForwardPCRPrimerRegion
		{
			get
			{
				// An unset region reads as an empty region at 0, while the code in this file uses
				// the field, which can be null.
				if(forwardPCRPrimerRegion != null)
					return forwardPCRPrimerRegion;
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
				// Only a real change recomputes the profile, since each recomputation analyses
				// every window of the template.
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

		/// <summary>
		/// SelectionChanged is raised on a plain left click and by SelectAll, not by the keyboard
		/// moves in OnKeyUp or while dragging.
		/// </summary>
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
			// Delete removes whatever the last left press focused and raises that item's changed
			// event. The region setters store null, which the region getters then report as an
			// empty region.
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
				// Delete is consumed even when nothing is focused, so it never reaches the base
				// key handling.
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnClick(EventArgs e)
		{
			// mouseDownLocation holds the press in content coordinates; a click in the left bar
			// toggles whether the bases of that primer row are written on its arrow.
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
			// Escape clears the selection; Left and Right move a one-base selection, and
			// Shift+Right grows its end by one base.
			if(args.KeyData == Keys.Escape)
			{
				selectionEnd = -1;
				selectionStart = -1;
				this.Refresh();
			}
			else if(args.KeyData == Keys.Left)
			{
				// Stepping left past base 0 gives -1 and clears the selection. With no selection,
				// Right moves the start from -1 to 0 and selects base 0.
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
				// Stepping right past the last base leaves the start at the template length and
				// sets the end to -1, so nothing is drawn as selected.
				selectionStart = Math.Min(selectionStart+1, this.TemplateSequence.Length);
				if(selectionStart < this.TemplateSequence.Length)
					selectionEnd = selectionStart+1;
				else
					selectionEnd = -1;
			}
			else if(args.KeyData == (Keys.Right | Keys.Shift))
			{
				// The end is clamped to the template length; Shift+Left is ignored.
				selectionEnd = Math.Min(selectionEnd+1, this.TemplateSequence.Length);
			}
			
			base.OnKeyUp (args);
		}

		private void PrimerView_MouseLeave(object o, EventArgs args)
		{
			try
			{
				// The press location is set to -1 so a later release cannot match it as a click at
				// the same point.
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
				// A release on a focused primer is a click when the primer was not edited and the
				// mouse did not move between press and release; otherwise the primer's changed
				// event is raised. The Y value is converted to content coordinates the same way
				// PrimerView_MouseDown stored it.
				if(focusedControl == MouseTarget.ForwardPCRPrimer && args.Button.Equals(MouseButtons.Left))
				{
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
					// A region raises its changed event only if its start or length now differs
					// from the copy taken at the press. An unset region compares as the empty
					// region at 0.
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
					// A left release anywhere else drops the focus, reports a click on any
					// polymorphism that was pressed and released at the same point, and then
					// always raises SelectionChanged.
					focusedControl = MouseTarget.None;
					if(polymorphicPositions != null)
						foreach(PolymorphicPosition polymorph in polymorphicPositions)
						{
							// polymorphicPositions is rebuilt by each paint with the on-screen x
							// and width of each polymorphism, so the test uses the layout that was
							// last drawn.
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
				mouseTarget = MouseTarget.None;
			}
			catch {}
		}

		private void PrimerView_MouseDown(object o, MouseEventArgs args)
		{
			try
			{
				// Takes the keyboard focus so that Delete, the arrow keys and Escape reach this
				// control. The layout is recomputed before hit testing so the row positions match
				// the current font and primers.
				this.Focus();
				CalcLayout();
				// Y is kept in content coordinates, as PrimerView_MouseUp compares it.
				mouseDownLocation = new PointF(args.X, args.Y-base.AutoScrollPosition.Y);
				mouseTarget = HitTest(mouseDownLocation.X, mouseDownLocation.Y);
				editedPrimer = false;
				// A right press reports the target and clears mouseTarget, so no drag or release
				// handling follows.
				if(args.Button == MouseButtons.Right)
				{
					// The handler picks the context menu before it opens on the button release.
					if(RightMouseButtonUp != null)
						RightMouseButtonUp(MainTarget(mouseTarget), PrimerOf(mouseTarget));
					mouseTarget = MouseTarget.None;
					return;
				}
				if(args.Button != MouseButtons.Left)
					return;

				// A press on a primer or region focuses it as a whole, whichever part of it was
				// hit; a press elsewhere sets the focus to None.
				MouseTarget focus = MainTarget(mouseTarget);
				if(focus != focusedControl)
				{
					focusedControl = focus;
					// The Tm profile follows the length of a focused PCR primer.
					if(showMeltingTemperature)
						CalcMeltingTemperatures();
				}
				// The offset is the distance from the left edge of the primer or region to the
				// press, so a body drag keeps the same grip. For example, pressing 20 pixels into
				// a primer keeps its left edge 20 pixels left of the mouse.
				Primer p = PrimerOf(mouseTarget);
				Region r = RegionOf(mouseTarget);
				if(p != null)
					mouseDownOffsetX = args.X-XOf(p.GlobalPrimingPosition);
				else if(r != null)
				{
					originalRegion = new Region(r.Start, r.Length);
					mouseDownOffsetX = args.X-XOf(r.Start);
				}
				else if(mouseTarget == MouseTarget.Sequence || mouseTarget == MouseTarget.ComplementarySequence)
				{
					// A press on either template row selects the single base under the mouse; for
					// example, IndexAt giving 12 selects bases 12 to 13.
					int n = IndexAt(args.X);
					if(n >= 0 && n < TemplateSequence.Length)
					{
						selectionStart = n;
						selectionEnd = n+1;
					}
				}
				Refresh();
			}
			catch {}
		}

		private void PrimerView_MouseMove(object o, MouseEventArgs args)
		{
			try
			{
				// The layout is refreshed before use, since the primers and font can change
				// between events.
				CalcLayout();
				if(args.Button == MouseButtons.Left)
				{
					DragTo(args.X);
					return;
				}
				// Without a button the cursor and the tooltip tell what is under the mouse.
				float y = args.Y-base.AutoScrollPosition.Y;
				MouseTarget t = HitTest(args.X, y);
				// t differs from its main target only for a left or right end, or for targets
				// whose main target is None, which the second check excludes, so the sizing cursor
				// shows only over the ends of an unlocked primer or region.
				if(t != MainTarget(t) && MainTarget(t) != MouseTarget.None && !locked)
					Cursor = Cursors.SizeWE;
				else if(PrimerOf(t) != null || RegionOf(t) != null)
					Cursor = Cursors.Hand;
				else
					Cursor = Cursors.Default;
				// The tooltip is only set when its text changes, not on every move.
				string tip = ToolTipText(args.X, y);
				if(toolTip1.GetToolTip(this) != tip)
					toolTip1.SetToolTip(this, tip);
			}
			catch {}
		}

		/// <summary>
		/// Extends the selection, or, unless locked, moves the primer or region under the mouse
		/// (its body) or one of its ends. A primer is rebuilt from the template at its new place;
		/// the template refuses primers over InDels, and the primer then stays where it was.
		/// </summary>
		private void DragTo(float x)
		{
			if(mouseTarget == MouseTarget.Sequence || mouseTarget == MouseTarget.ComplementarySequence)
			{
				// The index is clamped to the template, so dragging past either edge selects up to
				// the first or last base.
				int n = Math.Max(0, Math.Min(IndexAt(x), TemplateSequence.Length-1));
				// The clicked base stays selected whichever way the mouse goes; a reversed
				// selection keeps its start after its end.
				int anchor = (selectionEnd < selectionStart) ? selectionStart-1 : selectionStart;
				// A forward selection stores start anchor and end n+1; a reversed one stores start
				// anchor+1 and end n. For example, after pressing base 10 and dragging to 14 the
				// fields are 10 and 15; dragging back to 7 gives 11 and 7, which SelectionStart
				// and SelectionLength read as 7 and 4.
				selectionStart = (n >= anchor) ? anchor : anchor+1;
				selectionEnd = (n >= anchor) ? n+1 : n;
				Refresh();
				return;
			}
			Primer p = PrimerOf(mouseTarget);
			Region r = RegionOf(mouseTarget);
			if(locked || (p == null && r == null))
				return;
			// A primer spans its global priming position plus its length; a region spans Start to
			// End.
			int start = (p != null) ? p.GlobalPrimingPosition : r.Start;
			int end = (p != null) ? start+p.Length : r.End;
			int newStart = start, newEnd = end;
			MouseTarget main = MainTarget(mouseTarget);
			// The body target moves both edges by the same amount. The left end, main+1 in the
			// MouseTarget order, moves the start but stops one base before the end. The right end
			// moves the end but stays one base after the start. For example, a primer from 20 to
			// 38 dragged by its right end to boundary 41 becomes 21 bases long.
			if(mouseTarget == main)
			{
				newStart = Boundary(x-mouseDownOffsetX);
				newEnd = newStart+end-start;
			}
			else if(mouseTarget == main+1)
				newStart = Math.Min(Boundary(x), end-1);
			else
				newEnd = Math.Max(Boundary(x), start+1);
			// Moves that leave the template or change nothing are dropped, so repaints happen only
			// on real changes.
			if(newStart < 0 || newEnd > TemplateSequence.Length || (newStart == start && newEnd == end))
				return;

			// Regions are written to the fields directly, without the setters; their changed
			// events wait for the release in PrimerView_MouseUp.
			if(main == MouseTarget.ForwardPCRArea)
				forwardPCRPrimerRegion = new Region(newStart, newEnd-newStart);
			else if(main == MouseTarget.ReversePCRArea)
				reversePCRPrimerRegion = new Region(newStart, newEnd-newStart);
			else
			{
				// If the template refuses the new place, MovedPrimer throws, the catch in
				// PrimerView_MouseMove ends the move and the primer keeps its old place.
				Primer moved = MovedPrimer(p, newStart, newEnd-newStart);
				if(main == MouseTarget.ForwardPCRPrimer)
					forwardPCRPrimer = (PCRPrimer)moved;
				else if(main == MouseTarget.ReversePCRPrimer)
					reversePCRPrimer = (PCRPrimer)moved;
				else
					sequencingPrimer = (SequencingPrimer)moved;
				// Marks the press as an edit, so the release raises the primer's changed event
				// instead of PrimerClick.
				editedPrimer = true;
				// The Tm window length follows the focused primer, so only a change in length
				// needs a recomputation.
				if(showMeltingTemperature && newEnd-newStart != end-start)
					CalcMeltingTemperatures();
			}
			Refresh();
		}

		private Primer MovedPrimer(Primer p, int start, int length)
		{
			// The template gives the bases for the new place and fills pos with the matching
			// priming position.
			PrimingPosition pos = new PrimingPosition();
			string seq;
			// A reverse primer is requested by the position of its far end, start+length, rather
			// than by its start.
			if(p.Reverse)
				seq = template.ReversePrimerSequence(start+length, length, ref pos);
			else
				seq = template.ForwardPrimerSequence(start, length, ref pos);
			// The sequence is passed through ConvertSNPToBase before the primer is built from it.
			seq = PrimerCandidateGenerator.ConvertSNPToBase(seq);
			Primer moved;
			if(p is SequencingPrimer)
				moved = new SequencingPrimer(seq, template, p.Reverse);
			else
				moved = new PCRPrimer(seq, template, p.Reverse);
			// The new primer keeps the type and strand of the old one; only its bases and priming
			// position change.
			moved.PrimingPosition = pos;
			return moved;
		}

		private string ToolTipText(float x, float y)
		{
			// Warnings are checked first, then the free-energy graph, then the Tm graph; the first
			// match wins. All three lists are rebuilt by the latest paint.
			foreach(RectangleF r in warnings)
				if(r.Contains(x, y))
					return "The primer anneals over a polymorphism that is not a SNP.";
			// Each graph column belongs to one window start, so the base index under x selects the
			// value. The value is shown with the shift added back: maxDG for free energy and minTm
			// for melting temperature.
			int n = IndexAt(x);
			foreach(RectangleF r in deltaGRects)
				if(r.Contains(x, y) && n >= 0 && n < deltaG.Count)
					return "Free energy: "+((double)deltaG[n]+maxDG).ToString("0")+" kcal/mol";
			foreach(RectangleF r in tmRects)
				if(r.Contains(x, y) && n >= 0 && n < meltingTemperatures.Count)
					return "Tm: "+((double)meltingTemperatures[n]+minTm).ToString("0.0")+" C";
			return "";
		}

		#region Hit test

		// Column of base n; the first visible base, hScrollBar.Value-1, sits right after the left bar.
		private float XOf(int n)
		{
			// For example, with SEQUENCE_INSET 7, Value 10 and 8-pixel characters, base 9 is at
			// (7+9-10)*8 = 48, the edge of the six-column left bar.
			return (SEQUENCE_INSET+n-hScrollBar.Value)*stringWidth;
		}

		// The base under x.
		private int IndexAt(float x)
		{
			// The inverse of XOf, rounded down: with the same numbers, x = 50 gives
			// floor(6.25)-7+10 = 9.
			return (int)Math.Floor(x/stringWidth)-SEQUENCE_INSET+hScrollBar.Value;
		}

		// The boundary between two bases nearest to x; boundary n lies before base n.
		private int Boundary(float x)
		{
			// Rounding to the nearest boundary means a drag snaps to whichever gap between bases
			// is closer. With the same numbers, x = 53 gives round(6.625)-7+10 = 10, the boundary
			// at x = 56.
			return (int)Math.Round(x/stringWidth)-SEQUENCE_INSET+hScrollBar.Value;
		}

		private static bool InRow(float y, PointF location, SizeF size)
		{
			// The row is half-open, so a pixel on the border between two rows belongs only to the
			// lower one.
			return y >= location.Y && y < location.Y+size.Height;
		}

		/// <summary>
		/// What lies at x, y (content coordinates, as laid out by CalcLayout).
		/// </summary>
		private MouseTarget HitTest(float x, float y)
		{
			// The rows are tested from top to bottom, and anything in the left bar, or before the
			// character width is known, hits nothing.
			if(stringWidth <= 0 || x < TEMPLATE_LOCATION.X)
				return MouseTarget.None;
			if(InRow(y, FORWARD_PRIMER_LOCATION, FORWARD_PRIMER_SIZE))
				return PartAt(forwardPCRPrimer, null, x, MouseTarget.ForwardPCRPrimer);
			if(InRow(y, REVERSE_PRIMER_LOCATION, REVERSE_PRIMER_SIZE))
				return PartAt(reversePCRPrimer, null, x, MouseTarget.ReversePCRPrimer);
			if(InRow(y, SEQUENCING_PRIMER_LOCATION, SEQUENCING_PRIMER_SIZE))
				return PartAt(sequencingPrimer, null, x, MouseTarget.SequencingPrimer);
			// The PCR regions can only be hit while they are drawn, that is, unless
			// primerRegionState is Hidden.
			if(primerRegionState != PrimerRegionState.Hidden && InRow(y, FORWARD_PCR_AREA_LOCATION, FORWARD_PCR_AREA_SIZE))
				return PartAt(null, forwardPCRPrimerRegion, x, MouseTarget.ForwardPCRArea);
			if(primerRegionState != PrimerRegionState.Hidden && InRow(y, REVERSE_PCR_AREA_LOCATION, REVERSE_PCR_AREA_SIZE))
				return PartAt(null, reversePCRPrimerRegion, x, MouseTarget.ReversePCRArea);
			if(InRow(y, TEMPLATE_LOCATION, TEMPLATE_SIZE))
				return MouseTarget.Sequence;
			if(InRow(y, REVERSE_TEMPLATE_LOCATION, REVERSE_TEMPLATE_SIZE))
				return MouseTarget.ComplementarySequence;
			// Everything below the reverse PCR region counts as the graph area while at least one
			// graph has height.
			if(GRAPH_HEIGHT > 0 && y >= REVERSE_PCR_AREA_LOCATION.Y+REVERSE_PCR_AREA_SIZE.Height)
				return MouseTarget.GraphArea;
			return MouseTarget.None;
		}

		// The body of a primer or region is target, its left end target+1 and its right end
		// target+2, as MouseTarget lists them.
		private MouseTarget PartAt(Primer p, Region r, float x, MouseTarget target)
		{
			// Only one of p and r is given; with neither, the length stays 0 and nothing is hit.
			int start = 0, length = 0;
			if(p != null)
			{
				start = p.GlobalPrimingPosition;
				length = p.Length;
			}
			else if(r != null)
			{
				start = r.Start;
				length = r.Length;
			}
			float x0 = XOf(start), x1 = XOf(start+length);
			// The span is half-open at x1, matching the way IndexAt assigns pixels to bases.
			if(length <= 0 || x < x0 || x >= x1)
				return MouseTarget.None;
			// The outer third of a character width at each end grabs that end. For example, with
			// 9-pixel characters and a primer from x 100 to 172, x from 100 to 102 is its left
			// end, x from 169 to 171 its right end, and the rest its body.
			if(x < x0+stringWidth/3)
				return target+1;
			if(x >= x1-stringWidth/3)
				return target+2;
			return target;
		}

		// The primer or region a target belongs to; areas and other targets give None.
		private MouseTarget MainTarget(MouseTarget t)
		{
			// The three parts of each primer or PCR region map to that primer or region; the
			// sequence rows, the graph area and None map to None.
			switch(t)
			{
				case MouseTarget.ForwardPCRPrimer:
				case MouseTarget.ForwardPCRPrimerLeft:
				case MouseTarget.ForwardPCRPrimerRight:
					return MouseTarget.ForwardPCRPrimer;
				case MouseTarget.ReversePCRPrimer:
				case MouseTarget.ReversePCRPrimerLeft:
				case MouseTarget.ReversePCRPrimerRight:
					return MouseTarget.ReversePCRPrimer;
				case MouseTarget.SequencingPrimer:
				case MouseTarget.SequencingPrimerLeft:
				case MouseTarget.SequencingPrimerRight:
					return MouseTarget.SequencingPrimer;
				case MouseTarget.ForwardPCRArea:
				case MouseTarget.ForwardPCRAreaLeft:
				case MouseTarget.ForwardPCRAreaRight:
					return MouseTarget.ForwardPCRArea;
				case MouseTarget.ReversePCRArea:
				case MouseTarget.ReversePCRAreaLeft:
				case MouseTarget.ReversePCRAreaRight:
					return MouseTarget.ReversePCRArea;
			}
			return MouseTarget.None;
		}

		private Primer PrimerOf(MouseTarget t)
		{
			// A PCR region part gives null here and is handled by RegionOf instead.
			switch(MainTarget(t))
			{
				case MouseTarget.ForwardPCRPrimer: return forwardPCRPrimer;
				case MouseTarget.ReversePCRPrimer: return reversePCRPrimer;
				case MouseTarget.SequencingPrimer: return sequencingPrimer;
			}
			return null;
		}

		private Region RegionOf(MouseTarget t)
		{
			switch(MainTarget(t))
			{
				case MouseTarget.ForwardPCRArea: return forwardPCRPrimerRegion;
				case MouseTarget.ReversePCRArea: return reversePCRPrimerRegion;
			}
			return null;
		}

		#endregion Hit test

		private void hScrollBar_ValueChanged(object sender, EventArgs args)
		{
			try
			{
				// Each scroll repaints and then reports the new visible region, as OnResize does.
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
				// Each wheel notch of 120 units moves one base, turning up toward the start of the
				// template.
				int newPos = hScrollBar.Value-args.Delta/120;
				// The value is clamped between 0 and Maximum-VISIBLE_CHARS+1, the last position
				// the scroll bar reaches with LargeChange set to the visible count. For example,
				// Maximum 102 and 31 visible bases allow values 0 to 72.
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

		/// <summary>
		/// Looks up the subsequences at both ends and walks the subsequence list between the
		/// partner indices that the lookups return. The priming is refused as soon as one of them
		/// is a polymorphism that is not a SNP.
		/// </summary>
		private bool isAcceptedPriming(int start, int end)
		{
			int firstPartner, lastPartner;
			Subsequence ss = template.SubsequenceAtPosition(start, 
				SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left, out firstPartner);
			Subsequence es = template.SubsequenceAtPosition(end, 
				SequenceOutputNotation.PreferredAllele, IncludeAdjacent.Left, out lastPartner);

			// Should be NO NON_SNP between start and end
			for(int n = firstPartner-1; n < lastPartner; n++)
			{
				// The loop starts at firstPartner-1, so the subsequence containing the start is
				// included.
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
			// With a non-empty target region, the start is used for forward primers and the end
			// for reverse ones. Without one, the first subsequence that is not conserved is used
			// in the same way, and 0 when every subsequence is conserved.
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
					if (ss.Type != SubsequenceType.Conserved)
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
			// components holds the tool tip, so it is disposed along with the container.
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
			// Copies the selected bases as text, an empty string when nothing is selected; passing
			// true keeps the data on the clipboard after the application exits.
			Clipboard.SetDataObject(this.SelectedText, true);
		}

		public void SelectAll()
		{
			// Selects the whole template only when its representation is non-empty, and raises
			// SelectionChanged itself.
			if(this.Template != null && this.Template.Representation.Length > 0)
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

		/// <summary>
		/// Measures the character width and lays out the rows, top to bottom: ruler, forward PCR
		/// region, forward primer, a forward sequencing primer, template, complementary template, a
		/// reverse sequencing primer, reverse primer, reverse PCR region and the graphs, which share
		/// the height that is left. Content taller than the control scrolls vertically.
		/// </summary>
		private void CalcLayout()
		{
			// The rows are rebuilt on every call because a reverse sequencing primer moves its row
			// below the template. For example, with a font height of 13 the rows end at y = 105:
			// ruler 17, forward region 8.5, forward primer 15, sequencing primer 15, the two
			// template rows 13 each, reverse primer 15 and reverse region 8.5.
			if(stringWidth == 0)
				stringWidth = MeasureCharacterWidth();
			float h = Font.Height;
			// The sequence area starts after SEQUENCE_INSET-1 character widths, the same place XOf
			// gives to the first visible base.
			float left = (SEQUENCE_INSET-1)*stringWidth;
			float w = Math.Max(Width-left, 0);
			bool reverseSequencing = sequencingPrimer != null && sequencingPrimer.Reverse;

			RULER_HEIGHT = h+4;
			float y = RULER_HEIGHT;
			FORWARD_PCR_AREA_LOCATION = new PointF(left, y);
			FORWARD_PCR_AREA_SIZE = new SizeF(w, h/2+2);
			y += FORWARD_PCR_AREA_SIZE.Height;
			FORWARD_PRIMER_LOCATION = new PointF(left, y);
			FORWARD_PRIMER_SIZE = new SizeF(w, h+2);
			y += FORWARD_PRIMER_SIZE.Height;
			SEQUENCING_PRIMER_SIZE = new SizeF(w, h+2);
			// The sequencing primer row is always given a size, but is placed above the template
			// for a forward primer and below the complementary strand for a reverse one.
			if(!reverseSequencing)
			{
				SEQUENCING_PRIMER_LOCATION = new PointF(left, y);
				y += SEQUENCING_PRIMER_SIZE.Height;
			}
			TEMPLATE_LOCATION = new PointF(left, y);
			TEMPLATE_SIZE = new SizeF(w, h);
			y += TEMPLATE_SIZE.Height;
			REVERSE_TEMPLATE_LOCATION = new PointF(left, y);
			REVERSE_TEMPLATE_SIZE = new SizeF(w, h);
			y += REVERSE_TEMPLATE_SIZE.Height;
			if(reverseSequencing)
			{
				SEQUENCING_PRIMER_LOCATION = new PointF(left, y);
				y += SEQUENCING_PRIMER_SIZE.Height;
			}
			REVERSE_PRIMER_LOCATION = new PointF(left, y);
			REVERSE_PRIMER_SIZE = new SizeF(w, h+2);
			y += REVERSE_PRIMER_SIZE.Height;
			REVERSE_PCR_AREA_LOCATION = new PointF(left, y);
			REVERSE_PCR_AREA_SIZE = new SizeF(w, h/2+2);
			y += REVERSE_PCR_AREA_SIZE.Height;

			// MeltingTemperatureGraph counts as off for short templates, so no room is reserved
			// for a graph that cannot be drawn.
			int graphs = (FreeEnergyGraph ? 1 : 0)+(MeltingTemperatureGraph ? 1 : 0);
			GRAPH_HEIGHT = 0;
			// Each graph gets an equal share of the height left above the scroll bar, but never
			// less than three text lines. Continuing the example, a 200-pixel control with a
			// 17-pixel scroll bar and one graph gives max(39, 200-17-105) = 78.
			if(graphs > 0)
				GRAPH_HEIGHT = Math.Max(3*h, (Height-hScrollBar.Height-y)/graphs);
			// The content height is all rows, all graphs and the scroll bar, 200 in the example,
			// so the control scrolls vertically only when the graphs reach their minimum height.
			int contentHeight = (int)Math.Ceiling(y+graphs*GRAPH_HEIGHT+hScrollBar.Height);
			// Assigned only on change, since each assignment makes the control recompute its
			// scroll range.
			if(AutoScrollMinSize.Height != contentHeight)
				AutoScrollMinSize = new Size(0, contentHeight);
		}

		// The advance of one character, without the padding MeasureString adds around a string.
		private float MeasureCharacterWidth()
		{
			// A 1x1 bitmap gives a Graphics object without needing the control's window handle.
			Bitmap bmp = new Bitmap(1, 1);
			Graphics g = Graphics.FromImage(bmp);
			// Ten characters are measured with typographic formatting and divided by ten, then
			// rounded up to whole pixels so every column starts on the same pixel grid.
			float w = (float)Math.Ceiling(g.MeasureString("GGGGGGGGGG", this.Font, PointF.Empty, StringFormat.GenericTypographic).Width/10);
			g.Dispose();
			bmp.Dispose();
			return w;
		}

		protected override void OnPaint(PaintEventArgs args)
		{
			try
			{
				CalcLayout();
				// The scroll bar stays at the bottom of the visible part when the rows scroll
				// vertically.
				if(hScrollBar.Top != ClientSize.Height-hScrollBar.Height)
					hScrollBar.Top = ClientSize.Height-hScrollBar.Height;
				// Everything is drawn into a bitmap as tall as the whole content and copied in one
				// step, so the control never shows a half-drawn frame.
				float cw = stringWidth;
				float left = TEMPLATE_LOCATION.X;
				// The bitmap has at least the content height so that rows scrolled out of view are
				// still drawn and the offset copy below shows the right part.
				Bitmap bmp = new Bitmap(Math.Max(Width, 1), Math.Max(Math.Max(Height, AutoScrollMinSize.Height), 1));
				Graphics g = Graphics.FromImage(bmp);
				StringFormat center = new StringFormat();
				center.Alignment = StringAlignment.Center;
				g.Clear(BackColor);

				string s = TemplateSequence;
				string c = (complTemplSequence == null) ? "" : complTemplSequence;
				// Only the columns from the first visible base to the right edge are drawn; last
				// is clamped to the template length.
				int first = Math.Max(hScrollBar.Value-1, 0);
				int last = Math.Min(s.Length, hScrollBar.Value+VISIBLE_CHARS);
				// Height of both template rows together, used for the shading and the deletion
				// bars.
				float rows = REVERSE_TEMPLATE_LOCATION.Y+REVERSE_TEMPLATE_SIZE.Height-TEMPLATE_LOCATION.Y;

				// Backgrounds: the amplicon between the PCR primers, the PCR regions, the target and
				// the selection.
				if(forwardPCRPrimer != null && reversePCRPrimer != null)
					FillColumns(g, ampliconColor, forwardPCRPrimer.GlobalPrimingPosition, reversePCRPrimer.GlobalPrimingPosition+reversePCRPrimer.Length,
						FORWARD_PRIMER_LOCATION.Y, REVERSE_PRIMER_LOCATION.Y+REVERSE_PRIMER_SIZE.Height-FORWARD_PRIMER_LOCATION.Y);
				if(primerRegionState != PrimerRegionState.Hidden)
				{
					DrawRegion(g, forwardPCRPrimerRegion, FORWARD_PCR_AREA_LOCATION, FORWARD_PCR_AREA_SIZE, focusedControl == MouseTarget.ForwardPCRArea);
					DrawRegion(g, reversePCRPrimerRegion, REVERSE_PCR_AREA_LOCATION, REVERSE_PCR_AREA_SIZE, focusedControl == MouseTarget.ReversePCRArea);
				}
				// Background fills are drawn in order amplicon, regions, target, selection, so
				// each later fill covers the earlier ones where they overlap.
				if(targetRegion != null && targetRegion.Length > 0)
					FillColumns(g, new SolidBrush(Color.FromArgb(255,215,215)), targetRegion.Start, targetRegion.End, TEMPLATE_LOCATION.Y, rows);
				// A selection is drawn only while both fields are non-negative; SelectionStart and
				// SelectionLength hide its orientation.
				bool selection = selectionStart >= 0 && selectionEnd >= 0;
				if(selection)
					FillColumns(g, highlightBackgroundColor, SelectionStart, SelectionStart+SelectionLength, TEMPLATE_LOCATION.Y, rows);

				// Polymorphisms are kept with their place, for clicks on them (PrimerView_MouseUp).
				polymorphicPositions = new ArrayList();
				// One flag per base marks the bases drawn in the polymorphism colour; off-screen
				// polymorphisms still mark their bases but are not kept for clicks.
				BitArray polymorphic = new BitArray(s.Length+1);
				if(template != null)
				{
					foreach(Subsequence ss in template.Subsequences)
					{
						if(!(ss is Polymorphism))
							continue;
						// The length of the allele text decides how many bases are marked; a
						// length of 0 is an allele without bases.
						int length = ss.ToString().Length;
						for(int n = ss.Position; n < ss.Position+length && n < s.Length; n++)
							polymorphic[n] = true;
						float x = XOf(ss.Position);
						// At least 2 pixels wide so a polymorphism without bases can still be
						// clicked.
						float width = Math.Max(length*cw, 2);
						// Polymorphisms wholly left of the sequence area or right of the control
						// are not kept for clicks.
						if(x+width < left || x > Width)
							continue;
						polymorphicPositions.Add(new PolymorphicPosition(x, width, (Polymorphism)ss));
						// An allele with no bases (a deletion) is marked by a bar between the bases.
						if(length == 0)
							g.FillRectangle(polymorphismColor, x-1, TEMPLATE_LOCATION.Y, 2, rows);
					}
				}

				// Ruler (1-based, with the offset), template and complementary template.
				for(int n = first; n < last; n++)
				{
					float x = XOf(n);
					// The ruler is 1-based and shifted by sequenceOffset: every 10th number gets a
					// label and a long tick, every 5th a short tick. For example, with offset 100,
					// base index 9 is numbered 110 and labelled.
					int number = n+1+sequenceOffset;
					if(number%10 == 0)
					{
						g.DrawString(number.ToString(), Font, rulerColor, x+cw/2, 0, center);
						g.DrawLine(Pens.Gray, x+cw/2, RULER_HEIGHT-4, x+cw/2, RULER_HEIGHT);
					}
					else if(number%5 == 0)
						g.DrawLine(Pens.LightGray, x+cw/2, RULER_HEIGHT-2, x+cw/2, RULER_HEIGHT);
					bool selected = selection && n >= SelectionStart && n < SelectionStart+SelectionLength;
					// Selected bases are written in white over the highlight; otherwise
					// polymorphic bases are red and the rest black, while the complementary strand
					// is gray.
					Brush b = selected ? Brushes.White : (polymorphic[n] ? (Brush)polymorphismColor : sequenceColor);
					g.DrawString(s[n].ToString(), Font, b, x+cw/2, TEMPLATE_LOCATION.Y, center);
					if(n < c.Length)
						g.DrawString(c[n].ToString(), Font, selected ? Brushes.White : rulerColor, x+cw/2, REVERSE_TEMPLATE_LOCATION.Y, center);
				}

				// Primers
				warnings = new ArrayList();
				// warnings is rebuilt just before the primers because DrawPrimer adds the warning
				// marks to it.
				Brush pcr = new SolidBrush(Color.FromArgb(40,60,150));
				DrawPrimer(g, forwardPCRPrimer, FORWARD_PRIMER_LOCATION, FORWARD_PRIMER_SIZE, pcr, showForwardPrimer,
					focusedControl == MouseTarget.ForwardPCRPrimer, biotinylatedPrimer == PrimerType.ForwardPCRPrimer);
				DrawPrimer(g, reversePCRPrimer, REVERSE_PRIMER_LOCATION, REVERSE_PRIMER_SIZE, pcr, showReversePrimer,
					focusedControl == MouseTarget.ReversePCRPrimer, biotinylatedPrimer == PrimerType.ReversePCRPrimer);
				DrawPrimer(g, sequencingPrimer, SEQUENCING_PRIMER_LOCATION, SEQUENCING_PRIMER_SIZE, new SolidBrush(Color.FromArgb(30,130,60)), showSequencingPrimer,
					focusedControl == MouseTarget.SequencingPrimer, false);

				// Graphs
				float graphTop = REVERSE_PCR_AREA_LOCATION.Y+REVERSE_PCR_AREA_SIZE.Height;
				// The column lists for the tooltip are rebuilt on each paint, and the graphs stack
				// in the same order CalcLayout reserved them.
				deltaGRects = new ArrayList();
				tmRects = new ArrayList();
				if(FreeEnergyGraph)
				{
					DrawGraph(g, deltaG, maxDG-minDG, true, graphTop, freeEnergyGraphColor, deltaGRects, first, last);
					graphTop += GRAPH_HEIGHT;
				}
				if(MeltingTemperatureGraph)
					DrawGraph(g, meltingTemperatures, maxTm-minTm, false, graphTop, Pens.Red, tmRects, first, last);

				// The left bar, over anything drawn into it.
				g.FillRectangle(SystemBrushes.Control, 0, 0, left, bmp.Height);
				// The left bar is filled after everything else, so arrows, biotin marks and graph
				// lines that reach left of the sequence area are covered.
				DrawLeftBar(g, fwdImage, null, FORWARD_PRIMER_LOCATION, FORWARD_PRIMER_SIZE);
				DrawLeftBar(g, revImage, null, REVERSE_PRIMER_LOCATION, REVERSE_PRIMER_SIZE);
				DrawLeftBar(g, spImage, null, SEQUENCING_PRIMER_LOCATION, SEQUENCING_PRIMER_SIZE);
				DrawLeftBar(g, null, "5'", TEMPLATE_LOCATION, TEMPLATE_SIZE);
				DrawLeftBar(g, null, "3'", REVERSE_TEMPLATE_LOCATION, REVERSE_TEMPLATE_SIZE);
				// graphTop is reset so the labels line up with the graphs drawn above.
				graphTop = REVERSE_PCR_AREA_LOCATION.Y+REVERSE_PCR_AREA_SIZE.Height;
				if(FreeEnergyGraph)
				{
					DrawLeftBar(g, null, "dG", new PointF(0, graphTop), new SizeF(left, GRAPH_HEIGHT));
					graphTop += GRAPH_HEIGHT;
				}
				if(MeltingTemperatureGraph)
					DrawLeftBar(g, null, "Tm", new PointF(0, graphTop), new SizeF(left, GRAPH_HEIGHT));

				g.Dispose();
				// The bitmap is copied at the vertical scroll offset, which is 0 or negative, so
				// scrolling down shifts the content up.
				args.Graphics.DrawImage(bmp, 0, base.AutoScrollPosition.Y);
				bmp.Dispose();
			}
			catch(Exception e)
			{
				// A failure while drawing is written to the debug output and leaves a blank
				// control instead of throwing from the paint handler.
				System.Diagnostics.Debug.WriteLine(e);
				args.Graphics.Clear(BackColor);
			}
		}

		// Fills the columns of bases start to end (exclusive) from y down height pixels.
		private void FillColumns(Graphics g, Brush brush, int start, int end, float y, float height)
		{
			// Nothing is drawn when end is not after start, for example when the reverse primer
			// lies before the forward one.
			if(end > start)
				g.FillRectangle(brush, XOf(start), y, (end-start)*stringWidth, height);
		}

		private void DrawRegion(Graphics g, Region r, PointF location, SizeF size, bool focused)
		{
			if(r == null || r.Length <= 0)
				return;
			// The box is drawn one pixel inside its row, so the borders of neighbouring rows do
			// not touch.
			RectangleF rect = new RectangleF(XOf(r.Start), location.Y+1, r.Length*stringWidth, size.Height-2);
			g.FillRectangle(new SolidBrush(Color.FromArgb(200,220,255)), rect);
			// A focused region gets a border two pixels wide, the others one.
			g.DrawRectangle(new Pen(Color.RoyalBlue, focused ? 2 : 1), rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Draws a primer as an arrow over its bases, the head at the 3' end (right for forward
		/// primers, left for reverse ones), with the biotin on the 5' end and a warning mark when
		/// it anneals over a polymorphism that is not a SNP.
		/// </summary>
		private void DrawPrimer(Graphics g, Primer p, PointF location, SizeF size, Brush brush, bool showBases, bool focused, bool biotin)
		{
			// A missing primer or one without bases draws nothing and adds no warning.
			if(p == null || p.Length == 0)
				return;
			int start = p.GlobalPrimingPosition;
			float x0 = XOf(start), x1 = XOf(start+p.Length);
			float y0 = location.Y+2, y1 = location.Y+size.Height-2, ym = (y0+y1)/2;
			// The head is one character width long, but at most half the arrow, so a one-base
			// primer still draws a head and a tail. For example, with 8-pixel characters a
			// one-base primer gets a 4-pixel head.
			float head = Math.Min(stringWidth, (x1-x0)/2);
			PointF[] arrow;
			// A reverse primer points left, since its 3' end lies at the lower position.
			if(p.Reverse)
				arrow = new PointF[] {new PointF(x1, y0), new PointF(x0+head, y0), new PointF(x0, ym), new PointF(x0+head, y1), new PointF(x1, y1)};
			else
				arrow = new PointF[] {new PointF(x0, y0), new PointF(x1-head, y0), new PointF(x1, ym), new PointF(x1-head, y1), new PointF(x0, y1)};
			g.FillPolygon(brush, arrow);
			if(focused)
				g.DrawPolygon(new Pen(Color.Orange, 2), arrow);
			StringFormat center = new StringFormat();
			center.Alignment = StringAlignment.Center;
			if(showBases)
			{
				// Written over the strand it anneals to, so a reverse primer reads 3' to 5'.
				string bases = p.ToString();
				for(int n = 0; n < bases.Length; n++)
				{
					// A reverse primer's string is written last character first, so each base sits
					// over the template base it pairs with.
					char b = p.Reverse ? bases[bases.Length-1-n] : bases[n];
					g.DrawString(b.ToString(), Font, Brushes.White, x0+(n+0.5f)*stringWidth, location.Y+1, center);
				}
			}
			if(biotin)
			{
				// The biotin mark is a square as tall as the arrow, drawn just outside the 5' end:
				// left of a forward primer, right of a reverse one.
				float d = y1-y0;
				float bx = p.Reverse ? x1+1 : x0-d-1;
				if(biotinImage != null)
					g.DrawImage(biotinImage, bx, y0, d, d);
				else
				{
					g.FillEllipse(Brushes.Gold, bx, y0, d, d);
					g.DrawEllipse(Pens.Black, bx, y0, d, d);
				}
			}
			// The span passed to isAcceptedPriming is start+1 to start+length.
			if(template != null && !isAcceptedPriming(start+1, start+p.Length))
			{
				// The warning square sits just past the arrow head, right of a forward primer and
				// left of a reverse one, and is kept in warnings for the tooltip.
				RectangleF r = new RectangleF(p.Reverse ? x0-size.Height : x1, location.Y, size.Height, size.Height);
				warnings.Add(r);
				if(warningImage != null)
					g.DrawImage(warningImage, r);
				else
					g.DrawString("!", Font, Brushes.Red, r.X+r.Width/2, r.Y, center);
			}
		}

		/// <summary>
		/// Draws one value per window start as a line: free energies (0 at the top, as
		/// CalcDeltaValues shifts them) downwards, melting temperatures upwards. Each visible
		/// column is kept in rects for the tooltip.
		/// </summary>
		private void DrawGraph(Graphics g, ArrayList values, double range, bool downwards, float top, Pen pen, ArrayList rects, int first, int last)
		{
			// A gray line marks the top of each graph band.
			g.DrawLine(Pens.LightGray, TEMPLATE_LOCATION.X, top, Width, top);
			PointF previous = PointF.Empty;
			for(int n = first; n < last && n < values.Count; n++)
			{
				// Each value is taken as a fraction of the range. Free energies are 0 or below
				// after the shift, so their absolute value is the distance below the maximum. A
				// range of 0 or less draws a flat line.
				float f = (range > 0) ? (float)(Math.Abs((double)values[n])/range) : 0;
				// Two pixels are kept free at each edge. For example, with a band 78 high, a free
				// energy of -4 in a range of 10 is drawn at top+2+0.4*74 = top+31.6, and a Tm of 4
				// in a range of 8 at top+76-0.5*74 = top+39.
				float y = downwards ? top+2+f*(GRAPH_HEIGHT-4) : top+GRAPH_HEIGHT-2-f*(GRAPH_HEIGHT-4);
				PointF point = new PointF(XOf(n)+stringWidth/2, y);
				// The first visible point only starts the line; each later point joins the
				// previous one.
				if(n > first)
					g.DrawLine(pen, previous, point);
				previous = point;
				// One tooltip column is kept per drawn base, as wide as a character and as tall as
				// the band.
				rects.Add(new RectangleF(XOf(n), top, stringWidth, GRAPH_HEIGHT));
			}
		}

		private void DrawLeftBar(Graphics g, Image image, string label, PointF location, SizeF size)
		{
			// Images are drawn as squares as tall as the row; text labels are centred vertically
			// in their row.
			if(image != null)
				g.DrawImage(image, 2, location.Y, size.Height, size.Height);
			else if(label != null)
				g.DrawString(label, Font, Brushes.Black, 2, location.Y+(size.Height-Font.Height)/2);
		}

		#region Drawing Constants

		/// <summary>
		/// The sequence starts SEQUENCE_INSET character widths from the left, and the left bar
		/// covers SEQUENCE_INSET-1 of them, where base hScrollBar.Value-1 is drawn.
		/// </summary>
		const int SEQUENCE_INSET = 7;
		
		/// <summary>
		/// These row positions and sizes are set by CalcLayout and read by painting, hit testing
		/// and OnClick, so they are only valid after a layout pass.
		/// </summary>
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
		/// <summary>
		/// While locked, drags can still extend a selection, and clicks still focus primers, but
		/// primers and regions cannot be moved or resized.
		/// </summary>
		bool locked = false;

		// Primers and template
		Region forwardPCRPrimerRegion = null;
		Region reversePCRPrimerRegion = null;

		/// <summary>
		/// A copy of the pressed region taken in PrimerView_MouseDown, compared at the release to
		/// decide whether the region changed.
		/// </summary>
		Region originalRegion = null;
		Region targetRegion = null;

		/// <summary>
		/// Toggled by clicks in the left bar; when set, the primer's bases are written on its
		/// arrow.
		/// </summary>
		private bool showForwardPrimer = false, showReversePrimer = false, showSequencingPrimer = false;

		/// <summary>
		/// Only Hidden is tested: any other state draws and hit-tests the PCR regions.
		/// </summary>
		PrimerRegionState primerRegionState = PrimerRegionState.ForcedVisible;

		// Images
		Image warningImage = null;
		Image spImage = null, fwdImage = null, revImage=null;
		Image biotinImage = null;
		/// <summary>
		/// The reverse PCR primer gets the biotin mark by default.
		/// </summary>
		PrimerType biotinylatedPrimer = PrimerType.ReversePCRPrimer;
		
		string templateSequence;
		string complTemplSequence;
		
		PCRPrimer forwardPCRPrimer;
		PCRPrimer reversePCRPrimer;
		SequencingPrimer sequencingPrimer;

		PointF mouseDownLocation = new PointF();

		private float stringWidth;
		/// <summary>
		/// -1 in either selection field means no selection, and selectionEnd before selectionStart
		/// is a reversed selection whose start is exclusive.
		/// </summary>
		private int sequenceOffset = 0, selectionStart = -1, selectionEnd = -1;
		/// <summary>
		/// Set by OnResize; 0 until the first resize.
		/// </summary>
		private int VISIBLE_CHARS;
		private float GRAPH_HEIGHT;
		private float RULER_HEIGHT;

		// Thermochem
		bool showFreeEnergy;
		/// <summary>
		/// The rect lists hold one rectangle per drawn graph column from the latest paint, for
		/// ToolTipText.
		/// </summary>
		ArrayList deltaGRects;
		
		bool showMeltingTemperature;
		int meltingTemperaturePrimerLength = 20;
		ArrayList tmRects;
		MeltingTemperatureMethod meltingTemperatureMethod = MeltingTemperatureMethod.ATx2_GCx4;
		
		int regionOfInterestStart;
		int regionOfInterestLength;
		ArrayList polymorphicPositions;
		ArrayList warnings;
		/// <summary>
		/// The primer or region the last left press landed on, which Delete, highlighting and the
		/// Tm window length use; None after a press or release on empty space.
		/// </summary>
		MouseTarget focusedControl;
		/// <summary>
		/// The exact part under the last press (body or end), cleared on release and on a right
		/// press.
		/// </summary>
		MouseTarget mouseTarget;
		/// <summary>
		/// Pixel distance from the left edge of the pressed primer or region to the press, so a
		/// body drag keeps its grip.
		/// </summary>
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
		/// <summary>
		/// The unshifted bounds of both profiles, used to undo the shift for tooltips and as graph
		/// ranges.
		/// </summary>
		double minTm, maxTm, minDG, maxDG;
		#endregion
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.HScrollBar hScrollBar;
	#endregion Drawing
		/// <summary>
		/// Key names typed in quick succession; starts out null, which string concatenation treats
		/// as empty.
		/// </summary>
		private string typedKeys;
		private System.Windows.Forms.Timer typedKeysTimer;
		private System.Windows.Forms.Timer animationTimer;
		private int animationStep;

		/// <summary>
		/// Collects the names of pressed keys and restarts a 500 ms timer on each press. When the
		/// timer fires, the collected names are cleared, so the sequence only counts while each key
		/// follows within half a second. When the names spell a fixed word, the animation starts.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// The previous timer is stopped and disposed so that only the newest press can
				// clear the names.
				if(typedKeysTimer != null)
				{
					typedKeysTimer.Stop();
					typedKeysTimer.Dispose();
				}
				typedKeys += e.KeyCode.ToString();
				typedKeysTimer = new Timer();
				typedKeysTimer.Interval = 500;
				typedKeysTimer.Tick += new EventHandler(typedKeysTimer_Tick);
				if(typedKeys.Equals("PRADA"))
				{
					typedKeys = string.Empty;
					StartPrada();
				}
				typedKeysTimer.Start();
			}
			catch{}
			base.OnKeyDown (e);
		}

		/// <summary>
		/// Scrolls to the start and runs DoAnimationStep every 150 ms, replacing any animation
		/// timer that is already running. On failure, reassigning Template rebuilds the sequence
		/// strings, the profiles and the scroll bar.
		/// </summary>
		private void StartPrada()
		{
			try
			{
				hScrollBar.Value = 0;
				animationStep = 0;
				typedKeysTimer.Dispose();
				if(animationTimer != null)
				{
					animationTimer.Stop();
					animationTimer.Dispose();
				}
				animationTimer = new Timer();
				animationTimer.Interval = 150;
				animationTimer.Tick += new EventHandler(animationTimer_Tick);
				animationTimer.Start();
			}
			catch
			{
				Template = template;
				Refresh();				
			}
		}

		/// <summary>
		/// One frame of the animation. The values of both graphs are changed in the visible
		/// columns, the selection blinks late in the run, and the complementary row is replaced by
		/// a line of fixed text that scrolls left one character per step. At step 180, about 27
		/// seconds in at 150 ms per step, the timer stops and reassigning Template restores the
		/// strings, profiles and selection.
		/// </summary>
		private void DoAnimationStep()
		{
			// The same visible column range as OnPaint.
			int a = Math.Max(hScrollBar.Value-1, 0);
			int b = Math.Min(templateSequence.Length, hScrollBar.Value+VISIBLE_CHARS);
			Random rand = new Random((int)DateTime.Now.Ticks);
			int n;
			for(n = a; n < b; n++)
			{
				if(n < deltaG.Count)
				{
					// For the first VISIBLE_CHARS steps each free energy takes its right
					// neighbour's value, so the curve scrolls left, and columns from
					// VISIBLE_CHARS-1 on copy from VISIBLE_CHARS-1 places back; after that, random
					// noise scaled by maxDG is added.
					if(animationStep > VISIBLE_CHARS)
						deltaG[n] = (double)deltaG[n] + maxDG/20*(rand.NextDouble()-1);
					else if(n < deltaG.Count-1 && n< VISIBLE_CHARS-1)
						deltaG[n] = deltaG[n+1];
					else if(deltaG.Count > 0 && n >= VISIBLE_CHARS-1)
						deltaG[n] = deltaG[n-VISIBLE_CHARS+1];
				}
				// Melting temperatures get random changes scaled by minTm/100, with the opposite
				// sign after the first VISIBLE_CHARS steps.
				if(n < meltingTemperatures.Count)
				{
					if(animationStep > VISIBLE_CHARS)
						meltingTemperatures[n] = (double)meltingTemperatures[n] - minTm/100*(rand.NextDouble()-1);
					else
						meltingTemperatures[n] = (double)meltingTemperatures[n] + minTm/100*(rand.NextDouble()-1);
				}
			}
			// After step 100 the visible bases are selected for two steps and cleared for two, so
			// the selection blinks.
			if(animationStep > 100)
			{
				if(animationStep%4 < 2)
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
			// The text is padded with spaces on both sides, and cutting one more character from
			// the front each step scrolls it left through the row.
			string padding = new string(' ', a+b+1);
			padding = padding +" JOHN DOE - JANE ROE - MAX MUSTER - ERIKA MUSTER - ALEX SAMPLE - SAM EXAMPLE"+padding;
			padding = padding.Substring(Math.Min(animationStep, padding.Length));
			complTemplSequence = padding;
			this.Refresh();
			if(animationStep == 180)
			{
				animationTimer.Stop();
				animationTimer.Dispose();
				Template = template;
			}
			animationStep++;
		}

		/// <summary>
		/// Fires 500 ms after the last key press and discards the collected key names.
		/// </summary>
		private void typedKeysTimer_Tick(object sender, EventArgs e)
		{
			typedKeysTimer.Dispose();
			typedKeys = string.Empty;
		}

		/// <summary>
		/// Each timer tick advances the animation by one frame.
		/// </summary>
		private void animationTimer_Tick(object sender, EventArgs e)
		{
			this.DoAnimationStep();
		}
    }
}
