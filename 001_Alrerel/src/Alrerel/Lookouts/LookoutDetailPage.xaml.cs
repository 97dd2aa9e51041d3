/*
 * Connects a detail page's controls to its view model using ReactiveUI bindings and observable
 * subscriptions. Every binding and subscription is added to the composite disposable that
 * SetupBindings receives, so disposing it ends them all together. When a view model is present and
 * not yet initialized, the load command runs; once Initialized turns true, the content container
 * is shown. OnRefresh runs the same load command on demand.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;

namespace Alrerel.Lookouts
{
    [XamlFilePath("Lookouts/LookoutDetailPage.xaml")]
    public partial class LookoutDetailPage : BasePage<LookoutDetailViewModel>
    {
        #region Constructors

        public LookoutDetailPage()
        {
            InitializeComponent();
        }

        #endregion
        #region Methods


        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            #region Indicator

            this.Bind(ViewModel,
                x => x.IsLoading,
                x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            #endregion

            #region Entry Fields
            this.Bind(ViewModel, vm => vm.LookoutTitle, v => v.titleEntry.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.LookoutDescription, v => v.detailsEditor.Text)
             .DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.LookoutAddressDetail, v => v.addressDetailEntry.Text)
                 .DisposeWith(compositeDisposable);
            #endregion

            #region Buttons
            // BindCommand also links the button's enabled state to whether the command can
            // execute.
            this.BindCommand(ViewModel, vm => vm.NextCommand, v => v.nextButton).DisposeWith(compositeDisposable);
            #endregion

            // Only true values get through, so this makes the container visible; nothing here
            // hides it again.
            this.WhenAnyValue(x => x.ViewModel.Initialized)
                .Where(x => x == true)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    lookoutContainer.IsVisible = true;
                })
                .DisposeWith(compositeDisposable);

            // Null addresses are filtered out, so the label keeps its last text rather than being
            // cleared.
            this.WhenAnyValue(x => x.ViewModel.LookoutAddress)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(location => 
                addressLabel.Text = location.FullFormattedAddress)
                .DisposeWith(compositeDisposable);

            // The button and the entry are always set opposite to each other, so exactly one of
            // them shows; repeated equal values are dropped.
            this.WhenAnyValue(v => v.ViewModel.ShowLookoutLocationDetail)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(show =>
                {
                    addressDetailButton.IsVisible = !show;
                    addressDetailEntry.IsVisible = show;
                })
                .DisposeWith(compositeDisposable);

            // Evaluate when Lookout Title was entered
            this.WhenAnyValue(v => v.ViewModel.LookoutTitle)
                .Where(x => x != null)
                .Select(x => x.Length > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isInputValid =>
                {
                    // A null title is skipped and leaves the flag as it was, while "" sets it to
                    // false and "a" sets it to true.
                    ViewModel.IsTitleValid = isInputValid;
                })
                .DisposeWith(compositeDisposable);

            // Evaluate when Lookout Description was entered
            this.WhenAnyValue(v => v.ViewModel.LookoutDescription)
                .Where(x => x != null)
                .Select(x => x.Length > 0)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isInputValid =>
                {
                    ViewModel.IsDetailsValid = isInputValid;
                })
                .DisposeWith(compositeDisposable);

            // SelectMany runs LoadItemsCommand each time an uninitialized view model is assigned,
            // including a replacement one.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && x.Initialized == false)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);
        }

        /// <summary>
        /// Unlike the initial load, this does not check Initialized and always runs the load
        /// command after the base refresh.
        /// </summary>
        public override async void OnRefresh()
        {
            base.OnRefresh();
            await ViewModel.LoadItemsCommand.Execute();
        }

        #endregion
    }
}
