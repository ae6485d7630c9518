using System.Collections;
using System.Windows.Forms;

namespace Telvonix.Gui.Controls {
	/// <summary>
	/// RichTextBox-derived class that handles displaying line numbers in a text area.
	/// </summary>
    public class LineNumberDisplay : RichTextBox
    {
        #region Data Members
        private ArrayList lineNumbers;
        #endregion

        #region Constructors
        public LineNumberDisplay()
        {
            lineNumbers = new ArrayList();
        }
        #endregion

        #region Interface
        /// <summary>
        /// Data member accessor property. On Set will wipe out textual content of
        /// the RichTextBox and insert the new line numbers.
        /// </summary>
        public ArrayList LineNumbers
        {
            get { return lineNumbers; }
            // Setting the list rebuilds the whole text, one line per entry.
            set 
            {
                lineNumbers = value;
                Text = "";
                foreach (int i in lineNumbers)
                {
                    // Negative entries show as a dash, for example 1, -1, 2 gives lines "1", " - "
                    // and "2".
                    if (i >= 0)
                    {
                        Text = Text + i + "\n";
                    }
                    else
                    {
                        Text = Text + " - \n";
                    }
                }
            }
        }
        #endregion
    }
}
