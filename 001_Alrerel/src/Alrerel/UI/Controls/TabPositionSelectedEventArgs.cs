/*
 * Event data for a selected tab; Position reads NewValue.
 */
using System;

namespace Alrerel.UI.Controls
{
    public class TabPositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }

        public int Position => NewValue;
    }
}
