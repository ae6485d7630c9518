/*
 * Draws a whole template, scaled to the control's width, as an overview map. It shows shaded bands
 * for the PCR regions, the amplicon and the sequencing read, labels for polymorphisms, a dashed
 * baseline, the target and region bars, arrows for the forward, reverse and sequencing primers
 * with their misprimings, and a red box marking the visible window. Each property setter stores
 * its value and calls Refresh, so OnPaint rebuilds the whole picture from the fields every time.
 * Setting Template sets sequenceLength, which scales all positions; while it is not positive only
 * white is drawn. A mouse release maps the click back to a nucleotide index and raises
 * ChangeOverviewCenter with it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Analysis;

namespace Telvonix.Gui.Controls {
    /// <summary>
    /// Receives the nucleotide index that OnMouseUp computes from the click's x coordinate.
    /// </summary>
    public delegate void CenterSequenceHandler(int center);
    
    public class SequenceOverview: System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised only on mouse release, and only when at least one handler is attached.
        /// </summary>
        public event Telvonix.Gui.Controls.CenterSequenceHandler ChangeOverviewCenter;
        private System.ComponentModel.Container components = null;
        private Telvonix.SequenceFramework.Analysis.Region forwardPCRRegion;
        private Telvonix.SequenceFramework.Analysis.Region reversePCRRegion;
        private Telvonix.SequenceFramework.Sequence.PCRPrimer forwardPCRPrimer;
        private Telvonix.SequenceFramework.Sequence.PCRPrimer reversePCRPrimer;
        private Telvonix.SequenceFramework.Sequence.SequencingPrimer sequencingPrimer;
        private Telvonix.SequenceFramework.Sequence.Template template;
        /// <summary>
        /// Holds the character count of Template.ToString(), set by the Template setter. Painting
        /// divides the usable width by it, and zero stops all drawing.
        /// </summary>
        private int sequenceLength = 0; //Set by the user
        private int targetStart = 0; //Set by the user
        private int targetLength = 0; //Set by the user
        /// <summary>
        /// Left and right margin in pixels, so the usable width is Width minus 10. For example, a
        /// 240 px control leaves 230 px for the sequence.
        /// </summary>
        private const float sequenceInset = 5; //px
        private ArrayList polymorphismsPosition = new ArrayList();
        private ArrayList forwardMisprimingSites = new ArrayList();
        private ArrayList reverseMisprimingSites = new ArrayList();
        private ArrayList sequencingMisprimingSites = new ArrayList();
        /// <summary>
        /// Together with firstVisibleCharacter, gives the extent in nucleotides of the red window
        /// rectangle drawn last in OnPaint.
        /// </summary>
        private int numVisibleCharacters = 0;
        private int firstVisibleCharacter = 0;

        public SequenceOverview()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
        }
        
        /// <summary>
        /// Left empty so the control is never erased separately. OnPaint clears its own bitmap to
        /// white and copies the whole image in one call.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs args) { }
        
        /// <summary>
        /// Every x position scales with Width, so a resize forces a full repaint.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize (e);
            this.Refresh();
        }
       
        /// <summary>
        /// Draws in layers onto an off-screen bitmap: background bands first, then labels,
        /// baseline, bars, primer arrows and finally the window box. Later layers paint over
        /// earlier ones. Any exception leaves the control plain white.
        /// </summary>
        protected override void OnPaint(PaintEventArgs args) {
            //Try to set font size to 8
            try { if (this.Font.Size != 8.0F) this.Font = new Font(this.Font.FontFamily, 8.0F); }
            catch {}
            Bitmap       bmp       = null;
            try {
                // The bitmap matches the control size and is disposed in the finally block on
                // every path, including the early return.
                bmp = new Bitmap(base.Width,base.Height);
                Graphics     g         = Graphics.FromImage(bmp);
                Pen          p         = new Pen(Color.Black,2);
                Pen          p5        = new Pen(Color.LightGray,2);
                Pen          pa        = new Pen(Color.LightGray,3);
                Pen          pb        = new Pen(Color.Black,3);
                Pen          p2        = new Pen(Color.Black,1);
                Pen          op1       = new Pen(Color.LightGray,1);
                Pen          p4        = new Pen(Color.LightGray);
                Pen          p6        = new Pen(Color.Red);
                Pen          p1        = new Pen(Color.Blue);
                Pen          pc        = new Pen(Color.LightGray);
                Pen          pr        = new Pen(Color.FromArgb(50,255,0,0), 2);
                Brush        brush     = Brushes.DarkGray;
                Pen          misprimingSitesPen = new Pen(brush);
                // Vertical midline, which all tracks are placed around. For example, height 88
                // gives yc = 44.
                float        yc        = (float)Math.Round(Math.Floor((float)this.Height/2));
                float        space     = 7;
                float        misprimingSitesVSpan = 12;
                float        pcrPrimerVSpan = 30;
                // Top of the polymorphism labels, 30 px above the midline; with yc = 44 it is 14.
                float        labelTop      = yc-pcrPrimerVSpan;
                // Pixels per nucleotide. For example, (240 - 10) / 460 = 0.5. When sequenceLength
                // is zero this float division gives infinity rather than throwing, and the check
                // below returns before the value is used.
                float        wNucleotide = ((float)this.Width-(2*SequenceOverview.sequenceInset))/(float)sequenceLength;
            
                g.Clear(Color.White);
                
                // Clears the real surface instead of copying the bitmap when there is no sequence
                // to scale.
                if (sequenceLength<=0) {
                    args.Graphics.Clear(Color.White);
                    return;
                }
                // The lightest band spans from the forward region start toward the reverse region
                // end. It is drawn only when both regions exist and are non-empty.
                if ((forwardPCRRegion!=null) && (reversePCRRegion!=null) && (forwardPCRRegion.Length>0) && (reversePCRRegion.Length>0)) {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(249,248,243)),
                        SequenceOverview.sequenceInset+wNucleotide*forwardPCRRegion.Start,
                        0f,
                        SequenceOverview.sequenceInset+wNucleotide*(reversePCRRegion.Start+reversePCRRegion.Length-forwardPCRRegion.Start-1),
                        (float)this.Height
                    );
                }
                // A darker band covering the amplicon, from the forward primer's priming position
                // through the end of the reverse primer.
                if ((forwardPCRPrimer!=null) && (reversePCRPrimer!=null)) {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(240,238,225)),
                        SequenceOverview.sequenceInset+wNucleotide*(forwardPCRPrimer.GlobalPrimingPosition),
                        0f,
                        SequenceOverview.sequenceInset+wNucleotide*((reversePCRPrimer.GlobalPrimingPosition-forwardPCRPrimer.GlobalPrimingPosition)+reversePCRPrimer.Length),
                        (float)this.Height
                    );
                }
                // The darkest band marks the sequencing read. For a reverse sequencing primer it
                // covers S2A.Length nucleotides ending just before the priming position. For a
                // forward one it starts after the primer's last base.
                if ((forwardPCRPrimer!=null) && (sequencingPrimer!=null) && (sequencingPrimer.Reverse)) {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(233,231,213)),
                        SequenceOverview.sequenceInset+wNucleotide*(sequencingPrimer.GlobalPrimingPosition-sequencingPrimer.S2A.Length-1),
                        0f,
                        SequenceOverview.sequenceInset+wNucleotide*(sequencingPrimer.S2A.Length),
                        (float)this.Height
                    );
                } else if ((reversePCRPrimer!=null) && (sequencingPrimer!=null) && (sequencingPrimer.Reverse==false)) {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(233,231,213)),
                        SequenceOverview.sequenceInset+wNucleotide*(sequencingPrimer.GlobalPrimingPosition+sequencingPrimer.Length),
                        0f,
                        SequenceOverview.sequenceInset+wNucleotide*(sequencingPrimer.S2A.Length-1),
                        (float)this.Height
                    );
                
                }
                // Labels each Polymorphism subsequence at its position; other subsequence types
                // are skipped.
                if ((template!=null) && (template.Subsequences!=null)) {
                    foreach (Subsequence p3 in template.Subsequences) {
                        // Writes each subsequence's position, type name and control height to
                        // debug output.
                        Debug.WriteLine(p3.Position + ", " + p3.GetType().Name+" ("+base.Height+")");
                        float   x = (SequenceOverview.sequenceInset+(float)p3.Position*wNucleotide);
                        if (p3 is Polymorphism) {
                            string melting="";
                            // A SNP shows its IUPAC code, and InDel, Repeat and Unknown show fixed
                            // symbols. Any other type gets an empty string, so only the dotted
                            // tick is drawn.
                            switch(p3.Type) {
                                case SubsequenceType.SNP:
                                    melting = ((SNP)p3).ToIUPAC();
                                    break;
                                case SubsequenceType.InDel:
                                    melting = "[]";
                                    break;
                                case SubsequenceType.Repeat:
                                    melting = "()";
                                    break;
                                case SubsequenceType.Unknown:
                                    melting = "?";
                                    break;
                            }

                            SizeF  ss    = g.MeasureString(melting,this.Font);
                            // Dotted tick from below the label down to 2 px above the midline.
                            // Each stroke is half a pixel long and the strokes are 2 px apart.
                            for (int i=(int)(labelTop+ss.Height);i<(yc-2);i+=2)
                                g.DrawLine(misprimingSitesPen,x,i,x,i+0.5f);
                            
                            // Shifts x left by half the text width so the label is centred on the
                            // polymorphism.
                            x -= ss.Width/2;
                            g.DrawString(melting,this.Font,brush,x,labelTop);
                        }
                    }
                }
        
                // Dashed double baseline, one row just above and one just below yc, with a stroke
                // every 2 px across the usable width.
                for (int i=(int)sequenceInset;i<(this.Width-sequenceInset);i+=2) {
                    g.DrawLine(pc,i,yc-1,i,yc-0.5f);
                    g.DrawLine(pc,i,yc+1,i,yc+1.5f);
                }

                // Blue bars are drawn for a region only when the other region is missing. With
                // both present, the shaded band above represents them.
                if ((forwardPCRRegion!=null) && (reversePCRRegion==null)) {
                    g.DrawLine(p1,SequenceOverview.sequenceInset+wNucleotide*forwardPCRRegion.Start,yc-1,SequenceOverview.sequenceInset+wNucleotide*(forwardPCRRegion.Start+forwardPCRRegion.Length),yc-1);
                    g.DrawLine(p1,SequenceOverview.sequenceInset+wNucleotide*forwardPCRRegion.Start,yc+1,SequenceOverview.sequenceInset+wNucleotide*(forwardPCRRegion.Start+forwardPCRRegion.Length),yc+1);
                }
                if ((reversePCRRegion!=null) && (forwardPCRRegion == null)) {
                    g.DrawLine(p1,SequenceOverview.sequenceInset+wNucleotide*reversePCRRegion.Start,yc-1,SequenceOverview.sequenceInset+wNucleotide*(reversePCRRegion.Start+reversePCRRegion.Length),yc-1);
                    g.DrawLine(p1,SequenceOverview.sequenceInset+wNucleotide*reversePCRRegion.Start,yc+1,SequenceOverview.sequenceInset+wNucleotide*(reversePCRRegion.Start+reversePCRRegion.Length),yc+1);
                }

                // Red bars over the target span. For example, start 100, length 20 at 0.5 px per
                // base run from x 55 to 65.
                if (this.TargetLength>0) {
                    g.DrawLine(p6,SequenceOverview.sequenceInset+wNucleotide*TargetStart,yc-1,SequenceOverview.sequenceInset+wNucleotide*(TargetStart+TargetLength),yc-1);
                    g.DrawLine(p6,SequenceOverview.sequenceInset+wNucleotide*TargetStart,yc+1,SequenceOverview.sequenceInset+wNucleotide*(TargetStart+TargetLength),yc+1);
                }
            
                // The forward primer sits 12 px above the midline. Its misprimings are drawn first
                // in grey so the black primer arrow lands on top.
                if ((this.ForwardPCRPrimer!=null)&&(this.ForwardPCRPrimer.Length>0)) {
                    float   y = yc-misprimingSitesVSpan;
                    float   x,x0;
                    if ((this.ForwardPCRPrimer.AllMisprimingSites != null) && (this.ForwardPCRPrimer.AllMisprimingSites.Count>0)) {
                        for (int i=0;i<this.ForwardPCRPrimer.AllMisprimingSites.Count;i++) {
                            PrimingSite ps = (PrimingSite)this.ForwardPCRPrimer.AllMisprimingSites[i];
                            
                            // Only sites that pass the template's allele-specificity profile are
                            // shown. Each is placed by its allele-specific position, with the
                            // arrow tip at the site's right end. A null Template here throws, and
                            // the catch block then leaves the control white.
                            if (ps.ValidAlleleSpecificity(this.Template.AlleleSpecificityProfile)) {
                                x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.Template.AlleleSpecificPosition(ps.RightPrimingPosition)*wNucleotide);
                                x0 = x-misprimingSitesVSpan;
                                g.DrawLine(p5,x0-1,y,x,y);
                                g.DrawLine(op1,x,y,x-1,y);
                                g.DrawLine(op1,x-2,y-2,x-4,y-2);
                                g.DrawLine(op1,x-3,y-3,x-5,y-3);
                                g.DrawLine(op1,x-4,y-4,x-5,y-4);
                            }
                        }
                    }

                    // The arrow tip is at the primer's 3' end (priming position plus length), with
                    // a 12 px shaft to its left and a hook drawn up and to the left.
                    x = (float)Math.Round(SequenceOverview.sequenceInset+(float)(this.ForwardPCRPrimer.GlobalPrimingPosition+this.ForwardPCRPrimer.Length)*wNucleotide);
                    x0 = x-misprimingSitesVSpan;
                    g.DrawLine(p,x0-1,y,x,y);
                    g.DrawLine(p2,x,y,x-1,y);
                    g.DrawLine(p2,x-2,y-2,x-4,y-2);
                    g.DrawLine(p2,x-3,y-3,x-5,y-3);
                    g.DrawLine(p2,x-4,y-4,x-5,y-4);

                    // A small circle at the shaft's left end marks that a reverse sequencing
                    // primer is also set.
                    if ((sequencingPrimer!=null)&&(sequencingPrimer.Reverse)&&(sequencingPrimer.Length>0)) {
                        g.DrawEllipse(p2,x0-3,y-2,4,4);
                    }
                }
        
                // The reverse primer sits 15 px below the midline, 12 plus 3. Its arrow points
                // left, with the tip at the priming position and the shaft running right.
                if ((this.ReversePCRPrimer!=null)&&(this.ReversePCRPrimer.Length>0)) {
                    float   y = yc+misprimingSitesVSpan;
                    y+=3;
                    float   x,x0;
                    if ((this.ReversePCRPrimer.AllMisprimingSites != null) && (this.ReversePCRPrimer.AllMisprimingSites.Count>0)) {
                        for (int i=0;i<this.ReversePCRPrimer.AllMisprimingSites.Count;i++) {
                            PrimingSite ps = (PrimingSite) this.ReversePCRPrimer.AllMisprimingSites[i];
                            // Each reverse misprime is placed at the allele-specific position of
                            // the site's left priming position. This loop applies no
                            // allele-specificity check.
                            x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.Template.AlleleSpecificPosition(ps.LeftPrimingPosition)*wNucleotide);
                            x0 = x+misprimingSitesVSpan;
                            g.DrawLine(p5,x+1,y-1,x0,y-1);
                            g.DrawLine(op1,x,y-2,x+3,y-2);
                            g.DrawLine(op1,x+2,y,x+4,y);
                            g.DrawLine(op1,x+3,y+1,x+5,y+1);
                            g.DrawLine(op1,x+4,y+2,x+5,y+2);
                        }
                    }
                    x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.ReversePCRPrimer.GlobalPrimingPosition*wNucleotide);
                    x0 = x+misprimingSitesVSpan;
                    // A circle at the shaft's right end marks a forward sequencing primer. It is
                    // drawn before the shaft, so the shaft overlaps it.
                    if ((sequencingPrimer!=null)&&(sequencingPrimer.Length>0)&&(sequencingPrimer.Reverse==false)) {
                        g.DrawEllipse(p2,x0,y-2,4,4);
                    }
                    g.DrawLine(p,x+1,y-1,x0,y-1);
                    g.DrawLine(p2,x,y-2,x+3,y-2);
                    g.DrawLine(p2,x+2,y,x+4,y);
                    g.DrawLine(p2,x+3,y+1,x+5,y+1);
                    g.DrawLine(p2,x+4,y+2,x+5,y+2);
                }
                
                {
                    float   y;
                    float   x,x0;
                    // Sequencing-primer misprimings are shown only when both PCR primers exist. A
                    // site must also lie strictly between the forward priming position and the
                    // reverse priming position, which uses both primers.
                    bool bothPCRPrimers = ((this.ForwardPCRPrimer!=null)&&(this.ReversePCRPrimer!=null));
                    if ((this.SequencingPrimer!=null)&&(this.SequencingPrimer.Length>0)) {
                        y = yc;
                        // A reverse sequencing primer sits 7 px below the midline and points left
                        // from its priming position. A forward one sits 7 px above and points
                        // right, ending at its 3' end.
                        if (this.SequencingPrimer.Reverse == true) {
                            y+=space;
                            if ((this.SequencingPrimer.AllMisprimingSites != null) && (this.SequencingPrimer.AllMisprimingSites.Count>0)) {
                                if (bothPCRPrimers) {
                                    for (int i=0;i<this.SequencingPrimer.AllMisprimingSites.Count;i++) {
                                        PrimingSite ps = (PrimingSite) this.SequencingPrimer.AllMisprimingSites[i];
                                        // Grey thicker arrows for misprimings within the amplicon
                                        // are drawn before the black primer arrow so the primer
                                        // stays visible.
                                        if ((ps.ValidAlleleSpecificity(this.Template.AlleleSpecificityProfile))&&
                                            (this.ForwardPCRPrimer.GlobalPrimingPosition < ps.LeftPosition) &&
                                            (this.ReversePCRPrimer.GlobalPrimingPosition > ps.RightPosition)) {
                                            x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.Template.AlleleSpecificPosition(ps.PrimingPosition)*wNucleotide);
                                            x0 = x+misprimingSitesVSpan;
                            
                                            g.DrawLine(pa,x+1,y,x0,y);
                                            g.DrawLine(op1,x,y,x+1,y);
                                            g.DrawLine(op1,x+2,y+2,x+2,y-2);
                                        }
                                    }
                                }
                            }
    
                            // Black 3 px arrow for the reverse sequencing primer, with its tip at
                            // the priming position and the shaft running 12 px right.
                            x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.SequencingPrimer.GlobalPrimingPosition*wNucleotide);
                            x0 = x+misprimingSitesVSpan;
                            g.DrawLine(pb,x+1,y,x0,y);
                            g.DrawLine(p2,x,y,x+1,y);
                            g.DrawLine(p2,x+2,y+2,x+2,y-2);
                        } else {
                            y-=space;
                            if ((this.SequencingPrimer.AllMisprimingSites != null) && (this.SequencingPrimer.AllMisprimingSites.Count>0)) {
                                if (bothPCRPrimers) {
                                    for (int i=0;i<this.SequencingPrimer.AllMisprimingSites.Count;i++) {
                                        PrimingSite ps = (PrimingSite) this.SequencingPrimer.AllMisprimingSites[i];
                                        if ((ps.ValidAlleleSpecificity(this.Template.AlleleSpecificityProfile))&&
                                            (this.ForwardPCRPrimer.GlobalPrimingPosition < ps.LeftPosition) &&
                                            (this.ReversePCRPrimer.GlobalPrimingPosition > ps.RightPosition)) {
                                            x = (float)Math.Round(SequenceOverview.sequenceInset+(float)this.Template.AlleleSpecificPosition(ps.PrimingPosition)*wNucleotide);
                                            x0 = x-misprimingSitesVSpan;
    
                                            g.DrawLine(p5,x0,y,x,y);
                                            g.DrawLine(op1,x,y,x-1,y);
                                            g.DrawLine(op1,x-2,y-2,x-2,y+2);
                                        }
                                    }
                                }
                            }
    
                            // For the forward sequencing primer the tip is at the priming position
                            // plus length, with the shaft running 12 px left.
                            x = (float)Math.Round(SequenceOverview.sequenceInset+(float)(this.SequencingPrimer.GlobalPrimingPosition+this.SequencingPrimer.Length)*wNucleotide);
                            x0 = x-misprimingSitesVSpan;
                            g.DrawLine(pb,x0,y,x,y);
                            g.DrawLine(p2,x,y,x-1,y);
                            g.DrawLine(p2,x-2,y-2,x-2,y+2);
                        }
                    }
                }
            
                // Semi-transparent red box, 40 px tall and centred on yc, for the visible window.
                // For example, firstVisibleCharacter 100 and 60 visible characters at 0.5 px per
                // base give x = 55 and width 32.
                g.DrawRectangle(pr,firstVisibleCharacter*wNucleotide+SequenceOverview.sequenceInset,yc-20,numVisibleCharacters*wNucleotide+2,40);
                    
                // The bitmap's Graphics is released before the finished image is copied to the
                // screen.
                g.Dispose();
                args.Graphics.DrawImage(bmp,new PointF(0,0));
            }
            catch(Exception e) {
                Debug.WriteLine(e);
                args.Graphics.Clear(Color.White);
            }
            finally {
                if (bmp != null) bmp.Dispose();
            }
        }
        
        /// <summary>
        /// Inverts the paint scaling to turn a click into an index. For example, x = 120 at 0.5 px
        /// per base gives (120 - 5) / 0.5 = 230. Clicks inside the left margin give negative
        /// results, which are passed on unclamped. With no sequence, 0 is reported.
        /// </summary>
        protected override void OnMouseUp (MouseEventArgs args)
        {
            if (ChangeOverviewCenter != null) {
                int   position  = 0;
                if (sequenceLength!=0) {
                    float wNucleotide = ((float)this.Width-(2*SequenceOverview.sequenceInset))/(float)sequenceLength;
                    position = (int)((args.X-SequenceOverview.sequenceInset)/wNucleotide);
                }
                ChangeOverviewCenter(position);
            }
        }
        
        /// <summary>
        /// Setting the template also recomputes sequenceLength from its string form, and sets it to
        /// 0 for null, before repainting.
        /// </summary>
        public Telvonix.SequenceFramework.Sequence.Template Template {
            get {
                return this.template;
            }
            set {
                this.template = value;
                if (template != null) {
                    this.sequenceLength = template.ToString().Length;
                } else {
                    sequenceLength = 0;
                }
                this.Refresh();
            }
        }
        /// <summary>
        /// Like every setter below, this one repaints at once. Setting several properties in a row
        /// therefore redraws the control once per property.
        /// </summary>
        public Telvonix.SequenceFramework.Analysis.Region ForwardPCRRegion {
            get {
                return this.forwardPCRRegion;
            }
            set {
                this.forwardPCRRegion = value;
                this.Refresh();
            }
        }
        public Telvonix.SequenceFramework.Analysis.Region ReversePCRRegion {
            get {
                return this.reversePCRRegion;
            }
            set {
                this.reversePCRRegion = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// Start nucleotide of the red target bars; used only while TargetLength is greater than
        /// zero.
        /// </summary>
        public int TargetStart {
            get {
                return this.targetStart;
            }
            set {
                this.targetStart = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// The target bars are drawn only when this is positive.
        /// </summary>
        public int TargetLength {
            get {
                return this.targetLength;
            }
            set {
                this.targetLength = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// The forward primer's 3' end sets where its arrow sits. It also shows whether a reverse
        /// sequencing read gets its band and circle.
        /// </summary>
        public Telvonix.SequenceFramework.Sequence.PCRPrimer ForwardPCRPrimer {
            get {
                return this.forwardPCRPrimer;
            }
            set {
                this.forwardPCRPrimer = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// The reverse primer's priming position sets where its arrow sits. It also decides whether
        /// a forward sequencing read gets its band and circle.
        /// </summary>
        public Telvonix.SequenceFramework.Sequence.PCRPrimer ReversePCRPrimer {
            get {
                return this.reversePCRPrimer;
            }
            set {
                this.reversePCRPrimer = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// Its Reverse flag chooses the track above or below the midline and the arrow's direction.
        /// </summary>
        public Telvonix.SequenceFramework.Sequence.SequencingPrimer SequencingPrimer {
            get {
                return this.sequencingPrimer;
            }
            set {
                this.sequencingPrimer = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// Width of the red window box, in nucleotides.
        /// </summary>
        public int NumVisibleCharacters {
            get {
                return this.numVisibleCharacters;
            }
            set {
                this.numVisibleCharacters = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// Left edge of the red window box, in nucleotides from the sequence start.
        /// </summary>
        public int FirstVisibleCharacter {
            get {
                return this.firstVisibleCharacter;
            }
            set {
                this.firstVisibleCharacter = value;
                this.Refresh();
            }
        }
        
        /// <summary>
        /// The components container is disposed only on explicit disposal, not during finalization.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Sets the default size of 240 by 88 pixels, which gives a midline at y 44.
        /// </summary>
        private void InitializeComponent() {
            this.Name = "SequenceOverview";
            this.Size = new System.Drawing.Size(240, 88);
        }
    }
}
