using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Common;

/// <summary>
/// Wrap the application's content in this component: it cascades itself as the
/// <see cref="EvnobexRootComponentBase"/> and its <see cref="EvnobexCultureState"/> to all children.
/// </summary>
public class EvnobexRoot : EvnobexRootComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<EvnobexRootComponentBase>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(inner =>
        {
            inner.OpenComponent<CascadingValue<EvnobexCultureState>>(4);
            inner.AddComponentParameter(5, "Value", CultureState);
            inner.AddComponentParameter(6, "IsFixed", true);
            inner.AddComponentParameter(7, "ChildContent", ChildContent);
            inner.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
