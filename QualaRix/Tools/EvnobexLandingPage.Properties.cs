/*
 * Editing handlers for a landing-page builder component: palette drops into grid cells, section
 * and sub-component reordering, undo/redo, visibility toggles, and setters for section, metadata,
 * popup and button-link values. Structural changes and CSS edits are wrapped in command objects
 * and run through _undoRedo against _doc, while most scalar setters write straight onto the model.
 * Almost every handler ends with NotifyDocumentChanged. Selection is held as string ids
 * (_selectedSectionId, _selectedComponentId) plus a cached _selectedSection, and these must be
 * re-resolved after undo/redo. Button links in JavaScript mode keep a matching function
 * declaration in the document's Top JS script.
 */
using System.Text.Json;
using Evnobex.Components.Common;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using System.Text.RegularExpressions;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // ── Palette drop on grid cell ──────────────────────────────────────────
    
    private void OnPaletteDropOnGridCell(LandingPageSection targetSection, string gridId, int cellIndex)
    {
        // A drop only proceeds for an editable document and an "element" palette drag; in every
        // exit path _paletteDragType is reset so a stale drag cannot leak into the next drop.
        if (ReadOnly || _paletteDragType != "element")
        {
            _paletteDragType = null;
            return;
        }

        var newComponentType = _paletteDragComponentType;
        // Grid cells accept only text, button and image elements; any other type is dropped
        // silently.
        if (newComponentType is not (LandingPageComponentType.Text
                                  or LandingPageComponentType.Button
                                  or LandingPageComponentType.Image))
        {
            _paletteDragType = null;
            return;
        }

        // The new order is one past the highest Order among all of the section's sub-components,
        // not just those in this grid. Example: orders 0, 1 and 4 give 5; an empty section gives
        // 0.
        var nextOrder = targetSection.SubComponents.Count > 0
                        ? targetSection.SubComponents.Max(c => c.Order) + 1
                        : 0;
        var newSub = LandingPageTemplates.CreateSubComponentFromType(newComponentType, nextOrder);
        // Parent grid id and cell index are set before the command is built, so the command adds a
        // sub-component that is already placed in its cell.
        newSub.ParentSubComponentId = gridId;
        newSub.CellIndex = cellIndex;
        // Match OnAddSubComponent: translate the label of the new element.
        TranslateNewSubComponentLabel(newSub);

        // Running the add through _undoRedo makes the drop a single undoable step.
        var cmd = new LpAddSubComponentCommand(targetSection.Id, newSub);
        _undoRedo.Execute(cmd, _doc);

        // The section is expanded and both the section and the new element are selected, so the
        // inspector opens on the element just dropped.
        _expandedSections.Add(targetSection.Id);
        _selectedSectionId = targetSection.Id;
        _selectedSection = targetSection;
        _selectedComponentId = newSub.Id;
        _paletteDragType = null;
        NotifyDocumentChanged();
    }

    // ── Sidebar drag/drop ──────────────────────────────────────────────────

    private void OnSidebarDrop(string targetId)
    {
        // The drop highlight is cleared first, so it is gone even when the drop is ignored below.
        _dropTargetSidebarId = null;
        // Dropping a section onto itself, or with no drag in progress, does nothing.
        if (_dragSidebarId is null || _dragSidebarId == targetId) return;

        var draggedSection = _doc.Sections.FirstOrDefault(s => s.Id == _dragSidebarId);
        var targetSection  = _doc.Sections.FirstOrDefault(s => s.Id == targetId);
        if (draggedSection is not null && targetSection is not null)
        {
            // Both indices come from the raw Sections list order, not from a sort by Order.
            var oldIndex = _doc.Sections.IndexOf(draggedSection);
            var newIndex = _doc.Sections.IndexOf(targetSection);
            if (oldIndex != newIndex)
            {
                var cmd = new LpReorderSectionCommand(oldIndex, newIndex, draggedSection.Label);
                _undoRedo.Execute(cmd, _doc);
                NotifyDocumentChanged();
            }
        }
        _dragSidebarId = null;
    }

    /// <summary>
    /// _selectedComponentId can hold a section id (ExecuteRemoveSubComponent falls back to one), so
    /// sections are checked first and sub-components second.
    /// </summary>
    private bool CanMoveSelectedUp()
    {
        if (_selectedComponentId is null || ReadOnly) return false;
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        // The rank is taken in a list sorted by Order. For example, a section holding the lowest
        // Order has rank 0 and cannot move up.
        if (sec != null) return _doc.Sections.OrderBy(s => s.Order).ToList().IndexOf(sec) > 0;
        foreach (var section in _doc.Sections)
        {
            var sub = section.SubComponents.FirstOrDefault(c => c.Id == _selectedComponentId);
            if (sub != null) return section.SubComponents.OrderBy(c => c.Order).ToList().IndexOf(sub) > 0;
        }
        return false;
    }

    /// <summary>
    /// This mirrors CanMoveSelectedUp, but tests for the last position instead of the first.
    /// </summary>
    private bool CanMoveSelectedDown()
    {
        if (_selectedComponentId is null || ReadOnly) return false;
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        if (sec != null)
        {
            var list = _doc.Sections.OrderBy(s => s.Order).ToList();
            // With three sections, ranks 0 and 1 can move down; rank 2 cannot.
            return list.IndexOf(sec) < list.Count - 1;
        }
        foreach (var section in _doc.Sections)
        {
            var sub = section.SubComponents.FirstOrDefault(c => c.Id == _selectedComponentId);
            if (sub != null)
            {
                var list = section.SubComponents.OrderBy(c => c.Order).ToList();
                return list.IndexOf(sub) < list.Count - 1;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves the selection one step up by issuing a reorder command. The same
    /// section-then-sub-component lookup is used as in CanMoveSelectedUp.
    /// </summary>
    private void MoveSelectedUp()
    {
        if (_selectedComponentId is null || ReadOnly) return;
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        if (sec != null)
        {
            // idx is the rank in the Order-sorted list, and that rank is what
            // LpReorderSectionCommand receives as the old index.
            var idx = _doc.Sections.OrderBy(s => s.Order).ToList().IndexOf(sec);
            if (idx <= 0) return;
            var cmd = new LpReorderSectionCommand(idx, idx - 1, sec.Label);
            _undoRedo.Execute(cmd, _doc);
            NotifyDocumentChanged();
            return;
        }
        foreach (var section in _doc.Sections)
        {
            var sub = section.SubComponents.FirstOrDefault(c => c.Id == _selectedComponentId);
            if (sub != null)
            {
                var idx = section.SubComponents.OrderBy(c => c.Order).ToList().IndexOf(sub);
                if (idx <= 0) return;
                // A sub-component moves only within its own section's Order-sorted list. The
                // section id and the label are handed to the command.
                var cmd = new LpReorderSubComponentCommand(section.Id, idx, idx - 1, sub.Label);
                _undoRedo.Execute(cmd, _doc);
                NotifyDocumentChanged();
                return;
            }
        }
    }

    /// <summary>
    /// This is the mirror of MoveSelectedUp; it swaps toward the end of the Order-sorted list.
    /// </summary>
    private void MoveSelectedDown()
    {
        if (_selectedComponentId is null || ReadOnly) return;
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        if (sec != null)
        {
            var list = _doc.Sections.OrderBy(s => s.Order).ToList();
            var idx  = list.IndexOf(sec);
            // The last item (rank Count - 1) stays put. An empty list is not reachable here
            // because the item was just found in it.
            if (idx >= list.Count - 1) return;
            var cmd = new LpReorderSectionCommand(idx, idx + 1, sec.Label);
            _undoRedo.Execute(cmd, _doc);
            NotifyDocumentChanged();
            return;
        }
        foreach (var section in _doc.Sections)
        {
            var sub = section.SubComponents.FirstOrDefault(c => c.Id == _selectedComponentId);
            if (sub != null)
            {
                var list = section.SubComponents.OrderBy(c => c.Order).ToList();
                var idx  = list.IndexOf(sub);
                if (idx >= list.Count - 1) return;
                var cmd = new LpReorderSubComponentCommand(section.Id, idx, idx + 1, sub.Label);
                _undoRedo.Execute(cmd, _doc);
                NotifyDocumentChanged();
                return;
            }
        }
    }

    // ── Undo / redo ────────────────────────────────────────────────────────

    private void PerformUndo()
    {
        // Flush typing buffer first so pending keystrokes become their own undo step
        // before the previous command is undone.
        FlushPendingFieldCommand();
        _undoRedo.Undo(_doc);
        // Selection is re-resolved before notifying, so the rebuilt view does not look up a
        // section that the undo removed.
        RefreshSelection();
        NotifyDocumentChanged();
    }

    private void PerformRedo()
    {
        // Unlike PerformUndo, no pending field command is flushed before the redo.
        _undoRedo.Redo(_doc);
        RefreshSelection();
        NotifyDocumentChanged();
    }

    /// Selection in this builder is purely string-ID-driven, so undo/redo can land
    /// on selected ids that no longer exist after the restored snapshot replaces the
    /// document. Re-resolve the selected section against the new document so the inspector
    /// and canvas reflect the restored state.
    private void RefreshSelection()
    {
        // _selectedComponentId is left unchanged whenever the section still exists; only a missing
        // section clears both ids.
        _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == _selectedSectionId);
        if (_selectedSection is null)
        {
            // The selected section itself was removed by the undone/redone step — clear both.
            _selectedSectionId = null;
            _selectedComponentId = null;
        }
    }

    // ── Command execution helpers ──────────────────────────────────────────

    private void ExecuteToggleVisibility(LandingPageSection sec)
    {
        // The four toggle helpers share one pattern: capture the old bool, build a property
        // command with the negated value and a getter/setter bound to this instance, then execute
        // it. The string is the property name given to the command.
        var oldVal = sec.IsVisible;
        var cmd = new LpChangePropertyCommand<bool>("Visible", oldVal, !oldVal,
            () => sec.IsVisible, v => sec.IsVisible = v);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void ExecuteToggleEditorHidden(LandingPageSection sec)
    {
        var oldVal = sec.IsEditorHidden;
        var cmd = new LpChangePropertyCommand<bool>("EditorHidden", oldVal, !oldVal,
            () => sec.IsEditorHidden, v => sec.IsEditorHidden = v);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void ExecuteToggleSubVisibility(LandingPageSubComponent sc)
    {
        var oldVal = sc.IsVisible;
        var cmd = new LpChangePropertyCommand<bool>("SubVisible", oldVal, !oldVal,
            () => sc.IsVisible, v => sc.IsVisible = v);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void ExecuteToggleSubEditorHidden(LandingPageSubComponent sc)
    {
        var oldVal = sc.IsEditorHidden;
        var cmd = new LpChangePropertyCommand<bool>("SubEditorHidden", oldVal, !oldVal,
            () => sc.IsEditorHidden, v => sc.IsEditorHidden = v);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void ExecuteRemoveSubComponent(string sectionId, LandingPageSubComponent sc)
    {
        var cmd = new LpRemoveSubComponentCommand(sectionId, sc);
        _undoRedo.Execute(cmd, _doc);
        // When the removed element was selected, selection falls back to its parent section's id,
        // which the move helpers treat as a section selection.
        if (_selectedComponentId == sc.Id) _selectedComponentId = sectionId;
        NotifyDocumentChanged();
    }

    // ── Document scalar setters (Height / Padding / Label / CSS / Background) ─
    //
    // Each scalar setter writes the value and calls NotifyDocumentChanged.

    private void OnStandardHeightChanged(double value)
    {
        if (_selectedSection is null || ReadOnly) return;
        // Values are rounded, then clamped to 0–1440. For example, 1500.4 becomes 1440 and 12.6
        // becomes 13; Math.Round uses banker's rounding, so 12.5 becomes 12.
        _selectedSection.StandardHeight = Math.Clamp((int)Math.Round(value), 0, 1440);
        NotifyDocumentChanged();
    }

    private void OnPaddingVerticalChanged(double value)
    {
        if (_selectedSection is null || ReadOnly) return;
        // Padding is rounded but not clamped, and it is written directly rather than through an
        // undo command.
        _selectedSection.PaddingVertical = (int)Math.Round(value);
        NotifyDocumentChanged();
    }

    private void OnPaddingHorizontalChanged(double value)
    {
        if (_selectedSection is null || ReadOnly) return;
        _selectedSection.PaddingHorizontal = (int)Math.Round(value);
        NotifyDocumentChanged();
    }

    private void OnSectionLabelChanged(string val)
    {
        if (_selectedSection is null) return;
        // The label, background colour and tracking id setters write directly, so these edits are
        // not undoable steps.
        _selectedSection.Label = val;
        NotifyDocumentChanged();
    }

    private void OnSectionCssClassChanged(string val)
    {
        if (_selectedSection is null) return;
        // Both CSS handlers send the class and the custom CSS as old/new pairs. The field that did
        // not change is passed as old equal to new, so one command type covers either edit.
        var cmd = new LpChangeSectionCssCommand(_selectedSection.Id,
            _selectedSection.CssClass, val, _selectedSection.CustomCss, _selectedSection.CustomCss);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void OnSectionCustomCssChanged(string val)
    {
        if (_selectedSection is null) return;
        var cmd = new LpChangeSectionCssCommand(_selectedSection.Id,
            _selectedSection.CssClass, _selectedSection.CssClass, _selectedSection.CustomCss, val);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
    }

    private void OnSectionBackgroundColorChanged(string val)
    {
        if (_selectedSection is null) return;
        _selectedSection.BackgroundColor = val;
        NotifyDocumentChanged();
    }

    private void OnTrackingIdChanged(string val)
    {
        // The sub-component is looked up only inside the selected section. A component id that
        // belongs to another section, or a section id, falls through to the section branch.
        var sub = _selectedSection?.SubComponents.FirstOrDefault(sc => sc.Id == _selectedComponentId);
        if (sub != null)
        {
            // Sub-comp selected → persist on the sub-comp itself.
            sub.TrackingId = val;
        }
        else if (_selectedSection is not null)
        {
            // Section selected → persist on the section.
            _selectedSection.TrackingId = val;
        }
        NotifyDocumentChanged();
    }

    // ── Button link popover helpers ────────────────────────────────────────

    private void ToggleButtonLinkPopover()
    {
        // This only flips the visibility flag; the button's link data is not touched.
        _showButtonLinkPopover = !_showButtonLinkPopover;
    }

    private void OnButtonLinkTypeChanged(string val)
    {
        var sub = _selectedSection?.SubComponents.FirstOrDefault(sc => sc.Id == _selectedComponentId);
        // This applies only when the selected item is a Button sub-component. A null lookup makes
        // the comparison false, so it returns early.
        if (sub?.SubComponentType != "Button") return;

        var typeField = sub.Fields.FirstOrDefault(f => f.Key == "link_type");
        if (typeField is null) return;
        // The type is stored first; without a link_type field nothing changes, including the URL.
        typeField.Value = val;

        var urlField = sub.Fields.FirstOrDefault(f => f.Key == "link_url");
        if (urlField is not null)
        {
            // The URL is reset to a starter value for the new type. Example: switching to Anchor
            // sets "#", and JavaScript or ClosePopup clear it; any other type keeps the existing
            // URL.
            urlField.Value = val switch
            {
                "External"    => "https://",
                "Anchor"      => "#",
                "JavaScript"  => "",
                "ClosePopup"  => "",
                _             => urlField.Value
            };
        }

        NotifyDocumentChanged();
    }

    private void OnButtonLinkTargetChanged(string val)
    {
        var sub = _selectedSection?.SubComponents.FirstOrDefault(sc => sc.Id == _selectedComponentId);
        if (sub?.SubComponentType != "Button") return;

        // A missing link_type is treated as External. Page links store their target in
        // link_page_slug, and every other type stores it in link_url.
        var currentType = GetSubFieldValue(sub, "link_type") ?? "External";
        var fieldKey = currentType == "Page" ? "link_page_slug" : "link_url";
        var urlField = sub.Fields.FirstOrDefault(f => f.Key == fieldKey);
        if (urlField is null) return;

        // The previous value is captured before it is overwritten, so SyncJsLinkStub can compare
        // the old and new function names.
        var oldVal = urlField.Value ?? "";
        urlField.Value = val;

        // JS-link <-> function-name sync: when in JavaScript mode, the URL field holds the
        // function name that should be called. Keep `CustomJs.TopJs` in sync — rename the
        // function declaration if a copy is present, otherwise add a stub if the new name
        // isn't already declared anywhere. One-directional: code edits never touch the function.
        if (currentType == "JavaScript")
            SyncJsLinkStub(oldVal, val);

        NotifyDocumentChanged();
    }

    // ── JS link <-> function-name sync helpers ─────────────────────────────

    /// <summary>Pulls the function identifier out of free-form JS link input (e.g. "Foo(SekCallBack)" → "Foo").</summary>
    private static string? ExtractJsFunctionName(string? value)
    {
        // Null or whitespace input yields null, which the sync treats as "no identifier".
        if (string.IsNullOrWhiteSpace(value)) return null;
        var m = JsIdentifierRegex.Match(value);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>
    /// Keep CustomJs.TopJs in sync when the JS link target changes:
    /// <list type="bullet">
    ///   <item>If old name is declared and new name isn't → rename the function in place; user's code preserved.</item>
    ///   <item>If new name isn't declared anywhere → append a paired-handler skeleton stub.</item>
    ///   <item>Otherwise no-op (new name already declared, or input wasn't an identifier).</item>
    /// </list>
    /// </summary>
    private void SyncJsLinkStub(string? oldValue, string? newValue)
    {
        // Both names are extracted with the same regex, so surrounding arguments or punctuation do
        // not count as a change.
        var oldFn = ExtractJsFunctionName(oldValue);
        var newFn = ExtractJsFunctionName(newValue);
        // Identical names, including both null, return before the script config is created or
        // seeded.
        if (oldFn == newFn) return;

        // A missing script config or empty Top JS is seeded with the default script, so the
        // declaration checks below always run on a real string.
        _doc.Scripts ??= new LandingPageScriptConfig();
        if (string.IsNullOrWhiteSpace(_doc.Scripts.TopJs))
            _doc.Scripts.TopJs = LandingPageScriptConfig.BuildDefaultTopJs();
        var topJs = _doc.Scripts.TopJs!;

        // Renaming needs both names, a declaration of the old one, and no declaration of the new
        // one. This keeps existing code from being duplicated or overwritten.
        if (oldFn is not null && newFn is not null
            && ContainsFunctionDeclaration(topJs, oldFn)
            && !ContainsFunctionDeclaration(topJs, newFn))
        {
            // Every word-bounded "function Foo" becomes "function Bar", while "function FooBar" is
            // left alone because \b fails between "Foo" and "Bar".
            _doc.Scripts.TopJs = Regex.Replace(
                topJs,
                @"\bfunction\s+" + Regex.Escape(oldFn) + @"\b",
                "function " + newFn);
            ShowNotification($"Renamed function '{oldFn}' → '{newFn}' in Top JS");
            return;
        }

        // This branch is also reached on a first entry (oldFn null) or when the old function was
        // never declared. In those cases the stub is added only if the new name is not declared
        // yet.
        if (newFn is not null && !ContainsFunctionDeclaration(topJs, newFn))
        {
            var stub =
                $"\n\nfunction {newFn}(event) {{\n" +
                $"    // Auto-generated stub for button JavaScript link.\n" +
                $"    console.log('[evnobex] {newFn} clicked', event);\n" +
                $"}}\n";
            // Trailing whitespace is trimmed before the stub, which itself begins with two
            // newlines, so repeated additions keep a single blank line between functions.
            _doc.Scripts.TopJs = topJs.TrimEnd() + stub;
            ShowNotification("Added function stub '" + newFn + "' to Top JS");
        }
    }

    /// <summary>
    /// Regex.Escape makes metacharacters in the name match literally. The trailing \b keeps "Foo"
    /// from matching a declaration of "Foo2".
    /// </summary>
    private static bool ContainsFunctionDeclaration(string js, string name)
        => Regex.IsMatch(js, @"\bfunction\s+" + Regex.Escape(name) + @"\b");

    /// <summary>
    /// Shows an ephemeral notification for ~3 seconds. Used by JS-link sync to surface
    /// that the function stub or rename happened in Top JS. Cancellation token guards
    /// against rapid typing clearing the message prematurely.
    /// </summary>
    private void ShowNotification(string message)
    {
        // The message is set right away; only its removal is delayed.
        _notificationMessage = message;
        // Cancelling the previous token makes the older delay throw TaskCanceledException, so an
        // earlier timer cannot clear a newer message.
        _notificationCts?.Cancel();
        _notificationCts = new CancellationTokenSource();
        var token = _notificationCts.Token;
        // The delay runs on the thread pool and is not awaited. InvokeAsync marshals
        // StateHasChanged back onto the component's dispatcher.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(3000, token);
                _notificationMessage = null;
                await InvokeAsync(StateHasChanged);
            }
            catch (TaskCanceledException) { /* superseded */ }
        });
    }

    /// <summary>
    /// The metadata setters assign raw input with no validation or undo command.
    /// </summary>
    private void OnMetaTitleChanged(string val)       { _doc.Metadata.Title = val; NotifyDocumentChanged(); }
    private void OnMetaSlugChanged(string val)        { _doc.Metadata.Slug = val; NotifyDocumentChanged(); }
    private void OnMetaDescChanged(string val)        { _doc.Metadata.Description = val; NotifyDocumentChanged(); }
    private void OnMetaAuthorChanged(string val)      { _doc.Metadata.Author = val; NotifyDocumentChanged(); }
    private void OnMetaOgTitleChanged(string val)     { _doc.Metadata.OgTitle = val; NotifyDocumentChanged(); }
    private void OnMetaOgDescChanged(string val)      { _doc.Metadata.OgDescription = val; NotifyDocumentChanged(); }
    private void OnMetaOgImageChanged(string val)     { _doc.Metadata.OgImageUrl = val; NotifyDocumentChanged(); }
    private void OnMetaRobotsChanged(string val)      { _doc.Metadata.MetaRobots = val; NotifyDocumentChanged(); }
    private void OnMetaCanonicalChanged(string val)   { _doc.Metadata.CanonicalUrl = val; NotifyDocumentChanged(); }

    /// <summary>True when the current doc is the only Page doc — switching it to Popup is not allowed.</summary>
    private bool IsOnlyPageBehaviorDoc()
    {
        // A Popup document can always change behaviour; only a Page document is checked.
        if (_doc.Behavior != LandingPageBehavior.Page)
            return false;
        // The count covers every open tab, including this one. Example: two Page tabs give 2, so
        // either one may become a Popup, while a single Page tab gives 1 and is blocked.
        return _tabs.Count(t => t.Document.Behavior == LandingPageBehavior.Page) <= 1;
    }

    private void OnPageBehaviorChanged(string value)
    {
        // Unparseable values are ignored. Enum.TryParse is case-sensitive here and also accepts
        // numeric strings.
        if (!Enum.TryParse<LandingPageBehavior>(value, out var beh))
            return;
        if (beh == LandingPageBehavior.Popup && IsOnlyPageBehaviorDoc())
            return;
        _doc.Behavior = beh;
        NotifyDocumentChanged();
    }

    /// <summary>
    /// The range depends on the unit: %, vw and vh allow 10–100, rem and em allow 1–80, and any
    /// other unit falls to 100–1600.
    /// </summary>
    private (double Min, double Max) PopupSliderRange() => _doc.PopupSizeUnit switch
    {
        "%" => (10, 100),
        "vw" or "vh" => (10, 100),
        "rem" or "em" => (1, 80),
        _ => (100, 1600),
    };

    private void OnPopupSizeUnitChanged(string val)
    {
        if (!PopupSizeUnitOptions.Contains(val)) return;
        _doc.PopupSizeUnit = val;
        // Changing the unit clamps the current size into the new range without converting it. For
        // example, 800 switched to % becomes 100, and 50 switched to an unlisted unit becomes 100.
        var (min, max) = PopupSliderRange();
        _doc.PopupWidth = Math.Clamp(_doc.PopupWidth, min, max);
        _doc.PopupHeight = Math.Clamp(_doc.PopupHeight, min, max);
        NotifyDocumentChanged();
    }

    /// <summary>
    /// Width and height are stored as given here; they are clamped only when the unit changes.
    /// </summary>
    private void OnPopupWidthChanged(double val) { _doc.PopupWidth = val; NotifyDocumentChanged(); }
    private void OnPopupHeightChanged(double val) { _doc.PopupHeight = val; NotifyDocumentChanged(); }
    private void OnPopupWidthAutoChanged(bool val) { _doc.PopupWidthAuto = val; NotifyDocumentChanged(); }
    private void OnPopupHeightAutoChanged(bool val) { _doc.PopupHeightAuto = val; NotifyDocumentChanged(); }
    /// <summary>
    /// Border width and radius are rounded to whole numbers, and these values are not clamped.
    /// </summary>
    private void OnPopupBorderWidthChanged(double val) { _doc.PopupBorderWidth = (int)Math.Round(val); NotifyDocumentChanged(); }
    private void OnPopupBorderColorChanged(string val) { _doc.PopupBorderColor = val; NotifyDocumentChanged(); }
    private void OnPopupBorderRadiusChanged(double val) { _doc.PopupBorderRadius = (int)Math.Round(val); NotifyDocumentChanged(); }
    private void OnPopupIsModalChanged(bool val) { _doc.PopupIsModal = val; NotifyDocumentChanged(); }
    private void OnPopupHideHeaderChanged(bool val) { _doc.PopupHideHeader = val; NotifyDocumentChanged(); }

    // ── GPP dropdown label helpers ─────────────────────────────────────────

    private string RenderLocationLabel(GdprRenderLocation loc) => loc switch
    {
        GdprRenderLocation.BottomBanner     => L("LandingPage_GdprRenderBottomBanner",   "Bottom banner"),
        GdprRenderLocation.TopBanner        => L("LandingPage_GdprRenderTopBanner",      "Top banner"),
        GdprRenderLocation.CenterModal      => L("LandingPage_GdprRenderCenterModal",    "Center modal"),
        GdprRenderLocation.BottomLeftCorner => L("LandingPage_GdprRenderBottomLeftCorner",  "Bottom-left corner"),
        GdprRenderLocation.BottomRightCorner => L("LandingPage_GdprRenderBottomRightCorner", "Bottom-right corner"),
        _ => loc.ToString()
    };
    /// <summary>
    /// The label list follows enum declaration order, so a dropdown built from it lines up with the
    /// enum values.
    /// </summary>
    private List<string> GdprRenderLocationLabels() => [.. Enum.GetValues<GdprRenderLocation>().Select(RenderLocationLabel)];
    /// <summary>
    /// Labels are mapped back by comparing each value's label, so the match must be exact. An
    /// unmatched label returns the enum's default (zero) value.
    /// </summary>
    private GdprRenderLocation ParseRenderLocationLabel(string label) =>
        Enum.GetValues<GdprRenderLocation>().FirstOrDefault(v => RenderLocationLabel(v) == label);

    /// <summary>
    /// Only None goes through L; brand names are returned as literal text.
    /// </summary>
    private string ProviderLabel(GdprExternalProvider p) => p switch
    {
        GdprExternalProvider.None               => L("LandingPage_GdprProviderNone", "None"),
        GdprExternalProvider.OneTrust            => "OneTrust",
        GdprExternalProvider.CookieBot           => "CookieBot",
        GdprExternalProvider.CookieInformation   => "Cookie Information",
        GdprExternalProvider.Ecomply             => "Ecomply",
        GdprExternalProvider.TrustArc            => "TrustArc",
        GdprExternalProvider.HubSpot             => "HubSpot",
        _ => p.ToString()
    };
    /// <summary>
    /// The provider list follows the same order-preserving pattern as GdprRenderLocationLabels.
    /// </summary>
    private List<string> GdprProviderLabels() => [.. Enum.GetValues<GdprExternalProvider>().Select(ProviderLabel)];
    /// <summary>
    /// An unmatched provider label also returns the enum's default value, and duplicate labels
    /// resolve to the first enum value.
    /// </summary>
    private GdprExternalProvider ParseProviderLabel(string label) =>
        Enum.GetValues<GdprExternalProvider>().FirstOrDefault(v => ProviderLabel(v) == label);

    /// <summary>
    /// Unlisted categories fall back to the enum member name.
    /// </summary>
    private string ConsentCategoryLabel(GdprConsentCategory cat) => cat switch
    {
        GdprConsentCategory.Necessary  => L("LandingPage_GdprCatNecessary",  "Necessary"),
        GdprConsentCategory.Functional => L("LandingPage_GdprCatFunctional", "Functional"),
        GdprConsentCategory.Analytics  => L("LandingPage_GdprCatAnalytics",  "Analytics"),
        GdprConsentCategory.Marketing  => L("LandingPage_GdprCatMarketing",  "Marketing"),
        _ => cat.ToString()
    };

    /// <summary>
    /// Badge labels follow the same pattern, and unlisted badges also fall back to ToString.
    /// </summary>
    private string FrameworkLabel(GdprFrameworkBadge fw) => fw switch
    {
        GdprFrameworkBadge.DataPrivacyFramework => L("LandingPage_GdprFwDpf",  "Data Privacy Framework"),
        GdprFrameworkBadge.IsoIec27701          => L("LandingPage_GdprFwIso",  "ISO/IEC 27701"),
        GdprFrameworkBadge.IabTcf               => L("LandingPage_GdprFwIab",  "IAB TCF (display only)"),
        GdprFrameworkBadge.IcoUk                => L("LandingPage_GdprFwIcoUk","ICO (UK)"),
        _ => fw.ToString()
    };
}
