using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FrameworkAssayDesign;
using GUIAssayDesign;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// Projects as MainWindow's project handlers drive ProjectWindow and CProject, the About window,
	/// and the licence window without a product list (run under Xvfb).
	/// </summary>
	public class ProjectHelpTests
	{
		static ProjectHelpTests()
		{
			TestData.EnsureXmlBesideHost();
		}

		const string SeqA = "GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGG";
		const string SeqB = "TTAAGTAAGTGTGATGCATACGCCTTTACTTGCTTGTGTCCACCCCATCGGACTGGCATTTTTATTAC";

		[Fact]
		public void ProjectWithANewAndAnExistingAssayIsSavedOpenedAndLosesARemovedAssay()
		{
			string dir = Path.Combine(Path.GetTempPath(), "projecttests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string existingFile = Path.Combine(dir, "existing.xml");
			string newFile = Path.Combine(dir, "new.xml");
			string projectFile = Path.Combine(dir, "project.xml");
			CAssay other = new CProject().AddNewAssay();
			other.Sequence.SetTemplate(new Template(SeqB, other.ApplicationType));
			other.SaveAssayAs(existingFile);

			// mnNewProject_Click, Project > Add assay > New and > Existing
			ProjectWindow window = new ProjectWindow(new CProject());
			CProject project = window.ProjectObject;
			CAssay fresh = window.AddNewAssay();
			fresh.Sequence.SetTemplate(new Template(SeqA, fresh.ApplicationType));
			Assert.NotNull(window.AddExistingAssay(existingFile));
			Assert.Null(project.AddExistingAssay(existingFile));

			// mnSaveProject_Click: the assays first (the new one through its Save As dialog), then
			// the project, which has no path yet and so goes to Save project as
			project.SaveAssayAs(newFile, fresh);
			window.SaveAssays();
			Assert.False(project.SaveProject());
			project.SaveProjectAs(projectFile);
			Assert.Equal("project", project.ProjectName);
			Assert.False(project.ProjectEdited);

			// mnOpenProject_Click
			ProjectWindow opened = new ProjectWindow(new CProject(projectFile));
			CProject loaded = opened.ProjectObject;
			Assert.Equal(2, loaded.Count);
			Assert.Equal(newFile, ((CAssay)loaded.AssayList[0]).Path);
			Assert.Equal(SeqA, ((CAssay)loaded.AssayList[0]).Sequence.Representation.ToString());
			Assert.Equal(SeqB, ((CAssay)loaded.AssayList[1]).Sequence.Representation.ToString());
			Assert.False(loaded.ProjectEdited);

			// Project > Remove assay, then Save project writes to the project's own file
			opened.RemoveAssay((CAssay)loaded.AssayList[0]);
			Assert.True(loaded.ProjectEdited);
			Assert.True(loaded.SaveProject());
			CProject reopened = new CProject(projectFile);
			Assert.Equal(1, reopened.Count);
			Assert.Equal(existingFile, reopened.ActiveAssay.Path);
		}

		[Fact]
		public void AboutShowsTheVersionAndItsOkGivesTheMainWindowBack()
		{
			using (Form main = new Form())
			using (About about = new About())
			{
				string version = typeof(About).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
				Assert.Equal("Assay Design Software: " + version, about.Controls["lblVersion"].Text);
				main.Show();
				Timer ok = new Timer();
				ok.Interval = 200;
				ok.Tick += (s, e) => { ok.Stop(); ((Button)about.Controls["cmdOK"]).PerformClick(); };
				ok.Start();
				about.ShowDialog(main);
				Assert.False(about.Visible);
				Assert.True(main.Enabled);
			}
		}

		[Fact]
		public void LicenceWindowBuildsItsFormButCannotOpenWithoutTheProductList()
		{
			Assert.Throws<FileNotFoundException>(() => new LicenseWindow());
		}
	}
}
