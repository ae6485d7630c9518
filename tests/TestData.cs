using System;
using System.IO;
using System.Reflection;

// The windows the tests open measure text through libgdiplus, which crashes the test host when test
// classes run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AssayDesign.Tests
{
	/// <summary>
	/// CAssay reads XML\ beside the running exe (the info pane and report read it as xml\ and Xml\);
	/// under dotnet test that is the test host's folder, so the data files copied to the test output
	/// are put there too, once a run.
	/// </summary>
	internal static class TestData
	{
		static TestData()
		{
			foreach (string name in new string[] { "XML", "xml", "Xml" })
			{
				string target = Path.Combine(System.Windows.Forms.Application.StartupPath, name);
				Directory.CreateDirectory(target);
				foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML")))
				{
					File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
				}
			}
		}

		/// <summary>Call from a test class's static constructor.</summary>
		public static void EnsureXmlBesideHost()
		{
		}
	}

	/// <summary>The windows' private fields and handlers, reached as their own events reach them.</summary>
	internal static class Private
	{
		public const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, Any).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, Any).Invoke(o, args);
		}
	}
}
