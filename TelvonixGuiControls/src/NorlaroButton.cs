/*
 * Turns a PictureBox into an image button that shows one picture while the mouse is down and
 * another after release. A separate picture replaces the normal one while disabled, and an
 * animated picture can be played on demand. AnimateImage registers the animated image with
 * ImageAnimator and sets the animate flag. Each frame change invalidates the control, and OnPaint
 * then draws the current frame itself instead of the normal image. stopAnimation clears the flag,
 * so painting falls back to the base PictureBox image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonix.Gui.Controls
{
    /// <summary>
    /// Summary description for NorlaroButton.
    /// </summary>
    public class NorlaroButton: PictureBox
    {
        private System.Drawing.Image mouseDownImage = null;
		private System.Drawing.Image mouseUpImage = null;
        private System.Drawing.Image animatedImage = null;
        private System.Drawing.Image inactiveImage = null;
		private bool currentlyAnimating = false;
		private bool animate = false;

        public NorlaroButton()
        {
            // User painting with double buffering keeps the repeated full repaints during
            // animation from flickering.
            this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
			
            this.Cursor = Cursors.Hand;
        }

		public System.Drawing.Image MouseUpImage
		{
			get{ return mouseUpImage;}
			set
			{
				// The mouse-up image is also shown at once, so it serves as the resting picture.
				mouseUpImage = value;
				this.Image = value;
			}
		}

		public System.Drawing.Image MouseDownImage
		{
			get{ return mouseDownImage;}
			set{ mouseDownImage = value; }
		}


        public System.Drawing.Image InactiveImage
        {
            get { return inactiveImage; }
            set{ inactiveImage = value; }
        }

		public System.Drawing.Image AnimatedImage
		{
			get{ return animatedImage; }
			set{ animatedImage = value; }
		}

		protected override void OnMouseDown(MouseEventArgs args)
		{
				this.Focus();
				// If no mouse-down image was set, this clears the picture while the button is
				// held.
				this.Image = mouseDownImage;

			base.OnMouseDown (args);
		}

		protected override void OnMouseUp(MouseEventArgs args)
		{
				this.Image = mouseUpImage;
			base.OnMouseUp (args);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);

            try
            {
                // The inactive image is used only when one exists; a disabled button without one
                // falls to the else branch and keeps the mouse-up image and hand cursor.
                if (!this.Enabled && inactiveImage != null)
                {
                    this.Image = inactiveImage;
                    this.Cursor = System.Windows.Forms.Cursors.Arrow;
                }
                else
                {
                    this.Image = mouseUpImage;
                    this.Cursor = System.Windows.Forms.Cursors.Hand;
                }
            }
            catch
            { }
		}

        public void AnimateImage()
        {
            animate = true;

            // The currentlyAnimating guard keeps repeated calls from registering OnFrameChanged
            // with ImageAnimator more than once; it is never reset, so the registration outlives
            // stopAnimation.
            if (!currentlyAnimating && animatedImage != null)
            {
                System.Drawing.ImageAnimator.Animate(animatedImage, new EventHandler(OnFrameChanged));
                currentlyAnimating = true;
            }
        }

        public void stopAnimation()
        {
            // Clearing the flag makes the next paint use base painting with the mouse-up image.
            animate = false;
            this.Invalidate();
            this.Image = mouseUpImage;
        }

        private void OnFrameChanged(object o, EventArgs e)
        {
            // Each frame change only requests a repaint; the frame itself is advanced in OnPaint.
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // While animating, the frame is drawn at the top-left at its own size, so the
                // PictureBox Image and SizeMode are not applied; any exception while painting is
                // swallowed and that paint is left undone.
                if (animate)
                {
                    System.Drawing.ImageAnimator.UpdateFrames();
                    e.Graphics.DrawImage(animatedImage, new Point(0, 0));
                }
                else
                {
                    base.OnPaint(e);
                }
            }
            catch
            { }
        }


	}

}
