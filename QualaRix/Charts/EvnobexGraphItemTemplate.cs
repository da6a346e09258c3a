using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts;

/// <summary>
/// Reusable per-item template. Place this as a child of a chart; it registers
/// itself with the cascading host chart, which renders <see cref="ChildContent"/>
/// with a <see cref="EvnobexChartElementEvent"/> context for each item.
/// </summary>
public class EvnobexGraphItemTemplate : ComponentBase
{
    [Parameter]
    public RenderFragment<EvnobexChartElementEvent> ChildContent { get; set; }

    [CascadingParameter]
    public EvnobexChartBase HostChart { get; set; }

    /// <summary>
    /// Registration happens once, on initialization; with no cascading host chart the template is
    /// never registered.
    /// </summary>
    protected override void OnInitialized()
    {
        HostChart?.RegisterItemTemplate(this);
    }

    // Empty render — the host chart renders the template.
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
