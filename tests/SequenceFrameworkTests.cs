using System.Collections;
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
			Template t = new Template("ACGTACGTAAC/TGGATCCAGT", AssayType.Genotyping);
			ArrayList parts = t.Subsequences;
			Assert.Equal(3, parts.Count);
			SNP snp = Assert.IsType<SNP>(parts[1]);
			Assert.Equal(new object[] { "C", "T" }, snp.Alleles.ToArray());
			// The SNP follows the first 10 bases.
			Assert.Equal(10, snp.Position);
			// The 21 characters without the slash count the SNP once, which gives 20.
			Assert.Equal(20, t.Length);
		}

		[Fact]
		public void SlashAtEndOfSequenceIsRefused()
		{
			// A slash with no second allele after it.
			Assert.ThrowsAny<System.Exception>(() => Sequence.ParseSequence("ACGTACGT/"));
		}

		[Fact]
		public void NearestNeighbourThermodynamicsFavourGcRichDuplexes()
		{
			// A lower deltaG at 37 degrees means a more stable duplex.
			Assert.True(Thermodynamics.deltaG("GCGCGCGC", 37) < Thermodynamics.deltaG("ATATATAT", 37));
		}
	}
}
