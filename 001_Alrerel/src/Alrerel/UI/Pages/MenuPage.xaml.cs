/*
 * Code-behind for a menu page that shows either a check-in button or a checked-in panel from the
 * view model's state, and on each appearance loads the profile, adding one if none is recorded.
 */
using Alrerel.ViewModels;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XF = Xamarin.Forms;

namespace Alrerel.UI.Pages
{
	public partial class MenuPage : BasePage<MenuViewModel>
	{
		public MenuPage()
		{
			InitializeComponent();

			On<iOS>().SetUseSafeArea(true);
		}

		protected override void SetupBindings(CompositeDisposable compositeDisposable)
		{
			// Watching the city too re-runs the update when only the location changes; the city is
			// read from the view model, so only the flag is passed.
			this.WhenAnyValue(x => x.ViewModel.CheckedIn, x => x.ViewModel.LocationCityState)
				.Subscribe(x =>
				{
					SetCheckedInStatus(x.Item1);
				}).DisposeWith(compositeDisposable);
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			if (ViewModel is object)
			{
				// Awaiting the load lets IsProfileAdded reflect the loaded profile.
				await ViewModel?.LoadProfile?.Execute();

				if (!ViewModel.IsProfileAdded) //check if its a new login or not
				{
					ViewModel.AddUserProfile();
				}
			}
		}

		void SetCheckedInStatus(bool isCheckedIn)
		{
			// The branches mirror each other, so the button and the grid are never shown together.
			if (isCheckedIn)
			{
				checkinButton.IsVisible = false;
				checkInGrid.IsVisible = true;

				viewLocationText.Text = Alrerel.Resources.Strings.view_location.ToUpper();
				checkinStatus.Text = Alrerel.Resources.Strings.currently_checked_in;
				checkinCityState.Text = ViewModel?.LocationCityState?.ToUpper();
				checkinCityState.IsVisible = true;
			}
			else
			{
				checkinButton.IsVisible = true;
				checkInGrid.IsVisible = false;

				checkinButton.Text = Alrerel.Resources.Strings.check_in.ToUpper();
				checkinStatus.Text = Alrerel.Resources.Strings.not_currently_checked_in;
				checkinCityState.IsVisible = false;
				checkinCityState.Text = string.Empty;
			}
		}
	}
}
