/*
 * Shows one notification's details on a ReactiveUI page. When a view model arrives whose
 * Initialized is false, its load command runs, and on the main thread the screen is built from
 * ViewModel.Notification. The send button grid appears if the load result is true and the
 * notification can be initiated. A refresh hides the detail view, reruns the same load command,
 * rebuilds the screen and shows the view again.
 */
using System;
using Alrerel.UI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Alrerel.Models;
using Notification = Alrerel.Models.Notification;
using Alrerel.UI.Pages;

namespace Alrerel.Notifications
{
	public partial class NotificationDetailPage : BasePage<NotificationDetailViewModel>
	{
		public NotificationDetailPage() 
		{
			InitializeComponent();
			// Keeps the page content inside the iOS safe area so it is not covered by system bars.
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
		}

		protected override void SetupBindings(CompositeDisposable compositeDisposable)
		{
			this.OneWayBind(this.ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);
			this.OneWayBind(this.ViewModel, x => x.IsSending, x => x.sendLoading.IsRunning).DisposeWith(compositeDisposable);

			// The filter skips null view models and ones already initialized, so rebinding does
			// not load again.
			this
				.WhenAnyValue(x => x.ViewModel)
				.Where(x => x != null && !x.Initialized)
				.SelectMany(x => x.LoadItemsCommand.Execute())
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
                    SetupScreen(ViewModel.Notification);
                    // x is the boolean the load command returned.
                    if (x && ViewModel.Notification.CanInitiate)
                    {
						sendButtonGrid.IsVisible = true;
                    }
				})
				.DisposeWith(compositeDisposable);
		}

		public override async void OnRefresh()
		{
			await Refresh();
		}

		async System.Threading.Tasks.Task Refresh()
		{
			// The details stay hidden while reloading, so stale data is not shown during the load.
			notificationDetailView.IsVisible = false;
			await ViewModel.LoadItemsCommand.Execute();
			SetupScreen(ViewModel.Notification);
			notificationDetailView.IsVisible = true;
		}

		private void SetupScreen(Notification Notification) 
		{
            // Until loading marks the view model initialized, nothing on screen is changed.
            if(ViewModel.Initialized)
            {
                // The count check stops repeated calls from adding a second edit item, but Clear
                // below removes every toolbar item, not just the edit item.
                if (Notification.CanEdit && ToolbarItems.Count == 0)
                {
                    var editItem = new ToolbarItem
                    {
                        Text = Alrerel.Resources.Strings.edit,
                        Command = ViewModel.EditNotification
                    };
                    ToolbarItems.Add(editItem);
                }
                else if (!Notification.CanEdit && ToolbarItems.Count > 0)
                {
                    ToolbarItems.Clear();
                }

                if (Notification.Options.ResponseStrategy == NotificationResponseStrategy.Callout)
                {
                    CalloutMethodInfo.IsVisible = true;
                    // int.MaxValue is shown as the "all at once" text; any other window, such as
                    // 3, is shown as "3".
                    CalloutWindowLabel.Text = Notification.Options.CalloutWindow == int.MaxValue ? Alrerel.Resources.Strings.all_at_once : Notification.Options.CalloutWindow.ToString();
                }
                else 
                {
                    CalloutMethodInfo.IsVisible = false;
                }

                // Old labels are cleared first so each rebuild does not append duplicates.
                ResponseOptionsStackLayout.Children.Clear();
                // An empty option list shows a single "none" label instead.
                if (ViewModel.ResponseOptions.Count == 0)
                {
                    var none = new Label
                    {
                        Text = Alrerel.Resources.Strings.none
                    };
                    ResponseOptionsStackLayout.Children.Add(none);
                }
                else
                {
                    foreach (var choice in ViewModel.ResponseOptions)
                    {
                        var temp = new Label
                        {
                            Text = choice
                        };
                        ResponseOptionsStackLayout.Children.Add(temp);
                    }	
                }
            }		
		}
	}
}
