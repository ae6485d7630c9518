using System;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Interfaces;

namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Represents a type of subsequence.
	/// </summary>
	public enum SubsequenceType { Conserved, SNP, InDel, Repeat, Unknown, Immunopolymorphism }
	/// <summary>
	/// Type of the primer, I.e. forward or revere pcr primer, sequencing primer or none.
	/// </summary>
	public enum PrimerType { Primer, SequencingPrimer, PCRPrimer, ForwardPCRPrimer, ReversePCRPrimer, None}

	/// <summary>
	/// Method for calculating the melting temperatre
	/// </summary>
	public enum MeltingTemperatureMethod
	{
		/// <summary>
		/// Choice of melting temperature formula.
		/// </summary>
		NearestNeighbor,
		GCContent,
		ATx2_GCx4
	}

	/// <summary>
	/// Determines output notation for sequence printing.
	/// </summary>
	public enum SequenceOutputNotation
	{
		/// <summary>
		/// The preferred selection is used upon printing. The preffered selection may be several
		/// alleles.
		/// </summary>
		PreferredAllele	,
		/// <summary>
		/// The sequence is shown as it was typed.
		/// </summary>
		AsTyped			,
		/// <summary>
		/// The subsequences are shown in expanded form, that is A, C, G and T are used as IUPAC
		/// base representation.
		/// </summary>
		Expanded		,
		/// <summary>
		/// The alleles are represented in text string as the IUPAC name, for example SNP G and A would
		/// be represented as R. Conserved alleles are shown as typed.
		/// </summary>
		Mixed
	}
	/// <summary>
	/// When a position falls exactly on a boundary between subsequences, chooses which neighbour is
	/// returned; No includes neither.
	/// </summary>
	public enum IncludeAdjacent { No, Left, Right }
	/// <summary>
	/// Determines cluster type output. Used by clusters to output the representative sequence.
	/// </summary>
	public enum ClusterType
	{
		/// <summary>
		/// The leftmost cluster is returned, that is, the cluster that is closest to the 5' end.
		/// </summary>
		LEFTMOST_CLUSTER,
		/// <summary>
		/// The rightmost cluster is returned, that is, the cluster most distant from the 5' end.
		/// </summary>
		RIGHTMOST_CLUSTER,
		/// <summary>
		/// The largest cluster is returned.
		/// </summary>
		LARGEST_CLUSTER,
		/// <summary>
		/// The cluster closest to the 3' end of the sequence is returned.
		/// </summary>
		THREE_PRIME_CLUSTER,
		/// <summary>
		/// The cluster closes to the 5' end of the sequence is returned.
		/// </summary>
		FIVE_PRIME_CLUSTER
	}
}
