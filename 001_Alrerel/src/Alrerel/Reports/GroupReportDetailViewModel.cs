/*
 * Loads the details of a notification group report and opens one of its reports when the user
 * picks it. The report id comes from the navigation parameters. A LiteReport passed as "item" is
 * preferred, and the "id" string is used otherwise. LoadReportCommand fetches the group report
 * through the API service, stores it in GroupReport and sets Initialized to whether the fetch
 * succeeded. Setting SelectedReport triggers ReportDetail, which clears the selection and
 * navigates to "reportdetail". The loading flag is driven by both commands' IsExecuting streams.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;

namespace Alrerel.Reports
{
    public class GroupReportDetailViewModel : BaseViewModel
    {
        private IApiService _apiService;

        /// <summary>
        /// Each dependency left null falls back to the Splat locator; the API service goes through
        /// the base class's Resolve instead.
        /// </summary>
        public GroupReportDetailViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);

            Initialized = false;
            // The command yields true on success. On failure it yields false after the exception
            // has been passed to HandleException, so errors from the API call are caught here
            // rather than surfacing on ThrownExceptions.
            LoadReportCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                Exception exception = null;
                try
                {
                    // When neither "item" nor "id" was passed, reportId is null and is still sent
                    // to the API service.
                    var reportId = (LiteReport == null) ? ReportId : LiteReport.Id;
                    var report = await _apiService.GetNotificationGroupReportDetailsAsync(reportId);

                    GroupReport = report;
                }
                catch (Exception e)
                {
                    exception = e;
                }

                if (exception != null)
                {
                    await HandleException(exception, true, true, false, true);
                }
                else
                {
                    return true;
                }

                return false;
            });

            //https://stackoverflow.com/questions/32321952/how-can-i-disable-a-button-based-on-a-condition-in-xamarin
            //https://www.reactiveui.net/docs/handbook/observable-state-machines/ ... Great document
            _isLoading = LoadReportCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading);
            // Receives exceptions that escape the command body, including any thrown by the
            // HandleException call inside it; the last flag differs from the one used there.
            LoadReportCommand.ThrownExceptions.Subscribe(async ex => { await HandleException(ex, true, true, false, false); });
            // Every completed run overwrites Initialized, so a failed reload sets it back to false
            // after an earlier success.
            LoadReportCommand.Subscribe(loaded => { Initialized = loaded; });
            
            
			// SelectedReport is cleared first so the same report can be picked again, because
			// RaiseAndSetIfChanged only notifies on a change. The null this produces is filtered
			// out before it could re-invoke the command.
			ReportDetail = ReactiveCommand.CreateFromTask(async (NotificationReport p) =>
            {
                SelectedReport = null;
				LiteReport liteReport = new LiteReport()
				{
					Title = p.Title,
					Id = p.NotificationReportUUID
				};
				// The keys "item" and "title" are the same ones the LiteReport and ReportTitle
				// properties read from navigation parameters.
				await Navigate("reportdetail", new Dictionary<string, object>()
				{
					{ "item", liteReport },
					{ "title", p.Title },
				});
            });

            //https://stackoverflow.com/questions/32321952/how-can-i-disable-a-button-based-on-a-condition-in-xamarin
            //https://www.reactiveui.net/docs/handbook/observable-state-machines/ ... Great document
            _isLoading = ReportDetail.IsExecuting.CombineLatest(LoadReportCommand.IsExecuting, (opening, loading) => opening || loading).StartWith(false).ToProperty(this, x => x.IsLoading);

            //Make sure the button needs to be clicked.
            this.WhenAnyValue(vm => vm.SelectedReport)
                .Where(p => p != null)
                .InvokeCommand(ReportDetail);
        }

        public ReactiveCommand<NotificationReport, Unit> ReportDetail { get; set; }

        public ReactiveCommand<Unit, bool> LoadReportCommand { get; private set; }

        private NotificationReport _SelectedReport;
        /// <summary>
        /// Gets or sets the selected report.(Used in the reports list)
        /// </summary>
        /// <value>The selected report.</value>
        public NotificationReport SelectedReport
        {
            get => _SelectedReport;
            set => this.RaiseAndSetIfChanged(ref _SelectedReport, value);
        }

        /// <summary>
        /// Gets the report identifier. (Represents the notification_report_uuid)
        /// </summary>
        /// <value>The report identifier.</value>
        public string ReportId
        {
            get
            {
                // Null NavigationParameters and a missing key both give null. A value under "id"
                // that is not a string makes the cast below throw InvalidCastException.
                if (!(NavigationParameters?.ContainsKey("id") ?? false))
                {
                    return default;
                }

                return (string)NavigationParameters["id"];
            }
        }

        /// <summary>
        /// Gets the notification lite report that was passed in. A LiteReport does NOT have the details.
        /// </summary>
        /// <value>The report item.</value>
        public LiteReport LiteReport
        {
            get
            {
                // Same lookup pattern as ReportId. The stored object must be a LiteReport,
                // otherwise the cast throws.
                if (!(NavigationParameters?.ContainsKey("item") ?? false))
                {
                    return default;
                }

                return (LiteReport)NavigationParameters["item"];
            }
        }

        /// <summary>
        /// Gets the report title. (ex. Notification # xxxxx-xxxxx-12854 or UntitledA0128)
        /// </summary>
        /// <value>The report title.</value>
        public string ReportTitle
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("title") ?? false))
                {
                    return default;
                }

                return (string)NavigationParameters["title"];
            }
        }

        #region Template

        /// <summary>
        /// Stays false until LoadReportCommand completes a successful fetch.
        /// </summary>
        private bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }

        private GroupReport _GroupReport;
        public GroupReport GroupReport
        {
            get => _GroupReport;
            set => this.RaiseAndSetIfChanged(ref _GroupReport, value);
        }
        #endregion
    }
}
