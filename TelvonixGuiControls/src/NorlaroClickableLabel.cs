/*
 * Makes a Label act as a push button by showing the pushed picture while the mouse is down and the
 * active picture after release.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Telvonix.Gui.Controls
{
    /// <summary>
    /// Summary description for NorlaroClickableLabel.
    /// </summary>
    public class NorlaroClickableLabel : Label
    {
        private System.Drawing.Image activeImage = null;
		private System.Drawing.Image pushedImage = null;

        public NorlaroClickableLabel()
		{
			this.Cursor = Cursors.Hand;
		}

        public System.Drawing.Image ActiveImage
        {
            get { return activeImage;}
            // Neither setter changes the displayed image, so no image appears until the first
            // mouse down or up.
            set{ activeImage = value;}
        }


        public System.Drawing.Image PushedImage
		{
			get{ return pushedImage; }
			set{ pushedImage = value; }
		}

		
		protected override void OnMouseDown(MouseEventArgs args)
		{
			this.Focus();
			this.Image = pushedImage;

			base.OnMouseDown (args);
		}

		protected override void OnMouseUp(MouseEventArgs args)
		{
			this.Image = activeImage;
			base.OnMouseUp (args);
		}
    }
}
