/*
 * A Xamarin.Forms cell that sets its bound NotificationPlaceHolder's IsValid from whether the
 * entered text is non-empty, unless the placeholder is optional.
 */
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public partial class LongTextViewCell : ViewCell
    {
        public LongTextViewCell()
        {
            InitializeComponent();
        }

        public void LongTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null || e.NewTextValue == null)
            {
                return;
            }
            // Optional placeholders keep whatever IsValid they already had.
            if (((Models.NotificationPlaceHolder)BindingContext).Optional)
            {
                return;
            }
            ((Models.NotificationPlaceHolder)BindingContext).IsValid = (e.NewTextValue.Length > 0);
        }
    }
}
