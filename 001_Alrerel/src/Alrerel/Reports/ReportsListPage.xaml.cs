/*
 * Code-behind for a reports list page that binds its search entry and busy indicator to the view
 * model, runs the item-load command when a view model not yet marked Initialized is set, and makes
 * the list visible once that load emits. A page refresh reloads the items, and resuming the app
 * refreshes only an initialized view model.
 */
using System;
using Xamarin.Forms;
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Alrerel.Interfaces;
using Alrerel.UI.Pages;

namespace Alrerel.Reports
{
    public partial class ReportsListPage : BasePage<ReportsListViewModel>, IAppResumed
    {
        public ReportsListPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every binding and subscription goes into compositeDisposable so they are disposed
        /// together, and the initial-load chain skips view models already marked Initialized.
        /// </summary>
        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text)
                .DisposeWith(compositeDisposable);
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            //initial load items command
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe(x => reportListView.IsVisible = true)
                .DisposeWith(compositeDisposable);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        public override void OnRefresh()
        {
            base.OnRefresh();

            // Subscribing starts the command's execution, and its result is discarded.
            ViewModel.LoadItemsCommand.Execute().Subscribe();
        }

        public void OnResumed()
        {
            // Before initialization, the load started in SetupBindings handles the first fetch
            // instead.
            if (this.ViewModel.Initialized ) {
                this.ViewModel.RefreshCommand.Execute(false);
            }
        }
    }
}
