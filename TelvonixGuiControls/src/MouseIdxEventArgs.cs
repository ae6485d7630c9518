/*
 * Mouse event data that copies button, clicks, position and wheel delta from an existing
 * MouseEventArgs and adds a read-only integer index.
 */
using System;

namespace Telvonix.Gui.Controls
{
    public class MouseIdxEventArgs : System.Windows.Forms.MouseEventArgs
    {
        private int index;
        public MouseIdxEventArgs(System.Windows.Forms.MouseEventArgs e, int idx)
            :base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            this.index = idx;
        }

        public int Index { get { return index; } }
    }
}
