/*
 * Displays a group report's detail: once a view model that is not yet initialized is set, the page
 * runs its report-loading command and then shows the detail view; a refresh runs the same command
 * again.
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
    public partial class GroupReportDetailPage : BasePage<GroupReportDetailViewModel>
    {
        public GroupReportDetailPage()
        {
            InitializeComponent();
        }

        public override void OnRefresh()
        {
            base.OnRefresh();
            // Subscribing is what makes the command run, since ReactiveCommand.Execute returns an
            // observable.
            ViewModel.LoadReportCommand.Execute().Subscribe();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // The subscription is tied to compositeDisposable, and InitializeScreen runs for each
            // value the load command emits.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(x => x.LoadReportCommand.Execute()).Subscribe(x => InitializeScreen()).DisposeWith(compositeDisposable);
        }

        private void InitializeScreen()
        {
            reportDetailView.IsVisible = true;
        }
    }
}
