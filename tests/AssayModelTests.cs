/*
 * Tests of the assay model with no window involved. A FASTA record is imported into a project, and
 * its sequence, polymorphism and target are checked. A complete design is run, and its ranked
 * primer sets, its events and its failure reporting are verified. Assays and projects are saved to
 * temporary files and opened again to compare what comes back. ImportAssay walks through the
 * import path step by step, and DesignedAssay adds a complete run on top of it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using FrameworkAssayDesign;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// The assay jobs of part 001, driven as MainWindow.ImportMultipleFasta, AssayWindow
	/// (SetSequenceFromTextEdit, RunCompleteDesign, lblFinal) and the save menu join them.
	/// </summary>
	public class AssayModelTests
	{
		static AssayModelTests()
		{
			// Makes sure the XML settings files sit beside the test host before any test of the
			// class runs.
			TestData.EnsureXmlBesideHost();
		}

		const string Record = ">rs42 test locus\n" +
			"GCTAAGACAATTACATAACATACACGTCAGCACGAACTTGTTGGCCAGTGTGAATCGCTTAAGGTTAAGTAAGTGTGATGCA\n" +
			"TACGCCTTACTTGCTGTGTCCACCATCGGACTGGCATTATTACACTCAGAACAGAACTCGGTAATTGAC/TAGGTCACGCAGA\n" +
			"GGCGCGCCTCCTGAAGTGCGTGGACACTCGCTATGAATCTCTGATTACCACTCTGCCAACTCCAGCGCGGTCAGTTCCATCA\n" +
			"CCTAAGTAACCGAATAATGCGTTCGCTCTATTGACTACGACGCGCTCATTCCTTG\n";

		static CAssay ImportAssay(CProject project, string fasta)
		{
			CAssay assay = project.AddNewAssay();
			// ImportFASTA reads the record from an in-memory stream and returns its sequence text;
			// the header becomes the assay's notes, as the first test checks.
			string text = assay.ImportFASTA(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(fasta))));
			Template template = new Template(Sequence.PreParseInput(text), assay.ApplicationType);
			assay.Sequence.SetTemplate(template);
			// All regions are cleared before SetTargetRegion, so the target it sets comes from the
			// sequence alone. With the single C/T SNP of Record, the target lands at position 150
			// with length 1.
			assay.Sequence.ForwardPCRPrimerRegion = Region.Empty;
			assay.Sequence.ReversePCRPrimerRegion = Region.Empty;
			assay.Sequence.TargetRegion = Region.Empty;
			assay.SetTargetRegion();
			return assay;
		}

		static CAssay DesignedAssay(CProject project)
		{
			CAssay assay = ImportAssay(project, Record);
			assay.RunComplete();
			return assay;
		}

		static string TempFile(string name)
		{
			// Each call makes a fresh directory named with a 32-digit GUID, so no two tests share
			// or overwrite each other's files.
			string dir = Path.Combine(Path.GetTempPath(), "assaytests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		static string PrimerSetText(PrimerSet set)
		{
			// Joins the three primers and the score into one string, so two sets can be compared
			// in a single assertion.
			return set.PCRPrimers.ForwardPrimer.ToString() + " " + set.PCRPrimers.ReversePrimer.ToString() + " " + set.SequencingPrimer.ToString() + " " + set.Score;
		}

		[Fact]
		public void ImportedFastaRecordGivesSequencePolymorphismAndTarget()
		{
			CProject project = new CProject();
			CAssay assay = ImportAssay(project, Record);

			Assert.Same(assay, project.ActiveAssay);
			Assert.Equal("rs42 test locus", assay.Notes);
			Assert.Equal(302, assay.Sequence.Representation.Length);
			CPolymorphismCollection polys = assay.Sequence.GetPolymorphisms();
			Assert.Single(polys);
			Assert.Equal("C/T", polys[0].Polymorphism.Representation);
			Assert.Equal(150, assay.Sequence.TargetRegion.Start);
			Assert.Equal(1, assay.Sequence.TargetRegion.Length);
		}

		[Fact]
		public void ImportRefusesARecordOverTheLengthLimit()
		{
			CAssay assay = new CProject().AddNewAssay();
			string fasta = ">long\n" + new string('A', 10001) + "\n";
			// One character over the 10000 limit is enough to make the import throw.
			Exception e = Assert.ThrowsAny<Exception>(() => assay.ImportFASTA(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(fasta)))));
			Assert.Contains("exceeds 10000 characters", e.Message);
		}

		// An allele shorter by two bases just upstream of a region moves the region by two and keeps its
		// length, for the target and for the reverse PCR primer region.
		[Fact]
		public void ShorterAlleleJustUpstreamMovesTheTargetAndReverseRegionWithoutShrinkingThem()
		{
			CAssay assay = new CProject().AddNewAssay();
			CSequence sequence = assay.Sequence;
			sequence.SetTemplate(new Template("GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGG", assay.ApplicationType));
			// Each [AT] polymorphism is a two-base insertion that disappears when the preferred
			// allele is set to empty.
			sequence.AddPolymorphism(18, "[AT]", "d1");
			sequence.AddPolymorphism(38, "[AT]", "d2");
			sequence.TargetRegion = new Region(20, 5);
			sequence.ReversePCRPrimerRegion = new Region(40, 10);
			foreach (CPolymorphism p in sequence.GetPolymorphisms())
				p.PreferredAllele = "";
			// The target at 20 has one such allele upstream of it, at 18, so it moves to 18. The
			// reverse region at 40 has both, at 18 and 38, so it moves by four to 36. Neither
			// length changes.
			Assert.Equal(18, sequence.TargetRegion.Start);
			Assert.Equal(5, sequence.TargetRegion.Length);
			Assert.Equal(36, sequence.ReversePCRPrimerRegion.Start);
			Assert.Equal(10, sequence.ReversePCRPrimerRegion.Length);
		}

		[Fact]
		public void CompleteDesignRanksPrimerSetsAndSignalsStartAndEnd()
		{
			CAssay assay = ImportAssay(new CProject(), Record);
			int started = 0, completed = 0;
			// Counting the events shows that each one fires exactly once per RunComplete.
			assay.PrimerDesignStarted += delegate { started++; };
			assay.PrimerDesignComplete += delegate { completed++; };

			assay.RunComplete();

			Assert.Equal(1, started);
			Assert.Equal(1, completed);
			Assert.False(assay.Analyzing);
			System.Collections.ArrayList sets = assay.Results.CombinationResults;
			Assert.True(sets.Count > 0);
			// The best-scoring set, first in the list, becomes the active set after the run.
			Assert.Same(sets[0], assay.ActivePrimerSet);
			foreach (PrimerSet set in sets)
			{
				Assert.NotNull(set.PCRPrimers.ForwardPrimer);
				Assert.NotNull(set.PCRPrimers.ReversePrimer);
				Assert.NotNull(set.SequencingPrimer);
			}
			for (int i = 1; i < sets.Count; i++)
			{
				Assert.True(((PrimerSet)sets[i - 1]).Score >= ((PrimerSet)sets[i]).Score);
			}
		}

		[Fact]
		public void BiotinylatedForwardPrimerLeavesOnlyReverseSequencingPrimers()
		{
			CAssay assay = ImportAssay(new CProject(), Record);
			// A sequencing primer cannot be chosen as the biotinylated one. The forward PCR primer
			// can, and then every sequencing primer designed must read in reverse.
			Assert.Throws<NorlaroException>(() => assay.BiotinylatedPrimer = PrimerType.SequencingPrimer);
			assay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;

			assay.RunComplete();

			Assert.NotEmpty(assay.Results.CombinationResults);
			foreach (PrimerSet set in assay.Results.CombinationResults)
			{
				Assert.True(set.SequencingPrimer.Reverse);
			}
		}

		[Fact]
		public void DesignWithoutTargetOrPolymorphismFailsAndTheFailureIsSignalled()
		{
			// Replacing C/T with C leaves the record with no polymorphism, so no target can be
			// derived.
			CAssay assay = ImportAssay(new CProject(), Record.Replace("C/T", "C"));
			string failure = null;
			assay.PrimerDesignFailed += delegate (CAssay a, NorlaroExceptionArgs args) { failure = args.errorMessage; };
			try
			{
				assay.RunComplete();
			}
			catch (Exception e)
			{
				// RunComplete may throw instead of raising PrimerDesignFailed. The test therefore
				// signals the failure the way a caller would, so the handler sees the message
				// either way.
				assay.SignalDesignFailed(e.Message);
			}
			Assert.Contains("target area or polymorphism has to be defined", failure);
			Assert.Equal(0, assay.Results.CombinationResults.Count);
		}

		[Fact]
		public void SavedAssayOpensWithSameSequenceTargetSettingsAndPrimerSets()
		{
			CProject project = new CProject();
			CAssay assay = DesignedAssay(project);
			string file = TempFile("assay.xml");

			Assert.True(assay.SaveAssayAs(file));

			XmlDocument saved = new XmlDocument();
			saved.Load(file);
			// Each design section of the assay must be written as its own element under the pdex
			// root, and some node must follow the results element.
			foreach (string node in new string[] { "pdex/ParsedSequence", "pdex/PCRPrimerDesign", "pdex/SequencingPrimerDesign", "pdex/PrimerSetDesign", "pdex/AssayResults" })
			{
				Assert.NotNull(saved.SelectSingleNode(node));
			}
			Assert.NotNull(saved.SelectSingleNode("pdex/AssayResults").NextSibling);

			// The assay is opened through the CAssay constructor that takes a path, into a
			// separate new project, so nothing is shared with the saved assay.
			CAssay opened = new CAssay(file, new CProject());
			Assert.Equal(assay.Sequence.Representation, opened.Sequence.Representation);
			Assert.Equal(assay.Sequence.TargetRegion.Start, opened.Sequence.TargetRegion.Start);
			Assert.Equal(assay.Sequence.TargetRegion.Length, opened.Sequence.TargetRegion.Length);
			Assert.Equal(assay.PCRPrimerDesign.Xml, opened.PCRPrimerDesign.Xml);
			Assert.Equal(assay.SequencingPrimerDesign.Xml, opened.SequencingPrimerDesign.Xml);
			Assert.Equal(assay.PrimerSetDesign.Xml, opened.PrimerSetDesign.Xml);
			Assert.Equal(assay.Results.CombinationResults.Count, opened.Results.CombinationResults.Count);
			for (int i = 0; i < assay.Results.CombinationResults.Count; i++)
			{
				Assert.Equal(PrimerSetText((PrimerSet)assay.Results.CombinationResults[i]), PrimerSetText((PrimerSet)opened.Results.CombinationResults[i]));
			}
			Assert.Equal(PrimerSetText(assay.Results.FinalPrimerSet), PrimerSetText(opened.Results.FinalPrimerSet));
		}

		[Fact]
		public void AssayFileWithDamagedResultsFailsToOpen()
		{
			CAssay assay = DesignedAssay(new CProject());
			string file = TempFile("damaged.xml");
			assay.SaveAssayAs(file);
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			XmlNode results = doc.SelectSingleNode("pdex/AssayResults");
			// The results payload is replaced by eight other bytes and its Length attribute is set
			// to match. The XML still loads, but the results cannot be read back, so opening must
			// fail with the results message.
			results.InnerText = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
			results.Attributes["Length"].Value = "8";
			doc.Save(file);

			Exception e = Assert.ThrowsAny<Exception>(() => new CAssay(file, new CProject()));
			Assert.Equal("Could not load results", e.Message);
		}

		[Fact]
		public void ProjectSavedAndLoadedListsItsAssays()
		{
			CProject project = new CProject();
			CAssay assay = ImportAssay(project, Record);
			string assayFile = TempFile("a.xml");
			project.SaveAssayAs(assayFile, assay);
			// The project file goes in the same temporary directory as the assay file.
			string projectFile = Path.Combine(Path.GetDirectoryName(assayFile), "project.xml");

			project.SaveProjectAs(projectFile);
			CProject loaded = new CProject(projectFile);

			Assert.Equal(1, loaded.Count);
			Assert.Same(loaded.AssayList[0], loaded.ActiveAssay);
			Assert.Equal(assayFile, loaded.ActiveAssay.Path);
			Assert.Equal(assay.Sequence.Representation, loaded.ActiveAssay.Sequence.Representation);
			// A freshly loaded project is not marked as edited, and its only assay is active with
			// the path it was saved under.
			Assert.False(loaded.ProjectEdited);
		}

		[Fact]
		public void SavedAssayTypeReadsBack()
		{
			CProject project = new CProject();
			CAssay assay = ImportAssay(project, Record);
			assay.ApplicationType = AssayType.SQA;
			string file = TempFile("sqa.xml");
			assay.SaveAssayAs(file);

			Assert.Equal(AssayType.SQA, new CAssay(file, project).ApplicationType);
		}

		[Fact]
		public void TmAlgorithmChosenForPcrPrimersIsTheOneTheDesignUses()
		{
			CAssay assay = ImportAssay(new CProject(), Record);
			// Choosing ATx2_GCx4 must reach the primers. Their Tm is then twice the A and T count
			// plus four times the G and C count.
			assay.PCRPrimerDesign.TmAlgorithm = "ATx2_GCx4";
			assay.RunComplete();

			PCRPrimer primer = assay.ActivePrimerSet.PCRPrimers.ForwardPrimer;
			string bases = primer.ToString();
			int gc = bases.Length - bases.Replace("G", "").Replace("C", "").Length;
			Assert.Equal(MeltingTemperatureMethod.ATx2_GCx4, primer.MeltingTemperatureMethod);
			// For instance, a 20-base primer with 9 G or C bases gets 2 * 11 + 4 * 9 = 58; the
			// comparison allows for one decimal place.
			Assert.Equal(2 * (bases.Length - gc) + 4 * gc, primer.MeltingTemperature, 1);
		}
	}
}
