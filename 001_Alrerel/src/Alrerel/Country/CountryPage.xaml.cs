/*
 * Code-behind for a country list page whose view model is either created here or passed in. It
 * sets up no bindings of its own, and both the activated and item-selected handlers simply close
 * the page with PopModalAsync.
 */
using Alrerel.UI.Pages;
using Xamarin.Forms;

namespace Alrerel.Country
{
    public partial class CountryPage : BasePage<CountryViewModel>
    {
        public CountryPage()
        {
            InitializeComponent();
            ViewModel = new CountryViewModel();
        }

        public CountryPage(CountryViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
        }

        private async void Handle_Activated(object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
