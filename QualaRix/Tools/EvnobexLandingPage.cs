/*
 * Holds the lifecycle, mode switching, selection, grid cell, spacing, image size and layout
 * handlers of the landing page editor. OnParametersSet builds the editor tabs from the bound
 * project, from serialized initial data or from a blank project, then resolves templates, palette
 * colours and theme CSS. OnAfterRenderAsync imports the JavaScript module on the first render and
 * attaches either edit or view behaviours; on later renders it keeps toolbars, sliders, grid
 * handlers and highlighting in step with the selection. The selection methods share
 * _selectedComponentId, _selectedSectionId, _selectedSection and the grid/cell fields, and the
 * property handlers find their target through them before calling NotifyDocumentChanged.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;

#nullable enable
namespace Evnobex.Components.Tools
{
    /// <summary>
    /// A full-featured landing page builder component with edit, view, and split modes.
    /// Uses an integrated HTML code editor as the single source of truth.
    /// Drag-and-drop, keyboard shortcuts, and inline text editing are handled by JavaScript.
    /// </summary>
    public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        #region Lifecycle

        /// <summary>
        /// A bound Value wins over everything else, but tabs are rebuilt only when it is a
        /// different instance from _project, so re-rendering with the same object leaves the open
        /// tabs alone.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Load from Value if provided
            if (Value != null && !ReferenceEquals(Value, _project))
                BuildTabsFromProject(Value);
            else if (_tabs.Count == 0)
            {
                // Start with one blank tab
                var blank = new LandingPageProject { Pages = [new LandingPageDocument()] };
                // Runs only while no tabs exist and no Value is bound, so the editor always starts
                // with one tab holding one empty page.
                BuildTabsFromProject(blank);
            }

            // Load the initial .bptl data when no Value is given and the document is still empty
            if (Value is null && InitialBptlData is { Length: > 0 } && _tabs.Count == 1 && _doc.Sections.Count == 0)
            {
                // Serialized data is applied only to an untouched editor: no bound Value, exactly
                // one tab, and no sections in the current document. A null result from
                // deserialization keeps the blank tab.
                var fromUrl = BptlSerializer.DeserializeProject(InitialBptlData!);
                if (fromUrl is not null)
                    BuildTabsFromProject(fromUrl);
            }

            // Supplied Templates replace the built-in set entirely rather than adding to it.
            _templates = Templates ?? LandingPageTemplates.GetAll();

            // Blank palette entries are dropped and at most 18 are kept, in dictionary order; for
            // example 20 entries with 3 blanks give 17 colours. A null or empty palette yields
            // null.
            _paletteColorList = ColorPalette is { Count: > 0 }
                ? [.. ColorPalette.Values.Where(v => !string.IsNullOrWhiteSpace(v)).Take(18)]
                : null;

            // Rebuild content theme CSS only when the theme key changes.
            if (!string.IsNullOrWhiteSpace(PageTheme) && _activeContentTheme != PageTheme)
            {
                // Theme CSS is rebuilt only when PageTheme changes, and with isolation on, a
                // portable copy is stored on the document itself.
                _activeContentTheme = PageTheme;
                RebuildContentThemeCss();
                if (ContentThemeIsolation)
                    _doc.ContentThemeCss = BuildPortableThemeCss();
            }
            else if (ContentThemeIsolation && string.IsNullOrEmpty(_contentThemeCss))
            {
                // Covers isolation being on while no theme CSS has been built yet, such as when
                // PageTheme is blank or unchanged.
                RebuildContentThemeCss();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The module is imported only on the first render; until this await completes
                // _jsModule is null, which is why every later JS call checks it first.
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/QualaRix/js/evnobexLandingPage.js");

                // The reference is handed to init so the script can call back into this component
                // instance.
                var dotNetRef = DotNetObjectReference.Create(this);
                await _jsModule.InvokeVoidAsync("init", _editorId, dotNetRef);

                // Edit mode gets the same set of behaviours that SetMode attaches when switching
                // into edit mode.
                if (Mode == LandingPageMode.Edit)
                {
                    await _jsModule.InvokeVoidAsync("initDragDrop", _editorId);
                    await _jsModule.InvokeVoidAsync("initKeyboard", _editorId);
                    await _jsModule.InvokeVoidAsync("initInlineEditing", _editorId);
                    await _jsModule.InvokeVoidAsync("initPanelResize", _editorId);
                    await _jsModule.InvokeVoidAsync("initSectionsPanelResize", _editorId);
                    await _jsModule.InvokeVoidAsync("initSidebarHoverSync", _editorId);
                }
                else
                {
                    // View mode only needs the observation and page lifecycle trackers
                    await _jsModule.InvokeVoidAsync("initObservationTracking", _editorId);
                    await _jsModule.InvokeVoidAsync("initPageLifecycle", _editorId);
                }

                // Auto-load initial .bptl from URL when no project Value or initial data is provided.
                if (!_initialBptlUrlAttempted
                    && Value is null
                    && (InitialBptlData is null || InitialBptlData.Length == 0)
                    && !string.IsNullOrWhiteSpace(InitialBptlUrl))
                {
                    // The flag makes this a single attempt, whatever the outcome of the load.
                    _initialBptlUrlAttempted = true;
                    await TryLoadInitialBptlFromUrl();
                }

                // Show template selector popup on first render when project is empty
                if (!_startupPopupShown
                    && Mode == LandingPageMode.Edit
                    && !ReadOnly
                    && EnableTemplateSelector
                    && IsProjectEmpty()
                    && _templates.Any(t => t.Behavior != LandingPageBehavior.Popup))
                {
                    // The popup needs an empty project in editable edit mode and at least one
                    // template whose Behavior is not Popup.
                    _startupPopupShown = true;
                    _showStartupTemplatePopup = true;
                    StateHasChanged();
                }
            }

            // Async CSS load for element-type views.
            if (_needsAsyncCssLoad && _jsModule != null && !string.IsNullOrEmpty(_elementSelector))
            {
                // The flag is cleared before the await so a render caused by the load does not
                // start it again.
                _needsAsyncCssLoad = false;
                await LoadElementCssFromDomAsync();
            }

            if (_focusRenameInputOnNextRender)
            {
                // Focus is attempted only while a tab or tree node is being renamed; otherwise the
                // flag stays set until one is.
                bool renaming = _editingTabIdValue is not null || _renamingTreeNodeId is not null;
                if (renaming)
                {
                    _focusRenameInputOnNextRender = false;
                    try { await _renameInputRef.FocusAsync(); }
                    catch { /* element may not be focusable yet */ }
                }
            }

            if (Mode == LandingPageMode.Edit && _jsModule != null)
            {
                // An empty string is sent when the selection has no format toolbar.
                var formatId = GetSelectedSubComponentIdForToolbar();
                try { await _jsModule.InvokeVoidAsync("positionFormatToolbars", _editorId, formatId ?? ""); }
                catch { /* toolbar navigation optional */ }
            }

            // Refresh element-level sliders (Text, Button) when selection changes.
            if (_jsModule != null && _selectedComponentId != _sliderMetricsSubId)
            {
                // The tracked id is updated before the refresh, because the refresh calls
                // StateHasChanged; the next render then sees matching ids and does not refresh
                // again.
                _sliderMetricsSubId = _selectedComponentId;
                await RefreshElementSliderMetrics();
            }

            // Re-attach grid resize handlers after every render in edit mode.
            if (Mode == LandingPageMode.Edit && _jsModule != null)
            {
                // Runs after every edit-mode render so handlers are re-attached to grid markup
                // produced by that render.
                try { await _jsModule.InvokeVoidAsync("setupGridResizeHandlers", _editorId); }
                catch { /* grid resize optional */ }
            }

            // Apply syntax highlighting to dirty JS editors.
            if (_jsModule != null && _showJsEditor)
            {
                // Each editor is highlighted only when its dirty flag is set, and the flag is
                // cleared before the call so a failure is not retried every render.
                if (_jsTopHighlightDirty)
                {
                    _jsTopHighlightDirty = false;
                    try { await _jsModule.InvokeVoidAsync("updateJsHighlight", _jsTopTextareaId, _jsTopHighlightId); }
                    catch { /* highlight optional */ }
                }
                if (_jsBottomHighlightDirty)
                {
                    _jsBottomHighlightDirty = false;
                    try { await _jsModule.InvokeVoidAsync("updateJsHighlight", _jsBottomTextareaId, _jsBottomHighlightId); }
                    catch { /* highlight optional */ }
                }
            }
        }

        /// <summary>
        /// Reads width % and font size px for a Text / Button sub-component element
        /// from the preview DOM and updates the slider fields.
        /// </summary>
        private async Task RefreshElementSliderMetrics()
        {
            // Without a module or a selection there is nothing to measure, and the sliders keep
            // their values.
            if (_jsModule == null || string.IsNullOrEmpty(_selectedComponentId))
                return;

            // Searches sections in order and stops at the first sub-component with the selected
            // id; a selected section id finds nothing and returns early.
            LandingPageSubComponent? sc = null;
            foreach (var sec in _doc.Sections)
            {
                sc = sec.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
                if (sc != null) break;
            }
            if (sc == null)
                return;

            // Any failure from the JS calls is swallowed, leaving the slider values as they were.
            try
            {
                if (sc.SubComponentType == "Text")
                {
                    // Selects the wrapper element rendered for this sub-component by its data
                    // attribute.
                    var selector = "[data-subcomponent-id=\"" + sc.Id + "\"]";

                    var w = await _jsModule.InvokeAsync<double>(
                        "getElementWidthPercent", _editorId, selector);
                    // Widths outside 1 to 100 percent are ignored rather than clamped.
                    if (w >= 1 && w <= 100)
                        _textWidthSliderValue = w;

                    // Use computed font size from inner typography element (h1-h6 / p)
                    var innerSelector = selector + " h1, " + selector + " h2, " + selector + " h3, "
                        + selector + " h4, " + selector + " h5, " + selector + " h6, " + selector + " p";
                    // The selector list matches any heading or paragraph inside the wrapper, so
                    // the font size comes from the actual typography element.
                    var fz = await _jsModule.InvokeAsync<double>(
                        "getComputedFontSizePx", _editorId, innerSelector);
                    // A result under 4px is treated as no match, and the wrapper's own computed
                    // size is read instead.
                    if (fz < 4)
                    {
                        // Fallback to wrapper element computed style
                        fz = await _jsModule.InvokeAsync<double>(
                            "getComputedFontSizePx", _editorId, selector);
                    }
                    // Font sizes outside 4 to 300px are ignored, so the slider keeps its previous
                    // value.
                    if (fz >= 4 && fz <= 300)
                        _fontSizeSliderValue = fz;
                }
                else if (sc.SubComponentType == "Button")
                {
                    // Buttons are measured with only the editor id, no selector, unlike Text.
                    var fz = await _jsModule.InvokeAsync<double>(
                        "getCurrentFontSizePx", _editorId);
                    if (fz >= 4 && fz <= 300)
                        _buttonFontSizeSliderValue = fz;
                }
                // Re-renders so the sliders show the values just read.
                StateHasChanged();
            }
            catch
            {
            }
        }

        /// <summary>Returns the sub-component id for the selected component when it owns a format toolbar.
        /// When a grid is selected, returns the grid id so the grid slider bar stays visible.</summary>
        private string? GetSelectedSubComponentIdForToolbar()
        {
            // No selection means no toolbar to position.
            if (string.IsNullOrEmpty(_selectedComponentId))
                return null;

            foreach (var sec in _doc.Sections)
            {
                var sc = sec.SubComponents.FirstOrDefault(s => s.Id == _selectedComponentId);
                // Only the listed content types own a toolbar; for example a selected Grid returns
                // its own id, while any other type returns null. A section id matches no
                // sub-component and falls through to null.
                if (sc != null)
                    return sc.SubComponentType is "Text" or "Grid" or "Button" or "Image" or "FeatureCard" or "PricingTier" or "TestimonialCard" or "CarouselItem"
                        ? sc.Id : null;
            }
            return null;
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribing stops culture changes from reaching a disposed component.
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged -= OnCultureChanged;

            // Timers and debounce tokens are stopped before the JS teardown.
            _htmlAutoSaveTimer?.Dispose();
            _cssAutoApplyTimer?.Dispose();
            _fieldDebounceTimer?.Cancel();
            _bgDebounceTimer?.Cancel();

            // JSDisconnectedException is ignored because the browser side is already gone; the
            // module is still released in its own try so it is disposed even when teardown fails
            // that way.
            if (_jsModule != null)
            {
                try
                {
                    await _jsModule.InvokeVoidAsync("disposeInlineEditing", _editorId);
                    await _jsModule.InvokeVoidAsync("disposeCssPicker", _editorId);
                    await _jsModule.InvokeVoidAsync("disposeKeyboard", _editorId);
                    await _jsModule.InvokeVoidAsync("disposePanelResize", _editorId);
                    await _jsModule.InvokeVoidAsync("disposeSectionsPanelResize", _editorId);
                    await _jsModule.InvokeVoidAsync("disposeObservationTracking", _editorId);
                    await _jsModule.InvokeVoidAsync("disposePageLifecycle", _editorId);
                    await _jsModule.InvokeVoidAsync("dispose", _editorId);
                }
                catch (JSDisconnectedException) { }
                try { await _jsModule.DisposeAsync(); }
                catch (JSDisconnectedException) { }
            }
        }
        #endregion

        #region Mode & Selection

        private async Task SetMode(LandingPageMode mode)
        {
            // The new mode is published to the parent before the JS behaviours are switched, and
            // the switch is skipped while the module is not yet loaded.
            Mode = mode;
            await ModeChanged.InvokeAsync(mode);
            if (_jsModule == null)
                return;

            if (mode == LandingPageMode.Edit)
            {
                // Requests a re-render before attaching the edit behaviours, after page lifecycle
                // and observation tracking are disposed.
                await InvokeAsync(StateHasChanged);
                await _jsModule.InvokeVoidAsync("disposePageLifecycle", _editorId);
                await _jsModule.InvokeVoidAsync("disposeObservationTracking", _editorId);
                await _jsModule.InvokeVoidAsync("initDragDrop", _editorId);
                await _jsModule.InvokeVoidAsync("initKeyboard", _editorId);
                await _jsModule.InvokeVoidAsync("initInlineEditing", _editorId);
                await _jsModule.InvokeVoidAsync("initPanelResize", _editorId);
                await _jsModule.InvokeVoidAsync("initSectionsPanelResize", _editorId);
                await _jsModule.InvokeVoidAsync("initSidebarHoverSync", _editorId);
            }
            else
            {
                // Leaving edit mode removes the resize, inline editing and keyboard behaviours and
                // starts the view-mode trackers.
                await _jsModule.InvokeVoidAsync("disposePanelResize", _editorId);
                await _jsModule.InvokeVoidAsync("disposeSectionsPanelResize", _editorId);
                await _jsModule.InvokeVoidAsync("disposeInlineEditing", _editorId);
                await _jsModule.InvokeVoidAsync("disposeKeyboard", _editorId);
                await _jsModule.InvokeVoidAsync("initObservationTracking", _editorId);
                await _jsModule.InvokeVoidAsync("initPageLifecycle", _editorId);
            }
        }

        private void SelectSection(string sectionId)
        {
            // Selection is ignored outside edit mode.
            if (Mode != LandingPageMode.Edit)
                return;

            _selectedSectionId = sectionId;
            _selectedGridId = null;
            _selectedCellIndex = null;
            _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
            // A section's id also serves as the selected component id, and any grid cell or field
            // selection is cleared.
            _selectedComponentId = sectionId;
            _selectedFieldKey = null;
            _propsTab = "components";
            _editingSliderField = null;
            ScrollToSection(sectionId);

            // On the CSS tab the method returns after loading CSS, so the HTML editor is not
            // reloaded.
            if (_sidebarTab == "css")
            {
                LoadCssEditorContent();
                return;
            }
            if (_sidebarTab == "html" && _htmlEditorMode == "selected")
                LoadHtmlEditorContent();
        }

        private async void SelectSectionFromSidebar(string sectionId)
        {
            // SelectComponent does nothing outside edit mode, but the scroll below still happens.
            SelectComponent(sectionId);
            ScrollToSection(sectionId);

            // Scroll the page HTML editor to the section's marker comment
            if (_sidebarTab == "html" && _htmlEditorMode == "page" && _jsModule != null)
            {
                var section = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
                if (section != null)
                {
                    // The marker must match the comment text written into the page HTML exactly;
                    // ordinal search finds its first occurrence, and a missing marker leaves the
                    // editor where it is.
                    var marker = $"<!-- ══ Section: {section.Label} ({section.Id})";
                    var offset = _htmlEditorContent.IndexOf(marker, StringComparison.Ordinal);
                    if (offset >= 0)
                        await _jsModule.InvokeVoidAsync("scrollEditorToOffset", _editorId, "evnobex-lp-html-textarea", offset);
                }
            }

            // Scroll the CSS editor to the section's marker comment
            if (_sidebarTab == "css" && _jsModule != null)
            {
                var section = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
                if (section != null)
                {
                    // The CSS marker is matched by label only, so when two sections share a label
                    // the editor scrolls to the first.
                    var marker = "/* ── Section: " + section.Label;
                    var offset = _cssEditorContent.IndexOf(marker, StringComparison.Ordinal);
                    if (offset >= 0)
                        await _jsModule.InvokeVoidAsync("scrollEditorToOffset", _editorId, "evnobex-lp-css-textarea", offset);
                }
            }

            if (_sidebarTab == "html" && _htmlEditorMode == "selected")
            {
                // Refreshes the section used by the selected-mode HTML editor before reloading its
                // content.
                _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == sectionId);
                LoadHtmlEditorContent();
            }
            StateHasChanged();
        }

        private void SelectComponent(string componentId)
        {
            if (Mode != LandingPageMode.Edit)
                return;

            // Grid cell and sub-field selection are cleared whenever a new component is chosen.
            _selectedComponentId = componentId;
            _selectedGridId = null;
            _selectedCellIndex = null;
            _selectedSubFieldKey = null;
            // The id is first tried as a section id.
            _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
            _selectedSectionId = _selectedSection?.Id;

            // A sub-component was selected: find its owning section
            if (_selectedSection == null)
            {
                // Otherwise the first section containing a sub-component with that id becomes the
                // owner; when none does, both section fields stay null.
                foreach (var sec in _doc.Sections)
                {
                    if (sec.SubComponents.Any(sc => sc.Id == _selectedComponentId))
                    {
                        _selectedSectionId = sec.Id;
                        _selectedSection = sec;
                        break;
                    }
                }
            }

            _propsTab = "components";
            _editingSliderField = null;

            if (_sidebarTab == "css")
            {
                LoadCssEditorContent();
                return;
            }
            if (_sidebarTab == "html" && _htmlEditorMode == "selected")
                LoadHtmlEditorContent();
        }

        private void SelectSubField(string componentId, string fieldKey)
        {
            // The field key is set after SelectComponent, which clears it.
            SelectComponent(componentId);
            _selectedSubFieldKey = fieldKey;
        }

        /// <summary>
        /// Adds the card id when absent and removes it when present.
        /// </summary>
        private void ToggleCardExpand(string cardId)
        {
            if (_expandedCards.Contains(cardId))
            {
                _expandedCards.Remove(cardId);
                return;
            }
            _expandedCards.Add(cardId);
        }

        private bool IsCardWithFields(LandingPageSubComponent sc)
            => sc.SubComponentType is "FeatureCard" or "TestimonialCard" or "PricingTier";

        private void SelectGridCell(string gridId, int cellIndex)
        {
            if (Mode != LandingPageMode.Edit)
                return;

            _selectedGridId = gridId;
            _selectedCellIndex = cellIndex;
            _selectedComponentId = gridId;
            _selectedSubFieldKey = null;
            _selectedSection = _doc.Sections.FirstOrDefault(s => s.SubComponents.Any(sc => sc.Id == gridId));
            _selectedSectionId = _selectedSection?.Id;
            _propsTab = "components";
            _editingSliderField = null;

            if (_sidebarTab == "css")
                LoadCssEditorContent();
        }

        /// <summary>
        /// Remove reports whether the id was present, so one call toggles its membership.
        /// </summary>
        private void ToggleExpand(string sectionId)
        {
            if (!_expandedSections.Remove(sectionId))
                _expandedSections.Add(sectionId);
        }

        private void ToggleGridExpand(string gridId)
        {
            if (!_expandedGrids.Remove(gridId))
                _expandedGrids.Add(gridId);
        }

        private void ToggleCellExpand(string cellKey)
        {
            if (!_expandedGridCells.Remove(cellKey))
                _expandedGridCells.Add(cellKey);
        }

        #endregion

        #region Grid Cells & Spacing

        private LandingPageCellSettings GetOrCreateCellSettings(LandingPageSubComponent grid, int cellIndex)
        {
            // Creates the dictionary and the entry on first use, and the returned object is stored
            // on the grid, so changes to it persist.
            grid.CellSettings ??= new Dictionary<int, LandingPageCellSettings>();
            if (!grid.CellSettings.TryGetValue(cellIndex, out var settings))
            {
                settings = new LandingPageCellSettings();
                grid.CellSettings[cellIndex] = settings;
            }
            return settings;
        }

        private LandingPageCellSettings? PeekCellSettings(LandingPageSubComponent grid, int cellIndex)
        {
            // Read-only lookup that returns null instead of adding entries, unlike
            // GetOrCreateCellSettings.
            if (grid.CellSettings == null)
                return null;
            return grid.CellSettings.TryGetValue(cellIndex, out var settings) ? settings : null;
        }

        private static string BuildSpacingStyle(LandingPageSubComponent sc)
        {
            int marginV = sc.MarginVertical;
            int marginH = sc.MarginHorizontal;
            int paddingV = sc.PaddingVertical;
            int paddingH = sc.PaddingHorizontal;
            var style = "";
            // Each shorthand is emitted only when one of its values is non-zero; for example
            // margin 8 vertical and 0 horizontal gives "margin:8px 0px;", and all zeros give an
            // empty string.
            if (marginV != 0 || marginH != 0)
                style += $"margin:{marginV}px {marginH}px;";
            if (paddingV != 0 || paddingH != 0)
                style += $"padding:{paddingV}px {paddingH}px;";
            return style;
        }

        private LandingPageSubComponent? GetSelectedSubComponent()
        {
            if (_selectedComponentId == null)
                return null;
            // Searches sub-components across all sections; a selected section id returns null, so
            // the handlers below do nothing.
            return _doc.Sections.SelectMany(s => s.SubComponents).FirstOrDefault(sc => sc.Id == _selectedComponentId);
        }

        private void ToggleSpacingMarginPopover()
        {
            // Opening one spacing popover closes the other.
            _showSpacingMarginPopover = !_showSpacingMarginPopover;
            _showSpacingPaddingPopover = false;
        }

        private void ToggleSpacingPaddingPopover()
        {
            _showSpacingPaddingPopover = !_showSpacingPaddingPopover;
            _showSpacingMarginPopover = false;
        }

        private void OnMarginVerticalChanged(double value)
        {
            var sc = GetSelectedSubComponent();
            if (sc == null) return;
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
            sc.MarginVertical = (int)Math.Round(value);
            NotifyDocumentChanged();
        }

        private void OnMarginHorizontalChanged(double value)
        {
            var sc = GetSelectedSubComponent();
            if (sc == null) return;
            sc.MarginHorizontal = (int)Math.Round(value);
            NotifyDocumentChanged();
        }

        private void OnPaddingVerticalChangedSub(double value)
        {
            var sc = GetSelectedSubComponent();
            if (sc == null) return;
            sc.PaddingVertical = (int)Math.Round(value);
            NotifyDocumentChanged();
        }

        private void OnPaddingHorizontalChangedSub(double value)
        {
            var sc = GetSelectedSubComponent();
            if (sc == null) return;
            sc.PaddingHorizontal = (int)Math.Round(value);
            NotifyDocumentChanged();
        }

        #endregion

        #region Image Size

        private void ToggleImageWidthPopover()
        {
            // The width and height popovers are mutually exclusive.
            _showImageWidthPopover = !_showImageWidthPopover;
            _showImageHeightPopover = false;
        }

        private void ToggleImageHeightPopover()
        {
            _showImageHeightPopover = !_showImageHeightPopover;
            _showImageWidthPopover = false;
        }

        private void OnImageWidthPxChanged(double value)
        {
            var sc = GetSelectedSubComponent();
            // Only Image sub-components are resized.
            if (sc == null || sc.SubComponentType != "Image") return;

            int width = (int)Math.Round(value);
            // With scale locked and both sizes known, the height follows the old aspect ratio; for
            // example 400x300 resized to width 200 gives ratio 0.75 and height 150, never below 1.
            // A zero width or size skips the adjustment.
            if (sc.ImageLockScale && sc.ImageWidthPx > 0 && sc.ImageHeightPx > 0 && width > 0)
            {
                double ratio = (double)sc.ImageHeightPx / sc.ImageWidthPx;
                sc.ImageHeightPx = Math.Max(1, (int)Math.Round(width * ratio));
            }
            // Assigned after the ratio is taken so the ratio uses the old width.
            sc.ImageWidthPx = width;
            NotifyDocumentChanged();
        }

        private void OnImageHeightPxChanged(double value)
        {
            var sc = GetSelectedSubComponent();
            if (sc == null || sc.SubComponentType != "Image") return;

            int height = (int)Math.Round(value);
            // Mirrors the width handler; for example 400x300 resized to height 150 gives ratio
            // 1.333 and width 200.
            if (sc.ImageLockScale && sc.ImageWidthPx > 0 && sc.ImageHeightPx > 0 && height > 0)
            {
                double ratio = (double)sc.ImageWidthPx / sc.ImageHeightPx;
                sc.ImageWidthPx = Math.Max(1, (int)Math.Round(height * ratio));
            }
            sc.ImageHeightPx = height;
            NotifyDocumentChanged();
        }

        private void ToggleImageLockScale()
        {
            var sc = GetSelectedSubComponent();
            if (sc == null || sc.SubComponentType != "Image") return;
            // Toggling the lock changes no sizes; it only affects later resizes.
            sc.ImageLockScale = !sc.ImageLockScale;
            NotifyDocumentChanged();
        }

        #endregion

        #region Layout

        private void OnLayoutDisplayChanged(string? value)
        {
            // A selected grid cell takes priority over the section, and a null value is stored as
            // an empty string.
            if (_selectedGridId != null && _selectedCellIndex.HasValue)
            {
                var grid = _doc.Sections.SelectMany(s => s.SubComponents)
                    .FirstOrDefault(c => c.Id == _selectedGridId && c.SubComponentType == "Grid");
                if (grid == null) return;
                // Creates the cell's settings entry if this is the first change to that cell.
                GetOrCreateCellSettings(grid, _selectedCellIndex.Value).Display = value ?? "";
            }
            else
            {
                // With no cell selected, the selected section gets the value; an unknown section
                // id changes nothing.
                var section = _doc.Sections.FirstOrDefault(s => s.Id == _selectedSectionId);
                if (section == null) return;
                section.Display = value ?? "";
            }
            NotifyDocumentChanged();
        }

        private void OnLayoutJustifyChanged(string? value)
        {
            if (_selectedGridId != null && _selectedCellIndex.HasValue)
            {
                var grid = _doc.Sections.SelectMany(s => s.SubComponents)
                    .FirstOrDefault(c => c.Id == _selectedGridId && c.SubComponentType == "Grid");
                if (grid == null) return;
                // Uses the same cell-before-section priority as the display handler.
                GetOrCreateCellSettings(grid, _selectedCellIndex.Value).JustifyContent = value ?? "";
            }
            else
            {
                var section = _doc.Sections.FirstOrDefault(s => s.Id == _selectedSectionId);
                if (section == null) return;
                section.JustifyContent = value ?? "";
            }
            NotifyDocumentChanged();
        }

        private void OnCellBackgroundColorChanged(string? value)
        {
            // Background colour applies only to grid cells; with no cell selected nothing changes.
            if (_selectedGridId == null || !_selectedCellIndex.HasValue)
                return;

            var grid = _doc.Sections.SelectMany(s => s.SubComponents)
                .FirstOrDefault(c => c.Id == _selectedGridId && c.SubComponentType == "Grid");
            if (grid == null) return;
            GetOrCreateCellSettings(grid, _selectedCellIndex.Value).BackgroundColor = value ?? "";
            NotifyDocumentChanged();
        }

        private async void ScrollToSection(string sectionId)
        {
            // Does nothing until the module is loaded; the call is not awaited by callers because
            // the method is async void.
            if (_jsModule != null)
                await _jsModule.InvokeVoidAsync("scrollToSection", _editorId, sectionId);
        }

        #endregion
    }
}
