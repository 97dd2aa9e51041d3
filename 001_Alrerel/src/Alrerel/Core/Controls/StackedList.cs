/*
 * Exposes the list's Orientation under a separate property name.
 */
using Alrerel.UI.Controls;
using Xamarin.Forms;

namespace Alrerel.Core.Controls
{
    public class StackedList : SimpleList
    {
        public StackOrientation ListOrientation
        {
            get => Orientation;
            set => Orientation = value;
        }
    }
}
