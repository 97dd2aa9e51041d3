/*
 * Lays out an icon and a label side by side and turns a tap anywhere on the view into a click.
 * Bindable properties push their values into the inner image and label through change handlers, so
 * the visible state follows each property as it is set. A tap first raises the Clicked event and
 * then runs ClickedCommand when it allows execution. The inner controls start with values matching
 * the defaults for icon size and text color, because change handlers do not run for default
 * values.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class ImageButton : ContentView
    {
        /// <summary>
        /// The string goes to the image through ImageSource's implicit conversion from string.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ImageButton), null, propertyChanged: (b, o, n) => ((ImageButton)b)._icon.Source = (string)n);
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(ImageButton), Color.Default);
        /// <summary>
        /// One value sets both dimensions, keeping the icon square: an IconSize of 32 gives a 32 by
        /// 32 icon.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(ImageButton), 24d, propertyChanged: (b, o, n) => ((ImageButton)b)._icon.WidthRequest = ((ImageButton)b)._icon.HeightRequest = (double)n);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ImageButton), null, propertyChanged: (b, o, n) => ((ImageButton)b)._label.Text = (string)n);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(ImageButton), Color.White, propertyChanged: (b, o, n) => ((ImageButton)b)._label.TextColor = (Color)n);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ImageButton), 14d, propertyChanged: (b, o, n) => ((ImageButton)b)._label.FontSize = (double)n);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(ImageButton), FontAttributes.None, propertyChanged: (b, o, n) => ((ImageButton)b)._label.FontAttributes = (FontAttributes)n);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ImageButton), 0d);
        public static readonly BindableProperty ClickedCommandProperty = BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(ImageButton));

        /// <summary>
        /// 24 matches the IconSize default, which never reaches the change handler unless set.
        /// </summary>
        private readonly Image _icon = new Image { WidthRequest = 24, HeightRequest = 24 };
        /// <summary>
        /// White matches the ForegroundColor default for the same reason.
        /// </summary>
        private readonly Label _label = new Label { TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };

        public ImageButton()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { _icon, _label }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The event fires before the command, so handlers of both run on one tap, event
                // handlers first.
                Clicked?.Invoke(this, EventArgs.Empty);
                // The command always gets a null parameter; a command that rejects null never
                // runs.
                if (ClickedCommand?.CanExecute(null) ?? false)
                    ClickedCommand.Execute(null);
            };
            // The gesture sits on this view rather than on the children, so a tap on either child
            // or the space between them counts.
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Clicked;

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }
    }
}
