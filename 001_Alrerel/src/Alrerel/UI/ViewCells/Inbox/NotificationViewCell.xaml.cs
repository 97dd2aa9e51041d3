/*
 * Shows one inbox notification as a list cell: each time the cell is bound to a notification, it
 * copies the initiator's initials, color and name, the title and the send time into named XAML
 * elements, and works out a status label.
 */
using Xamarin.Forms;
using Alrerel.Models;

namespace Alrerel.UI.ViewCells
{
    public partial class NotificationViewCell : ViewCell
    {
        public NotificationViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the cell gets a new item; a null context leaves the previous values on
        /// screen.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                LiteRecipientNotification notification = BindingContext as LiteRecipientNotification;

                string responded = "";
                // Responded wins: when Responded is true the label reads "Responded" even if
                // RespondedText is "Closed". Any other text gives "In Progress".
                if (notification.Responded)
                    responded = "Responded";
                else if (notification.RespondedText == "Closed")
                    responded = "Closed";
                else
                    responded = "In Progress";

                initials.Text = notification.InitiatorInitials;
                // Color.FromHex reads the stored hex string, so "#FF0000" gives red.
                initialsBackground.Color = Color.FromHex(notification.InitiatorColor);
                initiator.Text = notification.Initiator;
                this.responded.Text = responded;
                title.Text = notification.Title;
                respondedOn.Text = notification.SendOnFormatted;
            }
        }
    }
}
