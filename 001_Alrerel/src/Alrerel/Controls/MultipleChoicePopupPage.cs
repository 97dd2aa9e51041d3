/*
 * Shows a popup with one switch per target of a language and reports the final selection when Done
 * is tapped. Switches edit copies of the targets, so the language's own list stays unchanged until
 * a subscriber applies the result. The observable yields at most one value, pairing the edited
 * copies with the language Id; closing the popup without Done completes it empty, dropping the
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Alrerel.Models;
using Alrerel.Notifications;
using Alrerel.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class MultipleChoicePopupPage : PopupPage
    {
        private readonly Subject<Tuple<List<TargetModel>, string>> _selectedItems = new Subject<Tuple<List<TargetModel>, string>>();
        /// <summary>
        /// Stops a second Done tap from emitting twice while the popup closes.
        /// </summary>
        private bool _done;

        public MultipleChoicePopupPage(LanguageModel language)
        {
            // Copies are made so toggling does not change the language's own targets before Done,
            // and cancelling leaves them as they were.
            var targets = language.Targets.Select(x => new TargetModel { Target = x.Target, Selected = x.Selected }).ToList();
            var helper = new NotificationHelper();
            var layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                Margin = new Thickness(30, 0),
                VerticalOptions = LayoutOptions.Center,
                Children = { new Label { Text = language.Name, FontAttributes = FontAttributes.Bold } }
            };
            foreach (var target in targets)
            {
                var toggle = new Switch { BindingContext = target, HorizontalOptions = LayoutOptions.EndAndExpand };
                // Two-way binding writes each switch change straight into the copy's Selected
                // flag.
                toggle.SetBinding(Switch.IsToggledProperty, nameof(TargetModel.Selected), BindingMode.TwoWay);
                layout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { new Label { Text = helper.HumanizeTargetType(target.Target), VerticalTextAlignment = TextAlignment.Center }, toggle }
                });
            }
            var doneButton = new Button { Text = Strings.done };
            doneButton.Clicked += async (sender, e) =>
            {
                if (_done)
                    return;
                _done = true;
                // The Id lets a subscriber find which language the returned targets belong to.
                _selectedItems.OnNext(Tuple.Create(targets, language.Id));
                _selectedItems.OnCompleted();
                await PopupNavigation.Instance.PopAsync();
            };
            layout.Children.Add(doneButton);
            Content = layout;
        }

        public IObservable<Tuple<List<TargetModel>, string>> SelectedItems => _selectedItems;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // On a Done close the subject is already completed and this does nothing; otherwise it
            // ends the sequence without a value.
            _selectedItems.OnCompleted();
        }
    }
}
