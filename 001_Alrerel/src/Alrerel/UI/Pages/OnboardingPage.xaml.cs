/*
 * Drives a three-step onboarding screen: each step button is bound to a view-model command, and
 * the view model's ShowStep2 and ShowStep3 flags trigger horizontal slide transitions between the
 * step views. Each transition ends by pulsing the newly shown step's button. All bindings and
 * subscriptions are added to the disposable set passed into SetupBindings, so they are released
 * together with it. The view model's load command is also executed, and iOS alone is flagged for a
 * push prompt.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Alrerel.Interfaces;
using Alrerel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alrerel.UI.Pages;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnboardingPage : BasePage<OnboardingViewModel>
    {
        public OnboardingPage()
        {
            InitializeComponent();

            // The onboarding screen hides the navigation bar and uses a light status bar.
            NavigationPage.SetHasNavigationBar(this, false);
            SetStatusBarStyle(StatusBarStyle.Light);
        }
        
        /// <summary>
        /// Pulses the first step's button each time the page appears: it scales up to 1.2 over 200
        /// ms, then back to 1 over 200 ms, so about 400 ms in all.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await step1Button.ScaleTo(1.2, 200);
            await step1Button.ScaleTo(1, 200);
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.BindCommand(ViewModel, vm => vm.Step1, c => c.step1Button)
                .DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, vm => vm.Step2, c => c.step2Button)
                .DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, vm => vm.Step3, c => c.step3Button)
                .DisposeWith(compositeDisposable);

            // Only true values start the transition. Both slides run concurrently over 250 ms at a
            // 16 ms frame rate; for a width of 320, step1 moves from 0 to -320 while step2 moves
            // from 320 to 0.
            this.WhenAnyValue(x => x.ViewModel.ShowStep2)
                .Subscribe(show =>
                {
                    if (show)
                    {
                        var animation = new Animation();

                        var step1Width = step2.Width;
                        Animation step1Exit = new Animation(d => step1.TranslationX = d, 0, -step1Width, Easing.CubicOut);
                        Animation step2Enter = new Animation(d => step2.TranslationX = d, step1Width, 0, Easing.CubicOut);
                        animation.WithConcurrent(step1Exit, 0, 1);
                        animation.WithConcurrent(step2Enter, 0, 1);

                        // The animation is registered on step2 under the name "Step2", and its
                        // finished callback pulses step2Button.
                        animation.Commit(this.step2, "Step2", 16, 250, null, async (arg1, arg2) =>
                        {
                            await step2Button.ScaleTo(1.2, 200);
                            await step2Button.ScaleTo(1, 200);
                        });
                    }
                })
                .DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.ShowStep3)
                .Subscribe(show =>
                {
                    if (show)
                    {
                        var animation = new Animation();

                        var step1Width = step2.Width;

                        var step2Exit = new Animation();

                        // On Android the exit slide moves step1; on other platforms it moves
                        // step2.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            step2Exit = new Animation(d => step1.TranslationX = d, 0, -step1Width, Easing.CubicOut);
                        }
                        else
                        {
                            step2Exit = new Animation(d => step2.TranslationX = d, 0, -step1Width, Easing.CubicOut);
                        }

                        Animation step3Enter = new Animation(d => step3.TranslationX = d, step1Width, 0, Easing.CubicOut);
                        animation.WithConcurrent(step2Exit, 0, 1);
                        animation.WithConcurrent(step3Enter, 0, 1);

                        animation.Commit(this.step3, "Step3", 16, 250, null, async (arg1, arg2) =>
                        {
                            await step3Button.ScaleTo(1.2, 200);
                            await step3Button.ScaleTo(1, 200);
                        });
                    }
                })
                .DisposeWith(compositeDisposable);

            // The load command is executed for each value of LoadCommand that is observed,
            // including the first one, and SelectMany subscribes to each execution.
            this.WhenAnyValue(x => x.ViewModel.LoadCommand)
                .SelectMany(x => x.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);

            // Assigned on every SetupBindings call, so ViewModel must already be set here; the
            // flag is true only on iOS.
            ViewModel.ShouldPromptForPush = Device.RuntimePlatform == Device.iOS;
        }
	}
}
