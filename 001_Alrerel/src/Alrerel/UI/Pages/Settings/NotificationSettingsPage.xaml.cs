/*
 * Shows whether push notifications are enabled and whether a push profile is added, using two
 * text/icon pairs and a learn-more button bound to the view model. SetupBindings wires the text
 * and command bindings, swaps each icon when its flag changes, and runs LoadSettings as soon as it
 * is bound. OnResumed runs the same command again so the status is refreshed when the app comes
 * back.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Interfaces;
using Alrerel.UI.Pages;
using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : BasePage<NotificationSettingsViewModel>, IAppResumed
    {
        public NotificationSettingsPage()
        {
            this.InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            BindingContext = ViewModel;

            this.Bind(ViewModel, x => x.StatusTitle, x => x.statusTitle.Text).DisposeWith(compositeDisposable);
            this.Bind(ViewModel, x => x.StatusText, x => x.statusText.Text).DisposeWith(compositeDisposable);
            this.Bind(ViewModel, x => x.ProfileStatusText, x => x.profileStatusText.Text).DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, x => x.LearnMore, x => x.learnMoreButton).DisposeWith(compositeDisposable);

            // Each emission, including the current value at subscription, shows the button and
            // picks an icon by image name.
            this.WhenAnyValue(x => x.ViewModel.PushNotificationEnabled).Subscribe(x => {
                this.learnMoreButton.IsVisible = true;
                if (x)
                    this.statusIcon.Source = _push_NotificationsAllowed;
                else
                    this.statusIcon.Source = _pushNotificationsNotallowed;
            }).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.IsPushProfileAdded).Subscribe(x => {
                this.learnMoreButton.IsVisible = true;
                if (x)
                    this.profileStatusIcon.Source = _push_NotificationsAllowed;
                else
                    this.profileStatusIcon.Source = _pushNotificationsNotallowed;
            }).DisposeWith(compositeDisposable);

            // Fires for the current command and again if the property is replaced; SelectMany
            // executes each one, so settings load once bindings are set.
            this.WhenAnyValue(x => x.ViewModel.LoadSettings)
                .SelectMany(x => x.Execute()).Subscribe().DisposeWith(compositeDisposable);
        }

        public async void OnResumed()
        {
            // Reruns the load command so flags changed outside the app are picked up.
            await ViewModel?.LoadSettings?.Execute();
        }

        /// <summary>
        /// Image names that Xamarin.Forms turns into an ImageSource when assigned to Source.
        /// </summary>
        private string _push_NotificationsAllowed = "push_notifications_allowed";
        private string _pushNotificationsNotallowed = "push_notifications_notallowed";
    }
}
