/*
 * Shared types for the controls: mouse hit-test targets, a scroll callback over a RichTextBox, and
 * visibility states for primer regions.
 */
using System.Windows.Forms;

namespace Telvonix.Gui.Controls
{
	public enum MouseTarget {
		/// <summary>
		/// Numbering starts at one so zero stays free for None, the value a default MouseTarget
		/// holds.
		/// </summary>
		ForwardPCRPrimer =1,
		ForwardPCRPrimerLeft,
		ForwardPCRPrimerRight,
		ReversePCRPrimer,
		ReversePCRPrimerLeft,
		ReversePCRPrimerRight,
		SequencingPrimer,
		SequencingPrimerLeft,
		SequencingPrimerRight,
		Sequence,
		ComplementarySequence,
		ForwardPCRArea,
		ForwardPCRAreaLeft,
		ForwardPCRAreaRight,
		ReversePCRArea,
		ReversePCRAreaLeft,
		ReversePCRAreaRight,
		TargetArea,
		GraphArea,
		None = 0
	}
	public delegate void CustomScrollEventHandler(RichTextBox r, CustomScrollEventEventArgs args);
	public enum PrimerRegionState {
		Visible,
		Hidden,
		ForcedVisible
	}
}
