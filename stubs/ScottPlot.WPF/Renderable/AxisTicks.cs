// Stands in for ScottPlot 4: the tick settings of one axis and the ticks they give.
using ScottPlot.Ticks;

namespace ScottPlot.Renderable;

public class AxisTicks
{
    public Drawing.Font TickLabelFont = new();

    internal bool Visible = true;
    internal bool DateTimeFormat;
    internal float Rotation;
    internal Func<double, string> Formatter;
    internal double[] ManualPositions;
    internal string[] ManualLabels;

    /// <summary>
    /// Manual ticks when set, otherwise major ticks at a 1-2-5 step giving about one tick every 60
    /// pixels, with four minor ticks between two majors; only ticks inside the axis limits and
    /// inside [min, max]. Majors come first.
    /// </summary>
    internal Tick[] GetTicks(AxisDimensions dims, double min, double max)
    {
        double low = Math.Max(min, dims.Min), high = Math.Min(max, dims.Max);
        if (ManualPositions != null)
            return ManualPositions.Select((p, i) => new Tick(p, ManualLabels?.ElementAtOrDefault(i), true))
                .Where(t => dims.IsNan || (low <= t.Position && t.Position <= high)).ToArray();
        if (dims.IsNan || !(high > low) || !double.IsFinite(high - low))
            return [];

        double raw = dims.Span / Math.Max(2, dims.DataSizePx / 60);
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double norm = raw / magnitude;
        double step = (norm < 1.5 ? 1 : norm < 3 ? 2 : norm < 7 ? 5 : 10) * magnitude;

        var majors = new List<Tick>();
        var minors = new List<Tick>();
        double first = Math.Floor(low / step) * step;
        for (int n = 0; n < 1000 && first + n * step <= high; n++)
        {
            double p = first + n * step;
            if (p >= low)
                majors.Add(new Tick(p, Format(p), true));
            for (int k = 1; k < 5; k++)
            {
                double m = p + k * step / 5;
                if (low <= m && m <= high)
                    minors.Add(new Tick(m, null, false));
            }
        }
        return [.. majors, .. minors];
    }

    string Format(double position)
    {
        if (Formatter != null)
            return Formatter(position);
        if (DateTimeFormat && position >= -657435 && position < 2958466)
            return DateTime.FromOADate(position).ToString();
        return position.ToString("G5");
    }
}
