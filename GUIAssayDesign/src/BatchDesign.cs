/*
 * Runs a list of assays through primer design one after another and shows the progress in a
 * window. For each assay it logs the outcome and saves the assay as XML in a batch directory.
 * RunBatch walks the assay list and hooks each assay's completion and failure events, so the
 * handlers write that assay's outcome into the log. Every change to the controls goes through the
 * window thread. A static status moves from RUNNING to STOPPING when the user stops or closes, and
 * the loop checks it before each assay. When the loop ends, the status becomes STOPPED and the log
 * save dialog opens; only then will OnClosing let the window close. BatchDirectory and AssayList
 * must be set before RunBatch is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;
using FrameworkAssayDesign;
using Telvonix.Gui.Controls;
using System.Globalization;

namespace GUIAssayDesign
{
	public class BatchDesign : System.Windows.Forms.Form
	{
        /// <summary>
        /// Moves RUNNING to STOPPING in StopBatch and to STOPPED at the end of RunBatch; OnClosing
        /// and the loop condition decide by it.
        /// </summary>
        private enum Status { RUNNING, STOPPING, STOPPED };
        /// <summary>
        /// Records which primer row carries the "(biotinylated)" label, so the tab counts can be
        /// chosen for that row.
        /// </summary>
        private enum Tabulator { NO_TAB, FWD_TAB, REV_TAB };
		private System.Windows.Forms.ProgressBar prgAnalysis;
		private System.ComponentModel.IContainer components;
        private MainWindow _mainWindow;
        private System.Windows.Forms.TextBox txtStatus;
        private NorlaroButton btClose;
        private System.Windows.Forms.Label logLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Holds CAssay items read by index. Closing an assay window through the main window can
        /// remove entries, so the count can drop during the run.
        /// </summary>
        private ArrayList assaylist;
        /// <summary>
        /// Static, so it is shared by every BatchDesign; the constructor sets it to RUNNING. It is
        /// written on the window thread and read by the batch loop.
        /// </summary>
        private static Status batchStatus;
        private string batchDirectory;
        private NorlaroButton btRunning;
        private NorlaroButton btSaveLog;
        private ToolTip toolTipBatch;
        public string BatchDirectory
        {
            set { batchDirectory = value; }
            get { return batchDirectory; }
        }
        public ArrayList AssayList
        {
            get { return assaylist; }
            set { assaylist = value; }
        }

        /// <summary>
        /// While running, the close button acts as the stop button, and saving the log is off until
        /// the batch has stopped.
        /// </summary>
        public BatchDesign(MainWindow mainWindow)
		{
            InitializeComponent();
            _mainWindow = mainWindow;
            btClose.Enabled = true;
            btSaveLog.Enabled = false;
            batchStatus = Status.RUNNING;
            // The handle is made here, on the window thread, so that the batch thread can hand
            // its changes to the controls over to that thread from the start.
            CreateHandle();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BatchDesign));
            this.prgAnalysis = new System.Windows.Forms.ProgressBar();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.btClose = new Telvonix.Gui.Controls.NorlaroButton();
            this.logLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btSaveLog = new Telvonix.Gui.Controls.NorlaroButton();
            this.btRunning = new Telvonix.Gui.Controls.NorlaroButton();
            this.toolTipBatch = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // prgAnalysis
            // 
            this.prgAnalysis.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.prgAnalysis.Location = new System.Drawing.Point(8, 296);
            this.prgAnalysis.Name = "prgAnalysis";
            this.prgAnalysis.Size = new System.Drawing.Size(424, 23);
            this.prgAnalysis.TabIndex = 0;
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.BackColor = System.Drawing.SystemColors.Window;
            this.txtStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtStatus.Location = new System.Drawing.Point(8, 48);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(520, 224);
            this.txtStatus.TabIndex = 4;
            this.txtStatus.Text = "";
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.AnimatedImage = ((System.Drawing.Image)(resources.GetObject("btClose.AnimatedImage")));
            this.btClose.BackColor = System.Drawing.SystemColors.Window;
            this.btClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
            this.btClose.InactiveImage = ((System.Drawing.Image)(resources.GetObject("btClose.InactiveImage")));
            this.btClose.Location = new System.Drawing.Point(496, 296);
            this.btClose.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("btClose.MouseDownImage")));
            this.btClose.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("btClose.MouseUpImage")));
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(36, 33);
            this.btClose.TabIndex = 65;
            this.btClose.TabStop = false;
            this.toolTipBatch.SetToolTip(this.btClose, "Stop batch");
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // logLabel
            // 
            this.logLabel.Location = new System.Drawing.Point(8, 8);
            this.logLabel.Name = "logLabel";
            this.logLabel.Size = new System.Drawing.Size(104, 16);
            this.logLabel.TabIndex = 66;
            this.logLabel.Text = "Batch design output";
            this.logLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.BackColor = System.Drawing.SystemColors.Window;
            this.groupBox1.Controls.Add(this.btSaveLog);
            this.groupBox1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.groupBox1.Location = new System.Drawing.Point(0, 280);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(552, 56);
            this.groupBox1.TabIndex = 68;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Batch progress";
            // 
            // btSaveLog
            // 
            this.btSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSaveLog.AnimatedImage = ((System.Drawing.Image)(resources.GetObject("btSaveLog.AnimatedImage")));
            this.btSaveLog.BackColor = System.Drawing.SystemColors.Window;
            this.btSaveLog.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btSaveLog.Image = ((System.Drawing.Image)(resources.GetObject("btSaveLog.Image")));
            this.btSaveLog.InactiveImage = ((System.Drawing.Image)(resources.GetObject("btSaveLog.InactiveImage")));
            this.btSaveLog.Location = new System.Drawing.Point(456, 16);
            this.btSaveLog.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("btSaveLog.MouseDownImage")));
            this.btSaveLog.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("btSaveLog.MouseUpImage")));
            this.btSaveLog.Name = "btSaveLog";
            this.btSaveLog.Size = new System.Drawing.Size(36, 33);
            this.btSaveLog.TabIndex = 70;
            this.btSaveLog.TabStop = false;
            this.toolTipBatch.SetToolTip(this.btSaveLog, "Save log as text file");
            this.btSaveLog.Click += new System.EventHandler(this.btSaveLog_Click);
            // 
            // btRunning
            // 
            this.btRunning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRunning.AnimatedImage = ((System.Drawing.Image)(resources.GetObject("btRunning.AnimatedImage")));
            this.btRunning.BackColor = System.Drawing.SystemColors.Control;
            this.btRunning.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btRunning.Image = ((System.Drawing.Image)(resources.GetObject("btRunning.Image")));
            this.btRunning.InactiveImage = ((System.Drawing.Image)(resources.GetObject("btRunning.InactiveImage")));
            this.btRunning.Location = new System.Drawing.Point(496, 8);
            this.btRunning.MouseDownImage = ((System.Drawing.Image)(resources.GetObject("btRunning.MouseDownImage")));
            this.btRunning.MouseUpImage = ((System.Drawing.Image)(resources.GetObject("btRunning.MouseUpImage")));
            this.btRunning.Name = "btRunning";
            this.btRunning.Size = new System.Drawing.Size(36, 33);
            this.btRunning.TabIndex = 69;
            this.btRunning.TabStop = false;
            // 
            // BatchDesign
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(536, 334);
            this.Controls.Add(this.btRunning);
            this.Controls.Add(this.logLabel);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.prgAnalysis);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BatchDesign";
            this.Text = "Batch Design Progress";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Runs until the list ends or the status leaves RUNNING. Each non-empty assay has its
        /// unlocked primers cleared, runs to completion and is sorted by its own order and filter.
        /// It is then saved under a name that does not overwrite an existing file. An exception is
        /// passed to SignalDesignFailed with its message and the loop moves on.
        /// </summary>
        public void RunBatch()
        {
            int n = 0;
            // Fixed en-US formatting keeps the "F" timestamps in the log the same whatever the
            // machine's culture.
            DateTimeFormatInfo dtfi = new CultureInfo("en-US",false).DateTimeFormat;

            OnWindowThread(delegate {
            txtStatus.AppendText("Batch design started " + DateTime.Now.ToString("F",dtfi) + ".\r\n\r\n");

            this.prgAnalysis.Minimum = 0;
            // The maximum is the count at the start; each pass of the loop adds one.
            this.prgAnalysis.Maximum = this.assaylist.Count;
            });

            // Count is read again on every pass because closing an assay window removes it from
            // the list. A stop is seen only between assays, so the current design always finishes.
            while (n < this.assaylist.Count && batchStatus == Status.RUNNING)
            {
                CAssay assay = (CAssay)this.assaylist[n];
                // Subscribed for this assay's turn only and removed after it, so the log shows
                // events from the assay being designed.
                assay.PrimerDesignComplete += new AssayHandler(this.OnDesignComplete);
                assay.PrimerDesignFailed += new AnalysisFailureHandler(this.OnDesignFailed);

                if (!assay.Empty())
                {
                    try
                    {

                        OnWindowThread(delegate { this.txtStatus.AppendText("\r\nDesign of '" + assay.AssayName + "' started.\r\n"); });

                        PrepareToRunBatchAssay(assay); 
                        assay.RunComplete();
                        assay.SortPrimerSetResults((Telvonix.SequenceFramework.Analysis.SortOrder)assay.SortOrder, assay.Filter);

                        // Joined with a backslash; the returned name has no extension, so ".xml"
                        // is added here and in the log line.
                        string newName = UniqueXMLName(this.BatchDirectory + "\\" + assay.AssayName);
                        assay.SaveAssayAs(newName + ".xml");

                        OnWindowThread(delegate { this.txtStatus.AppendText("Assay saved to " + newName + ".xml\r\n\r\n"); });

                        // Only a design scoring at least QLowMin gets its window closed. A lower
                        // one stays open, the log says so, and the index moves on.
                        if (assay.ActivePrimerSet.Score >= Scoring.QLowMin)
                        {
                            // Closing the window takes the assay out of assaylist, so the next one
                            // slides into index n. Under Mono no window closes while this one is
                            // modal; the assay then stays in the list and n moves past it.
                            OnWindowThread(delegate { _mainWindow.CloseAssayWindow(assay); });
                            if (this.assaylist.Contains(assay)) n++;
                        }
                        else
                        {
                            OnWindowThread(delegate { this.txtStatus.AppendText(("(Assay left open due to discard quality)\r\n\r\n")); });
                            n++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The index advances so a failing assay is not tried again; it stays in
                        // the list.
                        assay.SignalDesignFailed(ex.Message);
                        n++;
                    }
                }
                else
                {
                    OnWindowThread(delegate { this.txtStatus.AppendText("\r\nSkipped empty or unintelligible assay '" + assay.AssayName + "'.\r\n"); });
                    n++;
                }
                // Removal with a new delegate works because delegates compare equal on target and
                // method.
                assay.PrimerDesignComplete -= new AssayHandler(this.OnDesignComplete);
                assay.PrimerDesignFailed -= new AnalysisFailureHandler(this.OnDesignFailed);

                OnWindowThread(delegate {
                this.prgAnalysis.Increment(1);

                // Moving the caret to the end and scrolling keeps the newest line in view after
                // the handlers' output.
                this.txtStatus.SelectionStart = this.txtStatus.Text.Length;
                this.txtStatus.ScrollToCaret();
                });
            }
            // Setting STOPPED here, on the window thread, is what lets OnClosing allow the window
            // to close. The save dialog then opens at once.
            OnWindowThread(delegate {
            if (batchStatus == Status.STOPPING)
            {
                this.txtStatus.AppendText("==== Batch stopped " + DateTime.Now.ToString("F", dtfi) + ", all above results saved ====\r\n\r\n");
            }
            else
            {
                this.txtStatus.AppendText("Batch finished " + DateTime.Now.ToString("F", dtfi) + ".");
            }
            this.txtStatus.SelectionStart = this.txtStatus.Text.Length;
            this.txtStatus.ScrollToCaret();

            batchStatus = Status.STOPPED;
            this.btRunning.Visible = false;

            this.btClose.Enabled = false;
            this.btSaveLog.Enabled = true;
            SaveLog();
            this.Refresh();
            });
        }

        /// <summary>
        /// Runs a change to the controls on the window thread, and waits for it. The batch runs on
        /// its own thread, and under Mono a control changed from there hangs or breaks. The two
        /// handlers below pass themselves over the same way, so the log reads each design as it
        /// ends.
        /// </summary>
        private void OnWindowThread(MethodInvoker change)
        {
            if (InvokeRequired) Invoke(change); else change();
        }

        public void OnDesignFailed(CAssay assay, NorlaroExceptionArgs e)
        {
            // When called from the batch thread, it re-invokes itself on the window thread with
            // the same arguments and returns.
            if (InvokeRequired) { Invoke(new AnalysisFailureHandler(OnDesignFailed), assay, e); return; }
            this.txtStatus.AppendText("'" + assay.AssayName + "':  " + e.errorMessage + "\r\n");
        }

        /// <summary>
        /// Writes "'name' done." and, if there is a final primer set, its quality name from the
        /// rounded score. It then writes the three primer sequences and the S2A representation.
        /// </summary>
        public void OnDesignComplete(CAssay assay, EventArgs e)
        {
            if (InvokeRequired) { Invoke(new AssayHandler(OnDesignComplete), assay, e); return; }
            string s = "\r\n'" + assay.AssayName + "' done.\r\n";
            if (null != assay.Results.FinalPrimerSet)
            {
                s += "  Best primer set:\r\n";
                s += "    Quality: " + Scoring.GetQualityName((int)Math.Round(assay.Results.FinalPrimerSet.Score)) + "\r\n";

                string fwdName = "Forward";
                string revName = "Reverse";

                Tabulator biotinTab = Tabulator.NO_TAB;

                // The label goes on the forward row whenever the biotinylated primer is not the
                // reverse primer.
                if (assay.Results.FinalPrimerSet.BiotinylatedPrimer == assay.Results.FinalPrimerSet.PCRPrimers.ReversePrimer)
                {
                    revName = "Reverse (biotinylated)";
                    biotinTab = Tabulator.REV_TAB;
                }
                else
                {
                    fwdName = "Forward (biotinylated)";
                    biotinTab = Tabulator.FWD_TAB;
                }

                // The row with the longer "(biotinylated)" label gets fewer tabs. With a
                // biotinylated reverse primer, forward gets three tabs, reverse one and sequencing
                // two.
                string fwdTabs = "\t\t";
                string revTabs = "\t";
                string seqTabs = "\t";

                switch (biotinTab)
                {
                    case Tabulator.FWD_TAB:
                        fwdTabs = "\t";
                        revTabs = "\t\t\t";
                        seqTabs = "\t\t";
                        break;
                    case Tabulator.REV_TAB:
                        fwdTabs = "\t\t\t";
                        seqTabs = "\t\t";
                        break;
                    case Tabulator.NO_TAB:
                        break;
                }

                s += "    " + fwdName + " primer:" + fwdTabs + assay.Results.FinalPrimerSet.PCRPrimers.ForwardPrimer + "\r\n";
                s += "    " + revName + " primer:" + revTabs + assay.Results.FinalPrimerSet.PCRPrimers.ReversePrimer + "\r\n";
                s += "    Sequencing primer:" + seqTabs + assay.Results.FinalPrimerSet.SequencingPrimer + "\r\n";

                // SNP and methylation analysis label the S2A line "Sequence to analyze"; every
                // other type labels it "Target region".
                if ((assay.ApplicationType == AssayType.QUARERA_SNP_ANALYSIS) || (assay.ApplicationType == AssayType.QUARERA_METHYLATION_ANALYSIS))
                {
                    s += "    Sequence to analyze:\t" + assay.Results.FinalPrimerSet.SequencingPrimer.S2A.Representation + "\r\n";
                }
                else
                {
                    s += "    Target region:\t" + assay.Results.FinalPrimerSet.SequencingPrimer.S2A.Representation + "\r\n";
                }

                s += "\r\n";
            }
            this.txtStatus.AppendText(s);
        }

        /// <summary>
        /// Only sets the flag; the loop sees it before the next assay. Disabling the close button
        /// keeps the stop from being pressed twice.
        /// </summary>
        public void StopBatch()
        {
            this.btClose.Enabled = false;
            this.txtStatus.AppendText("\r\n\r\n==== ABORTING BATCH, please wait ==== \r\n\r\n");
            batchStatus = Status.STOPPING;
        }

        private void btClose_Click(object sender, System.EventArgs e)
        {
            StopBatch();
        }

        /// <summary>
        /// While running, the close is cancelled and the user is asked; OK stops the batch but the
        /// window stays open. While stopping, the close is refused. Once stopped, the main window
        /// is activated and the close goes ahead.
        /// </summary>
        protected override void OnClosing(CancelEventArgs args)
        {
            switch (batchStatus)
            {
                case Status.RUNNING:
                    args.Cancel = true;
                    if (MessageBox.Show("Closing this window will abort the current batch", "Abort Batch",buttons: MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        StopBatch();
                    }
                    return;
                case Status.STOPPING:
                    args.Cancel = true;
                    MessageBox.Show(this, "Please wait for the batch to terminate before closing this window", "Abort Batch", MessageBoxButtons.OK);
                    return;
                case Status.STOPPED:
                    _mainWindow.Activate();
                    break;
            }
            return;
        }

        /// <summary>
        /// Repeats the dialog until the log is written or the user cancels. badRegistry turns true
        /// only after a successful write, which ends the loop. A write error shows its message and
        /// the dialog opens again. Returns false on Cancel and true after a write.
        /// </summary>
        public bool SaveLog()
        {
            SaveFileDialog fileDialog = new SaveFileDialog();

            bool badRegistry = true;

            do 
            {
                badRegistry = false;
                fileDialog.FileName = "Batch Log.txt";
                fileDialog.Filter = "Assay Design log files (*.txt)|*.txt|All files (*.*)|*.*";
                fileDialog.FilterIndex = 1;
                fileDialog.RestoreDirectory = true;
                fileDialog.CheckPathExists = true;
                fileDialog.Title = "Save Batch Design Log As";

                DialogResult dr = fileDialog.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    try
                    {
                        // CreateText replaces any file of that name.
                        StreamWriter sw = File.CreateText(fileDialog.FileName);
                        sw.Write(txtStatus.Text);
                        sw.Flush();
                        sw.Close();
                        badRegistry = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else if (dr == DialogResult.Cancel)
                {
                    return false;
                }
            }  while (!badRegistry);
            return true;
        }

        private void btSaveLog_Click(object sender, System.EventArgs e)
        {
            SaveLog();
        }

        /// <summary>
        /// Returns the suggestion without ".xml". If "X.xml" and "X ver 1.xml" exist, "X ver 2" is
        /// returned; if "X.xml" is absent, "X" is returned.
        /// </summary>
        public string UniqueXMLName(string suggestion)
        {
            int n = 1;

            if (File.Exists(suggestion + ".xml"))
            {
                while (File.Exists(suggestion + " ver " + n.ToString() + ".xml"))
                {
                    n++;
                }
                return suggestion + " ver " + n.ToString();
            }
            return suggestion;
        }

        /// <summary>
        /// Each active primer whose lock is off is set to null; locked primers are left as they
        /// are.
        /// </summary>
        public static void PrepareToRunBatchAssay(CAssay assay)
        {
            if (!assay.ActiveFwdPrimerLocked)
            {
                assay.SetActiveFwdPCRPrimer(null);
            }
            if (!assay.ActiveRevPrimerLocked)
            {
                assay.SetActiveRevPCRPrimer(null);
            }
            if (!assay.ActiveSeqPrimerLocked)
            {
                assay.SetActiveSequencingPrimer(null);
            }
        }
    }
}
