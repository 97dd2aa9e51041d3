/*
 * Shows a paged list of lookouts for the current user's profile and opens a read-only confirmation
 * page for whichever one is selected. Each page is fetched from the incident API, starting after
 * the creation time of the last lookout already loaded. GetCurrentItems supplies the lookouts held
 * in Data.Current.
 */
using Acr.UserDialogs;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Alrerel.Core;
using ReactiveUI;
using System.Threading.Tasks;
using System.Collections.Generic;
using Alrerel.Models;
using System.Linq;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;

namespace Alrerel.Lookouts
{
    public class LookoutIncidentListViewModel : ListingViewModel<Lookout>
	{
        readonly IUserSettings _userSettings;
        IIncidentApiService _apiService;
        IUserDialogs _userDialogs;

        public LookoutIncidentListViewModel(IUserSettings userSettings,
            ITracker tracker = null,
			INavigationService navigationService = null,
			IUserDialogs userDialogs = null,
			IIncidentApiService apiService = null) : base(tracker, navigationService)
        {
            _userSettings = userSettings;
			_apiService = this.Resolve(apiService);
			_userDialogs = this.Resolve(userDialogs);

            LookoutDetailCommand = ReactiveCommand.CreateFromTask<Lookout>(async p =>
            {
                // Clearing the selection first lets the same lookout be chosen again later, since
                // RaiseAndSetIfChanged ignores a repeat of the same value. The null this produces
                // is dropped by the Where filter in the constructor, so it does not run the
                // command again.
                SelectedLookout = null;
                await Navigate("lookoutconfirmationreadonly", new Dictionary<string, object>()
                {
                    { "lookout", p }
                });
            });
            GoBackCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigate("lookout", null, true, resetDetail: true);
            });

            // Every non-null selection runs LookoutDetailCommand with the selected lookout as its
            // parameter.
            this.WhenAnyValue(vm => vm.SelectedLookout).Where(p => p != null).InvokeCommand(LookoutDetailCommand);
		}

        public ReactiveCommand<Lookout, System.Reactive.Unit> LookoutDetailCommand { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GoBackCommand { get; set; }

        Lookout _SelectedLookout;
        public Lookout SelectedLookout
        {
            get => _SelectedLookout;
            set => this.RaiseAndSetIfChanged(ref _SelectedLookout, value);
        }

        protected override async Task<PagedList<Lookout>> LoadItemsAsync()
        {
            var profile = _userSettings.GetProfile();
            // The anchor is null when Items is null or empty, which requests the first page.
            // Otherwise it is the last item's CreatedTime as a UTC file time, counted in
            // 100-nanosecond ticks, so one second is 10,000,000.
            long? anchor = Items?.LastOrDefault()?.CreatedTime.ToFileTimeUtc();
            return await _apiService.SearchLookoutsAsync(profile.Id, PageSize, anchor);
        }

        protected override PagedList<Lookout> GetCurrentItems()
        {
            return Data.Current.Lookouts;
        }

        bool _IsWorking;
        public bool IsWorking
        {
            get => _IsWorking;
            set => this.RaiseAndSetIfChanged(ref _IsWorking, value);
        }
	}
}
