/*
 * Lists the stored accounts and acts on the one the user picks. ChooseAccount first sets the
 * chosen account as the current identity. It then registers push for that account's environment,
 * and finally navigates to main. Exceptions from any of these steps surface through
 * ThrownExceptions and go to HandleException.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Alrerel.Core;
using Alrerel.Interfaces;
using Alrerel.Models;
using ReactiveUI;

namespace Alrerel.ViewModels
{
    public class ChooseAccountViewModel : BaseViewModel
    {
        private readonly IUserSettings _userSettings;
        private readonly IPushService _pushService;

        public ChooseAccountViewModel(ITracker tracker, INavigationService navigationService, IUserSettings userSettings, IPushService pushService)
            : base(tracker, navigationService)
        {
            _userSettings = userSettings;
            _pushService = pushService;
            Title = Resources.Strings.account;
            // A null saved list becomes an empty one, so the page binds to an empty list instead
            // of null.
            Accounts = _userSettings.Accounts ?? new List<AuthModel>();

            ChooseAccount = ReactiveCommand.CreateFromTask(async (AuthModel account) =>
            {
                // The identity is set first, before push registration and navigation run.
                IdentityContext.Instance.Set(account, _userSettings, _tracker);
                await _pushService.RegisterAsync(account.Profile.Environment).ConfigureAwait(false);
                await Navigate("main", null, true, true);
            });
            // Routes the command's exceptions to HandleException with true. In ReactiveUI, an
            // unobserved ThrownExceptions stream would rethrow them.
            ChooseAccount.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));
        }

        public IEnumerable<AuthModel> Accounts { get; }

        public ReactiveCommand<AuthModel, Unit> ChooseAccount { get; }
    }
}
