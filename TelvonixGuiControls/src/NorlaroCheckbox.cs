/*
 * Makes a PictureBox act as a checkbox by showing the checked or unchecked picture to match the
 * Checked flag. Mouse down only takes focus; Checked changes only through its setter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Telvonix.Gui.Controls
{
    public class NorlaroCheckbox : PictureBox
    {
        private System.Drawing.Image checkedImage = null;
        private System.Drawing.Image unCheckedImage = null;

        private bool bChecked = false;
        
        public NorlaroCheckbox()
        {
            this.Cursor = Cursors.Hand;
        }

        public bool Checked
        {
            get { return bChecked; }
            set 
            {
                // Setting Checked, even to its current value, swaps the shown picture.
                bChecked = value;
                setPicture();
            }
        }

        public System.Drawing.Image CheckedImage
        {
            get { return checkedImage; }
            // Setting this does not refresh the display until Checked is next set.
            set { checkedImage = value; }
        }

        public System.Drawing.Image UnCheckedImage
        {
            get { return unCheckedImage; }
            set
            {
                unCheckedImage = value;
                // The unchecked picture is shown at once, whatever the current Checked value.
                this.Image = value;
            }
        }

        protected override void OnMouseDown(MouseEventArgs args)
        {
            this.Focus();
          
            base.OnMouseDown(args);
        }

        private void setPicture()
        {
            if (bChecked) this.Image = CheckedImage;
            else this.Image = unCheckedImage;
        }
    
    }

}
