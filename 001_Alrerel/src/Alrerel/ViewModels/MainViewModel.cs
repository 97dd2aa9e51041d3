/*
 * Holds the main screen's services and reports whether login is required, read live from user
 * settings on each access.
 */
using Alrerel.Interfaces;

namespace Alrerel.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public readonly ITokenHandler _tokenHandler;
        private readonly IUserSettings _userSettings;
        public readonly IDeviceService _deviceService;
        public bool IsLoginRequired => _userSettings.IsLoginRequired;

        public MainViewModel(ITracker tracker, INavigationService navigationService, ITokenHandler tokenHandler, IUserSettings userSettings, IDeviceService deviceService) : base(tracker, navigationService)
        {
            _tokenHandler = tokenHandler;
            _userSettings = userSettings;
            _deviceService = deviceService;
            // Token watching starts during construction, so creating this view model is enough to
            // begin it.
            _tokenHandler.StartWatching();
        }
    }
}
