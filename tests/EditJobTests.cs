/*
 * Drives the assay window, MainWindow's handlers and CAssay with one typed two-SNP sequence, then
 * checks what each job leaves behind: typed and selected primers, the biotin choice, polymorphism
 * edits, Align Position, graphs and zoom, find and copy. Window() and NewAssay build the assay in
 * the same order: template, cleared target, then SetTargetRegion. Tests that need MainWindow run
 * its message loop and answer the dialogs it opens from timers. They must call Forget before
 * disposing it, so the shared event manager lets go of the window's handlers.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;
using Xunit;
using static AssayDesign.Tests.Private;

namespace AssayDesign.Tests
{
	/// <summary>
	/// Manual primers, the polymorphism panel's sequence edits, Align Position, display and find, as
	/// MainWindow's handlers pass them to the assay window, its dialogs and CAssay (run under Xvfb).
	/// </summary>
	public class EditJobTests
	{
		/// <summary>
		/// Runs once, before the first test of this class, so the XML that TestData provides is
		/// beside the test host first.
		/// </summary>
		static EditJobTests()
		{
			TestData.EnsureXmlBesideHost();
		}

		// Typed with two SNPs; the preferred sequence has A at 90 and C at 150 (0-based).
		const string Seq = "TGGCCAGTAGATCTTCCCAACATAGCCTAGCTGGACATATTCACTAAACCGAACAATCTATCACCAAGCGAATCCAGAGAGTCTCATGATA/GCCTGG" +
			"AGGAAATTTGCATCATGGCGCGAACGCACAAATCTGAGGCTGCAGAATTCTCGTC/TAAGCCACCACCTTTACTGAATGAGACCAATTATAAGCTCGTCAAATTAACACAAAGTTAAGAGATTCTT";
		/// <summary>
		/// Fwd is preferred bases 20..41 and SeqPrimer is 70..89, ending just before the SNP at 90.
		/// Rev is the reverse complement of 188..211. The selection tests below pick these same
		/// spans.
		/// </summary>
		const string Fwd = "CATAGCCTAGCTGGACATATTC", Rev = "CTTAACTTTGTGTTAATTTGACGA", SeqPrimer = "AATCCAGAGAGTCTCATGAT";

		// A new assay with the typed sequence parsed and its target set, in its window, as MainWindow.NewAssay
		// and the editor's Return leave them.
		static AssayWindow Window()
		{
			// The target is cleared before SetTargetRegion is called, the same order NewAssay uses
			// for the main window's assay.
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay assay = project.AddNewAssay();
			assay.Sequence.SetTemplate(new Template(Seq, assay.ApplicationType));
			assay.Sequence.TargetRegion = Region.Empty;
			assay.SetTargetRegion();
			return new AssayWindow(assay, project);
		}

		// What MainWindow.SetComplete*Primer does with a typed primer box.
		static void TypePrimers(CAssay assay)
		{
			// Each primer gets the template before it is made active and is locked right after, so
			// a later design keeps it. Only the reverse PCR primer is flagged Reverse.
			PCRPrimer fwd = new PCRPrimer(Fwd);
			fwd.Template = assay.Sequence.TemplateSequence;
			assay.SetActiveFwdPCRPrimer(fwd, true);
			assay.ActiveFwdPrimerLocked = true;
			PCRPrimer rev = new PCRPrimer(Rev);
			rev.Template = assay.Sequence.TemplateSequence;
			rev.Reverse = true;
			assay.SetActiveRevPCRPrimer(rev, true);
			assay.ActiveRevPrimerLocked = true;
			SequencingPrimer seq = new SequencingPrimer(SeqPrimer);
			seq.Template = assay.Sequence.TemplateSequence;
			assay.SetActiveSequencingPrimer(seq, true);
			assay.ActiveSeqPrimerLocked = true;
		}

		[Fact]
		public void TypedPrimersMakeAScoredSetWithWarningsThatCanBeListedAndCleared()
		{
			using (AssayWindow window = Window())
			{
				CAssay assay = window.AssayObject;
				TypePrimers(assay);

				PrimerSet set = assay.ActivePrimerSet;
				Assert.NotNull(set);
				Assert.Equal(Fwd, set.PCRPrimers.ForwardPrimer.ToString());
				Assert.Equal(SeqPrimer, set.SequencingPrimer.ToString());
				// The typed primers are scored as they are set: the set's brief XML already holds
				// at least one warning.
				Assert.Contains("<Warning>", set.BriefXml);
				Assert.True(assay.ActiveFwdPrimerLocked && assay.ActiveRevPrimerLocked && assay.ActiveSeqPrimerLocked);

				// lblSave, then lblNew
				assay.AddActivePrimerSetToList(Telvonix.SequenceFramework.Analysis.SortOrder.PrimerSetScore, false);
				Assert.True(assay.Results.CombinationResults.Contains(set));
				// Passing null clears the active set, as the lblNew step does.
				assay.SetActivePrimerSet(null);
				Assert.Null(assay.ActivePrimerSet);
			}
		}

		[Fact]
		public void LockedForwardPrimerIsInEverySetOfTheNextDesign()
		{
			using (AssayWindow window = Window())
			{
				CAssay assay = window.AssayObject;
				// The first design picks the active forward primer. Locking it before the second
				// run makes every new combination reuse it.
				assay.RunComplete();
				PCRPrimer kept = assay.ActiveFwdPCRPrimer;
				assay.ActiveFwdPrimerLocked = true;

				assay.RunComplete();

				Assert.NotEmpty(assay.Results.CombinationResults);
				foreach (PrimerSet set in assay.Results.CombinationResults)
				{
					Assert.Equal(kept.ToString(), set.PCRPrimers.ForwardPrimer.ToString());
				}
				Assert.True(assay.ActiveFwdPrimerLocked);
			}
		}

		[Fact]
		public void SelectionsSetPcrAndSequencingPrimersAndTheBiotin()
		{
			using (AssayWindow window = Window())
			{
				CAssay assay = window.AssayObject;
				string preferred = assay.Sequence.Preferred;

				// The selections repeat the typed primers' spans: 20..41 forward, 70..89
				// sequencing, and 188..211, whose reverse complement becomes the reverse primer.
				window.PrimerView.Select(20, 22);
				window.SetPCRPrimer(false);
				window.PrimerView.Select(70, 20);
				window.SetSequencingPrimer();
				window.PrimerView.Select(188, 24);
				window.SetPCRPrimer(true);

				Assert.Equal(preferred.Substring(20, 22), assay.ActiveFwdPCRPrimer.ToString());
				Assert.Equal(preferred.Substring(70, 20), assay.ActiveSequencingPrimer.ToString());
				Assert.Equal(Sequence.GetReverseSequence(Sequence.GetComplementarySequence(preferred.Substring(188, 24))), assay.ActiveRevPCRPrimer.ToString());
				// With a forward sequencing primer set, the reverse PCR primer is the biotinylated
				// one.
				Assert.Equal(PrimerType.ReversePCRPrimer, assay.BiotinylatedPrimer);
				Assert.NotNull(assay.ActivePrimerSet);
				// The primer view shows the same object the assay holds.
				Assert.Same(assay.ActiveRevPCRPrimer, window.PrimerView.ReversePCRPrimer);
			}
		}

		[Fact]
		public void SelectionOverTheTargetIsRefusedAsSequencingPrimer()
		{
			using (AssayWindow window = Window())
			{
				// 80..99 covers the SNP at 90, so the sequencing primer is refused and none is
				// set.
				window.PrimerView.Select(80, 20);
				NorlaroException e = Assert.Throws<NorlaroException>(() => window.SetSequencingPrimer());
				Assert.Contains("Could not set sequencing primer", e.Message);
				Assert.Null(window.AssayObject.ActiveSequencingPrimer);
			}
		}

		[Fact]
		public void RegionsRefusedOverTheTargetLeaveTheEditorSelectionFollowedInThePrimerView()
		{
			using (AssayWindow window = Window())
			{
				window.Show();
				TabControl tabs = (TabControl)Field(window, "tcSequence");
				// Selections here are made in the primer view on tab 1. The editor on tab 0 is
				// used after each refusal.
				tabs.SelectedIndex = 1;
				window.PrimerView.Select(80, 20);
				// Answer presses OK on the box the handler raises and hands back its text. 80..99
				// spans the SNP at 90, so the region is not upstream of the target.
				string refused = SettingsBatchTests.Answer("OK", () => Call(window, "mnSetForwardPCRRegionView_Click", null, EventArgs.Empty));
				Assert.Contains("upstream of target", refused);
				tabs.SelectedIndex = 0;
				window.SequenceEditTextBox.Select(10, 5);
				// After a refusal, selecting 10..14 in the editor still moves the primer view's
				// selection to 10.
				Assert.Equal(10, window.PrimerView.SelectionStart);

				TypePrimers(window.AssayObject);
				tabs.SelectedIndex = 1;
				window.PrimerView.Select(30, 20);
				// With the primers typed, 30..49 overlaps the forward primer at 20..41, so the
				// target is refused there. Two boxes come up, answered Yes and OK, and refused
				// takes the text of the OK one.
				SettingsBatchTests.Answer("Yes", () => refused = SettingsBatchTests.Answer("OK", () => Call(window, "mnSetTargetView_Click", null, EventArgs.Empty)));
				Assert.Contains("Could not set target region", refused);
				tabs.SelectedIndex = 0;
				window.SequenceEditTextBox.Select(12, 5);
				Assert.Equal(12, window.PrimerView.SelectionStart);
			}
		}

		[Fact]
		public void BiotinChoiceAndNewSetTheStrandOfTheNextDesign()
		{
			// lblBio reads which primer is biotinylated from this result.
			Assert.Equal(DialogResult.Ignore, new PrimerSetSelection(1).DialogResult);
			// Box 1 gives Ignore, box 2 No and box 3 OK. Choose below ticks a box by its number.
			Assert.Equal(DialogResult.No, new PrimerSetSelection(2).DialogResult);
			Assert.Equal(DialogResult.OK, new PrimerSetSelection(3).DialogResult);

			MainWindow main = new MainWindow("");
			try
			{
				CAssay assay = NewAssay(main);
				// Box 3 biotinylates the reverse primer and box 1 leaves none. With no biotin, the
				// design makes sequencing primers on both strands.
				Choose(main, 3);
				Assert.Equal(PrimerType.ReversePCRPrimer, assay.BiotinylatedPrimer);
				Choose(main, 1);
				Assert.Equal(PrimerType.None, assay.BiotinylatedPrimer);
				Assert.Equal("FR", Strands(main, assay));
				Call(main, "lblNew_Click", null, EventArgs.Empty);
				Choose(main, 2);
				// A biotinylated forward primer gives only reverse sequencing primers. Box 3,
				// chosen later, gives only forward ones.
				Assert.Equal(PrimerType.ForwardPCRPrimer, assay.BiotinylatedPrimer);
				Assert.Equal("R", Strands(main, assay));
				Call(main, "lblNew_Click", null, EventArgs.Empty);
				// lblNew alone resets the biotin to None, and the next design again uses both
				// strands.
				Assert.Equal(PrimerType.None, assay.BiotinylatedPrimer);
				Assert.Equal("FR", Strands(main, assay));
				Call(main, "lblNew_Click", null, EventArgs.Empty);
				Choose(main, 3);
				Assert.Equal("F", Strands(main, assay));
			}
			finally
			{
				// Forget runs before Dispose, so the event manager keeps no handler of the
				// disposed window for later tests.
				Forget(main);
				main.Dispose();
			}
		}

		// Position 120 as shown with an alignment offset of 100 is base 19 (0-based) of the sequence.
		[Fact]
		public void PolymorphismEnteredUnderAnAlignOffsetIsStoredAtTheBaseShown()
		{
			MainWindow main = new MainWindow("");
			try
			{
				CAssay assay = NewAssay(main);
				assay.AlignOffset = "100";
				// lblSaveToList with the position, variation and name boxes filled in
				Call(main, "CreatePolymorphism", "120", "C/T", "p1");
				CPolymorphism added = null;
				foreach (CPolymorphism p in assay.Sequence.GetPolymorphisms())
				{
					if (p.Name == "p1")
						added = p;
				}
				// Shown position 120 less the offset 100 is base 20 counted from 1, which is 19
				// counted from 0.
				Assert.Equal(19, added.Position);
			}
			finally
			{
				Forget(main);
				main.Dispose();
			}
		}

		// As Main builds it: without licence data the check posts the quit, which is let pass once. Then
		// File > New assay, with the typed sequence and its target.
		static CAssay NewAssay(MainWindow main)
		{
			// The timer's ExitThread ends Application.Run after 3000 ms even if the posted quit
			// has not ended it, so the test never waits on the loop.
			ApplicationContext context = new ApplicationContext();
			using (Timer quit = new Timer())
			{
				quit.Interval = 3000;
				quit.Tick += delegate { context.ExitThread(); };
				quit.Start();
				Application.Run(context);
			}
			main.Show();
			Call(main, "NewAssay");
			// DoEvents lets queued messages run before the activeAssay field is read.
			Application.DoEvents();
			CAssay assay = (CAssay)Field(main, "activeAssay");
			assay.Sequence.SetTemplate(new Template(Seq, assay.ApplicationType));
			assay.Sequence.TargetRegion = Region.Empty;
			assay.SetTargetRegion();
			Application.DoEvents();
			return assay;
		}

		// The process-wide event manager keeps the main window and its handlers; the other tests run
		// as a program without one.
		static void Forget(MainWindow main)
		{
			// The manager comes from the static Instance field. In each delegate field, every
			// handler whose target is this window is removed. A non-delegate field that holds the
			// window itself is set to null.
			object manager = typeof(MainWindow).Assembly.GetType("GUIAssayDesign.SingletonEventManager").GetField("Instance").GetValue(null);
			foreach (FieldInfo field in manager.GetType().GetFields(Any))
			{
				Delegate handlers = field.GetValue(manager) as Delegate;
				if (handlers != null)
				{
					// GetInvocationList returns an array taken before the loop, so removals from
					// handlers do not change what is looped over.
					foreach (Delegate handler in handlers.GetInvocationList())
					{
						if (handler.Target == main)
							handlers = Delegate.Remove(handlers, handler);
					}
					// Delegate.Remove gives null once the last handler is gone, so the field may
					// end up null.
					field.SetValue(manager, handlers);
				}
				else if (field.GetValue(manager) == main)
					field.SetValue(manager, null);
			}
		}

		// Clicks lblBio and, in the picker it opens, the box of the given choice.
		static void Choose(MainWindow main, int box)
		{
			// Polls every 100 ms for an open PrimerSetSelection. The timer starts before the click
			// so its ticks can run while lblBio_Click is still in progress.
			using (Timer click = new Timer())
			{
				click.Interval = 100;
				click.Tick += delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						if (form is PrimerSetSelection)
						{
							// Stopping first keeps a later tick from ticking the box again.
							click.Stop();
							((CheckBox)Field(form, "cb" + box)).Checked = true;
							return;
						}
					}
				};
				click.Start();
				Call(main, "lblBio_Click", null, EventArgs.Empty);
			}
		}

		// Run Assay Design from the menu; gives the strands of the sequencing primers made: F forward, R reverse.
		static string Strands(MainWindow main, CAssay assay)
		{
			AssayWindow window = (AssayWindow)Field(main, "activeAssayWindow");
			Call(main, "mnRunComplete_Click", null, EventArgs.Empty);
			// The design runs on the window's analysisThread, so results are read only after
			// WaitForDesign returns.
			DesignJobTests.WaitForDesign(window, (System.Threading.Thread)Field(window, "analysisThread"));
			bool forward = false, reverse = false;
			foreach (PrimerSet set in assay.Results.CombinationResults)
			{
				// Each set adds F or R by the strand of its sequencing primer. With no sets, the
				// result is an empty string.
				forward |= !set.SequencingPrimer.Reverse;
				reverse |= set.SequencingPrimer.Reverse;
			}
			return (forward ? "F" : "") + (reverse ? "R" : "");
		}

		[Fact]
		public void PolymorphismAddedRenamedGivenAnotherAlleleAndRemoved()
		{
			using (AssayWindow window = Window())
			{
				CSequence sequence = window.AssayObject.Sequence;
				int length = sequence.Preferred.Length;

				// lblSaveToList -> CreatePolymorphism: position 50 as shown, stored 0-based
				sequence.AddPolymorphism(49, "C/T", "new1");
				// Inserting a C/T polymorphism adds one base to the preferred sequence. The new
				// entry may come first or last in the collection, so both places are checked.
				CPolymorphismCollection polys = sequence.GetPolymorphisms();
				Assert.Equal(3, polys.Count);
				CPolymorphism added = polys[0].Name == "new1" ? polys[0] : polys[2];
				Assert.Equal(49, added.Position);
				Assert.Equal(length + 1, sequence.Preferred.Length);

				// tbPolyName, cbAlleles
				CPolymorphism target = polys[0] == added ? polys[1] : polys[0];
				// target is one of the two typed SNPs. Its new name shows in the window title and
				// in PolyNames.
				target.Name = "rs123";
				Assert.Contains("rs123", window.Text);
				Assert.Contains("rs123", sequence.PolyNames);
				// Choosing G as the preferred allele puts G at that SNP's position in Preferred.
				target.PreferredAllele = "G";
				Assert.Equal('G', sequence.Preferred[target.Position]);

				// lblRemove
				sequence.RemovePolymorphism(added);
				// Removing the inserted polymorphism brings the count back to 2 and the length
				// back to what it was.
				Assert.Equal(2, sequence.GetPolymorphisms().Count);
				Assert.Equal(length, sequence.Preferred.Length);
			}
		}

		[Fact]
		public void AlignPositionRenumbersBothViewsIsSavedAndRefusesANonNumber()
		{
			using (AssayWindow window = Window())
			{
				CAssay assay = window.AssayObject;
				// Position 90 is base 91 counted from 1, so entering 1091 gives offset 1091 - 91 =
				// 1000.
				AlignPosition dialog = new AlignPosition(assay, 90);
				((TextBox)Field(dialog, "tbNewPosition")).Text = "1091";
				Call(dialog, "btOK_Click", null, EventArgs.Empty);

				Assert.Equal("1000", assay.AlignOffset);
				Assert.Equal(1000, window.PrimerView.SequenceOffset);
				Assert.Equal(1000, window.SequenceEditTextBox.SequenceOffset);

				string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "align-" + Guid.NewGuid().ToString("N") + ".xml");
				Assert.True(assay.SaveAssayAs(file));
				// Reopening the saved file gives the same offset, so the offset is written with
				// the assay.
				Assert.Equal("1000", new CAssay(file, new CProject()).AlignOffset);

				// 1090 is position 90 plus the offset. A non-number leaves the offset at 1000.
				dialog = new AlignPosition(assay, 1090);
				((TextBox)Field(dialog, "tbNewPosition")).Text = "abc";
				Call(dialog, "btOK_Click", null, EventArgs.Empty);
				Assert.Equal("1000", assay.AlignOffset);
			}
		}

		[Fact]
		public void GraphsToggleZoomStepsAndCentringMoveTheView()
		{
			using (AssayWindow window = Window())
			{
				// One click each turns both graphs off, so both start on.
				Call(window, "mnFreeEnergy_Click", null, EventArgs.Empty);
				Call(window, "mnMeltTemp_Click", null, EventArgs.Empty);
				Assert.False(window.PrimerView.FreeEnergyGraph);
				Assert.False(window.PrimerView.MeltingTemperatureGraph);
				Assert.False(window.AssayObject.GibbsGraphChecked);

				float size = window.PrimerView.Font.SizeInPoints;
				// Zoom moves one point at a time: in once and out twice ends one point below the
				// start.
				Call(window, "mnZoomIn_Click", null, EventArgs.Empty);
				Assert.Equal(size + 1, window.PrimerView.Font.SizeInPoints);
				Call(window, "mnZoomOut_Click", null, EventArgs.Empty);
				Call(window, "mnZoomOut_Click", null, EventArgs.Empty);
				Assert.Equal(size - 1, window.PrimerView.Font.SizeInPoints);

				// Centring on 150 leaves the visible region starting after 0 and running past 150.
				window.CenterPosition(150);
				Region visible = window.VisibleSequenceRegion;
				Assert.True(visible.Start > 0 && visible.Start < 150 && visible.End > 150);
			}
		}

		[Fact]
		public void FindSelectsTheHitAndF3AndShiftF3MoveBetweenHits()
		{
			using (AssayWindow window = Window())
			{
				window.Show();
				((TabControl)Field(window, "tcSequence")).SelectedIndex = 0;
				string preferred = window.AssayObject.Sequence.Preferred;
				// In this sequence, the first GCC starts at 2 (TGGCC) and the second at 24.
				int first = preferred.IndexOf("GCC"), second = preferred.IndexOf("GCC", first + 1);
				window.ShowFind();
				// The lowercase search text still matches the uppercase bases.
				window.FindText = "gcc";
				// An empty selection at 0 makes the search start from the beginning.
				window.SequenceEditTextBox.Select(0, 0);

				Call(window, "btnNext_Click", null, EventArgs.Empty);
				Assert.Equal(first, window.SequenceEditTextBox.SelectionStart);
				Assert.Equal(3, window.SequenceEditTextBox.SelectionLength);
				// F3 moves to the next hit and Shift+F3 back to the previous one.
				Call(window, "OnKeyDown", new KeyEventArgs(Keys.F3));
				Assert.Equal(second, window.SequenceEditTextBox.SelectionStart);
				Call(window, "OnKeyDown", new KeyEventArgs(Keys.F3 | Keys.Shift));
				Assert.Equal(first, window.SequenceEditTextBox.SelectionStart);
			}
		}

		[Fact]
		public void SelectAllAndCopyTakeTheSequenceFromTheEditor()
		{
			using (AssayWindow window = Window())
			{
				window.Show();
				((TabControl)Field(window, "tcSequence")).SelectedIndex = 0;
				// Select All covers the editor's whole text, and Copy puts exactly the preferred
				// sequence on the clipboard.
				Call(window, "mnSelectAll_Click", null, EventArgs.Empty);
				Assert.Equal(window.SequenceEditTextBox.Text.Length, window.SequenceEditTextBox.SelectionLength);
				Call(window, "mnCopy_Click", null, EventArgs.Empty);
				Assert.Equal(window.AssayObject.Sequence.Preferred, Clipboard.GetText());
			}
		}
	}
}
