/*
 * Shows a lookout for confirmation before sending and binds the page to its view model. When a
 * view model that is not yet initialized is assigned, the page runs its load command and then
 * fills the labels from the loaded lookout. The main container stays hidden until the view model
 * reports it is initialized. IsViewOnly switches the same layout between a sendable form and a
 * read-only view.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alrerel.UI.Pages;
using Alrerel.UI.Controls;

using ReactiveUI;
using ReactiveUI.XamForms;
using Alrerel.Models;

namespace Alrerel.Lookouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookoutConfirmationPage : BasePage<LookoutConfirmationViewModel>
    {
        /// <summary>
        /// Subclasses can override this to true, which shows the date section and hides or disables
        /// the send and discard controls.
        /// </summary>
        protected virtual bool IsViewOnly => false;

        public LookoutConfirmationPage()
        {
            InitializeComponent();

            Title = Alrerel.Resources.Strings.lookout;
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.BindCommand(ViewModel, vm => vm.Send, v => v.sendButton).DisposeWith(compositeDisposable);

            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.Initialized)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => mainContainer.IsVisible = x)
                .DisposeWith(compositeDisposable);

            // Loading starts only for a non-null, uninitialized view model. SetupScreen reads
            // ViewModel.Lookout as it stands after the load, not the command's result.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => SetupScreen(ViewModel.Lookout))
                .DisposeWith(compositeDisposable);

            // Null and empty details both hide the detail label.
            this.WhenAnyValue(x => x.ViewModel.Lookout.LookoutAddressDetail)
                .Select(x => !string.IsNullOrEmpty(x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isNotNull =>
                {
                    lookoutAddressDetailLabel.IsVisible = isNotNull;
                })
                .DisposeWith(compositeDisposable);
        }

        void SetupScreen(Lookout lookout)
        {
            // A null lookout leaves every label as it was.
            if (lookout == null)
            {
                return;
            }

            titleLabel.Text = lookout.Title;
            detailsLabel.Text = lookout.Details;
            dateSection.IsVisible = IsViewOnly;
            sendButton.IsVisible = !IsViewOnly;
            discardMenu.IsEnabled = !IsViewOnly;
            // The close icon is shown only when the page can send.
            discardMenu.IconImageSource = IsViewOnly ? null : (ImageSource)"ic_close_white";

            // A missing address leaves the label text null.
            lookoutAddressLabel.Text = lookout.LookoutAddress?.FullFormattedAddress;
            lookoutAddressDetailLabel.Text = lookout.LookoutAddressDetail;
            senderAddressLabel.Text = lookout.SenderAddress?.FullFormattedAddress;
        }
    }
}
