/*
 * Handles the image editor's tool-option inputs and panel toggles, and renders the content of
 * three mobile sheets: layers, properties and the overflow menu. Option handlers read the raw
 * ChangeEventArgs value and store it only when it parses, so unparsable input keeps the previous
 * setting. Toggle and Set methods flip or set the boolean fields that decide which panels are
 * open, and opening the mobile AI chat also pauses the canvas. The sheet builders attach click and
 * input handlers that either change _doc or _selectedObject and then call RenderCanvas(false), or
 * clear _mobileKebab before starting a file, export or AI action.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // ─── Toolbar and tool-option handlers ────────────────────────────────────

    private Task OnCommitPenPathClick() => CommitPenPath(false);

    private Task OnCancelPenPathClick() => CancelPenPath();

    /// <summary>
    /// A null event value keeps the current color. Any non-null value is stored as its string form,
    /// with no check that it is a valid color.
    /// </summary>
    private void OnDrawColorChange(ChangeEventArgs e) =>
        _drawColor = e.Value?.ToString() ?? _drawColor;

    private void OnDrawWidthChange(ChangeEventArgs e)
    {
        // Parses with the invariant culture, so "2.5" reads as 2.5 whatever the current culture's
        // decimal separator is. Empty or non-numeric text fails TryParse and leaves _drawWidth
        // unchanged, and any parsed value, zero or negative included, is stored without clamping.
        if (double.TryParse(e.Value?.ToString(), CultureInfo.InvariantCulture, out var width))
            _drawWidth = width;
    }

    private void OnCalligraphyNibAngleChange(ChangeEventArgs e)
    {
        // Same pattern as the width handler: an invariant-culture parse, stored only on success
        // and not range-limited, so "45" sets 45 and "abc" leaves the angle as it was.
        if (double.TryParse(e.Value?.ToString(), CultureInfo.InvariantCulture, out var angle))
            _calligraphyNibAngle = angle;
    }

    private void OnCalligraphyNibWidthChange(ChangeEventArgs e)
    {
        // Independent of _drawWidth: only the calligraphy nib reads this value. A failed parse
        // keeps the previous nib width.
        if (double.TryParse(e.Value?.ToString(), CultureInfo.InvariantCulture, out var width))
            _calligraphyNibWidth = width;
    }

    private void OnSelectionFeatherRadiusChange(ChangeEventArgs e)
    {
        // int.TryParse uses the current culture and integer-only parsing, so a fractional value
        // such as "2.5" fails and the radius stays unchanged.
        if (int.TryParse(e.Value?.ToString(), out var radius))
            _selectionFeatherRadius = radius;
    }

    private void OnMagicWandToleranceChange(ChangeEventArgs e)
    {
        // Same integer-only rule as the feather radius: "32" sets 32, while "32.5" or empty text
        // keeps the old tolerance.
        if (int.TryParse(e.Value?.ToString(), out var tolerance))
            _magicWandTolerance = tolerance;
    }

    /// <summary>
    /// Expects the value to be a boxed bool, as a checkbox change supplies. A null value counts as
    /// true.
    /// </summary>
    private void OnMagicWandContiguousChange(ChangeEventArgs e) =>
        _magicWandContiguous = (bool)(e.Value ?? true);

    /// <summary>
    /// Reference-capture callbacks. The cast requires the captured object to be an InputFile, and
    /// the field keeps that component instance for later use.
    /// </summary>
    private void CaptureBptiFileInput(object value) => _bptiFileInput = (InputFile)value;

    private void CaptureBpttFileInput(object value) => _bpttFileInput = (InputFile)value;

    // ─── Panel toggles ───────────────────────────────────────────────────────

    private void ToggleAiChatPanel() => _showAiChatPanel = !_showAiChatPanel;

    /// <summary>
    /// Flips the current state, so two calls return the history panel to where it started.
    /// </summary>
    private void ToggleHistoryPanel() => _showHistory = !_showHistory;

    /// <summary>
    /// Null is the no-warning state. Only the warning field is cleared.
    /// </summary>
    private void DismissUnknownEffectsWarning() => _unknownEffectsWarning = null;

    /// <summary>
    /// The Toggle methods flip a sheet's flag. The Set methods below store an explicit state
    /// instead.
    /// </summary>
    private void ToggleMobileLayers() => _mobileLayers = !_mobileLayers;

    private void ToggleMobileProps() => _mobileProps = !_mobileProps;

    private void ToggleMobileKebab() => _mobileKebab = !_mobileKebab;

    /// <summary>
    /// Taking an explicit value lets a caller that already knows the desired state, such as a sheet
    /// reporting that it closed, set the flag without depending on its previous value as a toggle
    /// would.
    /// </summary>
    private void SetMobileLayersOpen(bool open) => _mobileLayers = open;

    private void SetMobilePropsOpen(bool open) => _mobileProps = open;

    private void SetMobileKebabOpen(bool open) => _mobileKebab = open;

    /// <summary>
    /// The chat flag and the canvas pause are written from the same argument, so the canvas stays
    /// paused exactly while the mobile AI chat is open. Passing false resumes it.
    /// </summary>
    private void SetMobileAiChatOpen(bool open)
    {
        _mobileAiChat = open;
        _canvasPaused = open;
    }

    // ─── Mobile layers sheet ─────────────────────────────────────────────────

    /// <summary>
    /// Layer list shown in the mobile layers sheet, topmost layer first.
    /// The compact variant uses smaller icons and omits the thumbnails.
    /// </summary>
    private RenderFragment MobileLayersContent(bool isMobile) => builder =>
    {
        // The outer div is always emitted, so when layers are disabled or the document is not
        // ready the sheet renders an empty container.
        builder.OpenElement(0, "div");
        // The compact class is added only for the mobile variant. Otherwise an empty string is
        // appended.
        builder.AddAttribute(1, "class", "evnobex-ie-mobile-layers-content " + (isMobile ? "evnobex-ie-mobile-layers-compact" : ""));
        if (EnableLayers && _documentReady)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-ie-mobile-layer-list");
            // Enumerable.Reverse is called as a static method, so it yields a reversed sequence
            // without reordering _doc.Layers itself. The index i counts positions in that reversed
            // order, starting at 0 for the topmost layer.
            foreach (var (layerItem, index) in Enumerable.Reverse(_doc.Layers).Select((l, i) => (l, i)))
            {
                // Maps the reversed position back to the layer's index in _doc.Layers. With 3
                // layers, the first row (index 0) gets absIdx 2 and the last row (index 2) gets
                // absIdx 0.
                var absIdx = _doc.Layers.Count - 1 - index;
                var iconSize = isMobile ? 12 : 14;

                // Rows reuse the same sequence numbers on every iteration and carry no key, so
                // Blazor matches rows to previous ones by position when diffing.
                builder.OpenElement(4, "div");
                // The row for the layer at _doc.ActiveLayerIndex gets the "active" class. Other
                // rows get an empty suffix.
                builder.AddAttribute(5, "class",
                    (isMobile ? "evnobex-ie-mobile-layer-row evnobex-ie-mobile-layer-row--compact " : "evnobex-ie-mobile-layer-row ")
                    + (_doc.ActiveLayerIndex == absIdx ? "active" : ""));
                // absIdx is a per-iteration local, so each row's closure selects its own layer.
                // Selecting also closes the sheet and repaints the canvas.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _doc.ActiveLayerIndex = absIdx;
                    _mobileLayers = false;
                    RenderCanvas(false);
                }));

                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "class", "evnobex-ie-btn evnobex-ie-btn-sm evnobex-ie-vis-btn");
                // The foreach variable is fresh on each iteration, so each eye button's closure
                // toggles the layer of its own row.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLayerVisibility(layerItem)));
                // Without stopping propagation, a click on the eye would also reach the row's
                // onclick, making that layer active and closing the sheet.
                builder.AddEventStopPropagationAttribute(10, "onclick", true);
                // A visible layer shows the open-eye icon, and a hidden layer shows a single
                // diagonal stroke. The icon size follows the compact flag (12 or 14).
                if (layerItem.IsVisible)
                {
                    builder.AddMarkupContent(11,
                        $"<svg width=\"{iconSize}\" height=\"{iconSize}\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M1 12s4-8 11-8 11 8 11 8-4 8-11 8-11-8-11-8z\"></path><circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>");
                }
                else
                {
                    builder.AddMarkupContent(12,
                        $"<svg width=\"{iconSize}\" height=\"{iconSize}\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><line x1=\"1\" y1=\"1\" x2=\"23\" y2=\"23\"></line></svg>");
                }
                builder.CloseElement();

                // The thumbnail column appears only in the non-compact variant.
                if (!isMobile)
                {
                    // When no thumbnail data URL exists, an empty placeholder span still fills the
                    // thumbnail slot in the row.
                    if (!string.IsNullOrEmpty(layerItem.ThumbnailDataUrl))
                    {
                        builder.OpenElement(13, "img");
                        builder.AddAttribute(14, "class", "evnobex-ie-layer-thumb");
                        builder.AddAttribute(15, "src", layerItem.ThumbnailDataUrl);
                        builder.AddAttribute(16, "alt", layerItem.Name);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(17, "<span class=\"evnobex-ie-layer-thumb-placeholder\"></span>");
                    }
                }

                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "evnobex-ie-mobile-layer-name");
                builder.AddContent(20, layerItem.Name);
                builder.CloseElement();

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "style", "font-size:10px;color:var(--evnobex-ie-text-muted);flex-shrink:0;");
                // Opacity is held as a 0–1 fraction and shown as a truncated percentage: 0.755 ×
                // 100 = 75.5, shown as 75.
                builder.AddContent(23, (int)(layerItem.Opacity * 100d));
                builder.AddContent(24, "%");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "evnobex-ie-mobile-layers-actions");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "evnobex-ie-btn evnobex-ie-btn-sm");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddNewLayer()));
            builder.AddMarkupContent(30, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><line x1=\"12\" y1=\"5\" x2=\"12\" y2=\"19\"></line><line x1=\"5\" y1=\"12\" x2=\"19\" y2=\"12\"></line></svg> ");
            builder.AddContent(31, L("ImageEditor_NewLayer", "New Layer"));
            builder.CloseElement();

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "evnobex-ie-btn evnobex-ie-btn-sm");
            // Preset layers are not counted. Delete is disabled when at most one non-preset layer
            // exists, for example with one preset layer and one normal layer the count is 1 and
            // the button is disabled.
            builder.AddAttribute(34, "disabled", _doc.Layers.Count(l => !l.IsPreset) <= 1);
            // _doc.ActiveLayer is read when the click runs, not at render time, so the button acts
            // on whichever layer is active at that moment.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeleteLayer(_doc.ActiveLayer)));
            builder.AddMarkupContent(36, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"3 6 5 6 21 6\"></polyline><path d=\"M19 6l-2 14H7L5 6\"></path></svg> ");
            builder.AddContent(37, L("Delete", "Delete"));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    };

    // ─── Mobile properties sheet ─────────────────────────────────────────────

    /// <summary>
    /// Property editor for the selected object in the mobile properties sheet,
    /// or a prompt to select one when nothing is selected.
    /// </summary>
    private void RenderMobilePropsContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-ie-mobile-props-content");
        // With no selected object, only the prompt paragraph is rendered inside the wrapper.
        if (_selectedObject != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-ie-props-content");
            builder.AddAttribute(4, "style", "padding:0.5rem;");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "evnobex-ie-prop-group");
            builder.OpenElement(7, "label");
            builder.AddContent(8, L("ImageEditor_Position", "Position"));
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "evnobex-ie-prop-row");
            builder.AddMarkupContent(11, "<span>X</span>");
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "number");
            // Position and size fields show values truncated to int, so an X of 12.7 displays as
            // 12. The raw change event goes to SetObjectX and its siblings for parsing.
            builder.AddAttribute(14, "value", (int)_selectedObject.X);
            builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetObjectX(e)));
            builder.CloseElement();
            builder.AddMarkupContent(16, "<span>Y</span>");
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "type", "number");
            builder.AddAttribute(19, "value", (int)_selectedObject.Y);
            builder.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetObjectY(e)));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "evnobex-ie-prop-group");
            builder.OpenElement(23, "label");
            builder.AddContent(24, L("ImageEditor_Size", "Size"));
            builder.CloseElement();
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "evnobex-ie-prop-row");
            builder.AddMarkupContent(27, "<span>W</span>");
            builder.OpenElement(28, "input");
            builder.AddAttribute(29, "type", "number");
            builder.AddAttribute(30, "value", (int)_selectedObject.Width);
            builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetObjectWidth(e)));
            builder.CloseElement();
            builder.AddMarkupContent(32, "<span>H</span>");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "type", "number");
            builder.AddAttribute(35, "value", (int)_selectedObject.Height);
            builder.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetObjectHeight(e)));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "evnobex-ie-prop-group");
            builder.OpenElement(39, "label");
            builder.AddContent(40, L("ImageEditor_Opacity", "Opacity"));
            builder.AddContent(41, " (");
            // The label and the slider share the same truncated percentage, so the slider position
            // matches the number shown in the label.
            builder.AddContent(42, (int)(_selectedObject.Opacity * 100d));
            builder.AddContent(43, "%)");
            builder.CloseElement();
            builder.OpenElement(44, "input");
            builder.AddAttribute(45, "type", "range");
            builder.AddAttribute(46, "min", "0");
            builder.AddAttribute(47, "max", "100");
            // The 0–100 slider maps to Opacity × 100. OnMobileOpacityInput divides by 100 to
            // convert back.
            builder.AddAttribute(48, "value", (int)(_selectedObject.Opacity * 100d));
            // oninput fires on every slider movement rather than on release, so opacity and the
            // canvas update while dragging.
            builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMobileOpacityInput));
            builder.AddAttribute(50, "style", "width:100%; accent-color:var(--evnobex-ie-accent);");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "evnobex-ie-prop-group");
            builder.OpenElement(53, "label");
            builder.AddContent(54, L("ImageEditor_Rotation", "Rotation"));
            builder.AddContent(55, " (");
            builder.AddContent(56, (int)_selectedObject.Rotation);
            builder.AddContent(57, "°)");
            builder.CloseElement();
            builder.OpenElement(58, "input");
            builder.AddAttribute(59, "type", "range");
            // The slider covers −180 to 180. The browser shows a rotation outside that range at
            // the nearest end of the slider, while the label shows the stored value.
            builder.AddAttribute(60, "min", "-180");
            builder.AddAttribute(61, "max", "180");
            builder.AddAttribute(62, "value", (int)_selectedObject.Rotation);
            builder.AddAttribute(63, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMobileRotationInput));
            builder.AddAttribute(64, "style", "width:100%; accent-color:var(--evnobex-ie-accent);");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "evnobex-ie-props-empty");
            builder.AddAttribute(67, "style", "padding:1rem;");
            builder.OpenElement(68, "p");
            builder.AddContent(69, L("ImageEditor_Mobile_SelectObjectPrompt", "Tap an object on the canvas to edit its properties"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The guard covers input events that arrive after the selection has been cleared.
    /// </summary>
    private void OnMobileOpacityInput(ChangeEventArgs e)
    {
        if (_selectedObject == null) return;
        // This parse uses the current culture, unlike the draw-option handlers. A value of "150"
        // becomes 1.5 and is clamped to 1, and "-10" is clamped to 0.
        if (double.TryParse(e.Value?.ToString(), out var percent))
        {
            _selectedObject.Opacity = Math.Clamp(percent / 100d, 0d, 1d);
            // The object changes in place, and the canvas is repainted so the new opacity shows at
            // once.
            RenderCanvas(false);
        }
    }

    private void OnMobileRotationInput(ChangeEventArgs e)
    {
        if (_selectedObject == null) return;
        if (double.TryParse(e.Value?.ToString(), out var degrees))
        {
            // Rotation is stored as parsed, with no clamping or wrapping. Values from this slider
            // always lie in −180..180.
            _selectedObject.Rotation = degrees;
            RenderCanvas(false);
        }
    }

    // ─── Mobile kebab menu ───────────────────────────────────────────────────

    /// <summary>
    /// File and AI actions listed in the mobile overflow menu. Every item
    /// closes the menu before running its action.
    /// </summary>
    private void RenderMobileKebabContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-ie-mobile-kebab-body");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "evnobex-ie-mobile-kebab-section");
        builder.AddContent(4, L("File", "File"));
        builder.CloseElement();

        // New is hidden for a preloaded image as well as when EnableNew is off.
        if (EnableNew && !_isPreloaded)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "evnobex-ie-mobile-kebab-item");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobileNewClick));
            builder.AddMarkupContent(8, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M14 2H6a2 2 0 00-2 2v16a2 2 0 002 2h12a2 2 0 002-2V8z\"></path><polyline points=\"14 2 14 8 20 8\"></polyline></svg> ");
            builder.AddContent(9, L("New", "New"));
            builder.CloseElement();
        }

        if (EnableImport)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "evnobex-ie-mobile-kebab-item");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobileImportClick));
            builder.AddMarkupContent(13, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"17 8 12 3 7 8\"></polyline><line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line></svg> ");
            builder.AddContent(14, L("ImageEditor_ImportImage", "Import Image…"));
            builder.CloseElement();
        }

        // The same save action is labeled as a template in banner mode and as a project otherwise.
        if (EnableSave)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "evnobex-ie-mobile-kebab-item");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobileSaveAsClick));
            builder.AddMarkupContent(18, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 21H5a2 2 0 01-2-2V5a2 2 0 012-2h11l5 5v11a2 2 0 01-2 2z\"></path><polyline points=\"17 21 17 13 7 13 7 21\"></polyline><polyline points=\"7 3 7 8 15 8\"></polyline></svg> ");
            builder.AddContent(19, IsBannerMode
                ? L("ImageEditor_SaveTemplateAs", "Save Template As…")
                : L("ImageEditor_SaveProjectAs", "Save Project As…"));
            builder.CloseElement();
        }

        if (EnableExport)
        {
            // Each allowed format gets its own button. The foreach variable is captured per
            // iteration, so each closure exports its own format.
            foreach (var format in AllowedExportFormats)
            {
                // The label uses the format's ToString upper-cased, so a value that prints as Png
                // shows as PNG.
                var formatName = format.ToString().ToUpperInvariant();
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "evnobex-ie-mobile-kebab-item");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // The menu flag is cleared before the export starts, matching the other menu
                    // items.
                    _mobileKebab = false;
                    ExportAs(format);
                }));
                builder.AddMarkupContent(23, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"7 10 12 15 17 10\"></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg> ");
                // Falls back to the English text when EvnobexAppState is null or returns no
                // translation.
                builder.AddContent(24, EvnobexAppState?.T("ImageEditor_ExportAs", new object[] { formatName }) ?? "Export as " + formatName);
                builder.CloseElement();
            }
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "evnobex-ie-mobile-kebab-section");
        builder.AddContent(27, L("ImageEditor_Mobile_AiAssistant", "AI Assistant"));
        builder.CloseElement();

        // The AI item is not gated by any Enable flag, so the AI section always shows at least
        // this one button.
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "evnobex-ie-mobile-kebab-item");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMobileAiDescribeClick));
        builder.AddMarkupContent(31, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 1.5l1.4 3.6L13 6.5l-3.6 1.4L8 11.5 6.6 7.9 3 6.5l3.6-1.4z\"></path><path d=\"M13 11l.6 1.4L15 13l-1.4.6L13 15l-.6-1.4L11 13l1.4-.6z\"></path></svg> ");
        builder.AddContent(32, L("ImageEditor_AiDescribe", "Describe this image… (AI)"));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void OnMobileNewClick()
    {
        // Clears the menu flag before opening the dialog, so the menu is closed while the dialog
        // is shown.
        _mobileKebab = false;
        OpenNewImageDialog();
    }

    private void OnMobileImportClick()
    {
        _mobileKebab = false;
        // Closes the menu before starting the import, so the menu is not left open behind the file
        // picker.
        TriggerImportFile();
    }

    private void OnMobileSaveAsClick()
    {
        _mobileKebab = false;
        // Closes the menu first, then starts the same save-as flow used elsewhere in the editor.
        HandleSaveAs();
    }

    private void OnMobileAiDescribeClick()
    {
        _mobileKebab = false;
        // Swaps the overflow menu for the AI chat. Opening the chat goes through OpenMobileAiChat
        // rather than setting the chat flag directly.
        OpenMobileAiChat();
    }
}
