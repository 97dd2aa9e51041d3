/*
 * Edits a notification's details per target: a tab view and a carousel each show one entry per
 * target and are kept in step through SelectedTabIndex, the two position handlers and
 * ViewModel.SelectedTarget. SetupBindings binds the loading indicator, runs LoadItemsCommand for
 * an uninitialized view model and then shows the carousel. Message edits are written both to the
 * carousel entry and to the matching verbiage in EditNotification's graph, while tap handlers pass
 * their parameters to view model commands. On disappearing, the page below may be asked to
 * refresh.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using CarouselView.FormsPlugin.Abstractions;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    public partial class NotificationEditDetailsPage : BasePage<NotificationEditDetailsViewModel>
    {
        public NotificationEditDetailsPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning)
                .DisposeWith(compositeDisposable);

            // SelectMany waits for LoadItemsCommand to produce its result before the carousel is
            // made visible, and the Initialized filter skips loading for a view model that is
            // already initialized.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe(x => 
                    carouselView.IsVisible = true)
                .DisposeWith(compositeDisposable);

            // A value of -1 means no tab is selected and is filtered out so TabList is never
            // indexed with it; the handler ignores its sender, so null is passed, and it runs on
            // the main thread because it sets carouselView.Position.
            this.WhenAnyValue(x => x.ViewModel.SelectedTabIndex)
                .Where(x => x != -1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                    Handle_TabPositionSelected(null, new TabPositionSelectedEventArgs { NewValue = x }))
                .DisposeWith(compositeDisposable);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refreshing is skipped until the view model is initialized, and whenever CanRefresh
            // is false.
            if (ViewModel.Initialized && ViewModel.CanRefresh)
                ViewModel.RefreshOptions();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var navigationStack = Navigation.NavigationStack;

            // With only this page on the stack there is no page below it, and Count - 2 would be
            // -1.
            if (navigationStack.Count == 1)
                return;

            // Count - 2 is the page just below this one; with three pages on the stack it is index
            // 1.
            var prevPage = navigationStack[navigationStack.Count - 2];

            if (prevPage != null && prevPage is IBasePage && Navigation.ModalStack.Count == 1)
                ((IBasePage)prevPage).OnRefresh();
        }

        void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // Acts only when the carousel and tabs disagree, so a swipe landing on the tab already
            // selected changes nothing.
            if (e.NewValue != tabView.SelectedIndex)
            {
                tabView.SetSelectedIndex(e.NewValue);
                ViewModel.SelectedTarget = ViewModel.TabList[e.NewValue];
            }
        }

        void Handle_TabPositionSelected(object sender, TabPositionSelectedEventArgs e)
        {
            if (carouselView != null)
            {
                carouselView.Position = e.NewValue;
                ViewModel.SelectedTarget = ViewModel.TabList[e.NewValue];
            }
        }

        void Handle_Scrolled(object sender, CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs e)
        {
        }

        void Handle_MessageTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes from editors whose bound target is not the selected tab's
            // target; a binding context that is not a TargetOptionsModel gives IndexOf(null),
            // normally -1.
            if (sender == null || e == null || ViewModel.TabList.IndexOf((((BindableObject)sender).BindingContext as NotificationEditDetailsViewModel.TargetOptionsModel)?.Target) != tabView.SelectedIndex)
                return;
            
            // Whitespace-only input is stored as an empty string, so "   " counts as length 0.
            var text = string.IsNullOrWhiteSpace(e.NewTextValue) ? string.Empty : e.NewTextValue;

            if (ViewModel.CarouselViewList.Any(x => x.Target == ViewModel.SelectedTarget))
            {
                // Marks this entry as hand-edited, so later edits to the default message no longer
                // overwrite it.
                ViewModel.CarouselViewList.SingleOrDefault(x => x.Target == ViewModel.SelectedTarget).MessageEdited = true;

                // Editing the default target copies its text to every entry not yet edited; the
                // default entry was just marked edited, so it is skipped here and set below.
                if (Alrerel.Resources.Strings._default.Equals(ViewModel.SelectedTarget))
                {
                    foreach (var view in ViewModel.CarouselViewList)
                    {
                        if (view.MessageEdited)
                            continue;

                        view.Message = text;
                        
                        // Verbiage is matched by the view model's locale and by the carousel
                        // target mapped back through ReverseTargetHumanization.
                        ViewModel.EditNotification.Graph.Root.Verbiage.SingleOrDefault(x => x.Locale == ViewModel.TargetLocale && x.Target == ViewModel.notificationHelper.ReverseTargetHumanization(view.Target))
                            .Text = text;
                    }
                }

                ViewModel.CarouselViewList.SingleOrDefault(x => x.Target == ViewModel.SelectedTarget).Message = text;
                ViewModel.EditNotification.Graph.Root.Verbiage.SingleOrDefault(x => x.Locale == ViewModel.TargetLocale && x.Target == ViewModel.notificationHelper.ReverseTargetHumanization(ViewModel.SelectedTarget))
                        .Text = text;
            }

            // Enables the next step only for three or more characters, so "ab" gives false and
            // "abc" gives true.
            ViewModel.CanNextStep = text.Length >= 3;
        }

        void EditResponseOption(object sender, EventArgs e)
        {
            var option = (Alrerel.Models.NotificationGraphNodeChoiceOption)((TappedEventArgs)e).Parameter;

            ViewModel.SelectedResponseOption = option;

            // SelectedTarget is taken from the current tab before the command runs.
            ViewModel.SelectedTarget = ViewModel.TabList[tabView.SelectedIndex];

            // A ReactiveCommand does not run until its Execute observable is subscribed, so
            // Subscribe() is what triggers it.
            ViewModel.EditResponseOption.Execute(option).Subscribe();
        }

        void PlayButtonPressed(object sender, EventArgs e)
        {
            var index = (int?)((TappedEventArgs)e).Parameter;

            ViewModel.PlayAudio.Execute(index).Subscribe();
        }

        void RemoveVoiceFile(object sender, EventArgs e)
        {
            var index = (int?)((TappedEventArgs)e).Parameter;

            ViewModel.RemoveAudio.Execute(index).Subscribe();
        }

        public async void Handle_RemoveTargetClicked(object sender, EventArgs e)
        {
            if (sender == null || e == null)
                return;

            if (tabView.SelectedIndex == -1)
                return;

            // Awaiting the Execute observable subscribes to it, which starts the command.
            await ViewModel.RemoveTarget.Execute(ViewModel.TabList[tabView.SelectedIndex]);
        }

        void Handle_AddButtonClicked(object sender, EventArgs e)
        {
            ViewModel.SelectedTarget = ViewModel.TabList[tabView.SelectedIndex];

            ViewModel.AddNewResponseOption.Execute().Subscribe();
        }

        void Handle_RecordButtonClicked(object sender, EventArgs e)
        {
            // Single throws unless exactly one carousel entry belongs to the selected tab's
            // target.
            var voiceFile = ViewModel.CarouselViewList.Single(x => x.Target == ViewModel.TabList[tabView.SelectedIndex]).VoiceFile;

            ViewModel.RecordAudio.Execute(voiceFile).Subscribe();
        }

        void Handle_RemoveResponseOption(object sender, EventArgs e)
        {
            if (sender == null || e == null)
                return;

            var parameter = (Alrerel.Models.NotificationGraphNodeChoiceOption)((TappedEventArgs)e).Parameter;

            ViewModel.RemoveResponseOption.Execute(parameter).Subscribe();
        }
    }
}
