/*
 * Draws a RoundedBoxView as a filled rounded rectangle and then a stroke of the same shape on top.
 * Both use the view's drawing rectangle, inset by the stroke thickness on each side. The corner
 * radius is scaled from dp by the screen density, while the stroke width is used as given.
 */
using Android.Content;
using Android.Graphics;
using Alrerel.UI.Controls;
using AViews = global::Android.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Alrerel.Droid.Renderers
{
    public class RoundedBoxViewRenderer : BoxRenderer
    {
        public RoundedBoxViewRenderer(Context context) : base(context)
        {
            // Without this, Android may skip Draw for this view and nothing would be painted.
            SetWillNotDraw(false);
        }

        public override void Draw(Canvas canvas)
        {
            var shape = (RoundedBoxView)Element;

            Rect rect = new Rect();
            GetDrawingRect(rect);

            // Insetting by the stroke thickness keeps the stroke inside the view's bounds.
            rect.Inset((int)shape.StrokeThickness, (int)shape.StrokeThickness);

            var paint = new Paint
            {
                Color = shape.Color.ToAndroid(),
                AntiAlias = true
            };

            // For example, CornerRadius 8 at density 3 gives 24 pixels for both radii.
            int scaledSize = MultiplyPixelsByDp((float)shape.CornerRadius);
            canvas.DrawRoundRect(new RectF(rect), scaledSize, scaledSize, paint);

            paint.Color = shape.Stroke.ToAndroid();
            paint.StrokeWidth = (float)shape.StrokeThickness;
            paint.SetStyle(Paint.Style.Stroke);
            canvas.DrawRoundRect(new RectF(rect), scaledSize, scaledSize, paint);
        }

        int MultiplyPixelsByDp(float px)
        {
            return (int)(px * Resources.DisplayMetrics.Density);
        }
    }
}
