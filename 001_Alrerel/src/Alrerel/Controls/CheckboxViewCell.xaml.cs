/*
 * Defines a Xamarin.Forms ViewCell whose content comes from its paired XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckboxViewCell : ViewCell
    {
        public CheckboxViewCell()
        {
            // Builds the XAML-defined view, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
