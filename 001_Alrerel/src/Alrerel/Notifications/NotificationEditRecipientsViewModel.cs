/*
 * Runs the recipient step of notification editing. It splits the notification's recipients into
 * individual users and groups, lets the user add more to either set on another screen, and writes
 * both sets back to the notification. LoadItemsCommand must run first, because it creates both
 * sets; until then they are null and every other command and UpdateGroupHeaderCountText would fail
 * on them. Each change to a set goes through UpdateGroupHeaderCountText, which refreshes the
 * bracketed counts and rebuilds EditNotification.Recipients. NextStep writes the sets back once
 * more before moving on to the language screen.
 */
using System;
using System.Linq;
using Alrerel.Interfaces;
using Alrerel.Models;
using Acr.UserDialogs;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Collections.Generic;
using ReactiveUI;
using System.Reactive;
using Xamarin.Forms;
using Alrerel.Recipients;

namespace Alrerel.Notifications
{
    public class NotificationEditRecipientsViewModel : BaseNotificationViewModel
    {
        #region Services
        IApiService _apiService;
        IUserDialogs _userDialogs;
        #endregion

        #region Variables
        private HashSet<Recipient> _IndividualsSet;
        /// <summary>
        /// Writing this public field directly skips the change notification that the GroupsSet
        /// property raises.
        /// </summary>
        public HashSet<Recipient> _GroupsSet;
        private bool _Initialized;
        private bool _IsRecipientsValid;
        private string _GroupCountText;
        private string _IndividualCountText;
        private int _RecipientsCount;

        #endregion

        #region Constructor
        public NotificationEditRecipientsViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IAppState appState = null) : base(tracker, navigationService, appState)
        {
            _apiService = Resolve<IApiService>(apiService);
            _userDialogs = Resolve(userDialogs);

            Initialized = false;
            // These setters are private, so the values stay fixed; they match the two branches
            // SelectMoreRecipients takes.
            Individual = RecipientType.User;
            Group = RecipientType.GroupNormal;


            // Marks each recipient Selected. Users go to IndividualsSet and every other type goes
            // to GroupsSet. Entries the HashSet sees as equal are dropped, and because Recipients
            // is then rebuilt from the sets, the notification loses them too. For example, [user
            // A, group G, user B] gives counts "(1)" and "(2)", and Recipients becomes G followed
            // by A and B.
            LoadItemsCommand = ReactiveCommand.Create(() =>
            {
                IndividualsSet = new HashSet<Recipient>();
                GroupsSet = new HashSet<Recipient>();

                foreach (Recipient recipient in this.EditNotification.Recipients)
                {
                    recipient.Selected = true;

                    if (recipient.Type == RecipientType.User)
                    {
                        IndividualsSet.Add(recipient);
                    }
                    else
                    {
                        GroupsSet.Add(recipient);
                    }
                }
                UpdateGroupHeaderCountText();

                return true;
            });


            // StartWith(false) gives IsLoading a value before the first run.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);
            // Exceptions thrown while loading are routed to HandleException through
            // ThrownExceptions rather than ending the command.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true, true, false, false);
            });
            // Only a successful load emits true, so after a failure Initialized stays false.
            LoadItemsCommand.Subscribe(loaded =>
            {
                Initialized = loaded;
            });



            NextStep = ReactiveCommand.CreateFromTask(async () =>
            {
                // First, make the local notification be up to date since the user can navigate far away from this screen now
                UpdateNotificationRecipients();

                await NavigateNext("notificationcustomizelanguage");
            });


            // Single needs exactly one match in IndividualsSet, so the recipient passed in must be
            // one of the individuals.
            RecipientInfo = ReactiveCommand.CreateFromTask<Recipient>(async (recipient) =>
            {
                var options = new Dictionary<string, object>
                {
                    { "item", IndividualsSet.Single(x => x == recipient) }
                };
                await Navigate("recipientdetail", options);
            });


            // Select More recipients
            SelectMoreRecipients = ReactiveCommand.CreateFromTask<RecipientType>(async (type) =>
            {
                // Each call builds a new editor. Any type other than User is treated as the group
                // list with type GroupNormal.
                var editRecipients = new EditRecipientsInListViewModel();

                // Load current list
                if (type == RecipientType.User)
                {
                    editRecipients.List = IndividualsSet;
                    editRecipients.Type = RecipientType.User;
                } else
                {
                    editRecipients.List = GroupsSet;
                    editRecipients.Type = RecipientType.GroupNormal;
                }

                // The saved list is copied into a new set before the editor's list is cleared, so
                // the new set keeps the entries. Assigning a new set also raises the property
                // change. Each call adds one more subscription, and it is held until
                // SubscriptionDisposables is disposed.
                editRecipients.Save.Subscribe(_ =>
                {
                    if (editRecipients.Type == RecipientType.User)
                    {
                        IndividualsSet = new HashSet<Recipient>(editRecipients.List);
                    }
                    else
                    {
                        GroupsSet = new HashSet<Recipient>(editRecipients.List);
                    }

                    editRecipients.List.Clear();
                    
                    UpdateGroupHeaderCountText();

                }).DisposeWith(SubscriptionDisposables);

                var options = new Dictionary<string, object>
                {
                    { "edit", editRecipients },
                };

                await Navigate("addnewrecipients", options,
                    true, false, false, false, true);
                });
        }
        #endregion

        #region Functions
        /// <summary>
        /// Shows each count in brackets; for example, 3 groups gives "(3)". It also rewrites the
        /// notification, so both sets must already exist.
        /// </summary>
        public void UpdateGroupHeaderCountText()
        {
            GroupCountText = "(" + GroupsSet.Count + ")";
            IndividualCountText = "(" + IndividualsSet.Count + ")";

            UpdateNotificationRecipients();
        }

        /// <summary>
        /// Clears and refills Recipients with groups first, then individuals, so the notification
        /// mirrors the two sets. For example, 2 groups and 3 users give a RecipientsCount of 5.
        /// </summary>
        private void UpdateNotificationRecipients()
        {
            this.EditNotification.Recipients.Clear();
            this.EditNotification.Recipients.AddRange(GroupsSet);
            this.EditNotification.Recipients.AddRange(IndividualsSet);
            RecipientsCount = this.EditNotification.Recipients.Count;
        }
        #endregion


        #region Commands
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> NextStep { get; private set; }
        public ReactiveCommand<RecipientType, Unit> SelectMoreRecipients { get; private set; }
        public ReactiveCommand<Recipient, Unit> RecipientInfo { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Notifies only when a new set is assigned, not when the current set is changed with Add
        /// or Clear.
        /// </summary>
        public HashSet<Recipient> IndividualsSet
        {
            get
            {
                return _IndividualsSet;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IndividualsSet, value);
            }
        }

        public HashSet<Recipient> GroupsSet
        {
            get
            {
                return _GroupsSet;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _GroupsSet, value);
            }
        }

        public RecipientType Individual { get; private set; }
        public RecipientType Group { get; private set; }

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

        public bool IsRecipientsValid
        {
            get
            {
                return _IsRecipientsValid;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsRecipientsValid, value);
            }
        }

        public string GroupCountText
        {
            get
            {
                return _GroupCountText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _GroupCountText, value);
            }
        }

        public string IndividualCountText
        {
            get
            {
                return _IndividualCountText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IndividualCountText, value);
            }
        }

        /// <summary>
        /// Set only by UpdateNotificationRecipients, as the combined total of both sets.
        /// </summary>
        public int RecipientsCount
        {
            get
            {
                return _RecipientsCount;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _RecipientsCount, value);
            }
        }
        #endregion

        public RecipientHelper recipientHelper = new RecipientHelper();
    }
}
