/*
 * Loads the view model's items when a view model is first assigned and not yet initialized, then
 * passes each tapped priority button's DevicePriority to the view model's priority-change command.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.Forms;
using ReactiveUI;
using Alrerel.UI.Pages;
using Alrerel.Models;

namespace Alrerel.Notifications {
    
    
    public partial class NotificationEditDevicePrioritiesPage : BasePage<NotificationEditDevicePrioritiesViewModel> {
        
        public NotificationEditDevicePrioritiesPage() {
            this.InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable) {
            // Null and already-initialized view models are filtered out; the subscription is tied
            // to compositeDisposable.
            this.WhenAnyValue (x => x.ViewModel)
            	.Where (x => x != null && !x.Initialized)
                .SelectMany (x => x.LoadItemsCommand.Execute ())
            	.Subscribe ()
            	.DisposeWith (compositeDisposable);
        }

        void Handle_PriorityTapped (object sender, EventArgs e)
        {
            if (sender == null || e == null)
                return;

            // Both casts throw if the sender or its CommandParameter is another type.
            var button = (UI.Controls.CustomButton)sender;
            var devicePriority = (DevicePriority)button.CommandParameter;
            // Subscribing is what runs the command.
            ViewModel.ChangeDevicePriority.Execute (devicePriority).Subscribe ();
        }
    }
}
