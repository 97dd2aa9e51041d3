/*
 * Drives the notification template editor through its chain of pages and then checks the JSON the
 * server stored. The steps are title and division, recipients, languages and message types,
 * message text and response options, initiator forms, and device priorities. Every test starts
 * from SignedIn, which leaves the phone on the notification list; EditFacilitiesCheck continues
 * from there into an existing template's edit page. Stored templates are JsonNode trees read
 * through Items, Str, Int and P. Texts flattens a node's verbiage into "locale target text"
 * strings, so whole messages compare as arrays. Editor menus are opened with "tap 1", and their
 * choices are made with "pick".
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Droid.Renderers;
using Alrerel.Resources;
using Alrerel.Server;
using Alrerel.UI.Controls;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alrerel.Tests
{
    // Job 11: creating and editing a notification template, step by step, and the option panel's save and send.
    public class NotificationEditTests
    {
        /// <summary>
        /// Builds a template from scratch and checks that each language, message type and option
        /// reaches the stored graph as entered.
        /// </summary>
        [Fact]
        public Task ANewTemplateBuiltThroughTheChainIsStoredAsEntered() => PhoneSteps.WithServer(server =>
        {
            using var phone = SignedIn();
            // On the list, control 1 opens an empty editor for a new template.
            phone.Do("tap 1");
            phone.Shows("[NotificationEditPage]");
            phone.Type("entry ()", "Fire Drill");
            // The organization picker narrows to a division, which is later stored by its id.
            phone.Tap("( Northwind Health )");
            phone.Tap("Seattle");
            phone.Shows("( Seattle )");
            phone.Tap($"( {Strings.next} )");

            phone.Tap("( Select )");
            phone.Tap("Emergency Response Team");
            // Control 1 closes the recipient picker; the chosen group is then listed as an entry.
            phone.Do("tap 1");
            phone.Shows("] Emergency Response Team");
            phone.Tap($"( {Strings.next} )");

            // Controls are found relative to the language row: +1 is its on/off control and +2
            // opens its message types. Each number is looked up from the current screen just
            // before use.
            phone.Do($"tap {phone.Number("English") + 1}");
            phone.Do($"tap {phone.Number("English") + 2}");
            // In the types panel, each type's toggle is the control right after its label.
            phone.Do($"toggle {phone.Number("] Email") + 1}");
            phone.Do($"toggle {phone.Number("] SMS") + 1}");
            phone.Tap($"( {Strings.done} )");
            Assert.Contains("English | Default, Email, SMS", phone.Screen());
            // SMS on then off for Spanish, then Spanish off: English keeps its SMS message.
            phone.Do($"tap {phone.Number("Spanish") + 1}");
            phone.Do($"tap {phone.Number("Spanish") + 2}");
            phone.Do($"toggle {phone.Number("] SMS") + 1}");
            phone.Tap($"( {Strings.done} )");
            phone.Do($"tap {phone.Number("Spanish") + 2}");
            phone.Do($"toggle {phone.Number("] SMS") + 1}");
            phone.Tap($"( {Strings.done} )");
            phone.Do($"tap {phone.Number("Spanish") + 1}");
            phone.Tap($"( {Strings.next} )");

            // Only English remains, so the details page opens on it, with a tab per message type.
            phone.Shows("== [0] < English [NotificationEditDetailsPage] ==");
            phone.Type("editor", "Fire drill at noon");
            // After switching to Email, the editor still holds the Default text until new text is
            // typed over it.
            phone.Tap("] Email");
            Assert.Contains("editor \"Fire drill at noon\"", phone.Screen());
            phone.Type("editor", "Leave by the stairs");
            phone.Tap("] SMS");
            phone.Type("editor", "Fire drill now");
            phone.Tap("] Default");
            // Options are added once on the Default tab; each is stored with the same wording for
            // every message type.
            AddOption(phone, "I am safe");
            AddOption(phone, "Call me", "15555550100");
            Assert.Contains("] I am safe\n", phone.Screen());
            phone.Tap($"( {Strings.next} )");

            phone.Shows("[NotificationEditDevicePrioritiesPage]");
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.done} )");
            phone.Do($"pick {Strings.save_and_exit}");
            // Save and Exit from a later page saves and shows a toast, but stays in the chain.
            phone.Shows("[NotificationEditDetailsPage]");
            Assert.Contains("[toast] " + Strings.successful_save, phone.Events);
            // Save and Exit on the first page of the chain lands on the list.
            phone.Do("back");
            phone.Do("back");
            phone.Do("back");
            phone.Shows("[NotificationEditPage]");
            phone.Do("tap 1");
            phone.Do($"pick {Strings.save_and_exit}");
            phone.Shows("[NotificationListPage]");
            phone.Shows("* Fire Drill");

            // The new template is located by its title.
            var t = server.Store.Read(st => Org(st).Templates.Single(x => x.Str("title") == "Fire Drill"));
            Assert.Equal("d-sea", t.P("division").Str("id"));
            Assert.Equal(new[] { "g1" }, t.Items("recipients").Select(r => r.Str("id")));
            // Targets 0, 1 and 9 are the Default, Email and SMS texts, in the order they were
            // typed; Spanish added nothing.
            Assert.Equal(new[] { "en_US 0 Fire drill at noon", "en_US 1 Leave by the stairs", "en_US 9 Fire drill now" }, Texts(t.P("graph").P("root")));
            var options = t.P("graph").P("root").Items("options").ToList();
            Assert.Equal(2, options.Count);
            // The plain option and the call-bridge option are stored with types 1 and 2; only the
            // second carries a callbridge number.
            Assert.Equal(new[] { 1, 2 }, options.Select(o => o.Int("type").Value));
            Assert.Equal(new[] { "en_US 0 I am safe", "en_US 1 I am safe", "en_US 9 I am safe" }, Texts(options[0]));
            Assert.Equal(new[] { "en_US 0 Call me", "en_US 1 Call me", "en_US 9 Call me" }, Texts(options[1]));
            Assert.Equal("15555550100", options[1].Str("callbridge"));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task EditingATemplateStoresItsNewDevicePriority() => PhoneSteps.WithServer(server =>
        {
            using var phone = SignedIn();
            // The message texts are captured before editing so the save can be shown to leave them
            // unchanged.
            var messages = server.Store.Read(st => Texts(Org(st).Template("t1").P("graph").P("root")));
            phone.Tap("Building Evacuation");
            phone.Shows($"toolbar: [1] {Strings.edit}");
            phone.Do("tap 1");
            phone.Shows("[NotificationEditPage]");
            // Three Next taps pass the title, recipient and language steps without changes.
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            // A message per type (Default, SMS, Phone): each tab keeps its own.
            phone.Shows("== [0] < English [NotificationEditDetailsPage] ==");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[NotificationEditInitiatorFormsPage]");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[NotificationEditDevicePrioritiesPage]");
            // The first device row's picker starts on the user's default setting.
            phone.Tap($"( {Strings.default_user_current_setting} )");
            phone.Do($"pick {Strings.priority_2}");
            // After the pick, the changed picker is control 3 on this page and shows the chosen
            // priority.
            Assert.Contains($"[3] ( {Strings.priority_2} )", phone.Screen());
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.done} )");
            phone.Do($"pick {Strings.save}");
            Assert.Contains("[toast] " + Strings.successful_save, phone.Events);

            var t = server.Store.Read(st => Org(st).Template("t1"));
            // Each priority is flattened to "key mode priority". Picking priority 2 gives the
            // first device mode 2 and priority 2, while every other row stays at 0 0.
            var priorities = t.Items("devicePriorities").Select(p => $"{p.Str("key")} {p.Int("mode")} {p.Int("priority")}").ToList();
            Assert.Equal("Work Phone 2 2", priorities[0]);
            Assert.All(priorities.Skip(1), p => Assert.EndsWith(" 0 0", p));
            Assert.Equal(messages, Texts(t.P("graph").P("root")));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ATitleOfTwoCharactersIsRefused() => PhoneSteps.WithServer(server =>
        {
            using var phone = SignedIn();
            var templates = server.Store.Read(st => Org(st).Templates.Count);
            phone.Do("tap 1");
            phone.Shows("[NotificationEditPage]");
            phone.Type("entry ()", "Fi");
            // The keyboard is open after typing, so the later tap can check that it closes.
            Assert.True(Android.Views.InputMethods.InputMethodManager.IsShown);
            phone.Tap($"( {Strings.next} )");
            Assert.Contains("[NotificationEditPage]", phone.Screen());
            // Reads the border tint of the current page's first CustomEntry, the title, and
            // converts the red resource to an Android color for comparison.
            var (border, red) = phone.Run(() =>
            {
                var title = ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Last().Descendants().OfType<CustomEntry>().First();
                var filter = (PorterDuffColorFilter)((CustomEntryRenderer)Platform.GetRenderer(title)).Control.Background.ColorFilter;
                return (filter.Color, ((Xamarin.Forms.Color)Application.Current.Resources["AlrerelRedColor"]).ToAndroid());
            });
            Assert.Equal(red, border);

            // Opening the menu hides the keyboard, and with an invalid title the menu offers no
            // save.
            phone.Do("tap 1");
            Assert.False(Android.Views.InputMethods.InputMethodManager.IsShown);
            var screen = phone.Screen();
            Assert.Contains($"( {Strings.close_without_saving} )", screen);
            Assert.DoesNotContain($"( {Strings.save} )", screen);
            phone.Do($"pick {Strings.close_without_saving}");
            phone.Shows("[NotificationListPage]");
            // Closing without saving leaves the stored template count unchanged.
            Assert.Equal(templates, server.Store.Read(st => Org(st).Templates.Count));
            return Task.CompletedTask;
        });

        [Fact]
        public Task SendATestToMeReachesOnlyMyInbox() => PhoneSteps.WithServer(server =>
        {
            using var phone = SignedIn();
            // Counted before sending so that only inbox entries added by this send are compared.
            var sent = server.Store.Read(st => Org(st).Inbox.Count);
            EditFacilitiesCheck(phone);
            phone.Do("tap 1");
            phone.Do($"pick {Strings.send_test_to_me}");
            phone.Shows(Strings.you_are_the_only_recipient);
            phone.Tap($"( {Strings.send} )");
            phone.Shows(Strings.would_you_like_to_view_the_report);
            phone.Do($"answer {Strings.no}");

            // Exactly one new inbox entry appears, addressed to the signed-in user's person id.
            var inbox = server.Store.Read(st => Org(st).Inbox.Skip(sent).Select(e => $"{e.RecipientId} {e.Title}").ToList());
            Assert.Equal(new[] { "p1 Facilities Check" }, inbox);
            phone.Do("menu");
            phone.Tap(Strings.inbox_capitalized);
            phone.Shows("Facilities Check");
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AnOptionWithoutWordingInALanguageOfTheMessageIsNotSavedBeforeItHasAType() => PhoneSteps.WithServer(server =>
        {
            // Facilities Check's message in Spanish too; its options are worded in English only.
            server.Store.Read(st =>
            {
                // Gives the message a Spanish Default text, which makes Spanish one of its
                // languages, while the options stay worded in English only.
                Org(st).Template("t5")["graph"]["root"]["verbiage"].AsArray().Add(new JsonObject { ["locale"] = "es_ES", ["target"] = 0, ["text"] = "Revise los generadores." });
                return 0;
            });
            using var phone = SignedIn();
            EditFacilitiesCheck(phone);
            // Four Next taps move past the English details page to the Spanish one.
            for (var i = 0; i < 4; i++)
            {
                phone.Tap($"( {Strings.next} )");
            }
            phone.Shows("== [0] < Spanish [NotificationEditDetailsPage] ==");
            phone.Tap("image ic_info_outline_white");
            phone.Shows("[NotificationEditResponseOptionPage]");
            phone.Type("entry ()", "Hecho");
            phone.Tap($"( {Strings.save} )");

            // Without a type, the save is refused and the option page stays open.
            Assert.Contains("[NotificationEditResponseOptionPage]", phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        /// <summary>
        /// Returns a phone that has not been disposed; the caller owns it and disposes it with
        /// using.
        /// </summary>
        internal static Phone SignedIn()
        {
            var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.Do("menu");
            phone.Tap(Strings.notifications_capitalized);
            phone.Shows("[NotificationListPage]");
            return phone;
        }

        // From the list: the detail of Facilities Check (one message, no initiator form), then its edit page.
        internal static void EditFacilitiesCheck(Phone phone)
        {
            phone.Tap("Facilities Check");
            phone.Shows($"toolbar: [1] {Strings.edit}");
            phone.Do("tap 1");
            phone.Shows("[NotificationEditPage]");
        }

        /// <summary>
        /// Single throws if the organization is missing or appears twice, so unexpected server data
        /// fails the test here.
        /// </summary>
        internal static Org Org(Store store) => store.Env("cloud").Orgs.Single(o => o.Name == "Northwind Health");

        /// <summary>
        /// Adds a response option from the details page. When a number is given, the type is
        /// switched from none to call bridge before the number field is typed into. Saving must
        /// return to the details page.
        /// </summary>
        private static void AddOption(Phone phone, string text, string callbridge = null)
        {
            phone.Tap($"( {Strings.add} )");
            phone.Type("entry ()", text);
            // Without a number, the option keeps the none type.
            if (callbridge != null)
            {
                phone.Tap($"( {Strings.none} )");
                phone.Do($"pick {Strings.call_bridge}");
                phone.Type("entry ()", callbridge);
            }
            phone.Tap($"( {Strings.save} )");
            phone.Shows("[NotificationEditDetailsPage]");
        }

        private static string[] Texts(JsonNode node) =>
            node.Items("verbiage").Select(v => $"{v.Str("locale")} {v.Int("target")} {v.Str("text")}").ToArray();
    }
}
