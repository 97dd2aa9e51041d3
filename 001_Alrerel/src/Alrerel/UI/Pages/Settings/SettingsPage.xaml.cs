/*
 * Settings screen that ties profile, version and menu controls to its view model through
 * ReactiveUI bindings, all disposed with the scope the base page passes to SetupBindings. It also
 * starts the view model's Init once per uninitialized view model, and closes an open popup when
 * the page disappears.
 */
using System;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.Xaml;
using Alrerel.ViewModels;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Alrerel.Helpers;
using Alrerel.Services;
using Alrerel.Controls;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage<SettingsViewModel>
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Bind is two-way, so text edits in these controls flow back into the view model.
            this.Bind(ViewModel, vm => vm.Version, v => v.version.Text)
                .DisposeWith(compositeDisposable);

            // The Profile chain is watched, so a replaced Profile object refreshes all three
            // fields.
            this.Bind(ViewModel, vm => vm.Profile.FullName, v => v.name.Text)
                .DisposeWith(compositeDisposable);
            this.Bind(ViewModel, vm => vm.Profile.Organization, v => v.organization.Text)
                .DisposeWith(compositeDisposable);
            this.Bind(ViewModel, vm => vm.Profile.Position, v => v.position.Text)
                .DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, vm => vm.ShowNotificationSettingsPage, c => c.pushNotifications)
                .DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, vm => vm.Logout, c => c.logout)
                .DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, vm => vm.ShowTermsAndConditions, c => c.termsAndConditions)
                .DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, vm => vm.ShowContactSupport, c => c.contactSupport)
                .DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, vm => vm.ReportProblem, c => c.reportProblem)
                .DisposeWith(compositeDisposable);
            this.BindCommand(ViewModel, vm => vm.ShowChooseAccount, c => c.chooseAccount)
                .DisposeWith(compositeDisposable);

            // Emits the current view model and each replacement; null or already initialized ones
            // are skipped, so Init runs only for fresh ones.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.Init.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);
        }

        protected override async void OnDisappearing()
        {
            if (PopupControl.IsShowing)
            {
                // The pop is queued on the main thread, so base.OnDisappearing below runs before
                // the popup has closed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                });
            }

            base.OnDisappearing();
        }
    }
}
