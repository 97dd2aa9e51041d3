/*
 * Builds the country picker page on a real CountryService with test settings and pushes it modally
 * inside a MainNavigationPage. It then checks that each country yields one list row, and that
 * choosing a row sets the view model's selection and closes the modal. Application.Current is set
 * first so the page has an app to push onto.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.Settings;
using Alrerel.Country;
using Alrerel.Services;
using Alrerel.Settings;
using Alrerel.UI.Pages;
using Xamarin.Forms;
using Xunit;

namespace Alrerel.Tests
{
    public class CountryPageTests
    {
        [Fact]
        public async Task CountryPageListsTheEmbeddedCountriesAndChoosingOneSetsSelectedCountry()
        {
            var app = new App { MainPage = new ContentPage() };
            Application.Current = app;
            var countryService = new CountryService(new UserSettings(CrossSettings.Current, new TestAccountStore()), new CacheService());
            var viewModel = new CountryViewModel(null, null, countryService);
            var page = new CountryPage(viewModel);
            await app.MainPage.Navigation.PushModalAsync(new MainNavigationPage(page));

            var list = page.Descendants().OfType<ListView>().Single();
            // Each row is read from the Label text of its ViewCell, formatted as "Name (+code)".
            var rows = list.TemplatedItems.OfType<ViewCell>().Select(cell => ((Label)cell.View).Text).ToList();
            Assert.Equal(viewModel.Countries.Count, rows.Count);
            Assert.Contains("United States (+1)", rows);
            Assert.Contains("United Kingdom (+44)", rows);

            var canada = viewModel.Countries.Single(c => c.code == "CA");
            // Setting SelectedItem stands in for a tap. It must update SelectedCountry and empty
            // the modal stack.
            list.SelectedItem = canada;

            Assert.Same(canada, viewModel.SelectedCountry);
            Assert.Equal("(CA) +1", viewModel.SelectedCountry.shortDisplay);
            Assert.Empty(app.MainPage.Navigation.ModalStack);
        }
    }
}
