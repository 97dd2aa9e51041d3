/*
 * Shows a report's detail view and chart and keeps them refreshed from the view model. The report
 * is loaded when an uninitialized view model is assigned or when RefreshTerminate turns true, and
 * each load makes the detail view visible and starts a ten-second timer. On each tick the timer
 * runs Refresh and redraws the chart while RefreshDetailScreen is true. Appearing sets that flag
 * and disappearing clears it, so the timer ends on the next tick after the page leaves.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDetailPage : BasePage<ReportDetailViewModel>
    {
        public ReportDetailPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // The two-way binding keeps the loading indicator spinning while IsLoading is true.
            this.Bind(ViewModel, vm => vm.IsLoading, v => v.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            // The Initialized check stops an already loaded view model from being loaded again
            // when it is reassigned.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadReportCommand.Execute())
                .Subscribe(x => { InitializeScreen(); })
                .DisposeWith(compositeDisposable);

            // The result is moved to the main thread because InitializeScreen changes the view's
            // visibility.
            this.WhenAnyValue(x => x.ViewModel.RefreshTerminate)
                .Where(x => x)
                .SelectMany(x => ViewModel.LoadReportCommand.Execute())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => { InitializeScreen(); })
                .DisposeWith(compositeDisposable);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.RefreshDetailScreen = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (ViewModel != null)
                ViewModel.RefreshDetailScreen = false;
        }

        public override void OnRefresh()
        {
            base.OnRefresh();
            ViewModel.LoadReportCommand.Execute().Subscribe();
        }

        private void InitializeScreen()
        {
            reportDetailView.IsVisible = true;
            // Returning true schedules another tick and returning false stops the timer.
            Device.StartTimer(new TimeSpan(0, 0, 10), () =>
            {
                if (ViewModel.RefreshDetailScreen)
                {
                    ViewModel.Refresh.Execute()
                        .Subscribe(x => { chart.InvalidateSurface(); })
                        .DisposeWith(ControlBindings.Value);
                    return true;
                }

                return false;
            });
        }


        void Handle_ResponseTapped(object sender, System.EventArgs e)
        {
            // Convert.ToString turns a null tap parameter into an empty string.
            var answer = Convert.ToString(((TappedEventArgs) e).Parameter);
            ViewModel.ViewResponseTypeDetails.Execute(answer).Subscribe();
        }
    }
}
