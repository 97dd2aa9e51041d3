// Stand-in of Xamarin.Forms (Label, Button, Entry, Editor, SearchBar, Image, BoxView, Switch, Slider, Picker...): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms;

/// <summary>
/// Mirrors the Xamarin.Forms views the app touches, with each value held as a bindable property
/// made through Prop.Make, so change callbacks, coercion and binding modes all run through the
/// BindableProperty stub rather than the library. Platform actions such as a tap, the return key or
/// the search key are simulated by calling SendClicked, SendCompleted or OnSearchButtonPressed
/// directly.
/// </summary>
internal static class Prop
{
    public static BindableProperty Make<TOwner>(string name, Type type, object defaultValue = null,
        BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
    {
        return BindableProperty.Create(name, type, typeof(TOwner), defaultValue, mode, propertyChanged: changed);
    }
}

[ContentProperty("Text")]
public class Label : View
{
    public static readonly BindableProperty TextProperty = Prop.Make<Label>(nameof(Text), typeof(string));
    public static readonly BindableProperty FormattedTextProperty = Prop.Make<Label>(nameof(FormattedText), typeof(FormattedString));
    public static readonly BindableProperty TextColorProperty = Prop.Make<Label>(nameof(TextColor), typeof(Color), Color.Default);
    /// <summary>
    /// FontSize starts at a fixed 14 here, and the same holds for Button and InputView. In
    /// Xamarin.Forms the default is the platform's own default font size.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty = Prop.Make<Label>(nameof(FontSize), typeof(double), 14d);
    public static readonly BindableProperty FontAttributesProperty = Prop.Make<Label>(nameof(FontAttributes), typeof(FontAttributes));
    public static readonly BindableProperty FontFamilyProperty = Prop.Make<Label>(nameof(FontFamily), typeof(string));
    public static readonly BindableProperty LineBreakModeProperty = Prop.Make<Label>(nameof(LineBreakMode), typeof(LineBreakMode), LineBreakMode.WordWrap);
    public static readonly BindableProperty HorizontalTextAlignmentProperty = Prop.Make<Label>(nameof(HorizontalTextAlignment), typeof(TextAlignment));
    public static readonly BindableProperty VerticalTextAlignmentProperty = Prop.Make<Label>(nameof(VerticalTextAlignment), typeof(TextAlignment));
    public static readonly BindableProperty MaxLinesProperty = Prop.Make<Label>(nameof(MaxLines), typeof(int), -1);

    /// <summary>
    /// Text and FormattedText are independent in this stub. In Xamarin.Forms, setting either one to
    /// a non-null value clears the other.
    /// </summary>
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

    public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }

    public TextAlignment HorizontalTextAlignment
    {
        get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
        set => SetValue(HorizontalTextAlignmentProperty, value);
    }

    public TextAlignment VerticalTextAlignment
    {
        get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
        set => SetValue(VerticalTextAlignmentProperty, value);
    }

    public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
}

[ContentProperty("Text")]
public class Span : Element
{
    public static readonly BindableProperty TextProperty = Prop.Make<Span>(nameof(Text), typeof(string), "");
    public static readonly BindableProperty TextColorProperty = Prop.Make<Span>(nameof(TextColor), typeof(Color), Color.Default);
    public static readonly BindableProperty ForegroundColorProperty = TextColorProperty;
    public static readonly BindableProperty FontAttributesProperty = Prop.Make<Span>(nameof(FontAttributes), typeof(FontAttributes));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
}

[ContentProperty("Spans")]
public class FormattedString : Element
{
    private readonly ElementCollection<Span> _spans;

    public FormattedString()
    {
        _spans = ElementCollection<Span>.Logical(this);
    }

    public IList<Span> Spans => _spans;

    public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };

    public override string ToString() => string.Concat(_spans.Select(s => s.Text));
}

public class Button : View
{
    public static readonly BindableProperty TextProperty = Prop.Make<Button>(nameof(Text), typeof(string));
    public static readonly BindableProperty TextColorProperty = Prop.Make<Button>(nameof(TextColor), typeof(Color), Color.Default);
    public static readonly BindableProperty FontSizeProperty = Prop.Make<Button>(nameof(FontSize), typeof(double), 14d);
    public static readonly BindableProperty FontAttributesProperty = Prop.Make<Button>(nameof(FontAttributes), typeof(FontAttributes));
    public static readonly BindableProperty FontFamilyProperty = Prop.Make<Button>(nameof(FontFamily), typeof(string));
    public static readonly BindableProperty CommandProperty = Prop.Make<Button>(nameof(Command), typeof(ICommand), null,
        changed: (b, o, n) => ((Button)b).OnCommandChanged((ICommand)o, (ICommand)n));
    public static readonly BindableProperty CommandParameterProperty = Prop.Make<Button>(nameof(CommandParameter), typeof(object), null,
        changed: (b, o, n) => ((Button)b).RefreshIsEnabledProperty());
    public static readonly BindableProperty BorderColorProperty = Prop.Make<Button>(nameof(BorderColor), typeof(Color), Color.Default);
    public static readonly BindableProperty BorderWidthProperty = Prop.Make<Button>(nameof(BorderWidth), typeof(double), -1d);
    public static readonly BindableProperty CornerRadiusProperty = Prop.Make<Button>(nameof(CornerRadius), typeof(int), -1,
        changed: (b, o, n) => b.SetValue(BorderRadiusProperty, n));
    public static readonly BindableProperty BorderRadiusProperty = Prop.Make<Button>(nameof(BorderRadius), typeof(int), -1,
        changed: (b, o, n) => b.SetValue(CornerRadiusProperty, n));
    public static readonly BindableProperty ImageSourceProperty = Prop.Make<Button>(nameof(ImageSource), typeof(ImageSource));
    public static readonly BindableProperty PaddingProperty = Prop.Make<Button>(nameof(Padding), typeof(Thickness));

    public event EventHandler Clicked;

    /// <summary>
    /// Nothing in this stub raises Pressed or Released. In Xamarin.Forms the platform raises them
    /// through SendPressed and SendReleased.
    /// </summary>
    public event EventHandler Pressed;

    public event EventHandler Released;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

    public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

    public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

    public int BorderRadius { get => (int)GetValue(BorderRadiusProperty); set => SetValue(BorderRadiusProperty, value); }

    public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

    public FileImageSource Image { get => ImageSource as FileImageSource; set => ImageSource = value; }

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

    protected override bool IsEnabledCore => base.IsEnabledCore && (Command?.CanExecute(CommandParameter) ?? true);

    // What the platform does when the user taps the button.
    public void SendClicked()
    {
        if (!IsEnabled)
        {
            return;
        }
        var command = Command;
        if (command != null && command.CanExecute(CommandParameter))
        {
            command.Execute(CommandParameter);
        }
        Clicked?.Invoke(this, EventArgs.Empty);
    }

    private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
    {
        if (oldCommand != null)
        {
            oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
        }
        if (newCommand != null)
        {
            newCommand.CanExecuteChanged += OnCanExecuteChanged;
        }
        RefreshIsEnabledProperty();
    }

    private void OnCanExecuteChanged(object sender, EventArgs e)
    {
        Device.BeginInvokeOnMainThread(RefreshIsEnabledProperty);
    }
}

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue)
    {
        OldTextValue = oldTextValue;
        NewTextValue = newTextValue;
    }

    public string NewTextValue { get; }

    public string OldTextValue { get; }
}

public class InputView : View
{
    public static readonly BindableProperty TextProperty = Prop.Make<InputView>(nameof(Text), typeof(string), null, BindingMode.TwoWay,
        (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
    public static readonly BindableProperty PlaceholderProperty = Prop.Make<InputView>(nameof(Placeholder), typeof(string));
    public static readonly BindableProperty PlaceholderColorProperty = Prop.Make<InputView>(nameof(PlaceholderColor), typeof(Color), Color.Default);
    public static readonly BindableProperty TextColorProperty = Prop.Make<InputView>(nameof(TextColor), typeof(Color), Color.Default);
    public static readonly BindableProperty FontSizeProperty = Prop.Make<InputView>(nameof(FontSize), typeof(double), 14d);
    public static readonly BindableProperty FontAttributesProperty = Prop.Make<InputView>(nameof(FontAttributes), typeof(FontAttributes));
    public static readonly BindableProperty FontFamilyProperty = Prop.Make<InputView>(nameof(FontFamily), typeof(string));
    public static readonly BindableProperty KeyboardProperty = Prop.Make<InputView>(nameof(Keyboard), typeof(Keyboard), Keyboard.Default);
    public static readonly BindableProperty MaxLengthProperty = Prop.Make<InputView>(nameof(MaxLength), typeof(int), int.MaxValue);
    public static readonly BindableProperty IsReadOnlyProperty = Prop.Make<InputView>(nameof(IsReadOnly), typeof(bool), false);

    public event EventHandler<TextChangedEventArgs> TextChanged;

    public event EventHandler Completed;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }

    public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

    public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }

    public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

    public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

    // What the platform does when the user presses the keyboard's return key.
    public void SendCompleted()
    {
        // Completed fires here even while the view is disabled. Xamarin.Forms' Entry raises
        // Completed only while enabled, and then runs its ReturnCommand.
        Completed?.Invoke(this, EventArgs.Empty);
    }
}

public class Entry : InputView
{
    public static readonly BindableProperty IsPasswordProperty = Prop.Make<Entry>(nameof(IsPassword), typeof(bool), false);
    public static readonly BindableProperty HorizontalTextAlignmentProperty = Prop.Make<Entry>(nameof(HorizontalTextAlignment), typeof(TextAlignment));

    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

    public TextAlignment HorizontalTextAlignment
    {
        get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
        set => SetValue(HorizontalTextAlignmentProperty, value);
    }
}

public class Editor : InputView
{
}

public class SearchBar : InputView
{
    public static readonly BindableProperty SearchCommandProperty = Prop.Make<SearchBar>(nameof(SearchCommand), typeof(ICommand));
    public static readonly BindableProperty SearchCommandParameterProperty = Prop.Make<SearchBar>(nameof(SearchCommandParameter), typeof(object));

    public event EventHandler SearchButtonPressed;

    public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }

    public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }

    // What the platform does when the user presses the search key.
    public void OnSearchButtonPressed()
    {
        var command = SearchCommand;
        if (command != null && command.CanExecute(SearchCommandParameter))
        {
            command.Execute(SearchCommandParameter);
        }
        // The event is raised here even when the command's CanExecute returns false. Xamarin.Forms
        // returns early in that case, so neither the command nor SearchButtonPressed runs.
        SearchButtonPressed?.Invoke(this, EventArgs.Empty);
    }
}

public abstract class ImageSource : Element
{
    public static ImageSource FromFile(string file) => new FileImageSource { File = file };

    /// <summary>
    /// A relative Uri is accepted here. Xamarin.Forms' FromUri throws ArgumentException for a Uri
    /// that is not absolute.
    /// </summary>
    public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

    public static implicit operator ImageSource(string source)
    {
        return source == null ? null
            : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
}

public sealed class FileImageSource : ImageSource
{
    public static readonly BindableProperty FileProperty = Prop.Make<FileImageSource>(nameof(File), typeof(string));

    public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

    public static implicit operator FileImageSource(string file) => file == null ? null : (FileImageSource)FromFile(file);

    public static implicit operator string(FileImageSource file) => file?.File;

    public override string ToString() => File;
}

public sealed class UriImageSource : ImageSource
{
    public static readonly BindableProperty UriProperty = Prop.Make<UriImageSource>(nameof(Uri), typeof(Uri));

    public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }

    public override string ToString() => Uri?.ToString();
}

public class Image : View
{
    public static readonly BindableProperty SourceProperty = Prop.Make<Image>(nameof(Source), typeof(ImageSource));
    public static readonly BindableProperty AspectProperty = Prop.Make<Image>(nameof(Aspect), typeof(Aspect), Aspect.AspectFit);

    public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

    public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
}

public class BoxView : View
{
    public static readonly BindableProperty ColorProperty = Prop.Make<BoxView>(nameof(Color), typeof(Color), Color.Default);
    public static readonly BindableProperty CornerRadiusProperty = Prop.Make<BoxView>(nameof(CornerRadius), typeof(CornerRadius));

    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
}

public class ActivityIndicator : View
{
    public static readonly BindableProperty IsRunningProperty = Prop.Make<ActivityIndicator>(nameof(IsRunning), typeof(bool), false);
    public static readonly BindableProperty ColorProperty = Prop.Make<ActivityIndicator>(nameof(Color), typeof(Color), Color.Default);

    public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }

    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class ToggledEventArgs : EventArgs
{
    public ToggledEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

public class Switch : View
{
    public static readonly BindableProperty IsToggledProperty = Prop.Make<Switch>(nameof(IsToggled), typeof(bool), false, BindingMode.TwoWay,
        (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
    public static readonly BindableProperty OnColorProperty = Prop.Make<Switch>(nameof(OnColor), typeof(Color), Color.Default);

    public event EventHandler<ToggledEventArgs> Toggled;

    public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

    public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }

}

public class ValueChangedEventArgs : EventArgs
{
    public ValueChangedEventArgs(double oldValue, double newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }

    public double NewValue { get; }

    public double OldValue { get; }
}

public class Slider : View
{
    /// <summary>
    /// Minimum and Maximum are not checked against each other here, whereas Xamarin.Forms throws
    /// when Minimum is not below Maximum. For example, with Minimum 5 and Maximum 1, setting Value
    /// to 3 coerces to Math.Min(1, Math.Max(5, 3)), which gives 1.
    /// </summary>
    public static readonly BindableProperty MinimumProperty = Prop.Make<Slider>(nameof(Minimum), typeof(double), 0d,
        changed: (b, o, n) => ((Slider)b).CoerceValue(ValueProperty));
    public static readonly BindableProperty MaximumProperty = Prop.Make<Slider>(nameof(Maximum), typeof(double), 1d,
        changed: (b, o, n) => ((Slider)b).CoerceValue(ValueProperty));
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d,
        BindingMode.TwoWay, coerceValue: (b, v) => Math.Min(((Slider)b).Maximum, Math.Max(((Slider)b).Minimum, (double)v)),
        propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));

    public event EventHandler<ValueChangedEventArgs> ValueChanged;

    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
}

public class Picker : View
{
    public static readonly BindableProperty TitleProperty = Prop.Make<Picker>(nameof(Title), typeof(string));
    /// <summary>
    /// Items is rebuilt only when ItemsSource itself is assigned. Xamarin.Forms also follows the
    /// list's CollectionChanged events, so items added to the source later show up there but not
    /// here.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = Prop.Make<Picker>(nameof(ItemsSource), typeof(IList), null,
        changed: (b, o, n) => ((Picker)b).ResetItems());
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1,
        BindingMode.TwoWay, coerceValue: (b, v) => Math.Min(((Picker)b).Items.Count - 1, Math.Max(-1, (int)v)),
        propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
    public static readonly BindableProperty SelectedItemProperty = Prop.Make<Picker>(nameof(SelectedItem), typeof(object), null, BindingMode.TwoWay,
        (b, o, n) => ((Picker)b).SelectedIndex = ((Picker)b).IndexOf(n));

    private readonly ObservableCollection<string> _items = new ObservableCollection<string>();
    private BindingBase _itemDisplayBinding;

    public Picker()
    {
        _items.CollectionChanged += (s, e) => CoerceValue(SelectedIndexProperty);
    }

    public event EventHandler SelectedIndexChanged;

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

    /// <summary>
    /// Items can be edited freely here. In Xamarin.Forms it is locked while ItemsSource is set, and
    /// any change throws InvalidOperationException.
    /// </summary>
    public IList<string> Items => _items;

    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public BindingBase ItemDisplayBinding
    {
        get => _itemDisplayBinding;
        set
        {
            _itemDisplayBinding = value;
            ResetItems();
        }
    }

    private void ResetItems()
    {
        // Setting ItemsSource back to null leaves the old display strings in Items. Xamarin.Forms
        // clears Items in that case.
        if (ItemsSource == null)
        {
            return;
        }
        _items.Clear();
        foreach (var item in ItemsSource)
        {
            _items.Add(DisplayText(item));
        }
    }

    private string DisplayText(object item)
    {
        if (_itemDisplayBinding == null || item == null)
        {
            return item?.ToString();
        }
        var probe = new Label { BindingContext = item };
        probe.SetBinding(Label.TextProperty, _itemDisplayBinding);
        return probe.Text;
    }

    private int IndexOf(object item)
    {
        return ItemsSource != null ? ItemsSource.IndexOf(item) : _items.IndexOf(item as string);
    }

    private void OnSelectedIndexChanged()
    {
        var index = SelectedIndex;
        SelectedItem = index < 0 ? null : ItemsSource != null ? ItemsSource[index] : _items[index];
        SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }
}
