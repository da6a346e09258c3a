/*
 * Stroke handlers set position and opacity on the shared fx.Stroke effect and redraw the canvas.
 * The position arrives as a plain string rather than as event arguments.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : Common.EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        private async Task OnStrokePositionChanged(string val)
        {
            fx.Stroke.Position = val;
            await RenderCanvas(false);
        }

        private async Task OnStrokeOpacityChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                // The percentage is stored as a fraction, so 40 becomes 0.4, and text that does
                // not parse changes nothing.
                fx.Stroke.Opacity = val / 100.0;
                await RenderCanvas(false);
            }
        }
    }
}
