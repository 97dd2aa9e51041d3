// Stand-in of Microcharts: only the members Alrerel calls.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// Unlike Microcharts, this chart only holds its settings and draws nothing.
    /// </summary>
    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = Array.Empty<ChartEntry>();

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
