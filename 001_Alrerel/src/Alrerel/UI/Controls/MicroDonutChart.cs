/*
 * Stands in for a Microcharts chart with text. A Label lists each entry above the chart's minimum
 * as its colour in hex, its value and its share of the total. Setting Chart or ChartEntries, or a
 * change in an observable entries collection, reruns InvalidateSurface, which also copies the
 * entries into Chart.Entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microcharts;
using SkiaSharp;
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class MicroDonutChart : ContentView
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(MicroDonutChart), null, propertyChanged: (b, o, n) => ((MicroDonutChart)b).InvalidateSurface());
        /// <summary>
        /// Changing the entries moves the collection-changed subscription to the new collection and
        /// redraws.
        /// </summary>
        public static readonly BindableProperty ChartEntriesProperty = BindableProperty.Create(nameof(ChartEntries), typeof(IEnumerable<ChartEntry>), typeof(MicroDonutChart), null, propertyChanged: OnChartEntriesChanged);

        private readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public MicroDonutChart()
        {
            Content = _label;
        }

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        public IEnumerable<ChartEntry> ChartEntries
        {
            get => (IEnumerable<ChartEntry>)GetValue(ChartEntriesProperty);
            set => SetValue(ChartEntriesProperty, value);
        }

        public void InvalidateSurface()
        {
            // If either Chart or ChartEntries is missing, the label is emptied.
            if (Chart == null || ChartEntries == null)
            {
                _label.Text = string.Empty;
                return;
            }

            Chart.Entries = ChartEntries;
            // One segment per entry above the minimum, in the entry's colour.
            var segments = Chart.Entries.Where(x => x.Value > (Chart.MinValue ?? 0)).ToList();
            // With no segments the total is 0, but no division runs and the label becomes empty.
            var total = segments.Sum(x => x.Value.Value);
            // Example: values 30 and 10 give "#FF0000 30 (75%)  #0000FF 10 (25%)". Math.Round
            // rounds halves to even, so 62.5 shows as 62.
            _label.Text = string.Join("  ", segments.Select(x => $"{Hex(x.Color)} {x.Value:0} ({Math.Round(100 * x.Value.Value / total)}%)"));
        }

        /// <summary>
        /// Alpha is dropped: (255, 128, 0) gives "#FF8000".
        /// </summary>
        private static string Hex(SKColor color) => $"#{color.Red:X2}{color.Green:X2}{color.Blue:X2}";

        private static void OnChartEntriesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (MicroDonutChart)bindable;
            // Unsubscribing the old collection stops a replaced collection from redrawing this
            // view.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= chart.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += chart.OnCollectionChanged;
            chart.InvalidateSurface();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateSurface();
        }
    }
}
