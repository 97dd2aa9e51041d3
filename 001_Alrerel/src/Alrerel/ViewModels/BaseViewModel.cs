/*
 * Shared base for view models. It holds a tracker and a navigation service, taking each from the
 * Splat locator when the constructor receives null. Errors, alerts, toasts and navigation all run
 * through these two services. Exceptions go from HandleRequestCodeException into HandleException,
 * which records each one with the tracker. An API 401 ends at the login route; other cases may
 * show a PopupControl through DisplayAlert. Subclasses put their reactive subscriptions in
 * SubscriptionDisposables, which Destroy clears, and the four Interaction objects are built only
 * on first access, bound to the main-thread scheduler.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ReactiveUI;
using Acr.UserDialogs;
using Xamarin.Forms;
using Splat;
using Alrerel.Interfaces;
using Alrerel.Controls;
using Alrerel.Resources;
using Alrerel.Actions;
using Alrerel.Services;
using Rg.Plugins.Popup.Services;

namespace Alrerel.ViewModels
{
    public class BaseViewModel : ReactiveUI.ReactiveObject, IDestructible
    {
        /// <summary>
        /// Subclasses add their subscriptions here. Clear disposes them all but leaves the
        /// container usable, so the view model can subscribe again after Destroy.
        /// </summary>
        protected readonly CompositeDisposable SubscriptionDisposables = new CompositeDisposable();
        internal ITracker _tracker;
        internal INavigationService _navigationService;

        readonly Lazy<Interaction<NavigateAction, Unit>> _navigateAction;
        readonly Lazy<Interaction<NavigateAction, Unit>> _navigatePopAction;
        readonly Lazy<Interaction<AlertConfig, Unit>> _displayAlertAction;
        readonly Lazy<Interaction<ConfirmConfig, bool>> _displayConfirmAction;
        /// <summary>
        /// This class never assigns this field, so IsLoading reads false until a subclass assigns
        /// it.
        /// </summary>
        public ObservableAsPropertyHelper<bool> _isLoading;

        public BaseViewModel(ITracker tracker, INavigationService navigationService)
        {
            // Resolve falls back to the locator when the argument is null, so callers may pass
            // null for either service.
            _tracker = this.Resolve<ITracker>(tracker);
            _navigationService = this.Resolve<INavigationService>(navigationService);
            // Lazy delays building each Interaction until its property is first read.
            _navigateAction = new Lazy<Interaction<NavigateAction, Unit>>(() => new Interaction<NavigateAction, Unit>(RxApp.MainThreadScheduler));
            _navigatePopAction = new Lazy<Interaction<NavigateAction, Unit>>(() => new Interaction<NavigateAction, Unit>(RxApp.MainThreadScheduler));
            _displayAlertAction = new Lazy<Interaction<AlertConfig, Unit>>(() => new Interaction<AlertConfig, Unit>(RxApp.MainThreadScheduler));
            _displayConfirmAction = new Lazy<Interaction<ConfirmConfig, bool>>(() => new Interaction<ConfirmConfig, bool>(RxApp.MainThreadScheduler));
        }

        /// <summary>
        /// A 429 API response shows the retry-limit alert whatever showAlert is, and that path does
        /// not reach the tracker. Any other status, and any non-API exception, goes to
        /// HandleException unchanged.
        /// </summary>
        public async Task HandleRequestCodeException(Exception ex, bool showAlert = false)
        {
            if (ex is ApiException)
            {
                var apiEx = ex as ApiException;
                try
                {
                    if (apiEx.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        await DisplayAlert(message: string.Format(Strings.retry_attempts_exceeded_text, 10),
                            title: Strings.verification_code_failed_text);
                    }
                    else
                    {
                        await HandleException(ex, showAlert);
                    }
                }

                catch (Exception e)
                {
                    // If showing the retry alert throws, that new exception is handled instead of
                    // the original one.
                    await HandleException(e, showAlert);
                }
            }
            else
            {
                await HandleException(ex, showAlert);
            }
        }

        /// <summary>
        /// Tracks the exception first, then branches. bypass skips the API-specific handling,
        /// handleUnauthorized allows a root reset to login, and unauthorizedException adds a
        /// login-required alert first. Example: a 401 ApiException with Initiator false and default
        /// flags navigates to login with the root reset, sends ReAuthorizeNotifications and returns
        /// without any generic alert.
        /// </summary>
        public async Task HandleException(Exception ex, bool showAlert = false, bool handleUnauthorized = true, bool bypass = false, bool unauthorizedException = false)
        {
            _tracker.TrackException(ex);

            if (!bypass && ex is ApiException)
            {
                var apiEx = ex as ApiException;

                try
                {
                    if (apiEx.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (unauthorizedException)
                            await DisplayAlert(message: Strings.LoginRequiredText, title: Strings.LoginRequiredTitle);
                        // An initiator 401 instead opens login modally with reauthorize set to
                        // true. A non-initiator 401 with handleUnauthorized false navigates
                        // nowhere but still sends the message below.
                        if (handleUnauthorized && !apiEx.Initiator)
                            await Navigate("login", resetRoot: true);
                        else if (apiEx.Initiator)
                        {
                            await Navigate("login", new Dictionary<string, object>()
                            {
                                { "reauthorize", true}
                            }, modal: true);
                        }
                        MessagingCenter.Send(this, "ReAuthorizeNotifications");
                        // Returning here means a handled 401 never reaches the showAlert checks
                        // below.
                        return;
                    }
                }
                catch (Exception e)
                {
                    // A failure while handling the 401 is only tracked. Control then falls
                    // through, so with showAlert the generic alert can still appear.
                    _tracker.TrackException(e);
                }

                if (apiEx.StatusCode == HttpStatusCode.InternalServerError && showAlert)
                {
                    await DisplayAlert(exception: ex);
                    return;
                }
            }

            // A WebException never produces an alert, even when showAlert is true; it was already
            // tracked above.
            if (ex is WebException)
                return;

            if (showAlert)
                await DisplayAlert(exception: ex);
        }

        public async Task DisplayAlert(
            string message = "",
            string title = "",
            string okBtn = "",
            Exception exception = null,
            bool showSupport = false,
            bool canCancel = false,
            bool showQuestionaire = false,
            bool isTitleOptional = false
        )
        {
            try
            {
                // While PopupControl.IsShowing is true the request is dropped, not queued, so only
                // the popup already showing stays visible.
                if (!PopupControl.IsShowing)
                {
                    // The push is scheduled and not awaited, so this method can finish before the
                    // popup appears. The catch below covers only the scheduling, not failures
                    // inside the lambda.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(new PopupControl(message, title, okBtn, exception, showSupport, canCancel, showQuestionaire, isTitleOptional));
                    });

                }
            }
            catch (Exception e)
            {
                _tracker.TrackException(e);
            }
        }

        /// <summary>
        /// Interaction.Handle throws when no handler has been registered; the catch only tracks
        /// that failure and the user sees nothing.
        /// </summary>
        async Task DisplayErrorAlert()
        {
            try
            {
                await DisplayAlertAction.Handle(new AlertConfig()
                {
                    Title = "Error",
                    Message = "There was an error processing the request.",
                    OkText = Strings.ok
                });
            }
            catch (Exception ex)
            {
                _tracker.TrackException(ex);
            }
        }

        public void DisplayToast(string message)
        {
            // Resolves IUserDialogs on every call. Observable.Start runs the toast on the
            // main-thread scheduler at once, without needing a subscriber.
            var userDialogs = this.Resolve<IUserDialogs>(null);
            Observable.Start(() => userDialogs.Toast(message), RxApp.MainThreadScheduler);
        }

        async Task DisplayNoNetworkAlert()
        {
            await DisplayAlert(message: Strings.you_must_be_connected_to_the_internet, title: Strings.no_network, showSupport: true);
        }

        public Interaction<NavigateAction, Unit> NavigateAction => _navigateAction.Value;
        public Interaction<NavigateAction, Unit> NavigatePopAction => _navigatePopAction.Value;
        public Interaction<AlertConfig, Unit> DisplayAlertAction => _displayAlertAction.Value;
        public Interaction<ConfirmConfig, bool> DisplayConfirmAction => _displayConfirmAction.Value;

        public bool IsLoading => _isLoading?.Value ?? false;

        private string _Title;
        public string Title
        {
            get { return _Title; }
            // Change notification is raised only when the new title differs from the current one.
            set { this.RaiseAndSetIfChanged(ref _Title, value); }
        }

        public Dictionary<string, object> NavigationParameters { get; set; }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        public T Resolve<T>(T entry) where T : class
        {
            // The locator returns null when T has not been registered, so callers can still
            // receive null.
            return entry ?? Locator.Current.GetService<T>();
        }

        public virtual void RegisterObservables()
        {
        }

        public virtual void Destroy()
        {
            SubscriptionDisposables?.Clear();
        }

        public async Task Navigate(
            string path,
            Dictionary<string, object> parameters = null,
            bool animate = true,
            bool resetRoot = false,
            bool resetDetail = false,
            bool setNavigation = false,
            bool modal = false,
            bool darkNav = false,
            object viewModel = null)
        {
            // resetRoot is passed on as ResetStack; every other flag maps to the property of the
            // same name.
            await _navigationService.Navigate(new NavigateAction(path)
            {
                Parameters = parameters,
                ResetStack = resetRoot,
                ResetDetail = resetDetail,
                SetNavigation = setNavigation,
                Modal = modal,
                DarkNav = darkNav,
                ViewModel = viewModel,
                Animate = animate
            });
        }

        public async Task NavigatePop(bool modal, bool animate, bool refresh = false)
        {
            await _navigationService.NavigatePop(modal, animate, refresh);
        }

        /// <summary>
        /// Default back behaviour pops one non-modal page with animation and no refresh.
        /// </summary>
        public virtual async Task OnBack()
        {
            await NavigatePop(false, true);
        }
    }
}
