/*
 * Shows the recipients of one report response, received as the "item" navigation parameter.
 * Tapping a recipient builds a Recipient from the tapped id and the matching recipient's name,
 * then navigates to "recipientdetail" with it as "item".
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.Services;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;

namespace Alrerel.Reports
{
    public class ReportResponseListViewModel : BaseViewModel
    {
        
        
        /// <summary>
        /// Null when navigation parameters are missing or have no "item" key; otherwise the value
        /// is cast to ReportResponse.
        /// </summary>
        public ReportResponse ReportResponse => (NavigationParameters?.ContainsKey("item") ?? false) ? (ReportResponse)NavigationParameters["item"] : null;

        IApiService _apiService;
        IUserDialogs _userDialogs;


        public ReportResponseListViewModel(
        ITracker tracker = null,
        INavigationService navigationService = null,
        IUserDialogs userDialogs = null,
        IApiService apiService = null) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {


            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);

            RecipientInfoCommand = ReactiveCommand.CreateFromTask<string>(async id =>
            {
                // The name is taken from the first recipient in this response whose Id equals the
                // tapped id. Only Id and Name are set on the new object.
                var person = new Recipient()
                {
                    Id = id,
                    Name = ReportResponse.Recipients.Find(x => x.Id == id).Name
                };

                await Navigate("recipientdetail", new Dictionary<string, object>
                {
                    ["item"] = person
                });
            });
        }

        public ReactiveCommand<string, Unit> RecipientInfoCommand { get; set; }
    }
}
