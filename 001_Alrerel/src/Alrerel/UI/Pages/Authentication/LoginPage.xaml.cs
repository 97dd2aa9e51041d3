using System.Reactive.Disposables;

using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

using Alrerel.Resources.Languages;
using Alrerel.ViewModels;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage<LoginViewModel>
    {
        public LoginPage()
		{
			InitializeComponent();
            
            PopupNavigation.Instance.PopAllAsync();
		}
    }
}
