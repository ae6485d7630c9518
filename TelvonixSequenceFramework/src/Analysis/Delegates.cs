/*
 * Declares the callback signatures analyses use to report progress under an analysis name, each
 * finished primer set, and the final primer collection.
 */
using System;
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.SequenceFramework.Analysis {
    public delegate void AnalysisProgressEventHandler(ProgressObject ac, string analysis, EventArgs e);
    public delegate void AnalysisProgressIncrementResultsEventHandler(PrimerSet p);
    public delegate void AnalysisProgressResultsEventHandler(PrimerCollection p);
}
