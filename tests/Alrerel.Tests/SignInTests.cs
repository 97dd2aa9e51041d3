/*
 * Covers sign-in against the test server: by username and password, by an emailed code, with a
 * wrong password, in another environment and with several accounts. It also covers token renewal
 * and the limits on code requests. Each test starts from an onboarded phone at the login page. It
 * checks the screen, the app's IdentityContext read on the UI thread, and the events, codes and
 * sessions recorded in the server's store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.Settings;
using Alrerel.Core;
using Alrerel.Resources;
using Alrerel.Interfaces;
using Newtonsoft.Json;
using Splat;
using Xunit;

namespace Alrerel.Tests
{
    // Jobs 1 and 2: sign in against the server stand-in, by password or by a code, choose an account, keep the token fresh.
    public class SignInTests
    {
        [Fact]
        public Task SigningInWithUsernameAndPasswordLandsOnTheMainPage() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");

            Assert.Contains("== [0] ≡ Inbox [InboxPage] ==", phone.Screen());
            // The store logs a login event per sign-in. This one must be for account a1 in the
            // cloud environment, with password as its detail.
            Assert.Contains(server.Store.Read(s => s.Events.ToList()), e => e.Env == "cloud" && e.Kind == "login" && e.AccountId == "a1" && e.Detail == "password");
            Assert.Equal("Alice Morgan", phone.Run(() => IdentityContext.Instance.User.Profile.FullName));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task SigningInWithARequestedCodeLandsOnTheMainPage() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Type(Strings.email_placeholder, "bob@northwind.example");
            phone.Tap($"( {Strings.request} )");
            phone.Shows(Strings.success_request_code_email);
            phone.Tap($"( {Strings.ok} )");

            // The code reached bob's mailbox: the server's store stands in for it.
            var code = server.Store.Read(s => s.Codes.Single(c => c.Address == "bob@northwind.example").Code);
            // Single throws unless exactly one code was issued to the address.
            phone.Type(Strings.please_enter_you_verification_code, code);
            phone.Tap($"( {Strings.next} )");

            phone.Shows("[InboxPage]");
            Assert.Equal("a2", phone.Run(() => IdentityContext.Instance.User.Profile.Id));
            // The code is marked as used once the sign-in has gone through.
            Assert.True(server.Store.Read(s => s.Codes.Single().Used));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AWrongPasswordShowsTheServersAnswerAndStaysOnTheLoginPage() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Tap(Strings.have_a_username_and_password);
            phone.Type(Strings.enter_your_username, "alice");
            // This password differs from the seeded one, so the server refuses it.
            phone.Type(Strings.enter_your_password, "Alrerel2!");
            phone.Tap($"( {Strings.next} )");

            // The alert carries the server's own error text.
            phone.Shows("!! Alert: Error - Invalid username or password. [OK]");
            phone.Do("answer OK");
            Assert.Contains("[LoginPage]", phone.Screen());
            // The US environment tries the cloud, then the on-premises server.
            Assert.Equal(new[] { "cloud", "onprem" }, server.Store.Read(s => s.Events.Where(e => e.Kind == "login-failed").Select(e => e.Env).ToArray()));
            // The failed sign-in leaves the identity unauthenticated.
            Assert.False(phone.Run(() => IdentityContext.Instance.IsAuthenticated));
            return Task.CompletedTask;
        });

        [Fact]
        public Task TheEnvironmentPickerPointsTheAppAtThatEnvironmentsServer() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Tap(Strings.have_a_username_and_password);
            // The environment field first shows US; picking UK sends the sign-in to another
            // environment.
            phone.Tap("entry \"US\"");
            phone.Do("pick UK");
            phone.Type(Strings.enter_your_username, "emma");
            phone.Type(Strings.enter_your_password, "Alrerel4!");
            phone.Tap($"( {Strings.next} )");

            phone.Shows("[InboxPage]");
            Assert.Contains(server.Store.Read(s => s.Events.ToList()), e => e.Env == "eu" && e.Kind == "login" && e.AccountId == "e-a1");
            // The saved environment's mobile service URL is the server's base URL plus /eu.
            Assert.Equal(server.BaseUrl + "/eu", phone.Run(() => Locator.Current.GetService<IUserSettings>().Environment.MobileServiceUrl));
            return Task.CompletedTask;
        });

        [Fact]
        public Task SeveralAccountsAreListedAndTheChosenOneIsSignedIn() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.Tap(Strings.have_a_username_and_password);
            phone.Type(Strings.enter_your_username, "carol");
            phone.Type(Strings.enter_your_password, "Alrerel3!");
            phone.Tap($"( {Strings.next} )");

            // This account exists in two orgs, so a chooser is shown instead of the inbox.
            phone.Shows($"== {Strings.account} [ChooseAccountPage] ==");
            Assert.Contains("* Northwind Health | Carol Diaz", phone.Screen());
            phone.Tap("* Contoso Transit | Carol Diaz");

            phone.Shows("[InboxPage]");
            Assert.Equal("a4", phone.Run(() => IdentityContext.Instance.User.Profile.Id));
            // Signing in to the chosen account also records a push event for a4.
            Assert.Contains(server.Store.Read(s => s.Events.ToList()), e => e.Kind == "push" && e.AccountId == "a4");

            // Settings switch to the other account.
            phone.Do("menu");
            phone.Tap(Strings.settings_capitalized);
            // Settings' Account entry reopens the same list. Picking the other org's entry signs
            // in as a3.
            phone.Tap(Strings.account);
            phone.Tap("* Northwind Health | Carol Diaz");
            phone.Shows("[InboxPage]");
            Assert.Equal("a3", phone.Run(() => IdentityContext.Instance.User.Profile.Id));
            return Task.CompletedTask;
        });

        [Fact]
        public Task TheRenewalTimerReplacesTheTokenBeforeItExpires() => PhoneSteps.WithServer(server =>
        {
            // Two-second tokens make renewal happen inside the test's waits.
            server.Store.TokenLifetimeSeconds = 2;
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.WaitIdle();
            // With a 2-second lifetime, renewal at three quarters is expected about 1.5 s after
            // issue, well inside the 5-second wait.
            var token = phone.Run(() => IdentityContext.Instance.GetToken());

            // Renewed at three quarters of its lifetime, by the timer alone.
            Assert.True(phone.WaitFor(_ => phone.Run(() => IdentityContext.Instance.GetToken()) != token, TimeSpan.FromSeconds(5)));
            // The renewed token must be a live session in the store, expiring after now.
            var renewed = phone.Run(() => IdentityContext.Instance.GetToken());
            Assert.True(server.Store.Read(s => s.Sessions[renewed].Expires > DateTime.UtcNow));

            // Logged out and signed in again, the timer renews the new session.
            phone.FromMenu(Strings.log_out);
            phone.SignIn("alice", "Alrerel1!");
            phone.WaitIdle();
            // The new session's token is taken before waiting, so a change shows that the timer
            // runs again after the second sign-in.
            token = phone.Run(() => IdentityContext.Instance.GetToken());
            Assert.True(phone.WaitFor(_ => phone.Run(() => IdentityContext.Instance.GetToken()) != token, TimeSpan.FromSeconds(5)));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task CodeRequestsPastTheLimitsGetTheirAlerts() => PhoneSteps.WithServer(server =>
        {
            // The app's own limit: five requests in 15 minutes, kept on the phone.
            var settings = new SettingsImpl();
            // Five request times from one minute ago fill the app's queue, so the next request is
            // refused on the phone.
            settings.Set("RequestCodeQueue", JsonConvert.SerializeObject(new Queue<DateTime>(Enumerable.Repeat(DateTime.UtcNow.AddMinutes(-1), 5))));
            // This first phone gets the filled settings and is disposed before the second phone
            // starts with default settings.
            using (var phone = PhoneSteps.Onboarded(settings))
            {
                phone.Type(Strings.email_placeholder, "bob@northwind.example");
                phone.Tap($"( {Strings.request} )");
                phone.Shows(Strings.max_limit_reached);
                // The alert gives 14 minutes: the oldest request is one minute old, which leaves
                // 14 of the 15.
                Assert.Contains(string.Format(Strings.retry_attempts_exceeded_text, 14), phone.Screen());
            }
            // No code reached the store, so the refused request never got to the server.
            Assert.Empty(server.Store.Read(s => s.Codes.ToList()));

            // The server's limit answers 429.
            server.Store.CodeRequestLimit = 0;
            using var again = PhoneSteps.Onboarded();
            again.Type(Strings.email_placeholder, "bob@northwind.example");
            again.Tap($"( {Strings.request} )");
            again.Shows(Strings.verification_code_failed_text);
            // On the server's refusal the app shows a wait of 10 minutes and stays on the login
            // page.
            Assert.Contains(string.Format(Strings.retry_attempts_exceeded_text, 10), again.Screen());
            Assert.Contains("[LoginPage]", again.Screen());
            return Task.CompletedTask;
        });
    }
}
