using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.IO.Compression;
using System.Text.Json;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // Called on change of the accent colour.
    private async Task OnAccentColorInputChanged(ChangeEventArgs e)
    {
        // A null value keeps the current accent colour instead of clearing it.
        wc.AccentColor = e.Value?.ToString() ?? wc.AccentColor;
        await RenderCanvas();
    }

    // Called on change of the border width.
    private async Task OnBorderWidthChanged(ChangeEventArgs e)
    {
        // Input that does not parse as a number is ignored, leaving the width unchanged and
        // skipping the redraw.
        if (double.TryParse(e.Value?.ToString(), out var v))
        {
            wc.BorderWidth = v;
            await RenderCanvas();
        }
    }

    // Called on change of the border radius.
    private async Task OnBorderRadiusChanged(ChangeEventArgs e)
    {
        if (double.TryParse(e.Value?.ToString(), out var v))
        {
            wc.BorderRadius = v;
            await RenderCanvas();
        }
    }

    // Called on change of the border style dropdown.
    private async Task OnBorderStyleChanged(ChangeEventArgs e)
    {
        wc.BorderStyle = e.Value?.ToString() ?? _bsSolid;
        await RenderCanvas();
    }

    // Called on change of the font size.
    private async Task OnFontSizeChanged(ChangeEventArgs e)
    {
        if (double.TryParse(e.Value?.ToString(), out var v))
        {
            // Font size is floored at 8; a parsed value of 3 becomes 8.
            wc.FontSize = Math.Max(8, v);
            await RenderCanvas();
        }
    }

    // Called on change of the progress.
    private async Task OnProgressChanged(ChangeEventArgs e)
    {
        if (double.TryParse(e.Value?.ToString(), out var v))
        {
            wc.Progress = v;
            await RenderCanvas();
        }
    }

    // Called on change of the checkbox toggled state.
    private async Task OnToggleChanged(ChangeEventArgs e)
    {
        wc.IsChecked = (bool)(e.Value ?? false);
        await RenderCanvas();
    }


    // Restores text color to its value before a live color preview.
    private async Task RestoreColorBeforeEdit()
    {
        @text.Color = _colorBeforeEdit;
        // Cleared after restoring so the saved colour is applied only once.
        _colorBeforeEdit = null;
        await RenderCanvas();
    }

    private async Task OnAttachedPathIdChanged(ChangeEventArgs e)
    {
        var val = e.Value?.ToString();
        // An empty selection detaches the text from any path by storing null rather than an empty
        // id.
        @text.AttachedPathId = string.IsNullOrEmpty(val) ? null : val;
        await RenderCanvas();
    }

    private async Task OnPathTextOffsetChanged(ChangeEventArgs e)
    {
        // Parsed with the invariant culture, so the offset always uses '.' as the decimal
        // separator; the other numeric handlers parse with the current culture.
        if (double.TryParse(e.Value?.ToString(),
            System.Globalization.CultureInfo.InvariantCulture, out var v))
        {
            @text.PathTextOffset = v;
            await RenderCanvas();
        }
    }

    private async Task OnPathTextReverseChanged(ChangeEventArgs e)
    {
        @text.PathTextReverse = (bool)(e.Value ?? false);
        await RenderCanvas();
    }

    // Toggled the AutoFitText checkbox in the toolbar.
    // Switching auto-fit on snaps the mode straight to Move — a block's size
    // is computed, never user-drawn, so Transform handles serve no purpose.
    private async Task OnAutoFitChanged(ChangeEventArgs e)
    {
        @text.AutoFitText = (bool)(e.Value ?? false);
        // Auto-fit on selects Move and off selects Transform, so unchecking always lands in
        // Transform whatever mode was active before.
        _selectionMode = @text.AutoFitText ? _smMove : _smTransform;
        await RenderCanvas();
        // Re-renders the component after the mode change so the toolbar reflects the new selection
        // mode alongside the canvas redraw.
        StateHasChanged();
    }
}
