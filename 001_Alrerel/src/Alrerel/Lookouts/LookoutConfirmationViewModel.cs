/*
 * Drives the screen where a drafted lookout is confirmed and sent or discarded, plus a read-only
 * page variant of it. LoadItemsCommand takes the lookout from the navigation parameters and, when
 * it already has an id, replaces it with the server's copy; its result becomes Initialized. Send
 * posts a creation request, passes the local photo paths to the upload call under the id the
 * server returned, then alerts, clears the cached lookout list and navigates away. Discard asks
 * for confirmation, deletes the captured photo files and returns to the inbox. All three read the
 * shared Lookout property, so loading has to set it before Send or Discard can use it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ReactiveUI;
using System.Reactive.Concurrency;
using Xamarin.Forms;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.ViewModels;

namespace Alrerel.Lookouts
{
    /// <summary>
    /// Same confirmation page with IsViewOnly forced to true and the lookout-detail title.
    /// </summary>
    public class LookoutConfirmationReadOnlyPage : LookoutConfirmationPage
    {
        protected override bool IsViewOnly => true;

        public LookoutConfirmationReadOnlyPage()
        {
            Title = Alrerel.Resources.Strings.lookout_detail;
        }
    }

    public class LookoutConfirmationViewModel : BaseViewModel
    {
        IIncidentApiService _apiService;
        IUserSettings _settingsService;
        IUserDialogs _userDialogs;
        Models.GooglePlaceDetails _location;
        public ObservableAsPropertyHelper<bool> _isExecuting;
        Models.Lookout _lookout;
        ReactiveCommand<Unit, Unit> _send;
        ReactiveCommand<Unit, Unit> _discard;

        public LookoutConfirmationViewModel(ITracker tracker, INavigationService navigationService, IIncidentApiService apiService, IUserSettings settings, IUserDialogs userDialogs): base(tracker, navigationService)
        {
            _apiService = apiService;
            _settingsService = settings;
            _userDialogs = userDialogs;

            // Send is enabled only while neither the load nor a send is running. For example,
            // IsLoading true with IsExecuting false gives false.
            var canSend = this.WhenAnyValue(
                x => x.IsLoading,
                x => x.IsExecuting,
                (isLoading, isExecuting) =>
                {
                    return !isLoading && !isExecuting;
                });

            Send = ReactiveCommand.CreateFromTask(async () => await SendLookout(), canSend);

            // Errors that escape SendLookout land here; the loading overlay is hidden first so it
            // does not stay over the error handling.
            Send.ThrownExceptions.Subscribe(async ex =>
            {
                _userDialogs.HideLoading();
                await HandleException(ex, /* navigateToLogin: */true);
            });

            // StartWith(false) gives IsExecuting a value before the command first runs, so canSend
            // does not wait for a first emission.
            Send.IsExecuting
            .StartWith(false)
            .SubscribeOn(RxApp.MainThreadScheduler)
            .ToProperty(this, x => x.IsExecuting, out _isExecuting);
            
            // Stays false until LoadItemsCommand emits; the view uses it to fill itself from the
            // lookout only once.
            Initialized = false;

            LoadItemsCommand = ReactiveCommand.CreateFromTask(async _ => await LoadItemsAsync());

            //Map the IsExecuting property
            LoadItemsCommand.IsExecuting
            .StartWith(false)
            .ToProperty(this, x => x.IsLoading, out _isLoading);

            LoadItemsCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false);
            });

            // Takes the bool from LoadItemsAsync: false when no lookout was passed, otherwise
            // true.
            LoadItemsCommand
                .Subscribe(loaded =>
                    Initialized = loaded
                );

            
            Discard = ReactiveCommand.CreateFromTask(async () =>
            {
                var confirmConfig = new ConfirmConfig
                {
                    Title = Alrerel.Resources.Strings.discard_this_lookout,
                    Message= Alrerel.Resources.Strings.discard_this_lookout_are_you_sure,
                    CancelText = Alrerel.Resources.Strings.cancel,
                    OkText = Alrerel.Resources.Strings.lookout_discard,
                };

                var answer = await _userDialogs.ConfirmAsync(confirmConfig);
                
                // A cancelled prompt keeps the photos and the page as they are.
                if (!answer)
                    return;

                DeleteCapturedPhotos();

                await this.Navigate("inbox", null, false, false, true);
            }           
            );
        }

        /// <summary>
        /// 1.sends the lookout to the server
        /// 2.uploads its photos
        /// 3.shows the result and offers a retry on failure
        /// </summary>
        async Task SendLookout()
        {

            // Order matters: the incident must exist on the server before photos can be attached
            // to its returned id, and the local cache is cleared only after the success alert.
            try
            {
                _userDialogs.ShowLoading($"Sending ...", MaskType.Gradient);
                var lookout = await SendIncident();
                SentPhoto(lookout);
                _userDialogs.HideLoading();
                await _userDialogs.AlertAsync(String.Empty, Alrerel.Resources.Strings.incident_successfully_sent, Alrerel.Resources.Strings.done);
                Models.Data.Current.Lookouts.Clear();
                await this.Navigate("lookoutincidents", null, true, false, false);
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();

                // An unauthorized response goes to HandleException with unauthorized handling and
                // gets no retry prompt.
                if ((ex is Services.ApiException apiException) && apiException.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await HandleException(apiException, showAlert: true, handleUnauthorized: true);
                    return;
                }

                var result = await _userDialogs.ConfirmAsync(null, Alrerel.Resources.Strings.trouble_submitting_incident,
                    Alrerel.Resources.Strings.try_again, Alrerel.Resources.Strings.cancel);

                // Retrying calls SendLookout again from the top. It shows the loading overlay and
                // posts the whole request anew, and the prompt repeats for as long as the user
                // keeps choosing to try again.
                if (result)
                    await SendLookout();
            }
        }


        /// <summary>
        /// Load the lookout from the navigation parameters, refreshing it from the server when it already has an id
        /// </summary>
        protected async Task<bool> LoadItemsAsync()
        {
            try
            {
                // A null parameter dictionary or a missing "lookout" key both leave Lookout null,
                // and the method returns false.
                Lookout = (NavigationParameters?.ContainsKey("lookout") ?? false) ? (Models.Lookout)NavigationParameters["lookout"] : null;

                if (Lookout == null)
                    return false;
                if (!String.IsNullOrEmpty(Lookout.Id))
                {
                    var lookout = await _apiService.GetLookoutsAsync(Lookout.Id);
                    if (lookout != null)
                        Lookout = lookout;
                }
                else
                {
                    // A draft with no id has only local photo paths, so they are copied into a new
                    // thumbnail list. A null Photos list makes the List constructor throw, which
                    // the catch below handles.
                    Lookout.ThumbnailPhotos = new System.Collections.Generic.List<string>(Lookout.Photos);
                }
            }
            catch (Exception ex)
            {
                await HandleException(ex, false, true);
            }

            // Also reached after a handled exception, so Initialized becomes true even when the
            // refresh failed.
            return true;
        }

        private void SentPhoto(Models.Lookout lookout)
        {
            // Checks the server's returned lookout for null but takes the photo paths from the
            // local Lookout, because the upload needs the new id together with the local files.
            if (lookout == null || Lookout.Photos == null || !Lookout.Photos.Any())
            {
                return;
            }

            _apiService.AddLookoutImage(lookout.Id, Lookout.Photos);
        }


        private void DeleteCapturedPhotos()
        {
            try
            {

                // Any exception, including one from a null Photos list or a locked file, is
                // swallowed so the discard still navigates to the inbox.
                foreach (var filePath in Lookout.Photos)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        async Task<Models.Lookout> SendIncident()
        {
            // Only the title, details, address detail and the coordinates of the lookout address
            // are copied into the request. Lookout.LookoutAddress has to be non-null here.
            var request = new Models.LookoutCreatingRequest
            {
                Title = Lookout.Title,
                Details = Lookout.Details,
                LookoutAddressDetail = Lookout.LookoutAddressDetail,
                LookoutAddress = new Models.AddressRequest
                {
                    Latitude = Lookout.LookoutAddress.Latitude,
                    Longitude = Lookout.LookoutAddress.Longitude
                }
            };

            if (Lookout.SenderAddress != null)
            {
                request.SenderAddress = new Models.AddressRequest
                {
                    Latitude = Lookout.SenderAddress.Latitude,
                    Longitude = Lookout.SenderAddress.Longitude
                };
            }

            // NumberOfPhotos is set only when there is at least one photo; otherwise it keeps its
            // default.
            if (Lookout.Photos != null && Lookout.Photos.Any())
            {
                request.NumberOfPhotos = Lookout.Photos.Count;
            }

            var response = await _apiService.SendLookoutAsync(request);
            // The returned lookout carries the server id that SentPhoto uses for the upload.
            return response.Result;
        }

        public Models.GooglePlaceDetails Location
        {
            get => _location;
            set => this.RaiseAndSetIfChanged(ref _location, value);
        }

        /// <summary>
        /// Hides the base IsExecuting with the value mapped from Send; it reads false until the
        /// helper exists.
        /// </summary>
        public new bool IsExecuting => _isExecuting?.Value ?? false;

        public Models.Lookout Lookout
        {
            get { return _lookout; }
            set
            {
                this.RaiseAndSetIfChanged(ref _lookout, value);
            }
        }

        public ReactiveCommand<Unit, Unit> Send
        {
            get { return _send; }
            private set { this.RaiseAndSetIfChanged(ref _send, value); }
        }

        public ReactiveCommand<Unit, Unit> Discard
        {
            get { return _discard; }
            private set { this.RaiseAndSetIfChanged(ref _discard, value); }
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; set; }

        private bool _Initialized;
        /// <summary>
        /// Initialized boolean property, useful to populate the view only once from the lookout, avoiding refreshes to break the changes made in the user interface
        /// </summary>
        public bool Initialized { get => _Initialized; set => this.RaiseAndSetIfChanged(ref _Initialized, value); }
    }

    /// <summary>
    /// Only forwards its dependencies to the base view model.
    /// </summary>
    public class LookoutConfirmationReadOnlyViewModel : LookoutConfirmationViewModel
    {
        public LookoutConfirmationReadOnlyViewModel(ITracker tracker, INavigationService navigationService, IIncidentApiService apiService,
            IUserSettings settings, IUserDialogs userDialogs) : base(tracker, navigationService, apiService, settings, userDialogs)
        { }
    }
}
