/*
 * Builds, in code, the row template that shows each response option on the notification edit page,
 * and resolves the value converters its bindings need. Each row is a zero-spacing vertical stack
 * holding a seven-column grid and a one-unit separator line below it. The row's controls bind to
 * the item's Success, Verbiage[0] and Type values. Its tap recognizers pass either the voice file
 * id or the whole item to the page's handlers. Colors and styles are set as dynamic resources, so
 * resource changes also reach rows that already exist.
 */
using System;
using System.Collections.Generic;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    [Xamarin.Forms.Xaml.XamlFilePath("Notifications/NotificationEditDetailsPage.xaml")]
    public partial class NotificationEditDetailsPage : BasePage<NotificationEditDetailsViewModel>
    {
        DataTemplate CreateResponseOptionTemplate()
        {
            // The factory lambda runs for each row the list creates, so every row gets its own
            // controls and its own gesture recognizers.
            return new DataTemplate(() =>
            {
                // Spacing 0 keeps the separator flush against the bottom of the grid.
                var container = new StackLayout { Spacing = 0 };

                var grid = new Grid
                {
                    Padding = new Thickness(0, 5, 15, 10),
                    ColumnSpacing = 4,
                    RowSpacing = 0
                };
                // Column widths are 30 for the success check, star for the text, then 24-wide icon
                // slots at indexes 2, 4 and 6 separated by 10-wide gaps at 3 and 5, which never
                // get children.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

                var successImage = new CustomImage
                {
                    HeightRequest = 24,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ic_done_white.png"
                };
                Grid.SetColumn(successImage, 0);
                successImage.SetDynamicResource(CustomImage.TintColorProperty, "ResponseOptionButtonColor");
                // Success is bound through a converter looked up by key, so GetConverter must find
                // that key in the page or application resources when the template is built.
                successImage.SetBinding(IsVisibleProperty, new Binding("Success", converter: GetConverter("nullableBoolToVisibleConverter")));
                grid.Children.Add(successImage);

                var textLabel = new Label
                {
                    Margin = new Thickness(9, 0, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(textLabel, 1);
                // Only the first verbiage entry is shown, and both the play icon's visibility and
                // its voice file id also read index 0.
                textLabel.SetBinding(Label.TextProperty, "Verbiage[0].Text");
                textLabel.SetDynamicResource(StyleProperty, "MediumText");
                grid.Children.Add(textLabel);

                var playImage = new CustomImage
                {
                    HeightRequest = 24,
                    WidthRequest = 24,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ic_play_circle_filled_white"
                };
                Grid.SetColumn(playImage, 2);
                playImage.SetDynamicResource(CustomImage.TintColorProperty, "ResponseOptionButtonColor");
                playImage.SetBinding(IsVisibleProperty, "Verbiage[0].HasVoiceFile");
                var playTap = new TapGestureRecognizer();
                playTap.Tapped += PlayButtonPressed;
                // The bound VoiceFileId becomes the CommandParameter, which Xamarin.Forms hands to
                // the Tapped handler through its event arguments.
                playTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Verbiage[0].VoiceFileId");
                playImage.GestureRecognizers.Add(playTap);
                grid.Children.Add(playImage);

                var typeImage = new CustomImage
                {
                    HeightRequest = 24,
                    WidthRequest = 24,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(typeImage, 4);
                typeImage.SetDynamicResource(CustomImage.TintColorProperty, "ResponseOptionButtonColor");
                // This icon has no fixed Source, so its image comes only from the converter's
                // mapping of the item's Type.
                typeImage.SetBinding(Image.SourceProperty, new Binding("Type", converter: GetConverter("responseTypeToImageConverter")));
                var editTap = new TapGestureRecognizer();
                editTap.Tapped += EditResponseOption;
                // The "." path binds the whole response option item, so the edit and remove
                // handlers can tell which row was tapped.
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                typeImage.GestureRecognizers.Add(editTap);
                grid.Children.Add(typeImage);

                var removeImage = new CustomImage
                {
                    HeightRequest = 24,
                    WidthRequest = 24,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "ic_close_white.png"
                };
                Grid.SetColumn(removeImage, 6);
                removeImage.SetDynamicResource(CustomImage.TintColorProperty, "ResponseOptionButtonColor");
                var removeTap = new TapGestureRecognizer();
                removeTap.Tapped += Handle_RemoveResponseOption;
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                removeImage.GestureRecognizers.Add(removeTap);
                grid.Children.Add(removeImage);

                container.Children.Add(grid);

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    Opacity = 0.8,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumnSpan(separator, 5);
                separator.SetDynamicResource(BoxView.ColorProperty, "ListSeperatorDarkerGrey");
                container.Children.Add(separator);

                return container;
            });
        }

        /// <summary>
        /// The page's own Resources are checked first, so a converter defined there overrides an
        /// application-level one with the same key.
        /// </summary>
        IValueConverter GetConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;

            // If the key is missing from both dictionaries, the indexer throws. If the value found
            // is not an IValueConverter, the cast throws.
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
