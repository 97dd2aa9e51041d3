/*
 * A Map that adds a bindable Center span, which has no default and so starts null, and a
 * MapLongPress event carrying a Position.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Alrerel.UI.Controls
{
    public class CustomMap : Map
    {
        public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(MapSpan), typeof(CustomMap));

        public CustomMap()
        {
        }

        public CustomMap(MapSpan region) : base(region)
        {
        }

        public event EventHandler<Position> MapLongPress;

        public MapSpan Center
        {
            get => (MapSpan)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public void RaiseMapLongPress(Position position)
        {
            // With no subscribers, the ?.Invoke makes raising the event a no-op.
            MapLongPress?.Invoke(this, position);
        }
    }
}
