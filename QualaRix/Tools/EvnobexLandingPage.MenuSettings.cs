/*
 * Editor-side handlers for a landing page's navigation menu, its section and sub-component tree
 * renames, and its page tabs, all acting on the shared _doc and _tabs state. A page either uses
 * its own menu or inherits one from another open tab. That choice travels through the UI as
 * display labels ("Inherit from: <title>"), which are parsed back by matching titles. Menu items
 * keep contiguous Order values that are renumbered after removals and moves. Anchor links bind an
 * item to a section or sub-component by Id and store its TrackingId as the target, and the JS
 * anchor picker calls back into OnMenuAnchorPicked. Most mutations end with NotifyDocumentChanged,
 * and the style builders read EffectiveMenu() to produce inline and container-query CSS for the
 * preview.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Produces the label for the current source in the same format MenuSourceOptions uses, so the
    /// dropdown value matches one of its options. It falls back to the self label when the id is
    /// blank or when no open tab holds a document with that id.
    /// </summary>
    private string CurrentMenuSourceLabel()
    {
        var srcId = _doc.Menu.MenuSourcePageId;
        if (string.IsNullOrWhiteSpace(srcId)) return _menuSourceSelfLabel;
        var tab = _tabs.FirstOrDefault(t => t.Document.Id == srcId);
        if (tab is null) return _menuSourceSelfLabel;
        var title = tab.Document.Metadata.Title;
        return "Inherit from: " + (string.IsNullOrWhiteSpace(title) ? "(untitled page)" : title);
    }

    /// <summary>
    /// Self label comes first, then one entry per candidate tab. Tabs with equal titles, or several
    /// untitled ones, produce identical labels.
    /// </summary>
    private List<string> MenuSourceOptions()
    {
        var opts = new List<string> { _menuSourceSelfLabel };
        foreach (var t in MenuSourceCandidateTabs())
        {
            var title = t.Document.Metadata.Title;
            opts.Add("Inherit from: " + (string.IsNullOrWhiteSpace(title) ? "(untitled page)" : title));
        }
        return opts;
    }

    /// <summary>
    /// Reverses the label mapping by stripping the prefix and comparing the rest with each
    /// candidate's display title. The first match wins, so duplicate titles resolve to the earliest
    /// candidate. No match stores null, the same as choosing self. A label that is neither self nor
    /// prefixed leaves the source unchanged but still notifies.
    /// </summary>
    private void OnMenuSourceChanged(string label)
    {
        if (string.IsNullOrWhiteSpace(label) || label == _menuSourceSelfLabel)
        {
            _doc.Menu.MenuSourcePageId = null;
        }
        else if (label.StartsWith("Inherit from: ", StringComparison.Ordinal))
        {
            var name = label["Inherit from: ".Length..];
            var match = MenuSourceCandidateTabs().FirstOrDefault(t =>
                (string.IsNullOrWhiteSpace(t.Document.Metadata.Title) ? "(untitled page)" : t.Document.Metadata.Title) == name);
            _doc.Menu.MenuSourcePageId = match?.Document.Id;
        }
        NotifyDocumentChanged();
    }

    private void AddMenuItem()
    {
        // The new order is one past the current maximum, not the count, so it can't collide when
        // orders have gaps. Example: orders 0, 1, 4 give maxOrder 5 and label "Item 6". An empty
        // list gives order 0 and "Item 1".
        var maxOrder = _doc.Menu.Items.Count == 0 ? 0 : _doc.Menu.Items.Max(i => i.Order) + 1;
        var item = new LandingPageMenuItem { Label = $"Item {maxOrder + 1}", Order = maxOrder };
        _doc.Menu.Items.Add(item);
        // The new item opens in edit mode straight away.
        _editingMenuItemId = item.Id;
        NotifyDocumentChanged();
    }

    private void RemoveMenuItem(string id)
    {
        // Removes every item with this id, drops the edit state if it pointed at the removed item,
        // then renumbers the rest 0..n-1 in their existing order so Order stays contiguous.
        _doc.Menu.Items.RemoveAll(i => i.Id == id);
        if (_editingMenuItemId == id) _editingMenuItemId = null;
        var order = 0;
        foreach (var i in _doc.Menu.Items.OrderBy(x => x.Order)) i.Order = order++;
        NotifyDocumentChanged();
    }

    private void MoveMenuItem(string id, int delta)
    {
        // Works on a copy sorted by Order, so list position and Order may differ in
        // _doc.Menu.Items.
        var ordered = _doc.Menu.Items.OrderBy(i => i.Order).ToList();
        var idx = ordered.FindIndex(i => i.Id == id);
        // An unknown id or a target outside the list is a silent no-op with no change
        // notification.
        if (idx < 0) return;
        var newIdx = idx + delta;
        if (newIdx < 0 || newIdx >= ordered.Count) return;
        (ordered[idx], ordered[newIdx]) = (ordered[newIdx], ordered[idx]);
        // Rewrites every Order to its index, which also closes any gaps.
        for (var i = 0; i < ordered.Count; i++) ordered[i].Order = i;
        NotifyDocumentChanged();
    }

    private void OnMenuItemLabelChanged(LandingPageMenuItem item, string v) { item.Label = v; NotifyDocumentChanged(); }
    private void OnMenuItemIconChanged(LandingPageMenuItem item, string v) { item.Icon = v; NotifyDocumentChanged(); }
    private void OnMenuItemLinkTypeChanged(LandingPageMenuItem item, string label)
    {
        // Target and linked component are cleared because a value entered for one link type has no
        // meaning for another.
        item.LinkType = LabelToMenuLinkType(label);
        item.LinkTarget = "";
        item.LinkedComponentId = "";
        NotifyDocumentChanged();
    }

    private void OnMenuItemLinkTargetChanged(LandingPageMenuItem item, string v)
    {
        if (item.LinkType != MenuLinkType.Anchor)
        {
            item.LinkTarget = v;
            NotifyDocumentChanged();
            return;
        }

        // Anchor link: try to resolve/bind by matching TrackingId against the document. If matched,
        // re-bind LinkedComponentId so it survives renames; otherwise keep the raw value.
        var trimmed = (v ?? "").Trim().TrimStart('#');
        // Whitespace and any leading '#' characters are already removed, so "#pricing" and
        // "pricing" resolve alike. FindByTrackingId also ignores case.
        var match = FindByTrackingId(trimmed);
        if (match is not null)
        {
            item.LinkedComponentId = match.Value.Id;
            item.LinkTarget = trimmed;
        }
        else if (!string.IsNullOrEmpty(item.LinkedComponentId) && !string.IsNullOrEmpty(trimmed))
        {
            // Author typed a new value for the already linked component — apply it.
            ApplyTrackingIdToComponent(item.LinkedComponentId, trimmed);
            // The component's TrackingId now equals the typed value, so the link still resolves
            // through LinkedComponentId.
            item.LinkTarget = trimmed;
        }
        else
        {
            // No match and no binding, or an empty value. In the empty case any existing
            // LinkedComponentId is kept while the target becomes empty.
            item.LinkTarget = trimmed;
        }
        NotifyDocumentChanged();
    }

    private async Task ToggleAnchorPicker(LandingPageMenuItem item)
    {
        // Nothing happens until the JS module is loaded.
        if (_jsModule is null) return;
        // Only one picker is active at a time. Clicking the same item again closes it, and picking
        // a different item first disposes the open picker, then initialises one for the new item.
        if (_activeAnchorPickerMenuItemId == item.Id)
        {
            await _jsModule.InvokeVoidAsync("disposeAnchorPicker", _editorId);
            _activeAnchorPickerMenuItemId = null;
            return;
        }

        if (_activeAnchorPickerMenuItemId is not null)
            await _jsModule.InvokeVoidAsync("disposeAnchorPicker", _editorId);

        await _jsModule.InvokeVoidAsync("initAnchorPicker", _editorId, item.Id);
        _activeAnchorPickerMenuItemId = item.Id;
    }

    [JSInvokable]
    public void OnMenuAnchorPicked(string menuItemId, string sectionId, string subComponentId, string existingTrackingId)
    {
        // Called from JS when the author clicks a component in the preview. An unknown item id is
        // ignored, and so is a report with no component.
        var item = _doc.Menu.Items.FirstOrDefault(m => m.Id == menuItemId);
        if (item is null) return;

        // Prefer sub-component if both got reported.
        var componentId = !string.IsNullOrEmpty(subComponentId) ? subComponentId : sectionId;
        if (string.IsNullOrEmpty(componentId)) return;

        // When the picked component has no TrackingId, a new one is generated and written onto
        // that component so the link target exists on it.
        var trackingId = (existingTrackingId ?? "").Trim();
        if (string.IsNullOrEmpty(trackingId))
        {
            trackingId = GenerateTrackingId(componentId);
            ApplyTrackingIdToComponent(componentId, trackingId);
        }

        item.LinkedComponentId = componentId;
        item.LinkTarget = trackingId;
        // Clearing the active picker id lets ToggleAnchorPicker start a fresh picker next time
        // instead of treating this item as open.
        _activeAnchorPickerMenuItemId = null;
        NotifyDocumentChanged();
        // A JS-invoked method can run outside the renderer's context, so the re-render is
        // dispatched through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private string GenerateTrackingId(string componentId)
    {
        // Slug the component's label when available so the fragment is readable in the URL;
        // fall back to a generic prefix otherwise. Append a numeric suffix on collision.
        var fallback = "anchor";
        // Section ids are searched before sub-component ids. A blank label falls back to the
        // section type name or the sub-component type.
        var section = _doc.Sections.FirstOrDefault(s => s.Id == componentId);
        if (section is not null)
            fallback = SlugifyTrackingId(string.IsNullOrWhiteSpace(section.Label) ? section.SectionType.ToString() : section.Label);
        else
        {
            var sub = _doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(c => c.Id == componentId);
            if (sub is not null)
                fallback = SlugifyTrackingId(string.IsNullOrWhiteSpace(sub.Label) ? sub.SubComponentType : sub.Label);
        }
        // A slug can come out empty, for example from a label made only of punctuation, so
        // "anchor" is used again.
        if (string.IsNullOrWhiteSpace(fallback)) fallback = "anchor";

        // Collisions are checked without regard to case against every TrackingId in the document.
        // Example: "Pricing Plans" gives "pricing-plans"; if that is taken, "pricing-plans-2",
        // then "-3" and so on until one is free.
        var existing = new HashSet<string>(AllTrackingIds(), StringComparer.OrdinalIgnoreCase);
        if (!existing.Contains(fallback)) return fallback;

        var n = 2;
        while (existing.Contains($"{fallback}-{n}")) n++;
        return $"{fallback}-{n}";
    }

    private static string SlugifyTrackingId(string s)
    {
        var sb = new StringBuilder();
        // Letters and digits, Unicode included, are kept. Each run of other characters becomes one
        // hyphen, and none is added at the start because the builder is still empty then. Example:
        // " Hello, World! " gives "hello-world".
        foreach (var ch in (s ?? "").Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(ch)) sb.Append(ch);
            else if (sb.Length > 0 && sb[^1] != '-') sb.Append('-');
        }
        while (sb.Length > 0 && sb[^1] == '-') sb.Length--;
        return sb.ToString();
    }

    private IEnumerable<string> AllTrackingIds()
    {
        // Yields lazily, sections before their sub-components, skipping blank ids. Duplicates are
        // yielded as they occur, and the caller's HashSet removes them.
        foreach (var s in _doc.Sections)
        {
            if (!string.IsNullOrWhiteSpace(s.TrackingId)) yield return s.TrackingId;
            foreach (var c in s.SubComponents)
                if (!string.IsNullOrWhiteSpace(c.TrackingId)) yield return c.TrackingId;
        }
    }

    private void ApplyTrackingIdToComponent(string componentId, string trackingId)
    {
        var section = _doc.Sections.FirstOrDefault(s => s.Id == componentId);
        // A section whose id matches returns early, so sub-components are searched only when no
        // section has the id. An unknown id changes nothing.
        if (section is not null) { section.TrackingId = trackingId; return; }
        var sub = _doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(c => c.Id == componentId);
        if (sub is not null) sub.TrackingId = trackingId;
    }

    /// <summary>Resolves a TrackingId to its section or sub-component.</summary>
    private (string Id, string Kind, string Label)? FindByTrackingId(string? trackingId)
    {
        // The input is normalised the same way as in OnMenuItemLinkTargetChanged. Sections win
        // over sub-components when both carry the same id. Kind is "section" or "element", and a
        // blank label falls back to the type name.
        var t = (trackingId ?? "").Trim().TrimStart('#');
        if (string.IsNullOrEmpty(t)) return null;

        var sec = _doc.Sections.FirstOrDefault(s => string.Equals(s.TrackingId, t, StringComparison.OrdinalIgnoreCase));
        if (sec is not null)
            return (sec.Id, "section", string.IsNullOrWhiteSpace(sec.Label) ? sec.SectionType.ToString() : sec.Label);

        var sub = _doc.Sections.SelectMany(s => s.SubComponents)
            .FirstOrDefault(c => string.Equals(c.TrackingId, t, StringComparison.OrdinalIgnoreCase));
        if (sub is not null)
            return (sub.Id, "element", string.IsNullOrWhiteSpace(sub.Label) ? sub.SubComponentType : sub.Label);

        return null;
    }

    private string? GetBoundComponentLabel(string? componentId)
    {
        // Same label fallbacks as FindByTrackingId, but looked up by component Id. The result is
        // null when the id is empty or the component no longer exists.
        if (string.IsNullOrEmpty(componentId)) return null;
        var sec = _doc.Sections.FirstOrDefault(s => s.Id == componentId);
        if (sec is not null) return string.IsNullOrWhiteSpace(sec.Label) ? sec.SectionType.ToString() : sec.Label;
        var sub = _doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(c => c.Id == componentId);
        if (sub is not null) return string.IsNullOrWhiteSpace(sub.Label) ? sub.SubComponentType : sub.Label;
        return null;
    }

    private void OnTabRenameKeyDown(KeyboardEventArgs e, LandingPageTab tab)
    {
        // Escape drops the edit without saving and only re-renders.
        if (e.Key == "Enter") CommitTabRename(tab);
        else if (e.Key == "Escape") { _editingTabIdValue = null; StateHasChanged(); }
    }

    private void BeginSectionRename(LandingPageSection sec)
    {
        // Sections and sub-components share _renamingTreeNodeId, so only one tree node is in
        // rename mode at a time, and starting another replaces the draft.
        if (ReadOnly) return;
        _renamingTreeNodeId = sec.Id;
        _renameDraft = sec.Label ?? string.Empty;
        // The flag tells the next render to focus the rename input.
        _focusRenameInputOnNextRender = true;
        StateHasChanged();
    }

    private void CommitSectionRename(LandingPageSection sec)
    {
        // Applies only while this node is the one being renamed, so a commit arriving after
        // Escape, or after another node began renaming, changes nothing.
        if (_renamingTreeNodeId != sec.Id) return;
        var trimmed = _renameDraft.Trim();
        // A blank draft keeps the old label but still ends rename mode and notifies.
        if (!string.IsNullOrEmpty(trimmed)) sec.Label = trimmed;
        _renamingTreeNodeId = null;
        NotifyDocumentChanged();
    }

    private void OnSectionRenameKeyDown(KeyboardEventArgs e, LandingPageSection sec)
    {
        // Escape leaves the label untouched and only re-renders.
        if (e.Key == "Enter") CommitSectionRename(sec);
        else if (e.Key == "Escape") { _renamingTreeNodeId = null; StateHasChanged(); }
    }

    private void BeginSubComponentRename(LandingPageSubComponent sc)
    {
        // Shares the single rename slot with sections, so this replaces any section rename in
        // progress.
        if (ReadOnly) return;
        _renamingTreeNodeId = sc.Id;
        _renameDraft = sc.Label ?? string.Empty;
        _focusRenameInputOnNextRender = true;
        StateHasChanged();
    }

    private void CommitSubComponentRename(LandingPageSubComponent sc)
    {
        // Same guard as CommitSectionRename.
        if (_renamingTreeNodeId != sc.Id) return;
        var trimmed = _renameDraft.Trim();
        // A blank draft keeps the old label.
        if (!string.IsNullOrEmpty(trimmed)) sc.Label = trimmed;
        _renamingTreeNodeId = null;
        NotifyDocumentChanged();
    }

    private void OnSubComponentRenameKeyDown(KeyboardEventArgs e, LandingPageSubComponent sc)
    {
        // Escape cancels without saving.
        if (e.Key == "Enter") CommitSubComponentRename(sc);
        else if (e.Key == "Escape") { _renamingTreeNodeId = null; StateHasChanged(); }
    }

    // --- Tabs ---

    private void SwitchTab(Guid tabId)
    {
        // Re-selecting the active tab does nothing. Otherwise state is saved before the active id
        // changes and restored after it.
        if (tabId == _activeTabId) return;
        SaveTabState();
        _activeTabId = tabId;
        RestoreTabState();
        StateHasChanged();
    }

    private void CloseTab(Guid tabId)
    {
        // The last tab is never closed, and neither is the last tab whose behaviour is Page.
        if (_tabs.Count <= 1) return;
        var tab = _tabs.FirstOrDefault(t => t.Id == tabId);
        if (tab is null) return;
        // Keep at least one Page tab.
        if (tab.Document.Behavior == LandingPageBehavior.Page &&
            _tabs.Count(t => t.Document.Behavior == LandingPageBehavior.Page) <= 1) return;

        var idx = _tabs.IndexOf(tab);
        var deletedDocId = tab.Document.Id;
        _tabs.Remove(tab);
        // Tabs that inherited their menu from the closed document revert to their own menu.
        foreach (var t in _tabs)
            if (t.Document.Menu.MenuSourcePageId == deletedDocId) t.Document.Menu.MenuSourcePageId = null;

        if (tabId == _activeTabId)
        {
            // The tab that slid into the closed index becomes active, or the new last tab.
            // Example: closing index 2 of 3 gives min(2, 1) = 1.
            var newIdx = Math.Min(idx, _tabs.Count - 1);
            _activeTabId = _tabs[newIdx].Id;
            RestoreTabState();
        }
        NotifyDocumentChanged();
    }

    // --- Menu style settings (bound directly to _doc.Menu) ---

    private void OnPageLayoutChanged(string label) { _doc.Menu.Layout = LabelToLayout(label); NotifyDocumentChanged(); }
    private void OnMenuMobileModeChanged(string label) { _doc.Menu.MobileMode = LabelToMobileMode(label); NotifyDocumentChanged(); }
    /// <summary>
    /// Breakpoint is clamped to 320..1400, so 1500.7 becomes 1400 and 200 becomes 320. The other
    /// numeric setters truncate with an int cast and don't clamp.
    /// </summary>
    private void OnMenuBreakpointChanged(double v) { _doc.Menu.BreakpointPx = Math.Clamp((int)v, 320, 1400); NotifyDocumentChanged(); }
    private void OnMenuWidthChanged(double v) { _doc.Menu.WidthPx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuHeightChanged(double v) { _doc.Menu.HeightPx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuPaddingChanged(double v) { _doc.Menu.PaddingPx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuMarginChanged(double v) { _doc.Menu.MarginPx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuFontSizeChanged(double v) { _doc.Menu.FontSizePx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuFontStyleChanged(string v) { _doc.Menu.FontStyle = v; NotifyDocumentChanged(); }
    private void OnMenuFontColorChanged(string v) { _doc.Menu.FontColor = v; NotifyDocumentChanged(); }
    private void OnMenuBackgroundColorChanged(string v) { _doc.Menu.BackgroundColor = v; NotifyDocumentChanged(); }
    private void OnMenuLinkTargetChanged(string v) { _doc.Menu.LinkTarget = v; NotifyDocumentChanged(); }
    private void OnMenuStickyChanged(bool v) { _doc.Menu.Sticky = v; NotifyDocumentChanged(); }
    private void OnMenuHeaderAboveChanged(bool v) { _doc.Menu.HeaderAboveLeftMenu = v; NotifyDocumentChanged(); }
    private void OnMenuItemLeftPaddingChanged(double v) { _doc.Menu.ItemLeftPaddingPx = (int)v; NotifyDocumentChanged(); }
    private void OnMenuActiveHighlightEnabledChanged(bool v) { _doc.Menu.ActiveHighlightEnabled = v; NotifyDocumentChanged(); }
    private void OnMenuActiveFontStyleChanged(string v) { _doc.Menu.ActiveFontStyle = v; NotifyDocumentChanged(); }
    private void OnMenuActiveFontColorChanged(string v) { _doc.Menu.ActiveFontColor = v; NotifyDocumentChanged(); }
    private void OnMenuActiveBackgroundColorChanged(string v) { _doc.Menu.ActiveBackgroundColor = v; NotifyDocumentChanged(); }
    private void OnMenuActiveLeftPaddingChanged(double v) { _doc.Menu.ActiveLeftPaddingPx = (int)v; NotifyDocumentChanged(); }

    private string BuildMenuItemLinkStyle(bool isActive)
    {
        // Reads EffectiveMenu(), not _doc.Menu directly.
        var menu = EffectiveMenu();
        var sb = new StringBuilder();
        // Padding is a base of 12 plus the item padding, plus the active padding for the active
        // item, and is emitted only when the sum is positive. Example: item 8 and active 4 give
        // 24px active and 20px inactive.
        var totalPad = menu.ItemLeftPaddingPx + (isActive ? menu.ActiveLeftPaddingPx : 0);
        if (totalPad > 0) sb.Append($"padding-left:{12 + totalPad}px;");
        if (isActive)
        {
            // Colour strings are inserted into the CSS as entered.
            if (!string.IsNullOrWhiteSpace(menu.ActiveBackgroundColor)) sb.Append($"background-color:{menu.ActiveBackgroundColor};");
            if (!string.IsNullOrWhiteSpace(menu.ActiveFontColor)) sb.Append($"color:{menu.ActiveFontColor};");
            sb.Append(BuildFontStyleCss(menu.ActiveFontStyle));
        }
        return sb.ToString();
    }

    /// <summary>Translates a font style value (e.g. "lighter italic" / "italic bold") into CSS font-style / font-weight declarations.</summary>
    private static string BuildFontStyleCss(string? value)
    {
        // Example: "italic bold" gives "font-style:italic;font-weight:bold;". A style of only
        // "normal" yields nothing, but "normal italic" still yields italic.
        if (string.IsNullOrWhiteSpace(value)) return "";
        var lower = value.Trim().ToLowerInvariant();
        if (lower == "normal") return "";
        var sb = new StringBuilder();
        // Italic is tested before oblique, so a value containing both gives italic.
        if (Regex.IsMatch(lower, @"\bitalic\b")) sb.Append("font-style:italic;");
        else if (Regex.IsMatch(lower, @"\boblique\b")) sb.Append("font-style:oblique;");
        // A numeric weight from 100 to 900 overrides the keywords, and \b stops "bold" from
        // matching inside "bolder".
        var hundreds = Regex.Match(lower, @"\b([1-9]00)\b");
        if (hundreds.Success) sb.Append($"font-weight:{hundreds.Value};");
        else if (Regex.IsMatch(lower, @"\bbolder\b")) sb.Append("font-weight:bolder;");
        else if (Regex.IsMatch(lower, @"\blighter\b")) sb.Append("font-weight:lighter;");
        else if (Regex.IsMatch(lower, @"\bbold\b")) sb.Append("font-weight:bold;");
        return sb.ToString();
    }

    /// <summary>Builds scoped CSS for the editor preview frame's responsive menu behaviors,
    /// applied below the menu's <c>BreakpointPx</c>.</summary>
    private string BuildMenuScopedCss()
    {
        // The breakpoint goes into a container query, and doubled braces are literal braces in
        // this interpolated verbatim string. The rules apply at container widths up to the
        // breakpoint and select on frame classes for layout, mobile mode and the open state. Top
        // layout turns into a hamburger whatever the mobile mode is.
        var bp = EffectiveMenu().BreakpointPx;
        return $@"
@container (max-width: {bp}px) {{
    /* LeftMenu + Hamburger → top bar with unfoldable menu */
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger {{
        display: flex !important; flex-direction: column !important;
        grid-template-columns: 1fr !important; grid-template-areas: none !important;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger > .evnobex-lp-page-content {{
        display: block !important; min-width: 0; width: 100%;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger .evnobex-lp-menu-left {{
        width: 100% !important; min-height: 0 !important; height: 56px; flex-direction: row;
        overflow: visible; position: relative; flex-shrink: 0; grid-area: auto !important;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger .evnobex-lp-menu-left .evnobex-lp-menu-hamburger {{ display: flex; }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger .evnobex-lp-menu-left .evnobex-lp-menu-items {{
        display: none; position: absolute; top: 100%; left: 0; right: 0; flex-direction: column;
        background: inherit; padding: 8px; z-index: 50; box-shadow: 0 4px 12px rgba(0,0,0,0.15);
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-hamburger.evnobex-lp-menu-open .evnobex-lp-menu-items {{ display: flex; }}

    /* LeftMenu + BottomBar → menu pinned to bottom (sticky in production scroll, end of frame in editor) */
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar {{
        display: flex !important; flex-direction: column !important;
        grid-template-columns: 1fr !important; grid-template-areas: none !important;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar > .evnobex-lp-page-content {{
        display: block !important; min-width: 0; width: 100%; order: 1;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar .evnobex-lp-menu-left {{
        order: 2; width: 100% !important; min-height: 0 !important; height: 64px;
        position: sticky; bottom: 0;
        flex-direction: row; border-top: 1px solid rgba(0,0,0,0.08); padding: 4px 0 !important;
        grid-area: auto !important; flex-shrink: 0; box-sizing: border-box;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar .evnobex-lp-menu-left .evnobex-lp-menu-hamburger {{ display: none; }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar .evnobex-lp-menu-left .evnobex-lp-menu-items {{
        display: flex; flex-direction: row; justify-content: space-around; width: 100%; gap: 0;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar .evnobex-lp-menu-left .evnobex-lp-menu-item a {{
        flex-direction: column; gap: 2px; padding: 4px 8px; text-align: center; font-size: 0.75rem;
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-left.evnobex-lp-menu-mobile-bottombar .evnobex-lp-menu-left .evnobex-lp-menu-icon {{ font-size: 1.2rem; }}

    /* TopMenu → hamburger topbar with unfoldable menu (regardless of MobileMode since TopMenu is already horizontal) */
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-top .evnobex-lp-menu-top {{ position: relative; }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-top .evnobex-lp-menu-top .evnobex-lp-menu-hamburger {{ display: flex; }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-top .evnobex-lp-menu-top .evnobex-lp-menu-items {{
        display: none; position: absolute; top: 100%; left: 0; right: 0; flex-direction: column;
        background: inherit; padding: 8px; z-index: 50; box-shadow: 0 4px 12px rgba(0,0,0,0.15);
    }}
    .evnobex-lp-viewport-frame.evnobex-lp-menu-layout-top.evnobex-lp-menu-open .evnobex-lp-menu-top .evnobex-lp-menu-items {{ display: flex; }}
}}
";
    }
}
