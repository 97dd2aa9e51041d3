/*
 * Lets the user choose which locales an edited notification uses and, for each locale, which
 * delivery targets it uses. Every choice is written straight into the verbiage lists of
 * EditNotification's graph. InitiateProperties builds one LanguageModel per locale from the root
 * verbiage. LanguageSelected switches a locale on or off, and AddTargets opens a popup whose
 * result adds or removes per-target entries. Root edits go through EditVerbiage, and EditOptions
 * walks every choice option and follow-up node recursively, so the whole graph changes together;
 * NextStep hands the selected locales to the details step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Alrerel.Controls;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using Alrerel.Helpers;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    public class NotificationCustomizeLanguageViewModel : BaseNotificationViewModel
    {
        IApiService _apiService;
        IUserDialogs _userDialogs;
        private ObservableCollectionFast<LanguageModel> _LanguageCollection;
        bool _Initialized;
        bool _canNextStep;
        /// <summary>
        /// Turns target enum values into the display strings used in descriptions and in the data
        /// passed to the next step.
        /// </summary>
        private NotificationHelper notificationHelper = new NotificationHelper();

        public NotificationCustomizeLanguageViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IAppState appState = null) : base(tracker, navigationService, appState)
        {
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);
            Initialized = false;
            // Loading runs InitiateProperties synchronously and emits true, which the subscription
            // below copies into Initialized.
            LoadItemsCommand = ReactiveCommand.Create(() =>
            {
                InitiateProperties();
                return true;
            });

            // StartWith(false) gives IsLoading a value before the command has ever run.
            _isLoading = LoadItemsCommand.IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading);

            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));

            LoadItemsCommand.Subscribe(loaded => Initialized = loaded);

            NextStep = ReactiveCommand.CreateFromTask(async () =>
            {
                // CanNextStep is kept up to date by InitiateProperties and LanguageSelected.
                if (!CanNextStep) return;
                List<SelectedTargetsModel> langsAndTargs = new List<SelectedTargetsModel>();
                // The first selected language in collection order supplies both the locale and the
                // title passed on.
                string firstLocale = LanguageCollection.Where(x => x.Selected is true).FirstOrDefault().Id;
                string title = LanguageCollection.Where(x => x.Selected is true).FirstOrDefault().Name;
                foreach (LanguageModel lang in LanguageCollection.Where(x => x.Selected is true).ToList())
                {
                    // Only one entry is added per locale Id, even if two selected rows share that
                    // Id.
                    if (!langsAndTargs.Any(x => x.Locale == lang.Id))
                    {
                        langsAndTargs.Add(new SelectedTargetsModel
                        {
                            Locale = lang.Id,
                            DisplayName = lang.Name,
                            Targets = EditNotification.Graph.Root.Verbiage.Where(x => x.Locale == lang.Id).Select(x => notificationHelper.HumanizeTargetType(x.Target)).ToList()
                        });
                    }
                }
                // The three values are handed to NavigateNext under these keys.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "langsAndTargs", langsAndTargs },
                    { "locale", firstLocale },
                    { "title", title }
                };
                await NavigateNext("notificationeditdetails", parameters);
            });

            // Unlike load errors, NextStep errors are passed to HandleException with the extra
            // flag set to true.
            NextStep.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            // Takes a locale Id, finds its row and shows a MultipleChoicePopupPage for it.
            AddTargets = ReactiveCommand.CreateFromTask(async (string id) =>
            {
                LanguageModel language = LanguageCollection.SingleOrDefault(x => x.Id == id);
                var popup = new MultipleChoicePopupPage(language);
                // Each popup result pairs the target list with its selections (Item1) and a locale
                // string (Item2). Null results are ignored, and handling runs on the main thread
                // because bound properties change. The subscription lives in
                // SubscriptionDisposables.
                popup.SelectedItems.Where(p => p != null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(item =>
                {
                    // For example, with Email and Sms ticked the text is Strings._default followed
                    // by ", " and the two humanized names joined by ", ". With nothing ticked it
                    // is Strings._default alone.
                    language.Description = item.Item1.Any(x => x.Selected)
                    ? Strings._default + ", " + string.Join(", ", item.Item1.Where(x => x.Selected).Select(x => notificationHelper.HumanizeTargetType(x.Target)).ToArray())
                    : Strings._default;
                    language.Targets = item.Item1;
                    // Root verbiage is edited with isOption false and option verbiage with true,
                    // so Fax and Voicemail entries are never added under options.
                    EditVerbiage(EditNotification.Graph.Root.Verbiage, item.Item2, item.Item1, false);
                    EditOptions(EditNotification.Graph.Root.Options, item.Item2, item.Item1);
                })
                .DisposeWith(SubscriptionDisposables);
                await PopupNavigation.Instance.PushAsync(popup);
            });
        }

        /// <summary>
        /// Adds a Default-target entry with empty text when the locale has no entry yet, so
        /// AddTargetsToVerbiage always finds an entry of that locale to copy text from.
        /// </summary>
        private void EditVerbiage(List<NotificationGraphVerbiage> verbiage, string locale, List<TargetModel> targets, bool isOption) 
        {
            if (verbiage.Any(x => x.Locale == locale))
                AddTargetsToVerbiage(verbiage, locale, targets, isOption);
            else
            {
                verbiage.Add(new NotificationGraphVerbiage { Locale = locale, Target = NotificationGraphVerbiageTargets.Default, Text = string.Empty });
                AddTargetsToVerbiage(verbiage, locale, targets, isOption);
            }
        }

        /// <summary>
        /// For each target, a selected target with no entry for this locale gets one, and an
        /// unselected target loses every entry for this locale. The Default entry is touched only
        /// if Default appears in targets.
        /// </summary>
        private void AddTargetsToVerbiage(List<NotificationGraphVerbiage> verbiage, string locale, List<TargetModel> targets, bool isOption)
        {            
            foreach(TargetModel target in targets)
                if (target.Selected && !verbiage.Any(x => x.Locale == locale && x.Target == target.Target))
                {
                    if (isOption && (target.Target == NotificationGraphVerbiageTargets.Fax || target.Target == NotificationGraphVerbiageTargets.Voicemail))
                        continue;
                    // A new entry copies the text of the first entry for the locale, such as the
                    // empty Default entry EditVerbiage just added. If no entry for the locale
                    // exists, it copies the first Default-target entry of any locale.
                    string text = (verbiage.Any(x => x.Locale == locale)) ? verbiage.Find(x => x.Locale == locale).Text : verbiage.Find(x => x.Target == NotificationGraphVerbiageTargets.Default).Text;
                    verbiage.Add(new NotificationGraphVerbiage { Locale = locale, Target = target.Target, Text = text });
                }
                else if (!target.Selected && verbiage.Any(x => x.Locale == locale && x.Target == target.Target))
                    verbiage.RemoveAll(x => x.Locale == locale && x.Target == target.Target);
        }

        /// <summary>
        /// Goes depth-first: each option's follow-up node is edited before the option's own
        /// verbiage.
        /// </summary>
        private void EditOptions(List<NotificationGraphNodeChoiceOption> options, string locale, List<TargetModel> targets)
        {
            foreach (NotificationGraphNodeChoiceOption option in options)
            {
                if (option.FollowupNode != null)
                    EditFollowupNodeOptions(option.FollowupNode, locale, targets);

                EditVerbiage(option.Verbiage, locale, targets, true);
            }
        }

        /// <summary>
        /// Order is the freeform follow-up node first, then this node's verbiage, then its options,
        /// which can recurse back into this method.
        /// </summary>
        private void EditFollowupNodeOptions(NotificationGraphNode followupNode, string locale, List<TargetModel> targets)
        {
            if (followupNode.FreeformFollowupNode != null)
                EditFollowupNodeOptions(followupNode.FreeformFollowupNode, locale, targets);

            EditVerbiage(followupNode.Verbiage, locale, targets, true);
            EditOptions(followupNode.Options, locale, targets);            
        }

        /// <summary>
        /// Mirrors EditOptions, but drops every entry of the locale whatever its target, including
        /// Default.
        /// </summary>
        private void RemoveOptions(List<NotificationGraphNodeChoiceOption> options, string locale)
        {
            foreach (NotificationGraphNodeChoiceOption option in options)
            {
                if (option.FollowupNode != null)
                    RemoveFollowupNodeOptions(option.FollowupNode, locale);

                option.Verbiage.RemoveAll(x => x.Locale == locale);
            }
        }

        private void RemoveFollowupNodeOptions(NotificationGraphNode followupNode, string locale)
        {
            if (followupNode.FreeformFollowupNode != null)
                RemoveFollowupNodeOptions(followupNode.FreeformFollowupNode, locale);

            followupNode.Verbiage.RemoveAll(x => x.Locale == locale);
            RemoveOptions(followupNode.Options, locale);            
        }

        /// <summary>
        /// Replaces LanguageCollection with one row per locale in EditNotification.Locales. For
        /// example, a locale whose root verbiage holds Default and Email gets a description listing
        /// both humanized names, is selected and has Email ticked. A locale with no root verbiage
        /// shows Strings.not_in_use and stays unselected.
        /// </summary>
        public void InitiateProperties()
        {
            LanguageCollection = new ObservableCollectionFast<LanguageModel>();
            foreach (NotificationLocale lang in EditNotification.Locales)
            {
                var verbTargetsOnCurrentLocale = EditNotification.Graph.Root.Verbiage.Where(x => x.Locale == lang.Locale).Select(x => notificationHelper.HumanizeTargetType(x.Target)).ToList();
                LanguageModel langModel = new LanguageModel()
                {
                    Id = lang.Locale,
                    Name = lang.DisplayName,
                    Description = verbTargetsOnCurrentLocale.Count > 0 ? string.Join(", ", verbTargetsOnCurrentLocale) : Strings.not_in_use,
                    Selected = EditNotification.Graph.Root.Verbiage.Any(x => x.Locale == lang.Locale)
                };
                // Single returns the loop's own TargetModel, because the LanguageModel constructor
                // adds each target value once.
                foreach (TargetModel target in langModel.Targets)
                {
                    if (EditNotification.Graph.Root.Verbiage.Any(x => x.Locale == lang.Locale && x.Target == target.Target))
                        langModel.Targets.Single(x => x.Target == target.Target).Selected = true;
                }
                // This method only ever sets CanNextStep to true, never back to false.
                if (langModel.Selected)
                    CanNextStep = true;

                LanguageCollection.Add(langModel);
            }
        }

        /// <summary>
        /// Toggles the selection of the row with this Id and applies the change to the whole graph.
        /// </summary>
        public void LanguageSelected(string id)
        {
            LanguageModel lang = LanguageCollection.SingleOrDefault(x => x.Id == id);
            if (lang.Selected is true)
            {
                // Deselecting clears every target tick and removes the locale's verbiage from the
                // root and from every option and follow-up node.
                lang.Selected = false;
                lang.Description = Strings.not_in_use;
                foreach (TargetModel target in lang.Targets) 
                    target.Selected = false;
                EditNotification.Graph.Root.Verbiage.RemoveAll(x => x.Locale == lang.Id);
                RemoveOptions(EditNotification.Graph.Root.Options, lang.Id);
                // If no option keeps any verbiage in any locale, the root option list is replaced
                // with an empty list.
                if (!EditNotification.Graph.Root.Options.Any(x => x.Verbiage.Count > 0))
                    EditNotification.Graph.Root.Options = new List<NotificationGraphNodeChoiceOption>();
            }
            else
            {
                // Selecting reuses the row's current ticks, which are all cleared after a
                // deselect. In that case only the empty Default entry is added to the root and to
                // each option and follow-up node.
                lang.Selected = true;
                lang.Description = Strings._default;
                EditVerbiage(EditNotification.Graph.Root.Verbiage, lang.Id, lang.Targets, false);
                EditOptions(EditNotification.Graph.Root.Options, lang.Id, lang.Targets);
            }
            // Recomputed from scratch, so deselecting the last language turns the next step off.
            CanNextStep = LanguageCollection.Any(x => x.Selected is true);
        }

        public ObservableCollectionFast<LanguageModel> LanguageCollection { get { return _LanguageCollection; } set { this.RaiseAndSetIfChanged(ref _LanguageCollection, value); } }

        /// <summary>
        /// Emits true when InitiateProperties finishes; that value becomes Initialized.
        /// </summary>
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> RefreshItems { get; private set; }

        public ReactiveCommand<Unit, Unit> NextStep { get; private set; }

        /// <summary>
        /// The parameter is the Id of the language whose targets are edited.
        /// </summary>
        public ReactiveCommand<string, Unit> AddTargets { get; private set; }

        public bool Initialized
        {
            get => _Initialized;
            set
            {
                this.RaiseAndSetIfChanged(ref _Initialized, value);
            }
        }

        public bool CanNextStep
        {
            get => _canNextStep;
            set
            {
                this.RaiseAndSetIfChanged(ref _canNextStep, value);
            }
        }
    }

    /// <summary>
    /// One locale row. The constructor seeds Targets with seven target values, all unselected, in a
    /// fixed order; Default is not among them.
    /// </summary>
    public class LanguageModel : BaseModel
    {
        public LanguageModel()
        {
            Targets = new List<TargetModel>();
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.DesktopAlert, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.Email, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.EmailHtml, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.Fax, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.Phone, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.Sms, Selected = false });
            Targets.Add(new TargetModel { Target = NotificationGraphVerbiageTargets.Voicemail, Selected = false });
        }

        private string id;
        public string Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private string description;
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        private bool selected;
        public bool Selected
        {
            get => selected;
            set => SetProperty(ref selected, value);
        }

        private List<TargetModel> targets;
        public List<TargetModel> Targets
        {
            get => targets;
            set => SetProperty(ref targets, value);
        }
    }

    /// <summary>
    /// Pairs one delivery target with whether the user ticked it; lists of these feed EditVerbiage
    /// and AddTargetsToVerbiage.
    /// </summary>
    [Serializable]
    public class TargetModel : BaseModel
    {
        private NotificationGraphVerbiageTargets target;

        public NotificationGraphVerbiageTargets Target
        {
            get => target;
            set => SetProperty(ref target, value);
        }

        private bool selected;

        public bool Selected
        {
            get => selected;
            set => SetProperty(ref selected, value);
        }
    }

    /// <summary>
    /// Per-locale summary handed to the next step, with targets already turned into display
    /// strings; the constructor starts Targets as an empty list.
    /// </summary>
    public class SelectedTargetsModel : BaseModel
    {
        public SelectedTargetsModel()
        {
            Targets = new List<string>();
        }

        private string locale;
        public string Locale
        {
            get => locale;
            set => SetProperty(ref locale, value);
        }

        private string displayName;
        public string DisplayName
        {
            get => displayName;
            set => SetProperty(ref displayName, value);
        }

        private List<string> targets;
        public List<string> Targets
        {
            get => targets;
            set => SetProperty(ref targets, value);
        }
    }
}
