/*
 * Shows a localized sign-in prompt whose single button closes the popup and then runs the caller's
 * callback, while background taps leave it open.
 */
using System;
using Alrerel.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginRequiredPopup : PopupPage
    {
        private Action onOkButtonClicked;

        public LoginRequiredPopup(Action onOkButtonClicked)
        {
            InitializeComponent();
            this.onOkButtonClicked = onOkButtonClicked;
            // This must follow InitializeComponent, which creates the labels and button it fills.
            CreateLoginRequiredAlert();
        }

        private void CreateLoginRequiredAlert()
        {
            popupTitle.Text = Strings.LoginRequiredTitle;
            popupMessage.Text = Strings.LoginRequiredText;
            btnOk.Text = Strings.SignInText;
        }

        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the callback may run before the popup has finished
            // closing.
            PopupNavigation.Instance.PopAsync();
            // A null callback is allowed and only closes the popup.
            onOkButtonClicked?.Invoke();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on background taps.
            return false;
        }
    }
}
