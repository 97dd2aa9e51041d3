/*
 * A view model that lets the user choose how long a check-in at a place lasts, confirm it, and
 * submit it. Setting SelectedDuration to a non-null value runs SelectDuration, which goes to
 * DetermineDuration and then Checkin. DateSelectedCommand goes straight to Checkin with the
 * current SelectedDate. On a successful check-in, the profile is refreshed, the check-in details
 * are saved in user settings, and the app navigates to the inbox. SelectedDuration is set back to
 * null after every attempt so the same option can be picked again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using ReactiveUI;
using ReactiveUI.XamForms;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.ViewModels
{
    public class CheckinDurationViewModel : BaseViewModel
    {
        IApiService _apiService;
        IUserSettings _settingsService;
        IUserDialogs _userDialogs;

        ObservableCollectionFast<Duration> _Durations;
        Duration _SelectedDuration;
        DateTime _SelectedDate;


        public CheckinDurationViewModel(ITracker tracker, INavigationService navigationService,
            IApiService apiService, IUserSettings settings, IUserDialogs userDialogs) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _settingsService = settings;
            _userDialogs = userDialogs;
            // Durations is filled before the commands are built, so the list is ready as soon as
            // the view binds.
            InitDurations();

            // Checks in until the current SelectedDate value.
            DateSelectedCommand = ReactiveCommand.CreateFromTask<DateTime>(async x =>
            {
                await Checkin(SelectedDate);
            });

            // An exception from the command's task is passed to HandleException, which keeps the
            // command usable afterwards.
            DateSelectedCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true, true, false, false);
            });

            SelectDuration = ReactiveCommand.CreateFromTask<Duration>(async p =>
            {
                await DetermineDuration(p);
            });

            SelectDuration.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true, true, false, false);
            });

            // The null filter means that resetting SelectedDuration after a check-in does not
            // start the command again. InvokeCommand only runs the command when it can execute, so
            // a selection made while a check-in is still running is ignored.
            this.WhenAnyValue(vm => vm.SelectedDuration)
                .Where(p => p != null)
                .InvokeCommand(SelectDuration);
        }

        private void InitDurations()
        {
            // Returns early if the list is already populated, so an existing list is never
            // replaced.
            if (Durations?.Count > 0)
            {
                return;
            }

            // Custom comes first and opens a date prompt. For every other option,
            // DetermineDuration treats the integer value of Length as a number of days.
            Durations = new ObservableCollectionFast<Duration>
            {
                new Duration { Text = Strings.custom_date_and_time, Length = DurationLength.Custom },
                new Duration { Text = Strings.one_day, Length = DurationLength.OneDay },
                new Duration { Text = Strings.two_days, Length = DurationLength.TwoDays },
                new Duration { Text = Strings.three_days, Length = DurationLength.ThreeDays },
                new Duration { Text = Strings.four_days, Length = DurationLength.FourDays },
                new Duration { Text = Strings.five_days, Length = DurationLength.FiveDays },
                new Duration { Text = Strings.six_days, Length = DurationLength.SixDays },
                new Duration { Text = Strings.one_week, Length = DurationLength.OneWeek }
            };
        }

        /// <summary>
        /// Resolves to null if the parameters are missing or have no "location" key. A stored
        /// object of a different type makes the cast throw.
        /// </summary>
        public GooglePlaceDetails Location => NavigationParameters?.ContainsKey("location") == true
            ? (GooglePlaceDetails)NavigationParameters["location"] : null;
        public ObservableCollectionFast<Duration> Durations { get => _Durations; set => this.RaiseAndSetIfChanged(ref _Durations, value); }
        public ReactiveCommand<Duration, Unit> SelectDuration { get; set; }
        public Duration SelectedDuration { get => _SelectedDuration; set => this.RaiseAndSetIfChanged(ref _SelectedDuration, value); }
        public DateTime SelectedDate { get => _SelectedDate; set => this.RaiseAndSetIfChanged(ref _SelectedDate, value); }
        public ReactiveCommand<Unit, List<Duration>> LoadItemsCommand { get; set; }
        public ReactiveCommand<DateTime, Unit> DateSelectedCommand { get; set; }

        /// <summary>
        /// Returns true only when the API reports success. If the user cancels the confirmation, it
        /// returns false without calling the API.
        /// </summary>
        private async Task<bool> Checkin(DateTime expiration)
        {
            bool successfulCheckin = false;
            // The dialog shows the address, the localized "until" label and the expiration as a
            // short date.
            if (await _userDialogs.ConfirmAsync(new ConfirmConfig()
            {
                Title = Strings.confirm_checkin,
                Message = Location.FormattedAddress + "\n\n-" + Strings.until + "-\n\n" + expiration.ToShortDateString(),
                CancelText = Strings.cancel,
                OkText = Strings.ok
            }))
            {
                _tracker.TrackEvent("Tap Checkin");
                // This record falls back to County when City is null or empty. It is written to
                // settings only after a successful check-in.
                CheckInByLatLng checkin = new CheckInByLatLng()
                {
                    AddressLine1 = Location.FormattedAddress,
                    Lat = Location.Location.Latitude,
                    Lng = Location.Location.Longitude,
                    City = string.IsNullOrEmpty(Location.City) ? Location.County : Location.City,
                    State = Location.State,
                    Expiration = expiration
                };

                CheckInByPlace checkinPlace = new CheckInByPlace()
                {
                    Expiration = expiration,
                    PlaceId = Location.Id
                };


                // The loading indicator is disposed when this block ends, so it closes before the
                // toast appears or navigation starts.
                using (_userDialogs.Loading(""))
                {
                    var baseModel = await _apiService.CheckInByPlaceAsync(checkinPlace);
                    // A null response counts as a failure because successfulCheckin stays false.
                    if (baseModel != null)
                    {
                        successfulCheckin = baseModel.Success;
                    }
                    if (successfulCheckin)
                    {
                        // The profile is fetched only after the API reports success, so the
                        // settings hold the profile as it is after the check-in.
                        var profile = await _apiService.GetProfileAsync();
                        _settingsService.SetProfile(profile);
                    }
                }

                if (successfulCheckin)
                {
                    _tracker.TrackEvent("Tap Checkin success");
                    _settingsService.CheckinByLatLng = checkin;
                    _userDialogs.Toast(new ToastConfig(Strings.successful_checkin) { Duration = TimeSpan.FromSeconds(3) });

                    await Navigate("inbox", animate: false, resetDetail: true);
                }
                else
                {
                    _tracker.TrackEvent("Tap Checkin failure");
                    _userDialogs.Toast(new ToastConfig(Strings.error_updating_response) { Duration = TimeSpan.FromSeconds(3) });
                }

                SelectedDuration = null;
            }
            else
            {
                _tracker.TrackEvent("Tap Checkin Cancel");
                SelectedDuration = null;
            }

            return successfulCheckin;
        }

        /// <summary>
        /// Custom durations ask the user for a date, and fixed durations are counted from now.
        /// Either way, Checkin does the rest.
        /// </summary>
        private async Task DetermineDuration(Duration duration)
        {
            if (duration.Length == DurationLength.Custom)
            {
                var pResult = await _userDialogs.DatePromptAsync(new DatePromptConfig()
                {
                    MinimumDate = DateTime.Today.AddDays(1),
                    IsCancellable = true,
                    Title = Strings.select_a_date
                });

                if (pResult.Ok)
                {
                    // Using .Date sets the expiration to midnight at the start of the chosen day.
                    await Checkin(pResult.Value.Date);
                }
                else
                {
                    SelectedDuration = null;
                }
            }
            else
            {
                // Keeps the current time of day. For example, at 10:00 on Monday a Length of 2
                // gives 10:00 on Wednesday.
                await Checkin(DateTime.Now.AddDays((int)duration.Length));
            }
            // Runs after both paths, including a cancelled prompt, so the selection is always
            // cleared.
            SelectedDuration = null;
        }
    }
}
