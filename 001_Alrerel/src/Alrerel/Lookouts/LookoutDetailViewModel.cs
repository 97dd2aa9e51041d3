/*
 * Backs a screen where the user writes up a lookout (title, description, an optional address
 * detail and photos) before moving on to a confirmation page. RegisterObservables creates every
 * command, so it must run before any command property is used; until then those properties are
 * null, and OnBack depends on DiscardCommand. LoadItemsCommand fills LookoutAddress and
 * SenderAddress from the "location" and "currentlocation" navigation parameters and sets
 * Initialized from its result. NextCommand checks the text fields, builds a Lookout from the
 * current state and navigates with it. Photos holds file paths that TakePhotosCommand, DeletePhoto
 * and DiscardCommand all share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Lookouts;
using Alrerel.Models;
using Alrerel.ViewModels;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using Alrerel.Resources;

namespace Alrerel.Lookouts
{
    public class LookoutDetailViewModel : BaseViewModel
    {
        IApiService _apiService;

        IUserSettings _settingsService;
        IPermissions _permissionsService;
        IUserDialogs _userDialogsService;

        ICameraService _cameraService;
        IDeviceService _deviceService;

        GooglePlaceDetails _location;
        ObservableCollectionFast<string> _photos;
        ObservableCollectionFast<string> _thumbnailPhotos;

        bool _ShowLookoutLocationDetail;

        PlaceDetails _lookoutAddress;
        PlaceDetails _senderAddress;


        string _lookoutTitle;
        string _lookoutDescription;
        string _lookoutAddressDetail;

        ReactiveCommand<Unit, Unit> _takePhotosCommand;
        ReactiveCommand<string, Unit> _DeletePhoto;
        ReactiveCommand<Unit, Unit> _nextCommand;
        ReactiveCommand<Unit, Unit> _discardCommand;
        ReactiveCommand<Unit, Unit> _addLocationDetailCommand;

        public LookoutDetailViewModel(
            ITracker tracker,
            INavigationService navigationService,
            IApiService apiService,

            IUserSettings settings,
            IUserDialogs userDialogs,
            IPermissions permissions,

            ICameraService cameraService,
            IDeviceService deviceService)
            : base(tracker, navigationService)
        {
            _apiService = apiService;

            _settingsService = settings;
            _userDialogsService = userDialogs;
            _permissionsService = permissions;

            _cameraService = cameraService;
            _deviceService = deviceService;

            // Starts as an empty PlaceDetails so LookoutAddress is non-null even when no usable
            // "location" parameter arrives; SenderAddress gets no default, and NextCommand checks
            // it for null.
            LookoutAddress = new PlaceDetails();

            Initialized = false;
        }

        public GooglePlaceDetails Location
        {
            get => _location;
            set => this.RaiseAndSetIfChanged(ref _location, value);
        }

        public ObservableCollectionFast<string> Photos
        {
            // Created lazily on first read. The CollectionChanged handler attached in
            // RegisterObservables goes on whatever instance exists at that moment, so a collection
            // assigned through the setter later would not have it.
            get => _photos ?? (_photos = new ObservableCollectionFast<string>());
            set => this.RaiseAndSetIfChanged(ref _photos, value);
        }

        public ObservableCollectionFast<string> ThumbnailPhotos
        {
            get => _thumbnailPhotos ?? (_thumbnailPhotos = new ObservableCollectionFast<string>());
            set => this.RaiseAndSetIfChanged(ref _thumbnailPhotos, value);
        }

        /// <summary>
        /// Both flags start true so no error shows before the first Next attempt; only NextCommand
        /// changes them.
        /// </summary>
        bool _IsTitleValid = true;
        public bool IsTitleValid
        {
            get => _IsTitleValid;
            set => this.RaiseAndSetIfChanged(ref _IsTitleValid, value);
        }

        bool _IsDetailsValid = true;
        public bool IsDetailsValid
        {
            get => _IsDetailsValid;
            set => this.RaiseAndSetIfChanged(ref _IsDetailsValid, value);
        }

        public bool ShowLookoutLocationDetail
        {
            get => _ShowLookoutLocationDetail;
            set => this.RaiseAndSetIfChanged(ref _ShowLookoutLocationDetail, value);
        }

        public PlaceDetails LookoutAddress
        {
            get => _lookoutAddress;
            set => this.RaiseAndSetIfChanged(ref _lookoutAddress, value);
        }

        public PlaceDetails SenderAddress
        {
            get => _senderAddress;
            set => this.RaiseAndSetIfChanged(ref _senderAddress, value);
        }

        public string LookoutTitle
        {
            get => _lookoutTitle;
            set => this.RaiseAndSetIfChanged(ref _lookoutTitle, value);
        }

        public string LookoutDescription
        {
            get => _lookoutDescription;
            set => this.RaiseAndSetIfChanged(ref _lookoutDescription, value);
        }

        public string LookoutAddressDetail
        {
            get => _lookoutAddressDetail;
            set => this.RaiseAndSetIfChanged(ref _lookoutAddressDetail, value);
        }

        public ReactiveCommand<Unit, Unit> TakePhotosCommand
        {
            get => _takePhotosCommand;
            private set => this.RaiseAndSetIfChanged(ref _takePhotosCommand, value);
        }

        public ReactiveCommand<string, Unit> DeletePhoto
        {
            get => _DeletePhoto;
            private set => this.RaiseAndSetIfChanged(ref _DeletePhoto, value);
        }

        public ReactiveCommand<Unit, Unit> NextCommand
        {
            get => _nextCommand;
            private set => this.RaiseAndSetIfChanged(ref _nextCommand, value);
        }

        public ReactiveCommand<Unit, Unit> DiscardCommand
        {
            get => _discardCommand;
            private set => this.RaiseAndSetIfChanged(ref _discardCommand, value);
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> AddLocationDetailCommand
        {
            get => _addLocationDetailCommand;
            private set => this.RaiseAndSetIfChanged(ref _addLocationDetailCommand, value);
        }

        /// <summary>
        /// Set false in the constructor and later set to the bool that LoadItemsCommand returns.
        /// </summary>
        bool _Initialized;
        public bool Initialized
        {
            get { return _Initialized; }
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }

        public override void RegisterObservables()
        {
            // NextCommand can run only while IsLoading is false, which covers loading and photo
            // capture (see the second IsLoading binding below).
            var isValid = this.WhenAnyValue(x => x.IsLoading, (isLoading) => !isLoading);
            NextCommand = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    // Whitespace-only text counts as missing. Both flags are set before the early
                    // return, so both error states can show at once.
                    IsTitleValid = !string.IsNullOrWhiteSpace(LookoutTitle);
                    IsDetailsValid = !string.IsNullOrWhiteSpace(LookoutDescription);
                    if (!IsTitleValid || !IsDetailsValid)
                        return;

                    // Photos.ToList() takes a snapshot, so later changes to Photos on this screen
                    // do not alter the list handed to the confirmation page.
                    var temp = new Lookout
                    {
                        Title = this.LookoutTitle,
                        Details = this.LookoutDescription,
                        LookoutAddress = new PlaceDetails(LookoutAddress),
                        LookoutAddressDetail = LookoutAddressDetail,
                        Photos = Photos.ToList(),
                        ThumbnailPhotos = Photos.ToList()
                    };
                    // SenderAddress stays null when "currentlocation" was missing or had no
                    // Location, and the Lookout then gets null.
                    temp.SenderAddress = (SenderAddress == null) ? null : new PlaceDetails(SenderAddress);

                    // The confirmation page receives the built Lookout under the key "lookout".
                    await Navigate("lookoutconfirmation", new Dictionary<string, object>
                    {
                        { "lookout", temp }
                    });

                }, isValid);

            NextCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true, true));
            LoadItemsCommand = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    try
                    {

                        // The null-conditional with ?? false treats a null NavigationParameters
                        // the same as a missing key.
                        if (NavigationParameters?.ContainsKey("location") ?? false)
                        {
                            // The direct cast throws if the entry is some other type; the catch
                            // below then makes the command return false.
                            var temp = (GooglePlaceDetails) NavigationParameters["location"];
                            // An entry that is null or has no Location leaves LookoutAddress at
                            // the empty PlaceDetails from the constructor.
                            if (temp != null && temp.Location != null)
                            {
                                LookoutAddress = new PlaceDetails
                                {
                                    Latitude = temp.Location.Latitude,
                                    Longitude = temp.Location.Longitude,
                                    FullFormattedAddress = temp.FormattedAddress
                                };
                            }
                        }

                        if (NavigationParameters?.ContainsKey("currentlocation") ?? false)
                        {
                            var temp = (GooglePlaceDetails) NavigationParameters["currentlocation"];
                            if (temp != null && temp.Location != null)
                            {
                                SenderAddress = new PlaceDetails
                                {
                                    Latitude = temp.Location.Latitude,
                                    Longitude = temp.Location.Longitude,
                                    FullFormattedAddress = temp.FormattedAddress
                                };
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Because errors are caught here and false is returned, Initialized ends
                        // up false instead of the command faulting.
                        await HandleException(ex, true, true);
                        return false;
                    }

                    return true;
                });

            // IsLoading is first bound to loading alone; _isLoading is assigned again further down
            // with a stream that also includes photo capture.
            LoadItemsCommand.IsExecuting.StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading);
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));
            LoadItemsCommand.SubscribeOn(RxApp.MainThreadScheduler);
            // Initialized mirrors the command's result: true after a clean load, false after a
            // caught error.
            LoadItemsCommand.Subscribe(loaded =>
            {
                Initialized = loaded;
            });

            DiscardCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                var config = new ConfirmConfig
                {
                    Title = Strings.discard_this_lookout,
                    Message = Strings.discard_this_lookout_are_you_sure,
                    CancelText = Strings.cancel,
                    OkText = Strings.lookout_discard
                };

                // Nothing happens unless the user confirms; cancelling leaves the screen and the
                // photos as they are.
                var result = await _userDialogsService.ConfirmAsync(config);

                if (result)
                {
                    try
                    {
                        // The try wraps the whole loop, so the first file that fails to delete
                        // stops the remaining deletions. The error is swallowed so the pop below
                        // still runs.
                        foreach (var photo in Photos)
                        {
                            File.Delete(photo);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // Runs only after confirmation, whether or not every file deletion succeeded.
                    await NavigatePop(false, true);
                }
            });

            DiscardCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));

            // Only reveals the address detail input; nothing is validated or stored here.
            AddLocationDetailCommand = ReactiveCommand.Create(() =>
            {
                this.ShowLookoutLocationDetail = true;
            });

            // Can execute only while Photos.Count <= 2. For example, with 2 photos one more can be
            // taken, the count becomes 3, and the command disables, so this path adds at most
            // three photos.
            TakePhotosCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // On a device without a camera the user gets an alert and no photo is taken.
                if (!_cameraService.IsTakePhotoSupported())
                {
                    var error = "No Camera!";
                    var title = "Oops";
                    _userDialogsService.Alert(error, title, Strings.ok);
                    return;
                }

                // The permission flow is: check, then request, then offer to open settings. Every
                // denial path returns without a photo, including after opening settings, so the
                // user must tap again once permission is granted.
                var result = await _cameraService.IsPermissionEnabled();
                if (!result)
                {
                    result = await _cameraService.RequestPermission();
                    if (!result)
                    {
                        result = await _userDialogsService.ConfirmAsync(
                        "Camera service and storage service need to be enabled. To enable them tap " +
                        "\"Go to Settings\" below.",
                        "Camera and Storage services need to be enabled",
                        "Go to settings",
                        "Cancel"
                        );
                        if (result)
                        {
                            _deviceService.OpenSettings();
                        }
                        return;
                    }
                }

                var photo = await this._cameraService.TakePhoto();

                // A null result, such as a cancelled capture, adds nothing.
                if (photo == null)
                    return;

                Photos.Add(photo);
            }, this.WhenAnyValue(x => x.Photos.Count).Select(x => x <= 2));

            TakePhotosCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true, true));
            // IsLoading is true while either photo capture or loading is running, which also
            // disables NextCommand during capture.
            TakePhotosCommand.IsExecuting.CombineLatest(LoadItemsCommand.IsExecuting, (taking, loading) => taking || loading).StartWith(false)
                 .ToProperty(this, x => x.IsLoading, out _isLoading);

            // A null or empty path is ignored. Otherwise the file is deleted if it exists, and the
            // path is removed from Photos either way.
            DeletePhoto = ReactiveCommand.Create<string>(
               (photo) =>
               {
                   if (string.IsNullOrEmpty(photo))
                       return;

                   if (File.Exists(photo))
                   {
                       File.Delete(photo);
                   }
                   Photos.Remove(photo);
               });

            DeletePhoto.ObserveOn(RxApp.MainThreadScheduler);
            DeletePhoto.ThrownExceptions.Subscribe(async ex => await HandleException(ex));

            // Each add or remove is republished as a Photos property change so that observers of
            // Photos, including the Count-based condition on TakePhotosCommand, are told about it.
            Photos.CollectionChanged += (s, e) =>
            {
                this.RaisePropertyChanged(nameof(Photos));
            };
        }

        /// <summary>
        /// Back navigation goes through the same discard confirmation. The method returns at once
        /// without waiting for the dialog or the pop.
        /// </summary>
        public override Task OnBack()
        {
            // Subscribe() is what actually starts the command, because a ReactiveCommand's Execute
            // observable does nothing until it is subscribed.
            DiscardCommand.Execute().Subscribe();

            return Task.CompletedTask;
        }
    }
}
