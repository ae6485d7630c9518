namespace Telvonix.SequenceFramework.Analysis
{
	/// <summary>
	/// distinguishing between what type of reaction the primer is used in.
	/// This is used be for instance precedence rules to decide which type
	/// of primer to use for as base.
	/// </summary>
	public enum PrimerReactionType
	{
		/// <summary>
		/// The reaction a primer is designed for.
		/// </summary>
		PCR,
		Sequencing
	};

	/// <summary>
	/// Assay type
	/// </summary>
	public enum AssayType
	{
		/// <summary>
		/// A normal genotyping assay (with SNP allele(s))
		/// </summary>
		Genotyping,
		/// <summary>
		/// Allele quantification
		/// </summary>
		AQ,
		/// <summary>
		/// Sequencing Quality Assessment Assays
		/// </summary>
		SQA,
		Unknown,
		PCRAssay,
		ImmunoassayAssay,
		ExtensionAssay,
		QUARERA_SNP_ANALYSIS,
		QUARERA_METHYLATION_ANALYSIS
	};
}
