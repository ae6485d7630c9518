/*
 * Integration tests that run a full primer design on the settings and warning files shipped beside
 * the test binary, then check the ranked primer sets. Design rebuilds the search regions from the
 * target and the settings and hands them to the analysis controller. Warnings collects every
 * Warning element from the sets' XML. A test that switches a step off sets that step's ScoreWeight
 * to -1 in its own loaded copy of default.xml before calling Design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	/// <summary>
	/// Runs a complete design on the shipped XML/default.xml and XML/Warnings.xml, as CAssay.GeneratePrimerSets
	/// hands them to the analysis controller.
	/// </summary>
	public class AnalysisSettingsTests
	{
		// 200 bases with a C/T SNP at position 100.
		const string Seq = "GCTAAAGACAATTACATAACATACACGTCAGCACGAAACTTGTTGGCCCAGTGTGAATCGCTTAAGGGTTAAGTAAGTGTGATGCATACGCCTTTACTTGC/TTGTGTCCACCCCATCGGACTGGCATTTTTATTACACTCAGAAACAGAACTCGGGTAATTTTGACAGGTCACGCAGAGGCGCGCCCTCCTGAAGTGCGTG";

		static XmlDocument Load(string name)
		{
			XmlDocument doc = new XmlDocument();
			// Files are looked up in an XML folder under the application base directory, so they
			// must be copied there with the build.
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML", name));
			return doc;
		}

		static int Int(XmlDocument setup, string path)
		{
			return int.Parse(setup.SelectSingleNode(path).InnerText);
		}

		static double Double(XmlDocument setup, string path)
		{
			// Invariant culture keeps the decimal point fixed whatever the machine's locale is.
			return double.Parse(setup.SelectSingleNode(path).InnerText, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The regions CAssay.GeneratePrimerSets derives from the target and the settings (all notations
		/// agree on a template whose only polymorphism is a SNP).
		/// </summary>
		static PrimerCollection Design(XmlDocument setup)
		{
			Template template = new Template(Seq, AssayType.Genotyping);
			int len = template.ExpandedSequence.Length;
			// The target is the single base just before the slash, which is the first allele of
			// the SNP, with length 1.
			Region target = new Region(Seq.IndexOf('/') - 1, 1);
			template.TargetRegion = target;
			string seq = "Setup/SequencingPrimerDesign/GeneralSettings/";
			int minDist = Int(setup, seq + "MinDistance"), maxDist = Int(setup, seq + "MaxDistance");
			int maxAmplicon = Int(setup, "Setup/PCRPrimerDesign/GeneralSettings/MaxAmpliconLength");
			// The preliminary bounds widen the target by MinDistance and then by MinPrimerLength,
			// clamped to the sequence. For instance, with the target at 99, MinDistance 2 and
			// MinPrimerLength 15, prelStart would be max(0, 97 - 15) = 82.
			int prelStart = Math.Max(0, Math.Max(0, target.Start - minDist) - Int(setup, seq + "MinPrimerLength"));
			int prelEnd = Math.Min(len - 1, Math.Min(len - 1, target.End + minDist) + Int(setup, seq + "MinPrimerLength"));
			// The forward PCR region starts at most MaxAmpliconLength before prelEnd and ends just
			// before the target. The reverse region starts right after the target and reaches at
			// most MaxAmpliconLength past prelStart.
			int fwdStart = Math.Max(0, prelEnd - maxAmplicon);
			int revStart = Math.Min(len - 1, target.End + 1);
			int fwdSeqStart = Math.Max(0, Math.Max(0, target.Start - maxDist) - 1);
			int revSeqStart = Math.Min(len - 1, target.End + minDist);
			AnalysisController controller = new AnalysisController(setup.DocumentElement, Load("Warnings.xml").DocumentElement, AssayType.Genotyping);
			return controller.GenerateAndAnalyzePrimerSets(template, null, null, null,
				new Region(fwdStart, target.Start - fwdStart),
				new Region(revStart, Math.Min(len, prelStart + maxAmplicon) - revStart),
				new Region(fwdSeqStart, Math.Max(0, target.Start - minDist) - fwdSeqStart),
				new Region(revSeqStart, Math.Min(len - 1, target.End + maxDist) - revSeqStart + 1),
				true, true, false, false, target, new Template("C/T", target.Start), 0);
		}

		static List<string> Warnings(PrimerCollection sets)
		{
			List<string> warnings = new List<string>();
			foreach(PrimerSet set in sets)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(set.Xml);
				// The descendant search collects warnings from every analysis level in the set's
				// XML.
				foreach(XmlNode n in doc.SelectNodes("//Warning"))
					warnings.Add(n.InnerText);
			}
			return warnings;
		}

		[Fact]
		public void CompleteDesignOnShippedSettingsGivesRankedPrimerSets()
		{
			XmlDocument setup = Load("default.xml");
			PrimerCollection sets = Design(setup);

			Assert.Equal(Int(setup, "Setup/PrimerSetDesign/PrimerSetCount"), sets.Count);
			double gcWeight = Double(setup, "Setup/PCRPrimerDesign/GeneralSettings/GCContentAnalysis/ScoreWeight");
			string tm = "Setup/PCRPrimerDesign/GeneralSettings/MeltingTemperatureAnalysis/MethodParameters/";
			// Scores must lie between 1 and 100 and must never rise from one set to the next, so
			// each set is checked against the one before it.
			double previous = 100;
			foreach(PrimerSet set in sets)
			{
				Assert.InRange(set.Score, 1, previous);
				previous = set.Score;
				Assert.Equal(gcWeight, ((AnalysisStepResult)set.PCRPrimers.AnalysisResult["GCContentAnalysis"]).ScoreWeight);
				foreach(PCRPrimer p in new PCRPrimer[] { set.PCRPrimers.ForwardPrimer, set.PCRPrimers.ReversePrimer })
					Assert.InRange(p.MeltingTemperature, Double(setup, tm + "MinimumTemperature"), Double(setup, tm + "MaximumTemperature"));
			}

			List<string> messages = new List<string>();
			// Every warning produced must be one of the messages defined in Warnings.xml, so no
			// step can emit text that the file does not hold.
			foreach(XmlNode n in Load("Warnings.xml").SelectNodes("//WarningMessage"))
				messages.Add(n.InnerText);
			List<string> warnings = Warnings(sets);
			Assert.NotEmpty(warnings);
			foreach(string w in warnings)
				Assert.Contains(w, messages);
		}

		// A set whose PCR primer had its mispriming analysed earlier in the pass is compared by its
		// score, so it is not set aside for worse ones.
		[Fact]
		public void SetSharingAnAnalysedPcrPrimerKeepsItsPlaceByScore()
		{
			int seen = 0;
			foreach(PrimerSet set in Design(Load("default.xml")))
			{
				// Exactly one set in the result has this sequencing primer, and its score must
				// stay above 37.
				if(set.SequencingPrimer.ToString() == "CGATGGGGTGGACAC")
				{
					seen++;
					Assert.True(set.Score > 37, set.Score.ToString());
				}
			}
			Assert.Equal(1, seen);
		}

		[Fact]
		public void DesignWithPcrMisprimingSwitchedOffGivesAllSets()
		{
			XmlDocument setup = Load("default.xml");
			// A ScoreWeight of -1 switches a step off. Here both the PCR mispriming step and the
			// primer-set inclusion step are switched off.
			setup.SelectSingleNode("Setup/PCRPrimerDesign/PCRPrimerAnalysis/AnalysisSteps/MisprimingAnalysis/ScoreWeight").InnerText = "-1";
			setup.SelectSingleNode("Setup/PrimerSetDesign/PrimerSetAnalysis/AnalysisSteps/MisprimingInclusionAnalysis/ScoreWeight").InnerText = "-1";
			PrimerCollection sets = Design(setup);
			Assert.Equal(Int(setup, "Setup/PrimerSetDesign/PrimerSetCount"), sets.Count);
			foreach(PrimerSet set in sets)
				Assert.Null(set.PCRPrimers.ForwardPrimer.AnalysisResult["MisprimingAnalysis"]);
		}

		[Fact]
		public void StepWithScoreWeightMinusOneNoLongerContributes()
		{
			XmlDocument setup = Load("default.xml");
			string message = Load("Warnings.xml").SelectSingleNode("Warnings/SequencingPrimerDesign/S2AAnalysis/AnalysisSteps/PolymorphismAnalysis/WarningMessage").InnerText;
			// The same document is designed twice, before and after the weight changes, so the
			// only difference between the two runs is the switched-off step.
			PrimerCollection on = Design(setup);
			setup.SelectSingleNode("Setup/SequencingPrimerDesign/S2AAnalysis/AnalysisSteps/PolymorphismAnalysis/ScoreWeight").InnerText = "-1";
			PrimerCollection off = Design(setup);

			Assert.Contains(message, Warnings(on));
			Assert.NotEmpty(off);
			Assert.DoesNotContain(message, Warnings(off));
			foreach(PrimerSet set in off)
				Assert.Null(set.SequencingPrimer.S2A.AnalysisResult["PolymorphismAnalysis"]);
		}
	}
}
