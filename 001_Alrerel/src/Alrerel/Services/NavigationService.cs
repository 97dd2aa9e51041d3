/*
 * Maps string paths to factory pairs that build a view and its view model, then shows the result
 * through Xamarin.Forms navigation. Navigate builds the page on the background scheduler through
 * CreateView, moves to the main scheduler, and then replaces the application's main page, swaps a
 * FlyoutPage detail, pushes a modal wrapped in MainNavigationPage, or pushes onto the current
 * stack. While modals are open, pushes and pops go to the topmost modal's INavigation rather than
 * the one the getNavigation delegate returns. NavigatePop pops on RxApp's main thread scheduler
 * and can ask the newly visible page to refresh. A path must be registered with RegisterView
 * before Navigate can use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Alrerel.Actions;
using Alrerel.Interfaces;
using Alrerel.UI.Pages;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Static, so every instance shares these registrations. Key builds the view and Value
        /// builds the view model.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<Func<IViewFor>, Func<BaseViewModel>>> _viewRegistry =
            new Dictionary<string, KeyValuePair<Func<IViewFor>, Func<BaseViewModel>>>();

        private readonly ITracker _tracker;
        private readonly IScheduler backgroundScheduler;
        private readonly IScheduler mainScheduler;

        public NavigationService(ITracker tracker, IScheduler backgroundScheduler, IScheduler mainScheduler,
            Func<INavigation> getNavigation)
        {
            _tracker = tracker;
            this.backgroundScheduler = backgroundScheduler;
            this.mainScheduler = mainScheduler;
            GetNavigation = getNavigation;
        }

        /// <summary>
        /// Invoked on each call, so each navigation uses whatever INavigation the delegate returns
        /// at that moment.
        /// </summary>
        private Func<INavigation> GetNavigation { get; set; }

        public async Task Navigate(string path, Dictionary<string, object> parameters = null, bool animate = true,
            bool resetRoot = false, bool resetDetail = false, bool setNavigation = false, bool modal = false,
            bool darkNav = false)
        {
            // resetRoot becomes ResetStack. The flags are checked in the order ResetStack,
            // ResetDetail, Modal, so resetRoot plus modal replaces the main page and the modal
            // flag has no effect.
            await Navigate(new NavigateAction(path)
            {
                Parameters = parameters,
                ResetStack = resetRoot,
                ResetDetail = resetDetail,
                SetNavigation = setNavigation,
                Modal = modal,
                Animate = animate,
                DarkNav = darkNav
            });
        }

        public async Task Navigate(NavigateAction action)
        {
            // Unregistered paths fail here, before any view is built.
            if (!_viewRegistry.ContainsKey(action.Path))
                throw new ArgumentNullException("View for path " + action.Path + " is not registered");

            var navigation = GetNavigation.Invoke();
            // With one or more modals open, the top modal's Navigation becomes the target, so a
            // push lands above the visible modal.
            if (navigation?.ModalStack?.Count > 0)
                navigation = navigation.ModalStack.Last().Navigation;

            // CreateView runs on backgroundScheduler. ObserveOn then moves the page changes below
            // onto mainScheduler.
            await Observable
                .Start(() => CreateView(action) as Page, backgroundScheduler)
                .ObserveOn(mainScheduler)
                .SelectMany(async page =>
                {
                    //Set the root page
                    if (action.ResetStack)
                    {
                        // SetNavigation only takes effect together with ResetStack.
                        if (action.SetNavigation)
                            page = new MainNavigationPage(page);

                        Xamarin.Forms.Application.Current.MainPage = page;
                        // Every branch returns a one-value observable, so the lambda has the same
                        // result type on each path.
                        return Observable.FromAsync(arg => Task.FromResult(Unit.Default));
                    }
                    
                    //Change Detail Page of FlyoutPage
                    if (action.ResetDetail)
                    {
                        //if there are modals should pop them up
                        if (navigation?.ModalStack?.Count > 0)
                            foreach (var modal in navigation.ModalStack.Reverse())
                                await modal.Navigation.PopModalAsync(false);

                        // Modals are popped top-down without animation before the detail changes.
                        // If the main page is not a FlyoutPage, nothing else happens.
                        if (Xamarin.Forms.Application.Current.MainPage is FlyoutPage fp)
                        {
                            // On Android, the page is inserted beneath the current root of the
                            // existing detail stack, and the stack is popped to root. For example,
                            // [A, B] becomes [P, A, B] and then [P]. On other platforms, the
                            // detail is replaced with a new MainNavigationPage.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                var nav = fp.Detail as MainNavigationPage;
                                nav.Navigation.InsertPageBefore(page, nav.Navigation.NavigationStack.First());
                                await nav.Navigation.PopToRootAsync(false);
                            }
                            else
                            {
                                fp.Detail = new MainNavigationPage(page);
                            }

                            // Closes the flyout menu after the detail changes.
                            fp.IsPresented = false;
                        }

                        return Observable.FromAsync(arg => Task.FromResult(Unit.Default));
                    }

                    if (action.Modal)
                    {
                        // When CanShowModal returns false, the modal is silently skipped.
                        if (CanShowModal(page, navigation))
                        {
                            // DarkNav selects the two-argument MainNavigationPage constructor.
                            var nav = action.DarkNav ? new MainNavigationPage(page, true) : new MainNavigationPage(page);
                            await navigation.PushModalAsync(nav);
                        }
                    }
                    else
                    {
                        // Animate is passed only to a plain push. The modal push uses the default.
                        await navigation.PushAsync(page, action.Animate);
                    }

                    return Observable.FromAsync(arg => Task.FromResult(Unit.Default));
                });
        }

        public async Task NavigatePop(bool modal, bool animate, bool refresh = false)
        {
            // Observable.Start with an async lambda yields the lambda's Task. The first await gets
            // that Task and the second waits for the pop to finish.
            await await Observable.Start(async () =>
                {
                    var navigation = GetNavigation.Invoke();
                    if (navigation.ModalStack.Count > 0)
                        navigation = navigation.ModalStack.Last().Navigation;

                    if (modal)
                        await navigation.PopModalAsync(animate);
                    else
                        await navigation.PopAsync(animate);

                    if (refresh)
                    {
                        // Fetched again after the pop, so the page found is the one now showing.
                        navigation = GetNavigation.Invoke();
                        // The top modal wins over the top of the navigation stack. When that page
                        // is a MainNavigationPage, its CurrentPage receives OnRefresh instead.
                        var page = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault();
                        if (page is IBasePage)
                            (page as IBasePage)?.OnRefresh();
                        else if (page is MainNavigationPage)
                            (((MainNavigationPage) page).CurrentPage as IBasePage)?.OnRefresh();
                    }
                }, RxApp.MainThreadScheduler);
        }

        public void RegisterView(string path, Func<IViewFor> viewCreation, Func<BaseViewModel> viewModelCreation)
        {
            // Registering an existing path replaces its earlier pair.
            _viewRegistry[path] = new KeyValuePair<Func<IViewFor>, Func<BaseViewModel>>(viewCreation, viewModelCreation);
        }

        /// <summary>
        ///     Should be private, but public for unit test purposes
        /// </summary>
        public IViewFor CreateView(NavigateAction action)
        {
            // Order matters: the view is built first, then the view model is chosen, given its
            // parameters, initialized and attached to the view. Each step is timed inside its own
            // PerfLogger scope.
            try
            {
                var viewCreation = _viewRegistry[action.Path];
                IViewFor view;
                using (var perfLogger = new PerfLogger("create page", action.Path))
                    view = viewCreation.Key();

                BaseViewModel viewModel;
                using (var perfLogger = new PerfLogger("create view model", action.Path))
                    viewModel = (action.ViewModel ?? viewCreation.Value()) as BaseViewModel;

                // Parameters are set before Initialize, so Initialize can read them.
                using (var perfLogger = new PerfLogger("params view model", action.Path))
                    viewModel.NavigationParameters = action.Parameters;

                using (var perfLogger = new PerfLogger("init view model", action.Path))
                    viewModel?.Initialize();

                using (var perfLogger = new PerfLogger("set view model", action.Path))
                    view.ViewModel = viewModel;

                return view;
            }
            catch (Exception ex)
            {
                // The failure is reported to the tracker and then rethrown, so callers still see
                // it.
                _tracker.TrackException(ex);
                throw ex;
            }
        }

        public IViewFor CreateView(string path)
        {
            // Uses a NavigateAction that carries only the path.
            return CreateView(new NavigateAction(path));
        }

        private bool CanShowModal(Page page, INavigation navigation)
        {
            // Pages are compared by their ToString results against the top modal's root page. With
            // no modal open, any page may be shown. For example, if ToString gives the type name,
            // a second page of the same type as that root is refused.
            if (navigation.ModalStack.Count > 0)
            {
                var lastModal = navigation.ModalStack[navigation.ModalStack.Count - 1] as MainNavigationPage;
                if (page.ToString() != lastModal.RootPage.ToString())
                    return true;
                return false;
            }

            return true;
        }
    }
}
