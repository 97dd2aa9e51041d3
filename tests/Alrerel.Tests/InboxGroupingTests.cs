/*
 * Signs bob in through ApiService against a freshly started server and loads the inbox view model.
 * The resulting groups are compared with the notifications fetched straight from the API.
 * ALREREL_SERVER is set before the ApiService is built from Config.BaseUrl, and the identity is
 * set before the load, so requests carry bob's token. RegisterObservables runs before
 * LoadItemsCommand executes.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.Settings;
using Acr.UserDialogs;
using Alrerel.Core;
using Alrerel.Server;
using Alrerel.Services;
using Alrerel.Settings;
using Alrerel.ViewModels;
using Xunit;

namespace Alrerel.Tests
{
    public class InboxGroupingTests
    {
        [Fact]
        public async Task InboxGroupsTheReceivedNotificationsByTheirGroupingAndShowsTheirAge()
        {
            await using var server = await AlrerelServer.StartAsync();
            Environment.SetEnvironmentVariable("ALREREL_SERVER", server.BaseUrl);
            var settings = new UserSettings(CrossSettings.Current, new TestAccountStore());
            settings.ResetEnvironment();
            var api = new ApiService(Config.BaseUrl, () => IdentityContext.Instance.GetToken(), new HttpClient(), settings, null);
            IdentityContext.Instance.Set((await api.LoginAsync("bob", "Alrerel2!", "US")).Single(), settings, null);
            var tracker = new TestTracker();
            var inbox = new InboxViewModel(tracker, null, api, new TokenHandler(api, tracker, settings, UserDialogs.Instance, null));
            inbox.RegisterObservables();

            await inbox.LoadItemsCommand.Execute();

            var received = await api.GetRecipientNotificationsAsync();
            // Group keys must match the distinct groupings in the order the notifications arrive,
            // and every notification must sit in the group of its own Grouping.
            Assert.Equal(received.Select(n => n.Grouping).Distinct(), inbox.GroupedNotifications.Select(g => g.Key));
            Assert.All(inbox.GroupedNotifications, group => Assert.All(group, n => Assert.Equal(group.Key, n.Grouping)));
            Assert.Equal(received.Count, inbox.GroupedNotifications.Sum(g => g.Count));
            var items = inbox.GroupedNotifications.SelectMany(g => g).ToList();
            var recent = items.Single(n => n.Title == "Building Evacuation");
            // A recent notification shows its local short time (format "t"). An older one shows
            // only its weekday name (format "dddd").
            Assert.Equal(recent.SentOn.ToLocalTime().ToString("t"), recent.SendOnFormatted);
            var older = items.Single(n => n.Title == "Severe Weather Alert");
            Assert.Equal(older.SentOn.ToString("dddd"), older.SendOnFormatted);
            Assert.True(inbox.HasData);
            Assert.Empty(tracker.Exceptions);
        }
    }
}
