/*
 * Shows one notification's detail and lets the user respond, binding page controls to a
 * NotificationViewModel. All bindings and subscriptions are created in SetupBindings and added to
 * one CompositeDisposable, so they are disposed together. When a detail arrives, the layout is
 * shown and its Responded and Closed flags decide which response area appears. Setting AckResponse
 * animates the action grid out and the response container in. Navigate values push a follow-up
 * page, and leaving the page cancels the detail fetch.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Inbox;
using Alrerel.UI.Controls;
using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : BasePage<NotificationViewModel>
    {
        public NotificationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The pending detail request is cancelled before base handling runs.
            ViewModel.CancelGetNotificationDetailTask();
            base.OnDisappearing();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, vm => vm.NotificationDetail.Initiator, f => f.initiator.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.NotificationDetail.Title, f => f.title.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.NotificationDetail.InitiatorInitials, f => f.initiatorInitials.Text)
                .DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, x => x.NotificationDetail.Options, x => x.responseActionList.ItemsSource)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.NotificationDetail.Message, f => f.message.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.ShowResponseHeadline, f => f.responseTitle.IsVisible)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.Title, f => f.Title)
            .DisposeWith(compositeDisposable);

            // Converts SentOn to local time and formats it with the "g" pattern, the current
            // culture's short date and time.
            this.OneWayBind(ViewModel, vm => vm.NotificationDetail.SentOn, f => f.sentOn.Text, arg => arg.ToLocalTime().ToString("g"))
               .DisposeWith(compositeDisposable);

            // DateTime.MinValue is treated as not yet responded, so an empty string is shown
            // instead of a date.
            this.OneWayBind(ViewModel, vm => vm.RespondedOn, f => f.respondedOn.Text, arg => arg == DateTime.MinValue ? "" : arg.ToLocalTime().ToString("g"))
                .DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, x => x.SelectedActionResponseCommand, x => x.responseActionList.ItemSelectedCommand)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, x => x.TextResponse, x => x.ackMessage.Text)
               .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, x => x.ResponderInitials, x => x.responderInitials.Text)
               .DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, x => x.AckRespondTap, x => x.ackRespondTap)
               .DisposeWith(compositeDisposable);

            // Null details are filtered out so the flags can be read safely. mainLayout stays
            // hidden until a detail arrives.
            this.WhenAnyValue(x => x.ViewModel.NotificationDetail)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    responseActionGrid.IsVisible = !x.Responded && !x.Closed;

                    // An earlier text response is shown without animation. Setting TranslationY to
                    // 0 places the container at its resting position.
                    if (x.Responded && !string.IsNullOrWhiteSpace(ViewModel.TextResponse))
                    {
                        responseContainer.TranslationY = 0;
                        responseContainer.IsVisible = true;
                    }

                    mainLayout.IsVisible = true;
                })
                .DisposeWith(compositeDisposable);

            // Runs only when AckResponse becomes true. The awaited steps run in order: the grid
            // slides 1000 units left over 300 ms and is hidden. The container then slides to its
            // origin in 250 ms, dips 5 units and returns in 50 ms each.
            this.WhenAnyValue(x => x.ViewModel.AckResponse)
                .Where(x => x)
                .Subscribe(async _ =>
                {
                    await responseActionGrid.TranslateTo(-1000, 0, 300);
                    responseActionGrid.IsVisible = false;

                    responseContainer.IsVisible = true;
                    await responseContainer.TranslateTo(0, 0, 250);
                    await responseContainer.TranslateTo(0, 5, 50, Easing.CubicOut);
                    await responseContainer.TranslateTo(0, 0, 50, Easing.CubicOut);
                })
                .DisposeWith(compositeDisposable);

            // Each value emitted by Navigate is passed to a new NotificationFollowupPage, which is
            // pushed onto the navigation stack.
            this.WhenAnyObservable(x => x.ViewModel.Navigate)
                .Select(async x => await Navigation.PushAsync(new NotificationFollowupPage(x)))
                .Subscribe()
                .DisposeWith(compositeDisposable);
        }
    }
}
