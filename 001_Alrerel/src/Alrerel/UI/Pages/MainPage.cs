/*
 * Flyout main page whose view model is its BindingContext. On appearing, if the view model
 * requires login, it shows a native alert, and the alert's sign-in action logs out through the
 * token handler. Opening the flyout reloads the menu's profile. On the root detail page, the back
 * button first opens the drawer, and a second press falls through to the platform's default
 * handling.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.UI.Pages
{
    public class MainPage : FlyoutPage, IViewFor<MainViewModel>
    {
        // indicates that page that will soon be appear was called by pressing back button on Android
        public bool IsPresentedByBackButton { get; set; }
        /// <summary>
        /// Stops a second login alert from opening while one is showing. Only the sign-in callback
        /// resets it.
        /// </summary>
        private bool isLoginAlertAppearring;

        public MainPage()
        {
            IconImageSource = "menu.png";

            IsPresentedChanged += Handle_IsPresentedChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModel.IsLoginRequired && !isLoginAlertAppearring)
            {
                isLoginAlertAppearring = true;
                ViewModel._deviceService.ShowNativeAlert(Alrerel.Resources.Strings.LoginRequiredTitle,
                    Alrerel.Resources.Strings.LoginRequiredText,
                    Alrerel.Resources.Strings.SignInText,
                    OnSignInButtonClicked);
            }
        }
        
        private void OnSignInButtonClicked()
        {
            isLoginAlertAppearring = false;
            ViewModel._tokenHandler.Logout();
        }

        private async void Handle_IsPresentedChanged(object sender, EventArgs e)
        {
            if (IsPresented)
            {
                await RefreshProfile();
            }
        }

        private async Task RefreshProfile()
        {
            // The profile is loaded only when the flyout is bound to a MenuViewModel. Any other
            // binding context is ignored.
            if (Flyout.BindingContext is MenuViewModel model)
            {
                await model.LoadProfile.Execute();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Only the root of the detail stack gets drawer handling. Deeper pages go to the base
            // behaviour, which pops them.
            if (Detail.Navigation.NavigationStack.Count == 1)
            {
                if (isLoginAlertAppearring)
                {
                    // Returning false leaves the press to the platform while the login alert is
                    // up.
                    return false;
                }
                // if drawer is currently opened by back button
                if (IsPresented && IsPresentedByBackButton)
                {
                    // Second press: the drawer was opened by the first back press, so false hands
                    // the press to the platform.
                    return false;
                }
                // we have to close drawer and then close program
                if (IsPresented && !IsPresentedByBackButton)
                {
                    return base.OnBackButtonPressed();
                }
                // if drawer is closed - open it
                IsPresentedByBackButton = true;
                IsPresented = true;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        public MainViewModel ViewModel
        {
            // Gives null when the binding context is not a MainViewModel.
            get => BindingContext as MainViewModel;
            set => BindingContext = value;
        }

        object IViewFor.ViewModel
        {
            get => BindingContext;
            set => BindingContext = value;
        }
    }
}
