/*
 * A ListView with two plain flags, both true by default.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomListView : ListView
    {
        public bool RowsSelectable { get; set; } = true;

        public bool Scrollable { get; set; } = true;
    }
}
