/*
 * Event data carrying one integer height, fixed by the constructor and read-only through Height.
 */
using System;

namespace Telvonix.Gui.Controls
{
    public class ControlHeightEventArgs : EventArgs
    {
        private int height;

        public ControlHeightEventArgs(int h)
        {
            height = h;
        }

        public int Height
        {
            get { return height; }
        }
    }
}
