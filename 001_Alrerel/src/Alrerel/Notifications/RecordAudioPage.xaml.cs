/*
 * Shows an activity indicator while the view model is loading, and starts loading items for each
 * view model assigned that is not yet initialized.
 */
using System;
using Alrerel.UI.Pages;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;

namespace Alrerel.Notifications
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordAudioPage : BasePage<RecordAudioViewModel>
    {
        public RecordAudioPage()
        {
            InitializeComponent();
        }
        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Two-way binding, so the spinner's IsRunning and the view model's IsLoading stay in
            // sync.
            this.Bind(ViewModel, x => x.IsLoading, x => x.saveLoading.IsRunning).DisposeWith(compositeDisposable);

            // Subscribing is what actually runs LoadItemsCommand; disposing the composite ends it.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x=>x!=null && !x.Initialized)
                .SelectMany(x => x.LoadItemsCommand.Execute())
                .Subscribe().DisposeWith(compositeDisposable);
        }
    }
}
