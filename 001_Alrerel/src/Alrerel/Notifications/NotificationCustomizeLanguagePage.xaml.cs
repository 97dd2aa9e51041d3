/*
 * Page code for choosing a notification language and customizing target types, passing each tapped
 * item's string id to the view model. Whenever an uninitialized view model is attached, the
 * bindings run its LoadItemsCommand.
 */
using Alrerel.UI.Pages;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationCustomizeLanguagePage : BasePage<NotificationCustomizeLanguageViewModel>
    {
        public NotificationCustomizeLanguagePage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Tying the subscription to compositeDisposable ends it when the bindings are
            // disposed.
            this.WhenAnyValue(x => x.ViewModel).
            Where(x => x != null && x.Initialized == false).
            SelectMany(x => x.LoadItemsCommand.Execute()).
            Subscribe().
            DisposeWith(compositeDisposable);
        }

        public override void OnRefresh()
        {
            base.OnRefresh();
            ViewModel.InitiateProperties();
        }

        public void LanguageTapped(object sender, EventArgs e)
        {
            // The cast throws if the gesture parameter isn't a string.
            var id = (string)((TappedEventArgs)e).Parameter;
            ViewModel.LanguageSelected(id);
        }

        public void CustomizeTargetTypes(object sender, EventArgs e)
        {
            var id = (string)((TappedEventArgs)e).Parameter;
            // Subscribe is required because ReactiveCommand's Execute observable does nothing
            // until subscribed.
            ViewModel.AddTargets.Execute(id).Subscribe();
        }
    }
}
