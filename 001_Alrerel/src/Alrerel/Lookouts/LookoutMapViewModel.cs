/*
 * Reuses the check-in map view model for lookouts, passing every dependency straight to the base.
 * It changes only navigation: the menu command goes to the lookout incident list, and the next
 * command goes to the lookout detail page.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Alrerel.Interfaces;
using Alrerel.ViewModels;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;

namespace Alrerel.Lookouts
{
    public class LookoutMapViewModel : CheckinMapViewModel
	{
        public LookoutMapViewModel(ITracker tracker, INavigationService navigationService, 
			IApiService apiService,
            IGeolocator geolocator, IPermissions permissions, 
			IUserDialogs userDialogs,
			IDeviceService phoneService) :
            base(tracker, navigationService, apiService, geolocator, permissions, userDialogs, phoneService)
        {
        }

        protected override string MenuCommandTargetPage => "lookoutincidents";
        protected override string NextCommandTargetPage => "lookoutdetail";
	}
}
