/*
 * Connects a Xamarin.Forms page to its view model through ReactiveUI bindings: the timeline list
 * shows the available durations and tracks the selected one, and a text element shows the
 * location's formatted address.
 */
using System.Reactive.Disposables;

using Xamarin.Forms.Xaml;

using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace Alrerel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckinDurationPage : BasePage<CheckinDurationViewModel>
    {
        public CheckinDurationPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Each binding is added to the given CompositeDisposable, so disposing it detaches them
        /// all.
        /// </summary>
        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.OneWayBind(ViewModel, vm => vm.Durations, v => v.timelineOptions.ItemsSource).DisposeWith(compositeDisposable);
            // A two-way binding, so a pick in the list writes back to SelectedDuration.
            this.Bind(ViewModel, vm => vm.SelectedDuration, v => v.timelineOptions.SelectedItem).DisposeWith(compositeDisposable);
            // Also two-way, through the nested Location property path.
            this.Bind(ViewModel, vm => vm.Location.FormattedAddress, v => v.address.Text).DisposeWith(compositeDisposable);
        }
    }
}
