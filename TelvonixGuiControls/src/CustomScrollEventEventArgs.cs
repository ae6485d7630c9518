/*
 * Event data carrying one integer scroll value, set once by the constructor and readable, with no
 * setter, through ScrollValue.
 */
using System;

namespace Telvonix.Gui.Controls
{
    public class CustomScrollEventEventArgs : EventArgs
    {
        private int scrollVal;

        public CustomScrollEventEventArgs(int scrollValue) 
        {
            scrollVal = scrollValue;
        }

        public int ScrollValue {
        get { return scrollVal; }
        }
    }
}
