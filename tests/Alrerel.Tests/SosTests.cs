/*
 * Drives the SOS flow on a simulated phone against a test server and checks which number is
 * dialled and what the server records. Each test signs in a seeded user, sets or turns off the
 * GPS, opens SOS from the menu and answers the location prompt, and the screen text then decides
 * which button the test taps. The dialled number is read from the phone's messaging log and SOS
 * alerts from the server store, picked by environment name, so each test compares what left the
 * phone with what arrived.
 */
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Resources;
using Xunit;

namespace Alrerel.Tests
{
    // Job 9: SOS, the address where the phone is, the emergency number of its country, the call and the SOS location.
    public class SosTests
    {
        [Fact]
        public Task InLondonTheCallDialsTheUkNumberAndSendsTheSosPosition() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            // These coordinates are the ones the stored alert must carry at the end of the test.
            phone.Do("gps 51.5145 -0.0803");
            phone.FromMenu(Strings.sos.ToUpper());
            phone.Do("answer allow");
            phone.Shows("] Fabrikam London Office, 30 St Mary Axe, London, England EC3A 8BF\n");
            Assert.Contains($"] {Strings.local_emergency}\n", phone.Screen());

            phone.Tap(Strings.local_emergency);
            // Single also proves exactly one message was sent, so the call went out once.
            Assert.Equal("999", phone.Messaging.Log.Single().To);
            var alert = server.Store.Read(st => st.Env("cloud").SosAlerts.Single());
            // A single tuple compares the account and both coordinates at once, and .Value throws
            // on a missing coordinate, so an alert without a position fails here.
            Assert.Equal(("a1", 51.5145, -0.0803), (alert.AccountId, alert.Latitude.Value, alert.Longitude.Value));
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task AnOrganisationWithACommandCentreIsCalledThereInsteadOfTheLocalNumber() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            // olivia's organisation (on premises) has a command centre; alice's has none.
            phone.SignIn("olivia", "Alrerel6!");
            phone.Do("gps 45.4236 -75.7009");
            phone.FromMenu(Strings.sos.ToUpper());
            phone.Do("answer allow");
            phone.Shows("] Parliament Hill, 111 Wellington St, Ottawa, ON K1A 0A9\n");
            Assert.Contains($"] {Strings.custom_emergency}\n", phone.Screen());

            phone.Tap(Strings.custom_emergency);
            // The command centre number replaces the local one for this organisation.
            Assert.Equal("16135550100", phone.Messaging.Log.Single().To);
            // The alert lands in the "onprem" environment's store rather than in "cloud".
            Assert.Single(server.Store.Read(st => st.Env("onprem").SosAlerts));
            return Task.CompletedTask;
        });

        [Fact]
        public Task WithoutAPositionTheCountryChosenFromTheSearchedListGivesTheNumber() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("bob", "Alrerel2!");
            phone.Do("gps off");
            phone.FromMenu(Strings.sos.ToUpper());
            phone.Do("answer allow");
            phone.Shows($"] {Strings.current_location_not_detected_country}\n");

            phone.Tap(Strings.view_list_of_country);
            phone.Type(Strings.search_by_country_name, "ger");
            var screen = phone.Screen();
            Assert.Contains("-- G --\n", screen);
            // After filtering by "ger", exactly one line carries the "* " marker that the next tap
            // looks for.
            Assert.Single(screen.Split('\n'), l => l.Contains("] * "));
            phone.Tap("* Germany");
            phone.Shows($"] {Strings.custom_emergency}\n");
            Assert.Contains($"] {Strings.current_location_not_detected_custom_number}\n", phone.Screen());

            phone.Tap(Strings.custom_emergency);
            Assert.Equal("112", phone.Messaging.Log.Single().To);
            // With no position, the call still goes out but no alert is stored.
            Assert.Empty(server.Store.Read(st => st.Env("cloud").SosAlerts));
            return Task.CompletedTask;
        });

        [Fact]
        public Task WithoutLocationPermissionTheLocationRequiredViewShows() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.sos.ToUpper());
            // Denying the prompt must lead to the disabled-location view instead of an address.
            phone.Do("answer deny");
            phone.Shows($"] {Strings.location_disabed}\n");
            Assert.Contains($"] ( {Strings.Go_to_settings} )\n", phone.Screen());
            return Task.CompletedTask;
        });
    }
}
