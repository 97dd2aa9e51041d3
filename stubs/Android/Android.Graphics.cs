// Stand-in of Mono.Android (Android.Graphics, Android.Graphics.Drawables): only the members the Alrerel renderers call.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public static readonly Color Transparent = new Color(0);
        public static readonly Color Black = new Color(unchecked((int)0xFF000000));
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));

        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            _argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public bool Equals(Color other) => _argb == other._argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => _argb;

        public override string ToString() => $"#{(uint)_argb:X8}";

        public static implicit operator int(Color color) => color._argb;

        public static bool operator ==(Color a, Color b) => a.Equals(b);

        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void Inset(int dx, int dy)
        {
            Set(Left + dx, Top + dy, Right - dx, Bottom - dy);
        }

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }

    public class Paint : Java.Lang.Object
    {
        private Style _style = Style.Fill;

        public Color Color { get; set; } = Color.Black;

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public void SetStyle(Style style)
        {
            _style = style;
        }

        public Style GetStyle() => _style;

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style("FILL");
            public static readonly Style Stroke = new Style("STROKE");
            public static readonly Style FillAndStroke = new Style("FILL_AND_STROKE");

            private readonly string _name;

            private Style(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }

    // Records what is drawn on it, so that a drawing can be read back.
    public class Canvas : Java.Lang.Object
    {
        private readonly List<RoundRect> _roundRects = new List<RoundRect>();

        // Stand-in: the rounded rectangles drawn so far, in order.
        public IReadOnlyList<RoundRect> RoundRects => _roundRects;

        /// <summary>
        /// Only records the call, with the paint's colour, stroke width and style as they are at
        /// that moment. Nothing is drawn and anti-aliasing is not kept, unlike Android's Canvas,
        /// which renders into its bitmap.
        /// </summary>
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
            _roundRects.Add(new RoundRect(rect, rx, ry, paint.Color, paint.StrokeWidth, paint.GetStyle()));
        }

        public sealed record RoundRect(RectF Rect, float Rx, float Ry, Color Color, float StrokeWidth, Paint.Style Style);
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcIn = new Mode("SRC_IN");
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");
            public static readonly Mode Multiply = new Mode("MULTIPLY");

            private readonly string _name;

            private Mode(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        private bool _visible = true;

        public bool IsVisible => _visible;

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public ColorFilter ColorFilter { get; private set; }

        // Stand-in: the last tint set (null when none).
        public Color? Tint { get; private set; }

        // Stand-in: the resource id the drawable was loaded from (0 when made in code).
        public int ResourceId { get; internal set; }

        public bool SetVisible(bool visible, bool restart)
        {
            var changed = _visible != visible;
            _visible = visible;
            return changed;
        }

        public void SetTint(int tintColor)
        {
            Tint = new Color(tintColor);
        }

        /// <summary>
        /// Only stores the filter for later reading. On Android the method is abstract and each
        /// drawable applies the filter when it draws.
        /// </summary>
        public void SetColorFilter(ColorFilter colorFilter)
        {
            ColorFilter = colorFilter;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    // A shape: fill colour, stroke and corner radius (what an XML <shape> drawable loads as).
    public class GradientDrawable : Drawable
    {
        private int _width = -1;
        private int _height = -1;

        public Color Color { get; private set; } = Color.Transparent;

        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; } = Color.Transparent;

        public float CornerRadius { get; private set; }

        public override int IntrinsicWidth => _width;

        public override int IntrinsicHeight => _height;

        public void SetColor(Color color)
        {
            Color = color;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }
    }
}
