/*
 * Follows an initiator sending a notification from a template and checks the result in the
 * server's store: the report, its inbox entries and their messages. The path runs from the menu's
 * list through the initiator form, the optional extra recipients and the confirmation.
 * OpenTemplate searches the template list until one row remains and opens it. The first test also
 * puts a French text first in the seeded template's verbiage, and still expects the English
 * message to be delivered.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Resources;
using Xunit;

namespace Alrerel.Tests
{
    // Job 10: sending a notification template (Notifications in the menu, details, initiator form, additional recipients,
    // confirmation, send, the report).
    public class SendNotificationTests
    {
        /// <summary>
        /// Label of the Next button as it appears on screen, reused on every page of the flow.
        /// </summary>
        private static readonly string _next = $"( {Strings.next} )";

        [Fact]
        public Task ATemplateFoundByPartOfItsTitleIsSentOnceItsRequiredTextIsFilledAndItsReportOpens() => PhoneSteps.WithServer(server =>
        {
            // The template's message in French too, listed first.
            server.Store.Read(st =>
            {
                // Inserts the French entry at index 0 of the root node's verbiage array. The
                // lambda has to return a value, so it returns 0.
                st.Env("cloud").Orgs[0].Template("t3")["graph"]["root"]["verbiage"].AsArray()
                    .Insert(0, new JsonObject { ["locale"] = "fr_FR", ["target"] = 0, ["text"] = "Intempéries prévues à {{Time}}." });
                return 0;
            });
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            OpenTemplate(phone, "WEATH", "Severe Weather Alert");

            phone.Tap(_next);
            phone.Shows("[NotificationInitiatorFormPage]");
            // Next stays disabled until the required text is filled. Tapping it before then is
            // refused with "it is disabled".
            Assert.Contains($"{_next} disabled", phone.Screen());
            Assert.Equal("it is disabled", phone.Do($"tap {phone.Number(_next)}"));
            phone.Type("entry", "18:00");
            phone.Tap(_next);
            phone.Shows("Confirmation [NotificationInitiatorConfirmationPage]");
            // The confirmation shows the field name and the typed value on consecutive numbered
            // lines.
            Assert.Matches(@"\] Time\n\[\d+\] 18:00\n", phone.Screen());
            Assert.Contains("] Severe weather expected at", phone.Screen());

            phone.Tap($"( {Strings.send_button} )");
            phone.Shows("== [0] < Severe Weather Alert [ReportDetailPage] ==");
            var (report, inbox, staff) = server.Store.Read(st =>
            {
                var org = st.Env("cloud").Orgs[0];
                var sent = org.Reports.Last();
                // One store read returns the last report, its inbox entries and the members of the
                // named group.
                return (sent, org.Inbox.Where(e => e.ReportId == sent.Id).ToList(), org.Groups.Single(g => g.Name == "Seattle All Staff").Members);
            });
            Assert.Equal("Severe Weather Alert", report.Title);
            // The recipients must be exactly the group's members, compared after sorting.
            Assert.Equal(staff.OrderBy(p => p), inbox.Select(e => e.RecipientId).OrderBy(p => p));
            // The typed 18:00 fills the {{Time}} placeholder in the message delivered to p2.
            Assert.Equal("Severe weather expected at 18:00. Stay indoors and away from windows.", inbox.Single(e => e.RecipientId == "p2").Message);
            Assert.Contains($"] {staff.Count}\n", phone.Screen());
            // After sending, the navigation stack holds only the reports list and the report, so
            // going back leads to the list.
            Assert.Equal(new[] { "ReportsListPage", "ReportDetailPage" }, Stack(phone));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ARecipientFoundBySearchingAGroupIsAddedToTheReportAndNoOneElse() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            OpenTemplate(phone, "evac", "Building Evacuation");
            phone.Tap(_next);
            phone.Shows("[NotificationInitiatorFormPage]");
            phone.Type("entry", "Tower B");
            phone.Tap(_next);
            // The extra-recipients page follows the form. A row from its initial list shows that
            // the page has loaded.
            phone.Shows("* Tara Nguyen");

            phone.Tap($"( {Strings.groups} )");
            phone.Type("search", "night");
            phone.Shows("* Samuel Brooks");
            phone.Tap("* Samuel Brooks");
            // Selecting the member found in the groups tab switches the row's radio image to
            // checked.
            Assert.Matches(@"\* Samuel Brooks \| Individual\n\s+image ic_radio_button_checked\n", phone.Screen());
            phone.Tap(_next);
            phone.Shows("[NotificationInitiatorConfirmationPage]");
            // The confirmation counts one additional recipient.
            Assert.Matches($@"\] {Strings.additional_recipients}\n\[\d+\] :\n\[\d+\] 1\n", phone.Screen());
            phone.Tap($"( {Strings.send_button} )");
            phone.Shows("[ReportDetailPage]");

            var sentTo = server.Store.Read(st =>
            {
                var org = st.Env("cloud").Orgs[0];
                var sent = org.Reports.Last();
                // The ids are sorted as strings, so p19 comes before p2 in the expected array.
                return org.Inbox.Where(e => e.ReportId == sent.Id).Select(e => e.RecipientId).OrderBy(p => p).ToList();
            });
            // The template's own recipients (Emergency Response Team, David Kim) and the one chosen from the Night Shift.
            Assert.Equal(new[] { "p1", "p19", "p2", "p3", "p4", "p5", "p8" }, sentTo);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        private static void OpenTemplate(Phone phone, string search, string title)
        {
            // Opens Notifications from the menu and waits for the full list. It types the search
            // and waits until exactly one starred row is left, then taps the expected title and
            // waits for Next.
            phone.Do("menu");
            phone.Tap(Strings.notifications_capitalized);
            phone.Shows("* Shift Coverage Request");
            phone.Type("search", search);
            Assert.True(phone.WaitFor(s => Regex.Matches(s, @"\] \* ").Count == 1), phone.Screen());
            phone.Tap("* " + title);
            phone.Shows(_next);
        }

        /// <summary>
        /// Names of the page types in the flyout detail's navigation stack, from bottom to top.
        /// </summary>
        private static string[] Stack(Phone phone) => phone.Run(() =>
            ((Xamarin.Forms.FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation.NavigationStack.Select(p => p.GetType().Name).ToArray());
    }
}
