using System.Globalization;

namespace Evnobex.Components.Charts;

/// <summary>
/// Numeric linear scale: a data domain with "nice" 1-2-5 ticks inside it. The script maps the
/// domain onto pixels itself, so only the domain, the ticks and their labels are kept.
/// </summary>
public sealed class EvnobexChartLinearScale
{
    /// <summary>Lower bound of the data domain.</summary>
    public double DomainMin { get; }
    /// <summary>Upper bound of the data domain.</summary>
    public double DomainMax { get; }
    /// <summary>Tick values at a 1, 2 or 5 × 10ⁿ step, all inside the domain.</summary>
    public IReadOnlyList<double> Ticks { get; }

    private readonly string _tickFormat;

    /// <param name="domainMin">Lower data bound (swapped with <paramref name="domainMax"/> when larger).</param>
    /// <param name="domainMax">Upper data bound.</param>
    /// <param name="rangeMin">Lower end of the output range (the script sizes the range in pixels).</param>
    /// <param name="rangeMax">Upper end of the output range.</param>
    /// <param name="targetTickCount">About how many ticks to make; below 2 counts as 2.</param>
    /// <param name="tickFormat">.NET numeric format for <see cref="FormatTick"/>, e.g. "G" or "N0".</param>
    public EvnobexChartLinearScale(
        double domainMin,
        double domainMax,
        double rangeMin,
        double rangeMax,
        int targetTickCount = 6,
        string tickFormat = "G")
    {
        if (domainMin > domainMax) (domainMin, domainMax) = (domainMax, domainMin);
        DomainMin = domainMin;
        DomainMax = domainMax;
        _tickFormat = tickFormat;
        Ticks = ComputeTicks(domainMin, domainMax, Math.Max(2, targetTickCount));
    }

    /// <summary>Formats a tick value with the scale's format in invariant culture.</summary>
    public string FormatTick(double value) => value.ToString(_tickFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// The step is the span over the target count rounded up to 1, 2, 5 or 10 times a power of ten,
    /// so 0..55 with 6 targets steps by 10 (0, 10 … 50). A zero-width domain has its one value as tick.
    /// </summary>
    private static List<double> ComputeTicks(double min, double max, int targetTicks)
    {
        var span = max - min;
        if (!(span > 0) || double.IsInfinity(span)) return new List<double> { min };

        var raw = span / targetTicks;
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var normalized = raw / magnitude;
        var step = (normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10) * magnitude;
        // Rounding to the step's decimals keeps 3 × 0.1 from printing as 0.30000000000000004.
        var decimals = Math.Clamp(-(int)Math.Floor(Math.Log10(step)), 0, 15);

        var ticks = new List<double>();
        var epsilon = step * 1e-9;
        for (var i = Math.Ceiling((min - epsilon) / step); i * step <= max + epsilon; i++)
            ticks.Add(Math.Round(i * step, decimals) + 0.0); // + 0.0 turns -0 into 0, so no "-0" label
        return ticks;
    }
}
