/*
 * Renders the Body fragment it is given, with no wrapper element, and produces no output when Body
 * is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Evnobex.Components.Charts
{
    internal class EvnobexFragmentHost : ComponentBase
    {
        [Parameter]
        public RenderFragment? Body { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Body != null)
            {
                builder.AddContent(0, Body);
            }
        }
    }
}
