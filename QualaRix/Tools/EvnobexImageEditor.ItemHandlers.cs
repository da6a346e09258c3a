/*
 * Binds Blazor UI events to the image editor through small handler objects. Each handler holds the
 * item it acts on (a banner, preset, thickness value, shared asset, or the selected shape, text,
 * path or web component) plus, in most cases, a reference back to the editor. It either forwards
 * the event to an editor method or changes the item directly and then redraws the canvas. Color
 * handlers share the editor's _colorBeforeEdit field: an edit-start handler saves the old color so
 * a later restore can put it back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Evnobex.Components.Common;
using System.Globalization;
using System.IO.Compression;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // ===== HANDLERS (UI EVENT HANDLERS) =====

    private sealed partial class FilterOpacityHandler
    {
        internal async Task OnOpacityChanged(ChangeEventArgs e)
        {
            // Invariant culture lets "0.5" parse the same way in every browser locale. Null or
            // unparseable input returns early, so the opacity stays as it was and no redraw
            // happens.
            if (!double.TryParse(e.Value?.ToString(), CultureInfo.InvariantCulture, out var v)) return;
            filter.Opacity = v;
            await editor.RenderCanvas();
        }
    }

    /// <summary>
    /// Switch, duplicate and remove go through idx, while rename, rename-start and lock go through
    /// banner. Both fields must refer to the same banner.
    /// </summary>
    private sealed class BannerTabHandlers
    {
        public int idx;
        public BannerFormat banner;
        public EvnobexImageEditor editor;

        internal Task OnBannerSelected() => editor.SwitchBanner(idx);

        internal void OnBannerRenamed(ChangeEventArgs e)
        {
            editor.CommitBannerRename(banner, e);
        }

        internal void OnBannerRenameStarted()
        {
            // The editor's shared field records which banner tab is currently in rename mode.
            editor._editingBannerId = banner.Id;
        }

        internal Task OnBannerLockToggled() => editor.ToggleBannerLock(banner);

        internal Task OnBannerDuplicated() => editor.DuplicateBanner(idx);

        internal Task OnBannerRemoved() => editor.RemoveBanner(idx);
    }

    private sealed class ThicknessOptionHandler
    {
        public double val;
        public EvnobexImageEditor editor;

        internal void OnThicknessSelected()
        {
            editor._drawWidth = val;
            // Clearing the field closes the thickness dropdown once a width is chosen.
            editor._openThicknessDropdown = null;
        }
    }

    private sealed class BannerPresetHandler
    {
        public BannerFormatPreset preset;
        public EvnobexImageEditor editor;

        internal Task OnPresetSelected() => editor.AddBannerFromPreset(preset);
    }

    private sealed class SharedAssetUsageFilter
    {
        public SharedAsset asset;
        /// <summary>
        /// Only references that are not detached count. A banner whose sole references to the asset
        /// are detached does not count as using it.
        /// </summary>
        internal bool UsesAsset(BannerFormat b) => b.LayerRefs.Any(r => r.SharedAssetId == asset.Id && !r.IsDetached);
    }

    private sealed partial class SelectedObjectHandlers
    {
        public ShapeObject shape;

        public TextObject text;

        public PathObject path;

        public WebComponentObject wc;

        public EvnobexImageEditor editor;

        /// <summary>
        /// The fill color is saved before editing starts so the edit can be reverted.
        /// </summary>
        internal void OnShapeFillEditStarted() => editor._colorBeforeEdit = shape.FillColor;

        internal void OnShapeStrokeEditStarted() => editor._colorBeforeEdit = shape.StrokeColor;

        internal Task OnStartArrowChanged(ChangeEventArgs e) => editor.SetArrowEndStyle(shape, true, e);

        internal Task OnEndArrowChanged(ChangeEventArgs e) => editor.SetArrowEndStyle(shape, false, e);

        internal void OnTextColorEditStarted() => editor._colorBeforeEdit = text.Color;

        internal bool ContainsText(EditorLayer l) => l.Objects.Contains(text);

        internal void OnPathStrokeEditStarted() => editor._colorBeforeEdit = path.StrokeColor;

        internal async Task RestorePathStroke()
        {
            // After the stroke is put back, the saved color is cleared so a later restore cannot
            // reuse it.
            path.StrokeColor = editor._colorBeforeEdit;
            editor._colorBeforeEdit = null;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentTypeChanged(ChangeEventArgs e)
        {
            // Enum.TryParse accepts member names and numeric strings. Any other input leaves the
            // component unchanged.
            if (!Enum.TryParse<WebComponentType>(e.Value?.ToString(), out var wt)) return;
            wc.ComponentType = wt;
            // Changing the type resets the label and the size to that type's defaults, overwriting
            // any custom values. Item1 is the width and Item2 the height.
            wc.Label = _webComponentLabels[wt];
            var sz = GetDefaultWebComponentSize(wt);
            wc.Width = sz.Item1;
            wc.Height = sz.Item2;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentLabelChanged(ChangeEventArgs e)
        {
            // A null value clears the label to empty text. The color handlers below instead keep
            // the current color when the value is null.
            wc.Label = e.Value?.ToString() ?? string.Empty;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentPlaceholderChanged(ChangeEventArgs e)
        {
            wc.Placeholder = e.Value?.ToString() ?? string.Empty;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentValueChanged(ChangeEventArgs e)
        {
            wc.Value = e.Value?.ToString() ?? string.Empty;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentBackgroundChanged(ChangeEventArgs e)
        {
            wc.BackgroundColor = e.Value?.ToString() ?? wc.BackgroundColor;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentBorderChanged(ChangeEventArgs e)
        {
            wc.BorderColor = e.Value?.ToString() ?? wc.BorderColor;
            await editor.RenderCanvas();
        }

        internal async Task OnWebComponentTextColorChanged(ChangeEventArgs e)
        {
            wc.TextColor = e.Value?.ToString() ?? wc.TextColor;
            await editor.RenderCanvas();
        }
    }
}
