/*
 * Shows an image filling its area with a remove button overlaid at the top-right corner. The
 * button runs a bindable command with a bindable parameter, and its visibility can be switched
 * off.
 */
using System.Windows.Input;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class ExtendedImage : ContentView
    {
        /// <summary>
        /// The change handler forwards each new source to the inner image; the default null is
        /// never forwarded, so the image keeps no source until one is set.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ExtendedImage), null, propertyChanged: (b, o, n) => ((ExtendedImage)b)._image.Source = (ImageSource)n);
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(ExtendedImage));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ExtendedImage));

        private readonly Image _image = new Image { Aspect = Aspect.AspectFill };
        private readonly Button _deleteButton = new Button { Text = Strings.remove, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };

        public ExtendedImage()
        {
            _deleteButton.Clicked += (sender, e) =>
            {
                // A null command or one that refuses the parameter makes the tap do nothing.
                if (ClickedCommand?.CanExecute(CommandParameter) ?? false)
                    ClickedCommand.Execute(CommandParameter);
            };
            // Both children share the single grid cell, so the button sits on top of the image.
            Content = new Grid { Children = { _image, _deleteButton } };
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Not bindable: it toggles the button's visibility directly, so it can be set only from
        /// code or as a plain XAML attribute.
        /// </summary>
        public bool IsDeleteButtonEnabled
        {
            get => _deleteButton.IsVisible;
            set => _deleteButton.IsVisible = value;
        }
    }
}
