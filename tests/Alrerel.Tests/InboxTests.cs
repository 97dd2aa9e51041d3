/*
 * Drives a simulated phone through the inbox and through answering the Building Evacuation
 * notification. This covers plain options, the call bridge, follow-up questions and a notification
 * closed on the server while it is open on the phone. Open signs in and opens that notification.
 * Rows extracts inbox rows from the screen text, and Entry reads the user's own copy of a
 * notification from the server store. Assertions compare the screen text with what the server
 * holds after each answer.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Droid.Renderers;
using Alrerel.Notifications;
using Alrerel.Resources;
using Alrerel.Server;
using Alrerel.Services;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alrerel.Tests
{
    // Jobs 4 and 5: the inbox, and reading and answering a notification (options, call bridge, follow-up questions).
    public class InboxTests
    {
        private const string Evacuation = "Building Evacuation";

        [Fact]
        public Task TheInboxShowsTheSignedInUsersOwnNotifications() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("bob", "Alrerel2!");
            // Splits the titles in bob's organisation inbox into those addressed to bob's person
            // and those addressed to anyone else.
            var (mine, others) = server.Store.Read(st =>
            {
                var bob = Account(st, "bob");
                var inbox = st.Env("cloud").OrgOf(bob).Inbox;
                return (inbox.Where(e => e.RecipientId == bob.PersonId).Select(e => e.Title).ToList(),
                    inbox.Where(e => e.RecipientId != bob.PersonId).Select(e => e.Title).ToList());
            });
            phone.Shows(mine[0]);

            var rows = Rows(phone);
            // A row's columns are separated by " | ", with the title third. Bob's rows must hold
            // exactly his titles, in any order.
            Assert.Equal(mine.OrderBy(t => t), rows.Select(r => r.Split(" | ")[2]).OrderBy(t => t));
            // At least one title is sent only to others, so the next check really proves they are
            // hidden.
            Assert.NotEmpty(others.Except(mine));
            Assert.All(others.Except(mine), title => Assert.DoesNotContain(title, phone.Screen()));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AnsweringWithAnOptionSendsItWithThePositionAndShowsItAnswered() => PhoneSteps.WithServer(server =>
        {
            using (var phone = Open("alice", "Alrerel1!"))
            {
                var screen = phone.Screen();
                Assert.Contains($"== [0] < {Evacuation} [NotificationPage] ==", screen);
                Assert.Contains("] Alice Morgan\n[3] Building Evacuation\n[4] AM {", screen);
                Assert.Contains("[5] Evacuate Tower A now and go to the North lot", screen);
                // Runs inside the app to read the colour the Android renderer painted behind the
                // initials. That colour must equal InitiatorColor converted to an Android colour.
                var (colour, drawn) = phone.Run(() =>
                {
                    // The open NotificationPage is the last page on the Detail navigation stack of
                    // the FlyoutPage.
                    var page = (NotificationPage)((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Last();
                    var initials = page.Descendants().OfType<RoundedLabel>().Single();
                    var background = (GradientDrawable)((RoundedLabelRenderer)Platform.GetRenderer(initials)).Background;
                    return (Color.FromHex(page.ViewModel.NotificationDetail.InitiatorColor).ToAndroid(), background.Color);
                });
                Assert.Equal(colour, drawn);

                // Choosing an option asks for confirmation first, then asks for location. The
                // option is shown as answered only after both are accepted.
                phone.Tap("I am safe");
                Assert.Contains($"!! Confirm: {Strings.confirm_response} - I am safe [{Strings.ok}] [{Strings.cancel}]", phone.Screen());
                phone.Do($"answer {Strings.ok}");
                phone.Do("answer allow");
                phone.Shows("] I am safe {");
                Assert.DoesNotContain(Strings.please_select_a_response_option, phone.Screen());

                var entry = Entry(server, "alice", Evacuation);
                // Response holds the option's index and ResponseText its text. Lat and Lng hold
                // the position the phone reported once location was allowed.
                Assert.Equal(1, entry.Response);
                Assert.Equal("I am safe", entry.ResponseText);
                Assert.Equal(40.7128, entry.Lat);
                Assert.Equal(-74.0060, entry.Lng);

                // Back on the inbox, a pull reads the answer from the server.
                phone.Do("back");
                // Until the pull, the inbox row keeps its old status. Only the pull brings
                // Responded back from the server.
                Assert.EndsWith("| In Progress", Rows(phone).Single(r => r.Contains($"| {Evacuation} |")));
                phone.Do("pull");
                Assert.EndsWith("| Responded", Rows(phone).Single(r => r.Contains($"| {Evacuation} |")));
                Assert.Empty(phone.Crashes);
            }
            return Task.CompletedTask;
        });

        [Fact]
        public Task TheCallBridgeCallsItsNumberOnlyOnceConfirmedAndWithoutAPositionWhenLocationIsDenied() => PhoneSteps.WithServer(server =>
        {
            using var phone = Open("alice", "Alrerel1!");
            phone.Tap("Join the call bridge");
            // Cancelling the confirmation sends nothing and dials nothing, so the prompt stays and
            // Response stays null.
            phone.Do($"answer {Strings.cancel}");
            Assert.Contains(Strings.please_select_a_response_option, phone.Screen());
            Assert.Null(Entry(server, "alice", Evacuation).Response);

            phone.Tap("Join the call bridge");
            phone.Do($"answer {Strings.ok}");
            phone.Do("answer deny");
            phone.Shows("] Join the call bridge {");
            // After OK and a denied location prompt, the number is dialled exactly once and the
            // answer is stored with Response 2 and no latitude.
            Assert.Single(phone.Events, "[phone] calling 15555550142");
            var entry = Entry(server, "alice", Evacuation);
            Assert.Equal(2, entry.Response);
            Assert.Null(entry.Lat);

            phone.Tap("Join the call bridge");
            // Tapping the already-answered call bridge dials again without a dialog, giving two
            // calls in total.
            Assert.Equal(2, phone.Events.Count(e => e == "[phone] calling 15555550142"));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AnAnswerToANotificationClosedMeanwhileIsRefusedAndNotShownAnswered() => PhoneSteps.WithServer(server =>
        {
            using var phone = Open("alice", "Alrerel1!");
            var report = Entry(server, "alice", Evacuation).ReportId;
            server.Store.Read(st =>
            {
                var org = st.Env("cloud").OrgOf(Account(st, "alice"));
                // Closes the notification's report on the server while the phone still shows it
                // open and unanswered.
                NotificationLogic.Terminate(org, org.Reports.Single(r => r.Id == report), DateTime.UtcNow);
                return 0;
            });

            phone.Tap("I am safe");
            phone.Do($"answer {Strings.ok}");
            phone.Do("answer allow");
            // The refused answer raises an error toast, keeps the prompt on screen and leaves
            // Response null on the server.
            Assert.Contains("[toast] " + Strings.error_updating_response, phone.Events);
            Assert.Contains(Strings.please_select_a_response_option, phone.Screen());
            Assert.Null(Entry(server, "alice", Evacuation).Response);
            // Reopened, the inbox reads the unanswered closed notification as Closed.
            phone.FromMenu(Strings.inbox_capitalized);
            phone.Shows($"| {Evacuation} |");
            Assert.EndsWith("| Closed", Rows(phone).Single(r => r.Contains($"| {Evacuation} |")));
            return Task.CompletedTask;
        });

        [Fact]
        public Task FollowUpsGoQuestionByQuestionWithThePagesChecksAndAllAnswersReachTheServer() => PhoneSteps.WithServer(server =>
        {
            using var phone = Open("alice", "Alrerel1!");
            phone.Tap("I need help");
            phone.Shows("[NotificationFollowupPage]");
            Assert.Contains("] What help do you need?\n", phone.Screen());
            // Next stays hidden until an option is picked.
            Assert.DoesNotContain("( Next )", phone.Screen());
            phone.Tap("Medical");
            phone.Tap("( Next )");

            phone.Shows("] Describe your injury\n");
            phone.Type("editor", new string('x', 120));
            // The editor keeps only the first 100 of the 120 characters typed, leaving 0
            // remaining.
            Assert.Contains($"editor \"{new string('x', 100)}\"", phone.Screen());
            Assert.Contains("] 0 of 100 characters remaining", phone.Screen());
            phone.Type("editor", "Twisted ankle on the stairs");
            // "Twisted ankle on the stairs" is 27 characters, so 100 - 27 = 73 remain.
            Assert.Contains("] 73 of 100 characters remaining", phone.Screen());
            phone.Tap("( Next )");

            phone.Shows("] Call-back number\n");
            phone.Type("entry", "555");
            // "555" is not accepted as a call-back number, so Next stays hidden until the 11-digit
            // number is typed.
            Assert.DoesNotContain("( Next )", phone.Screen());
            phone.Type("entry", "15555550188");
            phone.Tap("( Next )");

            phone.Shows("] When can we reach you?\n");
            phone.Tap("entry");
            phone.Do("answer 14:30");
            // The time picker's "14:30" is displayed as "02:30 PM", while the server receives
            // "14:30".
            Assert.Contains("entry \"02:30 PM\"", phone.Screen());
            phone.Tap("( Submit )");
            phone.Do("answer allow");

            phone.Shows("== [0] ≡ Inbox [InboxPage] ==");
            phone.Shows($"| {Evacuation} |");
            Assert.EndsWith("| Responded", Rows(phone).Single(r => r.Contains($"| {Evacuation} |")));
            var entry = Entry(server, "alice", Evacuation);
            // Answers are stored in the order they were given. First come the two chosen options
            // as indexes (3, then 1), then the three typed answers as text.
            Assert.Equal(new[] { new ChosenResponse(3, null), new ChosenResponse(1, null), new ChosenResponse(null, "Twisted ankle on the stairs"),
                new ChosenResponse(null, "15555550188"), new ChosenResponse(null, "14:30") }, entry.Answers);
            Assert.NotNull(entry.Lat);
            // The answered follow-up is not behind the inbox: back opens the menu.
            phone.Do("back");
            phone.Shows("[MenuPage]");
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AFollowUpOptionWithoutAQuestionOfItsOwnIsSubmittedAtOnce() => PhoneSteps.WithServer(server =>
        {
            // "What help do you need?" gets a third answer that asks nothing more.
            server.Store.Read(st =>
            {
                var alice = Account(st, "alice");
                // Options[2] is the option whose follow-up is "What help do you need?". The added
                // option carries no followup object, so choosing it ends the questions.
                var entry = st.Env("cloud").OrgOf(alice).Inbox.Single(e => e.Title == Evacuation && e.RecipientId == alice.PersonId);
                ((JsonArray)entry.Options[2]["followup"]["options"]).Add(new JsonObject { ["index"] = 3, ["text"] = "I am fine now", ["optionHistoryId"] = "fine" });
                return 0;
            });
            using var phone = Open("alice", "Alrerel1!");
            phone.Tap("I need help");
            phone.Shows("[NotificationFollowupPage]");
            phone.Tap("I am fine now");
            Assert.DoesNotContain("( Next )", phone.Screen());
            phone.Tap("( Submit )");
            phone.Do("answer allow");

            phone.Shows("[InboxPage]");
            // Both the top-level choice and the new follow-up option are option 3, giving two
            // answers.
            Assert.Equal(new[] { new ChosenResponse(3, null), new ChosenResponse(3, null) }, Entry(server, "alice", Evacuation).Answers);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ASavedNotificationRefreshesTheInbox() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("bob", "Alrerel2!");
            phone.Shows(Evacuation);
            server.Store.Read(st =>
            {
                var bob = Account(st, "bob");
                st.Env("cloud").OrgOf(bob).Inbox.Add(new InboxEntry { Id = "n-new", RecipientId = bob.PersonId, Title = "Water Main Break", Initiator = "Alice Morgan", SentOn = DateTime.UtcNow });
                return 0;
            });
            // An entry added to the store is not shown until the inbox is refreshed.
            Assert.DoesNotContain("Water Main Break", phone.Screen());

            // Sending "RefreshNotifications" through MessagingCenter makes the open inbox reload
            // from the server.
            phone.Run(() => MessagingCenter.Send(new BaseNotificationViewModel(null, null, new AppState()), "RefreshNotifications"));
            phone.Shows("| Water Main Break |");
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        // Signed in, the Building Evacuation notification opened from the inbox.
        private static Phone Open(string username, string password)
        {
            var phone = PhoneSteps.Onboarded();
            phone.SignIn(username, password);
            phone.Shows(Evacuation);
            phone.Tap($"| {Evacuation} |");
            // The response prompt confirms the notification page is open and unanswered.
            phone.Shows(Strings.please_select_a_response_option);
            return phone;
        }

        /// <summary>
        /// Keeps only lines of the form "[n] * ..." and strips everything up to and including "* ".
        /// The result is "a | b | title | ... | status".
        /// </summary>
        private static string[] Rows(Phone phone) =>
            phone.Screen().Split('\n').Where(l => Regex.IsMatch(l, @"^\[\d+\] \* ")).Select(l => l.Substring(l.IndexOf("* ") + 2)).ToArray();

        private static Server.Account Account(Store st, string username) => st.Env("cloud").Accounts.Single(a => a.Username == username);

        /// <summary>
        /// Finds the entry with this title addressed to the user's own person in the user's
        /// organisation inbox. Single throws if there is none or more than one.
        /// </summary>
        private static InboxEntry Entry(RunningServer server, string username, string title) => server.Store.Read(st =>
        {
            var me = Account(st, username);
            return st.Env("cloud").OrgOf(me).Inbox.Single(e => e.Title == title && e.RecipientId == me.PersonId);
        });
    }
}
