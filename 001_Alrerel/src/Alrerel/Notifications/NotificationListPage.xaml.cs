/*
 * Connects the notification list view model to the page's search entry, loading indicator, list
 * and empty-state view, and maps page lifecycle events to view-model commands and log calls. A
 * view model that is not yet initialized triggers the first load, and the list is shown once that
 * load emits. All bindings are added to the disposable passed to SetupBindings, so they end
 * together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alrerel.Interfaces;
using Alrerel.UI.Pages;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationListPage : BasePage<NotificationListViewModel>, IAppResumed
    {
        public NotificationListPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            // Two-way binding: typing updates SearchQuery, and view-model changes update the
            // entry.
            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text)
                .DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            // The Where filter skips an initialized view model, so this loads at most once per
            // not-yet-initialized instance. The visibility change is marshalled to the main
            // thread.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe(x => Device.BeginInvokeOnMainThread(() => notificationListView.IsVisible = true))
                .DisposeWith(compositeDisposable);

            // The empty state shows only when loading has finished with no data, e.g. IsLoading
            // false and HasData false gives true. StartWith(false) keeps it hidden until the first
            // combined value arrives.
            this.WhenAnyValue(x => x.ViewModel.IsLoading, x => x.ViewModel.HasData, (isLoading, hasData) => !isLoading && !hasData)
                .StartWith(false)
                .Subscribe(isVisible => emptyState.IsVisible = isVisible)
                .DisposeWith(compositeDisposable);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.WriteLogs("OnAppearing");
            // ReactiveUI command observables run only when subscribed, so the empty Subscribe() is
            // what actually fires Appearing.
            ViewModel.Appearing.Execute().Subscribe();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.WriteLogs("OnDisappearing");
            searchEntry?.Unfocus();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        public void OnResumed()
        {
            ViewModel.WriteLogs("OnResumed");
            // Before initialization the first load comes from the binding in SetupBindings, so
            // resume refreshes only after that.
            if (ViewModel.Initialized)
                ViewModel.Refresh.Execute().Subscribe();
        }
    }
}
