/*
 * Handles the sequence side of the assay window: menu commands for editing text, removing active
 * primers, toggling graphs and marking target or PCR regions, plus importing, parsing and
 * rendering the active primer set. The text editor switches between Edit mode (the sequence as
 * typed) and Parse mode (the preferred-allele form). Each switch maps the selection between the
 * two notations through the template's position mapper, and a parse must succeed before Parse mode
 * is entered. The fields mode, prevMode, parsedSequence and representationSequence are shared by
 * the mode methods. SetSequenceFromTextEdit fills the two sequence fields, and the appearance
 * methods read them. suppressSelectionEvent is raised around region and mode changes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Telvonix.Gui.Controls;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;
using System.Reflection;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Diagnostics.CodeAnalysis;
using mshtml;
 
using System.Xml;
using System.Xml.Xsl;
using FrameworkAssayDesign;

namespace GUIAssayDesign
{
    public partial class AssayWindow : System.Windows.Forms.Form
    {
        #region - Region enum -
        /// <summary>
        /// Only equality is tested on these values in the code here; SetRegions(string) maps
        /// "target", "forward" and "reverse" onto them.
        /// </summary>
        private enum SequenceRegion
		{
			Target = 1,
			ForwardPCRRegion = 0,
			ReversePCRRegion = 2
		}
		#endregion

		#region - Mode enum -
		/// <summary>
		/// Parse shows parsedSequence in preferred-allele notation and Edit shows
		/// representationSequence as typed; prevMode tells the appearance methods whether selection
		/// positions must be mapped.
		/// </summary>
		private enum Mode
		{
			Parse=0,
			Edit=1
		}
		#endregion


        /// <summary>
        /// Proceeds only if the user confirms that analysis results may be discarded.
        /// suppressSelectionEvent is raised so selection handlers ignore the change, and it is
        /// lowered again in the catch block so a failure cannot leave it set. If SetRegions returns
        /// early because nothing is selected, the view is still forced visible and the primer set
        /// is still reanalysed.
        /// </summary>
        private void mnSetReversePCRRegionView_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?") == true)
                {
                    suppressSelectionEvent = true;
                    SetRegions(SequenceRegion.ReversePCRRegion);
                    primerView.PrimerRegionState = Telvonix.Gui.Controls.PrimerRegionState.ForcedVisible;
                    assay.PCRRegionsChecked = true;
                    UpdatePrimerViewMenu();
                    suppressSelectionEvent = false;

                    // Results are removed before reanalysis so the active primers are evaluated
                    // against the new reverse region.
                    assay.RemoveAnalysisResultFromActivePrimers(false);
                    assay.ReAnalyzeActivePrimerSet();
                }
            }
            catch (NorlaroException pe)
            {
                suppressSelectionEvent = false;
                System.Windows.Forms.MessageBox.Show(this, pe.Message, POPUPCAPTION);
            }	
        }

        /// <summary>
        /// Clears both PCR regions after confirmation and leaves the target region untouched; the
        /// active primers are then reanalysed without region limits.
        /// </summary>
        private void mnClearPCRRegions_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (ClearAnalysisResults("Assay results will be lost if region is changed  \nDo you want to proceed?") == true)
                {
                    assay.Sequence.ForwardPCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                    assay.Sequence.ReversePCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                    UpdatePrimerViewMenu();

                    assay.RemoveAnalysisResultFromActivePrimers(false);
                    assay.ReAnalyzeActivePrimerSet();
                }
            }
            catch (NorlaroException pe)
            {
                System.Windows.Forms.MessageBox.Show(this, pe.Message, POPUPCAPTION);
            }		
        }

        private void mnDelete_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The active mouse target decides which primer is removed; any other target does
                // nothing, and failures are swallowed.
                MouseTarget mouseTarget = activeMouseTarget;
                switch (mouseTarget)
                {
                    case MouseTarget.ForwardPCRPrimer :
                    {
                        assay.SetActiveFwdPCRPrimer(null);
                        break;
                    }
                    case MouseTarget.ReversePCRPrimer :
                    {
                        assay.SetActiveRevPCRPrimer(null);
                        break;
                    }
                    case MouseTarget.SequencingPrimer :
                    {
                        assay.SetActiveSequencingPrimer(null);
                        break;
                    }
                }
            }
            catch
            {}
        }

        /// <summary>
        /// The clipboard commands act on the text editor only; any exception is swallowed, so a
        /// failed command has no visible effect.
        /// </summary>
        private void mnCut_Click(object sender, System.EventArgs e)
        {
            try
            {
                sequenceEditor.SequenceEdit.Cut();
            }
            catch{}
        }

        private void mnCopy_Click(object sender, System.EventArgs e)
        {
            try
            {
                sequenceEditor.SequenceEdit.Copy();
            }
            catch{} 
        }

        private void mnSelectAll_Click(object sender, System.EventArgs e)
        {
            try
            {
                sequenceEditor.SequenceEdit.SelectAll();
            }
            catch{}
        }

        private void mnPaste_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.sequenceEditor.SequenceEdit.Paste();
            }

            catch{}
        }        
		/// <summary>
		/// The assay flag is set to the opposite of the menu's current check state; the menu item's
		/// Checked value is read here but not changed.
		/// </summary>
		private void mnFreeEnergy_Click(object sender, System.EventArgs e)
		{

			try
			{
				if (this.mnFreeEnergy.Checked)
				{
                    assay.GibbsGraphChecked = false;
				}
				else
				{
                    assay.GibbsGraphChecked = true;
				}
			}
			catch{}
		}

        /// <summary>
        /// Same toggle pattern as the free energy graph, applied to the melting temperature graph
        /// flag.
        /// </summary>
        private void mnMeltTemp_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (this.mnMeltTemp.Checked)
                {
                    assay.MeltTempGraphChecked = false;
                }
                else
                {
                    assay.MeltTempGraphChecked = true;
                }
            }
            catch { }
        }


        /// <summary>
        /// Same toggle pattern, applied to PCR region visibility on the assay.
        /// </summary>
        private void mnViewPCRRegions_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (this.mnViewPCRRegions.Checked)
                {
                    assay.PCRRegionsChecked = false;
                }
                else
                {
                    assay.PCRRegionsChecked = true;
                }
            }
            catch { }
        }





        private void mnSetOffsetView_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The primer view selection start plus its sequence offset gives the position
                // passed to the modal alignment dialog.
                AlignPosition offset = new AlignPosition(assay, primerView.SelectionStart+primerView.SequenceOffset);
                offset.ShowDialog();
            }
            catch {}
        }





        #region - Method : primerView_GotFocus - 
        /// <summary>
        /// The focus events are raised only when subscribed. Any failure from them or from the
        /// menu update is swallowed.
        /// </summary>
        private void primerView_GotFocus(object sender, System.EventArgs e)
        {
            try
            {
                if (this.PrimerViewGotFocus != null)
                {
                    PrimerViewGotFocus(this, EventArgs.Empty);
                }
                UpdatePrimerViewMenu();
            }
            catch{}
        }
        #endregion

        #region - Method : primerView_LostFocus - 
        /// <summary>
        /// Mirror of the got-focus handler, but it refreshes the text edit menu instead of the
        /// primer view menu.
        /// </summary>
        private void primerView_LostFocus(object sender, System.EventArgs e)
        {
            try
            {
                if (this.PrimerViewLostFocus != null)
                {
                    PrimerViewLostFocus(this, EventArgs.Empty);
                }
                UpdateTextEditMenu();
            }
            catch{}
        }
        #endregion

        #region - Method : ParseSequence - 
        /// <summary>
        /// Builds a Template for the assay's application type. Each catch block does the same
        /// thing: ShowError marks the error region for a SequenceException and puts the message in
        /// the status bar, then the exception goes on to the caller. So a failed parse both shows
        /// its error and reaches SetSequenceFromTextEdit, which turns it into false.
        /// </summary>
        private Template ParseSequence(string sequence)
        {
            Template template;
            
            try
            {
                template = new Template(sequence, assay.ApplicationType);
            }
            catch(InvalidInDelException ex)
            {
                ShowError(ex);
                throw ex;
            }
            catch(InvalidSNPException ex)
            {
                ShowError(ex);
                throw ex;
            }
            catch(InvalidRepeatException ex)
            {
                ShowError(ex);
                throw ex;
            }
            catch(InvalidUnknownSequenceException ex)
            {
                ShowError(ex);
                throw ex;
            }
            catch(SequenceValidationException ex)
            {
                ShowError(ex);
                throw ex;
            }
            catch(Exception ex)
            {
                ShowError(ex);
                throw ex;
            }
            // Reached only after a successful parse, so an earlier error message is cleared.
            sbpErrorText.Text = string.Empty;
            sbpErrorText.ToolTipText = "Analysis progress";
            return template;
        }
        #endregion

        /// <summary>
        /// Returns true without parsing when the text is unmodified and no reparse is forced. A
        /// forced reparse reads the assay's stored Representation, not the editor text. Each
        /// failing stage returns false. The stages run in order, so a failure after SetTemplate
        /// leaves the new template in place with regions partly reset.
        /// </summary>
        private bool SetSequenceFromTextEdit(bool forceReparse)
        {
			if (this.sequenceEditor.SequenceEdit.IsModified == true || forceReparse == true)
			{
                // When suppressReparse is set nothing is parsed, but the method still reports
                // success and clears the status bar.
                if (suppressReparse == false)
                {
                    Telvonix.SequenceFramework.Sequence.Template template;
                    try
                    {
                        if (forceReparse == true)
                        {
                            template = ParseSequence(assay.Sequence.Representation);
                        }
                        else
                        {
                            template = ParseSequence(sequenceEditor.SequenceEdit.Text);
                        }

                    }
                    catch
                    {
                        return false;
                    }

                    try
                    {
                        // Polymorphism details held by the editor are copied into the new template
                        // before it replaces the assay's sequence.
                        this.sequenceEditor.SequenceEdit.TransferPolymorphismInfo(template);
                        assay.Sequence.SetTemplate(template as Sequence);
                    }
                    catch
                    {
                        return false;
                    }
                    try
                    {
                        // All three regions are emptied because their positions refer to the
                        // previous text; the assay then sets its target region again for the new
                        // template.
                        assay.Sequence.ForwardPCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                        assay.Sequence.ReversePCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                        assay.Sequence.TargetRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
                        assay.SetTargetRegion();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }

                    // These two cached strings are what setParseAppearance and setEditAppearance
                    // display.
                    this.parsedSequence = assay.Sequence.Preferred;
                    representationSequence = this.assay.Sequence.Representation;
                }
                
			}
			 
            sbpErrorText.Text = string.Empty;
			sbpErrorText.ToolTipText = "Analysis progress";
            
            return true;
        }
        /// <summary>
        /// Shifts each region by the summed Diff of edits that end at or before the region start.
        /// An edit that ends past the start and begins or ends before the region end makes the
        /// region ambiguous, and the region is emptied. Edits wholly after a region are ignored.
        /// Example: target 100..120; an edit ending at 50 with Diff +3 moves Start to 103; an edit
        /// spanning 110..112 empties the target.
        /// </summary>
        private void AdjustRegions()
        {
            int preStartOfTarget = 0;
            int preStartOfPCRInsert = 0;
            int preStartOfSeqInsert = 0;

            bool ambTargetRegion = false;
            bool ambPCRInsertRegion = false;
            bool ambSeqInsertRegion = false;

            foreach (TextEdit textEdit in sequenceEditor.SequenceEdit.EditedRegions)
            {
                if (textEdit.End <= assay.Sequence.TargetRegion.Start)
                {
                    preStartOfTarget += textEdit.Diff;
                }
                else
                {
                    if (textEdit.End < assay.Sequence.TargetRegion.End || textEdit.Start < assay.Sequence.TargetRegion.End)
                    {
                        ambTargetRegion = true;
                    }
                }
                if (textEdit.End <= assay.Sequence.ForwardPCRPrimerRegion.Start)
                {
                    preStartOfPCRInsert += textEdit.Diff;
                }
                else
                {
                    if (textEdit.End < assay.Sequence.ForwardPCRPrimerRegion.End || textEdit.Start < assay.Sequence.ForwardPCRPrimerRegion.End)
                    {
                        ambPCRInsertRegion = true;
                    }
                }
                if (textEdit.End <= assay.Sequence.ReversePCRPrimerRegion.Start)
                {
                    preStartOfSeqInsert += textEdit.Diff;
                }
                else
                {
                    if (textEdit.End < assay.Sequence.ReversePCRPrimerRegion.End || textEdit.Start < assay.Sequence.ReversePCRPrimerRegion.End)
                    {
                        ambSeqInsertRegion = true;
                    }
                }
            }
            // An empty region also falls to the else branch, which sets it to Empty again. Only
            // Start is reassigned for a kept region.
            if (ambTargetRegion == false && assay.Sequence.TargetRegion.IsEmpty == false)
            {
                assay.Sequence.TargetRegion.Start = assay.Sequence.TargetRegion.Start + preStartOfTarget;
            }
            else
            {
                assay.Sequence.TargetRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
            }

            if (ambPCRInsertRegion == false && assay.Sequence.ForwardPCRPrimerRegion.IsEmpty == false)
            {
                assay.Sequence.ForwardPCRPrimerRegion.Start = assay.Sequence.ForwardPCRPrimerRegion.Start + preStartOfPCRInsert;
            }
            else
            {
                assay.Sequence.ForwardPCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
            }
            if (ambSeqInsertRegion == false && assay.Sequence.ReversePCRPrimerRegion.IsEmpty == false)
            {
                assay.Sequence.ReversePCRPrimerRegion.Start = assay.Sequence.ReversePCRPrimerRegion.Start + preStartOfSeqInsert;
            }
            else
            {
                assay.Sequence.ReversePCRPrimerRegion = Telvonix.SequenceFramework.Analysis.Region.Empty;
            }

        }

        /// <summary>
        /// Parsing comes first, and only on success does the mode change. On failure the editor
        /// stays in its current mode and the menu is not refreshed. prevMode is assigned only after
        /// setParseAppearance, so during that call it still holds the old mode, which is what
        /// triggers position mapping.
        /// </summary>
        private bool SetParseMode(bool forceReparse)
        {
            bool parseSuccess = SetSequenceFromTextEdit(forceReparse);
            if (parseSuccess == true)
            {
                suppressSelectionEvent = true;
                mode = Mode.Parse;
                setParseAppearance();
                prevMode = mode;

                suppressSelectionEvent = false;
            }
            else
            {
                return false;
            }
            UpdateTextEditMenu();
            return true;
        }
        /// <summary>
        /// Acts only when leaving Parse mode. prevMode is Parse while setEditAppearance runs, so
        /// preferred-allele positions are mapped to as-typed ones. Called while already in Edit
        /// mode, it only refreshes the menu.
        /// </summary>
        private void SetEditMode()
        {
            if (mode == Mode.Parse)
            {
                prevMode = mode;
                mode = Mode.Edit;
                setEditAppearance();
                prevMode = mode;
            }
            UpdateTextEditMenu();
        }

        #region - Method : setEditAppearance - 
        /// <summary>
        /// Does nothing until a parse has filled representationSequence. The selection end is
        /// mapped separately from its start, and length is the difference. Example: if preferred
        /// positions 10 and 15 map to 12 and 19, the new selection is start 12, length 7.
        /// </summary>
        private void setEditAppearance()
        {
             
			if (representationSequence != null)
			{
                int start = sequenceEditor.SequenceEdit.SelectionStart;
				int length = sequenceEditor.SequenceEdit.SelectionLength;

                if (prevMode == Mode.Parse)
                {
                    int tmpStart = start;
                    int tmpLength = length;
                    start = assay.Sequence.TemplateSequence.PositionMapper(tmpStart, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.AsTyped);
                    length = assay.Sequence.TemplateSequence.PositionMapper(tmpStart + tmpLength, SequenceOutputNotation.PreferredAllele, SequenceOutputNotation.AsTyped) - start;
                }
                // The notation is switched before the text is replaced.
                sequenceEditor.SequenceEdit.Notation = SequenceOutputNotation.AsTyped;
	 
				sequenceEditor.SequenceEdit.Text = representationSequence;
               

				// Keeps the selection inside the new text. The whole range is used if it fits, a
				// caret at start if only start fits, otherwise a caret at the end of the text.
				if (start+length  <= this.sequenceEditor.SequenceEdit.Text.Length && start >= 0 && length >= 0)
				{
					sequenceEditor.SequenceEdit.Select(start, length);
				}
				else if (start < this.sequenceEditor.SequenceEdit.Text.Length && start >= 0)
				{
					sequenceEditor.SequenceEdit.Select(start, 0);
				}
				else
				{
					sequenceEditor.SequenceEdit.Select(this.sequenceEditor.SequenceEdit.Text.Length, 0);
				}
 
				this.sequenceEditor.SequenceEdit.Focus();
				this.sequenceEditor.SequenceEdit.Refresh();
			}
		}
        #endregion
        #region - Method : setParseAppearance - 
        /// <summary>
        /// Reverse of setEditAppearance: as-typed positions are mapped to preferred-allele
        /// positions when coming from Edit mode. After the selection is restored it is widened off
        /// polymorphism interiors and copied to the primer view. Any exception is swallowed.
        /// </summary>
        private void setParseAppearance()
        {
            if (parsedSequence != null)
            {
                try
                {
                    int start = sequenceEditor.SequenceEdit.SelectionStart;
                    int length = sequenceEditor.SequenceEdit.SelectionLength;
                    if (prevMode == Mode.Edit)
                    {
                        int tmpStart = start;
                        int tmpLength = length;
                        start = assay.Sequence.TemplateSequence.PositionMapper(tmpStart, SequenceOutputNotation.AsTyped, SequenceOutputNotation.PreferredAllele);
                        length = assay.Sequence.TemplateSequence.PositionMapper(tmpStart + tmpLength, SequenceOutputNotation.AsTyped,SequenceOutputNotation.PreferredAllele) - start;
                    }
                    this.sequenceEditor.SequenceEdit.Notation = SequenceOutputNotation.PreferredAllele;
                    this.sequenceEditor.SequenceEdit.Text = this.parsedSequence;

                    // Same three-way clamp as in setEditAppearance, but without the non-negative
                    // checks.
                    if (start + length <= this.sequenceEditor.SequenceEdit.Text.Length)
                    {
                        this.sequenceEditor.SequenceEdit.Select(start, length);
                    }
                    else if (start < this.sequenceEditor.SequenceEdit.Text.Length)
                    {
                        this.sequenceEditor.SequenceEdit.Select(start, 0);
                    }
                    else
                    {
                        this.sequenceEditor.SequenceEdit.Select(this.sequenceEditor.SequenceEdit.Text.Length, 0);
                    }
          
                    // AdjustTextEditSelection also pushes the resulting selection into the primer
                    // view.
                    AdjustTextEditSelection();
                    this.sequenceEditor.SequenceEdit.Focus();
                    this.sequenceEditor.SequenceEdit.Refresh();
                }
                catch{}
            }
        }
        #endregion

        /// <summary>
        /// Only a SequenceException carries a position and length, so only that type marks an error
        /// region; every exception's message goes to the status bar text and tooltip.
        /// </summary>
        private void ShowError(Exception e)
        {
            if(e is SequenceException)
            {
                this.sequenceEditor.SequenceEdit.ErrorRegion = new Telvonix.SequenceFramework.Analysis.Region(((SequenceException)e).Position, ((SequenceException)e).Length);
            }
            
            this.sbpErrorText.Text = e.Message;
            this.sbpErrorText.ToolTipText = e.Message;
        }
        /// <summary>
        /// The primer view is reselected only if the selection was widened, but the text editor
        /// always receives the resulting range, which keeps the two views in step.
        /// </summary>
        private void AdjustPrimerViewSelection()
        {
            int start = primerView.SelectionStart;
            int length = primerView.SelectionLength;

            if (AdjustSelection(ref start, ref length) == true)
            {
                primerView.Select(start, length);
            }
            sequenceEditor.SequenceEdit.Select(start, length);
        }


        #region - Method : DoTransform - 
        //Method that does an XSL transformation for a given XslDocName
        private HTMLDocumentClass document
        {
            // Casts the browser control's document to the MSHTML class; DoTransform uses it to
            // test for a loaded page and to write the page body.
            get { return (HTMLDocumentClass)wbInfo.Document;}
        }
        private IHTMLElement body
        {
            get { return this.document.body; }
        }
        /// <summary>
        /// Missing.Value fills the optional COM arguments that Navigate takes by reference;
        /// navigation errors are swallowed.
        /// </summary>
        private void Navigate(string url)
        {
            try
            {
                object obj = Missing.Value;
                wbInfo.Navigate(url, ref obj, ref obj, ref obj, ref obj); 
            }catch{}
        }
        /// <summary>
        /// Renders the active primer set as HTML. The stylesheet is looked up in the xml folder
        /// beside the executable. If the browser has no body yet, it navigates to info.html under
        /// the user app data path and pumps messages until a body exists. The brief XML is
        /// transformed in memory, and only the inner body markup replaces the current page body.
        /// Every failure is swallowed.
        /// </summary>
        private void DoTransform(string xslDocName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XslTransform xslt = new XslTransform();
            XsltArgumentList argList = new XsltArgumentList();

            string docLocation = System.IO.Directory.GetParent(Application.ExecutablePath).ToString() + "\\xml\\";
            xslDocName = docLocation + xslDocName;

            try
            {

                if (this.document == null || this.document.body == null)
                {
                    this.Navigate(Application.UserAppDataPath + "\\info.html");
                    // DoEvents lets the browser process the navigation; the loop blocks until both
                    // the document and its body are available.
                    while (this.document == null || this.document.body ==null)
                    {
                        Application.DoEvents();
                    }

                }
            }
            catch{}

            try
            {
                xslt.Load(xslDocName);

                // Stylesheet parameters are the primer set id, the application type, the numeric
                // alignment offset (0 when none is set) and the images folder path.
                argList.AddParam("index", "", this.assay.ActivePrimerSet.Id);
                argList.AddParam("type", "", assay.ApplicationType.ToString());
                if (assay.AlignOffset != null)
                {
                    argList.AddParam("offset", "", int.Parse(assay.AlignOffset));
                }
                else
                {
                    argList.AddParam("offset", "", 0);
                }
                argList.AddParam("path", "", Application.StartupPath+"\\images");
                if (assay.ActivePrimerSet != null)
                {
                    xmlDoc.LoadXml(assay.ActivePrimerSet.BriefXml);
                    // Transform writes to the end of the stream, so Position is reset to 0 before
                    // it is read back.
                    MemoryStream writer = new MemoryStream();
                    xslt.Transform(xmlDoc, argList, writer,null);

                    writer.Position = 0;
                    StreamReader rw = new StreamReader(writer);
                    string transformed = rw.ReadToEnd();
                     
                    // Keeps only the text between the tags. Example:
                    // "<html><body><p>x</p></body></html>" becomes "<p>x</p></body></html>" after
                    // the first cut and "<p>x</p>" after the second. A missing tag leaves that
                    // side uncut.
                    int start = transformed.IndexOf("<body>");
                    if (start > -1)
                    {
                        transformed = transformed.Substring(start + "<body>".Length);
                    }
                    int end = transformed.IndexOf("</body>");
                    if (end > -1)
                    { 
                        transformed = transformed.Substring(0, end);
                    }
                    try
                    {
                        document.body.innerHTML = transformed;
                    }
                    catch{}
                }
            }
            catch{}
        }
        #endregion

        #region - Method : OpenImportFile - 
        /// <summary>
        /// Returns an empty string when the dialog is cancelled; ImportSequence treats that as no
        /// file chosen.
        /// </summary>
        public string OpenImportFile()
        {
			string filename = string.Empty;

            System.Windows.Forms.FileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
 
            fileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			fileDialog.FilterIndex = 1;
			fileDialog.Title = "Import sequence";

			// Show File Open dialog
			if (fileDialog.ShowDialog() == DialogResult.OK)
			{
				// Get designated file's filename
				filename = fileDialog.FileName;
			}
			return filename;
		}
        #endregion

        #region - Method : ImportSequence - 
		/// <summary>
		/// Detects the format from the file start: '&gt;' means FASTA, a first line starting "ID"
		/// means EMBL, "LOCUS" means GenBank. The editor enters Edit mode before any recognised
		/// import. Any chosen file that reads without exception, including an empty or unrecognised
		/// one, returns true. A cancelled dialog returns false, and any exception shows a warning
		/// and returns false.
		/// </summary>
		public bool ImportSequence()
		{
			string line = string.Empty;
			string sequence = string.Empty;
			string fileName = string.Empty;
			bool success = false;

			sequenceEditor.SequenceEdit.Focus();
			try
			{
				fileName = OpenImportFile();
				if (fileName.Length > 0)
				{
					using (System.IO.StreamReader reader = new System.IO.StreamReader(fileName))
					{
						if (reader.Peek() != -1)
						{
							if (reader.Peek() == '>')
							{
								if (this.mode != Mode.Edit)
								{
									SetEditMode();
								}
								// Peek does not consume the '>', so the FASTA import reads from
								// the same open reader starting at the header.
								sequence = assay.ImportFASTA(reader);
							}
							else
							{					
								// The EMBL and GenBank imports receive the file name, so this
								// consumed first line does not affect them.
								line = reader.ReadLine();
								if (line.StartsWith("ID", StringComparison.Ordinal))
								{
									if (this.mode != Mode.Edit)
									{
										SetEditMode();
									}
									sequence = assay.ImportEMBL(fileName);
								}
								else if (line.StartsWith("LOCUS", StringComparison.Ordinal))
								{
									if (this.mode != Mode.Edit)
									{
										SetEditMode();
									}
									sequence = assay.ImportGenBank(fileName);
								}
								else
								{
									MessageBox.Show("Unknown or unsupported sequence format.", POPUPCAPTION, MessageBoxButtons.OK,MessageBoxIcon.Warning);
								}
							}
						}
					}
					// Checked after the reader is closed; an over-long import throws here, so
					// success stays false and the text is never set.
					if (sequence.Length > 10000)
					{
						throw new NorlaroException("Could not import sequence: \r\nSequence too long; more than 10000 tokens.");
					}
					success = true;
				}
				// Runs even when the dialog was cancelled; an empty sequence makes
				// SetInitialSequence do nothing.
				SetInitialSequence(sequence);

			}
			catch(Exception exc)
			{
                MessageBox.Show(this, exc.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return success;
		}

        /// <summary>
        /// Empty input is ignored. Other input is pre-parsed by the sequence framework and loaded
        /// as the editor's initial text. A SequenceException is shown as a warning; other
        /// exceptions reach the caller.
        /// </summary>
        public void SetInitialSequence(string sequence)
        {
            if (sequence.Length > 0)
            {
                try
                {
                    sequenceEditor.SequenceEdit.SetInitialText(
                        Telvonix.SequenceFramework.Sequence.Sequence.PreParseInput(sequence));
                    
                }
                catch (SequenceException ex)
                {
                    MessageBox.Show("Unable to parse sequence: " + ex.Message, POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        #endregion

        #region - Method : Accessors -
        /// <summary>
        /// Write-only switch for the report button.
        /// </summary>
        public bool EnableReportButton
        {
            set {imgBtnReport.Enabled = value;}
        }
        #endregion

        #region - Method : Analysing -
        /// <summary>
        /// True only while the analysis thread exists and is still running.
        /// </summary>
        public bool Analysing()
        {
            return analysisThread != null && analysisThread.IsAlive == true;

        }
        #endregion



        #region - Method : WriteSequenceInfoToAssay - 
        /// <summary>
        /// Copies the description, user and notes fields into the assay and names the final primers
        /// from their comment boxes. If the editor is not in Parse mode, the sequence is reparsed.
        /// The result is an empty string on success or when there is no assay, and a message when
        /// the parse fails.
        /// </summary>
        public string WriteSequenceInfoToAssay()
        {
            string validSeq = String.Empty;

            if (assay != null)
            {

                assay.Description = tbDescription.Text;
                assay.User = txtUserName.Text;
                assay.Notes = tbNotes.Text;
                if (assay.Results != null)
                {
                    if (assay.Results.FinalPrimerSet != null)
                    {
                        assay.Results.FinalPrimerSet.PCRPrimers.ReversePrimer.Name = txtFinalReversePrimerComment.Text;
                        assay.Results.FinalPrimerSet.SequencingPrimer.Name = txtFinalSequencingPrimerComment.Text;
                        assay.Results.FinalPrimerSet.PCRPrimers.ForwardPrimer.Name = txtFinalForwardPrimerComment.Text;
                    }
                }

                if (this.mode != Mode.Parse)
                {
                    if (SetParseMode(false) == false)
                    {
                        validSeq = "Something went wrong when interpreting the sequence.";
                    }

                }

            }
            return validSeq;
        }
        #endregion

        #region - Help methods -

        /// <summary>
        /// The window argument "primerView" selects the primer view's selection; any other value
        /// uses the text editor. The result is true only if polymorphisms exist and neither
        /// selection end lies strictly inside one. Example: a polymorphism at 10 with preferred
        /// allele length 3 has interior positions 11 and 12. A start of 11 gives false, and a start
        /// of 10 or an end of 13 is accepted. With no polymorphisms the loop never runs and the
        /// result is false.
        /// </summary>
        private bool regionNotInsidePoly(String  window)
        {
            int textStart;
            int textLength;
            if (window == "primerView")
            {
                textStart = primerView.SelectionStart;
                textLength = primerView.SelectionLength;
            }
            else
            {
                textStart = sequenceEditor.SequenceEdit.SelectionStart;
                textLength = sequenceEditor.SequenceEdit.SelectionLength;
            }
            bool goodSelection = false;
            ICollection polyCol = assay.Sequence.GetPolymorphisms();
            int start;
            int stop;
            foreach (CPolymorphism poly in polyCol)
            {
                start = poly.Position;
                // stop holds the preferred allele's length, not an end position; the span tested
                // is start to start+stop.
                stop = poly.PreferredAllele.Length;
                if ((textStart > start && textStart < (start + stop))
                    || ((textStart + textLength > start) && (textStart + textLength < (start + stop))))
                {
                    goodSelection = false;
                    break;
                }
                goodSelection = true;
            }
            return goodSelection;
        }
        /// <summary>
        /// Mirror of AdjustPrimerViewSelection: the text editor is reselected only if the selection
        /// was widened, and the primer view always receives the result.
        /// </summary>
        private void AdjustTextEditSelection()
        {
            int start = sequenceEditor.SequenceEdit.SelectionStart;
            int length = sequenceEditor.SequenceEdit.SelectionLength;
            
            if (AdjustSelection(ref start, ref length) == true)
            {
                sequenceEditor.SequenceEdit.Select(start, length);
            }
            primerView.Select(start, length);
        }

        /// <summary>
        /// Public string entry point; matching is exact and case-sensitive, and an unrecognised
        /// name is ignored.
        /// </summary>
        public void SetRegions(string region)
        {
            if (region.Equals("target"))
            {
                SetRegions(SequenceRegion.Target);
            }
            else if (region.Equals("forward"))
            {
                SetRegions(SequenceRegion.ForwardPCRRegion);
            }
            else if (region.Equals("reverse"))
            {
                SetRegions(SequenceRegion.ReversePCRRegion);
            }
        }
        #region - Method : SetRegions - 
        /// <summary>
        /// Takes the selection from whichever tab is showing; other tabs and an empty or negative
        /// selection get a message and no change. Forward and reverse regions are stored directly.
        /// A target is first checked against the active sequencing and PCR primers. A non-empty
        /// validity message is thrown as a NorlaroException, and on success the target is set on
        /// both the assay and the primer view.
        /// </summary>
        private void SetRegions(SequenceRegion region)
        {
            int start = 0;
            int length = 0;

            if (tcSequence.SelectedTab == this.tpSequence)
            {
                start = primerView.SelectionStart;
                length = primerView.SelectionLength;
            }
            else if (tcSequence.SelectedTab == this.tpTextEdit)
            {
                start = sequenceEditor.SequenceEdit.SelectionStart;
                length = sequenceEditor.SequenceEdit.SelectionLength;
            }
            else
            {
                MessageBox.Show(this, "Please switch to Sequence or Edit tab to mark regions", POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (length == 0 || start < 0 )
            {
                MessageBox.Show(this, "Please mark a region", POPUPCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (region == SequenceRegion.ForwardPCRRegion)
            {
                assay.Sequence.ForwardPCRPrimerRegion = new Telvonix.SequenceFramework.Analysis.Region(start, length);
            }
            else if (region == SequenceRegion.ReversePCRRegion)
            {
                assay.Sequence.ReversePCRPrimerRegion = new Telvonix.SequenceFramework.Analysis.Region(start, length);
            }
            else if (region == SequenceRegion.Target)
            {
                Telvonix.SequenceFramework.Analysis.Region containingTarget = new Telvonix.SequenceFramework.Analysis.Region(start, length);
                string validity = assay.CheckPrimerValidity(assay.ActiveSequencingPrimer, assay.ActiveFwdPCRPrimer, assay.ActiveRevPCRPrimer, containingTarget);
                if (validity.Length > 0)
                {
                    throw new NorlaroException(validity);
                }
                else
                {
                    assay.Sequence.TargetRegion = containingTarget;
                    primerView.TargetRegion = containingTarget;
                }
            }
        }
        #endregion

        /// <summary>
        /// Widens a selection so neither end falls strictly inside a polymorphism's text span,
        /// Position up to Position plus its ToString length. It returns true if anything changed,
        /// and a zero-length selection is never touched. Example: a span of 20..25 with start 22
        /// and end 32 becomes start 20, length 12. With start 22 and end 24, the start moves to 20
        /// and then the end check sets length 25-20=5.
        /// </summary>
        private bool AdjustSelection(ref int sStart, ref int sLength)
        {
            bool ambiguousSel = false;
            if (sLength > 0)
            {
                int selStart = sStart;
                int currSelStop = sStart + sLength;
              

                ICollection polyCol = assay.Sequence.GetPolymorphisms();
                int iniSelStart;
                int iniSelStop;
                foreach (CPolymorphism poly in polyCol)
                {
                   iniSelStart = poly.Position;
                   iniSelStop = iniSelStart + poly.ToString().Length;
                   if (selStart > iniSelStart && selStart < iniSelStop)
                   {
                       sStart = iniSelStart;
                       sLength = currSelStop - sStart;
                       ambiguousSel = true;
                   }
                   if (currSelStop > iniSelStart && currSelStop < iniSelStop)
                   {
                       sLength = iniSelStop-sStart;
                       ambiguousSel = true;
                   }
                }
            }
            return ambiguousSel;
        }

		#endregion

		#region - Event handlers -
		#region - Method : OnAnalysisProgress -
        private void OnAnalysisProgress(CAssay assay,  ProgressObject ac, string currentAnalysis, EventArgs e)
        {
            // When PostToOwnThread returns true, the same handler and arguments were passed on, so
            // this call returns at once and the reposted call does the update.
            if (SingletonEventManager.PostToOwnThread(this, new CAssay.AnalysisProgress_(OnAnalysisProgress), assay, ac, currentAnalysis, e)) return;
            // Progress from any other assay is ignored. Maximum is set before Value so the index
            // stays within the bar's range.
            if (assay == this.assay)
            {
                this.pbAnalysis.Maximum = ac.Count;
                this.pbAnalysis.Value = ac.Index;
                this.sbpErrorText.Text = currentAnalysis;
            }
        }
        #endregion
        #endregion

		#region - Method : ClearAnalysisResults - 
        /// <summary>
        /// The assay shows the confirmation and returns the answer. The report button is disabled
        /// whenever combination results or any active primer exist, checked after that call
        /// whatever the answer was.
        /// </summary>
        public bool ClearAnalysisResults(string message)
        {
            bool positions = assay.ClearAnalysisResults(message);
            if ((assay.Results.CombinationResults != null && assay.Results.CombinationResults.Count > 0)
                || (assay.ActiveFwdPCRPrimer != null || assay.ActiveRevPCRPrimer != null || assay.ActiveSequencingPrimer != null))
            {
                imgBtnReport.Enabled = false;
            }
            return positions;
        }

        #endregion

        #region - Sequencing primer state methods - 

        /// <summary>
        /// False when there is no target; otherwise true for positions at or before the target
        /// start.
        /// </summary>
        private bool IsUpstream(int pos)
        {

            if (assay.Sequence.TargetRegion.IsEmpty == true)
            {
                return false;
            }
            if (pos <= assay.Sequence.TargetRegion.Start)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// False when there is no target; otherwise true for positions at or after the target end.
        /// </summary>
        private bool IsDownstream(int pos)
        {

            if (assay.Sequence.TargetRegion.IsEmpty == true)
            {
                return false;
            }
            if (pos >= assay.Sequence.TargetRegion.End)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A selection ending at or before the target start gives a forward-direction sequencing
        /// primer, with the reverse PCR primer biotinylated. A selection starting at or after the
        /// target end gives a reverse-direction primer built from the selection end, with the
        /// forward PCR primer biotinylated. Example: target 100..120 and selection 80 with length
        /// 18 ends at 98, so it is upstream. SNP codes are turned into bases first, and the new
        /// primer is made active and locked.
        /// </summary>
        public void SetSequencingPrimer()
        {

            PrimingPosition priPos = new PrimingPosition();
            try
            {
                if (IsUpstream(primerView.SelectionStart + primerView.SelectionLength) == true)
                {
                    string seqPri = Telvonix.SequenceFramework.Analysis.PrimerCandidateGenerator.ConvertSNPToBase(
                        assay.Sequence.TemplateSequence.ForwardPrimerSequence(primerView.SelectionStart, primerView.SelectionLength, ref priPos));
     
                    if (seqPri.Length > 0 && this.assay.Sequence.Preferred.Length > 0)
                    {
                        SequencingPrimer SP = new SequencingPrimer(seqPri, assay.Sequence.TemplateSequence, false);
                        SP.PrimingPosition = priPos;
                        assay.SetActiveSequencingPrimer(SP);
                        assay.ActiveSeqPrimerLocked = true;
                    }
                    // The biotinylated primer type is set even when no primer was created because
                    // the primer or preferred sequence was empty.
                    assay.BiotinylatedPrimer = PrimerType.ReversePCRPrimer;
                }
                else if (IsDownstream(primerView.SelectionStart) == true)
                {
                    string seqPri = Telvonix.SequenceFramework.Analysis.PrimerCandidateGenerator.ConvertSNPToBase(
                        assay.Sequence.TemplateSequence.ReversePrimerSequence(primerView.SelectionStart + primerView.SelectionLength, primerView.SelectionLength, ref priPos));
                    if (seqPri.Length > 0 && this.assay.Sequence.Preferred.Length > 0)
                    {
                        SequencingPrimer SP = new SequencingPrimer(seqPri, assay.Sequence.TemplateSequence, true);
                        SP.PrimingPosition = priPos;
                        assay.SetActiveSequencingPrimer(SP);
                        assay.ActiveSeqPrimerLocked = true;
                    }
                    assay.BiotinylatedPrimer = PrimerType.ForwardPCRPrimer;
                }
                else
                {
                    throw new NorlaroException("Could not set sequencing primer");
                }

            }
            catch (Exception e)
            {
                // Every failure, including the overlap case above, is rethrown as a NorlaroException.
                // The message prefix is doubled for the overlap case.
                throw new NorlaroException("Could not set sequencing primer: " + e.Message);
            }
        }
        #endregion
    }
}
