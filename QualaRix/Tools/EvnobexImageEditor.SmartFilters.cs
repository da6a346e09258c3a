/*
 * Event handlers for stroke, bevel and smart-filter controls in the image editor. Each handler
 * writes one value from the control's ChangeEventArgs into the effect settings in fx or into a
 * SmartFilter, then awaits fck.RenderCanvas() so the canvas shows the change. Numeric handlers
 * parse with the invariant culture. When parsing fails, the old value stays and no re-render
 * happens.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Forms;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        #region Layer operations

        private async Task OnEffectStrokeColorChanged(ChangeEventArgs e)
        {
            // A null event value keeps the current stroke color rather than clearing it.
            fx.Stroke.Color = e.Value?.ToString() ?? fx.Stroke.Color;
            await fck.RenderCanvas();
        }
        private async Task OnEffectStrokeWidthChanged(ChangeEventArgs e)
        {
            // The invariant culture makes "2.5" parse to 2.5 whatever the user's locale is. Text
            // such as "abc" fails to parse, so nothing changes.
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                fx.Stroke.Width = val;
                await fck.RenderCanvas();
            }
        }

        #endregion
        #region Effect Handlers
        private async Task OnBevelEnabledChanged(ChangeEventArgs e)
        {
            // Creates the bevel settings on first use, so enabling works even when no bevel exists
            // yet.
            fx.Bevel ??= new BevelEffect();
            // A null value counts as false. Any other value is unboxed to bool, so it must be a
            // boxed bool.
            fx.Bevel.Enabled = (bool)(e.Value ?? false);
            await fck.RenderCanvas();
        }

        private async Task OnBevelDepthChanged(ChangeEventArgs e)
        {
            // Writes to fx.Bevel without creating it, unlike the enabled handler.
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                fx.Bevel.Depth = val;
                await fck.RenderCanvas();
            }
        }

        private async Task OnBevelAngleChanged(ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                fx.Bevel.Angle = val;
                await fck.RenderCanvas();
            }
        }

        private async Task OnBevelSoftnessChanged(ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                fx.Bevel.Softness = val;
                await fck.RenderCanvas();
            }
        }

        #endregion

        #region Smart Filters

        private async Task ToggleFilter(SmartFilter filter, ChangeEventArgs e)
        {
            // Disabling only flags the filter, so its parameters are kept for re-enabling.
            filter.Enabled = (bool)(e.Value ?? false);
            await fck.RenderCanvas();
        }

        private async Task RemoveFilter(EditorLayer sfLayer, int sfIdx)
        {
            // sfIdx is the filter's position in this layer's SmartFilters list. Removing it shifts
            // later filters down by one.
            sfLayer.SmartFilters.RemoveAt(sfIdx);
            await fck.RenderCanvas();
        }

        private async Task OnBlurRadiusChanged(SmartFilter filter, ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                // Each filter handler stores its value under one fixed key in the filter's
                // Parameters.
                filter.Parameters["radius"] = val;
                await fck.RenderCanvas();
            }
        }

        private async Task OnSharpenAmountChanged(SmartFilter filter, ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                filter.Parameters["amount"] = val;
                await fck.RenderCanvas();
            }
        }

        private async Task OnGlowIntensityChanged(SmartFilter filter, ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                filter.Parameters["intensity"] = val;
                await fck.RenderCanvas();
            }
        }

        private async Task OnVignetteStrengthChanged(SmartFilter filter, ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out double val))
            {
                filter.Parameters["strength"] = val;
                await fck.RenderCanvas();
            }
        }

        #endregion

    }
}
