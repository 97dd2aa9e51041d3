/*
 * Drives a simulated phone through the recipients step of editing a notification and checks what
 * the picker pages show and hand back. OpenRecipients signs in, opens a notification's editor and
 * moves on to NotificationEditRecipientsPage. Each test then opens a picker through TapNth,
 * selects rows or opens info pages through TapInfo, and compares the screen text or the view model
 * with the server's seeded store. Every helper parses the phone's text rendering of the screen,
 * where tappable elements carry a bracketed number that "tap N" commands use. Each test ends by
 * asserting that no crash was recorded.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Notifications;
using Alrerel.Resources;
using Xamarin.Forms;
using Xunit;

namespace Alrerel.Tests
{
    // Job 13: recipients, reached from the recipients step of editing a notification (Select opens Add Individuals / Add
    // Groups; the info button a recipient's details or a group's members).
    public class RecipientsTests
    {
        /// <summary>
        /// Label of the Select buttons. The recipients step shows more than one, so TapNth picks
        /// one by position: index 0 opens groups and index 1 opens individuals in these tests.
        /// </summary>
        private const string Select = "( Select )";

        [Fact]
        public Task TwoIndividualsAndAGroupSelectedAreHandedBackToTheNotification() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecipients();
            // Waiting for a known row makes sure the individuals list has loaded before the search
            // text is typed.
            TapNth(phone, Select, 1);
            phone.Shows("* Zoe Carter");
            phone.Type("search", "ar");
            // Rows counts only lines marked as individuals, so this waits until the list filtered
            // by "ar" has settled at ten entries.
            Assert.True(phone.WaitFor(s => Rows(s).Length == 10), phone.Screen());
            phone.Tap("* Aaron Price");
            phone.Tap("* Zoe Carter");
            // Done taps the toolbar's Done button and waits until the picked name shows as its own
            // line on the recipients step.
            Done(phone, "Aaron Price");

            TapNth(phone, Select, 0);
            phone.Shows("Add Groups [AddNewRecipientsPage]");
            phone.Shows("* Night Shift");
            phone.Tap("* Night Shift");
            Done(phone, "Night Shift");

            var screen = phone.Screen();
            // The group count rises from one to two, and the individual count rises from one to
            // three: the notification's existing individual plus the two picked.
            Assert.Matches(@"\] Groups\n\[\d+\] \(2\)\n", screen);
            Assert.Matches(@"\] Individuals\n\[\d+\] \(3\)\n", screen);
            // Reads the edited notification straight from the view model on the UI thread. Sorting
            // the names keeps the comparison independent of the order in which recipients were
            // added.
            var recipients = phone.Run(() => CurrentPage<NotificationEditRecipientsPage>().ViewModel.EditNotification.Recipients.Select(r => r.Name).OrderBy(n => n).ToList());
            Assert.Equal(new[] { "Aaron Price", "David Kim", "Emergency Response Team", "Night Shift", "Zoe Carter" }, recipients);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task SearchingIndividualsByPartOfANameListsEveryMatchOnceOverMorePagesThanOne() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecipients();
            TapNth(phone, Select, 1);
            phone.Shows("* Zoe Carter");
            phone.Type("search", "a");

            // The expected list comes from the seed rather than being written out. It holds every
            // person in the first org of the cloud environment whose name contains an 'a' in
            // either case, sorted by name.
            var expected = server.Store.Read(st => st.Env("cloud").Orgs[0].People.Select(p => p.Name)
                .Where(n => n.Contains('a') || n.Contains('A')).OrderBy(n => n).ToArray());
            // Guards the premise in the test's name: the matches must be too many for a single
            // page.
            Assert.True(expected.Length > 25);
            // Also requiring a name with no 'a' to be gone keeps the wait from passing on the
            // unfiltered list while it still happens to have the same length.
            Assert.True(phone.WaitFor(s => Rows(s).Length == expected.Length && !s.Contains("* Bob Chen")), phone.Screen());
            // Exact equality with the sorted seed list checks that each match appears once and in
            // name order.
            Assert.Equal(expected, Rows(phone.Screen()));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AGroupsMembersAreThoseOfTheSeedAndAMembersDetailsAreTheirs() => PhoneSteps.WithServer(server =>
        {
            // One store read returns the group's member names in seed order and person p2 of the
            // same org.
            var (members, bob) = server.Store.Read(st =>
            {
                var org = st.Env("cloud").Orgs[0];
                return (org.Groups.Single(g => g.Name == "Nursing Staff").Members.Select(id => org.Person(id).Name).ToArray(), org.Person("p2"));
            });
            using var phone = OpenRecipients();
            TapNth(phone, Select, 0);
            phone.Shows("* Nursing Staff");
            TapInfo(phone, "Nursing Staff");
            phone.Shows("== [0] < Nursing Staff [RecipientsInGroupListPage] ==");
            // Counts member rows by their "] * " marker until the count equals the seeded member
            // count. The next line then requires the same names in the same order.
            Assert.True(phone.WaitFor(s => Regex.Matches(s, @"\] \* ").Count == members.Length), phone.Screen());
            Assert.Equal(members, Regex.Matches(phone.Screen(), @"\] \* (.+)\n").Select(m => m.Groups[1].Value));

            // Opens the info of the member read as p2 and checks that their detail page shows the
            // seeded employee id.
            TapInfo(phone, bob.Name);
            phone.Shows($"== [0] < {bob.Name} [RecipientDetailPage] ==");
            phone.Shows($"] {bob.EmployeeId}\n");
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AnIndividualsDetailsShowTheSeededEmployeeIdUserNameAndDivision() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecipients();
            TapNth(phone, Select, 1);
            phone.Shows("* Grace Lee");
            TapInfo(phone, "Grace Lee");

            phone.Shows("== [0] < Grace Lee [RecipientDetailPage] ==");
            phone.Shows($"{Strings.employee_id}\n");
            // The detail page lays out each field as a label, a colon and a value on separate
            // numbered lines. The pattern pins all three fields and their order.
            Assert.Matches($@"\] {Strings.employee_id}\n\[\d+\] :\n\[\d+\] NW-1007\n\[\d+\] {Strings.username}\n\[\d+\] :\n\[\d+\] glee\n"
                + $@"\[\d+\] {Strings.division}\n\[\d+\] :\n\[\d+\] Nursing\n", phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        // Alice edits Building Evacuation up to its recipients step (groups: Emergency Response Team; individuals: David Kim).
        private static Phone OpenRecipients()
        {
            // Signs in, opens the notification from the menu's notifications list, taps Edit and
            // then Next to reach the recipients step.
            var phone = PhoneSteps.Onboarded();
            // If any step fails, the phone is disposed before the exception is rethrown, because
            // the caller's using statement never receives the instance.
            try
            {
                phone.SignIn("alice", "Alrerel1!");
                phone.Do("menu");
                phone.Tap(Strings.notifications_capitalized);
                phone.Shows("* Building Evacuation");
                phone.Tap("* Building Evacuation");
                phone.Shows($"toolbar: [1] {Strings.edit}");
                // Toolbar item 1 is the Edit button asserted on the line above.
                phone.Do("tap 1");
                phone.Shows("[NotificationEditPage]");
                phone.Tap($"( {Strings.next} )");
                phone.Shows("[NotificationEditRecipientsPage]");
                return phone;
            }
            catch
            {
                phone.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Asserts that toolbar item 1 is Done and taps it. It then waits for the recipients step
        /// and for the given name on a line of its own, which confirms the selection came back.
        /// </summary>
        private static void Done(Phone phone, string shown)
        {
            Assert.Contains($"toolbar: [1] {Strings.done}", phone.Screen());
            phone.Do("tap 1");
            phone.Shows("[NotificationEditRecipientsPage]");
            phone.Shows("] " + shown + "\n");
        }

        /// <summary>
        /// Returns the names of individual rows only. Such a line ends with " | Individual", so
        /// group rows and other starred lines are skipped. For example, "[7] * Aaron Price |
        /// Individual" yields "Aaron Price".
        /// </summary>
        private static string[] Rows(string screen) => Regex.Matches(screen, @"\] \* (.+) \| Individual\n").Select(m => m.Groups[1].Value).ToArray();

        private static void TapNth(Phone phone, string shown, int index)
        {
            // Collects, in screen order, the number of every element whose text begins with the
            // label, then taps the one at index. An index past the count throws from the list
            // indexer.
            var numbers = Regex.Matches(phone.Screen(), @"\[(\d+)\] " + Regex.Escape(shown)).Select(m => m.Groups[1].Value).ToList();
            PhoneSteps.Do(phone, "tap " + numbers[index]);
        }

        // The info button of a row: the first image of its own after the row's line.
        private static void TapInfo(Phone phone, string name)
        {
            // Matches the row's line, with or without a " | type" suffix, skips any unnumbered
            // image lines after it, and captures in group 3 the number of the first numbered image
            // named ic_info.
            var match = Regex.Match(phone.Screen(), @"\] \* " + Regex.Escape(name) + @"( \|[^\n]*)?\n(\s+image [^\[\n]*\n)*\s+\[(\d+)\] image ic_info");
            Assert.True(match.Success, phone.Screen());
            PhoneSteps.Do(phone, "tap " + match.Groups[3].Value);
        }

        /// <summary>
        /// Casts the current page of the flyout's NavigationPage detail to T. It throws if the main
        /// page or the detail has another type, or if the page is not a T. Here it is only called
        /// inside phone.Run.
        /// </summary>
        private static T CurrentPage<T>() where T : Page =>
            (T)((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
    }
}
