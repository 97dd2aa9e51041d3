/*
 * A BoxView whose bindable CornerRadius is a single double, hiding BoxView's own property. Stroke
 * and StrokeThickness are plain properties, so they must be set directly rather than bound.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class RoundedBoxView : BoxView
    {
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedBoxView), 0d);

        public new double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color Stroke { get; set; } = Color.Transparent;

        public double StrokeThickness { get; set; }
    }
}
