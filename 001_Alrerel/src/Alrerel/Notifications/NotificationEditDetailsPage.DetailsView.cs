/*
 * Builds the page's notification-details editing view in code: a required message editor, a
 * voice-recording section, a response-options list and a remove button, each bound by property
 * path to the view model. The constructor makes the view model the binding context, so paths such
 * as "Message", "HasVoiceFile", "CanRecord" and "ResponseOptions" resolve against it.
 * CreateDetailsView connects taps and clicks to the page's handlers and returns everything inside
 * one ScrollView. Color and converter lookups go through GetStaticResource, which checks the
 * page's resources before the application's. Button heights come from GetPlatformButtonHeight.
 */
using System.Linq;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    public partial class NotificationEditDetailsPage : BasePage<NotificationEditDetailsViewModel>
    {
        public NotificationEditDetailsPage(NotificationEditDetailsViewModel vm)
        {
            InitializeComponent();

            // ViewModel is assigned before BindingContext so that both refer to the same instance
            // once bindings start resolving.
            ViewModel = vm;
            BindingContext = ViewModel;
        }

        View CreateDetailsView()
        {
            // FormattedText takes precedence over Text in Xamarin.Forms, so the label shows the
            // message caption followed by an asterisk marking the field as required.
            var messageLabel = new Label
            {
                Text = Strings.message,
                Margin = new Thickness(15, 0),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Strings.message },
                        new Span { Text = " *" }
                    }
                }
            };
            // A dynamic resource, unlike a one-time lookup, restyles the label if the
            // "FormsPrimary" entry is later replaced.
            messageLabel.SetDynamicResource(VisualElement.StyleProperty, "FormsPrimary");

            // The Color casts require the looked-up resources to hold Color values. A resource of
            // another type makes construction fail here.
            var messageEditor = new Alrerel.UI.Controls.CustomEditor
            {
                Placeholder = Strings.enter_a_description,
                Margin = new Thickness(15, 0),
                FontSize = 14,
                TextColor = (Color)GetStaticResource("SecondaryTextColor"),
                BackgroundColor = (Color)GetStaticResource("VeryLightGrey"),
                HeightRequest = 184
            };
            // Editor.Text binds two-way by default, so typing writes straight back to the view
            // model's Message.
            messageEditor.SetBinding(Editor.TextProperty, "Message");
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.MaxLengthProperty, 50000);
            // Zero radius, width and transparent color are the untriggered look. The DataTrigger
            // below overrides only width and color.
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.BorderRadiusProperty, 0);
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.BorderWidthProperty, 0);
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.BorderColorProperty, Color.Transparent);
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.HasBottomBorderProperty, false);
            messageEditor.SetValue(Alrerel.UI.Controls.CustomEditor.LeftIndexTextProperty, 15);
            // The text-change handler is attached in addition to the two-way binding, so each edit
            // both updates Message and raises Handle_MessageTextChanged.
            messageEditor.TextChanged += Handle_MessageTextChanged;
            // The binding uses the page itself as source with the path BindingContext.CanNextStep,
            // so it follows the page's view model. While the bound value matches "false", the
            // editor gets a 2-wide red border. When it stops matching, the setters are undone and
            // the zero-width transparent border returns.
            messageEditor.Triggers.Add(new DataTrigger(typeof(Alrerel.UI.Controls.CustomEditor))
            {
                Binding = new Binding("BindingContext.CanNextStep", source: this),
                Value = "false",
                Setters =
                {
                    new Setter { Property = Alrerel.UI.Controls.CustomEditor.BorderWidthProperty, Value = 2 },
                    new Setter { Property = Alrerel.UI.Controls.CustomEditor.BorderColorProperty, Value = GetStaticResource("AlrerelRedColor") }
                }
            });

            var voiceRecordingLabel = new Label
            {
                Text = Strings.voice_recording,
                VerticalOptions = LayoutOptions.Center
            };
            voiceRecordingLabel.SetDynamicResource(VisualElement.StyleProperty, "FormsPrimary");

            var recordButton = new Alrerel.Controls.ImageButton
            {
                Text = Strings.record,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 107,
                HeightRequest = GetPlatformButtonHeight()
            };
            recordButton.SetValue(Alrerel.Controls.ImageButton.IconProperty, ImageSource.FromFile("ic_mic_white"));
            recordButton.SetValue(Alrerel.Controls.ImageButton.IconSizeProperty, 16d);
            recordButton.SetValue(Alrerel.Controls.ImageButton.ForegroundColorProperty, Color.White);
            recordButton.SetValue(Alrerel.Controls.ImageButton.CornerRadiusProperty, 5);
            recordButton.SetValue(Alrerel.Controls.ImageButton.PaddingProperty, new Thickness(0));
            recordButton.SetDynamicResource(Alrerel.Controls.ImageButton.BackgroundColorProperty, "PrimaryColor");
            // Taps are delivered through a gesture recognizer, so presses reach
            // Handle_RecordButtonClicked rather than a Clicked event.
            var recordTap = new TapGestureRecognizer();
            recordTap.Tapped += Handle_RecordButtonClicked;
            recordButton.GestureRecognizers.Add(recordTap);

            var playImage = new Alrerel.UI.Controls.CustomImage
            {
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0),
                Source = ImageSource.FromFile("ic_play_circle_filled_white")
            };
            playImage.SetDynamicResource(Alrerel.UI.Controls.CustomImage.TintColorProperty, "ResponseOptionButtonColor");
            // The play icon and the remove icon below are both visible only while HasVoiceFile is
            // true.
            playImage.SetBinding(VisualElement.IsVisibleProperty, "HasVoiceFile");
            var playTap = new TapGestureRecognizer();
            playTap.Tapped += PlayButtonPressed;
            // The tap carries the current voice file's id as its command parameter. No command is
            // set, so the id is only available from the recognizer itself.
            playTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "VoiceFile.VoiceFileId");
            playImage.GestureRecognizers.Add(playTap);

            var voiceFileLabel = new Label
            {
                Margin = new Thickness(0, 0, 15, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The label text comes from the whole VoiceFile object passed through the
            // voiceFileToTextConverter resource, not from one of its properties.
            voiceFileLabel.SetBinding(Label.TextProperty,
                new Binding("VoiceFile", converter: (IValueConverter)GetStaticResource("voiceFileToTextConverter")));
            voiceFileLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            // The grid's columns are play icon in 0 (auto width), file text in 1 (takes the
            // remaining width) and remove icon in 2 (auto width).
            Grid.SetColumn(voiceFileLabel, 1);

            var removeVoiceImage = new Alrerel.UI.Controls.CustomImage
            {
                Source = ImageSource.FromFile("ic_close_white"),
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center
            };
            removeVoiceImage.SetDynamicResource(Alrerel.UI.Controls.CustomImage.TintColorProperty, "DropDownArrowColor");
            Grid.SetColumn(removeVoiceImage, 2);
            removeVoiceImage.SetBinding(VisualElement.IsVisibleProperty, "HasVoiceFile");
            var removeVoiceTap = new TapGestureRecognizer();
            removeVoiceTap.Tapped += RemoveVoiceFile;
            removeVoiceTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "VoiceFile.VoiceFileId");
            removeVoiceImage.GestureRecognizers.Add(removeVoiceTap);

            // The background and the content grid share the single 54-high row. The later child,
            // the content, is drawn over the grey box.
            var voiceFileBackground = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            voiceFileBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "VeryLightGrey");

            var voiceFileContent = new Grid
            {
                Padding = new Thickness(15),
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { playImage, voiceFileLabel, removeVoiceImage }
            };

            var voiceFileRow = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(54) } },
                Children = { voiceFileBackground, voiceFileContent }
            };

            var recordingSection = new StackLayout
            {
                Margin = new Thickness(15, 30, 15, 0),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { voiceRecordingLabel, recordButton }
                    },
                    voiceFileRow
                }
            };
            // The whole recording block, including the record button and the voice file row, is
            // hidden unless CanRecord is true.
            recordingSection.SetBinding(VisualElement.IsVisibleProperty, "CanRecord");

            var responseOptionsLabel = new Label
            {
                Text = Strings.response_options,
                VerticalOptions = LayoutOptions.Center
            };
            responseOptionsLabel.SetDynamicResource(VisualElement.StyleProperty, "FormsPrimary");

            var addButton = new Alrerel.UI.Controls.CustomButton
            {
                Text = Strings.add,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = GetPlatformButtonHeight()
            };
            // The Add button's visibility is derived from Target through the
            // targetToVisibleConverter. Its command parameter is also bound to Target, though no
            // command is set.
            addButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Target", converter: (IValueConverter)GetStaticResource("targetToVisibleConverter")));
            addButton.Clicked += Handle_AddButtonClicked;
            addButton.SetValue(Button.BorderRadiusProperty, 6);
            addButton.SetBinding(Button.CommandParameterProperty, "Target");

            var separator = new BoxView
            {
                HeightRequest = 1,
                Opacity = 0.8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0)
            };
            separator.SetDynamicResource(BoxView.ColorProperty, "ListSeperatorDarkerGrey");

            var responseOptionsList = new Alrerel.UI.Controls.SimpleList
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Items come from the ResponseOptions path. Each item is rendered with the template
            // built by CreateResponseOptionTemplate.
            responseOptionsList.SetBinding(Alrerel.UI.Controls.SimpleList.ItemsSourceProperty, "ResponseOptions");
            responseOptionsList.SetValue(Layout.PaddingProperty, new Thickness(0));
            responseOptionsList.SetValue(Alrerel.UI.Controls.SimpleList.ItemTemplateProperty,
                CreateResponseOptionTemplate());

            var responseOptionsSection = new StackLayout
            {
                Margin = new Thickness(15, 30, 15, 23),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { responseOptionsLabel, addButton }
                    },
                    separator,
                    responseOptionsList
                }
            };
            // Like the recording section, the options block is shown only when the view model's
            // CanHaveOptions is true.
            responseOptionsSection.SetBinding(VisualElement.IsVisibleProperty, "CanHaveOptions");

            var requiredLabel = new Label
            {
                Margin = new Thickness(15, 0),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Strings.required },
                        new Span { Text = " *" }
                    }
                }
            };
            // This footer repeats the asterisk convention used on the message label, explaining
            // that it marks required fields.
            requiredLabel.SetDynamicResource(VisualElement.StyleProperty, "RequiredIndicateLabel");

            var removeButton = new Alrerel.UI.Controls.CustomButton
            {
                Text = Strings.remove,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Red
            };
            // Unlike the other buttons, Remove is not bound to any visibility flag, so it is
            // always shown.
            removeButton.Clicked += Handle_RemoveTargetClicked;

            // The order of these children sets the top-to-bottom order on screen. The ScrollView
            // lets the fixed 184-high editor and the growing options list exceed the screen
            // height.
            return new ScrollView
            {
                Padding = new Thickness(0, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        messageLabel,
                        messageEditor,
                        recordingSection,
                        responseOptionsSection,
                        requiredLabel,
                        removeButton
                    }
                }
            };
        }

        /// <summary>
        /// Lookup falls back in two steps. For example, if "SecondaryTextColor" exists only in the
        /// application dictionary, TryGetValue on the page's resources fails and the application
        /// indexer supplies it. The null check covers a page that has no resource dictionary.
        /// </summary>
        object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns 32 on iOS and 48 on Android. Any other platform gets 0, which callers pass
        /// unchanged as HeightRequest.
        /// </summary>
        static double GetPlatformButtonHeight()
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    return 32;
                case Xamarin.Forms.Device.Android:
                    return 48;
                default:
                    return 0;
            }
        }
    }
}
