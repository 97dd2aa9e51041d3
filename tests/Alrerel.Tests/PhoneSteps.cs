/*
 * Extension methods that turn user actions into text commands for Phone. A control is found by the
 * label beside its bracketed number in the screen text, then tapped or typed into by that number.
 * Do fails the test if a command returns any text, and Shows polls the screen for up to fifteen
 * seconds. WithServer sets ALREREL_SERVER for the run and clears it in a finally block. Onboarded
 * and SignIn bring a phone to the login page and then to the inbox.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.Settings;
using Alrerel.Device;
using Alrerel.Resources;
using Alrerel.Server;
using Xunit;

namespace Alrerel.Tests
{
    // What a user does on the phone, found by what the screen shows.
    public static class PhoneSteps
    {
        /// <summary>
        /// Takes the first screen line that contains the text and starts with "[n]". For example, "
        /// [4] ( Next )" gives 4 for "( Next )". Lines without a leading number are skipped.
        /// </summary>
        public static int Number(this Phone phone, string shown)
        {
            var screen = phone.Screen();
            var line = screen.Split('\n').FirstOrDefault(l => l.Contains(shown) && Regex.IsMatch(l, @"^\s*\[\d+\]"));
            Assert.True(line != null, $"'{shown}' is not on the screen:\n{screen}");
            // The match is the first bracketed number on the line, which is the leading one
            // checked above.
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        public static void Tap(this Phone phone, string shown) => Do(phone, $"tap {phone.Number(shown)}");

        /// <summary>
        /// field is a label found on screen, such as an entry's hint; text follows the number,
        /// spaces included.
        /// </summary>
        public static void Type(this Phone phone, string field, string text) => Do(phone, $"type {phone.Number(field)} {text}");

        public static void Do(this Phone phone, string command)
        {
            var reply = phone.Do(command);
            // An empty reply means the command was accepted; otherwise the message shows the
            // reply, the screen and the last twelve events.
            Assert.True(reply.Length == 0, $"{command}: {reply}\n{phone.Screen()}\n{string.Join("\n", phone.Events.TakeLast(12))}");
        }

        // The server stand-in on a free port, with the app pointed at it.
        public static async Task WithServer(Func<RunningServer, Task> run)
        {
            // Port 0 lets the operating system choose a free port; await using stops the server
            // after run, even when it throws.
            await using var server = await AlrerelServer.StartAsync(port: 0);
            // Set before run so that phones created inside it use this server's address.
            Environment.SetEnvironmentVariable("ALREREL_SERVER", server.BaseUrl);
            try
            {
                await run(server);
            }
            finally
            {
                // Cleared so a later test does not reach a stopped server.
                Environment.SetEnvironmentVariable("ALREREL_SERVER", null);
            }
        }

        // A phone whose app has seen its onboarding, started.
        public static Phone Onboarded(SettingsImpl settings = null)
        {
            // Callers pass their own settings when they read them after the phone is gone or share
            // them across restarts.
            settings = settings ?? new SettingsImpl();
            settings.Set("OnboardingViewed", true);
            var phone = new Phone(settings);
            phone.Start();
            return phone;
        }

        public static void SignIn(this Phone phone, string username, string password)
        {
            phone.Shows("[LoginPage]");
            // The login page first offers a choice; this entry opens the username and password
            // fields.
            phone.Tap(Strings.have_a_username_and_password);
            phone.Type(Strings.enter_your_username, username);
            phone.Type(Strings.enter_your_password, password);
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[InboxPage]");
        }

        // Taps an entry of the menu, then closes the drawer when it stays open over the page the entry opened.
        public static void FromMenu(this Phone phone, string entry)
        {
            Do(phone, "menu");
            phone.Tap(entry);
            // Some entries leave the drawer open over their page, so a second menu command closes
            // it.
            if (phone.Screen().Contains("[MenuPage]"))
            {
                Do(phone, "menu");
            }
        }

        public static void Shows(this Phone phone, string text)
        {
            // Polls through WaitFor instead of checking once, because screens change after
            // asynchronous work.
            Assert.True(phone.WaitFor(s => s.Contains(text), TimeSpan.FromSeconds(15)), $"'{text}' did not show:\n{phone.Screen()}");
        }
    }
}
