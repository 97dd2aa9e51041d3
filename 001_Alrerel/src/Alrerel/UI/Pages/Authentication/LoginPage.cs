/*
 * Login screen that ties a view model's three forms (request a code, verify a code, username and
 * password login) to page controls through two-way ReactiveUI bindings and commands. When a view
 * model is assigned, a subscription sets the default form visibility and environment, and switches
 * to the login form alone when reauthorizing. Every binding and subscription is added to the
 * CompositeDisposable passed to SetupBindings, so all of them end together when it is disposed.
 * Tapping the country selector opens a modal country page built on the view model's
 * CountryViewModel.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Alrerel.Country;
using Alrerel.Interfaces;
using Alrerel.UI.Controls;
using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : BasePage<LoginViewModel>
	{
		public LoginPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			SetStatusBarStyle(StatusBarStyle.Dark);
			// Dismisses any popups still on the popup stack; the task is not awaited, so the
			// constructor returns before they have closed.
			PopupNavigation.Instance.PopAllAsync();
		}

		protected override void SetupBindings(CompositeDisposable compositeDisposable)
		{
			// Runs each time a non-null view model is assigned, so these defaults are applied
			// again for every new view model.
			this.WhenAnyValue(x => x.ViewModel)
				.Where(vm => vm != null)
				.Subscribe(vm =>
				{
					// By default the request-code form is shown and the environment is "US";
					// ShowLogin and ShowVerifyCode are left as the view model has them.
					vm.ShowRequestCode = true;
					this.Title = vm.Title;
					vm.Environment = "US";
					// When reauthorizing, only the login form is visible, and this overrides the
					// ShowRequestCode default set above.
					if (vm.Reauthorize)
					{
						vm.ShowLogin = true;
						vm.ShowVerifyCode = false;
						vm.ShowRequestCode = false;
					}
				}).DisposeWith(compositeDisposable);


			this.Bind(ViewModel, x => x.Version, x => x.version.Text).DisposeWith(compositeDisposable);

			this.Bind(ViewModel, x => x.Title, x => x.Title).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, x => x.ShowLogin, x => x.loginForm.IsVisible).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, x => x.ShowVerifyCode, x => x.verificationForm.IsVisible).DisposeWith(compositeDisposable);

			//login form one to one bindings
			this.Bind(ViewModel, vm => vm.Username, c => c.username.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.Password, c => c.password.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.Environment, c => c.environment.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.CustomEnvironment, c => c.customEnvironment.Text).DisposeWith(compositeDisposable);
			this.BindCommand(ViewModel, vm => vm.Login, c => c.userLoginButton).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.Environment, c => c.environment.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.IsExecuting, c => c.userLoginLoading.IsRunning).DisposeWith(compositeDisposable);


			//authorization Code One To One Bindings
			this.Bind(ViewModel, vm => vm.TextCode, c => c.textCodeEntry.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.RequestCodeEntry, c => c.requestCodeEntry.Text).DisposeWith(compositeDisposable);
			this.BindCommand(ViewModel, vm => vm.LoginCode, c => c.verifyCodeButton).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.IsLoading, c => c.verifyCodeLoading.IsRunning).DisposeWith(compositeDisposable);

			//request Code Form
			this.Bind(ViewModel, x => x.ShowRequestCode, x => x.requestCodeForm.IsVisible)
				.DisposeWith(compositeDisposable);

			this.BindCommand(ViewModel, vm => vm.RequestCode, c => c.requestButton).DisposeWith(compositeDisposable);

			this.Bind(ViewModel, vm => vm.IsRequestingCode, c => c.requestLoading.IsRunning).DisposeWith(compositeDisposable);
			// The label follows the nested shortDisplay of SelectedCountry, so replacing
			// SelectedCountry also updates the label.
			this.Bind(ViewModel, vm => vm.SelectedCountry.shortDisplay, c => c.selectedCountryLabel.Text).DisposeWith(compositeDisposable);
			this.Bind(ViewModel, vm => vm.RequestCodePhone, c => c.requestPhoneNumber.Text).DisposeWith(compositeDisposable);

			// Clicked events become an observable handled on the main thread, because pushing a
			// page has to run on the UI thread.
			Observable.FromEventPattern(ev => selectCountryTap.Clicked += ev, ev => selectCountryTap.Clicked -= ev)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(async args =>
				{
					// The modal page receives the view model's own CountryViewModel instance
					// rather than a new one.
					await Navigation.PushModalAsync(new MainNavigationPage(new CountryPage(ViewModel.CountryViewModel), false));
				}).DisposeWith(compositeDisposable);
		}

		private void Handle_EnvironmentTapped(object sender, EventArgs e)
		{
			// ReactiveCommand.Execute returns a cold observable, so the command only runs once it
			// is subscribed here.
			ViewModel.SelectEnvironment.Execute().Subscribe();
		}

		protected override void OnAppearing()
		{
			// The view model's OnAppearing runs first, before the base page handler.
			ViewModel.OnAppearing();
			base.OnAppearing();
		}
	}
}
