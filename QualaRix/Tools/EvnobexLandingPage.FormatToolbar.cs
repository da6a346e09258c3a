/*
 * Part of the landing-page editor that handles the format toolbar and project export. Toolbar
 * handlers find the selected sub-component, write its string fields and then call
 * NotifyDocumentChanged, which hands the rebuilt project to ValueChanged and re-renders. Some
 * edits go through _undoRedo as commands; others write the field directly. RecordFieldEdit and
 * FlushPendingFieldCommand share _pendingFieldCommand and _fieldDebounceTimer, so a burst of edits
 * to one field becomes a single undo step. The export paths switch the editor to View, read HTML
 * from the JS module and pass the bytes to DeliverExportAsync, and the theme builders produce the
 * scoped CSS for the editor and the body-scoped CSS for exported files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Globalization;
using System.Threading.Tasks;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Flips a boolean style field on the selected text sub-component. The field is written
    /// directly, not through _undoRedo, so the change is not an undo step.
    /// </summary>
    private void ToggleTextStyleField(string key)
    {
        var sc = GetSelectedTextSubComponent();
        if (sc == null) return;

        var field = sc.Fields.FirstOrDefault(f => f.Key == key);
        // A missing field means the style was off, so the first toggle creates it already set to
        // "True" as a two-option dropdown.
        if (field == null)
        {
            sc.Fields.Add(new LandingPageField
            {
                Key = key,
                Value = "True",
                FieldType = LandingPageFieldType.Dropdown,
                DropdownOptions = new List<string> { "False", "True" }
            });
        }
        else
        {
            // Any value other than "True", including an empty one, turns into "True".
            field.Value = field.Value == "True" ? "False" : "True";
        }
        NotifyDocumentChanged();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Scans the sections in order and returns the first sub-component whose Id matches the
    /// selection and whose type is "Grid". A blank selection returns null without scanning.
    /// </summary>
    private LandingPageSubComponent? GetSelectedGridSubComponent()
    {
        if (string.IsNullOrEmpty(_selectedComponentId)) return null;
        foreach (var sec in _doc.Sections)
        {
            var sc = sec.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
            // A match of another type does not stop the scan; the loop goes on to the next
            // section.
            if (sc != null && sc.SubComponentType == "Grid") return sc;
        }
        return null;
    }

    /// <summary>
    /// Changes one grid field. An existing field goes through an LpChangeFieldValueCommand, so it
    /// can be undone, while a missing field is added directly and is not an undo step.
    /// </summary>
    private void UpdateGridField(LandingPageSubComponent sc, string key, string fieldLabel, string newValue)
    {
        var f = sc.Fields.FirstOrDefault(f => f.Key == key);
        var oldValue = f?.Value ?? "";
        // Unchanged values add no undo entry. A missing field counts as "", so writing "" to a
        // grid without that field does nothing and adds no field.
        if (oldValue == newValue) return;
        if (f == null)
        {
            sc.Fields.Add(new LandingPageField { Key = key, Label = fieldLabel, Value = newValue });
            NotifyDocumentChanged();
            return;
        }
        // Nothing here writes f.Value, so the new value depends on _undoRedo.Execute applying the
        // command to _doc.
        var cmd = new LpChangeFieldValueCommand(sc.Id, key, fieldLabel, oldValue, newValue);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    /// <summary>
    /// The four grid popovers are mutually exclusive. Clicking the open one closes it, and opening
    /// one closes the other three.
    /// </summary>
    private Task ToggleGridColsPopover()
    {
        if (_showGridColsPopover) { _showGridColsPopover = false; return Task.CompletedTask; }
        _showGridRowsPopover = _showGridGapPopover = _showGridWidthPopover = false;
        _showGridColsPopover = true;
        return Task.CompletedTask;
    }

    private Task ToggleGridRowsPopover()
    {
        if (_showGridRowsPopover) { _showGridRowsPopover = false; return Task.CompletedTask; }
        _showGridColsPopover = _showGridGapPopover = _showGridWidthPopover = false;
        _showGridRowsPopover = true;
        return Task.CompletedTask;
    }

    private Task ToggleGridGapPopover()
    {
        if (_showGridGapPopover) { _showGridGapPopover = false; return Task.CompletedTask; }
        _showGridColsPopover = _showGridRowsPopover = _showGridWidthPopover = false;
        _showGridGapPopover = true;
        return Task.CompletedTask;
    }

    private Task ToggleGridWidthPopover()
    {
        if (_showGridWidthPopover) { _showGridWidthPopover = false; return Task.CompletedTask; }
        _showGridColsPopover = _showGridRowsPopover = _showGridGapPopover = false;
        _showGridWidthPopover = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Column count is rounded and clamped to 1–12. For example, 13.4 rounds to 13 and clamps to
    /// "12", and 0.4 gives "1".
    /// </summary>
    private Task OnGridColsChanged(double v)
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return Task.CompletedTask;
        var value = Math.Clamp((int)Math.Round(v), 1, 12).ToString(CultureInfo.InvariantCulture);
        UpdateGridField(sc, "columns", "Columns", value);
        // Clearing column_widths after a column change drops widths that were set for the old
        // column count. This happens as a second, separate undo step.
        UpdateGridField(sc, "column_widths", "Column Widths", "");
        _ = InvokeAsync(StateHasChanged);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rows use the same 1–12 range as columns but leave column_widths alone.
    /// </summary>
    private Task OnGridRowsChanged(double v)
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return Task.CompletedTask;
        var value = Math.Clamp((int)Math.Round(v), 1, 12).ToString(CultureInfo.InvariantCulture);
        UpdateGridField(sc, "rows", "Rows", value);
        _ = InvokeAsync(StateHasChanged);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gap allows 0, unlike rows and columns, and is clamped to 0–10.
    /// </summary>
    private Task OnGridGapChanged(double v)
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return Task.CompletedTask;
        var value = Math.Clamp((int)Math.Round(v), 0, 10).ToString(CultureInfo.InvariantCulture);
        UpdateGridField(sc, "gap", "Gap", value);
        _ = InvokeAsync(StateHasChanged);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Width is clamped to 10–100; for example, 5 gives "10" and 120 gives "100".
    /// </summary>
    private Task OnGridWidthChanged(double v)
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return Task.CompletedTask;
        var value = Math.Clamp((int)Math.Round(v), 10, 100).ToString(CultureInfo.InvariantCulture);
        UpdateGridField(sc, "width", "Width", value);
        _ = InvokeAsync(StateHasChanged);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The alignment string is stored as given, with no check against a list of allowed values.
    /// </summary>
    private void AlignGrid(string alignment)
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return;
        UpdateGridField(sc, "alignment", "Alignment", alignment);
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Show-borders flips between "False" and "True".
    /// </summary>
    private void ToggleGridBorders()
    {
        var sc = GetSelectedGridSubComponent();
        if (sc == null) return;
        var current = GetSubFieldValue(sc, "show_borders");
        // Any current value other than "False" is treated as on and becomes "False"; only an exact
        // "False" turns it back to "True".
        var newVal = current != "False" ? "False" : "True";
        UpdateGridField(sc, "show_borders", "Show Borders", newVal);
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same section scan as the grid lookup, but it matches sub-components of type "Button".
    /// </summary>
    private LandingPageSubComponent? GetSelectedButtonSubComponent()
    {
        if (string.IsNullOrEmpty(_selectedComponentId)) return null;
        foreach (var sec in _doc.Sections)
        {
            var sc = sec.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
            if (sc != null && sc.SubComponentType == "Button") return sc;
        }
        return null;
    }

    /// <summary>
    /// Button alignment changes only an existing field, directly and without an undo command. A
    /// button with no alignment field is left unchanged.
    /// </summary>
    private void AlignButton(string alignment)
    {
        var sc = GetSelectedButtonSubComponent();
        if (sc == null) return;
        var field = sc.Fields.FirstOrDefault(f => f.Key == "alignment");
        if (field == null) return;
        if (field.Value == alignment) return;
        field.Value = alignment;
        NotifyDocumentChanged();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A button without a base_color field is left unchanged, and a null value is stored as "". The
    /// write skips _undoRedo.
    /// </summary>
    private void OnButtonBaseColorValue(string value)
    {
        var sc = GetSelectedButtonSubComponent();
        if (sc == null) return;
        var field = sc.Fields.FirstOrDefault(f => f.Key == "base_color");
        if (field == null) return;
        field.Value = value ?? "";
        NotifyDocumentChanged();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Works like the base color handler but writes font_color.
    /// </summary>
    private void OnButtonFontColorValue(string value)
    {
        var sc = GetSelectedButtonSubComponent();
        if (sc == null) return;
        var field = sc.Fields.FirstOrDefault(f => f.Key == "font_color");
        if (field == null) return;
        field.Value = value ?? "";
        NotifyDocumentChanged();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Before the popover opens, the slider is seeded from the button's rendered font size. The
    /// text font-size and text-width popovers are closed first.
    /// </summary>
    private async Task ToggleButtonFontSizePopover()
    {
        if (_showButtonFontSizePopover) { _showButtonFontSizePopover = false; return; }
        _showFontSizePopover = false;
        _showTextWidthPopover = false;
        if (_jsModule is not null)
        {
            try
            {
                var selector = $"[data-subcomponent-id=\"{_selectedComponentId}\"] .evnobex-button";
                var actualPx = await _jsModule.InvokeAsync<double>("getComputedFontSizePx", _editorId, selector);
                // Only a reading between 4 and 300 px is taken. An out-of-range reading, a failed
                // JS call or a missing module keeps the previous slider value.
                if (actualPx >= 4 && actualPx <= 300) _buttonFontSizeSliderValue = actualPx;
            }
            catch { }
        }
        _showButtonFontSizePopover = true;
    }

    /// <summary>
    /// The slider value is stored even with no button selected, so the popover keeps its position.
    /// </summary>
    private Task OnButtonFontSizeSliderChanged(double px)
    {
        _buttonFontSizeSliderValue = px;
        var sc = GetSelectedButtonSubComponent();
        if (sc == null) return Task.CompletedTask;
        var selector = $"[data-subcomponent-id=\"{sc.Id}\"] .evnobex-button";
        // Rounded to whole pixels in invariant culture; for example, 15.6 becomes "16px".
        var sizeStr = ((int)Math.Round(px)).ToString(CultureInfo.InvariantCulture) + "px";
        ApplyElementCssProperty(selector, "font-size", sizeStr);
        // Height auto, em-based padding and a unitless line-height let the button box grow and
        // shrink with the new font size.
        ApplyElementCssProperty(selector, "height", "auto");
        ApplyElementCssProperty(selector, "padding", "0.4em 1em");
        ApplyElementCssProperty(selector, "line-height", "1.2");
        return Task.CompletedTask;
    }
    /// <summary>
    /// Called from JS for key presses. Only Ctrl combinations are handled, and nothing happens
    /// while a dialog is open.
    /// </summary>
    [JSInvokable]
    public async Task OnKeyDown(string key, bool ctrl, bool shift)
    {
        if (!ctrl) return;
        if (IsAnyDialogOpen()) return;
        // ReadOnly blocks only undo, redo, save, open and new. Ctrl+E, Ctrl+, and Ctrl+Shift+F
        // still work.
        if (ReadOnly && (key == "z" || key == "y" || key == "s" || key == "o" || key == "n"))
            return;

        // Ctrl+Z undoes, Ctrl+Shift+Z and Ctrl+Y redo, and Ctrl+S or Ctrl+Shift+S call SaveBptl
        // with false or true. Ctrl+N opens the new-page popup, while Ctrl+Shift+N asks to confirm
        // a new project.
        switch (key)
        {
            case "z":
                if (!shift) PerformUndo();
                else if (shift) PerformRedo();
                break;
            case "y":
                PerformRedo();
                break;
            case "s":
                if (!shift) await SaveBptl(false);
                else if (shift) await SaveBptl(true);
                break;
            case "o":
                OpenBptlFilePicker();
                break;
            case "n":
                if (!shift) OpenNewPagePopup();
                else if (shift) _showNewProjectConfirm = true;
                break;
            case "e":
                await SetMode(Mode == LandingPageMode.Edit ? LandingPageMode.Preview : LandingPageMode.Edit);
                break;
            case ",":
                if (!Minified) _showProjectSettings = !_showProjectSettings;
                break;
            case "f":
                if (shift) await ToggleFullscreen();
                break;
        }

        // Every Ctrl combination that gets past the guards re-renders, including keys with no
        // case.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Commits the pending field edit as one undo entry and stops its timer. Call it before any
    /// other undo-stack change so the pending edit lands in the right order.
    /// </summary>
    private void FlushPendingFieldCommand()
    {
        if (_pendingFieldCommand != null)
        {
            // Push records the command without running it, because RecordFieldEdit has already
            // written the value.
            _undoRedo.Push(_pendingFieldCommand);
            _pendingFieldCommand = null;
        }
        _fieldDebounceTimer?.Cancel();
        _fieldDebounceTimer = null;
    }

    /// <summary>
    /// Writes a field edit and holds it as the pending change: edits of the same field keep the value
    /// from before the first one, an edit of another field pushes the former first. After 800ms of
    /// quiet the debounce timer pushes it as one undo step.
    /// </summary>
    private void RecordFieldEdit(string entityId, LandingPageField field, string value)
    {
        if (_pendingFieldCommand != null && (_pendingFieldCommand.EntityId != entityId || _pendingFieldCommand.FieldKey != field.Key))
            FlushPendingFieldCommand();
        // A repeat edit keeps the first old value. For example, editing "a" to "ab" and then to
        // "abc" leaves one command from "a" to "abc". After a flush the pending command is null,
        // so field.Value becomes the old value.
        _pendingFieldCommand = new LpChangeFieldValueCommand(entityId, field.Key, field.Label, _pendingFieldCommand?.OldValue ?? field.Value, value);
        field.Value = value;
        // Each edit cancels the previous timer, so the 800 ms count starts again from the last
        // keystroke.
        _fieldDebounceTimer?.Cancel();
        _fieldDebounceTimer = new CancellationTokenSource();
        var token = _fieldDebounceTimer.Token;
        Task.Delay(800, token).ContinueWith(_ =>
        {
            // A cancel that arrives after the delay ends is still honored. The flush is marshalled
            // through InvokeAsync because the continuation runs off the renderer's context.
            if (token.IsCancellationRequested) return;
            InvokeAsync(() => { FlushPendingFieldCommand(); StateHasChanged(); });
        }, token);
    }

    /// <summary>
    /// The selection is cleared and a render awaited before export reads the editor DOM. The page is
    /// rendered as its visitors see it (View: real links, hidden items left out) until the caller puts
    /// the returned mode back.
    /// </summary>
    private async Task<LandingPageMode> ClearSelectionForExport()
    {
        _selectedSectionId = null;
        _selectedComponentId = null;
        _selectedFieldKey = null;
        _selectedSubFieldKey = null;
        _selectedGridId = null;
        _selectedCellIndex = null;
        var mode = Mode;
        // The caller gets the previous mode back and must restore it after capture, or the editor
        // stays in View.
        Mode = LandingPageMode.View;

        await InvokeAsync(StateHasChanged);
        // Yield gives the queued render a chance to reach the DOM before the caller reads it.
        await Task.Yield();
        return mode;
    }

    /// <summary>Hands an export to OnExport and downloads it as SaveMode says; without a handler it is always downloaded.</summary>
    private async Task DeliverExportAsync(byte[] data, string fileName, Func<Task> download)
    {
        // With a handler set, Download mode only downloads and Callback mode only calls OnExport.
        // Any other mode does both, callback first.
        if (OnExport.HasDelegate && SaveMode != LandingPageSaveMode.Download)
            await OnExport.InvokeAsync(new LandingPageExportResult { HtmlData = data, FileName = fileName });
        if (!OnExport.HasDelegate || SaveMode != LandingPageSaveMode.Callback)
            await download();
    }

    /// <summary>
    /// Exports the active tab as one HTML file. The file is named from the slug, or
    /// "landing-page.html" when the slug is blank.
    /// </summary>
    private async Task ExportHtml()
    {
        if (_jsModule is null) return;

        var mode = await ClearSelectionForExport();

        // Popup snapshots are captured in View mode so they go into the page export.
        var popupSnapshots = await CapturePopupSnapshots();
        if (ContentThemeIsolation)
        {
            _doc.ContentThemeCss = BuildPortableThemeCss();
        }
        // With theme isolation, the portable body-scoped theme is stored on the document and
        // embedded in the export. Without it, no theme CSS is passed.
        var themeCss = ContentThemeIsolation ? _doc.ContentThemeCss : "";
        var scripts = _doc.Scripts != null
            ? new { _doc.Scripts.HeaderScripts, _doc.Scripts.TopJs, _doc.Scripts.BottomJs }
            : null;
        // Only page documents carry a remote GDPR URL into the export.
        var remoteGdprUrl = _doc.Behavior == LandingPageBehavior.Page ? _doc.RemoteGdprUrl : null;
        var html = await _jsModule.InvokeAsync<string?>(
            "exportFullHtml", _editorId, _doc.Metadata.Title, _doc.GlobalCss, themeCss, scripts, popupSnapshots, remoteGdprUrl);
        // The mode is put back before the null check, so a null HTML result still restores the
        // editor.
        Mode = mode;
        StateHasChanged();
        if (html is null) return;

        var fileName = $"{(string.IsNullOrWhiteSpace(_doc.Metadata.Slug) ? "landing-page" : _doc.Metadata.Slug)}.html";
        // The bytes go to the OnExport callback, while the download gets the HTML string itself.
        var bytes = System.Text.Encoding.UTF8.GetBytes(html);
        await DeliverExportAsync(bytes, fileName, () => _jsModule.InvokeVoidAsync("downloadHtml", html, fileName).AsTask());
    }

    /// <summary>
    /// True only when more than one tab holds a page document; popup tabs are not counted.
    /// </summary>
    private bool HasMultiplePages => _tabs.Count(t => t.Document.Behavior == LandingPageBehavior.Page) > 1;

    private bool IsCurrentTabGdprPopup =>
        _doc is { Behavior: LandingPageBehavior.Popup, IsGdpr: true };

    /// <summary>
    /// Exports the active GDPR popup tab as a standalone JavaScript module.
    /// The popup snapshot whose slug matches this tab's slug is used; nothing is
    /// exported when no such snapshot exists.
    /// </summary>
    private async Task ExportGdprModule()
    {
        // Besides the summary's rule, the snapshot must also report isGdpr as true. The first
        // matching one is used.
        if (_jsModule is null || !IsCurrentTabGdprPopup) return;

        var mode = await ClearSelectionForExport();

        var popupSnapshots = await CapturePopupSnapshots();
        // The mode comes back straight after capture, since the GDPR build reads only the snapshot
        // and not the DOM.
        Mode = mode;
        StateHasChanged();
        var activeSlug = _doc.Metadata.Slug ?? "";
        object? gdpr = null;
        // Snapshots are read by reflection on their "slug" and "isGdpr" properties. A snapshot
        // that lacks either property is skipped.
        foreach (var s in popupSnapshots)
        {
            var t = s.GetType();
            var slugProp = t.GetProperty("slug");
            var isGdprProp = t.GetProperty("isGdpr");
            if (slugProp is null || isGdprProp is null) continue;
            var slug = slugProp.GetValue(s) as string ?? "";
            var isGdpr = isGdprProp.GetValue(s);
            if (isGdpr is bool b && b && slug == activeSlug)
            {
                gdpr = s;
                break;
            }
        }
        if (gdpr is null) return;

        // The theme CSS is built fresh here and not stored on _doc, unlike the HTML exports.
        var themeCss = ContentThemeIsolation ? BuildPortableThemeCss() : "";
        var js = await _jsModule.InvokeAsync<string>("buildGdprModule", gdpr, themeCss);
        // A null or empty module from JS ends the export without a download.
        if (string.IsNullOrEmpty(js)) return;

        // A blank slug gives the file name "evnobex-gdpr.js".
        var fileName = $"{(string.IsNullOrWhiteSpace(activeSlug) ? "evnobex-gdpr" : activeSlug)}.js";
        await DeliverExportAsync(System.Text.Encoding.UTF8.GetBytes(js), fileName,
            () => _jsModule.InvokeVoidAsync("downloadText", js, fileName, "application/javascript;charset=utf-8").AsTask());
    }

    /// <summary>
    /// Exports every page tab of the project as a standalone HTML file
    /// inside a zip archive.
    /// </summary>
    private async Task ExportProjectZip()
    {
        if (_jsModule is null) return;

        var pageTabs = _tabs.Where(t => t.Document.Behavior == LandingPageBehavior.Page).ToList();
        if (pageTabs.Count == 0) return;

        var mode = await ClearSelectionForExport();

        // Blank slugs are filled in on the documents themselves, so the generated slugs stay after
        // the export.
        foreach (var t in pageTabs)
        {
            if (string.IsNullOrWhiteSpace(t.Document.Metadata.Slug))
                t.Document.Metadata.Slug = SlugifyTitle(
                    string.IsNullOrWhiteSpace(t.Document.Metadata.Title) ? "page" : t.Document.Metadata.Title,
                    t.Document.Id);
        }

        var popupSnapshots = await CapturePopupSnapshots();

        var originalTabId = _activeTabId;
        var captured = new List<(string FileName, byte[] Bytes)>();
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        try
        {
            foreach (var tab in pageTabs)
            {
                // Each page tab has to be active and rendered, because exportFullHtml reads the
                // editor DOM rather than the document model.
                if (_activeTabId != tab.Id)
                {
                    SwitchTab(tab.Id);
                    await InvokeAsync(StateHasChanged);
                    await _jsModule.InvokeVoidAsync("waitForRender");
                }

                if (ContentThemeIsolation)
                {
                    _doc.ContentThemeCss = BuildPortableThemeCss();
                }
                var themeCss = ContentThemeIsolation ? _doc.ContentThemeCss : "";
                var scripts = _doc.Scripts != null
                    ? new { _doc.Scripts.HeaderScripts, _doc.Scripts.TopJs, _doc.Scripts.BottomJs }
                    : null;
                var remoteGdprUrl = _doc.Behavior == LandingPageBehavior.Page ? _doc.RemoteGdprUrl : null;
                var html = await _jsModule.InvokeAsync<string?>(
                    "exportFullHtml", _editorId, _doc.Metadata.Title, _doc.GlobalCss, themeCss, scripts, popupSnapshots, remoteGdprUrl);
                // A tab whose HTML comes back null is left out of the archive while the other tabs
                // go on.
                if (html is null) continue;

                var baseSlug = (_doc.Metadata.Slug ?? "page").Trim();
                if (string.IsNullOrWhiteSpace(baseSlug)) baseSlug = "page";
                var fileName = baseSlug + ".html";
                var fileBase = baseSlug;
                var counter = 2;
                // Duplicate names get a numeric suffix, compared without regard to case. For
                // example, slugs "home", "Home" and "home" become home.html, Home-2.html and
                // home-3.html.
                while (!usedNames.Add(fileName))
                {
                    fileName = $"{fileBase}-{counter++}.html";
                }

                captured.Add((fileName, Encoding.UTF8.GetBytes(html)));
            }
        }
        finally
        {
            // Runs even if a capture throws, so the user gets back the tab and mode they started
            // with.
            if (_activeTabId != originalTabId)
            {
                SwitchTab(originalTabId);
                await InvokeAsync(StateHasChanged);
                try { await _jsModule.InvokeVoidAsync("waitForRender"); }
                catch { /* re-selecting tab best-effort */ }
            }
            Mode = mode;
            StateHasChanged();
        }

        if (captured.Count == 0) return;

        using var zipStream = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed. Disposing the archive
        // at the end of this block completes the zip data before ToArray reads it.
        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (fileName, bytes) in captured)
            {
                var entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);
                await using var entryStream = entry.Open();
                await entryStream.WriteAsync(bytes);
            }
        }

        // The zip bytes go to JS as Base64 for the download.
        var zipBytes = zipStream.ToArray();
        var zipName = string.IsNullOrWhiteSpace(_project.Name) ? "landing-page-project" : _project.Name;
        // The zip name comes from the project name slugified, or "landing-page-project" when that
        // name is blank.
        var fileNameZip = SlugifyTitle(zipName, "project") + ".zip";

        await DeliverExportAsync(zipBytes, fileNameZip,
            () => _jsModule.InvokeVoidAsync("downloadBytesBase64", Convert.ToBase64String(zipBytes), fileNameZip, "application/zip").AsTask());
    }

    /// <summary>
    /// The fullscreen flag takes whatever state JS reports, not the inverse of the current flag.
    /// </summary>
    private async Task ToggleFullscreen()
    {
        if (_jsModule is null) return;
        var isFs = await _jsModule.InvokeAsync<bool>("toggleFullscreen", _editorId);
        _isFullscreen = isFs;
    }

    /// <summary>
    /// Hands the whole project rebuilt from all tabs to ValueChanged without awaiting it, then
    /// re-renders.
    /// </summary>
    private void NotifyDocumentChanged()
    {
        if (ValueChanged.HasDelegate)
            _ = ValueChanged.InvokeAsync(BuildProjectFromTabs());
        StateHasChanged();
    }

    /// <summary>
    /// Removes every tag and trims. For example, "&lt;b&gt;Hi&lt;/b&gt; " becomes "Hi", and null or
    /// empty input comes back unchanged.
    /// </summary>
    private static string StripHtml(string html)
    {
        if (string.IsNullOrEmpty(html)) return html;
        return Regex.Replace(html, @"<[^>]*>", "").Trim();
    }

    /// <summary>
    /// Puts new text inside the opening tag of the old HTML. For example, "new" with "&lt;p
    /// class=\"x\"&gt;old&lt;/p&gt;" gives "&lt;p class=\"x\"&gt;new&lt;/p&gt;".
    /// </summary>
    private static string WrapInOriginalTag(string newText, string oldHtml)
    {
        // Old HTML that does not start with a tag, or has no '>', leaves the new text unwrapped.
        if (string.IsNullOrEmpty(oldHtml) || !oldHtml.TrimStart().StartsWith('<')) return newText;
        var gt = oldHtml.IndexOf('>');
        if (gt < 0) return newText;
        var openTag = oldHtml[..(gt + 1)];
        // The tag name is whatever follows '<' up to the first space or '>'; an empty name returns
        // the plain text.
        var tagName = openTag.TrimStart('<').Split(' ', '>')[0];
        if (string.IsNullOrEmpty(tagName)) return newText;
        return $"{openTag}{newText}</{tagName}>";
    }

    /// <summary>
    /// Applies a content theme and records it as one undo step. When the host sets PageTheme, the
    /// call does nothing.
    /// </summary>
    private async Task SelectContentTheme(string themeId)
    {
        if (!string.IsNullOrWhiteSpace(PageTheme)) return;

        var oldThemeId = _doc.ContentThemeId;
        var oldThemeCss = _doc.ContentThemeCss;

        // _activeContentTheme must be set first, because both CSS builders below read it.
        _activeContentTheme = themeId;
        RebuildContentThemeCss();
        _doc.ContentThemeId = themeId;
        _doc.ContentThemeCss = BuildPortableThemeCss();

        // The old and new id and CSS pair is pushed without running the command, since the theme
        // is already applied.
        var cmd = new LpChangeThemeCommand(
            oldThemeId, oldThemeCss,
            _doc.ContentThemeId, _doc.ContentThemeCss);
        _undoRedo.Push(cmd);

        NotifyDocumentChanged();

        if (ContentThemeChanged.HasDelegate)
            await ContentThemeChanged.InvokeAsync(themeId);
    }

    /// <summary>
    /// A theme in ContentThemes with the active id wins over a built-in one of the same id. The
    /// result is scoped to this editor's preview element.
    /// </summary>
    private void RebuildContentThemeCss()
    {
        var scopeSelector = $"#{_editorId} .evnobex-lp-preview";

        var customTheme = ContentThemes?.FirstOrDefault(t => t.Id == _activeContentTheme);
        var base_ = customTheme != null
            ? BuildCustomThemeCss(scopeSelector, customTheme)
            : BuildBuiltInThemeCss(scopeSelector, _activeContentTheme);

        // Appending the chrome overrides last lets them win over theme rules of equal specificity,
        // so the editor's own controls inside the preview keep fixed colors.
        _contentThemeCss = base_ + BuildEditorChromeOverrides(scopeSelector);
    }

    /// <summary>
    /// Resets the editor's color variables and the backgrounds of its pickers and dropdowns to
    /// fixed values under the given scope.
    /// </summary>
    private static string BuildEditorChromeOverrides(string scopeSelector)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine();
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-format-toolbar,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-fmt-popover,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-object-toolbar,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-section-overlay,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-edit-indicator,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-lp-expand-btn,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-color-selector,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-color-selector-popup,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-dropdown,");
        sb.Append(scopeSelector).AppendLine(" .evnobex-dropdown-popup {");
        sb.AppendLine("  --evnobex-color-primary: #0d6efd;");
        sb.AppendLine("  --evnobex-color-primary-hover: #0b5ed7;");
        sb.AppendLine("  --evnobex-color-primary-light: #e2e6ea;");
        sb.AppendLine("  --evnobex-color-secondary: #6c757d;");
        sb.AppendLine("  --evnobex-color-success: #198754;");
        sb.AppendLine("  --evnobex-color-danger: #dc3545;");
        sb.AppendLine("  --evnobex-color-danger-bg: #f8d7da;");
        sb.AppendLine("  --evnobex-color-warning: #ffc107;");
        sb.AppendLine("  --evnobex-color-info: #0dcaf0;");
        sb.AppendLine("  --evnobex-color-text: #212529;");
        sb.AppendLine("  --evnobex-color-text-muted: #6c757d;");
        sb.AppendLine("  --evnobex-color-bg: #ffffff;");
        sb.AppendLine("  --evnobex-color-bg-light: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-border: #dee2e6;");
        sb.AppendLine("  --evnobex-color-border-focus: #86b7fe;");
        sb.AppendLine("  --evnobex-color-disabled-bg: #e9ecef;");
        sb.AppendLine("  --evnobex-color-disabled-text: #6c757d;");
        sb.AppendLine("  --evnobex-color-track-bg: #dee2e6;");
        sb.AppendLine("  --evnobex-color-body-bg: #ffffff;");
        sb.AppendLine("  --evnobex-color-body: #212529;");
        sb.AppendLine("  --evnobex-color-hover-bg: #e9ecef;");
        sb.AppendLine("  --evnobex-color-selected-bg: #e2e6ea;");
        sb.AppendLine("  --evnobex-color-active-bg: #d3d7db;");
        sb.AppendLine("  --evnobex-color-surface: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-surface-alt: #f8f9fa;");
        sb.AppendLine("  --evnobex-color-surface-hover: #e9ecef;");
        sb.AppendLine("  --evnobex-focus-shadow: rgba(13,110,253,0.25);");
        sb.AppendLine("  color: #212529;");
        sb.AppendLine("}");
        sb.Append(scopeSelector).AppendLine(" .evnobex-color-selector {");
        sb.AppendLine("  background-color: transparent;");
        sb.AppendLine("  border-color: #dee2e6;");
        sb.AppendLine("}");
        sb.Append(scopeSelector).AppendLine(" .evnobex-color-selector-popup {");
        sb.AppendLine("  background-color: #ffffff;");
        sb.AppendLine("  border-color: #dee2e6;");
        sb.AppendLine("  color: #212529;");
        sb.AppendLine("}");
        sb.Append(scopeSelector).AppendLine(" .evnobex-dropdown {");
        sb.AppendLine("  background-color: #ffffff;");
        sb.AppendLine("  border-color: #dee2e6;");
        sb.AppendLine("  color: #212529;");
        sb.AppendLine("}");
        sb.Append(scopeSelector).AppendLine(" .evnobex-dropdown-popup {");
        sb.AppendLine("  background-color: #ffffff;");
        sb.AppendLine("  border-color: #dee2e6;");
        sb.AppendLine("  color: #212529;");
        sb.AppendLine("}");
        return sb.ToString();
    }

    /// <summary>
    /// Builds the same theme as the editor but scoped to body and without chrome overrides, for
    /// exported standalone files.
    /// </summary>
    private string BuildPortableThemeCss()
    {
        var customTheme = ContentThemes?.FirstOrDefault(t => t.Id == _activeContentTheme);
        if (customTheme != null)
            return BuildCustomThemeCss("body", customTheme);
        return BuildBuiltInThemeCss("body", _activeContentTheme);
    }
}
