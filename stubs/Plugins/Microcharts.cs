// Stand-in of Microcharts: only the members Alrerel calls.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public abstract class Chart
    {
        private IEnumerable<ChartEntry> _entries = Array.Empty<ChartEntry>();

        public IEnumerable<ChartEntry> Entries
        {
            get => _entries;
            set => _entries = value ?? Array.Empty<ChartEntry>();
        }

        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public float? MinValue { get; set; }
    }

    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; } = 0.5f;
    }

    public class ChartEntry
    {
        public ChartEntry(float? value)
        {
            Value = value;
        }

        public float? Value { get; }

        public SKColor Color { get; set; }
    }
}
