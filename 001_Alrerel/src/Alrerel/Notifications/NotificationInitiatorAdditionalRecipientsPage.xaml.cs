/*
 * Page for searching and choosing additional recipients, wiring its controls to the view model
 * through ReactiveUI bindings set up in SetupBindings. The search entry text is two-way bound to
 * the query, and loading state drives the activity indicator. The first view model that arrives
 * not yet initialized has its load command run. Tap handlers take a string id from the gesture
 * parameter and hand it to the view model. Refresh reruns the same load command.
 */
using Alrerel.Models;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInitiatorAdditionalRecipientsPage : BasePage<NotificationInitiatorAdditionalRecipientsViewModel>
    {
        public NotificationInitiatorAdditionalRecipientsPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            base.SetupBindings(compositeDisposable);

            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text)
                .DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, vm => vm.IsLoading, x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            // SelectMany flattens the command's observable, so subscribing runs the load; it is
            // filtered to skip view models already initialized.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadRecipientsCommand.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);

            // The list stays hidden until loading has initialized the view model; ObserveOn puts
            // the visibility change on the UI thread.
            this.WhenAnyValue(x => x.ViewModel.Initialized)
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    recipientList.IsVisible = true;
                })
                .DisposeWith(compositeDisposable);

            // Visible only when not loading and without data, e.g. isLoading false and hasData
            // false gives true; StartWith(false) hides it before the first value.
            this.WhenAnyValue(
                x => x.ViewModel.IsLoading,
                x => x.ViewModel.HasData,
                (isLoading, hasData) => !isLoading && !hasData)
                .StartWith(false)
                .Subscribe(isVisible =>
                {
                    emptyState.IsVisible = isVisible;
                })
                .DisposeWith(compositeDisposable);
        }

        public void RecipientInfoTapped(object sender, EventArgs e)
        {
            // The gesture parameter must be a string id, or the cast throws.
            var id = (string)((TappedEventArgs)e).Parameter;

            ViewModel?.RecipientInfoCommand?.Execute(id).Subscribe();
        }

        public void RecipientTapped(object sender, EventArgs e)
        {
            var id = (string)((TappedEventArgs)e).Parameter;

            ViewModel.RecipientSelected(id);
        }

        public void SearchTypeChanged(object sender, EventArgs e)
        {
            // Any sender other than groupButton selects name search.
            ViewModel.SearchType = sender == groupButton
                ? SearchField.Group
                : SearchField.RecipientName;

            // Clearing keeps text typed for one field from being searched against the other.
            ViewModel.SearchQuery = string.Empty;
        }

        public async override void OnRefresh()
        {
            base.OnRefresh();

            await ViewModel.LoadRecipientsCommand.Execute();
        }
    }
}
