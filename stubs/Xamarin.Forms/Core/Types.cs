// Stand-in of Xamarin.Forms (Color, Thickness, LayoutOptions, GridLength, Keyboard, Easing and the enums): only the members Alrerel calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms;

public struct Color : IEquatable<Color>
{
    public static readonly Color Default = new Color(-1, -1, -1, -1, true);
    public static readonly Color Transparent = new Color(1, 1, 1, 0);
    public static readonly Color Black = FromRgb(0, 0, 0);
    public static readonly Color White = FromRgb(255, 255, 255);
    public static readonly Color Red = FromRgb(255, 0, 0);
    public static readonly Color Green = FromRgb(0, 128, 0);
    public static readonly Color Blue = FromRgb(0, 0, 255);
    public static readonly Color Yellow = FromRgb(255, 255, 0);
    public static readonly Color Orange = FromRgb(255, 165, 0);
    public static readonly Color Gray = FromRgb(128, 128, 128);
    public static readonly Color LightGray = FromRgb(211, 211, 211);
    public static readonly Color DarkGray = FromRgb(169, 169, 169);
    public static readonly Color Silver = FromRgb(192, 192, 192);

    private readonly bool _isDefault;

    public Color(double r, double g, double b, double a)
        : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a), false)
    {
    }

    public Color(double r, double g, double b)
        : this(r, g, b, 1)
    {
    }

    private Color(double r, double g, double b, double a, bool isDefault)
    {
        R = r;
        G = g;
        B = b;
        A = a;
        _isDefault = isDefault;
    }

    public double R { get; }

    public double G { get; }

    public double B { get; }

    public double A { get; }

    public bool IsDefault => _isDefault;

    public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

    public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);

    public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

    public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

    public static Color FromHex(string hex)
    {
        var digits = (hex ?? "").Trim().TrimStart('#');
        if (digits.Length == 3 || digits.Length == 4)
        {
            digits = string.Concat(digits.Select(c => new string(c, 2)));
        }
        if (digits.Length == 6)
        {
            digits = "FF" + digits;
        }
        if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
        {
            return Default;
        }
        return FromRgba((int)(argb >> 16) & 0xFF, (int)(argb >> 8) & 0xFF, (int)argb & 0xFF, (int)(argb >> 24) & 0xFF);
    }

    public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

    public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

    public string ToHex()
    {
        return _isDefault ? "Default" : $"#{Byte(A):X2}{Byte(R):X2}{Byte(G):X2}{Byte(B):X2}";
    }

    public bool Equals(Color other)
    {
        return _isDefault == other._isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
    }

    public override bool Equals(object obj) => obj is Color other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(R, G, B, A, _isDefault);

    /// <summary>
    /// Gives the hex form, so Red, which is built from 255, 0, 0 with alpha 1, becomes #FFFF0000.
    /// The Xamarin.Forms Color.ToString instead lists A, R, G, B, hue, saturation and luminosity in
    /// brackets.
    /// </summary>
    public override string ToString() => ToHex();

    public static bool operator ==(Color a, Color b) => a.Equals(b);

    public static bool operator !=(Color a, Color b) => !a.Equals(b);

    internal static Color Parse(string value)
    {
        if (value.StartsWith("#", StringComparison.Ordinal))
        {
            var color = FromHex(value);
            return color.IsDefault ? throw new FormatException($"\"{value}\" is not a color") : color;
        }
        var field = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(f => string.Equals(f.Name, value, StringComparison.OrdinalIgnoreCase));
        return field != null ? (Color)field.GetValue(null) : throw new FormatException($"\"{value}\" is not a color");
    }

    private static double Clamp(double v) => Math.Min(1, Math.Max(0, v));

    private static int Byte(double v) => (int)Math.Round(v * 255);
}

public struct Thickness : IEquatable<Thickness>
{
    public Thickness(double uniformSize)
        : this(uniformSize, uniformSize, uniformSize, uniformSize)
    {
    }

    public Thickness(double horizontalSize, double verticalSize)
        : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
    {
    }

    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public double Left { get; set; }

    public double Top { get; set; }

    public double Right { get; set; }

    public double Bottom { get; set; }

    public double HorizontalThickness => Left + Right;

    public double VerticalThickness => Top + Bottom;

    public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

    public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

    public override bool Equals(object obj) => obj is Thickness other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

    public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);

    public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);

    public override string ToString() => $"{Left},{Top},{Right},{Bottom}";

    internal static Thickness Parse(string value)
    {
        var n = value.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
        switch (n.Length)
        {
            case 1:
                return new Thickness(n[0]);
            case 2:
                return new Thickness(n[0], n[1]);
            case 4:
                return new Thickness(n[0], n[1], n[2], n[3]);
            default:
                throw new FormatException($"\"{value}\" is not a Thickness");
        }
    }
}

public struct CornerRadius : IEquatable<CornerRadius>
{
    public CornerRadius(double uniformRadius)
        : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
    {
    }

    public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
    {
        TopLeft = topLeft;
        TopRight = topRight;
        BottomLeft = bottomLeft;
        BottomRight = bottomRight;
    }

    public double TopLeft { get; }

    public double TopRight { get; }

    public double BottomLeft { get; }

    public double BottomRight { get; }

    public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);

    public bool Equals(CornerRadius other) => TopLeft == other.TopLeft && TopRight == other.TopRight
        && BottomLeft == other.BottomLeft && BottomRight == other.BottomRight;

    public override bool Equals(object obj) => obj is CornerRadius other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);

    internal static CornerRadius Parse(string value)
    {
        var n = value.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
        // Any count other than four uses only the first number, so "1,2" gives a uniform radius of
        // 1, where the Xamarin.Forms converter rejects such input.
        return n.Length == 4 ? new CornerRadius(n[0], n[1], n[2], n[3]) : new CornerRadius(n[0]);
    }
}

public enum LayoutAlignment
{
    Start,
    Center,
    End,
    Fill
}

public struct LayoutOptions : IEquatable<LayoutOptions>
{
    public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
    public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
    public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
    public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
    public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

    public LayoutOptions(LayoutAlignment alignment, bool expands)
    {
        Alignment = alignment;
        Expands = expands;
    }

    public LayoutAlignment Alignment { get; }

    public bool Expands { get; }

    public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;

    public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Alignment, Expands);

    public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);

    public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);

    public override string ToString() => Alignment + (Expands ? "AndExpand" : "");

    internal static LayoutOptions Parse(string value)
    {
        var field = typeof(LayoutOptions).GetField(value.Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static);
        return field != null ? (LayoutOptions)field.GetValue(null) : throw new FormatException($"\"{value}\" is not a LayoutOptions");
    }
}

public enum GridUnitType
{
    Absolute,
    Star,
    Auto
}

public struct GridLength : IEquatable<GridLength>
{
    public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
    public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

    public GridLength(double value)
        : this(value, GridUnitType.Absolute)
    {
    }

    /// <summary>
    /// There is no range check here. Xamarin.Forms throws ArgumentException for a negative or NaN
    /// value, while this stub stores it as given.
    /// </summary>
    public GridLength(double value, GridUnitType type)
    {
        Value = value;
        GridUnitType = type;
    }

    public double Value { get; }

    public GridUnitType GridUnitType { get; }

    public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;

    public bool IsAuto => GridUnitType == GridUnitType.Auto;

    public bool IsStar => GridUnitType == GridUnitType.Star;

    public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

    public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

    public override bool Equals(object obj) => obj is GridLength other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);

    /// <summary>
    /// Gives XAML-like text such as "Auto", "2*" or "40". The Xamarin.Forms GridLength.ToString
    /// instead joins the value and the unit type with a dot, as in 2.Star.
    /// </summary>
    public override string ToString() => IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);

    internal static GridLength Parse(string value)
    {
        if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
        {
            return Auto;
        }
        if (value.EndsWith("*", StringComparison.Ordinal))
        {
            var factor = value.Substring(0, value.Length - 1).Trim();
            return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
        }
        return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
    }
}

public class Keyboard
{
    private readonly string _name;

    private Keyboard(string name)
    {
        _name = name;
    }

    public static Keyboard Default { get; } = new Keyboard(nameof(Default));

    public static Keyboard Plain { get; } = new Keyboard(nameof(Plain));

    public static Keyboard Chat { get; } = new Keyboard(nameof(Chat));

    public static Keyboard Email { get; } = new Keyboard(nameof(Email));

    public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));

    public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));

    public static Keyboard Text { get; } = new Keyboard(nameof(Text));

    public static Keyboard Url { get; } = new Keyboard(nameof(Url));

    public override string ToString() => _name;
}

public class Easing
{
    public static readonly Easing Linear = new Easing(x => x);
    public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5));
    public static readonly Easing SinIn = new Easing(x => 1.0 - Math.Cos(x * Math.PI * 0.5));
    public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0 + 0.5);
    public static readonly Easing CubicIn = new Easing(x => x * x * x);
    public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0, 3.0) + 1.0);
    public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2.0, 3.0) / 2.0 : (Math.Pow((x - 1) * 2.0, 3.0) + 2.0) / 2.0);

    private readonly Func<double, double> _easingFunc;

    public Easing(Func<double, double> easingFunc)
    {
        _easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc));
    }

    public double Ease(double v) => _easingFunc(v);

    public static implicit operator Easing(Func<double, double> func) => new Easing(func);
}

public enum NamedSize
{
    Default,
    Micro,
    Small,
    Medium,
    Large,
    Body,
    Header,
    Title,
    Subtitle,
    Caption
}

[Flags]
public enum FontAttributes
{
    None = 0,
    Bold = 1,
    Italic = 2
}

public enum LineBreakMode
{
    NoWrap,
    WordWrap,
    CharacterWrap,
    HeadTruncation,
    TailTruncation,
    MiddleTruncation
}

public enum TextAlignment
{
    Start,
    Center,
    End
}

public enum Aspect
{
    AspectFit,
    AspectFill,
    Fill
}

public enum ToolbarItemOrder
{
    Default,
    Primary,
    Secondary
}

public enum FlyoutLayoutBehavior
{
    Default,
    SplitOnLandscape,
    Split,
    Popover,
    SplitOnPortrait
}
