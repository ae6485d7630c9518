/*
 * Places a line-number display to the left of a sequence text box inside a scrolling user control.
 * Both boxes are made at least as tall as the control and grow with the text box's reported
 * height, so the user control scrolls instead of the boxes. The text box's own scroll events are
 * turned into scroll offsets for the whole control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.Gui.Controls
{
	/// <summary>
	/// Summary description for SequenceEditControl.
	/// </summary>
	public class SequenceEditControl : System.Windows.Forms.UserControl
	{
		private ExtendedRichTextBox tbSequence;
		private LineNumberDisplay tbLineNumber;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SequenceEditControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Rows to display
			tbLineNumber.Height = 10000;
			tbSequence.Height = 10000;

			// The text box is linked to the line-number display so the two stay in step.
			tbSequence.SetLineTextBox( tbLineNumber );
			tbSequence.ScrollEvent += new CustomScrollEventHandler(EditTextBox_Scroll);
			tbSequence.HeightChanged += new EventHandler(OnMaxLengthChanged);
		}
		
		public void SetSequence(Template t)
		{
			tbSequence.SetSequence( t );
		}

		

		private void OnMaxLengthChanged(object o, EventArgs e)
		{
			// Both boxes take the larger of the reported height and the control's height; for
			// example, a reported 900 in a 712-high control gives 900, and a reported 300 gives
			// 712.
			if( e is ControlHeightEventArgs )
			{
				if( ((ControlHeightEventArgs)e).Height > this.Height )
				{
					tbLineNumber.Height = ((ControlHeightEventArgs)e).Height;
				}
				else
				{
					tbLineNumber.Height = this.Height;
				}
				
				
				if( ((ControlHeightEventArgs)e).Height > this.Height )
				{
					tbSequence.Height = ((ControlHeightEventArgs)e).Height;
				}
				else
				{
					tbSequence.Height = this.Height;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbSequence = new ExtendedRichTextBox();
			this.tbLineNumber = new LineNumberDisplay();
			this.SuspendLayout();
			// 
			// tbSequence
			// 
			this.tbSequence.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tbSequence.HideSelection = false;
			this.tbSequence.Location = new System.Drawing.Point(56, 0);
			this.tbSequence.MaxLength = 10000;
			this.tbSequence.Name = "tbSequence";
			this.tbSequence.Notation = Telvonix.SequenceFramework.Sequence.SequenceOutputNotation.AsTyped;
			this.tbSequence.ScrollBars = RichTextBoxScrollBars.None;
			this.tbSequence.SequenceOffset = 0;
			this.tbSequence.Size = new System.Drawing.Size(200, 712);
			this.tbSequence.TabIndex = 1;
			this.tbSequence.Template = null;
			this.tbSequence.Text = "";
			this.tbSequence.WordWrap = false;
			// 
			// tbLineNumber
			// 
			this.tbLineNumber.Enabled = false;
			this.tbLineNumber.Location = new System.Drawing.Point(0, 0);
			this.tbLineNumber.Name = "tbLineNumber";
			this.tbLineNumber.ScrollBars = RichTextBoxScrollBars.None;
			this.tbLineNumber.Size = new System.Drawing.Size(56, 712);
			this.tbLineNumber.TabIndex = 2;
			this.tbLineNumber.Text = "";
			// 
			// SequenceEditControl
			// 
			this.AutoScroll = true;
			this.Controls.Add(this.tbLineNumber);
			this.Controls.Add(this.tbSequence);
			this.Name = "SequenceEditControl";
			this.Size = new System.Drawing.Size(256, 712);
			this.ResumeLayout(false);
		}
		#endregion

		public ExtendedRichTextBox SequenceEdit
		{
			get{ return tbSequence; }
		}

		

		/// <summary>
		/// Only the setter is overridden; the font goes to both boxes so lines and numbers stay
		/// aligned, and reading Font still uses the base value.
		/// </summary>
		public override System.Drawing.Font Font
		{	
			set
			{
				tbSequence.Font = value;
				tbLineNumber.Font = value;
			}
		}

		private void EditTextBox_Scroll(System.Windows.Forms.RichTextBox o, CustomScrollEventEventArgs e)
		{
			// AutoScrollPosition reads back negative but is set with positive values, so negating
			// Y gives the current offset; scrolled 40 pixels with a ScrollValue of 15, the new
			// offset is 55.
			this.AutoScrollPosition = new System.Drawing.Point(this.AutoScrollPosition.X, -(this.AutoScrollPosition.Y)+e.ScrollValue);
		}
	}

}
