/*
 * Exercises the sequence framework without any window: parsing a template with a SNP, refusing a
 * trailing slash, repeat concatenation, primer ordering and nearest-neighbour free energy. The
 * annealing weight profile is reached through reflection on a fresh PCRPrimerDuplexAnalysis. Each
 * test builds its own objects and shares no state.
 */
using System;
using System.Collections;
using System.Reflection;
using Telvonix.SequenceFramework.Analysis;
using Telvonix.SequenceFramework.Sequence;
using Xunit;

namespace AssayDesign.Tests
{
	public class SequenceFrameworkTests
	{
		[Fact]
		public void TemplateWithSnpParsesIntoConservedSnpConserved()
		{
			// There are 10 conserved bases before the C/T site and 9 after it, and the two alleles
			// share one position, so the expected length is 10 + 1 + 9 = 20 and the SNP sits at
			// index 10.
			Template t = new Template("ACGTACGTAAC/TGGATCCAGT", AssayType.Genotyping);
			ArrayList parts = t.Subsequences;
			Assert.Equal(3, parts.Count);
			SNP snp = Assert.IsType<SNP>(parts[1]);
			Assert.Equal(new object[] { "C", "T" }, snp.Alleles.ToArray());
			Assert.Equal(10, snp.Position);
			Assert.Equal(20, t.Length);
		}

		[Fact]
		public void SlashAtEndOfSequenceIsRefused()
		{
			Assert.ThrowsAny<System.Exception>(() => Sequence.ParseSequence("ACGTACGT/"));
		}

		// AnnealingAnalysis.Weight for a 10-base annealing, a plateau of 2, maximum 10 and a 40% floor
		// reached over 8 bases, sloping as named.
		static double[] Weights(string slope)
		{
			// SlopeMaximum is a non-public nested enum, so Enum.Parse turns the slope name into
			// the value the private Weight method takes.
			Type slopeType = typeof(AnnealingAnalysis).GetNestedType("SlopeMaximum", BindingFlags.NonPublic);
			// The exact parameter list picks this overload of Weight.
			MethodInfo weight = typeof(AnnealingAnalysis).GetMethod("Weight", BindingFlags.NonPublic | BindingFlags.Instance, null,
				new Type[] { typeof(int), typeof(int), typeof(double), typeof(double), typeof(int), slopeType }, null);
			return (double[])weight.Invoke(new PCRPrimerDuplexAnalysis(), new object[] { 10, 2, 10.0, 0.4, 8, Enum.Parse(slopeType, slope) });
		}

		[Fact]
		public void RightAndBothSlopedWeightsMirrorTheLeftSlopedOnes()
		{
			double[] left = Weights("Left");
			// The weight falls by one per base from the maximum 10 and stops at 4, which is the
			// 0.4 floor times 10.
			Assert.Equal(new double[] { 10, 10, 10, 9, 8, 7, 6, 5, 4, 4 }, left);
			double[] mirrored = (double[])left.Clone();
			Array.Reverse(mirrored);
			Assert.Equal(mirrored, Weights("Right"));
			// With both slopes, the descents from each end meet at 8 in the middle.
			Assert.Equal(new double[] { 10, 10, 10, 9, 8, 8, 9, 10, 10, 10 }, Weights("Both"));
		}

		[Fact]
		public void RepeatTakesAFollowingStretchIntoItsUnitAsInsertingAtItsEndDoes()
		{
			Repeat repeat = new Repeat("(GGA)2,3");
			repeat.ConcatenateSubsequences(new ConservedSequence("T"));
			// The trailing T becomes part of the repeated unit, and ToString writes that unit
			// twice, matching the first count of 2.
			Assert.Equal("(GGAT)2,3", repeat.Representation);
			Assert.Equal("GGATGGAT", repeat.ToString());
		}

		[Fact]
		public void PlainPrimersSortByTheirDistanceFromTheOptimalTm()
		{
			Primer farOff = new Primer("GCGCGCGCGCGCGCGCGCGC", false), close = new Primer("ATATATATATATATATATAT", false);
			farOff.MeltingTemperature = 70;
			close.MeltingTemperature = 61;
			farOff.OptimalMeltingTemperature = close.OptimalMeltingTemperature = 60;
			ArrayList primers = new ArrayList { farOff, close };
			// ArrayList.Sort uses the primers' own comparison. The distances from the optimum of
			// 60 are 10 and 1, so the primer at 61 must sort first.
			primers.Sort();
			Assert.Same(close, primers[0]);
		}

		[Fact]
		public void NearestNeighbourThermodynamicsFavourGcRichDuplexes()
		{
			// A lower (more negative) deltaG at 37 degrees means a more stable duplex, so the
			// GC-rich octamer must come out lower.
			Assert.True(Thermodynamics.deltaG("GCGCGCGC", 37) < Thermodynamics.deltaG("ATATATAT", 37));
		}
	}
}
