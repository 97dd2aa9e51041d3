/*
 * Drives the app through the menu drawer, settings, problem reports, push-notification settings
 * and session renewal, and checks the results in three places: screen text, recorded device
 * events, and stored settings or server state. Each test runs inside PhoneSteps.WithServer and
 * starts from PhoneSteps.Onboarded, so the login page comes first. Server state is changed through
 * server.Store.Read between UI steps, and the next screen load must pick it up. Tests that read
 * settings after a phone is disposed create their own SettingsImpl. The same instance is reused by
 * later Phone objects to model restarts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.Settings;
using Alrerel.Device;
using Alrerel.Core;
using Alrerel.Resources;
using Alrerel.Server;
using Microsoft.AppCenter.Crashes;
using Xunit;

namespace Alrerel.Tests
{
    // Jobs 3 and 6: the menu flyout, settings and notification settings.
    public class MenuSettingsTests
    {
        /// <summary>
        /// Checks which menu entries this account gets, where support and about lead, that the
        /// check-in entry opens the checkout page, and the back sequence at the root.
        /// </summary>
        [Fact]
        public Task TheMenuShowsTheEntriesOfTheProfilesFeaturesAndWhereTheUserIsCheckedIn() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("bob", "Alrerel2!");
            // Checked in elsewhere since signing in: opening the menu loads the profile again.
            server.Store.Read(s => s.Env("cloud").Accounts.Single(a => a.Id == "a2").Checkin =
                new Checkin { Address1 = "325 9th Ave", City = "Seattle", State = "WA", Zip = "98104", Expiration = DateTime.UtcNow.AddDays(1) });

            // Opening the menu is what triggers the profile reload, so the check-in written above
            // must already be in the store.
            phone.Do("menu");
            phone.Shows(Strings.currently_checked_in);
            var screen = phone.Screen();
            // Entries are matched as "] label\n", which pins a whole label after its index bracket
            // rather than a substring of a longer one.
            Assert.Contains("] SEATTLE, WA\n", screen);
            Assert.Contains("] SOS\n", screen);
            Assert.Contains($"] {Strings.lookout_capitalized}\n", screen);
            // Features this profile lacks must be absent from the entire screen, not just left out
            // of a list.
            Assert.DoesNotContain(Strings.notifications_capitalized, screen);
            Assert.DoesNotContain(Strings.reports_capitalized, screen);
            // These taps only record browser events, and the menu stays on screen; otherwise the
            // second Tap would not find its entry.
            phone.Tap(Strings.contact_support);
            phone.Tap(Strings.about);
            Assert.Contains($"[browser] {Config.SupportUrl}", phone.Events);
            Assert.Contains($"[browser] {Config.AboutUrl}", phone.Events);

            // The check-in entry is matched in upper case, as the menu renders it.
            phone.Tap(Strings.view_location.ToUpper());
            phone.Shows("[CheckoutPage]");
            phone.Do("back");
            phone.Shows("== [0] ≡ Inbox [InboxPage] ==");
            // At the root the first back opens the menu, the next one closes the app.
            phone.Do("back");
            phone.Shows("[MenuPage]");
            phone.Do("back");
            Assert.Contains("[phone] Alrerel closed", phone.Events);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task EmergencyNumbersAreFetchedAgainOnlyForANewVersion() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            // The version check runs when the menu opens, so this helper leaves through Settings
            // and opens the menu once more.
            void OpenMenuAgain()
            {
                phone.Tap(Strings.settings_capitalized);
                phone.Do("menu");
            }

            phone.Do("menu");
            Assert.Equal("2024.06.1", phone.Settings.Get<string>("EmergencyLatestVersion"));
            Assert.Contains("\"Japan\"", phone.Settings.Get<string>("EmergencyListByCountries"));

            // The lambda given to Read must return a value, so 0 is returned after the list is
            // changed in place.
            server.Store.Read(s => { s.EmergencyNumbers.Add(new EmergencyNumber("Brazil", "BR", "190")); return 0; });
            OpenMenuAgain();
            // The server version is unchanged, so the cached list is kept and the added country
            // does not appear.
            Assert.DoesNotContain("Brazil", phone.Settings.Get<string>("EmergencyListByCountries"));

            // Bumping only the version makes the next menu open download the whole list again,
            // which now includes the added entry.
            server.Store.EmergencyVersion = "2025.01.1";
            OpenMenuAgain();
            Assert.Equal("2025.01.1", phone.Settings.Get<string>("EmergencyLatestVersion"));
            Assert.Contains("\"Brazil\"", phone.Settings.Get<string>("EmergencyListByCountries"));
            return Task.CompletedTask;
        });

        [Fact]
        public Task SettingsShowTheProfileOpenTheirLinksAndLogOut() => PhoneSteps.WithServer(server =>
        {
            // This settings instance is owned by the test, so the push token and the cleared
            // profile can be read from the same store the app writes.
            var settings = new SettingsImpl();
            using var phone = PhoneSteps.Onboarded(settings);
            phone.SignIn("alice", "Alrerel1!");
            phone.Do("menu");
            phone.Tap(Strings.settings_capitalized);

            phone.Shows("== [0] ≡ Settings [SettingsPage] ==");
            var screen = phone.Screen();
            Assert.Contains("] Alice Morgan\n", screen);
            Assert.Contains("] Safety Manager\n", screen);
            Assert.Contains("] Northwind Health\n", screen);
            Assert.Contains("] 1.0.0\n", screen);
            phone.Tap(Strings.terms_and_conditions);
            // Unlike the support and about links in the menu, the terms link is built on the
            // running server's base URL.
            Assert.Contains($"[browser] {server.BaseUrl}/terms", phone.Events);
            // In Settings, contact support opens an in-app page rather than the browser, so back
            // is needed before logging out.
            phone.Tap(Strings.contact_support);
            phone.Shows(Strings.how_can_we_help);
            phone.Do("back");

            phone.Tap(Strings.log_out);
            phone.Shows("[LoginPage]");
            // Logout must reach the server as an event for this account, with the device's push
            // token as its detail.
            Assert.Contains(server.Store.Read(s => s.Events.ToList()), e => e.Kind == "logout" && e.AccountId == "a1" && e.Detail == settings.Get<string>("PushToken"));
            // Back from the login page after logout must not return to the signed-in pages.
            phone.Do("back");
            Assert.Contains("[LoginPage]", phone.Screen());
            Assert.Null(settings.Get<string>("Profile"));
            return Task.CompletedTask;
        });

        [Fact]
        public Task ReportAProblemSendsTheLogFileAndTheLog() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            void ReportAProblem()
            {
                phone.Do("menu");
                phone.Tap(Strings.settings_capitalized);
                phone.Tap(Strings.report_problem);
                phone.Shows(Strings.report_problem_desc_text);
                phone.Tap($"( {Strings.ok} )");
            }

            ReportAProblem();
            // Crashes.Errors is read as the list of reported errors, and its last entry is this
            // report.
            var report = Crashes.Errors.Last();
            Assert.Equal("Alice Morgan Rported a Problem", report.Exception.Message);
            Assert.Equal("Northwind Health", report.Properties["Organization"]);
            // The first report's single attachment holds the log captured so far, which includes
            // the sign-in entry.
            Assert.Contains("I/Alrerel: Tap Login Success", report.Attachments.Single().Text);
            // From now on the app's log goes to its log file, which the next report sends.
            var logFile = Path.Combine(Phone.DataDirectory, "Mir_Log.txt");
            Assert.True(File.Exists(logFile));

            string ReadLog()
            {
                // FileShare.ReadWrite lets the test open the file while the app still holds it for
                // writing; without it, the open can fail.
                using var log = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                return log.ReadToEnd();
            }
            // Only text past this length, logged after this point, is checked below.
            var logged = ReadLog().Length;
            phone.Do("menu");
            phone.Tap(Strings.notifications_capitalized);
            phone.Shows("[NotificationListPage]");
            // Each line is in the file as soon as it is logged (a crash would lose nothing).
            Assert.Contains("==== NotificationListViewModel  : OnAppearing", ReadLog().Substring(logged));
            ReportAProblem();
            // The upload is awaited with WaitFor because the second report must carry the newly
            // logged line; the screen text becomes the failure message.
            Assert.True(phone.WaitFor(_ => Crashes.Errors.Any(e => e.Attachments.Any(x => x.Text.Contains("==== NotificationListViewModel  : OnAppearing")))), phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task NotificationSettingsShowThePushStatusAndRetryTheRegistration() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            // Turns the platform's notification permission off, which the page must report as
            // disabled push notifications.
            AndroidX.Core.App.NotificationManagerCompat.Enabled = false;
            // Marks the device as unregistered so the page shows the failure line that retries
            // registration.
            phone.Settings.Set("IsDeviceProfileAdded", false);
            // Counted before the retry so that exactly one new push registration can be asserted.
            var registrations = server.Store.Read(s => s.Events.Count(e => e.Kind == "push"));
            phone.Do("menu");
            phone.Tap(Strings.settings_capitalized);
            phone.Tap(Strings.push_notifications);

            phone.Shows(Strings.device_added_failure);
            Assert.Contains(Strings.push_notifications_disabled, phone.Screen());
            phone.Tap(Strings.device_added_failure);
            phone.Shows(Strings.device_added_success);
            Assert.Equal(registrations + 1, server.Store.Read(s => s.Events.Count(e => e.Kind == "push")));
            phone.Tap($"( {Strings.learn_more} )");
            Assert.Contains("[settings] android.settings.APPLICATION_DETAILS_SETTINGS package:com.alrerel.mobile", phone.Events);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ASessionThatCannotBeRenewedAsksToSignInAgainOnTheNextStart() => PhoneSteps.WithServer(server =>
        {
            var settings = new SettingsImpl();
            // The first phone only signs in and is then disposed, leaving its session in the
            // shared settings.
            using (var phone = PhoneSteps.Onboarded(settings))
            {
                phone.SignIn("alice", "Alrerel1!");
            }
            // Clears every session's refresh token so that renewal fails; ToList forces the Select
            // to run the assignments.
            server.Store.Read(s => s.Sessions.Values.Select(x => x.RefreshToken = null).ToList());
            using (var phone = new Phone(settings))
            {
                phone.Start();
                phone.Shows("[InboxPage]");
                // The second start still reaches the inbox, and the failed renewal only sets a
                // flag; it is polled because it may be set after the inbox shows.
                Assert.True(phone.WaitFor(_ => settings.Get<bool>("IsLoginRequired")));
            }

            using var again = new Phone(settings);
            // The third start sees the flag and alerts first; answering signs out on the server
            // and clears the flag.
            again.Start();
            again.Shows($"!! Alert: {Strings.LoginRequiredTitle} - {Strings.LoginRequiredText} [{Strings.SignInText}]");
            again.Do($"answer {Strings.SignInText}");
            again.Shows("[LoginPage]");
            Assert.Contains(server.Store.Read(s => s.Events.ToList()), e => e.Kind == "logout");
            Assert.False(settings.Get<bool>("IsLoginRequired"));
            return Task.CompletedTask;
        });
    }
}
