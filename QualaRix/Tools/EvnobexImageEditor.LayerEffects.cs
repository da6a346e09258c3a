/*
 * Drop shadow, outer glow and stroke handlers copy each input value into the matching effect
 * object on the shared fx state, then redraw with RenderCanvas(false). The toggle handlers create
 * their effect on first use, and the color and numeric handlers write straight into fx.DropShadow
 * or fx.OuterGlow.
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
        private async Task OnDropShadowChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // The effect is created on the first toggle, so the later color and size handlers find
            // it in place. An existing effect is kept, so its earlier settings return when it is
            // re-enabled.
            if (fx.DropShadow == null) fx.DropShadow = new DropShadowEffect();
            // A null event value counts as unchecked and turns the effect off.
            fx.DropShadow.Enabled = (bool)(e.Value ?? false);
            await RenderCanvas(false);
        }

        private async Task OnDropShadowColorChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // A null value keeps the previous color instead of clearing it, and the canvas is
            // still redrawn.
            fx.DropShadow.Color = e.Value?.ToString() ?? fx.DropShadow.Color;
            await RenderCanvas(false);
        }

        private async Task OnDropShadowOffsetXChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // Text that does not parse as a number is ignored, so the offset stays as it was and
            // no redraw runs.
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                fx.DropShadow.OffsetX = val;
                await RenderCanvas(false);
            }
        }

        private async Task OnDropShadowOffsetYChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                fx.DropShadow.OffsetY = val;
                await RenderCanvas(false);
            }
        }

        private async Task OnDropShadowBlurChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                fx.DropShadow.Blur = val;
                await RenderCanvas(false);
            }
        }

        private async Task OnOuterGlowChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (fx.OuterGlow == null) fx.OuterGlow = new OuterGlowEffect();
            fx.OuterGlow.Enabled = (bool)(e.Value ?? false);
            await RenderCanvas(false);
        }

        private async Task OnOuterGlowColorChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            fx.OuterGlow.Color = e.Value?.ToString() ?? fx.OuterGlow.Color;
            await RenderCanvas(false);
        }

        private async Task OnOuterGlowSizeChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                fx.OuterGlow.Size = val;
                await RenderCanvas(false);
            }
        }

        private async Task OnOuterGlowOpacityChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                // The control sends a percentage, which is stored as a fraction, so 75 becomes
                // 0.75.
                fx.OuterGlow.Opacity = val / 100.0;
                await RenderCanvas(false);
            }
        }

        private async Task OnStrokeEffectChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // Turning the stroke off keeps its object and settings for the next time it is
            // enabled.
            if (fx.Stroke == null) fx.Stroke = new StrokeEffect();
            fx.Stroke.Enabled = (bool)(e.Value ?? false);
            await RenderCanvas(false);
        }
    }
}
