/*
 * Checks that every route in the navigation service's registry builds a page bound to its view
 * model. The test signs in and puts a minimal notification into the app state. It then reads the
 * private static _viewRegistry by reflection and calls CreateView for each key. Routes listed in
 * _parameters get the values their callers pass; every other route gets null parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Recipients;
using Alrerel.Services;
using Alrerel.ViewModels;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace Alrerel.Tests
{
    public class RouteTests
    {
        // What the callers of these routes hand them.
        private static readonly Dictionary<string, Dictionary<string, object>> _parameters = new Dictionary<string, Dictionary<string, object>>
        {
            ["addnewrecipients"] = new Dictionary<string, object> { { "edit", new EditRecipientsInListViewModel { List = new HashSet<Recipient>(), Type = RecipientType.User } } },
            ["recipientsingroup"] = new Dictionary<string, object> { { "item", new Recipient { Name = "Nurses" } } }
        };

        [Fact]
        public Task EveryRouteCreatesItsPageAndViewModelThroughTheNavigationService() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            var navigation = Locator.Current.GetService<INavigationService>();
            // A notification whose graph has an empty root node is set as the app state, so pages
            // that read the current notification can be built.
            phone.Run(() => Locator.Current.GetService<IAppState>().SetState(new Notification { Graph = new NotificationGraph { Root = new NotificationGraphNode() } }));
            var registry = (IDictionary)typeof(NavigationService).GetField("_viewRegistry", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var routes = registry.Keys.Cast<string>().ToList();
            // Pins the route count at 41, so adding or removing a route means updating this
            // number.
            Assert.Equal(41, routes.Count);

            foreach (var route in routes)
            {
                // GetValueOrDefault leaves Parameters null for routes without an entry in
                // _parameters.
                var view = phone.Run(() => navigation.CreateView(new Actions.NavigateAction(route) { Parameters = _parameters.GetValueOrDefault(route) }));
                var page = Assert.IsAssignableFrom<Page>(view);
                // The view's ViewModel must be a BaseViewModel and the very instance set as the
                // page's BindingContext.
                Assert.Same(Assert.IsAssignableFrom<BaseViewModel>(view.ViewModel), page.BindingContext);
            }
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });
    }
}
