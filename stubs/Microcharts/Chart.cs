// Stands in for Microcharts.Chart and RadialGaugeChart: the entries a chart draws against its maximum.
using System.Collections.Generic;

namespace Microcharts
{
    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; }

        public float MaxValue { get; set; }
    }

    public class RadialGaugeChart : Chart
    {
        public float LineSize { get; set; }
    }
}
