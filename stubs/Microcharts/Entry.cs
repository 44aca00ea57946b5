// Stands in for Microcharts.Entry: one value of a chart, with its colour.
using SkiaSharp;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public SKColor Color { get; set; }
    }
}
