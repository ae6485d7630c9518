/*
 * Checks saving, opening and importing of assays through ProjectWindow, CAssay,
 * MainWindow.SaveAssay and the assay window, using files written to fresh temporary directories in
 * place of file dialogs. One three-record FASTA text serves most tests. ImportedAssay builds an AQ
 * assay from its first record, and DesignedAssay runs a design on that. The save and open tests
 * compare what a file gives back with the assay that wrote it.
 */
using System;
using System.IO;
using System.Reflection;
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// The File menu jobs of part 003 (save, open, import) as MainWindow and the assay window join
	/// them to ProjectWindow and CAssay, short of the file dialogs (run under Xvfb).
	/// </summary>
	public class FileJobTests
	{
		static FileJobTests()
		{
			TestData.EnsureXmlBesideHost();
		}

		/// <summary>
		/// Three records, each with one bracketed polymorphism. The first record is split over four
		/// lines.
		/// </summary>
		const string Fasta =
			">rs101 first locus\nGCTAAGACAATTACATAACATACACGTCAGCACGAACTTGTTGGCCAGTGTGAATCGCTTAAGGTTAAGTAAGTGTGATGCA\n" +
			"TACGCCTTACTTGCTGTGTCCACCATCGGACTGGCATTATTACACTCAGAACAGAACTCGGTAATTGA[C/T]AGGTCACGCAGA\n" +
			"GGCGCGCCTCCTGAAGTGCGTGGACACTCGCTATGAATCTCTGATTACCACTCTGCCAACTCCAGCGCGGTCAGTTCCATCA\n" +
			"CCTAAGTAACCGAATAATGCGTTCGCTCTATTGACTACGACGCGCTCATTCCTTG\n" +
			">rs202 second locus\nACGTTGCAAGCTTGACCTAGGATCCGATTACAGGCTTAACGGTACCATGGATCCTTAGGCA[A/G]TTGACCAGTGCAATCG\n" +
			">rs303 third locus\nTTGACGGATCCAAGCTTGCATGCCTGCAGGTCGACTCTAGAGGATCCCCGGGTACC[C/T]GAGCTCGAATTCACTGGCCG\n";

		static string TempFile(string name, string text)
		{
			// Each call makes its own directory, so fixed names never clash between tests. Null
			// text leaves the file unwritten, for a save to create.
			string dir = Path.Combine(Path.GetTempPath(), "filejobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name);
			if (text != null) File.WriteAllText(file, text);
			return file;
		}

		// The first record imported, as File > Import Sequences leaves it.
		static CAssay ImportedAssay(ProjectWindow project)
		{
			CAssay assay = project.AddNewAssay();
			using (StreamReader reader = new StreamReader(TempFile("one.fasta", Fasta)))
			{
				// Only the first record is read, and the reader is closed right after.
				assay.Sequence.SetTemplate(new Template(Sequence.PreParseInput(assay.ImportFASTA(reader)), AssayType.AQ));
			}
			assay.ApplicationType = AssayType.AQ;
			assay.Sequence.TargetRegion = Region.Empty;
			assay.SetTargetRegion();
			return assay;
		}

		// ... and designed, as Run Assay Design leaves it.
		static CAssay DesignedAssay(ProjectWindow project)
		{
			CAssay assay = ImportedAssay(project);
			assay.RunComplete();
			return assay;
		}

		[Fact]
		public void SaveWritesTheAssayWithItsFinalSetAndTheNameFollowsTheFile()
		{
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay assay = DesignedAssay(project);
			string file = TempFile("saved.assay.xml", null);
			// The design must have left a final set for the save to write.
			Assert.NotNull(assay.Results.FinalPrimerSet);

			Assert.True(assay.SaveAssayAs(file));
			assay.Description = "edited after the first save";
			// SaveAssay writes to the path SaveAssayAs set, including the later description, and
			// clears the edited flag.
			Assert.True(MainWindow.SaveAssay(assay));

			Assert.False(assay.AssayEdited);
			// The name drops the whole ".assay.xml" ending, not just the last extension.
			Assert.Equal("saved", assay.PathToName());
			Assert.Contains("edited after the first save", File.ReadAllText(file));

			// A path with backslashes also gives its file name, here "moved".
			assay.Path = @"C:\assays\moved.xml";
			Assert.Equal("moved", assay.PathToName());
		}

		[Fact]
		public void SaveAsRefusesAFileAnotherAssayOfTheProjectUses()
		{
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay first = project.AddNewAssay();
			CAssay second = project.AddNewAssay();
			string file = TempFile("first.xml", null);
			Assert.True(first.SaveAssayAs(file));

			// A second assay of the same project may not take the first one's file. Once refused,
			// it keeps no path.
			Assert.False(second.SaveAssayAs(file));
			Assert.Null(second.Path);
		}

		[Fact]
		public void OpenedAssayShowsItsSequenceResultsAndFinalSet()
		{
			CAssay designed = DesignedAssay(new ProjectWindow(new CProject()));
			string file = TempFile("designed.xml", null);
			designed.SaveAssayAs(file);

			// A separate project opens the file, so nothing is shared with the assay that wrote
			// it.
			ProjectWindow freeAssays = new ProjectWindow(new CProject());
			CAssay opened = freeAssays.AddExistingAssay(file);
			using (AssayWindow window = new AssayWindow(opened, freeAssays))
			{
				// Raising the change by hand fills the final primer labels read below.
				window.OnSelectedPrimerSetChanged(opened, null);
				Assert.Equal(designed.Sequence.Representation, window.SequenceEditTextBox.Template.Representation);
				Assert.Equal(designed.Results.CombinationResults.Count, opened.Results.CombinationResults.Count);
				Assert.Equal(designed.Results.FinalPrimerSet.PCRPrimers.ForwardPrimer.ToString(),
					window.Controls.Find("lblFinalForwardPrimerSequence", true)[0].Text);
			}
		}

		[Fact]
		public void FileThatIsNoAssayIsRefusedWithTheCodesMessage()
		{
			CProject project = new CProject();
			string file = TempFile("list.xml", "<?xml version=\"1.0\"?><shopping><item>milk</item></shopping>");

			// The refusal carries the code's own message and adds no assay to the project.
			Exception e = Assert.ThrowsAny<Exception>(() => new ProjectWindow(project).AddExistingAssay(file));
			Assert.Equal("Invalid xml format", e.Message);
			Assert.Equal(0, project.NrOfAssays);
		}

		[Fact]
		public void FastaFileWithThreeRecordsGivesThreeAssaysNamedFromTheirHeaders()
		{
			ProjectWindow freeAssays = new ProjectWindow(new CProject());
			string names = "";
			using (StreamReader reader = new StreamReader(TempFile("three.fasta", Fasta)))
			{
				// Peek returns -1 at the end of the file. Each ImportFASTA call consumes one
				// record and names the assay after its header, without the ">".
				while (reader.Peek() != -1)
				{
					CAssay assay = freeAssays.AddNewAssay();
					string sequence = assay.ImportFASTA(reader);
					Assert.Contains("/", sequence);
					names += assay.AssayName + ";";
				}
			}
			Assert.Equal("rs101 first locus;rs202 second locus;rs303 third locus;", names);
		}

		[Fact]
		public void EmblAndGenBankFilesImportOneSequenceEachAndTheImportReplacesTheWindowsSequence()
		{
			// 164 bases, written 60, 60 and 44 to a line. EMBL lines end with the running count
			// (60, 120, 164), and GenBank lines start with the position counted from 1 (1, 61,
			// 121).
			string bases = "ATGGCGTACGATTCGGAATCCGTAGCTAGGCTTAACGGATCCAGTTGACCATGCAAGCTTCGGATCAGGTACCAATTGCGCA" +
				"TTCGAGCTCGGTACCCGGGGATCCTCTAGAGTCGACCTGCAGGCATGCAAGCTTGGCACTGGCCGTCGTTTTACAACGTCGT";
			// The GenBank copy is rotated by 70 bases, so its import can be told apart from the
			// EMBL one.
			string rotated = bases.Substring(70) + bases.Substring(0, 70);
			string embl = "ID   X1; SV 1; linear; DNA; STD; SYN; 164 BP.\nXX\nDE   test entry\nXX\nSQ   Sequence\n";
			string genBank = "LOCUS       X1  164 bp    DNA\nDEFINITION  test entry.\nORIGIN\n";
			for (int i = 0; i < bases.Length; i += 60)
			{
				embl += "     " + bases.Substring(i, Math.Min(60, bases.Length - i)) + "  " + Math.Min(i + 60, bases.Length) + "\n";
				genBank += (i + 1).ToString().PadLeft(9) + " " + rotated.Substring(i, Math.Min(60, bases.Length - i)) + "\n";
			}
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay assay = project.AddNewAssay();
			using (AssayWindow window = new AssayWindow(assay, project))
			{
				// A FASTA sequence is loaded first, so each import must replace what the window
				// shows.
				window.SetInitialSequence(assay.ImportFASTA(new StreamReader(TempFile("one.fasta", Fasta))));
				// ImportSequence (the window's Import button) puts the editor in Edit mode first.
				MethodInfo setEditMode = typeof(AssayWindow).GetMethod("SetEditMode", BindingFlags.NonPublic | BindingFlags.Instance);
				setEditMode.Invoke(window, null);
				window.SetInitialSequence(assay.ImportEMBL(TempFile("x1.embl", embl + "//\n")));
				Assert.Equal(bases, assay.Sequence.Preferred);
				// Notes keep the file's header text.
				Assert.StartsWith("ID   X1", assay.Notes);

				setEditMode.Invoke(window, null);
				window.SetInitialSequence(assay.ImportGenBank(TempFile("x1.gb", genBank + "//\n")));
				Assert.Equal(rotated, assay.Sequence.Preferred);
				Assert.StartsWith("LOCUS", assay.Notes);
			}
		}
	}
}
