/*
 * Code-behind for the notification initiator form page, which asks its view model to retrieve its
 * properties each time the page is attached, after the base page's attach handling has run.
 */
using Alrerel.Models;
using Alrerel.UI.Pages;
using Xamarin.Forms.Xaml;

[assembly:XamlCompilation (XamlCompilationOptions.Compile)]
namespace Alrerel.Notifications
{
    [XamlFilePath("Notifications/NotificationInitiatorFormPage.xaml")]
    public partial class NotificationInitiatorFormPage : BasePage<NotificationInitiatorFormViewModel>
    {

        public NotificationInitiatorFormPage()
        {
            InitializeComponent();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            ViewModel.RetrieveProperties();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
