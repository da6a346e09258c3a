/*
 * Base for the chart tests. It registers a recording module for the chart script, renders a chart,
 * and pulls the render spec and its JSON payload from the initChart call, with helpers that
 * flatten JSON arrays.
 */
using System.Text.Json;
using Bunit;
using Evnobex.Components.Charts;
using Microsoft.AspNetCore.Components;

namespace QualaRix.Tests.Charts;

/// <summary>Renders a chart and reads the render spec it hands to evnobexChartCore.js.</summary>
public abstract class ChartTestBase : BunitContext
{
    protected const string ChartModule = "./_content/QualaRix/js/evnobexChartCore.js";
    protected readonly BunitJSInterop Module;

    protected ChartTestBase()
    {
        // Loose mode lets calls with no planned result return defaults instead of failing the
        // test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Module = JSInterop.SetupModule(ChartModule);
    }

    /// <summary>The spec of the chart's initChart call.</summary>
    protected EvnobexChartRenderSpec SpecOf<T>(Action<ComponentParameterCollectionBuilder<T>> parameters) where T : EvnobexChartBase
    {
        Render(parameters);
        // Single() fails the test unless the chart called initChart exactly once. Argument 1 is
        // the spec.
        return (EvnobexChartRenderSpec)Module.Invocations["initChart"].Single().Arguments[1]!;
    }

    protected static JsonElement P(EvnobexChartRenderSpec spec, string key) => spec.Payload!.Value.GetProperty(key);

    protected static double[] Doubles(JsonElement array) => array.EnumerateArray().Select(e => e.GetDouble()).ToArray();

    protected static string[] Strings(JsonElement array) => array.EnumerateArray().Select(e => e.GetString()!).ToArray();

    protected static double[] Rounded(IEnumerable<double> values, int digits = 2) => values.Select(v => Math.Round(v, digits)).ToArray();
}
