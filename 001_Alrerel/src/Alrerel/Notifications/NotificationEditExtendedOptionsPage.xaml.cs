/*
 * Page that loads its view model's items once a not-yet-initialized view model is assigned, and
 * runs the view model's options command when the done button is clicked.
 */
using Alrerel.UI.Pages;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.Forms.Xaml;
using System.Reactive;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationEditExtendedOptionsPage : BasePage<NotificationEditExtendedOptionsViewModel>
    {
        public NotificationEditExtendedOptionsPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Each newly assigned view model that is non-null and not yet initialized triggers one
            // load; the subscription ends with the page's disposable.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);
        }

        public void DoneButtonClicked(object sender, EventArgs e)
        {
            // Execute only runs the command once subscribed, so the empty Subscribe is required.
            ViewModel.OptionsButtonPressed.Execute().Subscribe();
        }
    }
}
