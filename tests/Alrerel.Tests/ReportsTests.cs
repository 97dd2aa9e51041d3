/*
 * Tests the reports pages an initiator reads from the menu, using data seeded directly into the
 * server's store. Send creates a report through NotificationLogic and records two answers, so each
 * report starts with known figures. OpenReports signs in and opens the list, and Search filters it
 * until exactly one title remains. The tests then check the detail page's figures, chart, response
 * lists, termination, paging and group reports. AnswerAs goes through the server's HTTP API with a
 * freshly issued token, to show that a terminated notification refuses answers. Report and Entry
 * look records up across every org of the cloud environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Reports;
using Alrerel.Resources;
using Alrerel.Server;
using Alrerel.UI.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alrerel.Tests
{
    // Job 14: reports, read by Alice (an initiator) from the menu.
    public class ReportsTests
    {
        [Fact]
        public Task AnAnsweredNotificationsReportShowsItsFiguresChartAndResponders() => PhoneSteps.WithServer(server =>
        {
            // Seeds a report with one answer for each of the two choices before the phone opens
            // the list.
            Send(server, "Ward 7 Cover");
            using var phone = OpenReports();
            Search(phone, "Ward 7", "Ward 7 Cover");
            phone.Tap("* Ward 7 Cover");
            phone.Shows("[ReportDetailPage]");

            var screen = phone.Screen();
            Assert.Contains("== [0] < Ward 7 Cover [ReportDetailPage] ==", screen);
            // The chart legend gives each response colour with its count and share: one of two
            // answers each, so 50% apiece.
            Assert.Contains("] #2ECC71 1 (50%)  #E74C3C 1 (50%)\n", screen);
            Assert.Contains("] I can cover {● #2ECC71}\n", screen);
            Assert.Contains("] I cannot cover {● #E74C3C}\n", screen);
            var report = phone.Run(() => Visible<ReportDetailPage>().ViewModel);
            // The chart entries hold the raw count for each response, one each.
            Assert.Equal(new[] { 1f, 1f }, report.ChartValues.Select(e => e.Value.Value));
            // Of seven recipients, two have answered and five have not. The contacted and
            // not-contacted counts split the same seven as three and four.
            Assert.Equal((7, 2, 5, 3, 4), (report.Report.TotalRecipients, report.Report.TotalResponded, report.Report.TotalNotResponded,
                report.Report.TotalContacted, report.Report.TotalNotContacted));
            // TotalResponses is held as a string on the view model.
            Assert.Equal("2", report.TotalResponses);

            // The running indicator lies over the responses until the load has ended.
            Assert.True(phone.WaitFor(s => !s.Contains("(loading...)")), phone.Screen());
            // Tapping a response's label opens the list of who gave it, with the count in the
            // title.
            phone.Tap("] I can cover");
            phone.Shows("== [0] < I can cover (1) [ReportResponseListPage] ==");
            Assert.Contains("] * Frank Miller\n", phone.Screen());
            // The other responder chose the other answer, so they must not be listed here.
            Assert.DoesNotContain("Grace Lee", phone.Screen());
            // Its rows cannot be selected: the list renderer took the highlight off the native list.
            Assert.Equal(Android.Resource.Color.Transparent, phone.Run(() =>
                ((ListViewRenderer)Platform.GetRenderer(Visible<ReportResponseListPage>().FindByName<ListView>("NotContactedList"))).Control.Selector.ResourceId));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task TerminatingAsksFirstThenClosesTheNotificationSoALaterAnswerIsRefused() => PhoneSteps.WithServer(async server =>
        {
            var id = Send(server, "Ward 7 Cover");
            using var phone = OpenReports();
            Search(phone, "Ward 7", "Ward 7 Cover");
            phone.Tap("* Ward 7 Cover");
            phone.Shows($"( {Strings.terminate} )");
            phone.Tap($"( {Strings.terminate} )");
            phone.Shows($"!! Confirm: Ward 7 Cover - {Strings.are_you_sure_you_wish_to_terminate_this_notificati}");
            // Cancelling the confirmation must leave the report open, so CompletedOn stays null in
            // the store.
            phone.Do("answer " + Strings.cancel);
            Assert.Null(server.Store.Read(st => Report(st, id).CompletedOn));

            phone.Tap($"( {Strings.terminate} )");
            phone.Do("answer " + Strings.terminate);
            // After confirming, the status reads completed and the Terminate button is gone.
            phone.Shows($"[1] {Strings.completed}\n");
            Assert.DoesNotContain($"( {Strings.terminate} )", phone.Screen());
            var completed = server.Store.Read(st => Report(st, id).CompletedOn);
            Assert.NotNull(completed);
            // The completion time the page holds, converted to UTC, must equal the one the store
            // recorded.
            Assert.Equal(completed, phone.Run(() => Visible<ReportDetailPage>().ViewModel.Report.CompletedOn?.ToUniversalTime()));

            // An answer sent afterwards to the server's response endpoint comes back with success
            // false. The entry of person p2 keeps no response.
            Assert.Contains("\"success\":false", await AnswerAs(server, "bob", id, 1));
            Assert.Null(server.Store.Read(st => Entry(st, id, "p2").Response));
            Assert.Empty(phone.Crashes);
        });

        [Fact]
        public Task SearchingByPartOfATitleListsOnlyTheReportsThatMatch() => PhoneSteps.WithServer(server =>
        {
            Send(server, "Ward 7 Cover");
            using var phone = OpenReports();
            // Waits until a seeded report is listed before searching, so the filter runs against a
            // loaded list.
            Assert.True(phone.WaitFor(s => Rows(s).Contains("Building Evacuation")), phone.Screen());

            // A fragment from the middle of the title is enough to match.
            Search(phone, "ard 7", "Ward 7 Cover");
            // The search bar renderer's underline and close icon on the native search view.
            var (underline, close) = phone.Run(() =>
            {
                // Reaches the native search view through the SearchBarRenderer of the page's
                // searchEntry. Its close button is found by the platform id search_close_btn.
                var view = ((SearchBarRenderer)Platform.GetRenderer(Visible<ReportsListPage>().FindByName<SearchBar>("searchEntry"))).Control;
                var button = (Android.Widget.ImageView)view.FindViewById(view.Resources.GetIdentifier("android:id/search_close_btn", null, null));
                return (view.Background.ResourceId, button.Drawable.ResourceId);
            });
            // The renderer must have set the underline as the background and its own drawable on
            // the close button.
            Assert.Equal((Resource.Drawable.underline_black_thin, Resource.Drawable.delete1), (underline, close));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task TheListLoadsPageByPageAsItScrolls() => PhoneSteps.WithServer(server =>
        {
            // Thirty extra reports make the list fetch more pages as it is scrolled.
            for (var i = 0; i < 30; i++)
            {
                Send(server, $"Drill {i:00}");
            }
            using var phone = OpenReports();
            // The first load shows at least 25 rows.
            Assert.True(phone.WaitFor(s => Rows(s).Count >= 25), phone.Screen());

            // The user scrolls to the last row (again, should the list reload meanwhile) until no more come.
            Assert.True(phone.WaitFor(s =>
            {
                // Each poll scrolls to the current last item, so every fetched page triggers the
                // next one, also after a reload.
                phone.Run(() =>
                {
                    var list = Visible<ReportsListPage>().Descendants().OfType<ListView>().Single();
                    list.ScrollTo(list.ItemsSource.Cast<object>().LastOrDefault(), ScrollToPosition.End, false);
                });
                // The end is reached when 34 rows are listed, the 30 sent here among them, and the
                // last one is this seeded title.
                return Rows(s).Count == 34 && Rows(s).Last() == "Severe Weather Alert";
            }), phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AGroupReportListsItsNotificationsAndOpensTheirReports() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenReports();
            // The lower-case search text still finds the capitalised group report.
            Search(phone, "portland", "Portland Morning Checks");
            phone.Tap("* Portland Morning Checks");
            phone.Shows("[GroupReportDetailPage]");
            // A group report lists the notifications sent under it, and each of them opens its own
            // report.
            Assert.Contains("* IT Outage", phone.Screen());

            phone.Tap("* Facilities Check");
            phone.Shows("== [0] < Facilities Check [ReportDetailPage] ==");
            // The opened report shows its response with the response's colour.
            Assert.Contains("] Not done {● #E74C3C}\n", phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        // Alice sends the shift cover request under its own title; Frank can cover, Grace cannot. Returns the report's id.
        private static string Send(RunningServer server, string title) => server.Store.Read(st =>
        {
            // The template t2 is deep-cloned, so changing its title leaves the org's stored
            // template unchanged.
            var env = st.Env("cloud");
            var org = env.Orgs.First(o => o.Name == "Northwind Health");
            var template = (JsonObject)org.Template("t2").DeepClone();
            template["title"] = title;
            // Initiates as the account with username alice, with no extra values and at the
            // current UTC time. The out result is discarded.
            var report = NotificationLogic.Initiate(st, org, env.Accounts.First(a => a.Username == "alice"), template,
                new Dictionary<string, string>(), null, false, DateTime.UtcNow, out _);
            // Persons p6 and p7 answer the first and second choices, which gives the one-each
            // figures checked above.
            NotificationLogic.Answer(Entry(st, report.Id, "p6"), 1, null, DateTime.UtcNow);
            NotificationLogic.Answer(Entry(st, report.Id, "p7"), 2, null, DateTime.UtcNow);
            return report.Id;
        });

        /// <summary>
        /// First throws if no report in any org has the id.
        /// </summary>
        private static ReportRecord Report(Store st, string id) => st.Env("cloud").Orgs.SelectMany(o => o.Reports).First(r => r.Id == id);

        /// <summary>
        /// Finds the inbox entry of one recipient for one report. It throws if there is none.
        /// </summary>
        private static InboxEntry Entry(Store st, string reportId, string personId) =>
            st.Env("cloud").Orgs.SelectMany(o => o.Inbox).First(e => e.ReportId == reportId && e.RecipientId == personId);

        // The answer a recipient's phone sends to the server.
        private static async Task<string> AnswerAs(RunningServer server, string username, string reportId, int response)
        {
            // Issues a session for the account and reads its accessToken from the session's JSON
            // form. The id sent later is the inbox entry's id, not the report's.
            var (token, notificationId) = server.Store.Read(st =>
            {
                var env = st.Env("cloud");
                var account = env.Accounts.First(a => a.Username == username);
                var session = JsonSerializer.SerializeToElement(st.Issue(env, account));
                return (session.GetProperty("accessToken").GetString(), Entry(st, reportId, account.PersonId).Id);
            });
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // PUTs to the cloud environment's response endpoint. The anonymous object's property
            // names become the JSON fields. The raw reply body is returned for the caller to
            // inspect.
            var reply = await http.PutAsJsonAsync($"{server.BaseUrl}/cloud/api/notifications/response", new { notificationId, response });
            return await reply.Content.ReadAsStringAsync();
        }

        private static Phone OpenReports()
        {
            // Signs in, opens Reports from the menu and waits for the list page.
            var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.reports_capitalized);
            phone.Shows("[ReportsListPage]");
            return phone;
        }

        // Types into the search bar and waits until exactly the report titled so is listed.
        private static void Search(Phone phone, string text, string title)
        {
            phone.Type("] search", text);
            // SequenceEqual with a one-element array requires the title to be the only row.
            Assert.True(phone.WaitFor(s => Rows(s).SequenceEqual(new[] { title })), phone.Screen());
        }

        /// <summary>
        /// Keeps every line containing "] * " and takes the text after that marker and before any "
        /// | ". For example, "[4] * Ward 7 Cover | 2" yields "Ward 7 Cover".
        /// </summary>
        private static List<string> Rows(string screen) =>
            screen.Split('\n').Where(l => l.Contains("] * ")).Select(l => l.Split("] * ")[1].Split(" | ")[0]).ToList();

        private static T Visible<T>() where T : Page => (T)((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Last();
    }
}
