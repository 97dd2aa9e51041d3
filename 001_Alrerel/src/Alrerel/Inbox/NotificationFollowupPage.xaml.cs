/*
 * Shows one step of a notification follow-up flow and binds the view model's current item,
 * free-form editor, single-line entry, option list, buttons and visibility flags to the XAML
 * controls. SetupBindings wires everything and adds each subscription to the given
 * CompositeDisposable, so all of them end together when it is disposed. A Navigate emission pushes
 * a fresh page for the next step's view model. Time items turn the single-line entry into a tap
 * target that opens a time picker. Two length validators share one remaining-characters label.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;
using System.ComponentModel;
using Xamarin.Forms;
using ReactiveUI.XamForms;
using Alrerel.UI.Pages;
using Alrerel.Core;
using Alrerel.UI.Controls;
using Alrerel.Core.Behaviors;
using Acr.UserDialogs;

namespace Alrerel.Inbox
{
    public partial class NotificationFollowupPage : BasePage<NotificationFollowupViewModel>
    {
        public NotificationFollowupPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML controls exist before the view model
        /// is set; reading Notification.Title throws if the view model or its notification is null.
        /// </summary>
        public NotificationFollowupPage(NotificationFollowupViewModel viewModel) : this()
        {
            this.ViewModel = viewModel;
            this.Title = viewModel.Notification.Title;
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // One-way because the item text is display-only; the other fields and flags use
            // two-way Bind, so control changes also flow back to the view model.
            this.OneWayBind(this.ViewModel, x => x.CurrentItem.Text, x => x.text.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.FreeFormText, x => x.freeFormEditor.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.SingleText, x => x.singleText.Text)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.ShowNext, x => x.nextButton.IsVisible)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.ShowSubmit, x => x.submitButton.IsVisible)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.ShowFreeForm, x => x.freeFormEditor.IsVisible)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.ShowSingleText, x => x.singleTextContainer.IsVisible)
                .DisposeWith(compositeDisposable);

            this.Bind(this.ViewModel, x => x.ShowOptions, x => x.options.IsVisible)
                .DisposeWith(compositeDisposable);

            // Hands the view model's OptionSelected command to the list, so selecting an option
            // runs it rather than an event handler here.
            this.OneWayBind(this.ViewModel, x => x.OptionSelected, x => x.optionsList.ItemSelectedCommand)
                .DisposeWith(compositeDisposable);

            this.BindCommand(
                this.ViewModel,
                x => x.NextCommand,
                x => x.nextButton)
                .DisposeWith(compositeDisposable);

            this.BindCommand(
                this.ViewModel,
                x => x.SubmitCommand,
                x => x.submitButton)
                .DisposeWith(compositeDisposable);

            // Each view model emitted by Navigate gets its own new page on the navigation stack,
            // so every step is a separate page and going back returns to the previous step.
            this.WhenAnyObservable(x => x.ViewModel.Navigate).Select(async x =>
            {
                await Navigation.PushAsync(new NotificationFollowupPage(x));
            }).Subscribe().DisposeWith(compositeDisposable);

            // The keyboard is chosen whenever the single-text area is shown or hidden:
            // phone-number items get a telephone keypad and anything else gets a text keyboard.
            this.WhenAnyValue(x => x.ViewModel.ShowSingleText)
                .Subscribe(x =>
                {
                    if (this.ViewModel?.CurrentItem?.FreeForm?.FreeFormType == Models.NotificationFreeFormType.PhoneNumber)
                    {
                        this.singleText.Keyboard = Keyboard.Telephone;
                    }
                    else
                    {
                        this.singleText.Keyboard = Keyboard.Text;
                    }
                }).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.CurrentItem)
                .Subscribe(x =>
                {
                    // Time items make the entry input-transparent, so touches reach the tap
                    // gesture below instead of focusing the entry for typing.
                    this.singleText.InputTransparent = 
                        this.ViewModel?.CurrentItem?.FreeForm?.FreeFormType == Models.NotificationFreeFormType.Time;
                    // The remaining-characters label is only shown for Text items.
                    this.charactersRemaining.IsVisible =
                        this.ViewModel?.CurrentItem?.FreeForm?.FreeFormType == Models.NotificationFreeFormType.Text;
                }).DisposeWith(compositeDisposable);

            // Observed on the main thread because the handler opens a dialog and writes to the
            // entry.
            Observable.FromEventPattern<EventHandler, EventArgs>(
                    ev => this.singleTextTap.Tapped += ev,
                    ev => this.singleTextTap.Tapped -= ev)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(async args =>
                    {
                        if (this.ViewModel?.CurrentItem?.FreeForm?.FreeFormType == Models.NotificationFreeFormType.Time)
                        {
                            var result = await UserDialogs.Instance.TimePromptAsync();
                            if (result.Ok)
                            {
                                // The picked TimeSpan is added to today's midnight only to format
                                // it; for example, 14:30 becomes "02:30 PM". A cancelled dialog
                                // changes nothing.
                                var time = DateTime.Today.Add(result.Value);
                                this.singleText.Text = time.ToString("hh:mm tt");
                                // The entry text is set directly rather than through the
                                // SingleText binding, and the raw TimeSpan is stored separately in
                                // SingleTextTime.
                                this.ViewModel.SingleTextTime = result.Value;
                            }
                        }
                    }).DisposeWith(compositeDisposable);

            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                ev => this.entryLengthValidator.PropertyChanged += ev,
                ev => this.entryLengthValidator.PropertyChanged -= ev)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(args =>
                {
                    // Only RemainingCharacters changes update the label; for example, 75 remaining
                    // with MaxLength 100 reads "75 of 100 characters remaining".
                    if (args.EventArgs.PropertyName.Equals(EntryLengthValidatorBehavior.RemainingCharactersProperty.PropertyName))
                    {
                        this.charactersRemaining.Text = $"{this.entryLengthValidator.RemainingCharacters} of {this.entryLengthValidator.MaxLength} characters remaining";
                    }
                }).DisposeWith(compositeDisposable);

            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                ev => this.editorLengthValidator.PropertyChanged += ev,
                ev => this.editorLengthValidator.PropertyChanged -= ev)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(args =>
                {
                    // The editor's validator writes the same label as the entry's, so whichever
                    // validator reported last sets the text.
                    if (args.EventArgs.PropertyName.Equals(EditorLengthValidatorBehavior.RemainingCharactersProperty.PropertyName))
                    {
                        this.charactersRemaining.Text = $"{this.editorLengthValidator.RemainingCharacters} of {this.editorLengthValidator.MaxLength} characters remaining";
                    }
                }).DisposeWith(compositeDisposable);
        }
    }
}
