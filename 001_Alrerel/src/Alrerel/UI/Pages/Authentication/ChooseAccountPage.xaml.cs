/*
 * An account picker page whose list selection feeds the view model's ChooseAccount command.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.UI.Pages
{
    public partial class ChooseAccountPage : BasePage<ChooseAccountViewModel>
    {
        public ChooseAccountPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Selections that are not an AuthModel, including the null raised when a selection
            // clears, are dropped before the command runs. The subscription is disposed with the
            // given composite disposable.
            Observable.FromEventPattern<SelectedItemChangedEventArgs>(ev => accountList.ItemSelected += ev, ev => accountList.ItemSelected -= ev)
                .Select(e => e.EventArgs.SelectedItem as AuthModel)
                .Where(account => account != null)
                .InvokeCommand(ViewModel, vm => vm.ChooseAccount)
                .DisposeWith(compositeDisposable);
        }
    }
}
