/*
 * Drives the assay window itself the way a user does. The sequence is typed key by key and parsed
 * on Return, and combo boxes and menu items are used through their controls. Designs run on a
 * separate analysis thread while the test thread pumps window messages. TypedWindow builds the
 * window, and Start launches the thread and stores it in the window. WaitForDesign waits for the
 * thread to end and then for the Analyse button to be enabled again. Private members are reached
 * through the helpers of Private, which are imported statically.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;
using SortOrder = Telvonix.SequenceFramework.Analysis.SortOrder;
using static AssayDesign.Tests.Private;

namespace AssayDesign.Tests
{
	/// <summary>
	/// Designing an assay in the assay window (run under Xvfb): the typed sequence, the assay type,
	/// the regions, Run and Stop on the analysis thread, the result list's choices as MainWindow
	/// hands them to CAssay, and the report formats.
	/// </summary>
	public class DesignJobTests
	{
		static DesignJobTests()
		{
			// Places the settings files beside the test host once, before any test of this class
			// runs.
			TestData.EnsureXmlBesideHost();
		}

		// Typed as a user would: SNPs C/T and A/G, and the insertion [TG].
		const string Typed = "GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGGTTAAGTAAGTGTGATGCATACGCC" +
			"TTTACTTGCTGTGTCCACCCCATCGGACC/TGGCATTTTTATTACACTCAGAAACAGAACTCGGGTAATTTTGACAGGTCACGCAGAGGCGCGCCCTCCTGAAG" +
			"TGCGTGA/GACACTCGCTATGAATCTCTGATTTACCCACTCTGCCAAACTCCAGCGCG[TG]GTCAGTTCCATCACCCTAAGTAACCGAATAATGCGTTCGCTCTATTGACT";

		/// <summary>A new assay as MainWindow.NewAssay makes it, the sequence typed and Return pressed.</summary>
		static AssayWindow TypedWindow()
		{
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay assay = project.AddNewAssay();
			assay.ApplicationType = AssayType.Unknown;
			AssayWindow window = new AssayWindow(assay, project);
			window.Show();
			window.SequenceEditTextBox.Focus();
			// Processing pending messages lets the shown window and its focus settle before any
			// keys are sent.
			Application.DoEvents();
			foreach (char c in Typed)
			{
				// Each character goes through the text box's OnKeyPress as one key event, in
				// order.
				Call(window.SequenceEditTextBox, "OnKeyPress", new KeyPressEventArgs(c));
			}
			// Return is simulated through OnTextBoxReturn, after which the assay's sequence holds
			// the typed polymorphisms, as the first test checks.
			Call(window, "OnTextBoxReturn", window.SequenceEditTextBox, new FeedBackEventArgs());
			return window;
		}

		/// <summary>Handles the window's messages until done is true.</summary>
		static void Pump(Func<bool> done)
		{
			// Waiting is capped at 60 seconds. After that the loop ends whether or not done is
			// true, and the test's own assertions report the failure.
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// One last pass handles any messages posted around the moment done became true.
			Application.DoEvents();
		}

		/// <summary>
		/// Starts the analysis thread as StartCompleteDesign does after its first step,
		/// MainWindow.PrepareToRunAssay, which needs the main window.
		/// </summary>
		static Thread Start(AssayWindow window)
		{
			Thread thread = new Thread(window.RunCompleteDesignNoDialogs);
			thread.Name = "analysisThread";
			// The thread is stored in the window's private analysisThread field, so Stop finds it
			// as if the window had started it itself.
			typeof(AssayWindow).GetField("analysisThread", Any).SetValue(window, thread);
			thread.Start();
			return thread;
		}

		static void Design(AssayWindow window)
		{
			WaitForDesign(window, Start(window));
		}

		/// <summary>Handles the messages until the analysis thread has ended and the window shows its results.</summary>
		internal static void WaitForDesign(AssayWindow window, Thread thread)
		{
			Pump(delegate { return !thread.IsAlive; });
			// The thread ending is not enough on its own; the test also waits until the Analyse
			// button is enabled again before it reads what the window shows.
			Pump(delegate { return ((Control)Field(window, "imgBtnAnalyse")).Enabled; });
		}

		static string InfoPane(AssayWindow window)
		{
			return ((Control)Field(window, "wbInfo")).Text;
		}

		[Fact]
		public void TypedSequenceIsParsedWithItsSnpsAndInsertionIntoThePrimerView()
		{
			using (AssayWindow window = TypedWindow())
			{
				CSequence sequence = window.AssayObject.Sequence;
				ArrayList kinds = new ArrayList();
				foreach (CPolymorphism poly in sequence.GetPolymorphisms())
				{
					kinds.Add(poly.Polymorphism.GetType().Name + "@" + poly.Position);
				}
				// The three polymorphisms come back in sequence order: two SNPs and one InDel, at
				// these positions.
				Assert.Equal(new object[] { "SNP@120", "SNP@200", "InDel@250" }, kinds.ToArray());
				Assert.Same(sequence.TemplateSequence, window.PrimerView.Template);
				Assert.Equal(Typed, window.SequenceEditTextBox.Template.Representation);
			}
		}

		[Fact]
		public void AssayTypeComboSetsTheAssayType()
		{
			using (AssayWindow window = TypedWindow())
			{
				ComboBox types = (ComboBox)Field(window, "cbAssayType");
				// Index 2 of the combo maps to SQA, and index 0 maps to Genotyping.
				types.SelectedIndex = 2;
				Assert.Equal(AssayType.SQA, window.AssayObject.ApplicationType);
				types.SelectedIndex = 0;
				Assert.Equal(AssayType.Genotyping, window.AssayObject.ApplicationType);
			}
		}

		[Fact]
		public void RegionsAreSetFromTheSelectionAndClearedThroughThePrimerViewMenu()
		{
			using (AssayWindow window = TypedWindow())
			{
				CSequence sequence = window.AssayObject.Sequence;
				((TabControl)Field(window, "tcSequence")).SelectedTab = (TabPage)Field(window, "tpSequence");
				// Select takes a start and a length; the menu item then copies that selection into
				// the target region, here 49 and 11.
				window.PrimerView.Select(49, 11);
				((MenuItem)Field(window, "mnSetTargetView")).PerformClick();
				window.PrimerView.Select(4, 16);
				((MenuItem)Field(window, "mnSetForwardPCRRegionView")).PerformClick();
				window.PrimerView.Select(79, 21);
				((MenuItem)Field(window, "mnSetReversePCRRegionView")).PerformClick();

				// Each region must reach the sequence exactly as selected, and the primer view
				// must show the same regions.
				Assert.Equal(new int[] { 49, 11, 4, 16, 79, 21 }, new int[] { sequence.TargetRegion.Start, sequence.TargetRegion.Length,
					sequence.ForwardPCRPrimerRegion.Start, sequence.ForwardPCRPrimerRegion.Length, sequence.ReversePCRPrimerRegion.Start, sequence.ReversePCRPrimerRegion.Length });
				Assert.Equal(49, window.PrimerView.TargetRegion.Start);
				Assert.Equal(79, window.PrimerView.ReversePCRPrimerRegion.Start);

				((MenuItem)Field(window, "mnClearTargetRegion")).PerformClick();
				((MenuItem)Field(window, "mnClearPCRRegions")).PerformClick();
				// Clearing the target and the PCR regions empties all three regions, both in the
				// sequence and in the view.
				Assert.True(sequence.TargetRegion.IsEmpty && sequence.ForwardPCRPrimerRegion.IsEmpty && sequence.ReversePCRPrimerRegion.IsEmpty);
				Assert.True(window.PrimerView.TargetRegion.IsEmpty);
			}
		}

		[Fact]
		public void DesignRunsOnItsThreadAndShowsTheFirstSetInPrimerViewAndInfoPane()
		{
			using (AssayWindow window = TypedWindow())
			{
				Design(window);

				CAssay assay = window.AssayObject;
				Assert.True(assay.Results.CombinationResults.Count > 0);
				PrimerSet first = (PrimerSet)assay.Results.CombinationResults[0];
				Assert.Same(first, assay.ActivePrimerSet);
				Assert.Same(first.SequencingPrimer, window.PrimerView.SequencingPrimer);
				Assert.Same(first.PCRPrimers.ForwardPrimer, window.PrimerView.ForwardPCRPrimer);
				Assert.StartsWith("Primer set #" + first.Id + ",", InfoPane(window));
				Assert.True(((ProgressBar)Field(window, "pbAnalysis")).Maximum > 0);
			}
		}

		[Fact]
		public void StopEndsTheRunWithoutHoldingTheAnalysisMutexAndASecondRunWorks()
		{
			using (AssayWindow window = TypedWindow())
			{
				CAssay assay = window.AssayObject;
				// Holds the run at its first progress report, so Stop comes while it holds the mutex.
				ManualResetEvent running = new ManualResetEvent(false);
				// The handler signals that the run has started and then blocks on an event that
				// nothing ever sets, so the run cannot move on by itself.
				CAssay.AnalysisProgress_ hold = delegate { running.Set(); new ManualResetEvent(false).WaitOne(); };
				assay.AnalysisProgress += hold;
				Thread thread = Start(window);
				// WaitOne(0) only polls, so the window keeps processing messages while the test
				// waits for the run to start.
				Pump(delegate { return running.WaitOne(0); });
				// Stop arrives while the blocked run still holds the analysis mutex.
				window.OnStopClick(null, EventArgs.Empty);
				Pump(delegate { return !thread.IsAlive; });
				Pump(delegate { return ((Control)Field(window, "imgBtnAnalyse")).Enabled; });
				// The handler is removed so that the second run is not held as well.
				assay.AnalysisProgress -= hold;

				Assert.False(assay.Analyzing);
				Assert.True(assay.Results.CombinationResults == null || assay.Results.CombinationResults.Count == 0);
				Assert.False(((Control)Field(window, "imgBtnStop")).Enabled);
				Mutex mutex = (Mutex)typeof(AssayWindow).GetField("analysis_mutex", Any).GetValue(null);
				// WaitOne(0) succeeds only if no thread holds the static analysis_mutex. The mutex
				// then belongs to the test thread, which must release it before the second run can
				// take it.
				Assert.True(mutex.WaitOne(0));
				mutex.ReleaseMutex();

				Design(window);
				Assert.True(assay.Results.CombinationResults.Count > 0);
			}
		}

		[Fact]
		public void ChosenAndFinalSetsAreShownInPrimerViewInfoPaneAndSummary()
		{
			using (AssayWindow window = TypedWindow())
			{
				Design(window);
				CAssay assay = window.AssayObject;
				// The third set is chosen so that the active set differs from the default first
				// one.
				PrimerSet third = (PrimerSet)assay.Results.CombinationResults[2];

				assay.SetActivePrimerSet(third);
				assay.SetFinalPrimerSet(third);

				Assert.Same(third.SequencingPrimer, window.PrimerView.SequencingPrimer);
				Assert.StartsWith("Primer set #" + third.Id + ",", InfoPane(window));
				Assert.Equal(third.SequencingPrimer.ToString(), ((Control)Field(window, "lblFinalSequencingPrimerSequence")).Text);
				Assert.Equal(third.PCRPrimers.ForwardPrimer.ToString(), ((Control)Field(window, "lblFinalForwardPrimerSequence")).Text);
			}
		}

		[Fact]
		public void ResultListSortsFiltersDeletesAndCopies()
		{
			using (AssayWindow window = TypedWindow())
			{
				Design(window);
				CAssay assay = window.AssayObject;
				ArrayList sets = assay.Results.CombinationResults;
				int count = sets.Count;

				// With false, the sort is by ascending Id, as the loop checks pair by pair.
				assay.SortPrimerSetResults(SortOrder.PrimerSetId, false);
				for (int i = 1; i < sets.Count; i++)
					Assert.True(((PrimerSet)sets[i - 1]).Id < ((PrimerSet)sets[i]).Id);
				// Passing true keeps one set per sequencing primer, so no primer appears twice and
				// the list gets shorter.
				assay.SortPrimerSetResults(SortOrder.PrimerSetScore, true);
				Hashtable seen = new Hashtable();
				foreach (PrimerSet set in assay.Results.CombinationResults)
				{
					Assert.False(seen.Contains(set.SequencingPrimer.ToString()));
					seen[set.SequencingPrimer.ToString()] = set;
				}
				Assert.True(assay.Results.CombinationResults.Count < count);

				// Sorting again with false brings back every set, which is why the count after
				// deleting one is count - 1.
				assay.SortPrimerSetResults(SortOrder.PrimerSetScore, false);
				PrimerSet deleted = (PrimerSet)assay.Results.CombinationResults[1];
				assay.SetActivePrimerSet(deleted);
				// Removal works on the active set, so the second set is made active first.
				assay.RemoveActivePrimerSetFromList(SortOrder.PrimerSetScore, false);
				Assert.Equal(count - 1, assay.Results.CombinationResults.Count);
				Assert.DoesNotContain(deleted, assay.Results.CombinationResults.ToArray());

				PrimerListPanel list = new PrimerListPanel();
				list.DoubleClicked += delegate { };
				list.PrimerSets = assay.Results.CombinationResults;
				Call(list, "OnMenuItemCopyAllClicked", list, EventArgs.Empty);
				// Each remaining set must appear in the copied text as ID, a tab, its Id and
				// another tab.
				string copied = Clipboard.GetText();
				foreach (PrimerSet set in assay.Results.CombinationResults)
					Assert.Contains("ID:\t" + set.Id + "\t", copied);
			}
		}

		[Fact]
		public void EachReportFormatRendersTheActiveSet()
		{
			using (AssayWindow window = TypedWindow())
			{
				Design(window);
				CAssay assay = window.AssayObject;
				string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML");
				XmlDocument formats = new XmlDocument();
				formats.Load(Path.Combine(folder, "ReportFormats.xml"));
				Assert.NotEmpty(formats.GetElementsByTagName("Report"));
				// Every Report entry in ReportFormats.xml names its stylesheet in a File child,
				// which is resolved in the same XML folder.
				foreach (XmlNode format in formats.GetElementsByTagName("Report"))
				{
					// The parameters Report.DoTransform passes.
					XslTransform xslt = new XslTransform();
					xslt.Load(Path.Combine(folder, format.SelectSingleNode("File").InnerText));
					XsltArgumentList args = new XsltArgumentList();
					args.AddParam("offset", "", 0);
					args.AddParam("type", "", assay.ApplicationType.ToString());
					args.AddParam("path", "", "images");
					args.AddParam("reportType", "", "Complete");
					args.AddParam("index", "", assay.ActivePrimerSet.Id);
					StringWriter html = new StringWriter();
					// The stylesheet runs over the active set's XML and must render a heading that
					// carries the set's Id.
					xslt.Transform(assay.ActivePrimerSetXml(), args, html, null);
					Assert.Contains("Primer set #" + assay.ActivePrimerSet.Id + ",", html.ToString());
				}
			}
		}
	}
}
