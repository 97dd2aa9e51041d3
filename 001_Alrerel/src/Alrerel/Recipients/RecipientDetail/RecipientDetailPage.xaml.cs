/*
 * Shows a recipient's details by tying a view model's loading flag to the page's activity
 * indicator and running its load command on refresh. The binding is disposed with the container
 * the base page supplies.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Recipients
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipientDetailPage : BasePage<RecipientDetailViewModel>
    {
        public RecipientDetailPage()
        {
            this.InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            // The binding is one-way, so the indicator only follows IsLoading and never writes
            // back.
            this.OneWayBind(this.ViewModel,
                      x => x.IsLoading,
                      x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);
        }

        /// <summary>
        /// Being async void, callers cannot await the load or catch its exceptions.
        /// </summary>
        public override async void OnRefresh()
        {
            base.OnRefresh();

            // Awaiting the observable subscribes to it, which starts the command.
            await this.ViewModel.LoadRecipientInfo.Execute();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
