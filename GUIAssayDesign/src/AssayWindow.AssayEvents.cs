/*
 * Links an assay design window to its assay model and its two sequence views: a primer view and a
 * text editor. SetPCRPrimer turns the primer view selection into a forward or reverse PCR primer
 * and can mark that primer as biotinylated. Handlers for primer view events copy the user's edits
 * into the assay. Handlers for assay and sequence events push model changes back into both views,
 * the window title, the menus and the final-primer labels. The assay field is the shared state
 * that every handler reads. Two handlers first hand themselves to
 * SingletonEventManager.PostToOwnThread and return early when it reports true, so their updates to
 * controls run on the window's thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime;
using FrameworkAssayDesign;
using AxSHDocVw;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Analysis;
using Region = Telvonix.SequenceFramework.Analysis.Region;

namespace GUIAssayDesign
{
	public partial class AssayWindow : System.Windows.Forms.Form
	{
        /// <summary>
        /// Sets the forward or reverse PCR primer from the current primer view selection,
        /// optionally marking it as biotinylated. Every failure surfaces as a NorlaroException.
        /// </summary>
        public void SetPCRPrimer(bool biotin)
        {
            //Retrieve the position of the sequence selection from the template sequence.
            PrimingPosition priming_position = new PrimingPosition();
            // The selection is a start index plus a length in the template, so endClick is the
            // exclusive end.
            int startClick = primerView.SelectionStart;
            int clickLength = primerView.SelectionLength;
            int endClick = startClick + clickLength;
            //Keep the selection within the template sequence
            if (endClick > assay.Sequence.TemplateSequence.Length)
            {
                // The selection is clipped to the template's end and its length is recomputed. For
                // example, start 10 with length 20 on a 25-base template gives end 25 and length
                // 15.
                endClick = assay.Sequence.TemplateSequence.Length;
                clickLength = endClick - startClick;
            }

            //Also get information on whether the primer selects from down- or upstream
            PrimerType direction = PrimerType.None;
            // The direction is judged from the selection's end for upstream and from its start for
            // downstream. The upstream test runs first, so a selection that passes both tests
            // becomes a forward primer.
            if (IsUpstream(endClick))
            {
                direction = PrimerType.ForwardPCRPrimer;
            }
            else if (IsDownstream(startClick))
            {
                direction = PrimerType.ReversePCRPrimer;
            }
            else
            {
                // The preset PCR primer regions are consulted only when no target region exists.
                // The selection must then lie wholly inside the forward region, or else wholly
                // inside the reverse region. If none of these checks match, the direction stays
                // None and the default case throws.
                if (assay.Sequence.TargetRegion.IsEmpty)
                {
                    if (startClick >= assay.Sequence.ForwardPCRPrimerRegion.Start
                        && endClick <= assay.Sequence.ForwardPCRPrimerRegion.End)
                    {
                        direction = PrimerType.ForwardPCRPrimer;
                    }
                    else
                    {
                        if (startClick >= assay.Sequence.ReversePCRPrimerRegion.Start
                            && endClick <= assay.Sequence.ReversePCRPrimerRegion.End)
                        {
                            direction = PrimerType.ReversePCRPrimer;
                        }
                    }
                }
            }

            // These locals are declared outside the switch so that both case blocks can share
            // them.
            string polymorphismTypeRepresentation;
            string primerRepresentation;
            PCRPrimer changedPCRPrimer;
            switch (direction)
            {
                case PrimerType.ForwardPCRPrimer:
                    try
                    {
                        // A forward primer is read from the selection's start and length. The call
                        // also fills priming_position by reference, and its text then goes through
                        // ConvertSNPToBase before it is used.
                        primerRepresentation = Telvonix.SequenceFramework.Analysis.PrimerCandidateGenerator.ConvertSNPToBase(assay.Sequence.TemplateSequence.ForwardPrimerSequence(startClick, clickLength, ref priming_position));
                        //Don't set the PCR primer if none is returned from the preselected region.
                        string preferred_seq = assay.Sequence.Preferred;
                        // An empty primer text or an empty preferred sequence leaves the active
                        // forward primer unchanged. The biotin handling below still runs in that
                        // case.
                        if ((primerRepresentation.Length > 0) && (preferred_seq.Length > 0))
                        {
                            changedPCRPrimer = new PCRPrimer(primerRepresentation, assay.Sequence.TemplateSequence, false);
                            // The priming position found while reading the sequence is attached to
                            // the primer before it becomes active.
                            changedPCRPrimer.PrimingPosition = priming_position;
                            assay.SetActiveFwdPCRPrimer(changedPCRPrimer);
                            // Locking records that the user chose this primer by hand.
                            assay.ActiveFwdPrimerLocked = true;
                        }
                        //If we wan't to set it as biotinylated pcr primer
                        if (biotin)
                        {
                            // Because the forward PCR primer carries the biotin, only reverse
                            // sequencing primers are designed from now on.
                            assay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
                            //Enables generationg only the other sequencing primer set
                            assay.SequencingPrimerDesign.GenerateForwardPrimers = false;
                            assay.SequencingPrimerDesign.GenerateReversePrimers = true;
                        }
                            //This option also changes it if it was first set and should be back out again
                        else if (!biotin && (assay.BiotinylatedPrimer == PrimerType.ForwardPCRPrimer))
                        {
                            // Biotin is cleared only when the forward primer was the biotinylated
                            // one, and then both sequencing primer directions are designed again.
                            // A biotin flag on the reverse primer is left as it is.
                            assay.BiotinylatedPrimer = PrimerType.None;
                            assay.SequencingPrimerDesign.GenerateForwardPrimers = true;
                            assay.SequencingPrimerDesign.GenerateReversePrimers = true;
                        }
                    }
                    catch (System.Exception expt)
                    {
                        // The original exception type is replaced by NorlaroException, and only its
                        // message is carried over.
                        throw new NorlaroException("Could not set PCR primer: " + expt.Message);
                    }
                    break;
                case PrimerType.ReversePCRPrimer:
                    try
                    {
                        // Unlike the forward case, the reverse primer is read from the selection's
                        // exclusive end and its length.
                        polymorphismTypeRepresentation = Telvonix.SequenceFramework.Analysis.PrimerCandidateGenerator.ConvertSNPToBase(assay.Sequence.TemplateSequence.ReversePrimerSequence(endClick, clickLength, ref priming_position));
                        //Don't set the PCR primer if none is returned from the preselected region.
                        string preferred_seq = assay.Sequence.Preferred;
                        if ((polymorphismTypeRepresentation.Length > 0) && (preferred_seq.Length > 0))
                        {
                            // The same constructor as the forward case is used, but with true as
                            // its third argument.
                            changedPCRPrimer = new PCRPrimer(polymorphismTypeRepresentation, assay.Sequence.TemplateSequence, true);
                            changedPCRPrimer.PrimingPosition = priming_position;
                            assay.SetActiveRevPCRPrimer(changedPCRPrimer);
                            assay.ActiveRevPrimerLocked = true;
                        }

                        //If we wan't to set it as biotinylated pcr primer
                        if (biotin)
                        {
                            // With the reverse PCR primer biotinylated, only forward sequencing
                            // primers are designed.
                            assay.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
                            //Enables generationg only the other sequencing primer set
                            assay.SequencingPrimerDesign.GenerateForwardPrimers = true;
                            assay.SequencingPrimerDesign.GenerateReversePrimers = false;
                        }
                            //This option also changes it if it was first set and should be back out again
                        else if (!biotin && (assay.BiotinylatedPrimer == PrimerType.ReversePCRPrimer))
                        {
                            // This mirrors the forward case: biotin is cleared only if it belongs
                            // to the reverse primer.
                            assay.BiotinylatedPrimer = PrimerType.None;
                            assay.SequencingPrimerDesign.GenerateForwardPrimers = true;
                            assay.SequencingPrimerDesign.GenerateReversePrimers = true;
                        }
                    }
                    catch (System.Exception exptn)
                    {
                        throw new NorlaroException("Could not set PCR primer: " + exptn.Message);
                    }
                    break;
                default:
                    // This throw lies outside any try block, so its message carries no inner
                    // exception text.
                    throw new NorlaroException("Could not set PCR primer");
            }
        }

        /// <summary>
        /// Re-raised by VisibleSequenceRegionChanged with this window as the sender.
        /// </summary>
        public event EventHandler VisibleRegionChanged;

        /// <summary>
        /// Raised by primerView_PolymorphismClick with the clicked polymorphism.
        /// </summary>
        public event PrimerViewControl.PolymorphismClickDelegate PolymorphismSelected;

        public ExtendedRichTextBox SequenceEditTextBox
        {
            get
            {
                return this.sequenceEditor.SequenceEdit;
            }
        }

        public ProjectWindow ParentProject
        {
            get
            {
                return parentProject;
            }
        }

        /// <summary>
        /// The setter only replaces the field. Nothing here refreshes the views or re-subscribes
        /// handlers for the new assay.
        /// </summary>
        public CAssay AssayObject
        {
            get
            {
                return this.assay;
            }
            set
            {
                this.assay = value;
            }
        }

        /// <summary>
        /// Scrolls the primer view to the position and puts a zero-length caret there in the text
        /// editor. Any exception from either view is swallowed, so a position out of range simply
        /// has no effect.
        /// </summary>
        public void CenterPosition(int position)
        {
            try
            {
                this.primerView.CenterPosition(position);
                this.sequenceEditor.SequenceEdit.Select(position, 0);
            }
            catch
            {
            }
        }

        public Region VisibleSequenceRegion
        {
            get
            {
                return this.primerView.VisibleRegion;
            }
        }

        //MENU OPTIONS

        public PrimerViewControl PrimerView
        {
            get { return this.primerView; }
        }



        /// <summary>
        /// Each of these read-only properties reports whether one menu item is currently enabled.
        /// This lets code outside the window check which commands are available.
        /// </summary>
        public bool PCRPrimerMenuEnabled
        {
            get { return mnSetPrimer.Enabled; }
        }
        public bool SetNoBiotinPCRPrimerEnabled
        {
            get { return mnNoBiotinPCRPrimer.Enabled; }
        }
        public bool SetBiotinPCRPrimerEnabled
        {
            get { return mnBiotinPCRPrimer.Enabled; }
        }

        public bool SetSeqPrimerEnabled
        {
            get { return mnSetSequencingPrimer.Enabled; }
        }

        public bool PCRRegionsTextEditEnabled
        {
            get { return mnPCRRegionsTextEdit.Enabled; }
        }
        public bool SetForwardPCRRegionsEnabled
        {
            get { return mnSetForwardPCRRegion.Enabled; }
        }
        public bool SetReversePCRRegionsEnabled
        {
            get { return mnSetReversePCRRegion.Enabled; }
        }
        public bool ClearPCRRegionEnabled
        {
            get { return mnClearPCRRegion.Enabled; }
        }

        public bool PCRRegionsPrimerViewEnabled
        {
            get { return menuItem9.Enabled; }
        }
        public bool SetForwardPCRRegionViewEnabled
        {
            get { return mnSetForwardPCRRegionView.Enabled; }
        }
        public bool SetReversePCRRegionsViewEnabled
        {
            get { return mnSetReversePCRRegionView.Enabled; }
        }
        public bool ClearPCRRegionsEnabled
        {
            get { return mnClearPCRRegions.Enabled; }
        }
        public bool ViewPCRRegionsEnabled
        {
            get { return mnViewPCRRegions.Enabled; }
        }

        public bool TargetRegionTextEditEnabled
        {
            get { return mnTargetRegionTextEdit.Enabled; }
        }
        public bool SetTargetTextEditEnabled
        {
            get { return mnSetTargetTextbox.Enabled; }
        }
        public bool ClearTargetTextEditEnabled
        {
            get { return mnClearTargetTextbox.Enabled; }
        }

        public bool TargetRegionViewEnabled
        {
            get { return menuItem12.Enabled; }
        }
        public bool SetTargetViewEnabled
        {
            get { return mnSetTargetView.Enabled; }
        }
        public bool ClearTargetViewEnabled
        {
            get { return mnClearTargetRegion.Enabled; }
        }


        /// <summary>
        /// Copies a primer edited in the primer view into the assay and locks it. If the assay
        /// rejects it, the view goes back to the assay's current primer before the warning is
        /// shown, so the view and the model agree again.
        /// </summary>
        private void primerView_FwdPCRPrimerChanged(object o, EventArgs e)
        {
            try
            {
                assay.SetActiveFwdPCRPrimer(primerView.ForwardPCRPrimer);
                assay.ActiveFwdPrimerLocked = true;
            }
            catch (Exception ex)
            {
                primerView.ForwardPCRPrimer = assay.ActiveFwdPCRPrimer;
                System.Windows.Forms.MessageBox.Show(this, ex.Message,
                    AssayWindow.POPUPCAPTION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Works like the forward handler, but for the reverse PCR primer.
        /// </summary>
        private void primerView_RevPCRPrimerChanged(object o, EventArgs e)
        {
            try
            {
                assay.SetActiveRevPCRPrimer(primerView.ReversePCRPrimer);
                assay.ActiveRevPrimerLocked = true;
            }
            catch (Exception ex)
            {
                primerView.ReversePCRPrimer = assay.ActiveRevPCRPrimer;
                System.Windows.Forms.MessageBox.Show(this, ex.Message,
                    AssayWindow.POPUPCAPTION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Works like the forward handler, but for the sequencing primer.
        /// </summary>
        private void primerView_SequencingPrimerChanged(object o, EventArgs e)
        {
            try
            {
                assay.SetActiveSequencingPrimer(primerView.SequencingPrimer);
                assay.ActiveSeqPrimerLocked = true;
            }
            catch (Exception ex)
            {
                primerView.SequencingPrimer = assay.ActiveSequencingPrimer;
                System.Windows.Forms.MessageBox.Show(this, ex.Message,
                    AssayWindow.POPUPCAPTION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Caches the sequence's preferred and representation strings for the window. An empty
        /// preferred string clears the primer view's template instead of showing an empty one.
        /// </summary>
        private void OnSequenceChanged(CSequence sequence, EventArgs e)
        {
            parsedSequence = sequence.Preferred;
            representationSequence = sequence.Representation;
            if (mode == Mode.Parse)
            {
                // The parse appearance is refreshed only while the window is in parse mode.
                this.setParseAppearance();
            }
            if (parsedSequence.Length > 0)
            {
                primerView.Template = assay.Sequence.TemplateSequence;
            }
            else
            {
                primerView.Template = null;
            }
            primerView.Refresh();
        }

        /// <summary>
        /// Forwards the primer view's event to this window's own subscribers, with the window as
        /// the sender.
        /// </summary>
        private void VisibleSequenceRegionChanged(object o, EventArgs e)
        {
            if (VisibleRegionChanged != null)
            {
                VisibleRegionChanged(this, e);
            }
        }

        /// <summary>
        /// Pushes a region dragged in the primer view into the sequence. Any exception is
        /// swallowed, so a region the sequence rejects leaves the model unchanged.
        /// </summary>
        private void primerView_ForwardPCRPrimerRegionChanged(object o, EventArgs args)
        {
            try
            {
                assay.Sequence.ForwardPCRPrimerRegion = primerView.ForwardPCRPrimerRegion;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like the forward region handler, but for the reverse region.
        /// </summary>
        private void primerView_ReversePCRPrimerRegionChanged(object o, EventArgs args)
        {
            try
            {
                assay.Sequence.ReversePCRPrimerRegion = primerView.ReversePCRPrimerRegion;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Relays a polymorphism click to this window's subscribers. Exceptions thrown by any
        /// subscriber are swallowed.
        /// </summary>
        private void primerView_PolymorphismClick(Polymorphism poly, EventArgs args)
        {
            try
            {
                if (PolymorphismSelected != null)
                {
                    PolymorphismSelected(poly, args);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses the context menu from what was clicked. A null primer means empty space, and any
        /// other value means a primer. The target is kept in activeMouseTarget for later use.
        /// </summary>
        private void primerView_RightMouseButtonUp(MouseTarget t, Telvonix.SequenceFramework.Sequence.Primer p)
        {
            try
            {
                if (p == null)
                {
                    primerView.ContextMenu = cmPrimerViewOptions;
                }
                else
                {
                    primerView.ContextMenu = cmPrimerViewPrimerClick;
                }
                activeMouseTarget = t;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the model's forward region to both views so that they show the same region.
        /// </summary>
        private void OnForwardPCRRegionChanged(CSequence csequence, EventArgs e)
        {
            primerView.ForwardPCRPrimerRegion = csequence.ForwardPCRPrimerRegion;
            sequenceEditor.SequenceEdit.ForwardPCRPrimerRegion = csequence.ForwardPCRPrimerRegion;
        }

        /// <summary>
        /// Applies the model's reverse region to both views.
        /// </summary>
        private void OnReversePCRRegionChanged(CSequence csequence, EventArgs e)
        {
            primerView.ReversePCRPrimerRegion = csequence.ReversePCRPrimerRegion;
            sequenceEditor.SequenceEdit.ReversePCRPrimerRegion = csequence.ReversePCRPrimerRegion;
        }

        /// <summary>
        /// Updates the target region in both views, then rebuilds the title. The title is the assay
        /// path, or the assay name when the path is null, followed by " - " and the polymorphism
        /// names when there are any. For example, a null path, name "A1" and names "X" give "A1 -
        /// X".
        /// </summary>
        private void OnTargetRegionChanged(CSequence sequence, EventArgs e)
        {
            Region target_region = sequence.TargetRegion;
            sequenceEditor.SequenceEdit.TargetRegion = sequence.TargetRegion;
            this.primerView.TargetRegion = target_region;
            String path = assay.PathToName();
            String polyNames = assay.Sequence.PolyNames;
            Text = (path == null ? assay.AssayName : path) + ((polyNames.Length > 0) ? " - " + polyNames : String.Empty);
        }

        /// <summary>
        /// Builds the title with the same rule as OnTargetRegionChanged.
        /// </summary>
        private void OnPolymorphismNameChanged(CSequence sequence, EventArgs e)
        {
            String path = assay.PathToName();
            String polyNames = assay.Sequence.PolyNames;
            Text = (path == null ? assay.AssayName : path) + ((polyNames.Length > 0) ? " - " + polyNames : String.Empty);
        }

        private void OnAssayDescriptionChanged(CAssay cassay, EventArgs e)
        {
            this.tbDescription.Text = this.assay.Description;
        }

        private void OnNotesChanged(CAssay cassay, EventArgs e)
        {
            this.tbNotes.Text = this.assay.Notes;
        }

        /// <summary>
        /// Unlike the other title updates, this one decides whether to append the names from the
        /// target region's length, not from the names, and it has no fallback to the assay name.
        /// </summary>
        private void OnAssayPathChanged(CAssay cassay, EventArgs e)
        {
            if (assay.Sequence.TargetRegion.Length != 0)
            {
                this.Text = assay.PathToName() + " - " + assay.Sequence.PolyNames;
            }
            else
            {
                this.Text = assay.PathToName();
            }
        }

        /// <summary>
        /// Reads the field this.assay rather than the parameter of the same name, and mirrors its
        /// flag onto both the menu check mark and the graph.
        /// </summary>
        public void OnMeltingTempChanged(CAssay assay, EventArgs e)
        {
            this.mnMeltTemp.Checked = this.assay.MeltTempGraphChecked;
            primerView.MeltingTemperatureGraph = this.assay.MeltTempGraphChecked;
        }

        /// <summary>
        /// Rebuilds the melting temperature analysis from the PCR design's
        /// MeltingTemperatureAnalysis node and the assay's application type, then applies the
        /// chosen method and repaints.
        /// </summary>
        public void OnTmAlgorithmChanged(object o, MeltingTemperatureMethod method)
        {
            primerView.MeltingTemperatureAnalysis =
                new Telvonix.SequenceFramework.Analysis.MeltingTemperatureAnalysis(
                    assay.PCRPrimerDesign.PrimerCandidateGenerator.SelectSingleNode("MeltingTemperatureAnalysis"),
                    null,
                    assay.ApplicationType,
                    new PenaltyMaxLinLinMax());
            primerView.MeltingTemperatureMethod = method;
            primerView.Refresh();
        }

        /// <summary>
        /// Mirrors the free energy graph flag from the field this.assay onto the menu and the
        /// primer view.
        /// </summary>
        public void OnFreeEnergyChanged(CAssay assay, EventArgs e)
        {
            this.mnFreeEnergy.Checked = this.assay.GibbsGraphChecked;
            primerView.FreeEnergyGraph = this.assay.GibbsGraphChecked;
        }

        /// <summary>
        /// The menu check mark is set first and then decides whether the primer regions are visible
        /// or hidden. Errors are swallowed.
        /// </summary>
        public void OnPCRRegionChanged(CAssay assay, EventArgs e)
        {
            try
            {
                this.mnViewPCRRegions.Checked = this.assay.PCRRegionsChecked;
                if (this.mnViewPCRRegions.Checked)
                {
                    primerView.PrimerRegionState = PrimerRegionState.Visible;
                }
                else
                {
                    primerView.PrimerRegionState = PrimerRegionState.Hidden;
                }
            }
            catch { }
        }

        /// <summary>
        /// This handler uses its parameter, not the field. AlignOffset is parsed as an integer, so
        /// text that is not a number throws FormatException out of the handler.
        /// </summary>
        public void OnAlignOffsetChanged(CAssay assay, EventArgs e)
        {
            primerView.SequenceOffset = Int32.Parse(assay.AlignOffset);
            sequenceEditor.SequenceEdit.SequenceOffset = Int32.Parse(assay.AlignOffset);
            // The editor text is redrawn only when the first tab is showing.
            if (this.tcSequence.SelectedIndex == 0)
            {
                sequenceEditor.SequenceEdit.RefreshText();
            }
        }

        /// <summary>
        /// The view is updated only when the event comes from this window's own assay. The null
        /// check reads the field, and when no active primer remains the browser shows the info.html
        /// page from the user's application data folder.
        /// </summary>
        public void assay_ActiveFwdPCRPrimerChanged(CAssay a, EventArgs e)
        {
            try
            {
                if (a == assay)
                {
                    primerView.ForwardPCRPrimer = assay.ActiveFwdPCRPrimer;
                }
                if (assay.ActiveFwdPCRPrimer == null)
                    Navigate(Application.UserAppDataPath + "\\info.html");
            }
            catch { }
        }

        /// <summary>
        /// Works like the forward handler, but for the reverse PCR primer.
        /// </summary>
        public void assay_ActiveRevPCRPrimerChanged(CAssay a, EventArgs e)
        {
            try
            {
                if (a == assay)
                {
                    primerView.ReversePCRPrimer = assay.ActiveRevPCRPrimer;
                }
                if (assay.ActiveRevPCRPrimer == null)
                    Navigate(Application.UserAppDataPath + "\\info.html");
            }
            catch { }
        }

        /// <summary>
        /// Works like the forward handler, but for the sequencing primer.
        /// </summary>
        public void assay_ActiveSequencingPrimerChanged(CAssay a, EventArgs e)
        {
            try
            {
                if (a == assay)
                {
                    primerView.SequencingPrimer = assay.ActiveSequencingPrimer;
                }
                if (assay.ActiveSequencingPrimer == null)
                    Navigate(Application.UserAppDataPath + "\\info.html");
            }
            catch
            { }
        }

        /// <summary>
        /// Shows the change time as a short date and a short time in the current culture, only for
        /// this window's assay.
        /// </summary>
        public void updateChangedDateLabel(CAssay a, EventArgs e)
        {
            if (a == assay)
            {
                lblModifiedDate.Text = a.ChangedDate.ToShortDateString() + " " + a.ChangedDate.ToShortTimeString();
            }
        }

        private void OnFinalPrimerSetChanged(CResults res, EventArgs e)
        {
            // When PostToOwnThread returns true, this call ends at once. The handler, res and e
            // are passed to the manager so the work can run on the window's own thread.
            if (SingletonEventManager.PostToOwnThread(this, new ResultHandler(OnFinalPrimerSetChanged), res, e)) return;
            //Only change if the results object is the same as our assay.
            if (res == assay.Results)
            {
                System.Globalization.NumberFormatInfo n = new System.Globalization.NumberFormatInfo();
                n.NumberDecimalDigits = 0;
                n.NumberDecimalSeparator = ".";
                PrimerSet p = null;
                if (assay != null && assay.Results != null)
                    p = assay.Results.FinalPrimerSet;
                // The forward block also turns on all three comment boxes and fills the reverse
                // and sequencing comments. The blocks that follow overwrite or turn off those
                // boxes for any primer that is missing.
                if (p != null && p.PCRPrimers != null && p.PCRPrimers.ForwardPrimer != null)
                {
                    lblFinalForwardPrimerSequence.Text = p.PCRPrimers.ForwardPrimer.ToString();
                    lblFinalForwardPrimerLength.Text = lblFinalForwardPrimerSequence.Text.Length.ToString();
                    // The forward position is the priming position plus the primer length. For
                    // example, priming position 120 and length 20 show 140.
                    lblFinalForwardPrimerPosition.Text = (p.PCRPrimers.ForwardPrimer.GlobalPrimingPosition +
                        p.PCRPrimers.ForwardPrimer.Length).ToString();
                    // Math.Round uses banker's rounding by default, so 52.5 shows as 52 and 53.5
                    // shows as 54.
                    lblFinalForwardPrimerTm.Text = Math.Round(p.PCRPrimers.ForwardPrimer.MeltingTemperature).ToString();
                    lblFinalForwardPrimerGC.Text = Math.Round(p.PCRPrimers.ForwardPrimer.GCContent).ToString();
                    this.txtFinalReversePrimerComment.Enabled = true;
                    this.txtFinalForwardPrimerComment.Enabled = true;
                    this.txtFinalSequencingPrimerComment.Enabled = true;
                    this.txtFinalForwardPrimerComment.Text = p.PCRPrimers.ForwardPrimer.Name.ToString();
                    this.txtFinalReversePrimerComment.Text = p.PCRPrimers.ReversePrimer != null ? p.PCRPrimers.ReversePrimer.Name.ToString() : String.Empty;
                    this.txtFinalSequencingPrimerComment.Text = p.SequencingPrimer != null ? p.SequencingPrimer.Name.ToString() : String.Empty;
                    lblS2A.Text = p.SequencingPrimer != null ? p.SequencingPrimer.S2A.Representation : String.Empty;
                    // The icon set depends on the sequencing primer's direction. Reverse uses
                    // images 0 to 2, and forward uses images 4, 3 and 5. With no sequencing
                    // primer, the images are left as they were.
                    if (p.SequencingPrimer != null && p.SequencingPrimer.Reverse)
                    {
                        picForwardPrimer.Image = imgListPrimers.Images[0];
                        picReversePrimer.Image = imgListPrimers.Images[1];
                        picSequencingPrimer.Image = imgListPrimers.Images[2];
                    }
                    else if (p.SequencingPrimer != null)
                    {
                        picForwardPrimer.Image = imgListPrimers.Images[4];
                        picReversePrimer.Image = imgListPrimers.Images[3];
                        picSequencingPrimer.Image = imgListPrimers.Images[5];
                    }
                }
                else
                {
                    lblFinalForwardPrimerSequence.Text = String.Empty;
                    lblFinalForwardPrimerLength.Text = String.Empty;
                    lblFinalForwardPrimerPosition.Text = String.Empty;
                    lblFinalForwardPrimerTm.Text = String.Empty;
                    lblFinalForwardPrimerGC.Text = String.Empty;
                    this.txtFinalForwardPrimerComment.Text = String.Empty;
                    this.txtFinalForwardPrimerComment.Enabled = false;
                    this.lblS2A.Text = String.Empty;
                }
                if (p != null && p.PCRPrimers != null && p.PCRPrimers.ReversePrimer != null)
                {
                    lblFinalReversePrimerSequence.Text = p.PCRPrimers.ReversePrimer.ToString();
                    lblFinalReversePrimerLength.Text = lblFinalReversePrimerSequence.Text.Length.ToString();
                    // The reverse position is shown without adding the length, unlike the forward
                    // case.
                    lblFinalReversePrimerPosition.Text = p.PCRPrimers.ReversePrimer.GlobalPrimingPosition.ToString();
                    lblFinalReversePrimerTm.Text = Math.Round(p.PCRPrimers.ReversePrimer.MeltingTemperature).ToString();
                    lblFinalReversePrimerGC.Text = Math.Round(p.PCRPrimers.ReversePrimer.GCContent).ToString();
                    this.txtFinalReversePrimerComment.Text = p.PCRPrimers.ReversePrimer.Name.ToString();
                }
                else
                {
                    lblFinalReversePrimerSequence.Text = String.Empty;
                    lblFinalReversePrimerLength.Text = String.Empty;
                    lblFinalReversePrimerPosition.Text = String.Empty;
                    lblFinalReversePrimerTm.Text = String.Empty;
                    lblFinalReversePrimerGC.Text = String.Empty;
                    this.txtFinalReversePrimerComment.Text = String.Empty;
                    this.txtFinalReversePrimerComment.Enabled = false;
                }
                if (p != null && p.SequencingPrimer != null)
                {
                    lblFinalSequencingPrimerSequence.Text = p.SequencingPrimer.ToString();
                    lblFinalSequencingPrimerLength.Text = lblFinalSequencingPrimerSequence.Text.Length.ToString();
                    // A forward sequencing primer shows its priming position plus its length, in
                    // the same way as the forward PCR primer. A reverse one shows only the priming
                    // position.
                    if (!p.SequencingPrimer.Reverse)
                    {
                        lblFinalSequencingPrimerPosition.Text = (p.SequencingPrimer.GlobalPrimingPosition +
                            p.SequencingPrimer.Length).ToString();
                    }
                    else
                    {
                        lblFinalSequencingPrimerPosition.Text = p.SequencingPrimer.GlobalPrimingPosition.ToString();
                    }

                    lblFinalSequencingPrimerTm.Text = Math.Round(p.SequencingPrimer.MeltingTemperature).ToString();
                    lblFinalSequencingPrimerGC.Text = Math.Round(p.SequencingPrimer.GCContent).ToString();
                    this.txtFinalSequencingPrimerComment.Text = p.SequencingPrimer.Name.ToString();
                }
                else
                {
                    lblFinalSequencingPrimerSequence.Text = String.Empty;
                    lblFinalSequencingPrimerLength.Text = String.Empty;
                    lblFinalSequencingPrimerPosition.Text = String.Empty;
                    lblFinalSequencingPrimerTm.Text = String.Empty;
                    lblFinalSequencingPrimerGC.Text = String.Empty;
                    this.txtFinalSequencingPrimerComment.Text = String.Empty;
                    this.txtFinalSequencingPrimerComment.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Mirrors the assay's biotin choice into the view, then re-evaluates the primer view menu.
        /// </summary>
        public void OnBiotinylatedPrimerChanged(CAssay a, EventArgs e)
        {
            primerView.BiotinylatedPrimer = assay.BiotinylatedPrimer;
            this.UpdatePrimerViewMenu();
        }

        public void OnSelectedPrimerSetChanged(CAssay a, EventArgs e)
        {
            // Hands off through the manager in the same way as OnFinalPrimerSetChanged, then acts
            // only for this window's assay.
            if (SingletonEventManager.PostToOwnThread(this, new AssayHandler(OnSelectedPrimerSetChanged), a, e)) return;
            if (a == assay)
            {
                PrimerSet p = assay.ActivePrimerSet;
                if (p != null)
                {
                    primerView.ForwardPCRPrimer = p.PCRPrimers.ForwardPrimer;
                    primerView.ReversePCRPrimer = p.PCRPrimers.ReversePrimer;
                    primerView.SequencingPrimer = p.SequencingPrimer;
                    // The biotin marker is set in the view only for a set with no sequencing
                    // primer. The set's biotinylated primer is compared with each PCR primer to
                    // choose the type.
                    if (p.SequencingPrimer == null)
                    {
                        if (p.BiotinylatedPrimer == p.PCRPrimers.ForwardPrimer)
                        {
                            primerView.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
                        }
                        else
                            if (p.BiotinylatedPrimer == p.PCRPrimers.ReversePrimer)
                            {
                                primerView.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
                            }
                    }
                    try
                    {
                        // The primer set summary is transformed only when combination results
                        // exist. Any failure is reported only while the window is visible.
                        if (assay.Results.CombinationResults != null)
                        {
                            this.DoTransform("PrimerSetInfo.xsl");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (this.Visible)
                        {
                            System.Windows.Forms.MessageBox.Show(this, ex.Message,
                                AssayWindow.POPUPCAPTION,
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                    }
                }
                else
                {
                    // With no active set, all three primers are cleared from the view and the
                    // browser goes back to the info page.
                    primerView.ForwardPCRPrimer = null;
                    primerView.ReversePCRPrimer = null;
                    primerView.SequencingPrimer = null;
                    Navigate(Application.UserAppDataPath + "\\info.html");
                }
            }
        }

        private void AssayWindow_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles selection changes from both views. The sender's type decides which view is the
        /// source.
        /// </summary>
        private void OnNewSelection(Object o, EventArgs e)
        {
            if (o is ExtendedRichTextBox)
            {
                if (mode == Mode.Parse)
                {
                    this.AdjustTextEditSelection();
                }
                this.UpdateTextEditMenu();
            }
            else if (o is PrimerViewControl)
            {
                // The flag is raised only while the primer view's selection is copied into the
                // editor, and is lowered right after.
                this.suppressSelectionEvent = true;
                this.AdjustPrimerViewSelection();
                this.sequenceEditor.SequenceEdit.Select(primerView.SelectionStart, primerView.SelectionLength);
                this.suppressSelectionEvent = false;
                // The base position is shown 1-based and includes the sequence offset. For
                // example, start 0 with offset 100 shows "Position: 101".
                int selStartInc = primerView.SelectionStart + primerView.SequenceOffset + 1;
                this.sbpBasePosition.Text = "Position: " + selStartInc;
                this.UpdatePrimerViewMenu();
            }
        }
	}
}
