/*
 * A reactive view model that holds two Division values and a Save command, which is created in the
 * constructor and raises change notification.
 */
using System.Reactive;
using Alrerel.Models;
using ReactiveUI;

namespace Alrerel.Notifications
{
	public class NotificationSelectDivisionViewModel : ReactiveObject
	{
		public NotificationSelectDivisionViewModel()
		{
			Save = ReactiveCommand.Create(() => {
				
			});
		}

		public ReactiveCommand<Unit, Unit> Save
		{
			get { return _save; }
			private set { this.RaiseAndSetIfChanged(ref _save, value); }
		}

		ReactiveCommand<Unit, Unit> _save;

		public Division Division { get; set; }
		public Division SelectedDivision { get; set; }
	}
}
