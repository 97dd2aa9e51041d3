/*
 * Shows a read-only summary of a prepared notification before it is sent, reading everything from
 * the view model's NotificationInitiation. Each time the page appears, OnAppearing sets the view
 * model's placeholder flag and shows either the recipients section or the "sent to me" label. It
 * then rebuilds the placeholder list through GeneratePlaceholders. That method fills in the
 * message text and the count of selected additional recipients, and adds a name and value pair of
 * labels for each displayable placeholder.
 */
using Alrerel.UI.Pages;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInitiatorConfirmationPage : BasePage<NotificationInitiatorConfirmationViewModel>
    {
        public NotificationInitiatorConfirmationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.HasPlaceholders = ViewModel.NotificationInitiation.PlaceHolders.Count > 0;

            if (ViewModel.NotificationInitiation.SendType != Models.SendType.SendToMe)
            {
                recipientsLayout.IsVisible = true;
            }
            else
            {
                sentToMeLabel.IsVisible = true;
            }

            // OnAppearing can run more than once for the same page, so the old rows are removed
            // first; without this the rows would be added again on every return to the page.
            PlaceholderStackLayout.Children.Clear();
            GeneratePlaceholders();
        }

        public override void OnRefresh()
        {
            base.OnRefresh();
        }

        private void GeneratePlaceholders()
        {
            // Reset before any early return, so a notification without recipient data shows 0
            // rather than a stale count.
            AdditionalRecipientsCount.Text = "0";

            var verbiages = ViewModel?.NotificationInitiation?.Notification?.Graph?.Root?.Verbiage;

            if (verbiages != null && verbiages.Count > 0)
            {
                // When some verbiage exists for the current locale, only a Default-target entry in
                // that locale is used, and the text becomes empty if there is none. It does not
                // fall back to another locale. The locale-free lookup below runs only when no
                // verbiage matches the locale at all.
                if (verbiages.Any(x => x.Locale == ViewModel.Locale))
                {
                    MessageLabel.Text = verbiages.FirstOrDefault(v => v.Locale == ViewModel.Locale &&
                                                                      v.Target == Models.NotificationGraphVerbiageTargets.Default)?.Text ?? "";
                }
                else
                {
                    MessageLabel.Text = verbiages.FirstOrDefault(v => v.Target == Models.NotificationGraphVerbiageTargets.Default)?.Text ?? "";
                }
            }

            // The message label has already been set at this point, so leaving here skips only the
            // recipient count and the placeholder rows.
            if (ViewModel.NotificationInitiation.PlaceHolders.Count == 0)
            {
                return;
            }

            int additionalRecipientCount = 0;

            // Only the first RECIPIENTS placeholder is counted. For example, three additional
            // recipients with two of them Selected show "2".
            if (ViewModel.NotificationInitiation.PlaceHolders.Any(x => x.Type == Models.PlaceHolderType.RECIPIENTS))
            {
                var additionalRecip = ViewModel
                                        .NotificationInitiation.PlaceHolders
                                        .FirstOrDefault(x => x.Type == Models.PlaceHolderType.RECIPIENTS)?.AdditionalRecipients;

                if (additionalRecip != null)
                {
                    foreach (var recipient in additionalRecip)
                    {
                        if (recipient.Selected)
                        {
                            additionalRecipientCount++;
                        }
                    }

                    AdditionalRecipientsCount.Text = additionalRecipientCount.ToString();
                }
            }

            foreach (var placeHolder in ViewModel.NotificationInitiation.PlaceHolders)
            {
                // Instructions and recipients are shown elsewhere, so they get no row. A type not
                // handled by the switch below still adds an empty StackLayout.
                if (placeHolder.Type != Models.PlaceHolderType.INSTRUCTIONS &&
                    placeHolder.Type != Models.PlaceHolderType.RECIPIENTS)
                {
                    var stackLayout = new StackLayout();
                    stackLayout.Spacing = 5.0;

                    var lblName = new Label();
                    var lblValue = new Label();

                    switch (placeHolder.Type)
                    {
                        case Models.PlaceHolderType.TEXT:
                        case Models.PlaceHolderType.LONG_TEXT:
                            lblName.Text = placeHolder.Name;
                            lblName.Style = (Style)Application.Current.Resources["LargerPrimary"];
                            stackLayout.Children.Add(lblName);

                            lblValue.Text = placeHolder.DefaultValue;
                            lblValue.Style = (Style)Application.Current.Resources["baseLabelStyle"];
                            stackLayout.Children.Add(lblValue);
                            break;

                        case Models.PlaceHolderType.OPTIONS:
                            lblName.Text = placeHolder.Name;
                            lblName.Style = (Style)Application.Current.Resources["LargerPrimary"];
                            stackLayout.Children.Add(lblName);

                            // When Value is null, the value label keeps no text but is still
                            // added, so the name appears with a blank line under it.
                            if (placeHolder.Value != null)
                            {
                                lblValue.Text = placeHolder.Value.ToString();
                            }

                            lblValue.Style = (Style)Application.Current.Resources["baseLabelStyle"];
                            stackLayout.Children.Add(lblValue);
                            break;

                        case Models.PlaceHolderType.CHECKBOX:
                            lblName.Text = placeHolder.Name;
                            lblName.Style = (Style)Application.Current.Resources["LargerPrimary"];
                            stackLayout.Children.Add(lblName);

                            // This is an exact, case-sensitive match on "True". Any other value,
                            // including "true" or null, displays the localized "no".
                            lblValue.Text = placeHolder.DefaultValue == "True" ? Alrerel.Resources.Strings.yes : Alrerel.Resources.Strings.no;
                            lblValue.Style = (Style)Application.Current.Resources["baseLabelStyle"];
                            stackLayout.Children.Add(lblValue);
                            break;
                    }
                    PlaceholderStackLayout.Children.Add(stackLayout);
                }
            }
        }
    }
}
