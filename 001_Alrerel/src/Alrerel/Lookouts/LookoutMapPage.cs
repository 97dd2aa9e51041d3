/*
 * Sets up the shared check-in map page for lookouts, with the lookout title, an incidents icon on
 * the menu button and location permission required.
 */
using Alrerel.Models;
using ReactiveUI;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using Alrerel.UI.Pages;
using Microsoft.AppCenter.Crashes;

namespace Alrerel.Lookouts
{
    public class LookoutMapPage : CheckinMapPage
    {
        protected override string MenuButtonIcon => "ic_view_incidents_white.png";
        protected override string PageTitle => Alrerel.Resources.Strings.lookout;
        protected override bool RequiredLocationPermisson => true;
    }
}
