/*
 * Runs the inbox page: when a view model arrives that is not yet initialized, its load command
 * runs, and IsLoading drives the activity indicator and, with HasData, the empty-state view. On
 * appearing, it may show an offline alert on iOS and dispatches a push notification id stored on
 * the app at launch. On resume it refreshes only after the first load.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Alrerel.Core.Helpers;
using Alrerel.Interfaces;
using Alrerel.ViewModels;
using Splat;
using Xamarin.Essentials;

namespace Alrerel.UI.Pages
{
    public partial class InboxPage : BasePage<InboxViewModel>, IAppResumed
    {
        public InboxPage()
        {
            InitializeComponent();

            // Turns off iOS safe-area insets, so content lays out under the status bar area.
            On<iOS>().SetUseSafeArea(false);
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            // Null view models are skipped, since null?.Initialized is null rather than false.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x?.Initialized == false)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);
            
            
            // StartWith(false) keeps the empty state hidden until the first values arrive.
            this.WhenAnyValue(x => x.ViewModel.IsLoading, x => x.ViewModel.HasData, (isLoading, hasData) => !isLoading && !hasData)
                .StartWith(false)
                .Subscribe(isVisible => emptyState.IsVisible = isVisible)
                .DisposeWith(compositeDisposable);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();


            if (Device.RuntimePlatform == Device.iOS)
            {
                await ConnectionHelper.Current.DisplayAlertIfOffline();
            }

            // Without a connection the stored id stays, so a later appearance can handle it.
            if (App.Instance.IsAppLaunched && !string.IsNullOrEmpty(App.Instance.NotificationId) && ConnectionHelper.Current.HasInternetConnection)
            {
                App.Instance.HandlePush(new Models.PushNotification
                {
                    NotificationId = App.Instance.NotificationId
                });
                
                // Clearing both fields stops later appearances from handling the same notification
                // again.
                App.Instance.NotificationId = string.Empty;
                App.Instance.IsAppLaunched = false;
            }
        }
        
        public void OnResumed()
        {
            // Before the first load, SetupBindings handles loading, so resume does nothing.
            if (ViewModel?.Initialized == true)
            {
                ViewModel?.RefreshCommand?.Execute(false);
            }
        }

    }
}
