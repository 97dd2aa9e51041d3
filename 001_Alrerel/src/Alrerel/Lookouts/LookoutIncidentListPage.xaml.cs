/*
 * Connects the incident list page to its view model. The search text and loading indicator are
 * bound both ways, and the first item load starts once a view model that is not yet initialized
 * arrives. View model flags decide whether the list or the empty state shows, and both back paths
 * run the view model's go-back command.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Alrerel.UI;
using Alrerel.UI.Pages;
using Xamarin.Forms.Xaml;

namespace Alrerel.Lookouts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LookoutIncidentListPage : BasePage<LookoutIncidentListViewModel>
	{
		public LookoutIncidentListPage ()
		{
			InitializeComponent ();
		}

		protected override void SetupBindings (CompositeDisposable compositeDisposable)
		{
			this
				.Bind (ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text)
				.DisposeWith (compositeDisposable);

			this
				.Bind (ViewModel, x => x.IsLoading, x => x.indicator.IsRunning)
				.DisposeWith (compositeDisposable);

			// An already initialized view model skips this load.
			this
				.WhenAnyValue (x => x.ViewModel)
				.Where (x => x != null && !x.Initialized)
				.SelectMany (x => x.LoadItemsCommand.Execute ())
				.Subscribe ()
				.DisposeWith (compositeDisposable);

			// Visibility is set on the UI thread, whichever thread raises Initialized.
			this
				.WhenAnyValue (x => x.ViewModel.Initialized)
				.ObserveOn (RxApp.MainThreadScheduler)
				.Subscribe (x => listView.IsVisible = x)
				.DisposeWith (compositeDisposable);

			// Shows only when loading has finished with no data. StartWith(false) keeps the empty
			// state hidden until both flags report.
			this
				.WhenAnyValue (x => x.ViewModel.IsLoading, x => x.ViewModel.HasData, (isLoading, hasData) => !isLoading && !hasData)
				.StartWith (false)
				.Subscribe (isVisible => emptyState.IsVisible = isVisible)
				.DisposeWith (compositeDisposable);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			this.searchEntry?.Unfocus ();
		}

		/// <summary>
		/// Returning true suppresses default back handling, leaving navigation to GoBackCommand.
		/// </summary>
		protected override bool OnBackButtonPressed ()
		{
			ViewModel.GoBackCommand.Execute ().Subscribe ();

			return true;
		}

		public override Task<bool> GoBack ()
		{
			// The command is started but not awaited, so true is returned immediately.
			ViewModel.GoBackCommand.Execute ().Subscribe ();

			return Task.FromResult (true);
		}

		protected override void OnAttached ()
		{
			base.OnAttached ();
		}
	}
}
