/*
 * Ties the add-recipients view model to the page's controls: two-way search text, the loading
 * indicator, the list's visibility and an empty-state panel. Items load on their own the first
 * time an uninitialized view model is assigned, and again on refresh. Tap handlers pass the
 * recipient id from the gesture parameter to the view model.
 */
using System;
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alrerel.UI.Pages;
using ReactiveUI;
using System.Reactive.Disposables;
using ReactiveUI.XamForms;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Alrerel.Recipients
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewRecipientsPage : BasePage<AddNewRecipientsViewModel>
    {
        
        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text)
                .DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            // Loads only while Initialized is false, so a view model that already has items is not
            // reloaded when it is set again.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);


            // The list stays hidden until the first load completes; ObserveOn moves the change
            // onto the UI thread.
            this.WhenAnyValue(x => x.ViewModel.Initialized)
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => RecipientsListView.IsVisible = true)
                .DisposeWith(compositeDisposable);


            // StartWith(false) hides the panel until real values arrive; for example, isLoading
            // false and hasData false shows it.
            this.WhenAnyValue(x => x.ViewModel.IsLoading, x => x.ViewModel.HasData, (isLoading, hasData) => !isLoading && !hasData)
                .StartWith(false)
                .Subscribe(isVisible =>
                {
                    emptyState.IsVisible = isVisible;
                })
                .DisposeWith(compositeDisposable);
        }

        public AddNewRecipientsPage()
		{
			InitializeComponent();
		}

        public override async void OnRefresh()
        {
            base.OnRefresh();
            await ViewModel.LoadItemsCommand.Execute();
        }
        
        public void RecipientTapped(object sender, EventArgs e)
        {
            // The gesture's parameter must be a string id, or this cast throws.
            var recipientIdParameter = (string)((TappedEventArgs)e).Parameter;
            ViewModel.RecipientSelected(recipientIdParameter);
        }

        public void RecipientInfoTapped(object sender, EventArgs e)
        {
            var recipientIdParameter = (string)((TappedEventArgs)e).Parameter;
            // Subscribe is required because a ReactiveCommand's Execute does nothing until
            // subscribed.
            ViewModel.RecipientInfoCommand.Execute(recipientIdParameter).Subscribe();
        }

    }
}
