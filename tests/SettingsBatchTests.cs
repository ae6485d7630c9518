/*
 * Drives the settings dialog and batch design through their private handlers and fields, reached
 * by reflection with Private.Call and Private.Field, just as their own events reach them. Edit
 * selects a branch of the settings tree and types into the grid. Answer runs an action while a
 * timer presses a button on the modal message box or file dialog that the action opens.
 * KeepingUserDefaults restores the user's AssaySetup.xml around tests that write it. ImportAssay
 * builds a designable assay from an in-memory FASTA record that holds a C/T SNP.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;
using static AssayDesign.Tests.Private;

namespace AssayDesign.Tests
{
	/// <summary>
	/// The settings dialog (File > Default Settings and the assay window's Settings button) and
	/// batch design, driven through their own handlers (run under Xvfb).
	/// </summary>
	public class SettingsBatchTests
	{
		static SettingsBatchTests()
		{
			// Touching a TestData member makes its static constructor copy the XML data before any
			// test of this class runs.
			TestData.EnsureXmlBesideHost();
		}

		/// <summary>
		/// The batch test expects this header text, "locusA test", as the name of the saved files.
		/// </summary>
		const string Fasta = ">locusA test\n" +
			"GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGGTT\n" +
			"AAGTAAGTGTGATGCATACGCCTTTACTTGCTGTGTCCACCCCATCGGACTGGCATTTTTATTACACTCA\n" +
			"GAAACAGAACC/TCGGGTAATTTTGACAGGTCACGCAGAGGCGCGCCCTCCTGAAGTGCGTGGACACTCG\n" +
			"CTATGAATCTCTGATTTACCCACTCTGCCAAACTCCAGCGCGGTCAGTTCCATCACCCTAAGTAACCGAA\n" +
			"TAATGCGTTCGCTCTATTGACT\n";

		static void Click(object o, string handler)
		{
			// Handlers take a sender and EventArgs, so the object passes itself as the sender.
			Call(o, handler, o, EventArgs.Empty);
		}

		static CAssay ImportAssay(CProject project)
		{
			CAssay assay = project.AddNewAssay();
			string text = assay.ImportFASTA(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(Fasta))));
			assay.Sequence.SetTemplate(new Template(Sequence.PreParseInput(text), assay.ApplicationType));
			assay.Sequence.TargetRegion = Region.Empty;
			assay.SetTargetRegion();
			return assay;
		}

		static string MinPcrLength(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			// The XPath yields the PCR minimum primer length; the tests compare it with the
			// factory 18 and the edited 22 or 40.
			return doc.SelectSingleNode("//PCRPrimerDesign/GeneralSettings/MinPrimerLength").InnerText;
		}

		/// <summary>Shows the dialog, picks a branch of its tree and types a value into the grid as a user does.</summary>
		static void Edit(AssaySettings dialog, string branch, string element, string value)
		{
			dialog.Show();
			TreeView tree = (TreeView)Field(dialog, "tvPCRSettings");
			foreach (TreeNode node in tree.Nodes[0].Nodes)
				if (node.Text == branch)
					tree.SelectedNode = node;
			// Each grid control's Tag is cast to an XmlNode, whose element name picks the field to
			// fill.
			foreach (Control c in ((Control)Field(dialog, "settingsGrid")).Controls)
				if (((XmlNode)c.Tag).Name == element)
				{
					if (c is ComboBox) ((ComboBox)c).SelectedItem = value; else c.Text = value;
				}
			// ValidateChildren raises the grid controls' validation, so the typed value is checked
			// and taken in.
			dialog.ValidateChildren();
		}

		static Control Find(Control root, Predicate<Control> match)
		{
			foreach (Control c in root.Controls)
			{
				// The search is depth-first in control order and returns the first match,
				// including nested controls.
				Control found = match(c) ? c : Find(c, match);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Runs act and presses the named button of the message box or file dialog it shows, a file
		/// dialog given fileName first; returns the message box's text.
		/// </summary>
		internal static string Answer(string button, Action act, string fileName = null)
		{
			string text = null;
			Timer timer = new Timer();
			timer.Interval = 100;
			// The tick runs on the UI thread while act blocks in a modal dialog, whose message
			// loop keeps the timer firing.
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					// Mnemonic ampersands are removed before comparing, so a button labelled
					// "&Yes" matches "Yes".
					Control pressed = Find(form, c => c is Button && c.Text.Replace("&", "") == button);
					if (pressed == null || (form.GetType().Name != "MessageBoxForm" && form.GetType().Name != "DialogForm")) continue;
					// The timer is stopped before pressing, so a later tick cannot press a second
					// dialog.
					timer.Stop();
					// A file dialog gets its file name typed into the combo box that ends in
					// ".txt"; only a message box supplies text, so text stays null when fileName
					// is given.
					if (fileName != null) Find(form, c => c is ComboBox && c.Text.EndsWith(".txt")).Text = fileName;
					else text = (string)Field(form, "msgbox_text");
					((Button)pressed).PerformClick();
					return;
				}
			};
			timer.Start();
			try { act(); }
			finally { timer.Dispose(); }
			return text;
		}

		/// <summary>Runs act with the user's AssaySetup.xml put back as it was afterwards.</summary>
		static void KeepingUserDefaults(Action act)
		{
			string path = Application.UserAppDataPath + "/AssaySetup.xml";
			// When there was no file beforehand, kept is null, and the file the test wrote is
			// deleted afterwards.
			byte[] kept = File.Exists(path) ? File.ReadAllBytes(path) : null;
			try { act(); }
			finally
			{
				if (kept != null) File.WriteAllBytes(path, kept); else File.Delete(path);
			}
		}

		[Fact]
		public void SetAsDefaultWritesTheDefaultsTheNextAssayUsesAndFactoryRestoresThem()
		{
			KeepingUserDefaults(delegate
			{
				CProject project = new CProject();
				using (AssaySettings dialog = new AssaySettings(project, false, true))
				{
					Edit(dialog, "PCR Primer", "MinPrimerLength", "22");
					Click(dialog, "btSetDefault_Click");
				}
				Assert.Equal("22", MinPcrLength(File.ReadAllText(Application.UserAppDataPath + "/AssaySetup.xml")));
				// A new assay takes its settings from the saved defaults.
				Assert.Equal("22", MinPcrLength(project.AddNewAssay().PCRPrimerDesign.Xml));

				using (AssaySettings dialog = new AssaySettings(project, false, true))
				{
					Assert.Equal("22", MinPcrLength(((XmlDocument)Field(dialog, "xmlDoc")).OuterXml));
					Click(dialog, "btFactory_Click");
					// The factory values are only written once the question is answered No; the
					// next assay then gets 18 again.
					Answer("No", () => Click(dialog, "btSetDefault_Click"));
				}
				Assert.Equal("18", MinPcrLength(project.AddNewAssay().PCRPrimerDesign.Xml));
			});
		}

		[Fact]
		public void AssaySettingsRefuseAMinimumPrimerLengthAboveTheMaximum()
		{
			CProject project = new CProject();
			CAssay assay = project.AddNewAssay();
			using (AssaySettings dialog = new AssaySettings(assay, project, false, false))
			{
				Edit(dialog, "PCR Primer", "MinPrimerLength", "40");
				string message = Answer("OK", () => Click(dialog, "btOk_Click"));
				Assert.Contains("The maximum PCR primer length (28) can not be smaller than the minimum PCR primer length (40).", message);
				// The refusal leaves the dialog open, and the assay keeps its length of 18
				// afterwards.
				Assert.True(dialog.Visible);
			}
			Assert.Equal("18", MinPcrLength(assay.PCRPrimerDesign.Xml));

			KeepingUserDefaults(delegate
			{
				CProject empty = new CProject();
				using (AssaySettings dialog = new AssaySettings(empty, false, true))
				{
					Edit(dialog, "PCR Primer", "MinPrimerLength", "40");
					// The defaults path gives the same refusal, and nothing is written to the
					// defaults.
					Assert.Contains("can not be smaller than the minimum PCR primer length (40).", Answer("OK", () => Click(dialog, "btSetDefault_Click")));
				}
				Assert.Equal("18", MinPcrLength(empty.AddNewAssay().PCRPrimerDesign.Xml));
			});
		}

		[Fact]
		public void AssaySettingsOkClearsResultsAndReanalysesTheActiveSetWithTheNewTmAlgorithm()
		{
			CProject project = new CProject();
			CAssay assay = ImportAssay(project);
			assay.RunComplete();
			PrimerSet active = assay.ActivePrimerSet;
			// The Tm and score are recorded before the change, so the test can show they were
			// recomputed.
			double tm = active.PCRPrimers.ForwardPrimer.MeltingTemperature;
			double score = active.Score;
			using (AssaySettings dialog = new AssaySettings(assay, project, true, false))
			{
				Edit(dialog, "PCR Primer", "Algorithm", "GCContent");
				// Changing the algorithm asks for confirmation; Yes clears the results and
				// reanalyses the active set.
				Assert.Contains("Do you want to proceed?", Answer("Yes", () => Click(dialog, "btOk_Click")));
			}
			Assert.Equal(0, assay.Results.CombinationResults.Count);
			Assert.Null(assay.Results.FinalPrimerSet);
			Assert.Equal("GCContent", assay.PCRPrimerDesign.TmAlgorithm);
			Assert.Equal(MeltingTemperatureMethod.GCContent, assay.ActivePrimerSet.PCRPrimers.ForwardPrimer.MeltingTemperatureMethod);
			Assert.NotEqual(tm, assay.ActivePrimerSet.PCRPrimers.ForwardPrimer.MeltingTemperature);
			Assert.NotEqual(score, assay.ActivePrimerSet.Score);
		}

		[Fact]
		public void BatchDesignsEachOpenAssaySavesItUnderAFreeNameAndSavesTheLog()
		{
			CProject project = new CProject();
			ImportAssay(project);
			// Both assays come from the same FASTA record and so share a name; the second is
			// therefore saved as "ver 1".
			ImportAssay(project);
			// This assay has no sequence and must be skipped and logged.
			CAssay empty = project.AddNewAssay();
			string dir = Path.Combine(Path.GetTempPath(), "batchtests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string log = Path.Combine(dir, "Batch Log.txt");
			string text;
			// The batch thread's body, without the main window: its constructor runs the licence
			// check, so closing a designed assay's window fails here and is logged after its save.
			using (BatchDesign batch = new BatchDesign(null))
			{
				batch.AssayList = project.AssayList;
				batch.BatchDirectory = dir;
				// When the batch asks where to save the log, the Save button is pressed with the
				// log path typed in.
				Answer("Save", batch.RunBatch, log);
				text = ((Control)Field(batch, "txtStatus")).Text;
			}
			// The saved log must equal the status box's text.
			Assert.Equal(text, File.ReadAllText(log));
			Assert.True(File.Exists(Path.Combine(dir, "locusA test.xml")));
			Assert.True(File.Exists(Path.Combine(dir, "locusA test ver 1.xml")));
			Assert.Contains("Assay saved to " + dir + "\\locusA test ver 1.xml", text);
			PrimerSet best = ((CAssay)project.AssayList[0]).Results.FinalPrimerSet;
			// The quality name comes from the best set's score rounded to an integer.
			Assert.Contains("'locusA test' done.\r\n  Best primer set:\r\n    Quality: " + Scoring.GetQualityName((int)Math.Round(best.Score)), text);
			Assert.Contains("Sequencing primer:\t\t" + best.SequencingPrimer, text);
			Assert.Contains("Skipped empty or unintelligible assay '" + empty.AssayName + "'.", text);
			Assert.Contains("Batch finished ", text);
		}
	}
}
