/*
 * Draws a scrollable list of primer sets into one off-screen bitmap, one fixed-height row per set,
 * and paints the visible slice of that bitmap offset by the vertical scroll bar. Assigning
 * PrimerSets resets the scroll, selection and final indices, sizes the scroll bar, then rebuilds
 * the whole bitmap. Later selection or final changes repaint only the affected rows in place
 * through RedrawSelection and RedrawFinal, which do nothing until RedrawList has built the bitmap.
 * Mouse, keyboard and context-menu actions update selectedIndex or finalIndex and raise Selected,
 * Final, DoubleClicked or Delete with the affected PrimerSet as sender. The scroll bar value
 * counts rows, not pixels, and a row's pixel offset is its index times PRIMER_SET_HEIGHT.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;

namespace GUIAssayDesign
{
	public class PrimerListPanel : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Null means there is nothing to draw; every handler checks it before indexing into the
		/// collection.
		/// </summary>
		private PrimerCollection         primerSets   = null;
		/// <summary>
		/// Row index of the highlighted set, reset to 0 when a new collection is assigned; handlers
		/// compare it against Count before indexing.
		/// </summary>
		private int                      selectedIndex;
		/// <summary>
		/// Row index marked as final; RedrawFinal sets it to -1 when its argument matches no set in
		/// the collection.
		/// </summary>
		private int                      finalIndex;
		private Brush                    SelectedItemBrush = Brushes.LightSteelBlue;
		private Font                     fntSequence       = new Font(FontFamily.GenericMonospace, 8);
		private Font                     fntConfidence = new Font(FontFamily.GenericSansSerif, 8);
		private Font                     fntEdited     = new Font(FontFamily.GenericSansSerif, 20);
		/// <summary>
		/// Row height in pixels, set once in the constructor and shared by hit-testing, painting
		/// and bitmap layout.
		/// </summary>
		private int                      PRIMER_SET_HEIGHT;
		private Image                    imgReversePCRPrimer;
		private Image                    imgReversePCRPrimerBiotin;
		private Image                    imgForwardPCRPrimer;
		private Image                    imgForwardPCRPrimerBiotin;
		private Image                    imgFwdSequencingPrimer;
		private Image                    imgRevSequencingPrimer;
		private Image                    imgFinal;
		/// <summary>
		/// Size of a measured "W", set by RedrawList before any row is drawn; DrawPrimerSet
		/// advances each text line by its height.
		/// </summary>
		private SizeF                    stringSize;
		private VScrollBar               vScroll;
		/// <summary>
		/// Holds every row at full list height; null when the list is empty or not yet built, and
		/// RedrawSelection, RedrawFinal and ShowPopupMenu return early then.
		/// </summary>
		private Bitmap                   memoryImage;
		/// <summary>
		/// Gates the double-click report and the enabled state of the View Report and Delete menu
		/// items.
		/// </summary>
		private bool                     available = true;
		/// <summary>
		/// OnPaint draws the extra border lines only when this is Fixed3D.
		/// </summary>
		private System.Windows.Forms.BorderStyle m_3dBorderStyle;
		/// <summary>
		/// Each of these events is raised with the affected PrimerSet as sender and EventArgs.Empty
		/// as arguments.
		/// </summary>
		public event PrimerListHandler   Selected     = null;
		public event PrimerListHandler   Final        = null;
		public event PrimerListHandler   DoubleClicked = null;
		public event PrimerListHandler   Delete       = null;

		public PrimerListPanel()
		{
			// The cast applies to GetHeight before the multiply, so a font height of 12.6 gives 12
			// * 4 = 48 rather than 50.
			PRIMER_SET_HEIGHT = (int) fntSequence.GetHeight() * 4;
			InitializeComponent();
			
			vScroll.Left      = this.Width - vScroll.Width;
			vScroll.Height    = this.Height;
			vScroll.Top       = 0;
			// Docked rather than anchored: Mono's anchoring leaves the bar where it was first put.
			vScroll.Dock      = DockStyle.Right;
			// Every change of Value, whether from the user, the mouse wheel or EnsureVisible,
			// triggers a full repaint from the bitmap.
			vScroll.ValueChanged += new EventHandler(vScroll_ValueChanged);
			m_3dBorderStyle = System.Windows.Forms.BorderStyle.None;
			// Arrow keys pressed while the scroll bar has focus go through the same selection
			// handling as the panel.
			vScroll.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
		}

		/// <summary>
		/// Copies the selected set as text, but only while a DoubleClicked handler is attached and
		/// the index is in range; clipboard errors are swallowed.
		/// </summary>
		private void OnMenuItemCopyClicked(object sender, System.EventArgs e)
		{
			try
			{
				if(DoubleClicked != null && primerSets != null && selectedIndex < primerSets.Count)
					System.Windows.Forms.Clipboard.SetDataObject(formatSetForCopy((PrimerSet)primerSets[selectedIndex]));
			}
			catch(Exception ex)
			{
			}
		}

		private void OnMenuItemCopyAllClicked(object sender, System.EventArgs e)
		{
			try
			{
				// Uses the same guard as the single copy, then appends every set in list order,
				// each followed by a blank line.
				if(DoubleClicked != null && primerSets != null && selectedIndex < primerSets.Count)
				{
					string strClipBoard = "";
					for(int i =0;i<primerSets.Count;i++)
						strClipBoard += formatSetForCopy((PrimerSet)primerSets[i]) + "\r\n\r\n";
					System.Windows.Forms.Clipboard.SetDataObject(strClipBoard);
				}
			}
			catch(Exception ex)
			{
			}
		}

		private void OnMenuItemDeleteClicked(object sender, System.EventArgs e)
		{
			try
			{
				if(Delete != null && primerSets != null && selectedIndex < primerSets.Count)
				{
					// Taken before Delete is raised, so it uses the count before removal: with 5
					// sets and row 4 selected it gives min(3, 4) = 3; with row 2 selected it stays
					// 2.
					int intNewSelection = Math.Min(primerSets.Count - 2, selectedIndex); // In case it is the last primer, we need to find the next best new selection.
					Delete((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
					// Repaints the old and new rows, then Selected is raised for whatever set sits
					// at the new index.
					RedrawSelection(intNewSelection);
					if(Selected != null && primerSets != null && selectedIndex < primerSets.Count)
						Selected((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
				}
			}
			catch(Exception ex)
			{
			}
		}

		/// <summary>
		/// Up and Down move the selection one row and raise Selected; both return true even at the
		/// ends of the list so the key is consumed, while other keys return false.
		/// </summary>
		private bool HandleKeyDown(Keys keyData)
		{
			if (keyData == Keys.Down)
			{
				try
				{	
					if(primerSets != null && selectedIndex < primerSets.Count - 1)
					{
						RedrawSelection(selectedIndex + 1);
						if(Selected != null && primerSets != null && selectedIndex < primerSets.Count)
							Selected((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
					}
				}
				catch { } // nothing to do.
				return true;
			}
			if (keyData == Keys.Up)
			{
				try
				{
					if(primerSets != null && selectedIndex > 0)
					{
						RedrawSelection(selectedIndex - 1);
						if(Selected != null && primerSets != null && primerSets.Count > selectedIndex)
							Selected((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
					}
				}
				catch { } // nothing to do.
				return true;
			}
			return false;    // Let other controls handle it...
		}

		/// <summary>
		/// Arrow keys are normally taken for focus navigation in ProcessDialogKey before OnKeyDown
		/// runs, so they are intercepted here to move the selection instead.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (HandleKeyDown(keyData))
				return true;

			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Public so it can also be attached to the scroll bar's KeyDown; Handled mirrors whether
		/// the key was an arrow.
		/// </summary>
		public void OnKeyDown(object o, System.Windows.Forms.KeyEventArgs e)
		{
			e.Handled = this.HandleKeyDown(e.KeyCode);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Only response to the left and right click events.
			try
			{
				base.OnMouseDown(e);
				if(e.Button == MouseButtons.Right)
					ShowPopupMenu(e.X, e.Y);
				else if(e.Button == MouseButtons.Left)
				{
					// Adds the scrolled rows to the click position: with a row height of 48, Value
					// 3 and Y 100 this gives (144 + 100) / 48 = 5. Clicks below the last row give
					// an index of Count or more, which RedrawSelection ignores and for which
					// Selected is not raised.
					int newSelectedIndex = (vScroll.Value * PRIMER_SET_HEIGHT + e.Y) / PRIMER_SET_HEIGHT;
					if(newSelectedIndex != selectedIndex)
					{
						RedrawSelection(newSelectedIndex);
						if(Selected != null && primerSets != null && newSelectedIndex < primerSets.Count && newSelectedIndex >= 0)
							Selected((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
					}
				}
				this.Focus();  // In case the User is using the scroll bar and the focus is there..
			}
			catch(Exception ex)
			{
			}
		}

		/// <summary>
		/// Raises Selected for the current row on every click, so a click that changed the row in
		/// OnMouseDown raises it a second time.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			try
			{
				if(Selected != null && primerSets != null && selectedIndex < primerSets.Count)
					Selected((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);

				base.OnClick(e);
			}
			catch(Exception ex)
			{
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			try
			{
				// Double-click reports only while Available is true.
				if(DoubleClicked != null && primerSets != null && selectedIndex < primerSets.Count && Available)
					DoubleClicked((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);

				base.OnDoubleClick(e);
			}
			catch(Exception ex)
			{
			}
		}

		/// <summary>
		/// One wheel notch reports a Delta of 120, so each notch moves one row, and a positive
		/// (upward) Delta lowers Value toward the top. The nested checks skip scrolling past either
		/// end; any value the setter still rejects throws, and the catch leaves the bar unchanged.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			try
			{
				if(vScroll.Visible)
				{
					if (vScroll.Value != vScroll.Minimum || e.Delta <= 0)
					{
						if (vScroll.Value != vScroll.Maximum || e.Delta >= 0)
						{
							vScroll.Value -= e.Delta / 120; 
						}
					}
				}
			}
			catch(Exception ex){ }
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			OnKeyDown(this, e);
		}

		/// <summary>
		/// OnPaint covers the whole client area itself, with the bitmap plus a Cornsilk fill, so
		/// the background is not erased first.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {} // Don't want the painting that would normally occur...

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if(primerSets == null || memoryImage == null)
				{
					e.Graphics.Clear(Color.Cornsilk); // Clean out the graphic...
				}
				else
				{
					// Shifts the bitmap up by the scrolled rows: Value 2 with 48-pixel rows draws
					// it at y = -96.
					e.Graphics.DrawImage(memoryImage, 0, -(vScroll.Value * PRIMER_SET_HEIGHT));

					// Bottom edge of the bitmap in client coordinates; the area below it is filled
					// because background painting is suppressed.
					int maxHeight = -(vScroll.Value * PRIMER_SET_HEIGHT) + memoryImage.Height;
					if(maxHeight < this.Height)
						e.Graphics.FillRectangle(new SolidBrush(Color.Cornsilk), 0, maxHeight + 1, this.Width, this.Height);
				}
				if(m_3dBorderStyle == System.Windows.Forms.BorderStyle.Fixed3D)
					this.Draw3DBorder(e.Graphics);
			}
			catch(Exception ex)
			{
				e.Graphics.Clear(Color.Cornsilk); // Clean out the graphic...
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			
			// Runs before the width test so the test sees the scroll bar's new visibility.
			this.CheckScrollBars(); // Turn on or off the scroll bar as neccessary.
			// This will cause all of the primer sets to be redrawn in the new display width.
			// However, we don't want to redraw all of the sets over and over whenever possible.
			if(memoryImage != null && ((!vScroll.Visible && memoryImage.Width < this.Width) || // If no scroll bar was/is present, always redraw
											  memoryImage.Width < this.Width - vScroll.Width)) // If we are making it smaller, let it adjust
				RedrawList();
			// Keeps Value within the Maximum that CheckScrollBars may just have lowered.
			vScroll.Value = Math.Min(vScroll.Value, vScroll.Maximum);
			this.Refresh();
		}

		private void vScroll_ValueChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		/// <summary>
		/// Raises the same event as a double-click; here Available is enforced by disabling the
		/// menu item rather than by a check.
		/// </summary>
		private void OnMenuItemDetailsClicked(object sender, System.EventArgs e)
		{
			try
			{
				if(DoubleClicked != null && primerSets != null && selectedIndex < primerSets.Count)
					DoubleClicked((PrimerSet)primerSets[selectedIndex], EventArgs.Empty);
			}
			catch(Exception ex)
			{
			}
		}

		/// <summary>
		/// RedrawFinal recomputes finalIndex from the set passed, so the Final event then carries
		/// the newly marked set. When the selection is past the end, RedrawFinal(null) sets
		/// finalIndex to -1 and the guard skips the event.
		/// </summary>
		private void OnMenuItemFinalClicked(object sender, System.EventArgs e)
		{
			try
			{
				if(finalIndex != selectedIndex)
				{
					if(selectedIndex < primerSets.Count)
						RedrawFinal((PrimerSet)primerSets[selectedIndex]);
					else
						RedrawFinal(null);
					if(Final != null && primerSets != null && selectedIndex < primerSets.Count)
						Final((PrimerSet)primerSets[finalIndex], EventArgs.Empty);
				}
			}
			catch(Exception ex)
			{
			}
		}
		#region public methods...
		
		public bool Available
		{
		   get { return available; }
		   set { available = value; }
		}

		/// <summary>
		/// Only stores the index; nothing is repainted until a later redraw.
		/// </summary>
		public int FinalIndex
		{
			get { return finalIndex; }
			set { finalIndex = value; }
		}

		/// <summary>
		/// Goes through RedrawSelection, so it is ignored while the bitmap is missing or the value
		/// is Count or more, and it never raises Selected.
		/// </summary>
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set { RedrawSelection(value); }
		}

		public Image ForwardSequencingPrimerImage
		{
			set { imgFwdSequencingPrimer = value; }
		}

		public Image ReverseSequencingPrimerImage
		{
			set { imgRevSequencingPrimer = value; }
		}

		public Image FinalImage
		{
			set { imgFinal = value; }
		}

		public Image ForwardPCRPrimerImage
		{
			set { imgForwardPCRPrimer = value; }
		}

		public Image ForwardPCRPrimerBiotinImage
		{
			set { imgForwardPCRPrimerBiotin = value; }
		}

		public Image ReversePCRPrimerImage
		{
			set { imgReversePCRPrimer = value; }
		}

		public Image ReversePCRPrimerBiotinImage
		{
			set { imgReversePCRPrimerBiotin = value; }
		}

		/// <summary>
		/// Assigning the same collection again skips the reset but still rechecks the scroll bar
		/// and rebuilds the bitmap.
		/// </summary>
		public PrimerCollection PrimerSets
		{
			get { return this.primerSets; }
			set
			{
				if(this.primerSets != value)
				{
					this.primerSets = value;
					// Zeroed before CheckScrollBars so Value lies within whatever range the new
					// collection produces.
					vScroll.Value = 0;
					selectedIndex = 0;
					finalIndex = 0;
				}
				// Must come before RedrawList, because the bitmap width depends on whether the
				// scroll bar is visible.
				this.CheckScrollBars(); // Check to see if we need to turn on or off the scroll bar
				this.RedrawList();      // Redraw the list to account for the different primer sets
				this.Refresh();	       // Refresh the screen to show the new list forms
			}
		}

		/// <summary>
		/// Only stores the style; OnPaint reads it on each paint.
		/// </summary>
		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get{ return m_3dBorderStyle; }
			set{ m_3dBorderStyle = value; }
		}

		/// <summary>
		/// Check for vertical scroll bar. If the number of primer sets is
		/// larger than the display area, show the scroll bar and set its
		/// range accordingly.
		/// </summary>
		private void CheckScrollBars()
		{
			if(primerSets == null || primerSets.Count == 0)
			{
				vScroll.Minimum = 0;
				vScroll.Maximum = 0;
				vScroll.Value = 0;
				vScroll.Visible = false;
				return;
			}
			// With a height of 200 and 48-pixel rows, 4 rows fit; for 10 sets Maximum becomes 9
			// and LargeChange 4, so the user can scroll up to Value 6, which shows rows 6 to 9.
			int nPrimerSetsVisible = this.Height / PRIMER_SET_HEIGHT;
			vScroll.Minimum = 0;
			if(nPrimerSetsVisible < primerSets.Count)
			{
				vScroll.Maximum = primerSets.Count - 1;
				vScroll.LargeChange = nPrimerSetsVisible; // Allows the bar to shorten depending on the displayed arraylist
				if(!vScroll.Visible) // Only redraw the final if it becomes visible. This has a bug if you turn it off it still thinks it's finalized...
				{
					// The final row is repainted only when the bar switches from hidden to shown;
					// RedrawFinal returns early if no bitmap exists yet.
					vScroll.Visible = true;
					if(finalIndex < primerSets.Count)
						RedrawFinal((PrimerSet)primerSets[finalIndex]); // A hack to redraw to account for the new location...
					else
						RedrawFinal(null); // A hack to redraw to account for the new location...
				}
			}
			else
			{
				vScroll.Maximum = 0;
				vScroll.Visible = false;
			}
		}
		#endregion

		#region context menu methods
		/// <summary>
		/// Builds a new menu on each right-click, so item enabled states reflect the current
		/// Available flag and selection.
		/// </summary>
		private void ShowPopupMenu(int x, int y)
		{
			// If we don't even have a list to do anything, don't show the context menu!
			if(memoryImage == null || primerSets == null || primerSets.Count == 0)
				return; // nothing to do.

			Point mousePosition = new Point(x, y);
			ContextMenu mnu = new ContextMenu();

			MenuItem mnu_MakeFinal = new MenuItem();
			mnu_MakeFinal.Text = "Set As Final";
			mnu_MakeFinal.Index = 0;
			mnu_MakeFinal.Click += new System.EventHandler(this.OnMenuItemFinalClicked);
			mnu.MenuItems.Add(mnu_MakeFinal);

			MenuItem mnu_Details  = new MenuItem();
			mnu_Details.Text = "View Report";
			mnu_Details.Index = 1;
			mnu_Details.Enabled = Available;
			mnu_Details.Click          += new System.EventHandler(this.OnMenuItemDetailsClicked);
			mnu.MenuItems.Add(mnu_Details);

			MenuItem mnu_Delete = new MenuItem();
			mnu_Delete.Text = "Delete Primer Set";
			mnu_Delete.Index = 2;
			mnu_Delete.Click += new System.EventHandler(this.OnMenuItemDeleteClicked);
			if(selectedIndex == finalIndex)	mnu_Delete.Enabled = false; // disables if is the final.
			else								              mnu_Delete.Enabled = Available;	// otherwise enable!
			mnu.MenuItems.Add(mnu_Delete);

			MenuItem mnu_Copy = new MenuItem();
			mnu_Copy.Text = "Copy Primer Set";
			mnu_Copy.Index = 3;
			mnu_Copy.Click += new System.EventHandler(this.OnMenuItemCopyClicked);
			mnu.MenuItems.Add(mnu_Copy);

			MenuItem mnu_CopyAll = new MenuItem();
			mnu_CopyAll.Text = "Copy All Primer Sets";
			mnu_CopyAll.Index = 4;
			mnu_CopyAll.Click += new System.EventHandler(this.OnMenuItemCopyAllClicked);
			mnu.MenuItems.Add(mnu_CopyAll);

			mnu.Show(this, mousePosition);
		}

		/// <summary>
		/// Produces three tab-separated lines without a trailing newline: ID and rounded score,
		/// then each PCR primer with "Biot" in the column of the one that is the same object as
		/// BiotinylatedPrimer, then the sequencing primer with Rev or Fwd from its Reverse flag.
		/// Primer objects are appended through their ToString.
		/// </summary>
		private string formatSetForCopy(PrimerSet pset)
		{
			string output = "ID:\t" + pset.Id + "\t";
			output += "Score:\t" + System.Math.Round(pset.Score,0) + "\r\n";
			output += "PCR Forward:\t" + pset.PCRPrimers.ForwardPrimer.Name  + "\t";
			output += (pset.PCRPrimers.ForwardPrimer == pset.BiotinylatedPrimer) ? "Biot" : "";
			output += "\t" + pset.PCRPrimers.ForwardPrimer + "\r\n";
			output += "PCR Reverse:\t" + pset.PCRPrimers.ReversePrimer.Name + "\t";
			output += (pset.PCRPrimers.ReversePrimer == pset.BiotinylatedPrimer) ? "Biot" : "";
			output += "\t" + pset.PCRPrimers.ReversePrimer + "\r\n";
			output += "Seq Primer:\t" + pset.SequencingPrimer.Name  + "\t";
			output += (pset.SequencingPrimer.Reverse) ? "Rev" : "Fwd";
			output += "\t" + pset.SequencingPrimer;
			return output;
		}
		#endregion

		#region PrimerSetList user drawing functions...
		private void InitializeComponent()
		{
			this.vScroll = new System.Windows.Forms.VScrollBar();
			this.SuspendLayout();
			// 
			// vScroll
			// 
			this.vScroll.Location = new System.Drawing.Point(17, 17);
			this.vScroll.Name = "vScroll";
			this.vScroll.TabIndex = 0;
			this.Controls.Add(this.vScroll);
			this.ResumeLayout();
		}

		/// <summary>
		/// Full rebuild of the bitmap at the current width; the scroll bar's visibility must
		/// already be settled by CheckScrollBars, since it decides whether the bar's width is
		/// subtracted.
		/// </summary>
		public void RedrawList()
		{
			if(primerSets == null || primerSets.Count == 0)
			{
				memoryImage = null;         
				return;
			}

			int displayWidth;
			if(vScroll.Visible)
				displayWidth = this.Width - vScroll.Width;
			else
				displayWidth = this.Width;
			// One row per set: 10 sets with 48-pixel rows give a bitmap 480 pixels tall.
			int displayHeight = primerSets.Count * PRIMER_SET_HEIGHT;
			memoryImage = new Bitmap(displayWidth, displayHeight);        
			Graphics g = Graphics.FromImage( memoryImage );
			g.Clear(this.BackColor); // Start with a clear graphic card...
			stringSize = g.MeasureString("W", fntSequence); // Used later to hold the size of most letters..

			for(int i=0; i < primerSets.Count; i++)
			{
				try
				{
					PrimerSet ps   = (PrimerSet)primerSets[i];
					Rectangle rc   = new Rectangle(0, i * PRIMER_SET_HEIGHT, displayWidth, PRIMER_SET_HEIGHT);
					// This overload decides the final mark from the active assay window's results,
					// not from finalIndex.
					DrawPrimerSet (g, rc,  ps, i == selectedIndex);
				}
				catch(Exception ex)
				{
					// A row that throws stops the loop, leaving that row and all later rows as the
					// plain background color.
					break;
				}
			}
			g.Dispose ();
		}

		/// <summary>
		/// Draws the left, bottom and right edges only; the top edge gets no line.
		/// </summary>
		private void Draw3DBorder(Graphics g)
		{
			g.DrawLine(SystemPens.ControlDarkDark,  ClientRectangle.X, ClientRectangle.Top, ClientRectangle.X, ClientRectangle.Bottom);
			g.DrawLine(SystemPens.ControlLightLight,ClientRectangle.X, ClientRectangle.Bottom - 1, ClientRectangle.Right, ClientRectangle.Bottom - 1);
			g.DrawLine(SystemPens.ControlLight,     ClientRectangle.X, ClientRectangle.Bottom - 2, ClientRectangle.Right, ClientRectangle.Bottom - 2);
			g.DrawLine(SystemPens.ControlLightLight,ClientRectangle.Right - 1, ClientRectangle.Top, ClientRectangle.Right - 1, ClientRectangle.Bottom);
			g.DrawLine(SystemPens.ControlLight,     ClientRectangle.Right - 2, ClientRectangle.Top, ClientRectangle.Right - 2, ClientRectangle.Bottom);
		}

		/// <summary>
		/// Repaints the old row unhighlighted first and the new row highlighted second, so
		/// selecting the current row leaves it highlighted. Afterwards it scrolls when the new row
		/// lies outside the visible window.
		/// </summary>
		private void RedrawSelection(int newSelection)
		{
			if(memoryImage == null || primerSets == null || primerSets.Count == 0 || newSelection >= primerSets.Count)
				return; // Nothing to do here...

			int oldSelection = selectedIndex;
			selectedIndex = newSelection;
			Graphics g = Graphics.FromImage( memoryImage );

			int displayWidth;
			if(vScroll.Visible) displayWidth = this.Width - vScroll.Width;
			else                displayWidth = this.Width;
			Rectangle rc  = new Rectangle(0, oldSelection * PRIMER_SET_HEIGHT, displayWidth, PRIMER_SET_HEIGHT);
			try
			{ 
				PrimerSet ps = (PrimerSet)primerSets[oldSelection];
				DrawPrimerSet(g, rc, ps, false); 
			} 
			catch { }
			rc = new Rectangle(0, selectedIndex * PRIMER_SET_HEIGHT, displayWidth, PRIMER_SET_HEIGHT);
			try
			{ 
				DrawPrimerSet(g, rc, (PrimerSet)primerSets[selectedIndex], true); 
			} 
			catch { }

			g.Dispose();

			try
			{
				// Visible rows are Value up to Value + LargeChange - 1: with Value 2 and
				// LargeChange 4, selecting row 6 triggers scrolling.
				if(selectedIndex < vScroll.Value || selectedIndex >= vScroll.Value + vScroll.LargeChange)
					this.EnsureVisible((PrimerSet)primerSets[selectedIndex]);
			}
			catch{}
			this.Refresh();
		}

		/// <summary>
		/// Scrolls so the set appears one row below the top: a set at index 7 sets Value to 6,
		/// while index 0 gives -1, which is below Minimum and leaves the bar alone.
		/// </summary>
		public void EnsureVisible(PrimerSet ps)
		{
			if(ps != null)
			{
				int index = primerSets.IndexOf(ps);
				// This draws the selected primer up one item so as to show the next one
				// That way the User knows where to scroll through the list to
				index = index - 1;
				if(index <= vScroll.Maximum && index >= vScroll.Minimum)
					vScroll.Value = index;
			}
		}

		/// <summary>
		/// Finds the new final by reference and repaints the old final row without the mark and the
		/// new one with it, passing each row's selection state so any highlight survives. It calls
		/// the five-argument overload directly, so the mark follows finalIndex here.
		/// </summary>
		public void RedrawFinal(PrimerSet newFinal)
		{
			if(memoryImage == null || primerSets == null || primerSets.Count == 0) return; // Nothing to do here...

			int oldFinalIndex = finalIndex;
			finalIndex = -1;
			int i = 0;
			foreach(PrimerSet ps in primerSets)
			{
				if(ps == newFinal)
				{
					finalIndex = i;
					break;
				}
				i++;
			}
			Graphics g = Graphics.FromImage( memoryImage );

			int displayWidth;
			if(vScroll.Visible) displayWidth = this.Width - vScroll.Width;
			else                displayWidth = this.Width;
			if(finalIndex != oldFinalIndex)
			{
				// Back colors need to be rewritten.
				Rectangle rc = new Rectangle(0, oldFinalIndex * PRIMER_SET_HEIGHT, displayWidth, PRIMER_SET_HEIGHT);
				try
				{
					DrawPrimerSet(g, rc,  (PrimerSet)primerSets[oldFinalIndex], false, oldFinalIndex == selectedIndex); 
				}
				catch{}
			}
			Rectangle rc1 = new Rectangle(0, finalIndex * PRIMER_SET_HEIGHT, displayWidth, PRIMER_SET_HEIGHT);
			if(finalIndex != -1)
			{
				try
				{
					DrawPrimerSet(g, rc1,  (PrimerSet)primerSets[finalIndex], true, finalIndex == selectedIndex); 
				}
				catch{}
			}
			g.Dispose();
			this.Refresh();
		}
   
		/// <summary>
		/// The active assay window is checked first, so a missing window gives no mark instead of
		/// an exception.
		/// </summary>
		private void DrawPrimerSet(Graphics g, Rectangle rect, PrimerSet ps, bool bolSelected)
		{
			try
			{
				if(SingletonEventManager.Instance.ActiveAssayWindow != null && ps == SingletonEventManager.Instance.ActiveAssayWindow.AssayObject.Results.FinalPrimerSet)
					DrawPrimerSet(g, rect, ps, true, bolSelected);
				else
					DrawPrimerSet(g, rect, ps, false, bolSelected);

			}
			catch{ }
		}

		/// <summary>
		/// The left strip, as wide as the row is tall, holds the quality color, id, score, edit
		/// star and final image. To its right, three text lines show forward PCR, reverse PCR and
		/// sequencing primers, each as an icon at separator + 1, a name of up to four characters at
		/// separator + 14, and the sequence at separator + 45.
		/// </summary>
		private void DrawPrimerSet(Graphics g, Rectangle rect, PrimerSet ps, bool bolFinal, bool bolSelected)
		{
			int separator     = PRIMER_SET_HEIGHT;
			int chkBoxSide    = 4; // How big the check box is...
			float top         = rect.Top + 3;
			if(ps != null)
			{
				DrawBackground(g, rect, bolSelected);
				DrawQualityColor(g, rect, ps, separator);
				DrawBorders(g, rect, separator);
				if(bolFinal)
					DrawFinal(g, rect, separator);


				int fontHeight = (int)fntSequence.GetHeight();
				int start = fontHeight/2 + 3 ;
				
				// Forward PCR Primer
				if(!ps.SequencingPrimer.Reverse && imgForwardPCRPrimer != null) 
					g.DrawImage(imgForwardPCRPrimer, separator+1, rect.Top + start);
				else if(ps.SequencingPrimer.Reverse && imgForwardPCRPrimerBiotin != null) 
					g.DrawImage(imgForwardPCRPrimerBiotin, separator+1, rect.Top + start);
				if(ps.PCRPrimers.ForwardPrimer.Name != null)
				{
					int length;
					// chkBoxSide also caps the name length, so a name "Primer12" is drawn as
					// "Prim".
					if(ps.PCRPrimers.ForwardPrimer.Name.Length > chkBoxSide)
						length = chkBoxSide;
					else
						length = ps.PCRPrimers.ForwardPrimer.Name.ToString().Length;
					g.DrawString(ps.PCRPrimers.ForwardPrimer.Name.ToString().Substring(0,length), fntSequence, Brushes.Black, separator + 14, top);
				}
				DrawPrimer(g, ps.PCRPrimers.ForwardPrimer.ToString(), separator + 20, top);
				
				// Text advances by the measured "W" height while icons advance by the font height,
				// so the two offsets can drift apart.
				top+=stringSize.Height;
				start+=fontHeight;

				// Reverse PCR Primer
				if(ps.SequencingPrimer.Reverse && imgReversePCRPrimer != null)
					g.DrawImage(imgReversePCRPrimer, separator+1, rect.Top + start);
				else if(!ps.SequencingPrimer.Reverse && imgReversePCRPrimerBiotin != null) 
					g.DrawImage(imgReversePCRPrimerBiotin, separator+1, rect.Top + start);
				if(ps.PCRPrimers.ReversePrimer.Name != null)
				{
					int length;
					if(ps.PCRPrimers.ReversePrimer.Name.Length > chkBoxSide)
						length = chkBoxSide;
					else
						length = ps.PCRPrimers.ReversePrimer.Name.ToString().Length;
					g.DrawString(ps.PCRPrimers.ReversePrimer.Name.Substring(0,length), fntSequence, Brushes.Black, separator + 14, top);
				}
				DrawPrimer(g, ps.PCRPrimers.ReversePrimer.ToString(), separator + 20, top);

				top+=stringSize.Height;
				start+=fontHeight;

				// Sequencing Primer
				if(ps.SequencingPrimer.Reverse && imgRevSequencingPrimer != null)
					g.DrawImage(imgRevSequencingPrimer, separator+1, rect.Top + start);
				else if(!ps.SequencingPrimer.Reverse && imgFwdSequencingPrimer != null) 
					g.DrawImage(imgFwdSequencingPrimer, separator+1, rect.Top + start);
				if(ps.SequencingPrimer.Name != null)
				{
					int length;
					if(ps.SequencingPrimer.Name.ToString().Length > chkBoxSide)
						length = chkBoxSide;
					else
						length = ps.SequencingPrimer.Name.ToString().Length;
					g.DrawString(ps.SequencingPrimer.Name.ToString().Substring(0,length), fntSequence, Brushes.Black, separator + 14, top);
				}
				DrawPrimer(g, ps.SequencingPrimer.ToString(), separator + 20, top);

				// Score
				g.DrawString(Convert.ToInt32(ps.Score).ToString(), fntConfidence, Brushes.Black, 1, rect.Top + 24);
				g.DrawString("#" + ps.Id.ToString(), fntConfidence, Brushes.Black, 1, rect.Top + 2);
				// Manual Edit Star...
				if(ps.ManualEdited) g.DrawString("*", fntEdited, Brushes.Black, -1, rect.Top + 8);
				if(bolFinal && imgFinal != null) g.DrawImage(imgFinal, 14,rect.Top + 12);
			}
		}
		#region String formatting methods
		/// <summary>
		/// Text starts 25 pixels right of intSeparator; charWidth is half the width of a measured
		/// "W" and sets how many characters AdjustPrimer keeps.
		/// </summary>
		private void DrawPrimer(Graphics g, string primer, int intSeparator, float yTop)
		{
			float charWidth;
			Font courierNew10 = new Font(FontFamily.GenericMonospace, 8);
			charWidth = g.MeasureString("W", courierNew10).Width * 1f / 2f; // Copy paste method to adjust the space!
			g.DrawString(AdjustPrimer(primer, intSeparator, charWidth), courierNew10, Brushes.Black, intSeparator + 25, yTop);
		}

		private string AdjustPrimer(string primer, int separator, float charWidth)
		{
			string primerOut;
			// Uses the control's Width, not the bitmap's: Width 400, separator 68 and charWidth 3
			// give (400 - 68 - 85) / 3 = 82 characters, so longer sequences are cut to 82 plus an
			// ellipsis.
			int numberOfCharacters = (Width - separator - 85) / (int)charWidth;
			if(numberOfCharacters > 0)
			{
				if(numberOfCharacters < primer.Length)
					primerOut = primer.Substring(0, numberOfCharacters) + "…"; // Chop off the excess and show continued text
				else
					primerOut = primer; // it all fits...
			}
			else
				primerOut = "";
			return primerOut;
		}
		#endregion		
		private void DrawBackground(Graphics g, Rectangle rect, bool selected)
		{
			if(selected)
				g.FillRectangle(SelectedItemBrush, 0, rect.Top, rect.Width, rect.Height);
			else
				g.FillRectangle(Brushes.White, 0, rect.Top, rect.Width, rect.Height);
		}

		/// <summary>
		/// Public and static, so other code can change these colors, and the change shows in rows
		/// drawn afterwards.
		/// </summary>
		public static Color HighQualityColor	 = Color.FromArgb(189,208,245);
		public static Color MediumQualityColor = Color.FromArgb(252,232,171);
		public static Color LowQualityColor    = Color.FromArgb(255,198,140);
		public static Color DiscardQualityColor= Color.FromArgb(204,051,051);
		/// <summary>
		/// Compares the score from the highest threshold down and uses the first band it reaches;
		/// anything below QLowMin gets the discard color.
		/// </summary>
		private void DrawQualityColor(Graphics g, Rectangle rect, PrimerSet ps, int separator)
		{
			SolidBrush brush;
			if(System.Convert.ToInt32(ps.Score) >= Scoring.QHighMin)
				brush = new SolidBrush(HighQualityColor);
			else if(System.Convert.ToInt32(ps.Score) >= Scoring.QMediumMin)
				brush = new SolidBrush(MediumQualityColor);
			else if(System.Convert.ToInt32(ps.Score) >= Scoring.QLowMin)
				brush = new SolidBrush(LowQualityColor);
			else
				brush = new SolidBrush(DiscardQualityColor);
			// The strip stops two pixels short of the separator, where DrawBorders draws its
			// divider line.
			g.FillRectangle(brush, 0, rect.Top, separator -2, rect.Height); // Leave room for a border...
			brush.Dispose();
			brush = null;
		}

		/// <summary>
		/// Outlines the row and draws a vertical divider at separator - 2 between the colored strip
		/// and the text; adjacent rows share the line at each row's bottom edge.
		/// </summary>
		private void DrawBorders(Graphics g, Rectangle rect, int separator)
		{
			g.DrawLine(Pens.Gray,   0,          rect.Top,       0,          rect.Top + rect.Height);
			g.DrawLine(Pens.Gray,   0,          rect.Top + rect.Height, rect.Width, rect.Top + rect.Height);
			g.DrawLine(Pens.Gray,   rect.Width, rect.Top + rect.Height, rect.Width, rect.Top);
			g.DrawLine(Pens.Gray,   rect.Width, rect.Top,       0,          rect.Top);
			g.DrawLine(Pens.Gray,   separator -2,  rect.Top,       separator -2,  rect.Top + rect.Height);
		}

		/// <summary>
		/// Draws a 3-pixel gray frame inside the row's bounds, on top of the background and quality
		/// strip already drawn.
		/// </summary>
		private void DrawFinal(Graphics g, Rectangle rect, int separator)
		{
			Pen selectedPen;
			int boxSide		= 3;
			selectedPen = new Pen(Color.Gray, boxSide);
			g.DrawRectangle(selectedPen, 1, rect.Top + 1, rect.Width - boxSide*2 - 1, rect.Height -2);
		}
		#endregion PrimerSetList user drawing methods...
	}

}
