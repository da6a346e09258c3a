using Evnobex.Components.Tools.ImageEditor;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexImageEditor : Common.EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Unlike the effect handlers, a value that does not parse is still written, falling back
        /// to 255 for white points and 0 for others, and the change goes through RunWithUndo.
        /// </summary>
        private void OnLevelsInputWhiteChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjLevelsInputWhite = double.TryParse(e.Value?.ToString(), out var val) ? val : 255); }
        private void OnLevelsOutputBlackChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjLevelsOutputBlack = double.TryParse(e.Value?.ToString(), out var val) ? val : 0); }
        private void OnLevelsOutputWhiteChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjLevelsOutputWhite = double.TryParse(e.Value?.ToString(), out var val) ? val : 255); }
        /// <summary>
        /// The blur values parse with the invariant culture, so "1.5" reads as one and a half
        /// whatever the current culture; the levels and angle handlers use the current culture.
        /// </summary>
        private void OnGaussianBlurChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjGaussianBlur = double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val) ? val : 0); }
        private void OnMotionBlurDistanceChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjMotionBlurDistance = double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val) ? val : 0); }
        private void OnMotionBlurAngleChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e) { RunWithUndo(l => l.AdjMotionBlurAngle = double.TryParse(e.Value?.ToString(), out var val) ? val : 0); }

        private async Task OnStrokeColorChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // A null value keeps the current stroke colour.
            fx.Stroke.Color = e.Value?.ToString() ?? fx.Stroke.Color;
            await RenderCanvas(false);
        }

        private async Task OnStrokeSizeChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            // Input that does not parse leaves the size unchanged and skips the redraw.
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                fx.Stroke.Size = val;
                await RenderCanvas(false);
            }
        }

        /// <summary>
        /// The position arrives as a plain string and is stored without checking it.
        /// </summary>
        private async Task OnStrokePositionChanged(string val)
        {
            fx.Stroke.Position = val;
            await RenderCanvas(false);
        }

        private async Task OnStrokeOpacityChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {
            if (double.TryParse(e.Value?.ToString(), out var val))
            {
                // The percentage is stored as a fraction, so 40 becomes 0.4.
                fx.Stroke.Opacity = val / 100.0;
                await RenderCanvas(false);
            }
        }
    }
}
