/*
 * Event data whose only state is a settable Handled flag, which starts false until set.
 */
using System;

namespace Telvonix.Gui.Controls
{
    public class FeedBackEventArgs : EventArgs 
    {
        private bool handled;

        public FeedBackEventArgs() 
        {
        }

        public bool Handled 
        {
            get { return handled; }
            set { handled = value; }
        }
    }
}
