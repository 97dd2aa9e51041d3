/*
 * Shows a group's members by loading them through the view model once it is set and not yet
 * initialized. It then reveals either the list or an empty state. Pull-to-refresh and app resume
 * reload the same data.
 */
using System;
using System.Reactive.Linq;
using Alrerel.UI.Pages;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using System.Reactive.Disposables;
using ReactiveUI.XamForms;
using ReactiveUI;
using Alrerel.Interfaces;

namespace Alrerel.Recipients
{
	public partial class RecipientsInGroupListPage : BasePage<RecipientsInGroupListViewModel>, IAppResumed
	{
		public RecipientsInGroupListPage()
		{
			InitializeComponent();
		}

		protected override void SetupBindings(CompositeDisposable compositeDisposable)
		{
			this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.indicator.IsRunning).DisposeWith(compositeDisposable);

			// The load runs only for a view model that is not yet initialized. Once it completes,
			// a non-empty GroupMembers shows the list, and otherwise the empty state appears.
			this.WhenAnyValue(v => v.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(x => x.LoadGroupMembers.Execute()).Subscribe(x =>
			{
				if (ViewModel.GroupMembers.Count > 0)
					GroupListView.IsVisible = true;
				else
					emptyState.IsVisible = true;
			})
					.DisposeWith(compositeDisposable);
		}

		async public override void OnRefresh()
		{
			base.OnRefresh();
			await ViewModel.LoadGroupMembers.Execute();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		public void RecipientInfoTapped(object sender, EventArgs e)
		{
			var param = (string)((TappedEventArgs)e).Parameter;
			// ReactiveCommand's Execute returns a cold observable, so Subscribe is what actually
			// runs the command.
			this.ViewModel.RecipientInfoCommand.Execute(param).Subscribe();
		}

		public void OnResumed()
		{
			// Before initialization, the binding in SetupBindings performs the first load, so
			// resume only reloads after that.
			if (ViewModel.Initialized)
				ViewModel.LoadGroupMembers.Execute().Subscribe();
		}
	}
}
