/*
 * Shows a debug feedback window that lists key/value entries from a cascaded stack. It also adds a
 * font stylesheet link to the page head on every render, whether or not the window is enabled. The
 * cascaded stack is assigned through a setter that calls EvaluateMaxItems, which trims the stack
 * to MaxItems and then requests a render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Evnobex.Entities;

namespace Evnobex.Components.Common;

public class EvnobexFeedbackComponent : ComponentBase, IDisposable
{
    [Parameter]
    public bool Enabled {get;set;} = false;

    /// <summary>
    /// Every assignment from the cascade runs EvaluateMaxItems, which drops the oldest entries when
    /// Count exceeds MaxItems. With the default 15, a stack of 16 drops to 15.
    /// </summary>
    [CascadingParameter(Name = "FeedbackData")]
    public EvnobexStack<EvnobexDebugInfo> FeedbackData 
    {
        get=>_feedbackData;
        set
        {
            _feedbackData = value;
            EvaluateMaxItems();
        }
    }
    private EvnobexStack<EvnobexDebugInfo> _feedbackData {get;set;} = new EvnobexStack<EvnobexDebugInfo>();
    /// <summary>
    /// A MaxItems of zero or less empties the stack on the next over-limit check, because Take then
    /// yields nothing.
    /// </summary>
    [Parameter]
    public int MaxItems {get;set;} = 15;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // HeadContent moves this link into the document head, and it renders even when Enabled is
        // false.
        builder.OpenComponent<HeadContent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(headBuilder =>
        {
            headBuilder.AddMarkupContent(2, "<link href=\"https://fonts.googleapis.com/css2?family=Space+Mono:ital,wght@0,400;0,700;1,400;1,700&display=swap\" rel=\"stylesheet\" b-rbkk3bwgcp>");
        }));
        builder.CloseComponent();

        // Only the window is gated by Enabled, so the stack is still trimmed while disabled.
        if (Enabled)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mx-auto evnobex-feedback-window");
            // Every element carries the scoped-CSS attribute so the component's isolated styles
            // match it.
            builder.AddAttribute(5, "b-rbkk3bwgcp");
            builder.AddMarkupContent(6, "<div class=\"d-flex mb-2\" b-rbkk3bwgcp><div class=\"me-3\" b-rbkk3bwgcp><b b-rbkk3bwgcp>Feedback window</b></div></div>\n        ");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class");
            builder.AddAttribute(9, "b-rbkk3bwgcp");
            // Rows follow the stack's enumeration order, one per entry, showing the key, a colon,
            // then the value.
            foreach (var info in FeedbackData)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex evnobex-grid-line");
                builder.AddAttribute(12, "b-rbkk3bwgcp");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "me-3");
                builder.AddAttribute(15, "b-rbkk3bwgcp");
                builder.AddContent(16, info.Key);
                builder.AddMarkupContent(17, ":\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(18, "\n                    ");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "b-rbkk3bwgcp");
                builder.AddContent(21, info.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Only forwards to the synchronous base hook.
        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync (bool firstRender)
    {
        base.OnAfterRender(firstRender);
    }

    private async Task EvaluateMaxItems()
    {
        // Does no work and triggers no extra render while Count is at or under MaxItems.
        if (_feedbackData.Count > MaxItems)
        {
            // The trim and re-render run through InvokeAsync because the setter fires while
            // parameters are being set.
            await InvokeAsync(()=>{
                // Enumeration is newest first, so the newest MaxItems are kept and pushed back oldest first.
                var kept = _feedbackData.Take(MaxItems).Reverse().ToList();
                // The kept list is materialized before Clear, so clearing does not empty it.
                _feedbackData.Clear();
                kept.ForEach(_feedbackData.Push);
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Empty, since the component holds no subscriptions or handles to release.
    /// </summary>
    void IDisposable.Dispose()
    {
    }
}
