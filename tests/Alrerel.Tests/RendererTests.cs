/*
 * Checks the app's custom renderers by reading their effect from the phone's screen text and,
 * through Platform.GetRenderer, from the native Android views. Each test starts from an onboarded
 * phone and reaches a page that uses one control: an entry, a switch, a seek bar, or the toolbar's
 * navigation button. It acts on the control through phone commands or direct calls on the UI
 * thread via phone.Run. It then checks both the rendered screen and the bound or view-model state.
 * Visible reads the top of the flyout detail's navigation stack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Notifications;
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace Alrerel.Tests
{
    // Job 15: the 002 renderers on the screens that show their controls; their effect read off the native views and the screen.
    public class RendererTests
    {
        [Fact]
        public void TheLoginEntriesShowTheirBorderAndClearIconAndATouchOnTheIconClearsTheField()
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Shows("[LoginPage]");
            phone.Tap(Strings.have_a_username_and_password);
            phone.Type(Strings.enter_your_username, "alice");
            // The brace suffix lists renderer effects. The username entry with text shows a border
            // colour and a clear icon, while the empty password entry shows only the border.
            Assert.Contains("] entry \"alice\" | {border #808080, ✕}\n", phone.Screen());
            Assert.Contains($"] entry ({Strings.enter_your_password}) {{border #808080}}\n", phone.Screen());

            // A tap on the field away from the icon keeps the text; a finger on the icon at its right end clears it.
            phone.Tap("entry \"alice\"");
            // The same suffix after the tap shows that the text and its clear icon survived.
            Assert.Contains("] entry \"alice\" | {border #808080, ✕}\n", phone.Screen());
            // The clear command addresses the entry by its number. Afterwards the placeholder
            // returns and the clear icon is gone from the suffix.
            phone.Do($"clear {phone.Number("entry \"alice\"")}");
            phone.Shows($"] entry ({Strings.enter_your_username}) | {{border #808080}}\n");
            // With the username emptied, Next is disabled again.
            Assert.Contains($"] ( {Strings.next} ) disabled", phone.Screen());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public Task ASwitchToggledOnItsNativeViewChangesTheBoundValueAndItsThumbColour() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.notifications_capitalized);
            phone.Tap("* Building Evacuation");
            phone.Shows("[NotificationDetailPage]");
            // Its Next button (shown once the page has set itself up) sends on to the form.
            Assert.True(phone.WaitFor(s => phone.Run(() => Visible<NotificationDetailPage>().ViewModel.Initialized)));
            // Raises the named button's click through SendClicked on the UI thread rather than
            // through a screen tap.
            phone.Run(() => Visible<NotificationDetailPage>().FindByName<Button>("SendNotificationButton").SendClicked());
            phone.Shows("[NotificationInitiatorFormPage]");
            // The switch starts off with the grey thumb colour.
            Assert.Contains("] switch off {thumb #9E9E9E}\n", phone.Screen());

            // The toggle acts on the native switch. The following line checks that the thumb took
            // the "on" colour.
            phone.Do($"toggle {phone.Number("] switch off")}");
            Assert.Contains("] switch on {thumb #1A3558}\n", phone.Screen());
            // The page has exactly one CustomSwitch, bound to a NotificationPlaceHolder. The
            // placeholder must be the one named Drill, and the toggle must have written the string
            // "True" back to its DefaultValue.
            var drill = phone.Run(() => (NotificationPlaceHolder)Application.Current.MainPage.Descendants().OfType<CustomSwitch>().Single().BindingContext);
            Assert.Equal(("Drill", "True"), (drill.Name, drill.DefaultValue));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task DraggingThePlayPagesSeekBarRaisesItsTouchEventsAndSeeks() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            // As the notification editor opens a voice message's play page.
            phone.Run(() => Locator.Current.GetService<INavigationService>().Navigate("playaudio", new Dictionary<string, object> { { "id", 1 } }));
            // The slider starts at 0 with a range of 0 to 2, matching the 2.0 s clip reported at
            // the end.
            phone.Shows("] slider 0 (0-2)");
            // Records the seek bar's value at each touch event, so the order and the values of the
            // down and up events can be checked.
            var touches = new List<string>();
            phone.Run(() =>
            {
                var seekBar = Application.Current.MainPage.Descendants().OfType<Seekbar>().Single();
                seekBar.TouchDown += (s, e) => touches.Add("down at " + seekBar.Value);
                seekBar.TouchUp += (s, e) => touches.Add("up at " + seekBar.Value);
                // A later layout pass (as when the volume bar opens) lays the slider out again.
                var native = Xamarin.Forms.Platform.Android.Platform.GetRenderer(seekBar).View;
                // Lays the native view out again one pixel taller, so the drag below runs after a
                // second layout pass.
                native.Layout(native.Left, native.Top, native.Right, native.Bottom + 1);
            });

            // Typing 1 into the slider drags it. The down event must see the old value 0 and the
            // up event the new value 1.
            phone.Type("] slider", "1");
            Assert.Equal(new[] { "down at 0", "up at 1" }, touches);
            Assert.Contains("] slider 1 (0-2)", phone.Screen());
            // The speaker event shows that the seek reached the player at the new position.
            Assert.Contains("[speaker] playing Audio.wav from 1.0 s of 2.0 s", phone.Events);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task TheToolbarsNavigationButtonOpensTheMenuAtTheRootAndGoesBackThroughThePageDeeper() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.Tap("Building Evacuation");
            phone.Shows("== [0] < Building Evacuation [NotificationPage] ==");
            // The notification page's buttons show the rounded renderer. One has both a fill
            // colour and a border colour; the other has only a border colour.
            Assert.Contains("] AM {rounded #1E88E5, border #5C7391}\n", phone.Screen());
            Assert.Contains("] I am safe {rounded, border #10233D}\n", phone.Screen());
            // Going back from the notification lands on the inbox, whose navigation button shows
            // the menu glyph.
            phone.Do("back");

            phone.Shows("== [0] ≡ Inbox [InboxPage] ==");
            // Element 0 is the toolbar's navigation button; at the root it opens the menu.
            phone.Do("tap 0");
            phone.Shows("== Menu [MenuPage] ==");
            phone.Tap(Strings.lookout_capitalized);
            // If the menu page is still on screen after the tap, the menu command is sent again
            // before waiting for the location prompt.
            if (phone.Screen().Contains("[MenuPage]"))
            {
                phone.Do("menu");
            }
            phone.Shows("!! Allow Alrerel to access Location?");
            // Granting location access lets the lookout flow continue to its Next button.
            phone.Do("answer allow");
            phone.Shows($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("== [0] < Lookout [LookoutDetailPage] ==");

            // The page's own going back runs: it asks before the lookout is discarded.
            phone.Do("tap 0");
            // Choosing discard in the confirmation ends on the lookout map page, which shows that
            // the button went back instead of opening the menu.
            phone.Shows($"!! Confirm: {Strings.discard_this_lookout}");
            phone.Do("answer " + Strings.lookout_discard);
            phone.Shows("[LookoutMapPage]");
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        /// <summary>
        /// Returns the last page of the flyout detail's navigation stack cast to T. It throws on a
        /// wrong type or an empty stack.
        /// </summary>
        private static T Visible<T>() where T : Page => (T)((FlyoutPage)Application.Current.MainPage).Detail.Navigation.NavigationStack.Last();
    }
}
