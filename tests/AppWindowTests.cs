/*
 * Builds an assay through a project window, gives it a template holding one SNP written as two
 * alleles around a slash, and opens its assay window to check that the sequence editor and primer
 * view show that template in its preferred form.
 */
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// The assay window of part 003, opened on an assay as MainWindow.NewAssay opens one (run under Xvfb).
	/// </summary>
	public class AppWindowTests
	{
		static AppWindowTests()
		{
			TestData.EnsureXmlBesideHost();
		}

		const string Seq = "GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGG" +
			"TTAAGTAAGTGTGATGCATACGCCTTTACTTGC/TTGTGTCCACCCCATCGGACTGGCATTTTTATTACACTCAGAAAC";

		[Fact]
		public void AssayWindowShowsTheSequenceWithItsSnpInEditorAndPrimerView()
		{
			ProjectWindow project = new ProjectWindow(new CProject());
			CAssay assay = project.AddNewAssay();
			assay.Sequence.SetTemplate(new Template(Seq, assay.ApplicationType));

			using (AssayWindow window = new AssayWindow(assay, project))
			{
				string preferred = assay.Sequence.Preferred;
				// The "C/T" SNP takes three characters in Seq but one base in the preferred
				// sequence, so that sequence is two shorter.
				Assert.Equal(Seq.Length - 2, preferred.Length);
				Assert.Equal(Seq, window.SequenceEditTextBox.Template.Representation);
				Assert.Equal(preferred, window.SequenceEditTextBox.Text);
				Assert.Same(window.SequenceEditTextBox.Template, window.PrimerView.Template);
				window.PrimerView.Select(0, preferred.Length);
				Assert.Equal(preferred, window.PrimerView.SelectedText);
			}
		}
	}
}
