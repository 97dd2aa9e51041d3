/*
 * Ties a notification edit screen to its view model through ReactiveUI bindings. SetupBindings
 * links the loading indicator, starts the item load when a view model that is not yet initialized
 * arrives, and reacts to the strategy and contact-method button texts by toggling two optional
 * sections. Before the view model reports Initialized, those reactions only make visibility match
 * the preloaded values. After that, they also overwrite the response and contact counts and the
 * notification options. The entry and button handlers write parsed numbers into the options and
 * run the selection commands.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Helpers;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.UI;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationEditPage : BasePage<NotificationEditViewModel>
	{

		public NotificationEditPage()
		{
			InitializeComponent();
		}

		protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
		{
			try
			{
				this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

				// The load runs only for a non-null view model that is not yet initialized, so
				// rebinding an already loaded view model does not reload it here.
				this.WhenAnyValue(x => x.ViewModel)
					.Where(x => x != null && !x.Initialized)
					.SelectMany(x => x.LoadItemsCommand.Execute())
					.Subscribe()
					.DisposeWith(compositeDisposable);

				this.WhenAnyValue(x => x.MethodSelector.Text)
					.Where(x => x != null)
					.Subscribe(x =>
					{
						// Once loaded, a text change means the user picked a new strategy, so the
						// counts and options are rewritten rather than only shown.
						if (ViewModel.Initialized)
						{
							//if user initialized the screen just change the options visibility
							if (x == ViewModel.notificationHelper.HumanizeResponseStrategy(NotificationResponseStrategy.Callout))
							{
								FirstOptionalMethodExpansion.IsVisible = true;
								// Choosing Callout resets the target to 1; with the limited
								// contact method, TotalContacted then copies it and also becomes
								// 1.
								ViewModel.TotalResponses = 1;
								ViewModel.EditNotification.Options.CalloutTarget = 1;
								ViewModel.EditNotification.Options.ResponseStrategy =
									ViewModel.notificationHelper.ReverseResponseStrategyHumanization(x);
								if (ContactMethodSelector.Text ==
									Strings.limit_the_number_of_simultaneous_contacts)
								{
									SecondOptionalMethodExpansion.IsVisible = true;
									ViewModel.TotalContacted = ViewModel.TotalResponses;
								}
								else
								{
									// Without a contact limit, TotalContacted and CalloutWindow
									// are both set to int.MaxValue.
									ViewModel.TotalContacted = int.MaxValue;
									ViewModel.EditNotification.Options.CalloutWindow = int.MaxValue;
								}
							}
							else
							{
								// Any other strategy hides both sections and sets the target to
								// 9999 and the window to 1.
								FirstOptionalMethodExpansion.IsVisible = false;
								SecondOptionalMethodExpansion.IsVisible = false;
								ViewModel.TotalResponses = 9999;
								ViewModel.EditNotification.Options.CalloutTarget = 9999;
								ViewModel.TotalContacted = 1;
								ViewModel.EditNotification.Options.CalloutWindow = 1;
								ViewModel.EditNotification.Options.ResponseStrategy =
									ViewModel.notificationHelper.ReverseResponseStrategyHumanization(x);
							}
						}
						else
						{
							//if the users initializing the screen but has a calloutmethod preloaded
							//show the options as in the preloaded value
							if (x == NotificationResponseStrategy.Callout.ToString())
							{
								FirstOptionalMethodExpansion.IsVisible = true;
								// During loading, the preloaded ViewModel.CalloutMethod decides
								// the second section instead of the contact button text.
								if (ViewModel.CalloutMethod ==
									Strings.limit_the_number_of_simultaneous_contacts)
								{
									SecondOptionalMethodExpansion.IsVisible = true;
								}
							}
							else
							{
								FirstOptionalMethodExpansion.IsVisible = false;
								SecondOptionalMethodExpansion.IsVisible = false;
							}

						}
					}).DisposeWith(compositeDisposable);

				this.WhenAnyValue(x => x.ContactMethodSelector.Text)
					.Where(x => x != null)
					.Subscribe(x =>
					{
						if (ViewModel.Initialized)
						{
							// Contact-method changes only take effect while the callout section is
							// visible; otherwise they are ignored.
							if (FirstOptionalMethodExpansion.IsVisible)
							{
								if (x == Strings.limit_the_number_of_simultaneous_contacts)
								{
									SecondOptionalMethodExpansion.IsVisible = true;
									ViewModel.TotalContacted = ViewModel.TotalResponses;
								}
								else
								{
									SecondOptionalMethodExpansion.IsVisible = false;
									ViewModel.TotalContacted = int.MaxValue;
								}
							}
						}
						else
						{
							if (FirstOptionalMethodExpansion.IsVisible)
							{
								if (x == Strings.limit_the_number_of_simultaneous_contacts)
								{
									SecondOptionalMethodExpansion.IsVisible = true;
								}
								else
								{
									SecondOptionalMethodExpansion.IsVisible = false;
								}
							}
						}

					})
					.DisposeWith(compositeDisposable);

				// The edit view stays hidden until Initialized turns true, and it is then shown on
				// the main thread.
				this.WhenAnyValue(x => x.ViewModel.Initialized)
					.Where(x => x)
					.Subscribe(x =>
					{
						Device.BeginInvokeOnMainThread(() => { notificationEditView.IsVisible = true; });
					})
					.DisposeWith(compositeDisposable);
			}
			catch(Exception ex)
			{
				// An exception thrown while setting up the bindings is logged with its message and
				// stack trace and is not rethrown.
				ViewModel.WriteLogs(ex.Message + " ||  " + ex.StackTrace);
			}
		}

		public override async void OnRefresh()
		{
			base.OnRefresh();
			ViewModel.WriteLogs("OnRefresh");
			// A refresh reloads the items regardless of Initialized, unlike the first load in
			// SetupBindings.
			await ViewModel.LoadItemsCommand.Execute();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ViewModel.WriteLogs("OnAppearing");
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ViewModel.WriteLogs("OnDisappearing");
		}

		public void EntryTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender == null || e == null)
			{
				return;
			}

			// A sender that is not a CustomEntry makes this cast throw InvalidCastException.
			var entry = (CustomEntry) sender;

			//check visibility to determine if the notification strategy is callout or not
			if (entry == TitleEntry)
			{
				ViewModel.IsTitleValid = e.NewTextValue != null && e.NewTextValue.HasValidMinLength();
			}

			// This clamp uses the current view model values, not the new text; for example,
			// contacted 5 and responses 3 leaves contacted at 3.
			if (FirstOptionalMethodExpansion.IsVisible && entry == TotalResponsesEntry)
			{
				if (ViewModel.TotalContacted > ViewModel.TotalResponses)
				{
					ViewModel.TotalContacted = ViewModel.TotalResponses;
				}

				ViewModel.IsTotalResponsesValid = e.NewTextValue.Length > 0 && int.TryParse(e.NewTextValue, out _);

				if (ViewModel.IsTotalResponsesValid)
				{
					// The target changes only when the text parses as an int, so invalid input
					// keeps the previous target.
					ViewModel.EditNotification.Options.CalloutTarget = int.Parse(e.NewTextValue);
				}
			}

			if (SecondOptionalMethodExpansion.IsVisible && entry == TotalContactedAtOnceEntry)
			{
				// Here responses rise to meet contacted instead; for example, contacted 4 and
				// responses 2 makes responses 4.
				if (ViewModel.TotalContacted > ViewModel.TotalResponses)
				{
					ViewModel.TotalResponses = ViewModel.TotalContacted;
				}

				ViewModel.IsTotalContactedValid = e.NewTextValue.Length > 0 && int.TryParse(e.NewTextValue, out _);
				if (ViewModel.IsTotalContactedValid)
				{
					// CalloutWindow follows the same rule and changes only on text that parses.
					ViewModel.EditNotification.Options.CalloutWindow = int.Parse(e.NewTextValue);
				}
			}

		}

		public async void OptionsButtonSelected(object sender, EventArgs e)
		{
			// All three selector buttons share this handler, and the sender's identity picks the
			// command; any other button does nothing.
			var button = (CustomButton)sender;
			if (button == DivisionSelector)
			{
				await ViewModel.SelectDivision.Execute();
			}
			else if (button == MethodSelector)
			{
				await ViewModel.SelectMethod.Execute();
			}
			else if (button == ContactMethodSelector)
			{
				await ViewModel.SelectContactType.Execute();
			}
		}
	}
}
