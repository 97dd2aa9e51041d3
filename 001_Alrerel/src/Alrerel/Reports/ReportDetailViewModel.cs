/*
 * Loads one report's details from the API and shows them with a donut chart of response counts. It
 * also lets the user open a response's list, refresh, or terminate the notification after
 * confirming. The id comes from navigation parameters, preferring the passed LiteReport over the
 * bare "id" value. The load command's result drives a subscriber that sets Initialized and creates
 * Chart and ChartValues before filling them. SetupChartValues and Refresh depend on that first
 * successful load, since they reuse the Chart, ChartValues and Report it leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microcharts;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.Services;
using Alrerel.ViewModels;
using ReactiveUI;
using SkiaSharp;
using Splat;
using System.Collections.ObjectModel;



namespace Alrerel.Reports
{
    public class ReportDetailViewModel : BaseViewModel
    {
     
        IApiService _apiService;
        IUserDialogs _userDialogs;

        /// <summary>
        /// Each of these properties yields null when navigation parameters are missing or lack the
        /// key; a present value is cast directly to the property's type.
        /// </summary>
        public LiteReport LiteReport => (NavigationParameters?.ContainsKey("item") ?? false) ? (LiteReport)NavigationParameters["item"] : null;
        public string ReportId => (NavigationParameters?.ContainsKey("id") ?? false) ? (string)NavigationParameters["id"] : null;
        public string ReportTitle => (NavigationParameters?.ContainsKey("title") ?? false) ? (string)NavigationParameters["title"] : null;
        

        /// <summary>
        /// Emits true when the report was fetched and false when the failure was already handled,
        /// so subscribers react to the outcome rather than to an exception.
        /// </summary>
        public ReactiveCommand<Unit, bool> LoadReportCommand { get; private set; }
        public ReactiveCommand<Unit, bool> Refresh { get; private set; }
        public ReactiveCommand<string, Unit> ViewResponseTypeDetails { get; private set; }
        public ReactiveCommand<Unit, Unit> Terminate { get; private set; }

        private Report _Report;
        public Report Report
        {
            get => _Report;
            set => this.RaiseAndSetIfChanged(ref _Report, value);
        }


        private Chart _Chart;
        public Chart Chart
        {
            get => _Chart;
            set => this.RaiseAndSetIfChanged(ref _Chart, value);
        }


        /// <summary>
        /// True only after a successful load; Terminate resets it to false.
        /// </summary>
        private bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }


        private ObservableCollection<ChartEntry> _ChartValues;
        public ObservableCollection<ChartEntry> ChartValues
        {
            get => _ChartValues;
            set => this.RaiseAndSetIfChanged(ref _ChartValues, value);
        }


        private bool _RefreshTerminate;
        public bool RefreshTerminate
        {
            get => _RefreshTerminate;
            set => this.RaiseAndSetIfChanged(ref _RefreshTerminate, value);
        }



        private bool _RefreshDetailScreen;

        public bool RefreshDetailScreen
        {
            get => _RefreshDetailScreen;
            set => this.RaiseAndSetIfChanged(ref _RefreshDetailScreen, value);
        }


        private string _TotalResponses;

        public string TotalResponses
        {
            get => _TotalResponses;
            set => this.RaiseAndSetIfChanged(ref _TotalResponses, value);
        }

        private string _ReportStatus;

        public string ReportStatus
        {
            get => _ReportStatus;
            set => this.RaiseAndSetIfChanged(ref _ReportStatus, value);
        }


        public ReportDetailViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            IApiService apiService = null,
            IUserDialogs userDialogs = null) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {

            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);



            Initialized = false;

            RefreshTerminate = false;

            

            // Opens the response list for the response whose Id matches the tapped id.
            ViewResponseTypeDetails = ReactiveCommand.CreateFromTask<string>(async id =>
            {
                var item = this.Report.Responses.Find(x => x.Id == id);
                // Do not navigate if response count is zero
                if (item.ResponseCount > 0)
                {
                    // Appends the count to the shared response object's label, e.g. "Yes" with 3
                    // responses becomes "Yes (3)". ReportResponseListPage strips this same suffix
                    // when it disappears, so the label is restored.
                    item.Text += " (" + item.ResponseCount + ")";
                    await Navigate("reportresponselist", new Dictionary<string, object>
                    {
                        ["item"] = item
                    });
                }
            });
            


            LoadReportCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                Exception exception = null;

                try
                {
                    // A LiteReport passed as "item" takes precedence. ReportId is used only when
                    // no item was given.
                    var id = LiteReport == null ? ReportId : LiteReport.Id;

                    Report report = await _apiService.GetReportDetailsAsync(id);

                    Report = report;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Errors are handled here and turned into a false result instead of being
                // rethrown.
                if (exception != null)
                    await HandleException(exception, true, true, false, true);

                else
                    return true;

                return false;
            });



            // Feeds IsLoading from the command's execution state. StartWith(false) gives the
            // property a value before the first run.
            LoadReportCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);


            // Only sees exceptions that escape the command body, such as one thrown from
            // HandleException itself, because the API call's errors are caught inside.
            LoadReportCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true, true, false, false);
            });
            // Every successful load replaces the chart with a new donut chart (hole radius 0.9)
            // and a new, empty entry collection, then fills it.
            LoadReportCommand.Subscribe(loaded =>
            {
                Initialized = loaded;

                if (Initialized)
                {
                    Chart = new DonutChart() { HoleRadius = 0.9f };

                    ChartValues = new ObservableCollection<ChartEntry>();

                    SetupChartValues();
                }

            });


            // Re-fetches using the current Report.Id, so a report must already be loaded. It
            // returns true even when the fetch failed. The chart is rebuilt only on success.
            Refresh = ReactiveCommand.CreateFromTask(async () =>
            {
                Exception exception = null;

                try
                {
                    Report report = await _apiService.GetReportDetailsAsync(Report.Id);

                    Report = report;
                    
                }
                catch (Exception e)
                {
                    exception = e;
                }

                if (exception != null)
                    await HandleException(exception, false, true, false, true);

                else
                    SetupChartValues();

                return true;
            });

            // Asks for confirmation titled with the report's title; nothing happens if the user
            // cancels.
            Terminate = ReactiveCommand.CreateFromTask(async () =>
            {
                if (await _userDialogs.ConfirmAsync(
                    Strings.are_you_sure_you_wish_to_terminate_this_notificati,
                   Report.Title,
                    Strings.terminate,
                    Strings.cancel
                    ))
                {
                    Exception exception = null;

                    try
                    {

                        await _apiService.TerminateNotificationAsync(Report.Id);
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }

                    if (exception != null)
                    {
                        // ApiException and other exceptions are passed to HandleException with a
                        // different first argument; the remaining arguments are the same.
                        if (exception is ApiException)

                            await HandleException(exception, false, true, false, false);
                        else
                            await HandleException(exception, true, true, false, false);

                    }
                    else
                    {
                        // After a successful termination these flags are updated so bindings can
                        // react: RefreshTerminate goes true, while RefreshDetailScreen and
                        // Initialized go false.
                        RefreshTerminate = true;
                        RefreshDetailScreen = false;
                        Initialized = false;
                    }
                }
            });

        }
        /// <summary>
        /// Copies the report's total and status into bindable strings. It then rebuilds ChartValues
        /// with one entry per response, in list order. Each entry's value is the response's
        /// ResponseCount and its color is parsed from the response's Color string. For example,
        /// counts 5 and 2 give two entries, 5 and 2. Returns early without touching anything when
        /// no report is loaded.
        /// </summary>
        public void SetupChartValues()
        {

            if (Report is null)
                return;

            // Set our total responses value
            TotalResponses = Report.TotalResponded.ToString();

            ReportStatus = Report.Status;

            // Clear out our old chart data
            ChartValues.Clear();

            for (int i = 0; i < Report.Responses.Count; i++)
            {
                var chartEntry = new ChartEntry(Report.Responses.ElementAt(i).ResponseCount)
                {
                    Color = SKColor.Parse(Report.Responses.ElementAt(i).Color)
                };

                ChartValues.Add(chartEntry);
            }

            // Chart must already exist from a successful load. MinValue 0 anchors the scale at
            // zero.
            Chart.BackgroundColor = SKColor.Parse("#fbfbfb");
            Chart.MinValue = 0;

        }

    }

}
