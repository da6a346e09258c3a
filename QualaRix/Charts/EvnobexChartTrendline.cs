/*
 * Fits an ordinary least-squares line through `Data` and packages the points, the fit statistics
 * and the display options into a render spec. `BuildRenderSpec` pads the data range to build its
 * own axes and then calls `FitLinear`, which returns the slope, intercept, R², residual standard
 * error and the x-centring terms. `BuildOverlaySpec` reuses the same spec but swaps in a host
 * spec's scales. `BuildAccessibleRows` lists the raw points as a table.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using System.Text.Json;

namespace Evnobex.Components.Charts;

/// <summary>
/// A scatter plot with a fitted regression line, optional R² display,
/// and optional confidence band. The chart computes a linear
/// regression server-side.
/// </summary>
public class EvnobexChartTrendline : EvnobexChartBase, IEvnobexChartOverlay
{
    [Parameter]
    public IReadOnlyList<EvnobexChartTrendlinePoint> Data { get; set; } = Array.Empty<EvnobexChartTrendlinePoint>();

    [Parameter]
    public string SeriesName { get; set; } = "Series 1";

    [Parameter]
    public EvnobexChartTrendlineModel Model { get; set; }

    [Parameter]
    public bool ShowPoints { get; set; } = true;

    [Parameter]
    public bool ShowConfidenceBand { get; set; } = true;

    [Parameter]
    public bool ShowEquation { get; set; } = true;

    [Parameter]
    public double MarkerSize { get; set; } = 6.0;

    [Parameter]
    public double LineThickness { get; set; } = 2.5;

    public EvnobexChartBase Host => null;

    /// <summary>
    /// The spec's own padded scales are discarded, so the points and line are placed on the host's
    /// axes.
    /// </summary>
    public EvnobexChartRenderSpec BuildOverlaySpec(EvnobexChartRenderSpec hostSpec)
    {
        var spec = BuildRenderSpec();
        spec.XScale = hostSpec.XScale;
        spec.YScale = hostSpec.YScale;
        return spec;
    }

    protected override string ChartType => "trendline";

    protected override EvnobexChartRenderSpec BuildRenderSpec()
    {
        var spec = new EvnobexChartRenderSpec();

        // With fewer than two points no line can be fitted. The spec gets unit 0..1 scales and
        // empty value arrays, and `Elements` is never assigned.
        if (Data.Count < 2)
        {
            spec.XScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5, "G"));
            spec.YScale = EvnobexChartLinearScaleSpec.From(new EvnobexChartLinearScale(0, 1, 0, 1, 5, "G"));
            spec.Payload = JsonSerializer.SerializeToElement(new
            {
                xValues = Array.Empty<double>(), yValues = Array.Empty<double>(),
            });
            return spec;
        }

        var xs = Data.Select(p => p.X).ToArray();
        var ys = Data.Select(p => p.Y).ToArray();

        var xMin = xs.Min(); var xMax = xs.Max();
        var yMin = ys.Min(); var yMax = ys.Max();

        // X is padded by 8% of its span and Y by 12%. For example, x from 10 to 60 gives a pad of
        // 4 and a domain of 6..64. The 1e-6 floor keeps the domain from collapsing to zero width
        // when every X (or every Y) is equal.
        var xPad = Math.Max(1e-6, (xMax - xMin) * 0.08);
        var yPad = Math.Max(1e-6, (yMax - yMin) * 0.12);

        var xs2 = new EvnobexChartLinearScale(xMin - xPad, xMax + xPad, 0, 1, 6, "G");
        var ys2 = new EvnobexChartLinearScale(yMin - yPad, yMax + yPad, 0, 1, 6, "G");

        spec.XScale = EvnobexChartLinearScaleSpec.From(xs2);
        spec.YScale = EvnobexChartLinearScaleSpec.From(ys2);

        var fit = FitLinear(xs, ys);

        var elements = new List<EvnobexChartElementMeta>(Data.Count);
        for (var i = 0; i < Data.Count; i++)
        {
            var p = Data[i];
            elements.Add(new EvnobexChartElementMeta
            {
                Id = i,
                SeriesName = SeriesName,
                Label = string.IsNullOrEmpty(p.Label) ? $"({p.X:G}, {p.Y:G})" : p.Label,
                Value = p.Y,
                DataItem = p.DataItem,
            });
        }
        spec.Elements = elements;

        var payload = new
        {
            xValues = xs,
            yValues = ys,
            pointLabels = Data.Select(p => p.Label ?? string.Empty).ToArray(),

            model = Model.ToString(),
            slope = fit.Slope,
            intercept = fit.Intercept,
            rSquared = fit.RSquared,
            stdErr = fit.StandardError,
            xMean = fit.XMean,
            sumSqDevX = fit.SumSqDevX,
            n = Data.Count,

            xDomainMin = xs2.DomainMin,
            xDomainMax = xs2.DomainMax,

            showPoints = ShowPoints,
            showConfBand = ShowConfidenceBand,
            showEquation = ShowEquation,
            markerSize = MarkerSize,
            lineThickness = LineThickness,
            equationText = $"y = {fit.Slope:G4}x + {fit.Intercept:G4}",
            rSquaredText = fit.RSquared.ToString("F3", CultureInfo.InvariantCulture),
        };
        spec.Payload = JsonSerializer.SerializeToElement(payload);

        return spec;
    }

    private record LinearFit(double Slope, double Intercept, double RSquared, double StandardError,
                             double XMean, double SumSqDevX);

    /// <summary>
    /// Centres both series on their means before summing. Example: xs {1,2,3} and ys {2,4,7} give
    /// `sumSqDevX` 2 and `sumProd` 5, so the slope is 2.5 and the intercept 4.333 − 5 = −0.667.
    /// That gives `sumSqResidual` 0.1667 against `sumSqDevY` 12.667, so R² ≈ 0.987 and `stdErr` =
    /// √(0.1667/1) ≈ 0.408. Callers must pass equal-length arrays with at least one element.
    /// </summary>
    private static LinearFit FitLinear(double[] xs, double[] ys)
    {
        var n = xs.Length;
        double sumX = 0, sumY = 0;
        for (var i = 0; i < n; i++) { sumX += xs[i]; sumY += ys[i]; }
        var xMean = sumX / n;
        var yMean = sumY / n;

        double sumSqDevX = 0, sumSqDevY = 0;
        double sumProd = 0;
        for (var i = 0; i < n; i++)
        {
            var dxi = xs[i] - xMean;
            var dyi = ys[i] - yMean;
            sumSqDevX += dxi * dxi;
            sumSqDevY += dyi * dyi;
            sumProd += dxi * dyi;
        }

        // When all X values are (nearly) equal, the slope falls back to 0, so the line is flat at
        // the mean of Y.
        var slope = sumSqDevX > 1e-12 ? sumProd / sumSqDevX : 0.0;
        var intercept = yMean - slope * xMean;

        double sumSqResidual = 0;
        for (var i = 0; i < n; i++)
        {
            var pred = slope * xs[i] + intercept;
            var dr = ys[i] - pred;
            sumSqResidual += dr * dr;
        }

        // If every Y is the same, R² is reported as 0 rather than dividing by zero.
        var rSquared = sumSqDevY > 1e-12 ? 1.0 - sumSqResidual / sumSqDevY : 0.0;
        // Dividing by n − 2 uses the residual degrees of freedom. With exactly two points the line
        // passes through both, so 0 is returned.
        var stdErr = n > 2 ? Math.Sqrt(sumSqResidual / (n - 2)) : 0.0;

        return new LinearFit(slope, intercept, rSquared, stdErr, xMean, sumSqDevX);
    }

    /// <summary>
    /// Rows show the raw X and Y in invariant "G" format. An empty `Label` is shown as blank here,
    /// even though its element metadata gets a coordinate label.
    /// </summary>
    protected override void BuildAccessibleRows(RenderTreeBuilder builder, ref int seq)
    {
        builder.OpenElement(seq++, "thead");
        builder.OpenElement(seq++, "tr");
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Label"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "X"); builder.CloseElement();
        builder.OpenElement(seq++, "th"); builder.AddContent(seq++, "Y"); builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(seq++, "tbody");
        foreach (var p in Data)
        {
            builder.OpenElement(seq++, "tr");
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Label ?? string.Empty); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.X.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.OpenElement(seq++, "td"); builder.AddContent(seq++, p.Y.ToString("G", CultureInfo.InvariantCulture)); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>A single (x, y) observation for a trendline chart.</summary>
public record EvnobexChartTrendlinePoint(double X, double Y, string? Label = null, object? DataItem = null);
