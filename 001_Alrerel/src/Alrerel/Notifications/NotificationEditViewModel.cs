/*
 * Runs the first step of editing or creating a notification. It loads the notification, shows its
 * response method and callout limits, checks the title, then moves on to the recipients step. The
 * constructor wires reactive commands. LoadItemsCommand fills EditNotification and derives Method,
 * CalloutMethod, TotalResponses and TotalContacted from its options. NextStep writes the two
 * counts back into the options before navigating. The division, method and callout-type pickers
 * push each choice back through subscriptions kept in SubscriptionDisposables. The other commands
 * read EditNotification, so they rely on LoadItemsCommand having assigned it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Models;
using Notification = Alrerel.Models.Notification;
using Alrerel.Interfaces;
using ReactiveUI;
using Alrerel.Controls;
using Alrerel.Resources;
using System.Reactive;
using Alrerel.Helpers;
using Rg.Plugins.Popup.Services;
using Alrerel.Core.Interfaces;

namespace Alrerel.Notifications
{
    public class NotificationEditViewModel : BaseNotificationViewModel
    {
        private IApiService _apiService;
        private ReactiveCommand<Unit, Unit> _nextStep;
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Converts between response strategy values and the display strings held in Method.
        /// </summary>
        public NotificationHelper notificationHelper = new NotificationHelper();
        private readonly ILogsFileService _logsFileService;

        /// <summary>
        /// Any service left null is handed to Resolve, and the tracker, navigation and app state go
        /// to the base class.
        /// </summary>
        public NotificationEditViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserSettings userSettings = null, IAppState appState = null, ILogsFileService logsFileService = null) : base(tracker, navigationService, appState)
        {
            // An exception while wiring commands is only written through WriteLogs and is not
            // rethrown, so any command after the failing step stays unassigned.
            try
            {
                _apiService = this.Resolve(apiService);
                _userSettings = this.Resolve(userSettings);
                _logsFileService = this.Resolve(logsFileService);

                Initialized = false;
                // Yields true once EditNotification is set up, and false when creating a default
                // notification failed.
                LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
                {
                    if (IsCreateNew)
                    {
                        // The failure is kept and handled after the try block. It is reported
                        // without an alert, the page is popped, and false is returned so
                        // Initialized stays false.
                        Exception exception = null;
                        try
                        {
                            EditNotification = await _apiService.CreateDefaultNotificationAsync().ConfigureAwait(false);
                            // The default notification's root verbiage is emptied, so a new
                            // notification starts with no text.
                            EditNotification.Graph.Root.Verbiage.Clear();
                            // May set Division to null when no selectable division is found, and
                            // CanNextStep then turns false.
                            EditNotification.Division = GetDefaultDivision(EditNotification.Division);
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }
                        if (exception != null)
                        {
                            await HandleException(exception, showAlert: false);
                            await NavigatePop(false, true);
                            return false;
                        }
                    }
                    else
                    {
                        EditNotification = PassedInEditNotification;
                    }
                    _appState.SetState(EditNotification);
                    IsTitleValid = true;
                    // Both count flags start valid, and no code shown here sets them false.
                    IsTotalContactedValid = IsTotalResponsesValid = true;
                    Method = notificationHelper.HumanizeResponseStrategy(EditNotification.Options.ResponseStrategy);
                    
                    // For callouts, a CalloutWindow of Int32.MaxValue means everyone at once.
                    // CalloutTarget 5 with window 3 gives TotalResponses 5, TotalContacted 3 and
                    // the limit text. Window MaxValue gives TotalContacted MaxValue and the
                    // all-at-once text.
                    if (EditNotification.Options.ResponseStrategy == NotificationResponseStrategy.Callout)
                    {
                        TotalResponses = EditNotification.Options.CalloutTarget;
                        if (EditNotification.Options.CalloutWindow == Int32.MaxValue)
                        {
                            CalloutMethod = Strings.all_at_once;
                            TotalContacted = Int32.MaxValue;
                        }
                        else
                        {
                            CalloutMethod = Strings.limit_the_number_of_simultaneous_contacts;
                            TotalContacted = EditNotification.Options.CalloutWindow;
                        }
                    }
                    else
                    {
                        // Other strategies get fixed counts of 9999 and 1, which NextStep later
                        // writes into CalloutTarget and CalloutWindow.
                        CalloutMethod = Strings.limit_the_number_of_simultaneous_contacts;
                        TotalResponses = 9999;
                        TotalContacted = 1;
                    }
                    return true;
                });
                // IsLoading follows the command's executing state and starts false before the
                // first run.
                LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);                

                // Reports errors the command lets escape, such as ones after the try block,
                // without showing an alert.
                LoadItemsCommand.ThrownExceptions
                    .Subscribe(async (Exception ex) =>
                    {
                        await HandleException(ex, showAlert: false);
                    });
                // Each finished run sets Initialized to the command's bool result.
                LoadItemsCommand
                   .Subscribe((bool loaded) =>
                   {
                       Initialized = loaded;
                   });

                // The property chain emits again when either EditNotification or its Division
                // changes, so NextStep is only offered once a division is chosen.
                this
                    .WhenAnyValue(x => x.EditNotification.Division)
                    .Select(division => (division != null))
                    .Subscribe((bool canNext) =>
                    {
                        CanNextStep = canNext;
                    });

                NextStep = ReactiveCommand.CreateFromTask(async () =>
                {
                    // An empty or too-short title marks the title invalid and stops here without
                    // navigating.
                    if (string.IsNullOrEmpty(EditNotification.Title) || !EditNotification.Title.HasValidMinLength())
                    {
                        IsTitleValid = false;
                        return;
                    }
                    if (IsTotalContactedValid && IsTotalResponsesValid && IsTitleValid && EditNotification.Title != null)
                    {
                        // The displayed counts always overwrite the options, including the 9999
                        // and 1 defaults for strategies that are not callouts.
                        EditNotification.Options.CalloutTarget = TotalResponses;
                        EditNotification.Options.CalloutWindow = TotalContacted;
                        if (EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast)
                        {
                            // For any strategy other than Broadcast, the root must have a success
                            // option. If none is marked, the first becomes the only success one.
                            // For example, A, B and C all false become A true, B and C false. If
                            // one is already true, nothing changes.
                            if (!EditNotification.Graph.Root.Options.Select(x => x.Success).ToList().Contains(true))
                            {
                                foreach (var option in EditNotification.Graph.Root.Options)
                                {
                                    if (EditNotification.Graph.Root.Options.FirstOrDefault() == option)
                                    {
                                        option.Success = true;
                                    }
                                    else
                                    {
                                        option.Success = false;
                                    }
                                }
                            }
                        }
                        await NavigateNext("notificationeditrecipients");
                    }
                });

                SelectDivision = ReactiveCommand.CreateFromTask(async () =>
                {
                    // The picker starts from the current division, and its Save writes the chosen
                    // division back.
                    var divisionViewModel = new NotificationSelectDivisionViewModel() { SelectedDivision = EditNotification.Division };
                    divisionViewModel
                        .Save
                        .Subscribe(_ =>
                        {
                            EditNotification.Division = divisionViewModel.SelectedDivision;
                        })
                        .DisposeWith(SubscriptionDisposables);
                    // The picker and IsCreateNew are passed as the "division" and "create"
                    // parameters.
                    await Navigate("notificationdivision", new Dictionary<string, Object> { { "division", divisionViewModel }, { "create", IsCreateNew} });
                });

                SelectMethod = ReactiveCommand.CreateFromTask(async () =>
                {
                    // Offers the three strategies. A null selection is ignored, and the choice is
                    // applied on the main thread.
                    ActionSheetPopupPage popuppage = new ActionSheetPopupPage(new string[] { Strings.broadcast, Strings.callout, Strings.first_response }, Strings.method);
                    popuppage.Selected
                        .Where(p => p != null)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(choice =>
                        {
                            Method = choice;
                            // Only Method and ResponseStrategy change here. The counts and
                            // CalloutMethod keep their values until NextStep.
                            EditNotification.Options.ResponseStrategy = notificationHelper.ReverseResponseStrategyHumanization(choice);
                        })
                        .DisposeWith(SubscriptionDisposables);
                    await PopupNavigation.Instance.PushAsync(popuppage);
                });

                SelectContactType = ReactiveCommand.CreateFromTask(async () =>
                {
                    ActionSheetPopupPage popuppage = new ActionSheetPopupPage(new string[] { Strings.limit_the_number_of_simultaneous_contacts, Strings.all_at_once }, Strings.callout_type);
                    popuppage.Selected
                        .Where(p => p != null)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(choice =>
                        {
                            // Only the display text changes. TotalContacted is not adjusted to
                            // match the chosen callout type.
                            CalloutMethod = choice;
                        })
                        .DisposeWith(SubscriptionDisposables);
                    await PopupNavigation.Instance.PushAsync(popuppage);
                });
            }
            catch (Exception e)
            {
                WriteLogs(e.Message + " ||  " + e.StackTrace);
            }
        }

        /// <summary>
        /// Back closes the topmost popup if one is open, and otherwise shows the option panel.
        /// </summary>
        public override async Task OnBack()
        {
            WriteLogs("On Back");
           if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
            else
            {
                await ShowOptionPanel();
            }
        }

        /// <summary>
        /// Tags every message with this view model's name before passing it to the log file
        /// service.
        /// </summary>
        public void WriteLogs(string message)
        {
            _logsFileService.WriteLogs("==== NotificationEditViewModel ", message);
        }

        /// <summary>
        /// Returns the root if it is selectable, else its first selectable direct child. Otherwise
        /// it searches inside the first child; at that point no child has Selectable true. A null
        /// Selectable counts as not selectable, and that child's result is returned even when null.
        /// Example: a root with children X (null) and Y (false), where X has a selectable child Z,
        /// returns Z.
        /// </summary>
        private Division GetDefaultDivision(Division rootDivision)
        {
            if (rootDivision == null)
                return rootDivision;

            if (rootDivision.Selectable ?? false)
                return rootDivision;

            foreach (var child in rootDivision.Children)
            {
                if (child.Selectable ?? false)
                    return child;
            }

            foreach (var child in rootDivision.Children)
            {
                if (!child.Selectable ?? true)
                    return GetDefaultDivision(child);
            }

            return null;
        }

        public Notification PassedInEditNotification
        {
            get
            {
                // Null when there are no parameters or no "edit" key. A value of another type
                // makes the cast throw.
                return (NavigationParameters?.ContainsKey("edit") ?? false) ? (Notification)NavigationParameters["edit"] : null;
            }
        }

        public bool IsCreateNew
        {
            get
            {
                 // Defaults to false when there are no parameters or no "create" key.
                 return (NavigationParameters?.ContainsKey("create") ?? false) ? (bool)NavigationParameters["create"] : false;
            }
        }

        // Commands
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        /// <summary>
        /// Unlike the other commands, replacing NextStep raises a property change.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NextStep
        {
            get { return _nextStep; }
            set { this.RaiseAndSetIfChanged(ref _nextStep, value); }
        }
        public ReactiveCommand<Unit, Unit> Close { get; private set; }
        public ReactiveCommand<Unit, Unit> SelectDivision { get; private set; }
        public ReactiveCommand<Unit, Unit> SelectMethod { get; private set; }
        public ReactiveCommand<Unit, Unit> SelectContactType { get; private set; }

        // Bindables
        private string _Method;
        /// <summary>
        /// Holds the humanized strategy text, which SelectMethod converts back into
        /// ResponseStrategy.
        /// </summary>
        public string Method
        {
            get { return _Method; }
            set { this.RaiseAndSetIfChanged(ref _Method, value); }
        }

        private string _CalloutMethod;
        /// <summary>
        /// One of the two callout-type strings, either limiting simultaneous contacts or all at
        /// once.
        /// </summary>
        public string CalloutMethod
        {
            get { return _CalloutMethod; }
            set { this.RaiseAndSetIfChanged(ref _CalloutMethod, value); }
        }

        private bool _IsTitleValid;
        public bool IsTitleValid
        {
            get { return _IsTitleValid; }
            set { this.RaiseAndSetIfChanged(ref _IsTitleValid, value); }
        }

        private bool _IsTotalResponsesValid;
        public bool IsTotalResponsesValid
        {
            get { return _IsTotalResponsesValid; }
            set { this.RaiseAndSetIfChanged(ref _IsTotalResponsesValid, value); }
        }

        private bool _IsTotalContactedValid;
        public bool IsTotalContactedValid
        {
            get { return _IsTotalContactedValid; }
            set { this.RaiseAndSetIfChanged(ref _IsTotalContactedValid, value); }
        }

        private int _TotalResponses;
        /// <summary>
        /// Copied into CalloutTarget by NextStep.
        /// </summary>
        public int TotalResponses
        {
            get { return _TotalResponses; }
            set { this.RaiseAndSetIfChanged(ref _TotalResponses, value); }
        }

        private int _TotalContacted;
        /// <summary>
        /// Copied into CalloutWindow by NextStep. Int32.MaxValue stands for contacting everyone at
        /// once.
        /// </summary>
        public int TotalContacted
        {
            get { return _TotalContacted; }
            set { this.RaiseAndSetIfChanged(ref _TotalContacted, value); }
        }

        private bool _FirstMethodOptions;
        public bool FirstMethodOptions
        {
            get { return _FirstMethodOptions; }
            set { this.RaiseAndSetIfChanged(ref _FirstMethodOptions, (value)); }
        }

        private bool _Initialized;
        /// <summary>
        /// True only after a run of LoadItemsCommand returned true.
        /// </summary>
        public bool Initialized
        {
            get { return _Initialized; }
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }

        private bool _canNextStep;
        public bool CanNextStep
        {
            get { return _canNextStep; }
            set { this.RaiseAndSetIfChanged(ref _canNextStep, value); }
        }
    }
}
