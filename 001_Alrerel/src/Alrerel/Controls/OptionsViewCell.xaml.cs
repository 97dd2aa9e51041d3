/*
 * Shows one options-type placeholder as a list cell. When the cell appears, it takes its binding
 * context as the model. Its button opens a popup listing the option labels. The label the user
 * picks is written back to the model's Value, and the model is marked valid.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsViewCell : ViewCell
    {
        public OptionsViewCell ()
		{
            InitializeComponent();
        }


        public Models.NotificationPlaceHolder _DataModel { get; set; }

        public object _BindingContextObject { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast below throws unless the binding context is a NotificationPlaceHolder, and a
            // null context fails here at GetType.
            _BindingContextObject = Convert.ChangeType(BindingContext, BindingContext.GetType());
            
            _DataModel = new Alrerel.Models.NotificationPlaceHolder();
            _DataModel = (Alrerel.Models.NotificationPlaceHolder)_BindingContextObject;

        }

        /// <summary>
        /// Relies on OnAppearing having already set _DataModel.
        /// </summary>
        public async void OptionsButtonSelected(object sender, EventArgs e)
        {
            var actionSheet = new ActionSheetPopupPage(_DataModel.Options.Select(x => x.Label).ToArray(), Resources.Strings.options);

            actionSheet.Selected
               .Where(p => p != null)
               .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
               .Subscribe(choice =>
               {
                   // The stored value is the label text itself, not an option object; null
                   // selections are dropped above, so they leave Value and IsValid untouched.
                   _DataModel.Value = choice;

                   _DataModel.IsValid = true;
               })
               .DisposeWith(new System.Reactive.Disposables.CompositeDisposable());

            await PopupNavigation.Instance.PushAsync(actionSheet);
        }

    }
}
