/*
 * Starts the app on a simulated phone and checks what a user sees first: the onboarding pages, the
 * login page and its entry styling, and the inbox when a sign-in is stored. The first test drives
 * onboarding step by step and then checks what it left on the phone: the granted location
 * permission, the OnboardingViewed setting and a push token. The others begin from
 * PhoneSteps.Onboarded and reach into the Xamarin.Forms tree and the Android renderers through
 * phone.Run, asserting on what it returns.
 */
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Core;
using Alrerel.Device;
using Alrerel.Droid.Renderers;
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Android.Graphics.Drawables;
using Android.Views;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Alrerel.Tests
{
    // Job 1, the start: the app launched on the phone as a user launches it.
    public class StartTests
    {
        [Fact]
        public void FirstStartWalksThroughTheOnboardingAskingForLocationToTheLogin()
        {
            // A bare Phone, unlike PhoneSteps.Onboarded, starts before onboarding has been seen.
            using var phone = new Phone();
            phone.Start();
            var screen = phone.Screen();
            Assert.Contains("[OnboardingPage]", screen);
            Assert.Contains(Strings.welcome, screen);
            Assert.Contains(Strings.welcome_description, screen);
            // Pages appear one at a time, so the location step is not yet on screen.
            Assert.DoesNotContain(Strings.where_you_are, screen);

            phone.Tap($"( {Strings.next} )");
            screen = phone.Screen();
            Assert.Contains(Strings.where_you_are, screen);
            Assert.Contains(Strings.where_you_are_description, screen);
            Assert.DoesNotContain(Strings.welcome_description, screen);
            // Step 2 asks for push permission on iOS only: on Android it stays off the screen.
            Assert.DoesNotContain(Strings.be_in_the_know, screen);

            phone.Tap($"( {Strings.allow} )");
            // Tapping allow raises the system prompt, which the next step answers.
            Assert.Contains("!! Allow Alrerel to access Location? [allow] [deny]", phone.Screen());
            phone.Do("answer allow");

            phone.Shows("[LoginPage]");
            screen = phone.Screen();
            Assert.Contains($"== {Strings.sign_in} [LoginPage] ==", screen);
            Assert.Contains("] (US) +1\n", screen);
            Assert.Contains("] 1.0.0\n", screen);
            Assert.Equal(PermissionStatus.Granted, phone.Permissions.Statuses[Permission.Location]);
            Assert.True(phone.Settings.Get<bool>("OnboardingViewed"));
            // A push token is stored even though Android showed no push step.
            Assert.StartsWith("fcm-", phone.Settings.Get<string>("PushToken"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void AfterTheOnboardingTheLoginEntriesHaveTheBorderTheirRendererDrew()
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Shows("[LoginPage]");

            var (background, gravity) = phone.Run(() =>
            {
                // StyleId "username" picks the one entry whose renderer is inspected.
                var username = Application.Current.MainPage.Descendants().OfType<CustomEntry>().Single(e => e.StyleId == "username");
                var renderer = Assert.IsType<CustomEntryRenderer>(Platform.GetRenderer(username));
                return (renderer.Control.Background, renderer.Control.Gravity);
            });
            var border = Assert.IsType<GradientDrawable>(background);
            // The border is a gray 2-unit stroke, and the text is centred vertically.
            Assert.Equal(2, border.StrokeWidth);
            Assert.Equal(Color.Gray.ToAndroid(), border.StrokeColor);
            Assert.Equal(GravityFlags.CenterVertical, gravity);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public Task AStoredSignInStartsOnTheMainPage() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");

            // The restart keeps the stored settings, so the signed-in user skips the login and the
            // profile is loaded again, as the first name shows.
            phone.Do("restart");
            phone.Shows("[InboxPage]");
            Assert.Equal("Alice", phone.Run(() => IdentityContext.Instance.User.Profile.FirstName));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });
    }
}
