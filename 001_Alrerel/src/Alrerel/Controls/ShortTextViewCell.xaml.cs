/*
 * Validates the text typed into a list cell against the placeholder it is bound to, so that a
 * required placeholder counts as valid only while its text is non-empty.
 */
using Alrerel.Models;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortTextViewCell : ViewCell
    {
        public ShortTextViewCell()
        {
            this.InitializeComponent();
        }

        public void ShortTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null || e.NewTextValue == null)
            {
                return;
            }

            var placeholder = (NotificationPlaceHolder)BindingContext;

            // Optional placeholders return here with their IsValid value left as it was.
            if (placeholder.Optional)
            {
                return;
            }

            // For example, an empty string sets IsValid false and "a" sets it true.
            placeholder.IsValid = e.NewTextValue.Length > 0;
        }
    }
}
