/*
 * Drives three controls directly: a settings grid bound to the GeneralSettings node of
 * default.xml, whose editors write back into the XML; a rich text box that maps typed positions
 * around a SNP; and a primer view whose protected mouse handlers a subclass calls at computed base
 * positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// The controls of part 002 (run under Xvfb).
	/// </summary>
	public class GuiControlsTests
	{
		/// <summary>
		/// Finds the editor the grid made for a setting by the XML node kept in its Tag; gives null
		/// when no control has that element name.
		/// </summary>
		static Control Editor(SettingsGrid grid, string element)
		{
			foreach(Control c in grid.Controls)
				if(c.Tag is XmlNode && ((XmlNode)c.Tag).Name == element)
					return c;
			return null;
		}

		[Fact]
		public void SettingsGridShowsEditableSettingsAndWritesEditsBack()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML", "default.xml"));
			XmlNode settings = doc.SelectSingleNode("Setup/SequencingPrimerDesign/GeneralSettings");
			using(Form form = new Form())
			{
				SettingsGrid grid = new SettingsGrid();
				form.Controls.Add(grid);
				grid.SettingsXml = settings;
				form.Show();

				TextBox minLength = (TextBox)Editor(grid, "MinPrimerLength");
				TextBox salt = (TextBox)Editor(grid, "SaltConcentration");
				Assert.Equal("15", minLength.Text);
				minLength.Text = "17";
				salt.Text = "50,5";
				// ValidateChildren commits the typed text; the salt value typed with a comma is
				// stored with a point, as the assert below shows.
				form.ValidateChildren();
				Assert.Equal("17", settings.SelectSingleNode("MinPrimerLength").InnerText);
				Assert.Equal("50.5", settings.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/SaltConcentration").InnerText);

				ComboBox algorithm = (ComboBox)Editor(grid, "Algorithm");
				Assert.Equal("NearestNeighbor", algorithm.SelectedItem);
				// Choosing an item writes the Selected child at once, with no validation step.
				algorithm.SelectedItem = "ATx2_GCx4";
				Assert.Equal("ATx2_GCx4", settings.SelectSingleNode("MeltingTemperatureAnalysis/MethodParameters/Algorithm/Selected").InnerText);

				// One primer direction always stays on.
				((CheckBox)Editor(grid, "GenerateForwardPrimers")).Checked = false;
				CheckBox reverse = (CheckBox)Editor(grid, "GenerateReversePrimers");
				reverse.Checked = false;
				Assert.True(reverse.Checked);
				Assert.Equal("false", settings.SelectSingleNode("GenerateForwardPrimers").InnerText);
				Assert.Equal("true", settings.SelectSingleNode("GenerateReversePrimers").InnerText);
			}
		}

		[Fact]
		public void ExtendedRichTextBoxMapsTypedPositionsPastASnp()
		{
			ExtendedRichTextBox box = new ExtendedRichTextBox();
			box.SetSequence(new Template("ACGTAC/TGGATT"));
			Assert.Equal("ACGTAC/TGGATT", box.Text);
			Assert.Equal(3, box.MapPosition(3, SequenceOutputNotation.AsTyped));
			// The G after the SNP is typed at 8 and stands at 6 in the preferred sequence.
			Assert.Equal(6, box.MapPosition(8, SequenceOutputNotation.AsTyped));

			box.LoadPreferredSequence();
			Assert.Equal(SequenceOutputNotation.PreferredAllele, box.Notation);
			// Loading the preferred sequence turns the three-character "C/T" into one base, so the
			// 13 typed characters become 11.
			Assert.Equal(11, box.Text.Length);
		}

		class View : PrimerViewControl
		{
			public List<MouseTarget> Clicks = new List<MouseTarget>();

			public View()
			{
				PrimerClick += delegate(MouseTarget t, EventArgs e) { Clicks.Add(t); };
			}

			/// <summary>
			/// A move is always sent between the optional down and up, so a drag is a down at one
			/// point, then a move and up at another.
			/// </summary>
			public void Mouse(MouseButtons button, int x, int y, bool down, bool up)
			{
				if(down)
					OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
				OnMouseMove(new MouseEventArgs(button, 0, x, y, 0));
				if(up)
					OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
			}

			// Clicks down the column of base n, and returns the rows where target was clicked.
			public List<int> RowsOf(MouseTarget target, int n)
			{
				List<int> rows = new List<int>();
				for(int y = 0; y < Height; y++)
				{
					// Cleared for each row so that a hit counts only for the click at this y.
					Clicks.Clear();
					Mouse(MouseButtons.Left, X(n), y, true, true);
					if(Clicks.Contains(target))
						rows.Add(y);
				}
				return rows;
			}

			// Middle of base n, from the number of visible characters (a left bar of 6 columns).
			public int X(int n)
			{
				// For example, at 800 pixels wide with 94 visible characters a column is 8 pixels,
				// and base 15 lands at (7.5+15)*8 = 180.
				float width = (float)Width/(NumberOfVisibleCharacters+6);
				return (int)((7.5f+n)*width);
			}
		}

		/// <summary>
		/// The read sequence fills pos; a reverse primer is read ending at start+length, and any
		/// SNP left in it is made one base.
		/// </summary>
		static PCRPrimer Primer(Template t, int start, int length, bool reverse)
		{
			PrimingPosition pos = new PrimingPosition();
			string seq = reverse ? t.ReversePrimerSequence(start+length, length, ref pos) : t.ForwardPrimerSequence(start, length, ref pos);
			PCRPrimer p = new PCRPrimer(PrimerCandidateGenerator.ConvertSNPToBase(seq), t, reverse);
			p.PrimingPosition = pos;
			return p;
		}

		[Fact]
		public void PrimerViewHitsPrimersWhereTheyAnnealAndMovesThemByDrag()
		{
			Template t = new Template("GCTAAAGACAATTACATAACATACACGTCAGCAC/TGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGG");
			View view = new View();
			view.Size = new System.Drawing.Size(800, 220);
			view.Template = t;
			view.ForwardPCRPrimer = Primer(t, 5, 20, false);
			view.ReversePCRPrimer = Primer(t, 45, 20, true);

			// Base 15 lies in the forward primer (bases 5 to 24) and base 55 in the reverse one
			// (45 to 64); forward rows sit above reverse rows.
			List<int> forward = view.RowsOf(MouseTarget.ForwardPCRPrimer, 15);
			List<int> reverse = view.RowsOf(MouseTarget.ReversePCRPrimer, 55);
			Assert.NotEmpty(forward);
			Assert.NotEmpty(reverse);
			Assert.True(forward[forward.Count-1] < reverse[0]);
			Assert.Empty(view.RowsOf(MouseTarget.ForwardPCRPrimer, 35));
			Assert.Empty(view.RowsOf(MouseTarget.ReversePCRPrimer, 15));

			// Dragging the body 4 bases to the right moves the primer, unless the view is locked.
			int changed = 0;
			view.ForwardPrimerChanged += delegate { changed++; };
			int y = forward[forward.Count/2];
			view.Locked = true;
			view.Mouse(MouseButtons.Left, view.X(15), y, true, false);
			view.Mouse(MouseButtons.Left, view.X(19), y, false, true);
			Assert.Equal(5, view.ForwardPCRPrimer.GlobalPrimingPosition);
			view.Locked = false;
			// Reset so only the unlocked drag counts: it moves the primer from 5 to 9 and raises
			// the event once.
			changed = 0;
			view.Mouse(MouseButtons.Left, view.X(15), y, true, false);
			view.Mouse(MouseButtons.Left, view.X(19), y, false, true);
			Assert.Equal(9, view.ForwardPCRPrimer.GlobalPrimingPosition);
			Assert.Equal(t.ToString().Substring(9, 20), view.ForwardPCRPrimer.ToString());
			Assert.Equal(1, changed);
		}
	}
}
