using System;
using System.IO;

namespace AssayDesign.Tests
{
	/// <summary>
	/// CAssay reads XML\ beside the running exe; under dotnet test that is the test host's folder,
	/// so the data files copied to the test output are put there too, once a run.
	/// </summary>
	internal static class TestData
	{
		static TestData()
		{
			string target = Path.Combine(System.Windows.Forms.Application.StartupPath, "XML");
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML")))
			{
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
			}
		}

		/// <summary>Call from a test class's static constructor.</summary>
		public static void EnsureXmlBesideHost()
		{
		}
	}
}
