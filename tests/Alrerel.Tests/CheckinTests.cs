/*
 * Drives a simulated phone against a running server through checking in by place search, by
 * current GPS position and by a long press on the map, then through the location-denied path and
 * checking out. Each test runs inside PhoneSteps.WithServer. The server it hands over exposes a
 * Store, which the test reads to see what the app saved, or writes to seed a check-in. Steps
 * follow the order a user would take. The phone signs in, opens the check-in item from the menu
 * and answers the location prompt before the page can be used.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Resources;
using Alrerel.Server;
using Xunit;

namespace Alrerel.Tests
{
    // Job 7: check in (place search, current position, long press on the map, duration) and check out.
    public class CheckinTests
    {
        [Fact]
        public Task SearchingListsTheMatchingPlacesAndCheckingInForADayIsStoredAndShownInTheMenu() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.check_in.ToUpper());
            phone.Do("answer allow");

            phone.Type(Strings.search_hint, "seattle");
            phone.Shows("* Pike Place Market, 85 Pike St, Seattle, WA 98101");
            // Result rows are the screen lines containing "] * ". Searching "seattle" must give
            // exactly three of them, each with a Seattle, WA address.
            var rows = phone.Screen().Split('\n').Where(l => l.Contains("] * ")).ToList();
            Assert.Equal(3, rows.Count);
            Assert.All(rows, row => Assert.Contains("Seattle, WA", row));

            phone.Tap("* Pike Place Market");
            // Tapping a result moves the map pin to that place's coordinates.
            phone.Shows($"pin {Strings.checkin_location} at 47.6097,-122.3422");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[CheckinDurationPage]");
            // The duration page repeats the chosen place's full address as a line of its own.
            Assert.Contains("] Pike Place Market, 85 Pike St, Seattle, WA 98101\n", phone.Screen());

            phone.Tap($"* {Strings.one_day}");
            Assert.Contains(Strings.confirm_checkin, phone.Screen());
            // Nothing is saved until the confirm dialog is accepted. After that the app returns to
            // the inbox and raises a success toast.
            phone.Do("answer " + Strings.ok);
            phone.Shows("[InboxPage]");
            Assert.Contains("[toast] " + Strings.successful_checkin, phone.Events);

            var checkin = server.Store.Read(st => st.Env("cloud").Accounts.Single(a => a.Id == "a1").Checkin);
            Assert.Equal("pl-sea-pike", checkin.PlaceId);
            // The one-day expiration is set at confirmation, just before this read, so it falls in
            // the minute before now plus one day. For example, confirming at 10:00:00 and reading
            // at 10:00:02 puts it between 09:59:02 and 10:00:02 the next day.
            Assert.InRange(checkin.Expiration.Value, DateTime.UtcNow.AddDays(1).AddMinutes(-1), DateTime.UtcNow.AddDays(1));

            phone.Do("menu");
            var menu = phone.Screen();
            // The menu shows the checked-in city and state in upper case.
            Assert.Contains("] SEATTLE, WA\n", menu);
            Assert.Contains(Strings.currently_checked_in, menu);
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task CheckingInAtTheCurrentPositionUsesTheNearestPlaceUntilTheChosenDate() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("bob", "Alrerel2!");
            // The position is set before the page opens, so the first place listed is the one
            // nearest 51.531,-0.124.
            phone.Do("gps 51.531 -0.124");
            phone.FromMenu(Strings.check_in.ToUpper());
            phone.Do("answer allow");
            phone.Shows("] King's Cross Station, Euston Rd, London, England N1 9AL\n");

            // The phone moves; the location button finds the new place.
            phone.Do("gps 48.87 2.33");
            phone.Tap("image current_location");
            phone.Shows("] Fabrikam Paris, 8 Rue de la Paix, Paris, Ile-de-France 75002\n");
            phone.Tap($"( {Strings.next} )");

            phone.Tap($"* {Strings.custom_date_and_time}");
            // DateTime.Today is local midnight. The picker is answered in yyyy-MM-dd form, and the
            // stored expiration must equal that local midnight converted to UTC, with no time of
            // day added.
            var until = DateTime.Today.AddDays(10);
            phone.Do("answer " + until.ToString("yyyy-MM-dd"));
            Assert.Contains(until.ToShortDateString(), phone.Screen());
            phone.Do("answer " + Strings.ok);
            phone.Shows("[InboxPage]");

            var checkin = server.Store.Read(st => st.Env("cloud").Accounts.Single(a => a.Id == "a2").Checkin);
            Assert.Equal("pl-par-office", checkin.PlaceId);
            Assert.Equal(until.ToUniversalTime(), checkin.Expiration);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ALongPressOnTheMapPinsTheNearestPlace() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.check_in.ToUpper());
            phone.Do("answer allow");
            phone.Shows("\nmap | pin");

            // The pin lands on the nearest place's own coordinates, 45.5163,-122.6816, not on the
            // pressed point.
            phone.Do("longpress 45.52 -122.68");
            phone.Shows("] Northwind Portland Clinic, 1000 SW Broadway, Portland, OR 97205\n");
            Assert.Contains($"map | pin {Strings.checkin_location} at 45.5163,-122.6816\n", phone.Screen());
            phone.Tap($"( {Strings.next} )");
            // The duration page lists the pinned place as its first row.
            phone.Shows("[CheckinDurationPage] ==\n[1] Northwind Portland Clinic, 1000 SW Broadway");
            return Task.CompletedTask;
        });

        [Fact]
        public Task WithLocationDeniedThePageShowsItsLocationRequiredView() => PhoneSteps.WithServer(server =>
        {
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.check_in.ToUpper());
            // Denying the permission brings up a confirm dialog. Behind it the page swaps to its
            // location-required view, and no Next button is offered.
            phone.Do("answer deny");
            phone.Shows($"!! Confirm: {Strings.location_disabed} - {Strings.location_disabed_tap_settings}");
            var screen = phone.Screen();
            Assert.Contains($"] {Strings.location_disabed}\n", screen);
            Assert.Contains($"] ( {Strings.Go_to_settings} )\n", screen);
            Assert.DoesNotContain($"( {Strings.next} )", screen);

            // Denied, the permission is given in the app's settings; with location off, in the location settings.
            phone.Do("answer " + Strings.Go_to_settings);
            // While the permission is denied, Go to settings opens the app's detail settings and
            // not the location source settings.
            Assert.Contains("[settings] android.settings.APPLICATION_DETAILS_SETTINGS package:com.alrerel.mobile", phone.Events);
            Assert.DoesNotContain("[settings] android.settings.LOCATION_SOURCE_SETTINGS", phone.Events);
            // The permission is granted directly on the fake phone and GPS is switched off. The
            // same dialog must then lead to the location source settings instead.
            phone.Permissions.Statuses[Plugin.Permissions.Abstractions.Permission.Location] = Plugin.Permissions.Abstractions.PermissionStatus.Granted;
            phone.Do("gps off");
            phone.FromMenu(Strings.check_in.ToUpper());
            phone.Shows($"!! Confirm: {Strings.location_disabed} - {Strings.location_disabed_tap_settings}");
            phone.Do("answer " + Strings.Go_to_settings);
            Assert.Contains("[settings] android.settings.LOCATION_SOURCE_SETTINGS", phone.Events);
            return Task.CompletedTask;
        });

        [Fact]
        public Task CheckingOutClearsTheCheckin() => PhoneSteps.WithServer(server =>
        {
            // Store.Read runs an assigning lambda here, seeding account a1 with a check-in that
            // expires in two days, so the menu offers to view the location.
            server.Store.Read(st => st.Env("cloud").Accounts.Single(a => a.Id == "a1").Checkin = new Checkin
            {
                PlaceId = "pl-sea-pike",
                Address1 = "85 Pike St",
                City = "Seattle",
                State = "WA",
                Zip = "98101",
                Expiration = DateTime.UtcNow.AddDays(2)
            });
            using var phone = PhoneSteps.Onboarded();
            phone.SignIn("alice", "Alrerel1!");
            phone.FromMenu(Strings.view_location.ToUpper());
            phone.Shows("[CheckoutPage]");
            phone.Shows($"map | pin {Strings.checkin_location} at 47.6097,-122.3422");
            // The address is shown as Address1 followed by "City, State".
            Assert.Contains("] 85 Pike St Seattle, WA\n", phone.Screen());

            phone.Tap($"( {Strings.checkout} )");
            phone.Do("answer " + Strings.ok);
            phone.Shows("[InboxPage]");
            // Checking out sets the account's check-in on the server to null.
            Assert.Null(server.Store.Read(st => st.Env("cloud").Accounts.Single(a => a.Id == "a1").Checkin));
            phone.Do("menu");
            Assert.Contains(Strings.not_currently_checked_in, phone.Screen());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });
    }
}
