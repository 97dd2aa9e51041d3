/*
 * Drives the step of the notification editor that sets a priority for each device.
 * LoadItemsCommand copies EditNotification.DevicePriorities into the bound DevicePriorities
 * collection and sets Initialized when it succeeds. ChangeDevicePriority shows a popup action
 * sheet, and SetPriority writes the chosen setting back to both the bound collection and
 * EditNotification at the same index. NextStep moves on to "notificationeditextendedoptions".
 * LoadItemsCommand has to run before ChangeDevicePriority, because DevicePriorities stays null
 * until the first load.
 */
using Alrerel.Models;
using Alrerel.ViewModels;
using Acr.Settings;
using Acr.UserDialogs;
using Alrerel.Controls;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Notifications;
using Alrerel.Services;
using Alrerel.Resources;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Plugin.Messaging.Abstractions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    public class NotificationEditDevicePrioritiesViewModel : BaseNotificationViewModel
    {
        private IApiService _apiService;
        private IUserDialogs _userDialogs;
        private bool _Initialized;
        private ObservableCollectionFast<DevicePriority> _DevicePriorities;

        public NotificationEditDevicePrioritiesViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            IApiService apiService = null,
            IUserDialogs userDialogs = null,
            IAppState appState = null) : base(tracker, navigationService, appState)
        {
            _apiService = this.Resolve<IApiService>(apiService);
            _userDialogs = this.Resolve<IUserDialogs>(userDialogs);

            Initialized = false;

            LoadItemsCommand = ReactiveCommand.Create<bool>(() =>
            {
                // A new collection is built on each run, not cleared, so the property setter
                // raises a change and bindings pick up the fresh list in the same order as
                // EditNotification.DevicePriorities.
                DevicePriorities = new ObservableCollectionFast<DevicePriority>();

                foreach (var devicePriority in EditNotification.DevicePriorities)
                {
                    DevicePriorities.Add(devicePriority);
                }

                return true;
            });
            // StartWith(false) gives IsLoading a value before the command first runs. After that
            // it follows IsExecuting.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);
            // Load failures go to HandleException, so they do not reach ReactiveUI's default
            // exception handler.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));
            // Only a successful run emits true. A failed load emits nothing, so Initialized stays
            // false.
            LoadItemsCommand.Subscribe(loaded => Initialized = loaded);

            NextStep = ReactiveCommand.CreateFromTask(async () =>
            {
                await NavigateNext("notificationeditextendedoptions");
            });
            NextStep.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            ChangeDevicePriority = ReactiveCommand.CreateFromTask<DevicePriority>(async (devicePriority) =>
            {
                ActionSheetPopupPage actionSheetPopupPage = null;
                // The popup reports the selected text, not an index, so these labels must be the
                // same strings SetPriority compares against.
                var headers = new string[] { Strings.default_user_current_setting,
                    Strings.priority_1, Strings.priority_2, Strings.priority_3, Strings.priority_4, Strings.priority_5, Strings.off };
                actionSheetPopupPage = new ActionSheetPopupPage(headers, Strings.device_priority);
                // Null selections are dropped. Each invocation adds a new subscription to
                // SubscriptionDisposables, which lives as long as that container does.
                actionSheetPopupPage.Selected.Where(p => p != null).ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(choice =>
                    {
                        SetPriority(choice, devicePriority);
                    }).DisposeWith(SubscriptionDisposables);
                await PopupNavigation.Instance.PushAsync(actionSheetPopupPage);
            });
        }

        /// <summary>
        /// Turns the chosen label into a mode and number. Default and Off both reset Priority to 0.
        /// A priority label gives Override with its number, so Strings.priority_3 yields Override
        /// with 3. Text that matches no label still sets Override but leaves Priority unchanged.
        /// </summary>
        private void SetPriority(string choice, DevicePriority devicePriority)
        {
            // The index comes from the bound collection and is reused for EditNotification. This
            // relies on both lists having the same order, which LoadItemsCommand sets up.
            var index = DevicePriorities.IndexOf(devicePriority);
            if (choice.Equals(Strings.default_user_current_setting, StringComparison.OrdinalIgnoreCase))
            {
                devicePriority.Mode = DevicePriorityMode.Default;
                devicePriority.Priority = 0;
            }
            else if (choice.Equals(Strings.off, StringComparison.OrdinalIgnoreCase))
            {
                devicePriority.Mode = DevicePriorityMode.Off;
                devicePriority.Priority = 0;
            }
            else
            {
                devicePriority.Mode = DevicePriorityMode.Override;
                if (choice.Equals(Strings.priority_1, StringComparison.OrdinalIgnoreCase))
                {
                    devicePriority.Priority = 1;
                }
                else if (choice.Equals(Strings.priority_2, StringComparison.OrdinalIgnoreCase))
                {
                    devicePriority.Priority = 2;
                }
                else if (choice.Equals(Strings.priority_3, StringComparison.OrdinalIgnoreCase))
                {
                    devicePriority.Priority = 3;
                }
                else if (choice.Equals(Strings.priority_4, StringComparison.OrdinalIgnoreCase))
                {
                    devicePriority.Priority = 4;
                }
                else if (choice.Equals(Strings.priority_5, StringComparison.OrdinalIgnoreCase))
                {
                    devicePriority.Priority = 5;
                }
            }
            // Writes the changed item back at its index in both lists, so the screen and
            // EditNotification hold the same object at the same position.
            DevicePriorities[index] = devicePriority;
            EditNotification.DevicePriorities[index] = DevicePriorities[index];
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> NextStep { get; private set; }

        public ReactiveCommand<DevicePriority, Unit> ChangeDevicePriority { get; private set; }

        /// <summary>
        /// False until LoadItemsCommand first finishes without error.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _Initialized;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Initialized, value);
            }
        }

        /// <summary>
        /// Null until LoadItemsCommand runs, then replaced as a whole on each later load.
        /// </summary>
        public ObservableCollectionFast<DevicePriority> DevicePriorities
        {
            get
            {
                return _DevicePriorities;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _DevicePriorities, value);
            }
        }
    }
}
