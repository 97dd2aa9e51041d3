/*
 * Drives a simulated phone through reporting a lookout. This covers location details, title and
 * description, photos, confirmation and sending, then the "my incidents" list and one lookout
 * opened read-only. OnTheDetailPage signs alice in and walks from the menu through the lookout map
 * to the detail page. Photos lists the files the fake camera reported, in the order taken. Server
 * failures are simulated by setting the cloud Lookouts list to null and restoring it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alrerel.Device;
using Alrerel.Resources;
using Alrerel.Server;
using Alrerel.UI.Controls;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Alrerel.Tests
{
    // Job 8, reporting a lookout: the place, its details and photos, sending it, my incidents and one of them read-only.
    public class LookoutTests
    {
        [Fact]
        public Task ALookoutWithTwoPhotosIsStoredWithBothFilesAndOpensReadOnlyFromMyIncidents() => PhoneSteps.WithServer(async server =>
        {
            server.Store.Read(st =>
            {
                // Seeds an older lookout for a1 so the list can be checked for newest-first order.
                st.Env("cloud").Lookouts.Add(new Lookout { Id = "l-old", SenderId = "a1", Title = "Broken fence", CreatedTime = DateTime.UtcNow.AddDays(-1) });
                return 0;
            });
            // With the camera not pre-allowed, the first photo raises two permission prompts,
            // answered next. The second photo needs none.
            using var phone = OnTheDetailPage(cameraAllowed: false);
            phone.Tap(Strings.add_location_details_capitalized);
            phone.Type(Strings.more_detail_lookout_address, "By the north gate");
            phone.Type(Strings.enter_title_or_subject, "Fallen tree");
            phone.Type(Strings.describe_what_you_see, "A tree blocks the road");
            phone.Tap(Strings.take_a_photo);
            phone.Do("answer allow");
            phone.Do("answer allow");
            phone.Tap(Strings.take_a_photo);
            var files = Photos(phone);
            Assert.Equal(2, files.Length);
            // The page shows the photo taken last.
            Assert.Contains($"] image {files[1]}\n", phone.Screen());

            phone.Tap($"( {Strings.next} )");
            phone.Shows("[LookoutConfirmationPage]");
            var screen = phone.Screen();
            Assert.Contains("] By the north gate\n", screen);
            Assert.Contains("] Fallen tree\n", screen);
            Assert.Contains($"] image {files[0]}\n", screen);
            phone.Tap($"( {Strings.send} )");
            phone.Shows($"!! Alert: {Strings.incident_successfully_sent} [{Strings.done}]");
            phone.Do($"answer {Strings.done}");

            phone.Shows("[LookoutIncidentListPage]");
            // The new lookout is listed at [2], above the seeded one at [3].
            Assert.Matches(@"\[2\] \* Fallen tree \| A tree blocks the road \|.*\n\[3\] \* Broken fence", phone.Screen());
            var (id, photos) = server.Store.Read(st =>
            {
                var sent = st.Env("cloud").Lookouts.Single(l => l.Title == "Fallen tree");
                Assert.Equal(("a1", "By the north gate"), (sent.SenderId, sent.LookoutAddressDetail));
                // Maps each stored photo id to its bytes in the store's Photos.
                return (sent.Id, sent.Photos.Select(p => st.Photos[p].Bytes).ToList());
            });
            // Sorting both sides by their Base64 form compares the files with the stored photos
            // without depending on their order.
            Assert.Equal(files.Select(File.ReadAllBytes).OrderBy(Convert.ToBase64String), photos.OrderBy(Convert.ToBase64String));

            phone.Tap("Fallen tree");
            phone.Shows($"{Strings.lookout_detail} [LookoutConfirmationReadOnlyPage]");
            screen = phone.Screen();
            Assert.Contains("] A tree blocks the road\n", screen);
            Assert.DoesNotContain($"( {Strings.send} )", screen);
            var urls = screen.Split('\n').Where(l => l.Contains("] image http")).Select(l => l.Substring(l.IndexOf("http"))).ToList();
            Assert.Equal(2, urls.Count);
            // The read-only page loads photos from server URLs built from the lookout id, and the
            // first URL must serve one of the stored photos.
            Assert.All(urls, u => Assert.StartsWith($"{server.BaseUrl}/cloud/incident/api/lookouts/photos/{id}-", u));
            using var http = new HttpClient();
            Assert.Contains(await http.GetByteArrayAsync(urls[0]), photos);
            Assert.Empty(phone.Crashes);
        });

        [Fact]
        public Task ALookoutWithoutATitleIsRefusedByTheDetailPage() => PhoneSteps.WithServer(server =>
        {
            using var phone = OnTheDetailPage();
            phone.Type(Strings.describe_what_you_see, "Smoke from the roof");
            phone.Tap($"( {Strings.next} )");

            Assert.Contains("[LookoutDetailPage]", phone.Screen());
            // The title's line turns red; the details, given, stay valid.
            Assert.Contains($"] entry ({Strings.enter_title_or_subject}) {{line #D32F2F}}\n", phone.Screen());
            var details = phone.Run(() => Application.Current.MainPage.Descendants().OfType<CustomEditor>().Single().BorderColor);
            // The description editor, which was filled in, must not have the red border colour.
            Assert.NotEqual(Application.Current.Resources["AlrerelRedColor"], details);

            phone.Type(Strings.enter_title_or_subject, "Smoke");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[LookoutConfirmationPage]");
            // Passing validation only reaches confirmation, so nothing is stored yet.
            Assert.Empty(server.Store.Read(st => st.Env("cloud").Lookouts));
            return Task.CompletedTask;
        });

        [Fact]
        public Task DiscardingAsksFirstThenDeletesThePhotosTaken() => PhoneSteps.WithServer(server =>
        {
            using var phone = OnTheDetailPage();
            phone.Tap(Strings.take_a_photo);
            var photo = Photos(phone).Single();

            // "tap 1" taps item 1 on screen, which here asks whether to discard the lookout.
            phone.Do("tap 1");
            phone.Shows($"!! Confirm: {Strings.discard_this_lookout}");
            phone.Do($"answer {Strings.cancel}");
            Assert.Contains("[LookoutDetailPage]", phone.Screen());
            // Cancelling keeps the page and leaves the photo file on disk.
            Assert.True(File.Exists(photo));

            phone.Do("back");
            // Going back and confirming the discard returns to the map and deletes the photo file.
            phone.Do($"answer {Strings.lookout_discard}");
            phone.Shows("[LookoutMapPage]");
            Assert.False(File.Exists(photo));
            return Task.CompletedTask;
        });

        [Fact]
        public Task NoMoreThanThreePhotosAreTaken() => PhoneSteps.WithServer(server =>
        {
            using var phone = OnTheDetailPage();
            for (var i = 0; i < 4; i++)
            {
                phone.Tap(Strings.take_a_photo);
            }
            // The fourth tap adds no photo, so there are three photos, each with its own Remove
            // button.
            Assert.Equal(3, Photos(phone).Length);
            Assert.Equal(3, phone.Screen().Split('\n').Count(l => l.Contains($"( {Strings.remove} )")));
            return Task.CompletedTask;
        });

        [Fact]
        public Task ASendTheServerFailsIsOfferedAgainAndGoesThroughOnRetry() => PhoneSteps.WithServer(server =>
        {
            using var phone = OnTheDetailPage();
            phone.Type(Strings.enter_title_or_subject, "Gas smell");
            phone.Type(Strings.describe_what_you_see, "Near the boiler room");
            phone.Tap($"( {Strings.next} )");
            phone.Shows("[LookoutConfirmationPage]");
            var lookouts = server.Store.Read(st => st.Env("cloud").Lookouts);
            // Keeps the list and nulls it so the server fails the next send. It is restored before
            // the retry.
            server.Store.Read(st => st.Env("cloud").Lookouts = null);

            phone.Tap($"( {Strings.send} )");
            phone.Shows($"{Strings.trouble_submitting_incident} [{Strings.try_again}] [{Strings.cancel}]");
            server.Store.Read(st => st.Env("cloud").Lookouts = lookouts);
            phone.Do($"answer {Strings.try_again}");
            phone.Shows(Strings.incident_successfully_sent);
            // The retry stores exactly one lookout.
            Assert.Equal("Gas smell", server.Store.Read(st => st.Env("cloud").Lookouts.Single().Title));
            return Task.CompletedTask;
        });

        [Fact]
        public Task MyIncidentsPagesThroughAllMyLookoutsNewestFirst() => PhoneSteps.WithServer(server =>
        {
            server.Store.Read(st =>
            {
                for (var i = 1; i <= 25; i++)
                {
                    // Twenty-five lookouts for a1, an hour apart, so "Lookout 01" is the newest.
                    // Bob's newer lookout must not appear in alice's list.
                    st.Env("cloud").Lookouts.Add(new Lookout { Id = $"l-{i}", SenderId = "a1", Title = $"Lookout {i:00}", CreatedTime = DateTime.UtcNow.AddHours(-i) });
                }
                st.Env("cloud").Lookouts.Add(new Lookout { Id = "l-bob", SenderId = "a2", Title = "Bob's lookout", CreatedTime = DateTime.UtcNow });
                return 0;
            });
            using var phone = OnTheDetailPage();
            phone.Do("back");
            phone.Do($"answer {Strings.lookout_discard}");
            phone.Shows("[LookoutMapPage]");
            phone.Do("tap 1");
            // The first page reaches "Lookout 20". Scrolling to item index 19, the 20th, must load
            // 21 to 25.
            phone.Shows("Lookout 20");
            // Scrolled to its last row, the list asks the server for the page after it.
            phone.Run(() =>
            {
                var list = Application.Current.MainPage.Descendants().OfType<ListView>()
                    .Single(l => l.ItemsSource is Xamarin.Forms.Extended.InfiniteScrollCollection<Models.Lookout>);
                list.ScrollTo(((System.Collections.IList)list.ItemsSource)[19], ScrollToPosition.End, false);
            });
            phone.Shows("Lookout 25");

            var rows = phone.Screen().Split('\n').Where(l => l.Contains("] * ")).Select(l => l.Split(" * ")[1].Split(" |")[0]).ToList();
            // All 25 rows appear exactly once, newest first, and bob's is excluded.
            Assert.Equal(Enumerable.Range(1, 25).Select(i => $"Lookout {i:00}"), rows);

            // A pull the server fails stops spinning; back returns to the map.
            server.Store.Read(st => st.Env("cloud").Lookouts = null);
            phone.Do("pull");
            phone.Do("wait");
            // After a failed pull, the list must stop showing its refreshing marker.
            Assert.DoesNotContain("(refreshing...)", phone.Screen());
            Assert.Empty(phone.Crashes);
            phone.Do("back");
            phone.Do("back");
            phone.Shows("[LookoutMapPage]");
            return Task.CompletedTask;
        });

        // Alice on the lookout detail page for the place the phone is at (location allowed, as after the onboarding).
        private static Phone OnTheDetailPage(bool cameraAllowed = true)
        {
            var phone = PhoneSteps.Onboarded();
            // Location is granted up front, so the map page offers Next without a prompt.
            phone.Permissions.Statuses[Permission.Location] = PermissionStatus.Granted;
            if (cameraAllowed)
            {
                phone.Permissions.Statuses[Permission.Camera] = PermissionStatus.Granted;
                phone.Permissions.Statuses[Permission.Storage] = PermissionStatus.Granted;
            }
            phone.SignIn("alice", "Alrerel1!");
            phone.Do("menu");
            phone.Tap(Strings.lookout_capitalized);
            // The map page is up once its Next button shows. Next then leads to the detail page,
            // recognised by its photo button.
            phone.Shows($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            phone.Shows(Strings.take_a_photo);
            return phone;
        }

        /// <summary>
        /// Takes the path after the "[camera] photo " prefix of each camera event.
        /// </summary>
        private static string[] Photos(Phone phone) =>
            phone.Events.Where(e => e.StartsWith("[camera] photo ")).Select(e => e.Substring("[camera] photo ".Length)).ToArray();
    }
}
