/*
 * Code-behind for a page that edits a notification response option. SetupBindings ties the loading
 * indicator to the view model and runs LoadItemsCommand for an uninitialized view model. It shows
 * the edit layout once Initialized turns true and switches the call-bridge and follow-up sections
 * from the action type text. The entry handler sets validity flags on the view model, and the tap
 * handlers start audio commands or swap the voice file.
 */
using Rg.Plugins.Popup.Extensions;
using Alrerel.Resources;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Xamarin.Forms;
using ReactiveUI;
using Alrerel.Services;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;

namespace Alrerel.Notifications
{
    public partial class NotificationEditResponseOptionPage : BasePage<NotificationEditResponseOptionViewModel>
    {
        public NotificationEditResponseOptionPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            // Loads only when a non-null view model is not yet initialized, so assigning an
            // already loaded view model does not reload it.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(x => x.LoadItemsCommand.Execute()).Subscribe().DisposeWith(compositeDisposable);

            // Visibility is set on the main thread because Initialized can become true after the
            // command finishes on another thread.
            this.WhenAnyValue(x => x.ViewModel.Initialized).Where(x => x).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => { editResponseLayout.IsVisible = true; }).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.actionTypeSelector.Text).Where(x => x != null).Subscribe(x =>
            {
                if (x == Strings.call_bridge) {

                    callbridgeStackLayout.IsVisible = true;
                    // Choosing call bridge counts as valid before a number is typed; any other
                    // type clears Callbridge so an old number is not kept.
                    ViewModel.IsCallbridgeValid = true;
                }
                else {
                    callbridgeStackLayout.IsVisible = false;
                    ViewModel.ResponseOption.Callbridge = null;
                }

                if (x == Strings.followup) {
                    followUpDialog.IsVisible = true;
                }
                else {
                    followUpDialog.IsVisible = false;
                }
                
            }).DisposeWith(compositeDisposable);
        }

        public async override void OnRefresh()
        {
            base.OnRefresh();
            // Unlike the binding, a refresh reloads even when the view model is already
            // initialized.
            await ViewModel.LoadItemsCommand.Execute();
        }

        public void EntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null || e == null || !ViewModel.Initialized)
                return;

            CustomEntry entry = (CustomEntry)sender;

            // Blank or whitespace text is reset to empty, and the validity flags are left as they
            // were.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entry.Text = string.Empty;
                return;
            }

            if (entry == responseOptionTitleEntry)
            {
                ViewModel.IsTitleValid = true;
            }
            else if (entry == callbridgePhoneEntry && callbridgeStackLayout.IsVisible)
            {
                long p;
                // For example, " 5551234 " trims and parses, so it is valid, while "555-1234"
                // fails to parse and is invalid.
                ViewModel.IsCallbridgeValid = long.TryParse(e.NewTextValue.Trim(), out p);
            }
        }

        void Handle_RecordButtonClicked(object sender, System.EventArgs e)
        {
            ViewModel.RecordAudio.Execute(ViewModel.VoiceFile).Subscribe();
        }

        void PlayButtonPressed(object sender, System.EventArgs e)
        {
            var item = ((TappedEventArgs)e).Parameter;
            // The tap parameter is cast to a nullable int and passed to PlayAudio.
            ViewModel.PlayAudio.Execute((int?)item).Subscribe();
        }

        void RemoveVoiceFile(object sender, EventArgs e)
        {
            var paramenter = ((TappedEventArgs)e).Parameter;
            var itemId = (int?)paramenter;

            // Keep some values
            var locale = ViewModel.VoiceFile.Locale;
            var voiceType = ViewModel.VoiceFile.Type;

            // Remove the voice file and attach a new one
            ViewModel.VoiceFile = new VoiceFileModel();
            ViewModel.VoiceFile.Locale = locale;
            ViewModel.VoiceFile.Type = voiceType;

            ViewModel.Verbiage.HasVoiceFile = false;
            ViewModel.Verbiage.VoiceFileId = null;
        }
    }
}
