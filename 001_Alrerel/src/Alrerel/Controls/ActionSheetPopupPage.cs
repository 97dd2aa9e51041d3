/*
 * Shows a popup with a title and one button per option, and reports the tapped option through an
 * observable. At most one value is emitted; closing the popup any other way completes the sequence
 * with no value, so subscribers must handle completion without a selection.
 */
using System;
using System.Reactive.Subjects;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class ActionSheetPopupPage : PopupPage
    {
        private readonly Subject<string> _selected = new Subject<string>();
        /// <summary>
        /// Guards against a second tap emitting again while the popup is still closing.
        /// </summary>
        private bool _chosen;

        public ActionSheetPopupPage(string[] options, string title)
        {
            var layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                Margin = new Thickness(30, 0),
                VerticalOptions = LayoutOptions.Center,
                Children = { new Label { Text = title, FontAttributes = FontAttributes.Bold } }
            };
            foreach (var option in options)
            {
                var button = new Button { Text = option };
                button.Clicked += async (sender, e) =>
                {
                    if (_chosen)
                        return;
                    _chosen = true;
                    // The value is emitted and completed before the pop, so subscribers get the
                    // choice even if closing fails.
                    _selected.OnNext(option);
                    _selected.OnCompleted();
                    await PopupNavigation.Instance.PopAsync();
                };
                layout.Children.Add(button);
            }
            Content = layout;
        }

        public IObservable<string> Selected => _selected;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completing here covers dismissal without a choice; after a tap the subject is
            // already completed and this call has no effect.
            _selected.OnCompleted();
        }
    }
}
