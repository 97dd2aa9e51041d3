/*
 * A view model for editing one response option of a notification graph node, handed in under the
 * "option" navigation parameter. LoadItemsCommand must run first: it sets ResponseOption from the
 * passed-in view model, picks the verbiage for the target locale, turns the option's enum type
 * into a localized display string and fetches any linked voice file. ChangeResponseType and
 * SetResponseType keep the display string and the enum type in step. SaveResponseOption validates,
 * writes the title and Success back, runs the passed-in view model's Save and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Alrerel.Interfaces;
using Alrerel.Models;
using Splat;
using Alrerel.ViewModels;
using System.Reactive.Disposables;
using Alrerel.Controls;
using Rg.Plugins.Popup.Services;
using System.Runtime.CompilerServices;

namespace Alrerel.Notifications
{
    public class NotificationEditResponseOptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once in the constructor and used only to fetch voice file details during load.
        /// </summary>
        private IApiService _apiService;

        private NotificationGraphNodeChoiceOption _ResponseOption;
        private NotificationGraphVerbiage _Verbiage;

        private VoiceFileModel _VoiceFile;

        /// <summary>
        /// Holds the last LoadItemsCommand result, so it becomes false after a failed voice file
        /// fetch.
        /// </summary>
        private bool _Initialized;

        private bool _IsTitleValid;
        private bool _IsCallbridgeValid;
        private bool _IsCallout;
        private string _ResponseOptionTitle;
        private string _ResponseOptionType;

        private bool _Success;

        private NotificationHelper notificationHelper = new NotificationHelper();

        /// <summary>
        /// Any dependency left null falls back to the Splat locator (tracker, navigation) or to the
        /// base class Resolve (API service).
        /// </summary>
        public NotificationEditResponseOptionViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null)
            : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);

            // Resets Success and both validation flags before reading the passed-in option, so
            // every run starts from a clean state. If PassedInResponseOption is null, the
            // exception surfaces through ThrownExceptions instead of a false result.
            LoadItemsCommand = ReactiveCommand.CreateFromTask<bool>(async () =>
            {
                Success = false;
                IsTitleValid = true;
                IsCallbridgeValid = true;

                ResponseOption = PassedInResponseOption.Option;
                // A null Success on the model is shown as false; otherwise its value is used.
                if (!ResponseOption.Success.HasValue)
                {
                    Success = false;
                }
                else
                {
                    Success = ResponseOption.Success.Value;
                }
                // Only Callout and FirstResponse strategies count as callouts, and only then does
                // Save write Success back to the model.
                IsCallout = PassedInResponseOption.ResponseStrategy == NotificationResponseStrategy.Callout ||
                    PassedInResponseOption.ResponseStrategy == NotificationResponseStrategy.FirstResponse;

                // Verbiage must match TargetLocale exactly. When no verbiage matches, Verbiage is
                // null and the title, type and voice file are left as they were, yet the command
                // still returns true.
                Verbiage = ResponseOption.Verbiage.FirstOrDefault(x => x.Locale == PassedInResponseOption.TargetLocale);

                if (Verbiage != null)
                {
                    ResponseOptionTitle = Verbiage.Text.Trim();

                    // Maps the enum to the same localized strings that the action sheet offers.
                    // Generic and any unmatched type, such as Unknown, both display as "none".
                    switch (ResponseOption.Type)
                    {
                        case NotificationGraphNodeChoiceOptionType.Generic:
                            {
                                ResponseOptionType = Resources.Strings.none;
                                break;
                            }
                        case NotificationGraphNodeChoiceOptionType.Callbridge:
                            {
                                ResponseOptionType = Resources.Strings.call_bridge;
                                break;
                            }
                        case NotificationGraphNodeChoiceOptionType.Followup:
                            {
                                ResponseOptionType = Resources.Strings.followup;
                                break;
                            }
                        case NotificationGraphNodeChoiceOptionType.RecipientNotAvailable:
                            {
                                ResponseOptionType = Resources.Strings.recipient_not_available;
                                break;
                            }
                        default:
                            {
                                ResponseOptionType = Resources.Strings.none;
                                break;
                            }
                    }

                    // VoiceFile is replaced with an empty model first, so the type and locale
                    // stamping below always has an object even when no voice file is linked.
                    VoiceFile = new VoiceFileModel();
                    Verbiage.HasVoiceFile = Verbiage.VoiceFileId.HasValue;
                    if (Verbiage.HasVoiceFile)
                    {
                        // A fetch failure is captured and shown with an alert after the catch. The
                        // command then returns false, which skips the stamping below.
                        // ConfigureAwait(false) means the code after the fetch may not resume on
                        // the captured context.
                        Exception ex = null;
                        try
                        {
                            VoiceFile = await _apiService.GetVoiceFileDetailsAsync(Verbiage.VoiceFileId.Value).ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            ex = e;
                        }

                        if (ex != null)
                        {
                            await HandleException(ex, showAlert: true);
                            return false;
                        }
                    }
                    // These are stamped after the fetch, so they override whatever the fetched
                    // model carried.
                    VoiceFile.Type = VoiceFileType.RESPONSE_OPTION;
                    VoiceFile.Locale = PassedInResponseOption.TargetLocale;
                }

                return true;
            });

            // IsLoading follows IsExecuting and starts at false before the first run.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);
            // Exceptions that escape the command body go here and are handled without the alert
            // flag.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));
            // Initialized is true when loading succeeds or no verbiage matched, and false after a
            // failed voice file fetch.
            LoadItemsCommand.Subscribe(loaded => Initialized = loaded);

            // IsValid runs first. It trims the title and updates the flags, and the checks after
            // it repeat the title and call bridge tests against those values. The errors list it
            // returns is always empty.
            SaveResponseOption = ReactiveCommand.CreateFromTask(async () =>
            {
                var (isValid, errors) = IsValid();

                if (!string.IsNullOrEmpty(ResponseOptionTitle))
                {
                    if (Verbiage != null)
                    {
                        Verbiage.Text = ResponseOptionTitle;
                    }
                }
                else
                {
                    IsTitleValid = false;
                }

                if (!string.IsNullOrEmpty(ResponseOptionType))
                {
                    // This check compares the localized display text, not ResponseOption.Type, so
                    // it follows whatever the user last picked.
                    if (ResponseOptionType.Equals(Resources.Strings.call_bridge, StringComparison.OrdinalIgnoreCase))
                    {
                        if (ResponseOption.Callbridge == null)
                        {
                            IsCallbridgeValid = false;
                        }
                        else
                        {
                            IsCallbridgeValid = true;
                        }
                    }
                }

                // Example: a title of "  " is trimmed to "" by IsValid, which sets IsTitleValid to
                // false, so nothing is saved and the page stays open.
                if (isValid && IsTitleValid && IsCallbridgeValid)
                {
                    if (IsCallout)
                    {
                        ResponseOption.Success = Success;
                    }

                    //Update
                    PassedInResponseOption.Option = ResponseOption;
                    // The parent's Save is awaited before popping, so it finishes before this page
                    // closes.
                    await PassedInResponseOption.Save.Execute();

                    await NavigatePop(false, true);
                }
            });

            // The followup choice appears only when the passed-in option CanHaveFollowup. Each
            // invocation adds a new subscription, and it lives until SubscriptionDisposables is
            // disposed.
            ChangeResponseType = ReactiveCommand.CreateFromTask(async () =>
            {
                ActionSheetPopupPage page = null;

                if (PassedInResponseOption.CanHaveFollowup)
                {
                    page = new ActionSheetPopupPage(new[]
                                                      {
                        Resources.Strings.none, Resources.Strings.call_bridge, Resources.Strings.followup, Resources.Strings.recipient_not_available
                    }, Resources.Strings.response_option_type);
                }
                else
                {
                    page = new ActionSheetPopupPage(new[]
                                                   {
                        Resources.Strings.none, Resources.Strings.call_bridge, Resources.Strings.recipient_not_available
                    }, Resources.Strings.response_option_type);
                }


                // Null selections are ignored. The update is moved to the main thread because it
                // sets bound properties.
                page.Selected.Where(p => p != null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(choice =>
                {
                    ResponseOptionType = choice;
                    SetResponseType(choice);
                }).DisposeWith(SubscriptionDisposables);

                await PopupNavigation.Instance.PushAsync(page);
            });

            // Opens the recorder with its own AudioViewModel. When that model saves, its voice
            // file replaces VoiceFile and its id is linked into Verbiage, so Verbiage must not be
            // null at that point.
            RecordAudio = ReactiveCommand.CreateFromTask<VoiceFileModel>(async (VoiceFileModel voiceFile) =>
            {
                var audioViewModel = new AudioViewModel { VoiceFile = voiceFile };
                audioViewModel.Save.Subscribe(_ =>
                {
                    VoiceFile = audioViewModel.VoiceFile;
                    Verbiage.VoiceFileId = audioViewModel.VoiceFile.VoiceFileId;
                    Verbiage.HasVoiceFile = true;
                }).DisposeWith(SubscriptionDisposables);

                await Navigate("recordaudio", new Dictionary<string, object> { ["audioViewModel"] = audioViewModel });
            });

            // The nullable id is passed unchanged to the play page under "id".
            PlayAudio = ReactiveCommand.CreateFromTask<int?>(async (int? id) =>
            {
                await Navigate("playaudio", new Dictionary<string, object>
                {
                    ["id"] = id
                });
            });

            // Pops the page without running the parent's Save.
            Close = ReactiveCommand.CreateFromTask(async _ =>
                {
                    await NavigatePop(false, true);
                });
        }

        /// <summary>
        /// Translates a localized display string back into the enum type. FollowupNode is cleared
        /// for every recognized type except Followup. An unrecognized string leaves Type unchanged.
        /// </summary>
        private void SetResponseType(string choice)
        {
            if (choice.Equals(Resources.Strings.call_bridge, StringComparison.OrdinalIgnoreCase))
            {
                ResponseOption.Type = NotificationGraphNodeChoiceOptionType.Callbridge;
                ResponseOption.FollowupNode = null;
            }
            else if (choice.Equals(Resources.Strings.none, StringComparison.OrdinalIgnoreCase))
            {
                ResponseOption.Type = NotificationGraphNodeChoiceOptionType.Generic;
                ResponseOption.FollowupNode = null;
            }
            else if (choice.Equals(Resources.Strings.followup, StringComparison.OrdinalIgnoreCase))
            {
                ResponseOption.Type = NotificationGraphNodeChoiceOptionType.Followup;
            }
            else if (choice.Equals(Resources.Strings.recipient_not_available, StringComparison.OrdinalIgnoreCase))
            {
                ResponseOption.Type = NotificationGraphNodeChoiceOptionType.RecipientNotAvailable;
                ResponseOption.FollowupNode = null;
            }
        }

        /// <summary>
        /// Fails when the trimmed title is empty, the type string is empty, the enum type is
        /// Unknown, or call bridge is picked with no Callbridge set. It only ever sets IsTitleValid
        /// to false, while IsCallbridgeValid goes back to true for any type other than call bridge.
        /// </summary>
        private Tuple<bool, List<string>> IsValid()
        {
            bool isValid = true;
            List<string> errors = new List<string>();

            // Trims in place, so the trimmed title is the text that Save later writes into
            // Verbiage.
            ResponseOptionTitle = ResponseOptionTitle?.Trim();

            if (string.IsNullOrEmpty(ResponseOptionTitle))
            {
                IsTitleValid = false;
                isValid = false;
            }

            if (string.IsNullOrEmpty(ResponseOptionType))
            {
                 isValid = false;
            }

            if (ResponseOption.Type == NotificationGraphNodeChoiceOptionType.Unknown)
            {
                 isValid = false;
            }

            if (string.Equals(ResponseOptionType, Resources.Strings.call_bridge, StringComparison.OrdinalIgnoreCase))
            {
                if (ResponseOption.Callbridge == null)
                {
                    IsCallbridgeValid = false;
                    isValid = false;
                }
            }
            else
            {
                IsCallbridgeValid = true;
            }

            // Also picks up flags left false by earlier runs or by load, not just by the checks
            // above.
            if (!IsTitleValid || !IsCallbridgeValid)
            {
                isValid = false;
            }

            return new Tuple<bool, List<string>>(isValid, errors);
        }

        /// <summary>
        /// Casts the "option" navigation parameter, or gives null when parameters are missing or
        /// lack that key.
        /// </summary>
        public NotificationGraphNodeChoiceOptionViewModel PassedInResponseOption => (NavigationParameters?.ContainsKey("option") ?? false) ? (NotificationGraphNodeChoiceOptionViewModel)NavigationParameters["option"] : null;

        /// <summary>
        /// Gives false when parameters are missing or lack "isNew".
        /// </summary>
        public bool IsNewNotification => (NavigationParameters?.ContainsKey("isNew") ?? false) ? (bool)NavigationParameters["isNew"] : false;

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<VoiceFileModel, Unit> RecordAudio { get; private set; }

        public ReactiveCommand<int?, Unit> PlayAudio { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeResponseType { get; private set; }

        public ReactiveCommand<Unit, Unit> SaveResponseOption { get; private set; }

        public ReactiveCommand<Unit, Unit> Close { get; private set; }

        /// <summary>
        /// Each backing field below raises change notifications through RaiseAndSetIfChanged, so
        /// bound views update when a command assigns it.
        /// </summary>
        public NotificationGraphNodeChoiceOption ResponseOption
        {
            get => _ResponseOption;
            set => this.RaiseAndSetIfChanged(ref _ResponseOption, value);
        }

        public NotificationGraphVerbiage Verbiage
        {
            get => _Verbiage;
            set => this.RaiseAndSetIfChanged(ref _Verbiage, value);
        }

        public VoiceFileModel VoiceFile
        {
            get => _VoiceFile;
            set => this.RaiseAndSetIfChanged(ref _VoiceFile, value);
        }

        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }

        public bool IsTitleValid
        {
            get => _IsTitleValid;
            set => this.RaiseAndSetIfChanged(ref _IsTitleValid, value);
        }

        public bool IsCallbridgeValid
        {
            get => _IsCallbridgeValid;
            set => this.RaiseAndSetIfChanged(ref _IsCallbridgeValid, value);
        }

        public bool IsCallout
        {
            get => _IsCallout;
            set => this.RaiseAndSetIfChanged(ref _IsCallout, value);
        }

        public string ResponseOptionTitle
        {
            get => _ResponseOptionTitle;
            set => this.RaiseAndSetIfChanged(ref _ResponseOptionTitle, value);
        }

        public string ResponseOptionType
        {
            get => _ResponseOptionType;
            set => this.RaiseAndSetIfChanged(ref _ResponseOptionType, value);
        }

        /// <summary>
        /// Reaches the model only on save, and only for callout strategies.
        /// </summary>
        public bool Success
        {
            get => _Success;
            set => this.RaiseAndSetIfChanged(ref _Success, value);
        }
    }
}
