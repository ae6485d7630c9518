/*
 * Builds an editing grid from an XML settings tree. Assigning SettingsXml walks the tree
 * recursively and creates one ComboBox, CheckBox or TextBox per editable node, stacking them in
 * fixed-height rows below a caption row. Each editor keeps its XML node in Tag, and its handlers
 * write edited values straight back into that node, so the caller's XmlNode serves as the model.
 * OnPaint draws the names, row lines, selection and expand box into a bitmap the size of the
 * scroll area, while the editors sit as child controls in the value column. Dragging the column
 * divider moves every editor through ColumnWidth.
 */
using System;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
namespace Telvonix.Gui.Controls {
	/// <summary>
	/// Rows are cellHeight pixels tall and row 0 is the caption, so the editor at list index i
	/// occupies the band starting at y=(i+1)*18.
	/// </summary>
	public class SettingsGrid : System.Windows.Forms.UserControl {
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Root of the settings tree being edited; the editors modify its descendants in place.
		/// </summary>
		private XmlNode xmlSettings = null;
		/// <summary>
		/// Pixel x of the divider between the names and the editors.
		/// </summary>
		private int nameColumnWidth = 120;
		private const int cellHeight = 18;

		private int selectedRowIndex = 0;
		/// <summary>
		/// True from a left press on the divider until the next mouse-up; while set, mouse moves
		/// drive ColumnWidth and scrollbar updates are held back.
		/// </summary>
		private bool resizingColumns = false;
		private bool expanded = true;
		/// <summary>
		/// Editors in row order; a control's position in this list is its row index, which OnPaint,
		/// OnMouseDown and OnControlGotFocus all rely on.
		/// </summary>
		private System.Collections.ArrayList settingsComponents = new ArrayList();
		/// <summary>
		/// Last known primer-flag values as lower-case text, kept so OnBoolCheckedChanged can stop
		/// both from being false at once.
		/// </summary>
		private string generateForwardPrimers = "true";
		private string generateReversePrimers = "true";
		private string caption = null;
		public SettingsGrid() {
			InitializeComponent();
		}
		[Description("Gets or sets the caption for this node set")]
		public string Caption {
			get {
				return caption;
			}
			set {
				caption = value;
				Refresh();
			}
		}
		[Description("Gets or sets whether the node is expanded or not")]
		public bool Expanded {
			get {
				return expanded;
			}
			set {
				expanded = value;
				foreach(Control c in settingsComponents) {
					c.Visible = value;
				}
				Refresh();
			}
		}
		[Description("Gets or sets the column width")]
		public int ColumnWidth {
			get {
				return nameColumnWidth;
			}
			set {
				// Example: with Width 300, a value of 20 becomes 50 and 280 becomes 250; if Width
				// is under 100, Min yields less than 50 and Max then forces 50.
				this.nameColumnWidth = Math.Max(50, Math.Min(Width-50, value));
				int w = Math.Max(Width, AutoScrollMinSize.Width);;
				SuspendLayout();
				foreach(Control c in settingsComponents) {
					// ComboBoxes sit 1 pixel right of the divider and other editors 6, matching
					// ParseXml; AutoScrollPosition.X is negative when scrolled, so adding it
					// shifts editors left along with the painted grid.
					if(c is ComboBox) {
						c.Left = nameColumnWidth+1+AutoScrollPosition.X;
						c.Width = w-nameColumnWidth-2;
					}
					else {
						c.Left = nameColumnWidth+6+AutoScrollPosition.X;
						c.Width = w-nameColumnWidth-8;
					}
				}
				ResumeLayout();
				Refresh();
			}
		}
		[Description("Gets or sets the settings xml document to be displayed")]
		public XmlNode SettingsXml {
			get {
				return xmlSettings;
			}
			set {
				xmlSettings = value;
				SuspendLayout();
				try {
					if(settingsComponents != null) {
						foreach(Control c in settingsComponents) {
							Controls.Remove(c);
						}
					}
					// The scroll position is reset before parsing because ParseXml places editors
					// in unscrolled coordinates.
					AutoScrollPosition = new Point(0,0);
					AutoScrollMinSize = new Size(0,0);
					this.settingsComponents = new ArrayList();
					ParseXml(xmlSettings, 0);
					selectedRowIndex = 0;
					if(settingsComponents.Count > 0) {
						// Width covers the name column plus the first editor, height covers the
						// caption plus one row per editor: 5 editors need 18*6 = 108 pixels.
						AutoScrollMinSize = new Size(nameColumnWidth+((Control)settingsComponents[0]).Width, cellHeight*(settingsComponents.Count+1));
					}
					else {
						AutoScrollMinSize = new Size(0,0);
					}
					foreach(Control c in settingsComponents) {
						c.BackColor = Color.White;
						this.Controls.Add(c);
					}
				}
				catch {
				}
				ResumeLayout();
				this.Refresh();
			}
		}
		/// <summary>
		/// Cancelling keeps focus in the box and skips OnIntegerValidated, so the XML node keeps
		/// its previous value.
		/// </summary>
		private void OnIntegerValidating(object o, System.ComponentModel.CancelEventArgs args) {
			try {
				int.Parse(((TextBox)o).Text);
			}
			catch {
				MessageBox.Show("Entered value must be an integer.");
				((TextBox)o).SelectAll();
				args.Cancel = true;
			}
		}
		private void OnIntegerValidated(object sender, System.EventArgs e) {
			XmlNode n = (XmlNode)((TextBox)sender).Tag;
			n.InnerText = ((TextBox)sender).Text;
		}
		private void OnTextBoxLostFocus(object sender, System.EventArgs e) {
		}
		/// <summary>
		/// Commas count as decimal points and parsing uses a fixed culture, so the result does not
		/// depend on the user's locale.
		/// </summary>
		private void OnFloatValidating(object o, System.ComponentModel.CancelEventArgs args) {
			try {
				string t = ((TextBox)o).Text.Replace(",", ".");
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
				float.Parse(t, ci); 
			}
			catch {
				MessageBox.Show("Entered value must be a decimal value.");
				((TextBox)o).SelectAll();
				args.Cancel = true;
			}
		}
		/// <summary>
		/// Stores the value with dots and writes it back so the box shows exactly what was saved.
		/// </summary>
		private void OnFloatValidated(object sender, System.EventArgs e) {
			XmlNode n = (XmlNode)((TextBox)sender).Tag;
			n.InnerText = ((TextBox)sender).Text.Replace(",", ".");
			((TextBox)sender).Text = n.InnerText;
		}
		private void OnFloatKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			if(e.KeyChar == ',') {
				((TextBox)sender).SelectedText = ".";
				e.Handled = true;
			}
		}
		private void OnControlGotFocus(object o, System.EventArgs args) {
			// Maps the editor's top back to a row; integer division drops the few-pixel offset
			// inside the row, e.g. a TextBox at Top 57 unscrolled gives 57/18-1 = 2.
			selectedRowIndex = (((Control)o).Top-AutoScrollPosition.Y)/cellHeight-1;
			if(o is TextBox) {
				((TextBox)o).SelectAll();
			}
			Refresh();
		}
		private void HandleListSelection(object sender, System.EventArgs args) {
			XmlNode n = (XmlNode)((ComboBox)sender).Tag;
			n.SelectSingleNode("Selected").InnerText = (string)((ComboBox)sender).SelectedItem;
		}
		private void OnBoolCheckedChanged(object sender, System.EventArgs e) {
			XmlNode n = (XmlNode)((CheckBox)sender).Tag;
			string s = ((CheckBox)sender).Checked.ToString().ToLower();
			// If clearing one primer flag would leave both false, the box is re-checked and "true"
			// is stored; e.g. with reverse already false, unchecking forward writes true.
			if(n.Name.Equals("GenerateForwardPrimers")) {
				generateForwardPrimers = s;
				if(s.Equals("false") && generateReversePrimers.Equals("false")) {
					((CheckBox)sender).CheckState = CheckState.Checked;
					s = "true";
				}
			}
			if(n.Name.Equals("GenerateReversePrimers")) {
				generateReversePrimers = s;
				if(s.Equals("false") && generateForwardPrimers.Equals("false")) {
					((CheckBox)sender).CheckState = CheckState.Checked;
					s = "true";
				}
			}
			n.InnerText = s;
		}
		/// <summary>
		/// Appends editors for the node's children and returns the next free row index, so nested
		/// settings follow earlier rows. A child gets an editor when its editable attribute is
		/// "true" and its type is list, bool, int or float.
		/// </summary>
		private int ParseXml(XmlNode inXmlSettings, int startIndex) {
			if(inXmlSettings == null) {
				return startIndex;
			}
			// Editor widths are based on at least 150 pixels.
			int w = Math.Max(this.Width, 150);
			int h = Math.Max(this.Height, 100);
			int index = startIndex;
			foreach(XmlNode n in inXmlSettings.ChildNodes) {
				try {
					// Text and comment nodes have null Attributes, so they throw here and the
					// outer catch skips them.
					XmlNode editable = n.Attributes.GetNamedItem("editable");
					if(editable != null && editable.InnerText.ToLower().Equals("true")) {
						try {
							string type = n.Attributes.GetNamedItem("type").InnerText.ToLower();
							if(type.Equals("list")) {
								Rectangle r = new Rectangle(nameColumnWidth+1, (index+1)*cellHeight, w-nameColumnWidth-2, cellHeight);
								ComboBox cb = new ComboBox();
								XmlNodeList options = n.SelectNodes("Option");
								foreach(XmlNode opt in options) {
									cb.Items.Add(opt.InnerText);
									// The option matching the Selected child's text becomes the
									// initial choice; with duplicate options the last one wins.
									// The change handler is attached afterwards, so this produces
									// no write-back.
									if(n.SelectSingleNode("Selected").InnerText.Equals(opt.InnerText)) {
										cb.SelectedIndex = cb.Items.Count-1;
									}
								}
								cb.DropDownStyle = ComboBoxStyle.DropDownList;
								cb.SelectedIndexChanged += new EventHandler(this.HandleListSelection);
								cb.Tag = n;
								cb.Bounds = r;
								cb.GotFocus += new EventHandler(this.OnControlGotFocus);
								settingsComponents.Add(cb);
								index++;
							}
							else if(type.Equals("bool")) {
								Rectangle r = new Rectangle(nameColumnWidth+6, (index+1)*cellHeight+1, w-nameColumnWidth-8, 17);
								CheckBox cb = new CheckBox();
								cb.Bounds = r;
								cb.Text = "";
								// bool.Parse throws on text other than true or false, which sends
								// the node to the recursive catch path and creates no checkbox.
								cb.Checked = bool.Parse(n.InnerText);
								cb.Tag = n;
								cb.GotFocus += new EventHandler(this.OnControlGotFocus);
								cb.CheckedChanged += new EventHandler(this.OnBoolCheckedChanged);
								// The primer flags are seeded from the XML so the both-false rule
								// starts from the stored values.
								if(n.Name.Equals("GenerateForwardPrimers")) {
									generateForwardPrimers = n.InnerXml;
								}
								if(n.Name.Equals("GenerateReversePrimers")) {
									generateReversePrimers = n.InnerXml;
								}
								settingsComponents.Add(cb);
								index++;
							}	
							else if(type.Equals("int") || type.Equals("float")) {
								Rectangle r = new Rectangle(nameColumnWidth+6, (index+1)*cellHeight+3, w-nameColumnWidth-8, cellHeight);
								TextBox tb = new TextBox();
								tb.BorderStyle = BorderStyle.None;
								tb.Bounds = r;
								tb.Text = n.InnerText;
								tb.Tag = n;
								tb.GotFocus += new EventHandler(OnControlGotFocus);
								if(type.Equals("int")) {
									tb.Validating += new System.ComponentModel.CancelEventHandler(OnIntegerValidating);
									tb.Validated += new EventHandler(OnIntegerValidated);
								}
								else {
									tb.Validating += new System.ComponentModel.CancelEventHandler(this.OnFloatValidating);
									tb.Validated += new EventHandler(OnFloatValidated);
									tb.KeyPress += new KeyPressEventHandler(this.OnFloatKeyPress);
								}
								settingsComponents.Add(tb);
								index++;
							}
						}	
						catch(System.Exception) {
							// If an editor cannot be built, for example because the type attribute
							// is missing, the node is treated as a container and its children are
							// parsed.
							index = ParseXml(n, index);
						}
					}
					else {
						// A non-editable node is descended into only if it has several children or
						// a non-text child, so plain-text leaves are skipped.
						if(n.ChildNodes.Count > 1 || (n.ChildNodes.Count > 0 && !(n.ChildNodes[0] is XmlText))) {
							index = ParseXml(n, index);
						}
					}
				}
				catch {
				}
			}	
			return index;
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			// Pointer within one pixel of the divider in content coordinates: -1, 0 or +1.
			if(e.X-AutoScrollPosition.X > nameColumnWidth-2 && e.X-AutoScrollPosition.X < nameColumnWidth+2) {
				Cursor= Cursors.VSplit;
			}
			else {
				Cursor = Cursors.Default;
			}
			if(resizingColumns) {
				this.ColumnWidth = e.X-AutoScrollPosition.X;
				this.Refresh();
			}
			base.OnMouseMove (e);
		}
		protected override void AdjustFormScrollbars(bool displayScrollbars) {
			if(resizingColumns) {
				return;
			}
			base.AdjustFormScrollbars (displayScrollbars);
		}
		protected override void OnMouseDown(MouseEventArgs e) {
			if(e.Button == MouseButtons.Left) {
				// The top-left 11 by 14 pixels hold the expand box.
				if(e.X-AutoScrollPosition.X < 11 && e.Y-AutoScrollPosition.Y < 14) {
					Expanded = !Expanded;
				}
				else if(e.X-AutoScrollPosition.X > nameColumnWidth-2 && e.X-AutoScrollPosition.X < nameColumnWidth+2) {
					resizingColumns = true;
				}
				else if(e.X-AutoScrollPosition.X < nameColumnWidth) {
					// A click in the name column selects the row under it: y=40 unscrolled gives
					// 40/18-1 = 1, and the caption row gives -1, which is ignored.
					int newSelectedRowIndex = (e.Y-AutoScrollPosition.Y)/cellHeight-1;
					if(settingsComponents != null && newSelectedRowIndex > -1 && newSelectedRowIndex < settingsComponents.Count) {
						this.selectedRowIndex = newSelectedRowIndex;
						((Control)settingsComponents[newSelectedRowIndex]).Focus();
					}
				}
			}
			base.OnMouseDown (e);
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			resizingColumns = false;
			base.OnMouseUp (e);
		}
		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			if(settingsComponents != null && settingsComponents.Count > 0) {
				foreach(Control c in settingsComponents) {
					// Editors stretch to the right edge, minus 16 pixels while a vertical
					// scrollbar is shown, and stay at least 25 wide.
					if(VScroll) {
						c.Width = Math.Max(25, Width-c.Left-16);
					}
					else {
						c.Width = Math.Max(25, Width-c.Left);
					}
				}
				AutoScrollMinSize = new Size(nameColumnWidth+((Control)settingsComponents[0]).Width, cellHeight*(settingsComponents.Count+1));
			}
			Refresh();
		}
		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus (e);
			Refresh();
		}
		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus (e);
			Refresh();
		}
		/// <summary>
		/// OnPaint covers the whole area itself, so the background pass is skipped.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}
		protected override void OnPaint(PaintEventArgs e) {
			SolidBrush focus = new SolidBrush(Color.FromArgb(49,106,197));
			SolidBrush cellBackground = new SolidBrush(Color.FromArgb(212,208,200));
			SolidBrush captionColor = new SolidBrush(Color.FromArgb(172,168,153));
			Pen cellBorder = new Pen(cellBackground);
			// Content is rendered into a bitmap the size of the scroll area and drawn at the
			// scroll offset, so the painted rows move with the editors.
			int w = Math.Max(Width, AutoScrollMinSize.Width);
			int h = Math.Max(Height, AutoScrollMinSize.Height);
			Bitmap bmp = new Bitmap(w,h);
			Graphics graph = Graphics.FromImage(bmp);
			graph.Clear(Color.White);
			graph.FillRectangle(cellBackground,0,0,w,cellHeight);
			if(caption != null) {
				graph.DrawString(caption, Font, captionColor, 20, 2);
				// Expanded shades the left gutter down through the last row; when collapsed, the
				// vertical stroke turns the minus into a plus.
				if(Expanded && settingsComponents != null) {
					graph.FillRectangle(cellBackground,0,0,cellHeight, cellHeight*(settingsComponents.Count+1)+1);
				}
				else {
					graph.DrawLine(Pens.Black, 7, 6, 7, 10);
				}
				graph.DrawRectangle(Pens.Black, 3, 4, 8, 8);
				graph.DrawLine(Pens.Black, 5, 8, 9, 8);
			}
			try {
				if(Expanded) {		
					int filledElement = 0;
					foreach(Control c in settingsComponents) {
						XmlNode n = (XmlNode)c.Tag;
						try {
							// A node without a name attribute throws here; its drawing is skipped,
							// but filledElement still advances, so later rows stay aligned with
							// their editors.
							string name = ((XmlNode)n.Attributes["name"]).InnerText;
							if(filledElement == selectedRowIndex) {
								// ContainsFocus is true when this control or one of its editors
								// has focus.
								if(ContainsFocus) {
									graph.FillRectangle(focus,cellHeight,(filledElement+1)*cellHeight,w,cellHeight);
									graph.DrawString(name, Font, Brushes.White, 20, (filledElement+1)*cellHeight+2);
								}
								else {
									graph.FillRectangle(cellBackground,cellHeight,(filledElement+1)*cellHeight,w,cellHeight);
									graph.DrawString(name, Font, Brushes.Black, 20, (filledElement+1)*cellHeight+2);
								}
							}
							else {
								graph.DrawString(name, Font, Brushes.Black, 20, (filledElement+1)*cellHeight+2);
							}
							// Clears the value column behind the editor and draws the row's top
							// and bottom lines.
							graph.FillRectangle(Brushes.White,nameColumnWidth+1,(filledElement+1)*cellHeight, w, cellHeight);
							graph.DrawLine(cellBorder,cellHeight,(filledElement+1)*cellHeight,w,(filledElement+1)*cellHeight);
							graph.DrawLine(cellBorder,cellHeight,(filledElement+2)*cellHeight,w,(filledElement+2)*cellHeight);
						}
						catch(System.Exception) {
						}
						filledElement++;
					}
					graph.DrawLine(cellBorder,nameColumnWidth, cellHeight, nameColumnWidth, (filledElement+1)*cellHeight);
				}
			}
			catch(System.Exception z) {
				System.Console.WriteLine(z.ToString());
			}
			graph.DrawRectangle(Pens.DarkGray,0,0,w-1,h-1);
			e.Graphics.DrawImage(bmp, AutoScrollPosition.X, AutoScrollPosition.Y);
			graph.Dispose();
			bmp.Dispose();
			cellBorder.Dispose();
			focus.Dispose();
			cellBackground.Dispose();
			captionColor.Dispose();
		}
		protected override void Dispose( bool disposing ) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose (disposing);
		}
		private void InitializeComponent() {
			// 
			// SettingsGrid
			// 
			this.Name = "SettingsGrid";
			this.Size = new System.Drawing.Size(312, 116);

		}
	}
}
