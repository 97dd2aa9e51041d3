/*
 * Backs the page that edits one locale's per-target messages and response options for the
 * notification in EditNotification. LoadItemsCommand builds CarouselViewList from the graph root,
 * with one TargetOptionsModel per humanized target name of TargetLocale. Each entry holds that
 * target's message, voice file and per-target copies of the root response options. The other
 * commands edit those copies and the shared graph side by side, then store the notification with
 * _appState.SetState. They find entries through SelectedTarget and SelectedResponseOptionId, so
 * they depend on the carousel having been loaded and on every options list keeping the order of
 * the root options. NextStep either opens this same page for the next locale in
 * SelectedTargetsAndLanguages or moves on to the next stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    /// <summary>
    /// Reads its inputs from navigation parameters: "langsAndTargs" (ordered locales with their
    /// targets), "locale" (the locale edited here) and "title". It reads and writes the
    /// notification graph held in EditNotification.
    /// </summary>
    public class NotificationEditDetailsViewModel : BaseNotificationViewModel
    {
        /// <summary>
        /// Both services are filled in the constructor through Resolve, from the optional
        /// constructor arguments.
        /// </summary>
        private IApiService _apiService;
        private IUserDialogs _userDialogs;

        /// <summary>
        /// Converts between graph verbiage target values and the humanized tab strings. Carousel
        /// entries are matched to graph verbiage in both directions through it.
        /// </summary>
        public NotificationHelper notificationHelper = new NotificationHelper();

        /// <summary>
        /// True while the root node has response options. It starts from the graph and is updated
        /// by AddNewResponseOption, RemoveResponseOption and RefreshOptions. NextStep only enforces
        /// its "at least one response option" rule when this is true.
        /// </summary>
        private bool responseOptionsBool;

        /// <summary>
        /// Returns null when the parameter is missing. The list instance is passed on unchanged to
        /// the next locale's page, so RemoveTarget's removals from it are seen by later pages.
        /// </summary>
        public List<SelectedTargetsModel> SelectedTargetsAndLanguages
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("langsAndTargs") ?? false))
                {
                    return null;
                }

                return (List<SelectedTargetsModel>) NavigationParameters["langsAndTargs"];
            }
        }

        /// <summary>
        /// The locale this page edits. Every verbiage lookup below filters on it.
        /// </summary>
        public string TargetLocale
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("locale") ?? false))
                {
                    return null;
                }

                return (string) NavigationParameters["locale"];
            }
        }

        /// <summary>
        /// Used only to build the confirmation title and text in RemoveTarget.
        /// </summary>
        public string PageTitle
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("title") ?? false))
                {
                    return null;
                }

                return (string) NavigationParameters["title"];
            }
        }

        /// <summary>
        /// Yields false when fetching a voice file failed and true once every tab has been built.
        /// The subscription further down copies the result into Initialized.
        /// </summary>
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NextStep { get; private set; }
        public ReactiveCommand<NotificationGraphNodeChoiceOption, Unit> EditResponseOption { get; private set; }
        public ReactiveCommand<string, Unit> RemoveTarget { get; private set; }
        public ReactiveCommand<VoiceFileModel, Unit> RecordAudio { get; private set; }
        public ReactiveCommand<int?, Unit> PlayAudio { get; private set; }
        public ReactiveCommand<int?, Unit> RemoveAudio { get; private set; }
        public ReactiveCommand<Unit, Unit> AddNewResponseOption { get; private set; }
        public ReactiveCommand<NotificationGraphNodeChoiceOption, Unit> RemoveResponseOption { get; private set; }
        public ReactiveCommand<Unit, Unit> OptionSelected { get; private set; }

        private bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }

        /// <summary>
        /// Set to true by NextStep just before moving forward, and to false by the commands that
        /// open a child page.
        /// </summary>
        private bool _CanRefresh;
        public bool CanRefresh
        {
            get => _CanRefresh;
            set => this.RaiseAndSetIfChanged(ref _CanRefresh, value);
        }

        /// <summary>
        /// Humanized target names for TargetLocale, in the order of that locale's Targets list.
        /// RemoveTarget removes names from it.
        /// </summary>
        private ObservableCollectionFast<string> _TabList;
        public ObservableCollectionFast<string> TabList
        {
            get => _TabList;
            set => this.RaiseAndSetIfChanged(ref _TabList, value);
        }

        private string _Message;
        public string Message
        {
            get => _Message;
            set => this.RaiseAndSetIfChanged(ref _Message, value);
        }

        private bool _canNextStep;
        public bool CanNextStep
        {
            get => _canNextStep;
            set => this.RaiseAndSetIfChanged(ref _canNextStep, value);
        }

        private NotificationGraphNodeChoiceOption _SelectedResponseOption;
        public NotificationGraphNodeChoiceOption SelectedResponseOption
        {
            get => _SelectedResponseOption;
            set => this.RaiseAndSetIfChanged(ref _SelectedResponseOption, value);
        }
        
        /// <summary>
        /// The tab currently shown. It starts as the default target's string, and commands locate
        /// the active carousel entry by comparing Target against it.
        /// </summary>
        private string _SelectedTarget;
        public string SelectedTarget
        {
            get => _SelectedTarget;
            set => this.RaiseAndSetIfChanged(ref _SelectedTarget, value);
        }

        /// <summary>
        /// Position of a response option. The same index is used in every carousel entry's
        /// ResponseOptions and in EditNotification.Graph.Root.Options, which is valid only while
        /// all of those lists keep the root options' order.
        /// </summary>
        private int _SelectedResponseOptionId;

        public int SelectedResponseOptionId
        {
            get => _SelectedResponseOptionId;
            set => this.RaiseAndSetIfChanged(ref _SelectedResponseOptionId, value);
        }
        
        private int _SelectedTabIndex;

        public int SelectedTabIndex
        {
            get => _SelectedTabIndex;
            set => this.RaiseAndSetIfChanged(ref _SelectedTabIndex, value);
        }

        /// <summary>
        /// Holds one entry per tab, in TabList order. It is replaced with a new collection on each
        /// load.
        /// </summary>
        private ObservableCollectionFast<TargetOptionsModel> _CarouselViewList;
        public ObservableCollectionFast<TargetOptionsModel> CarouselViewList
        {
            get => _CarouselViewList;
            set => this.RaiseAndSetIfChanged(ref _CarouselViewList, value);
        }
        
        /// <summary>
        /// Per-tab state shown in the carousel. Change notification comes from
        /// BaseModel.SetProperty.
        /// </summary>
        public class TargetOptionsModel : BaseModel
        {
            private string locale;
            public string Locale
            {
                get => locale;
                set => SetProperty(ref locale, value);
            }

            private string target;
            public string Target
            {
                get => target;
                set => SetProperty(ref target, value);
            }
            
            private string message;
            public string Message
            {
                get => message;
                set => SetProperty(ref message, value);
            }

            /// <summary>
            /// True when the loaded verbiage already had text for this tab.
            /// </summary>
            private bool messageEdited;
            public bool MessageEdited
            {
                get => messageEdited;
                set => SetProperty(ref messageEdited, value);
            }

            /// <summary>
            /// False for voicemail, fax and sms tabs.
            /// </summary>
            private bool canRecord;
            public bool CanRecord
            {
                get => canRecord;
                set => SetProperty(ref canRecord, value);
            }

            /// <summary>
            /// False for voicemail and fax tabs, whose ResponseOptions stay empty.
            /// </summary>
            private bool canHaveOptions;
            public bool CanHaveOptions
            {
                get => canHaveOptions;
                set => SetProperty(ref canHaveOptions, value);
            }

            private VoiceFileModel voiceFile;
            public VoiceFileModel VoiceFile
            {
                get => voiceFile;
                set => SetProperty(ref voiceFile, value);
            }
            
            private bool hasVoiceFile;
            public bool HasVoiceFile
            {
                get => hasVoiceFile;
                set => SetProperty(ref hasVoiceFile, value);
            }

            /// <summary>
            /// Built by GetOptions: one entry per root option, each carrying only this tab's
            /// verbiage for the locale.
            /// </summary>
            private ObservableCollectionFast<NotificationGraphNodeChoiceOption> responseOptions;
            public ObservableCollectionFast<NotificationGraphNodeChoiceOption> ResponseOptions
            {
                get => responseOptions;
                set => SetProperty(ref responseOptions, value);
            }

            public TargetOptionsModel() 
            {
                // Ensures ResponseOptions is never null, even when an initializer does not set it.
                ResponseOptions = new ObservableCollectionFast<NotificationGraphNodeChoiceOption>();
            }
        }
        
        /// <summary>
        /// Dependencies are optional and resolved here. EditNotification must already hold a graph
        /// with a root node, because responseOptionsBool is read from it during construction.
        /// </summary>
        public NotificationEditDetailsViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null, 
            IApiService apiService = null,
            IUserDialogs userDialogs = null,
            IAppState appState = null
        ):
        base(tracker, navigationService, appState)
        {
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);

            Initialized = false;
            SelectedTarget = Resources.Strings._default;
            //If there are any response options that means we want the next button to go to response options
            responseOptionsBool = EditNotification.Graph.Root.Options.Any();
            TabList = new ObservableCollectionFast<string>();
            // Rebuilds the carousel from scratch, so it can run again after child pages have
            // changed the graph.
            LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                //Refresh CarouselView and needed variables
                CarouselViewList = new ObservableCollectionFast<TargetOptionsModel>();
                
                // Single throws unless exactly one entry matches TargetLocale. ToList copies the
                // target names, so later removals from TabList do not change that entry's Targets.
                TabList = new ObservableCollectionFast<string>(SelectedTargetsAndLanguages.Single(x => x.Locale == TargetLocale).Targets.Select(x => x).ToList());

                foreach(var tab in TabList)
                {
                    //responseTemp is an extra list of options that don't show the open area because all response options will be options
                    //that go directly to default. In other words: Default will always have open area, but voicemail, fax, or any other target should not
                    var responseTemp = tab.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase) || tab.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) ?
                            new ObservableCollectionFast<NotificationGraphNodeChoiceOption>() :
                            GetOptions(EditNotification.Graph.Root.Options, tab, new ObservableCollectionFast<NotificationGraphNodeChoiceOption>());

                    // Finds the root verbiage for this locale whose humanized target equals the
                    // tab name. The result is null when the tab has no verbiage yet, and
                    // SingleOrDefault throws if two match.
                    var verbiage = EditNotification.Graph.Root.Verbiage.SingleOrDefault(x => x.Locale == TargetLocale && notificationHelper.HumanizeTargetType(x.Target) == tab);
                    // Gives every carousel entry a non-null VoiceFile, even without a recording.
                    // RemoveAudio reads VoiceFile on every entry.
                    var voiceFile = new VoiceFileModel();
                    if (verbiage != null)
                    {
                        // HasVoiceFile is recomputed from VoiceFileId and not taken as stored.
                        verbiage.HasVoiceFile = verbiage.VoiceFileId != null;
                        if (verbiage.HasVoiceFile)
                        {
                            // The exception is kept and handled after the catch block, so the
                            // asynchronous HandleException is awaited outside it.
                            Exception exception = null;
                            try
                            {
                                // VoiceFileId is non-null here because HasVoiceFile was just
                                // derived from it.
                                voiceFile = await _apiService.GetVoiceFileDetailsAsync(verbiage.VoiceFileId ?? -1);
                            } catch (Exception e)
                            {
                                exception = e;
                            }

                            if (exception != null)
                            {
                                await HandleException(exception, false, true, false, true);
                                // Ends the load early with a false result. Tabs added before the
                                // failure stay in CarouselViewList.
                                return false;
                            }
                        }
                    }
                    

                    // Locale and type are stamped on both fetched and empty voice files, so a
                    // later recording of this tab carries them.
                    voiceFile.Locale = TargetLocale;
                    voiceFile.Type = VoiceFileType.MESSAGE;
                
                    // Example: for a tab "sms", CanRecord is false and CanHaveOptions is true. For
                    // "voicemail", both are false and ResponseOptions is the empty collection
                    // chosen above.
                    CarouselViewList.Add(new TargetOptionsModel() 
                    {
                        Locale = TargetLocale,
                        Target = tab,
                        Message = verbiage?.Text,
                        MessageEdited = !string.IsNullOrEmpty(verbiage?.Text),
                        CanRecord = !tab.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase) && 
                                    !tab.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) && 
                                    !tab.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase),
                        CanHaveOptions = !tab.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase) && 
                                         !tab.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase),
                        VoiceFile = voiceFile,
                        HasVoiceFile = verbiage?.HasVoiceFile ?? false,
                        ResponseOptions = responseTemp
                    });
                }

                return true;
            });

            LoadItemsCommand
                .ObserveOn(RxApp.MainThreadScheduler);

            // Feeds IsLoading from the command's running state. StartWith(false) makes it false
            // before the first run.
            LoadItemsCommand.IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading);
            
            // Exceptions not caught inside the command, such as from Single above, come here
            // instead of ending the command's stream.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => 
            {
                await HandleException(ex);
            });

            LoadItemsCommand.Subscribe(loaded => 
            {
                Initialized = loaded;
            });

            // Validates this locale's input, trims and stores the notification, then navigates on.
            NextStep = ReactiveCommand.CreateFromTask(async () =>
            {
                // Only applies while root options exist. Blocks when the first tab has no response
                // options, or when the notification has no Id yet and the first option of the
                // first tab has empty text. If CarouselViewList is null, the count test compares
                // null with 0 and is false.
                if ((CarouselViewList?.FirstOrDefault()?.ResponseOptions?.Count == 0 
                    || (EditNotification.Id == null 
                    && string.IsNullOrEmpty(CarouselViewList?.FirstOrDefault()?.ResponseOptions?.FirstOrDefault()?.Verbiage?.FirstOrDefault()?.Text)))
                    && responseOptionsBool)
                {
                    await DisplayAlert(Resources.Strings.there_needs_to_be_at_least_one_response_option);
                    return;
                }
                
                //Validity Check for messages
                if (CarouselViewList.Any(x => string.IsNullOrEmpty(x.Message) || 
                                            string.IsNullOrWhiteSpace(x.Message) ||
                                            !x.Message.HasValidMinLength()))
                {
                    await DisplayAlert(Resources.Strings.there_is_an_invalid_target_message);
                }
                else
                { 
                    CanRefresh = true;

                    // Trims the stored verbiage of all locales, not only TargetLocale, and then
                    // the carousel messages.
                    foreach (var verbiage in EditNotification.Graph.Root.Verbiage)
                    {
                        verbiage.Text = verbiage.Text.Trim();
                    }
                    foreach (var view in CarouselViewList)
                    {
                        view.Message = view.Message.Trim();
                    }
                    _appState.SetState(EditNotification);

                    //If it is the last locale in SelectedTargetsAndLanguages
                    if (SelectedTargetsAndLanguages.Count == 1 || 
                        SelectedTargetsAndLanguages.IndexOf(SelectedTargetsAndLanguages.Single(x => x.Locale == TargetLocale))
                        == SelectedTargetsAndLanguages.IndexOf(SelectedTargetsAndLanguages[SelectedTargetsAndLanguages.Count - 1]))
                    {
                        //This is where you move to Additional details or Confirmation dependent on what needs to be filled out first/finalize the part before
                        
                        //Check to see if Initiator forms have been added to this Notification
                        if (EditNotification.PlaceHolders.Count > 0)
                        {
                            await NavigateNext("notificationeditinitiatorforms");
                        }
                        else if(ValidateNotificationResponseOptions(EditNotification.Graph.Root.Options, null))
                        {
                            await NavigateNext("notificationeditdevicepriorities");
                        }
                        else
                        {
                            // Shows every collected error location, one per line, and stays on
                            // this page.
                            await DisplayAlert(Resources.Strings.there_is_an_invalid_response_option + "\n" + string.Join("\n", ResponseOptionErrorLocations));
                            return;
                        }
                    }
                    //So we just need to NavigateNext and pass in the next notification English/Spanish(TargetLocale)
                    else
                    {
                        string langNext = "";
                        string titleNext = "";
                        // Finds TargetLocale's position and takes the next entry's locale and
                        // display name. This branch runs only when TargetLocale is not last, so i
                        // + 1 is in range.
                        for(int i = 0; i < SelectedTargetsAndLanguages.Count; i++)
                        {
                            if(SelectedTargetsAndLanguages[i].Locale == TargetLocale)
                            {
                                langNext = SelectedTargetsAndLanguages[i + 1].Locale;
                                titleNext = SelectedTargetsAndLanguages[i + 1].DisplayName;
                                break;
                            }
                        }
                        // Opens a fresh instance of this same page for the next locale, with the
                        // same shared list.
                        await NavigateNext("notificationeditdetails", new Dictionary<string, object>()
                        {
                            {"langsAndTargs", SelectedTargetsAndLanguages},
                            {"locale", langNext},
                            {"title", titleNext}
                        });
                    }
                }

            });

            // Opens the response option editor for an option of the selected tab and applies the
            // saved result to the tabs and the graph.
            EditResponseOption = ReactiveCommand.CreateFromTask(async (NotificationGraphNodeChoiceOption option) =>
            {
                CanRefresh = false;
                //Selected Response Option Id is used to find the desired Response Option in each object in CarouselViewList 
                SelectedResponseOptionId = CarouselViewList.Single(x => x.Target == SelectedTarget).ResponseOptions.IndexOf(option);
                // Recording and follow-ups are disabled when the selected tab is sms, fax or
                // voicemail.
                var responseOptionEditModel = new NotificationGraphNodeChoiceOptionViewModel()
                {
                    TargetLocale = TargetLocale,
                    Option = option,
                    ResponseStrategy = EditNotification.Options.ResponseStrategy,
                    CanRecord = !SelectedTarget.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase) && 
                                 !SelectedTarget.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) && 
                                 !SelectedTarget.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase),
                    CanHaveFollowup = !SelectedTarget.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase) && 
                                     !SelectedTarget.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) && 
                                     !SelectedTarget.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase),
                };

                // Runs when the child page saves. A new subscription is added on every invocation
                // and is disposed through SubscriptionDisposables.
                responseOptionEditModel.Save.Subscribe((Unit _) =>
                {
                    // Marks the selected tab's copy as edited. A later Default edit skips it and
                    // does not overwrite it.
                    CarouselViewList.SingleOrDefault(x => x.Target == SelectedTarget).ResponseOptions[SelectedResponseOptionId].OptionEdited = true;
                    
                    // Under a broadcast strategy, Success is not copied.
                    if (EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast)
                    {
                        EditNotification.Graph.Root.Options[SelectedResponseOptionId].Success = responseOptionEditModel.Option.Success;
                    }

                    if (Resources.Strings._default.Equals(SelectedTarget))
                    {
                        //This is for a "Default" edit where other response options don't have their texts overwritten but the first choice is not added to options some how so we need to add it separately.
                        EditNotification.Graph.Root.Options[SelectedResponseOptionId].Verbiage.SingleOrDefault(x => x.Locale == TargetLocale && x.Target == NotificationGraphVerbiageTargets.Default).Text = 
                            responseOptionEditModel.Option.Verbiage.FirstOrDefault().Text;
                        EditNotification.Graph.Root.Options[SelectedResponseOptionId].Type = responseOptionEditModel.Option.Type;

                        if (responseOptionEditModel.Option.Type == NotificationGraphNodeChoiceOptionType.Callbridge)
                        {
                            EditNotification.Graph.Root.Options[SelectedResponseOptionId].Callbridge = responseOptionEditModel.Option.Callbridge;
                        }
                        
                        // Copies the Default edit to every option-capable tab whose copy at this
                        // index has not been edited on its own. The Default tab itself was marked
                        // edited above, so it is skipped.
                        foreach(var view in CarouselViewList.Where(x => x.CanHaveOptions).ToList())
                        {
                            if (!view.ResponseOptions[SelectedResponseOptionId].OptionEdited)
                            {
                                if (EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast)
                                {
                                    view.ResponseOptions[SelectedResponseOptionId].Success = responseOptionEditModel.Option.Success;
                                }

                                // Writes the text both into the tab's copy and into the graph
                                // verbiage matching that tab's target.
                                view.ResponseOptions[SelectedResponseOptionId].Verbiage.FirstOrDefault().Text =
                                    responseOptionEditModel.Option.Verbiage.FirstOrDefault().Text;
                                EditNotification.Graph.Root.Options[SelectedResponseOptionId].Verbiage
                                    .SingleOrDefault(
                                        x => x.Locale == TargetLocale && x.Target != NotificationGraphVerbiageTargets.Default &&
                                            x.Target == notificationHelper.ReverseTargetHumanization(view.Target))
                                    .Text =
                                        responseOptionEditModel.Option.Verbiage.FirstOrDefault().Text;
                            }
                        }
                    }
                    else
                    {
                        // Editing a specific target changes only that target's text. Success is
                        // still shared, so it is copied to every option-capable tab.
                        if (EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast)
                        {
                            //If not broadcast we need to edit the success values of all responses
                            CarouselViewList.SingleOrDefault(x => x.Target == SelectedTarget).ResponseOptions[SelectedResponseOptionId].Success =
                                responseOptionEditModel.Option.Success;
                            foreach (var view in CarouselViewList.Where(x => x.CanHaveOptions).ToList())
                            {
                                view.ResponseOptions[SelectedResponseOptionId].Success =
                                    responseOptionEditModel.Option.Success;
                            }
                        }
                        
                        //This is for response options that don't have values for "Default" and will not be added later
                        CarouselViewList.SingleOrDefault(x => x.Target == SelectedTarget).ResponseOptions[SelectedResponseOptionId] = responseOptionEditModel.Option;
                        
                        // Requires one graph verbiage for this locale whose target matches the
                        // selected tab.
                        EditNotification.Graph.Root.Options[SelectedResponseOptionId].Verbiage
                            .SingleOrDefault(
                                x => x.Locale == TargetLocale &&
                                     x.Target == notificationHelper.ReverseTargetHumanization(SelectedTarget))
                            .Text =
                                responseOptionEditModel.Option.Verbiage.FirstOrDefault().Text;
                        EditNotification.Graph.Root.Options[SelectedResponseOptionId].Type = responseOptionEditModel.Option.Type;

                        if (responseOptionEditModel.Option.Type == NotificationGraphNodeChoiceOptionType.Callbridge)
                        {
                            EditNotification.Graph.Root.Options[SelectedResponseOptionId].Callbridge = responseOptionEditModel.Option.Callbridge;
                        }
                    }

                    _appState.SetState(EditNotification);
                })
                .DisposeWith(SubscriptionDisposables);

                // The child page receives the editor view model under "option". Changes reach this
                // page only through the Save subscription above.
                await Navigate("notificationeditresponseoption", new Dictionary<string, object>() 
                    {
                        {"option", responseOptionEditModel}
                    });
            });

            // Removes either one target for this locale or, for the default target, the whole
            // locale, after a confirmation.
            RemoveTarget = ReactiveCommand.CreateFromTask(async (string target) => 
            {
                //last tab check
                bool targetIsDefault = target == Resources.Strings._default;
                // The "all" string is capitalized by upper-casing its first character, then
                // appended to the title.
                string removeTargetTitle = targetIsDefault ?
                    $"{Resources.Strings.remove} {Resources.Strings.all.First().ToString().ToUpper() + Resources.Strings.all.Substring(1)} {PageTitle}" :
                    $"{Resources.Strings.remove} {PageTitle} {target}";
                string removeTargetMessage = targetIsDefault ?
                    $"{Resources.Strings.are_you_sure_you_want_to_remove} {Resources.Strings.all} {PageTitle} {Resources.Strings.customizations_all} {PageTitle} {Resources.Strings.recipients_will_receive_the_default_message}" :
                    $"{Resources.Strings.are_you_sure_you_want_to_remove} {PageTitle} {target} {Resources.Strings.customization_all} {target} {Resources.Strings.recipients_will_receive_the_default_message}";


                // Returning false, as on Cancel, leaves everything unchanged.
                var remove = await _userDialogs.ConfirmAsync(removeTargetMessage, removeTargetTitle, Resources.Strings.ok_button, Resources.Strings.cancel);
                if (!remove)
                {
                    return;
                }
                // Removing the default target drops all of this locale's verbiage, in the root and
                // the whole option tree, removes the locale from the shared list and closes the
                // page.
                if (targetIsDefault)//GO TO PREVIOUS PAGE 
                {
                    EditNotification.Graph.Root.Verbiage.RemoveAll(x => x.Locale == TargetLocale);
                    RemoveTargetAndLocaleTypes(EditNotification.Graph.Root.Options, NotificationGraphVerbiageTargets.Default, true);
                    SelectedTargetsAndLanguages.RemoveAll(x => x.Locale == TargetLocale);
                    _appState.SetState(EditNotification);
                    await NavigatePop(false, true, false);
                }
                else//Remove target
                {
                    // Only the named target goes: its tab, its carousel entry, its graph verbiage
                    // for this locale (recursively) and its name in the locale's Targets list.
                    CarouselViewList.Remove(CarouselViewList.FirstOrDefault(x => x.Target == target));
                    TabList.Remove(target);
                    var targetToRemove = notificationHelper.ReverseTargetHumanization(target);
                    EditNotification.Graph.Root.Verbiage.RemoveAll(x => x.Locale == TargetLocale && x.Target == targetToRemove);
                    RemoveTargetAndLocaleTypes(EditNotification.Graph.Root.Options, targetToRemove, false);

                    SelectedTargetsAndLanguages.Find(x => x.Locale == TargetLocale).Targets.RemoveAll(x => x == target);
                    
                    // Rebuilds each remaining tab's option copies from the pruned graph.
                    RefreshOptions();
                    _appState.SetState(EditNotification);
                }
            });

            // Opens the recorder for a voice file. On save, the selected tab and its graph
            // verbiage are updated.
            RecordAudio = ReactiveCommand.CreateFromTask(async (VoiceFileModel voiceFile) =>
            {
                CanRefresh = false;

                var audioViewModel = new AudioViewModel
                {
                    VoiceFile = voiceFile
                };

                audioViewModel.Save.Subscribe(_ =>
                {
                    // Entries are found through SelectedTarget, so the recording is applied to the
                    // tab selected when Save fires.
                    var option = CarouselViewList.FirstOrDefault(x => x.Target == SelectedTarget);
                    option.VoiceFile = audioViewModel.VoiceFile;
                    option.HasVoiceFile = true;
                    // FirstOrDefault requires root verbiage to exist for this locale and the
                    // selected tab.
                    var voiceFileObject = EditNotification.Graph.Root.Verbiage.FirstOrDefault(x => x.Locale == TargetLocale && notificationHelper.HumanizeTargetType(x.Target) == SelectedTarget);
                    voiceFileObject.VoiceFileId = audioViewModel.VoiceFile.VoiceFileId;
                    voiceFileObject.HasVoiceFile = true;
                })
                .DisposeWith(SubscriptionDisposables);

                await Navigate("recordaudio", new Dictionary<string, object>
                {
                    {"audioViewModel", audioViewModel}
                });
            });

            // Finds the carousel entry whose voice file has the given id and asks for
            // confirmation, titled with the recording's name.
            RemoveAudio = ReactiveCommand.CreateFromTask(async (int? id) =>
            {
                var item = CarouselViewList.FirstOrDefault(x => x.VoiceFile.VoiceFileId == id);
                var name = item.VoiceFile.Title;

                var remove = await _userDialogs.ConfirmAsync(Resources.Strings.are_you_sure_you_want_to_delete_the_voice_recordin, name, Resources.Strings.remove, Resources.Strings.cancel);
                if (remove)
                {
                    
                    item.HasVoiceFile = false;
                    var oldVoiceFile = item.VoiceFile;
                    // A fresh model keeps the old Locale and Type, so a new recording on this tab
                    // gets the same metadata as after load.
                    item.VoiceFile = new VoiceFileModel();
                    item.VoiceFile.Locale = oldVoiceFile.Locale;
                    item.VoiceFile.Type = oldVoiceFile.Type;

                    // The graph side is located through SelectedTarget, not the found entry's
                    // target.
                    var voiceFileObject = EditNotification.Graph.Root.Verbiage.FirstOrDefault(x => x.Locale == TargetLocale && notificationHelper.HumanizeTargetType(x.Target) == SelectedTarget);
                    voiceFileObject.VoiceFileId = null;
                    voiceFileObject.HasVoiceFile = false;
                }

            });
            
            // Builds an empty option and opens the editor. The new option is stored only when the
            // editor saves.
            AddNewResponseOption = ReactiveCommand.CreateFromTask(async () =>
            {
                CanRefresh = false;
                var targetList = new List<NotificationGraphVerbiage>();
                
                // Template verbiage: one empty entry for every root verbiage of every locale,
                // except fax and voicemail targets.
                foreach(var verbiage in EditNotification.Graph.Root.Verbiage)
                {
                    if (verbiage.Target != NotificationGraphVerbiageTargets.Fax && verbiage.Target != NotificationGraphVerbiageTargets.Voicemail)
                    {
                        var itemToAdd = new NotificationGraphVerbiage()
                        {
                            Locale = verbiage.Locale,
                            Target = verbiage.Target,
                            Text = "",
                            VoiceFileId = null
                        };
                        targetList.Add(itemToAdd);
                    }
                }

                var responseOptionEditModel = new NotificationGraphNodeChoiceOptionViewModel()
                {
                    TargetLocale = TargetLocale,
                    ResponseStrategy = EditNotification.Options.ResponseStrategy,
                    Option = new NotificationGraphNodeChoiceOption()
                    {
                        Callbridge = null,
                        FollowupNode = null,
                        Type = NotificationGraphNodeChoiceOptionType.Generic,
                        Verbiage = targetList
                    },
                    CanRecord = !SelectedTarget.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase) && 
                                !SelectedTarget.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) && 
                                !SelectedTarget.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase),
                    CanHaveFollowup = !SelectedTarget.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase) && 
                                     !SelectedTarget.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) && 
                                     !SelectedTarget.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase)
                };

                // On save, the option is appended to the root options, so it takes the last index
                // everywhere.
                responseOptionEditModel.Save.Subscribe((Unit _) =>
                {
                    responseOptionsBool = true;
                    EditNotification.Graph.Root.Options.Add(responseOptionEditModel.Option);

                    if (EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast)
                    {
                        EditNotification.Graph.Root.Options.LastOrDefault().Success =
                            responseOptionEditModel.Option.Success;
                    }
                    
                    // While the new option is not marked edited, each non-Default target of this
                    // locale copies the Default text. Example: Default text "Yes" gives sms "Yes".
                    // This needs a Default entry for TargetLocale with non-empty text.
                    foreach (var verbiage in EditNotification.Graph.Root.Options.LastOrDefault().Verbiage)
                    {
                        
                        if (verbiage.Locale == TargetLocale && verbiage.Target != NotificationGraphVerbiageTargets.Default && !EditNotification.Graph.Root.Options.LastOrDefault().OptionEdited)
                        {
                            verbiage.Text = responseOptionEditModel.Option.Verbiage
                            .SingleOrDefault(x => x.Locale == TargetLocale && x.Target == NotificationGraphVerbiageTargets.Default && !string.IsNullOrEmpty(x.Text))
                            .Text;
                        }
                    }

                    foreach (var view in CarouselViewList)
                    {
                        var target = notificationHelper.ReverseTargetHumanization(view.Target);
                        // Fax and voicemail tabs get no option copy, which keeps their
                        // ResponseOptions empty.
                        switch(target)
                        {
                            case NotificationGraphVerbiageTargets.Fax:
                            case NotificationGraphVerbiageTargets.Voicemail:
                                break;
                            default:
                                //This is to filter the verbiage that is designated for the target
                                var tempVerbiageList = new List<NotificationGraphVerbiage>();
                                // Takes the first saved verbiage of this tab's locale, whatever
                                // its target.
                                tempVerbiageList.Add(responseOptionEditModel.Option.Verbiage.FirstOrDefault(x => x.Locale == view.Locale));

                                view.ResponseOptions.Add(new NotificationGraphNodeChoiceOption()
                                {
                                    Callbridge = responseOptionEditModel.Option.Callbridge,
                                    FollowupNode = responseOptionEditModel.Option.FollowupNode,
                                    Type = responseOptionEditModel.Option.Type,
                                    Success = EditNotification.Options.ResponseStrategy == NotificationResponseStrategy.Broadcast ? null : responseOptionEditModel.Option.Success,
                                    Verbiage = new List<NotificationGraphVerbiage>()
                                    {
                                        new NotificationGraphVerbiage()
                                        {
                                            // Text is always copied. The voice file only carries
                                            // over when that verbiage's target is this tab's
                                            // target. Example: if the first entry is Default and
                                            // the tab is sms, the text is copied and VoiceFileId
                                            // is null.
                                            HasVoiceFile = tempVerbiageList.FirstOrDefault().Target == target ? tempVerbiageList.FirstOrDefault().HasVoiceFile : false,
                                            Locale = tempVerbiageList.FirstOrDefault().Locale,
                                            Target = target,
                                            Text = tempVerbiageList.FirstOrDefault().Text,
                                            VoiceFileId = tempVerbiageList.FirstOrDefault().Target == target ? tempVerbiageList.FirstOrDefault().VoiceFileId : null,
                                        }
                                    }
                                });
                                break;
                        }

                    }
                    
                    // Points the selection at the new option, the last one in the selected tab.
                    SelectedResponseOptionId = CarouselViewList.Single(x => x.Target == SelectedTarget).ResponseOptions.Count - 1;

                    // Stores the notification once the graph and every tab have been updated.
                    _appState.SetState(EditNotification);
                })
                .DisposeWith(SubscriptionDisposables);
                
                await Navigate("notificationeditresponseoption", new Dictionary<string, object>() 
                    {
                        {"option", responseOptionEditModel},
                        {"isNew", true}
                    });
            });
            
            // Removes an option from the graph tree and the same position from every
            // option-capable tab, after confirmation.
            RemoveResponseOption = ReactiveCommand.CreateFromTask(async (NotificationGraphNodeChoiceOption option) =>
            {
                // The dialog title is the option's first verbiage text.
                var remove = await _userDialogs.ConfirmAsync(Resources.Strings.are_you_sure_you_want_to_remove_this_response_opti,
                    option.Verbiage.FirstOrDefault().Text, 
                    Resources.Strings.yes, 
                    Resources.Strings.no);

                if (remove)
                {
                    // The index is read before any removal, from the selected tab's list.
                    var optionIndex = CarouselViewList.Single(x => x.Target == SelectedTarget).ResponseOptions.IndexOf(option);
                    
                    RemoveOptions(EditNotification.Graph.Root.Options, option);
                    
                    foreach (var view in CarouselViewList.Where(x => x.CanHaveOptions).ToList())
                    {
                        // Tabs with empty lists are skipped. Any other tab must hold at least
                        // optionIndex + 1 entries.
                        if (view.ResponseOptions.Count > 0)
                        {
                            view.ResponseOptions.RemoveAt(optionIndex);
                        }
                    }

                    responseOptionsBool = EditNotification.Graph.Root.Options.Count > 0;
                }
            });

            // Opens playback with the voice file id. Nothing here changes state except CanRefresh.
            PlayAudio = ReactiveCommand.CreateFromTask(async (int? id) =>
            {
                CanRefresh = false;
                await Navigate("playaudio", new Dictionary<string, object>
                {
                    {"id", id}
                });
            });

        }

        /// <summary>
        /// Rebuilds each tab's option copies from the current root options, with fax and voicemail
        /// getting empty lists, and recomputes responseOptionsBool.
        /// </summary>
        public void RefreshOptions()
        {
            foreach(var tab in CarouselViewList)
            {
                var responseTemp = tab.Target.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase) || tab.Target.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase) ?
                    new ObservableCollectionFast<NotificationGraphNodeChoiceOption>() :
                    GetOptions(EditNotification.Graph.Root.Options, tab.Target, new ObservableCollectionFast<NotificationGraphNodeChoiceOption>());
                tab.ResponseOptions = responseTemp;
            }
            responseOptionsBool = EditNotification.Graph.Root.Options.Count > 0;
        }

        /// <summary>
        /// Adds Response <see cref="NotificationGraphNodeChoiceOption"/> from a List of <see cref="NotificationGraphNodeChoiceOption"/> in EditNotification to an <see cref="ObservableCollectionFast{NotificationGraphNodeChoiceOption}"/> that is passed in.
        /// </summary>
        private ObservableCollectionFast<NotificationGraphNodeChoiceOption> GetOptions(
            List<NotificationGraphNodeChoiceOption> options,
            string target, 
            ObservableCollectionFast<NotificationGraphNodeChoiceOption> list)
        {
            // Under broadcast, copies get Success = false. Otherwise they carry the graph option's
            // value.
            var isNotBroadcast = EditNotification.Options.ResponseStrategy != NotificationResponseStrategy.Broadcast;
            foreach (var option in options)
            {
                // Adds one copy per option, in the same order, which keeps indices aligned with
                // the root options. The verbiage list is new, but it holds the graph's own
                // verbiage objects, so text edits made through a copy also change the graph.
                list.Add(
                    new NotificationGraphNodeChoiceOption()
                    {
                        //Verbiage will be a list of 1 or 0 verbiage depending on if the target has custom target verbiage or not.
                        //If personPhone, landline, and cellPhone are the same then it will add a list of 1 if not there will be no verbiage created
                        Verbiage = option.Verbiage
                            .Where(x => x.Locale == TargetLocale && 
                                notificationHelper.HumanizeTargetType(x.Target) == target)
                            .Select(x => x)
                            .ToList(),
                        Callbridge = option.Callbridge,
                        Type = option.Type,
                        Success = isNotBroadcast ? option.Success : false,
                        FollowupNode = option.FollowupNode
                    });
                    // Marks the copy's last verbiage, which is the shared graph object, as having
                    // a voice file when it has an id.
                    var lastVerbiage = list.LastOrDefault()?.Verbiage?.LastOrDefault();
                    if (lastVerbiage != null)
                    {
                        lastVerbiage.HasVoiceFile = lastVerbiage.VoiceFileId != null;
                    }
            }
            return list;
        }

        /// <summary>
        /// Removes TargetLocale verbiage from every option and, through follow-up nodes, from the
        /// whole subtree. When removeLocale is true every target goes; otherwise only the given
        /// target does.
        /// </summary>
        private void RemoveTargetAndLocaleTypes(
            List<NotificationGraphNodeChoiceOption> options,
            NotificationGraphVerbiageTargets target,
            bool removeLocale)
        {
            // Iterates a snapshot of the list.
            foreach (var option in options.ToList())
            {
                if (options.Any(x => x == option))
                {
                    if (removeLocale)
                    {
                        option.Verbiage.RemoveAll(x => x.Locale == TargetLocale);
                    }
                    else
                    {
                        option.Verbiage.RemoveAll(x => x.Locale == TargetLocale && x.Target == target);
                    }
                    if (option.FollowupNode != null)
                    {
                        RemoveFollowupNodeRemoveTargetAndLocaleTypes(option.FollowupNode, target, removeLocale);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the follow-up node's own verbiage, then its freeform follow-up chain, then its
        /// options through RemoveTargetAndLocaleTypes. Together the two methods walk the whole
        /// tree.
        /// </summary>
        private void RemoveFollowupNodeRemoveTargetAndLocaleTypes(
            NotificationGraphNode followupNode,
            NotificationGraphVerbiageTargets target,
            bool removeLocale)
        {
            if (removeLocale)
            {
                followupNode.Verbiage.RemoveAll(x => x.Locale == TargetLocale);
            }
            else
            {
                followupNode.Verbiage.RemoveAll(x => x.Locale == TargetLocale && x.Target == target);
            }
            if (followupNode.FreeformFollowupNode != null)
            {
                RemoveFollowupNodeRemoveTargetAndLocaleTypes(followupNode.FreeformFollowupNode, target, removeLocale);
            }
            RemoveTargetAndLocaleTypes(followupNode.Options, target, removeLocale);
        }
        
        /// <summary>
        /// Removes the first option at this level that matches the given option. Callbridge,
        /// FollowupNode and Type must be equal under ==, and one of its verbiage entries must match
        /// the locale, target and text of the given option's first verbiage.
        /// </summary>
        private void RemoveOptions(
            List<NotificationGraphNodeChoiceOption> options,
            NotificationGraphNodeChoiceOption responseOption)
        {
            foreach (var option in options.ToList())
            {
                // Copies made by GetOptions hold the graph option's Callbridge and FollowupNode
                // values, so a tab's copy matches its graph option here.
                if (option.Callbridge == responseOption.Callbridge && option.FollowupNode == responseOption.FollowupNode && option.Type == responseOption.Type)
                {
                    //Checking whether the Verbiage for the option is a part of a list of verbiage that matches the locale, target, and also the text.
                    //In other words the option is one we want to remove
                    if (option.Verbiage.Any(x => x.Locale == responseOption.Verbiage.FirstOrDefault().Locale && 
                                                x.Target == responseOption.Verbiage.FirstOrDefault().Target &&
                                                x.Text == responseOption.Verbiage.FirstOrDefault().Text))
                    {
                        options.Remove(option);
                        // Stops only this level. Any caller up the recursion keeps looking in its
                        // remaining options.
                        return;
                    }
                }
                // Options that do not match are searched through their follow-up subtree.
                if (option.FollowupNode != null)
                {
                    RemoveFollowupNodeOptions(option.FollowupNode, responseOption);
                }
            }
        }
        
        /// <summary>
        /// Searches a follow-up node's freeform chain first, then its own options, for the option
        /// to remove.
        /// </summary>
        private void RemoveFollowupNodeOptions(
            NotificationGraphNode followupNode,
            NotificationGraphNodeChoiceOption responseOption)
        {
            
            if (followupNode.FreeformFollowupNode != null)
            {
                RemoveFollowupNodeOptions(followupNode.FreeformFollowupNode, responseOption);
            }
            RemoveOptions(followupNode.Options, responseOption);
        }
    }
}
