using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evnobex.Components.Common;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Blazor Landing Page Designer — a construction kit for building single-page
    /// marketing pages. Supports Edit mode (interactive builder) and Preview mode
    /// (rendered output).
    /// </summary>
    public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Image URL commit handler for a sub-component's "src" field. The
        /// .bpti-loss prompt fires first: editing the src URL invalidates
        /// the embedded editable source, so we ask the user before discarding
        /// it. If the user cancels, nothing is changed.
        /// </summary>
        private async Task OnImageUrlChanged(LandingPageSubComponent img, string url)
        {
            var fld = img.Fields.FirstOrDefault(f => f.Key == "src");
            if (fld == null) return;
            if (!await ConfirmDiscardBptiSourceAsync(img, "src", url)) return;
            OnFieldChanged(fld, url);
            // Natural-dimension probe — JS helper resolves the image's
            // naturalWidth/Height and we backfill the sub-component
            // fields if the user hasn't already set explicit sizes. Doesn't
            // require a record because the ImageWidthPx/ImageHeightPx on
            // LandingPageSubComponent are display-state controls, not
            // user-facing configuration like the change-field record tracks.
            await DetectImageDimensionsAsync(img, url);
        }

        /// <summary>
        /// Get or create the per-(entityId, fieldKey) ImageSettings entry. The
        /// owning entity's dictionary is lazily initialised.
        /// </summary>
        private LandingPageImageSettings GetOrCreateImageSettings(string entityId, string fieldKey)
        {
            foreach (var section in _doc.Sections)
            {
                if (section.Id == entityId)
                {
                    section.ImageSettings ??= new();
                    if (!section.ImageSettings.TryGetValue(fieldKey, out var ss0))
                    {
                        ss0 = new LandingPageImageSettings();
                        section.ImageSettings[fieldKey] = ss0;
                    }
                    return ss0;
                }
                // Sub-components
                foreach (var s in section.SubComponents)
                {
                    if (s.Id != entityId) continue;
                    s.ImageSettings ??= new();
                    if (!s.ImageSettings.TryGetValue(fieldKey, out var ss))
                    {
                        ss = new LandingPageImageSettings();
                        s.ImageSettings[fieldKey] = ss;
                    }
                    return ss;
                }
            }
            // Defensive fallback — return empty. Keeps the editor
            // argument-tolerant when the entity is not found.
            return new LandingPageImageSettings();
        }

        /// <summary>
        /// Reads the value of the named field off the entity at entityId. Used
        /// to seed the editor with existing raster output if BptiSource is null
        /// but the user previously picked a stock image URL.
        /// </summary>
        private string? GetFieldValue(string entityId, string fieldKey)
        {
            foreach (var section in _doc.Sections)
            {
                if (section.Id == entityId)
                {
                    return section.Fields.FirstOrDefault(f => f.Key == fieldKey)?.Value;
                }
                foreach (var s in section.SubComponents)
                {
                    if (s.Id != entityId) continue;
                    return s.Fields.FirstOrDefault(f => f.Key == fieldKey)?.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Confirm before erasing an embedded .bpti source. Only fires when
        /// the entity already has a non-empty BptiSource — otherwise there is
        /// no source to discard so we bail silently and let the commit proceed.
        /// </summary>
        private async Task<bool> ConfirmDiscardBptiSourceAsync(object owner, string fieldKey, string newUrl)
        {
            var entityId = ResolveEntityId(owner);
            if (entityId == null) return true;
            var current = GetOrCreateImageSettings(entityId, fieldKey);
            if (current.BptiSource == null || current.BptiSource.Length == 0) return true;
            if (_jsModule == null) return true;
            try
            {
                var confirmed = await _jsModule.InvokeAsync<bool>("confirmDialog",
                    "Editing the URL discards the editable .bpti source for this image. Continue?");
                if (confirmed)
                {
                    current.BptiSource = null;
                }
                return confirmed;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Pull the Id off either a LandingPageSection or LandingPageSubComponent
        /// without forcing the caller to know which flavour it's serving.
        /// </summary>
        private static string? ResolveEntityId(object owner) =>
            owner switch
            {
                LandingPageSection s => s.Id,
                LandingPageSubComponent c => c.Id,
                _ => null,
            };

        /// <summary>
        /// Open the per-entity image editor popup. Resolves the entity id off
        /// the owner so the caller doesn't have to know whether it is editing
        /// a section or a sub-component.
        /// </summary>
        private Task OpenImageEditorFor(object owner, string fieldKey)
        {
            var entityId = ResolveEntityId(owner);
            if (entityId == null) return Task.CompletedTask;
            return OpenImageEditorForEntity(entityId, fieldKey);
        }

        /// <summary>
        /// Loads the entity's current source — the embedded BptiSource if present,
        /// otherwise the existing raster decoded from a data URL or fetched from
        /// the URL — and shows the popup.
        /// </summary>
        private async Task OpenImageEditorForEntity(string entityId, string fieldKey)
        {
            if (_showImageEditorPopup) return;
            _imageEditorEntityId = entityId;
            _imageEditorFieldKey = fieldKey;
            _imageEditorPreloadBpti = null;
            _imageEditorPreloadRaster = null;
            _imageEditorPreloadMime = "image/png";

            var settings = GetOrCreateImageSettings(entityId, fieldKey);
            var currentValue = GetFieldValue(entityId, fieldKey);

            // Prefer the embedded source — round-trips perfectly with multi-layer
            // state, blend modes, effect stacks.
            if (settings.BptiSource != null && settings.BptiSource.Length > 0)
            {
                _imageEditorPreloadBpti = settings.BptiSource;
            }
            else if (!string.IsNullOrWhiteSpace(currentValue))
            {
                if (currentValue.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                {
                    // Data URL already inline — strip the data-URI prefix and
                    // decode the body so the editor's first-layer load path
                    // receives the raster bytes verbatim.
                    var (bytes, mime) = DecodeDataUrl(currentValue);
                    _imageEditorPreloadRaster = bytes;
                    _imageEditorPreloadMime = mime;
                }
                else if (_jsModule != null)
                {
                    try
                    {
                        var fetched = await _jsModule.InvokeAsync<FetchedImage>("fetchUrlAsBytes", currentValue);
                        _imageEditorPreloadRaster = fetched?.Bytes;
                        _imageEditorPreloadMime = fetched?.Mime ?? "image/png";
                    }
                    catch
                    {
                        // CORS / network — leave the canvas empty and let the
                        // user pick a fresh image.
                        if (_jsModule != null)
                            await _jsModule.InvokeVoidAsync("showAlert", "Could not fetch the current image (CORS or network). Opening editor empty.");
                    }
                }
            }

            _showImageEditorPopup = true;
            StateHasChanged();
        }

        /// <summary>
        /// Decodes a <c>data:&lt;mime&gt;[;base64],&lt;payload&gt;</c> URL into raw
        /// bytes + the mime that was declared. Supports the two shapes
        /// <c>data:image/png;base64,&lt;base64&gt;</c>
        /// and <c>data:image/svg+xml,&lt;url-encoded-xml&gt;</c>. Falls back to
        /// an empty byte array if the URL doesn&apos;t look like a data URL or
        /// the body can&apos;t be decoded, so the editor opens empty rather
        /// than crashing on the load path.
        /// </summary>
        private static (byte[] Bytes, string Mime) DecodeDataUrl(string dataUrl)
        {
            var comma = dataUrl.IndexOf(',');
            if (comma < 0) return (Array.Empty<byte>(), "image/png");

            var header = dataUrl.Substring(5, comma - 5); // strip "data:"
            var mime = "image/png";
            var isBase64 = false;
            foreach (var part in header.Split(';'))
            {
                if (part == "base64") { isBase64 = true; continue; }
                if (part.Contains('/')) mime = part;
            }

            var payload = dataUrl.Substring(comma + 1);
            try
            {
                if (isBase64)
                {
                    return (Convert.FromBase64String(payload), mime);
                }
                // Non-base64 data URLs (SVG, plain-text) carry the body
                // url-escaped after the comma. Decode then re-encode to UTF-8
                // bytes.
                var unescaped = Uri.UnescapeDataString(payload);
                return (System.Text.Encoding.UTF8.GetBytes(unescaped), mime);
            }
            catch
            {
                return (Array.Empty<byte>(), mime);
            }
        }

        private async Task OnImageEditorHostSave(ImageEditorHostSaveResult r)
        {
            if (_imageEditorEntityId == null || _imageEditorFieldKey == null) return;

            // Hard refuse first — never embed >25 MB. We don't even mutate;
            // the popup stays open so the user can Export As or trim layers.
            if (r.BptiData.Length > BptiHardLimitBytes)
            {
                if (_jsModule != null)
                {
                    await _jsModule.InvokeVoidAsync("showAlert",
                        $"Image source is {r.BptiData.Length / (1024L * 1024L)} MB — over the 25 MB limit. " +
                        "Use Export As inside the editor and reference the result by URL instead.");
                }
                return;
            }
            if (r.BptiData.Length > BptiSoftWarnBytes && _jsModule != null)
            {
                await _jsModule.InvokeVoidAsync("showAlert",
                    $"Heads up: this image source is {r.BptiData.Length / (1024L * 1024L)} MB. " +
                    $"It will be embedded inside the .bptl page and increase its size accordingly.");
            }

            // Capture target identity BEFORE the popup closes — once cleared,
            // subsequent field mutations would resolve the wrong target.
            string? entityId = _imageEditorEntityId;
            string? fieldKey = _imageEditorFieldKey;
            var dataUrl = $"data:{r.RasterMimeType};base64,{Convert.ToBase64String(r.RasterData)}";

            // Build the change-value+settings record BEFORE we touch the doc — the
            // execute path needs the *old* snapshot from the live entity, not the
            // post-save state. GetOrCreateImageSettings returns the live reference,
            // so the old settings are cloned up front.
            var legacyTargetKey = (entityId, fieldKey);
            var oldSettings = GetOrCreateImageSettings(legacyTargetKey.entityId, legacyTargetKey.fieldKey).Clone();
            var beforeSettings = oldSettings.Clone();
            beforeSettings.BptiSource = r.BptiData;

            var oldSrcValue = GetFieldValue(legacyTargetKey.entityId, legacyTargetKey.fieldKey) ?? string.Empty;
            var fieldLabel = FindFieldLabel(legacyTargetKey.entityId, legacyTargetKey.fieldKey) ?? "Image";
            var changeCmd = new LpChangeFieldValueCommand(
                legacyTargetKey.entityId,
                legacyTargetKey.fieldKey,
                fieldLabel,
                oldSrcValue,
                dataUrl);
            var settingsCmd = new LpChangeImageSettingsCommand(
                entityId,
                fieldKey,
                oldSettings,
                beforeSettings);

            var composite = new LpCompositeCommand(
                "Edit image",
                new List<ILandingPageCommand> { changeCmd, settingsCmd },
                "LandingPage_Hist_EditImage");
            _undoRedo.Execute(composite, _doc);

            // Apply natural dimensions to the sub-component so the <img>
            // round-trips back at the same size the editor saved at. Sections
            // have no dimension fields, so the lookup naturally misses for them.
            // Direct write (no command) because ImageWidthPx/Height are
            // display-state controls, not user-facing configuration like the
            // change-field record tracks.
            var sub = System.Linq.Enumerable.FirstOrDefault<LandingPageSubComponent>(
                System.Linq.Enumerable.SelectMany(_doc.Sections, s => s.SubComponents),
                c => c.Id == entityId);
            if (sub != null && sub.SubComponentType == "Image")
            {
                sub.ImageWidthPx = r.Width;
                sub.ImageHeightPx = r.Height;
            }

            CloseImageEditorPopup();
            NotifyDocumentChanged();
        }
        /// <summary>
        /// Resolves the human-readable label for the field at (entityId, fieldKey)
        /// so the change-value command's history label can name the field.
        /// Returns null if the field doesn't exist on the
        /// entity — caller falls back to a generic label.
        /// </summary>
        private string? FindFieldLabel(string entityId, string fieldKey)
        {
            foreach (var section in _doc.Sections)
            {
                if (section.Id == entityId)
                {
                    return section.Fields.FirstOrDefault(f => f.Key == fieldKey)?.Label;
                }
                foreach (var s in section.SubComponents)
                {
                    if (s.Id != entityId) continue;
                    return s.Fields.FirstOrDefault(f => f.Key == fieldKey)?.Label;
                }
            }
            return null;
        }

        private void CloseImageEditorPopup()
        {
            _showImageEditorPopup = false;
            _imageEditorEntityId = null;
            _imageEditorFieldKey = null;
            _imageEditorPreloadBpti = null;
            _imageEditorPreloadRaster = null;
            _imageEditorPreloadMime = "image/png";
            StateHasChanged();
        }

        /// <summary>
        /// Resolve an image's natural width/height via the JS helper and
        /// backfill the sub-component fields if the user hasn't already set
        /// explicit dimensions (zero in either field is the "auto" sentinel).
        /// Runs after a URL commit so the user gets a sensible default render
        /// without opening the image editor popup.
        ///
        /// <para>
        /// Caps the auto-size to <see cref="AutoDetectedImageMaxWidthPx"/>
        /// (1200 px) when the source is wider, scaling the height proportionally
        /// to preserve aspect.
        /// </para>
        /// </summary>
        private async Task DetectImageDimensionsAsync(LandingPageSubComponent img, string url)
        {
            if (_jsModule == null || string.IsNullOrWhiteSpace(url)) return;

            // Respect explicit user-set dimensions — this only fills auto sentinels.
            if (img.ImageWidthPx > 0 && img.ImageHeightPx > 0) return;

            try
            {
                var dims = await _jsModule.InvokeAsync<ImageDimensions>("getImageNaturalDimensions", url);
                if (dims == null || dims.Width <= 0 || dims.Height <= 0) return;

                int w = dims.Width;
                int h = dims.Height;

                if (w > AutoDetectedImageMaxWidthPx)
                {
                    var ratio = (double)dims.Height / dims.Width;
                    w = AutoDetectedImageMaxWidthPx;
                    h = Math.Max(1, (int)Math.Round(w * ratio));
                }

                // Fill only the missing dimension so a partial user override (e.g. an
                // explicit width with height = 0) survives intact while the height
                // gets the auto-derived value.
                bool anyChanged = false;
                if (img.ImageWidthPx == 0)  { img.ImageWidthPx = w;  anyChanged = true; }
                if (img.ImageHeightPx == 0) { img.ImageHeightPx = h; anyChanged = true; }
                if (anyChanged)
                {
                    NotifyDocumentChanged();
                    StateHasChanged();
                }
            }
            catch
            {
                // Silent best-effort — the image still renders, just at its
                // CSS-defaulted display size.
            }
        }

        private void OpenImageLibrary(string target, System.Action<string> callback)
        {
            _imageLibraryTarget = target;
            _imageLibraryCallback = callback;
            _showImageLibraryPicker = true;
        }

        private void OnImageLibraryChosen(ImageLibrarySelection selection)
        {
            _showImageLibraryPicker = false;
            if (selection.SelectedItems.Count > 0 && _imageLibraryCallback != null)
            {
                _imageLibraryCallback(selection.SelectedItems[0].Url);
            }
            _imageLibraryCallback = null;
            _imageLibraryTarget = null;
            StateHasChanged();
        }

        /// <summary>Multi-select handler — used by carousel to add multiple images at once.</summary>
        private void OnImageLibraryChosenMulti(ImageLibrarySelection selection)
        {
            _showImageLibraryPicker = false;

            // For carousel, add each selected image as a new carousel item
            if (_selectedSection?.SectionType == LandingPageSectionType.Carousel)
            {
                foreach (var item in selection.SelectedItems)
                {
                    var newItem = LandingPageTemplates.CreateCarouselItem(
                        _selectedSection.SubComponents.Count,
                        item.Url,
                        item.Name ?? "",
                        "");
                    _selectedSection.SubComponents.Add(newItem);
                }
                NotifyDocumentChanged();
            }

            _imageLibraryCallback = null;
            _imageLibraryTarget = null;
            StateHasChanged();
        }

        // ===================================================================
        // Phase 3 — Multi-page tabs
        // ===================================================================

        /// <summary>Convert the supplied project's Pages list into a tab list. Always at least one tab.</summary>
        private void BuildTabsFromProject(LandingPageProject project)
        {
            _project = project;
            _tabs.Clear();

            var docs = project.Pages.Count > 0 ? project.Pages : new List<LandingPageDocument> { new LandingPageDocument() };
            // Documents predating a feature keep null defaults for the new fields —
            // migrate them on load so designer & preview never branch on nulls.
            foreach (var doc in docs)
            {
                foreach (var section in doc.Sections)
                    LandingPageTemplates.MigrateFlatFieldsToSubComponents(section);
                doc.Scripts ??= new LandingPageScriptConfig();
                // Seed the default Top-of-page script text on load when it is
                // empty so the UI shows it.
                if (string.IsNullOrWhiteSpace(doc.Scripts.TopJs))
                    doc.Scripts.TopJs = LandingPageScriptConfig.BuildDefaultTopJs();
                _tabs.Add(new LandingPageTab
                {
                    Document = doc,
                    ActiveContentTheme = !string.IsNullOrEmpty(doc.ContentThemeId) ? doc.ContentThemeId : ContentTheme
                });
            }
            _activeTabId = _tabs[0].Id;
            RestoreTabState();
        }

        /// <summary>Write the current tab list back into the project's pages (for Save).</summary>
        private LandingPageProject BuildProjectFromTabs()
        {
            // The pages are the tabs' documents; no SaveTabState here, which would flush the pending
            // field edit at every notification and split a burst of typing into many undo steps.
            _project.Pages = _tabs.Select(t => t.Document).ToList();
            return _project;
        }

        /// <summary>Persist the live editor-global state back into the active tab before switching tabs.</summary>
        private void SaveTabState()
        {
            // Resolve any in-flight field-edit coalesce window onto the outgoing
            // tab before its state is snapshotted.
            FlushPendingFieldCommand();
            var current = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (current == null) return;
            current.SelectedSectionId = _selectedSectionId;
            current.SelectedComponentId = _selectedComponentId;
            current.PropsTab = _propsTab;
            current.LeftPanelCollapsed = _leftPanelCollapsed;
            current.ShowHistory = _showHistory;
            current.ActiveContentTheme = _activeContentTheme;
            current.ContentThemeCss = _contentThemeCss;
            current.ExpandedSections = new HashSet<string>(_expandedSections);
            current.PendingFieldCommand = _pendingFieldCommand;
        }

        /// <summary>Restore the editor-global state from the newly active tab.</summary>
        private void RestoreTabState()
        {
            var current = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
            if (current == null) return;
            _doc = current.Document;
            _undoRedo = current.UndoRedo;
            _selectedSectionId = current.SelectedSectionId;
            _selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == _selectedSectionId);
            _selectedComponentId = current.SelectedComponentId;
            _propsTab = current.PropsTab;
            _leftPanelCollapsed = current.LeftPanelCollapsed;
            _showHistory = current.ShowHistory;
            _activeContentTheme = current.ActiveContentTheme;
            _contentThemeCss = current.ContentThemeCss;
            _expandedSections.Clear();
            foreach (var s in current.ExpandedSections) _expandedSections.Add(s);
            _pendingFieldCommand = current.PendingFieldCommand;
            // Re-inject the tab's content theme CSS so the preview reflects per-tab
            // theme choice rather than the editor-global last-selected theme.
            if (string.IsNullOrEmpty(_contentThemeCss) && (ContentThemeIsolation || !string.IsNullOrEmpty(_activeContentTheme)))
                RebuildContentThemeCss();
        }

        private void BeginTabRename(LandingPageTab tab)
        {
            _editingTabIdValue = tab.Id;
            _renameDraft = tab.Document.Metadata.Title;
            _focusRenameInputOnNextRender = true;
            StateHasChanged();
        }

        /// <summary>Commit the rename draft to the target tab's Document.Metadata.Title and exit edit mode.</summary>
        private void CommitTabRename(LandingPageTab tab)
        {
            // A blur that follows Enter or Escape finds the rename ended and changes nothing.
            if (_editingTabIdValue != tab.Id) return;
            var newTitle = (_renameDraft ?? "").Trim();
            if (!string.IsNullOrEmpty(newTitle))
            {
                tab.Document.Metadata.Title = newTitle;
                // Auto-derive a slug from the title when none is set — this is what
                // page links resolve against. An explicit slug is never overwritten.
                if (string.IsNullOrWhiteSpace(tab.Document.Metadata.Slug))
                    tab.Document.Metadata.Slug = SlugifyTitle(newTitle, tab.Document.Id);
            }
            _editingTabIdValue = null;
            // No undo record — just mark the document changed.
            NotifyDocumentChanged();
        }

        /// <summary>
        /// Lower-case, hyphen-separated, collision-safe slug from a page title.
        /// Spaces, hyphens and underscores become a single hyphen; other characters
        /// outside [a-z0-9] are dropped; empty input falls back to a stable page-id
        /// prefix. Collisions get a -2/-3/… suffix.
        /// </summary>
        private string SlugifyTitle(string title, string fallbackId)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var ch in title.ToLowerInvariant())
            {
                bool keep = ch is (>= 'a' and <= 'z') or (>= '0' and <= '9');
                if (keep) sb.Append(ch);
                else if (ch is ' ' or '-' or '_') sb.Append('-');
            }
            var slug = sb.ToString().Trim('-');
            while (slug.Contains("--")) slug = slug.Replace("--", "-");
            if (string.IsNullOrWhiteSpace(slug)) slug = "page-" + fallbackId[..Math.Min(6, fallbackId.Length)];
            var baseSlug = slug;
            int n = 2;
            while (_tabs.Any(t => t.Document.Id != fallbackId && (t.Document.Metadata.Slug ?? "") == slug))
                slug = $"{baseSlug}-{n++}";
            return slug;
        }

        /// <summary>All tabs other than the one being configured — candidate link targets for menu items and page links.</summary>
        private IEnumerable<LandingPageTab> LinkablePages()
        {
            foreach (var t in _tabs)
            {
                if (t.Id == _activeTabId) continue;
                // Lazily backfill a slug for pages that have none, so links
                // resolve without the user having to set one first.
                if (string.IsNullOrWhiteSpace(t.Document.Metadata.Slug))
                    t.Document.Metadata.Slug = SlugifyTitle(t.Document.Metadata.Title ?? "page", t.Document.Id);
                yield return t;
            }
        }

        /// <summary>Display label for a menu item's link target — page title (flagging popup pages), falling back to the raw target for anchors/URLs/legacy values.</summary>
        private string LinkPageDisplayLabel(string slug)
        {
            var tab = LinkablePages().FirstOrDefault(t => (t.Document.Metadata.Slug ?? "") == slug);
            if (tab == null) return slug;
            var title = string.IsNullOrWhiteSpace(tab.Document.Metadata.Title) ? L("LandingPage_UntitledPage", "Untitled Page") : tab.Document.Metadata.Title;
            return tab.Document.Behavior == LandingPageBehavior.Popup ? title + " (popup)" : title;
        }

        private static string LayoutToLabel(LandingPageLayout l) => l switch
        {
            LandingPageLayout.LeftMenu => "Left menu",
            LandingPageLayout.TopMenu => "Top menu",
            _ => "None"
        };

        private static LandingPageLayout LabelToLayout(string label) => label switch
        {
            "Left menu" => LandingPageLayout.LeftMenu,
            "Top menu" => LandingPageLayout.TopMenu,
            _ => LandingPageLayout.None
        };

        private static string MobileModeToLabel(MenuMobileMode m) => m switch
        {
            MenuMobileMode.BottomBar => "Bottom bar (icons)",
            _ => "Hamburger (top bar)"
        };

        private static MenuMobileMode LabelToMobileMode(string label) => label switch
        {
            "Bottom bar (icons)" => MenuMobileMode.BottomBar,
            _ => MenuMobileMode.Hamburger
        };

        /// <summary>Phase 3 — human label for a LinkType in the item config UI.</summary>
        private static string MenuLinkTypeToLabel(MenuLinkType t) => t switch
        {
            MenuLinkType.External => "External URL",
            MenuLinkType.JavaScript => "JavaScript",
            MenuLinkType.Page => "Page",
            _ => "Anchor"
        };

        private static MenuLinkType LabelToMenuLinkType(string label) => label switch
        {
            "External URL" => MenuLinkType.External,
            "JavaScript" => MenuLinkType.JavaScript,
            "Page" => MenuLinkType.Page,
            _ => MenuLinkType.Anchor
        };

        /// <summary>
        /// Resolve the element's <c>href</c> attribute based on the item's
        /// <see cref="LandingPageMenuItem.LinkType"/> + target. The "javascript:void(0)"
        /// scheme is the safe placeholder used by JavaScript-type items and by
        /// page links that open a popup page.
        /// </summary>
        private string ResolveMenuItemHref(LandingPageMenuItem item)
        {
            var target = (item.LinkTarget ?? "").Trim();
            return item.LinkType switch
            {
                MenuLinkType.Anchor => string.IsNullOrEmpty(target) ? "#" : target.StartsWith('#') ? target : "#" + target,
                MenuLinkType.External => string.IsNullOrEmpty(target) ? "#" : target,
                // Popup pages open in an overlay on click, so they get no real link.
                MenuLinkType.Page => FindPopupTargetDoc(target) == null ? ResolvePageLink(target) : "javascript:void(0)",
                MenuLinkType.JavaScript => "javascript:void(0)",
                _ => "#"
            };
        }

        /// <summary>True when clicking this item should open a popup-behavior page instead of navigating.</summary>
        private bool MenuItemTargetsPopup(LandingPageMenuItem item) =>
            item.LinkType == MenuLinkType.Page && FindPopupTargetDoc((item.LinkTarget ?? "").Trim()) != null;

        /// <summary>Open or close the mobile navigation overlay.</summary>
        private void ToggleMobileNav()
        {
            _mobileNavOpen = !_mobileNavOpen;
        }

        /// <summary>True when a click on the item must not follow its href: anchors, JavaScript items, popup targets, and anything in Edit mode.</summary>
        private bool MenuLinkPreventsDefault(LandingPageMenuItem item)
        {
            if (item.LinkType == MenuLinkType.Anchor) return true;
            if (item.LinkType == MenuLinkType.JavaScript) return true;
            if (MenuItemTargetsPopup(item)) return true;
            return Mode == LandingPageMode.Edit;
        }

        /// <summary>In Preview mode, External and Page targets open in a new tab.</summary>
        private bool MenuLinkOpensExternally(LandingPageMenuItem item) =>
            Mode == LandingPageMode.Preview && (item.LinkType == MenuLinkType.External || item.LinkType == MenuLinkType.Page);

        /// <summary>
        /// Phase 4 — click handler for menu items. Page links to popup pages open
        /// the popup overlay. A JavaScript-type item evaluates its
        /// <see cref="LandingPageMenuItem.LinkTarget"/> body via the JS runtime in
        /// Preview mode. Anchor and External items rely on their href.
        ///
        /// Edit mode is intentionally a no-op for navigation: a click on a nav button
        /// in the designer would otherwise navigate the whole window away from the
        /// builder, destroying unsaved edits.
        /// </summary>
        private async Task OnMenuItemClicked(LandingPageMenuItem item)
        {
            // Close the mobile nav overlay on any item click so the user lands
            // back on the page they just navigated to.
            _mobileNavOpen = false;

            var target = (item.LinkTarget ?? "").Trim();

            // Popup-behavior page targets: open a modal overlay over the host page instead
            // of navigating.
            if (item.LinkType == MenuLinkType.Page && FindPopupTargetDoc(target) is { } popupDoc)
            {
                OpenPopupPreview(popupDoc);
                return;
            }

            if (Mode == LandingPageMode.Edit)
            {
                // No navigation in design mode.
                return;
            }

            if (item.LinkType == MenuLinkType.JavaScript && !string.IsNullOrWhiteSpace(target))
            {
                // JS-type items evaluate their LinkTarget body via the JS runtime
                // on every click. Wrapped in try/catch so a misconfigured snippet
                // doesn't break the page.
                try
                {
                    await JS.InvokeVoidAsync("eval", target);
                }
                catch
                {
                    // Swallow — designer preview shouldn't crash if a script
                    // references missing globals.
                }
            }
        }

        /// <summary>Phase 4 — the effective menu's items in display order.</summary>
        private IEnumerable<LandingPageMenuItem> OrderedMenuItems() =>
            EffectiveMenu().Items.OrderBy(i => i.Order);

        /// <summary>Phase 4 — gates the menu's <c>@if</c> block at the root
        /// so the no-menu case has no leftover DOM nodes. Effective-menu-aware:
        /// a page that borrows its menu from another page uses that page's layout.</summary>
        private bool MenuIsVisible =>
            EffectiveMenu().Layout != LandingPageLayout.None;

        /// <summary>
        /// The menu configuration in force for this tab — the menu of the page
        /// named by this page's MenuSourcePageId, or this page's own
        /// <c>_doc.Menu</c> when it doesn't source its menu from anywhere. Guards:
        /// self-reference → own menu; source tab missing → own menu; direct cycle
        /// back to us → own menu.
        /// </summary>
        private LandingPageMenuConfig EffectiveMenu()
        {
            var srcId = _doc.Menu.MenuSourcePageId;
            if (string.IsNullOrWhiteSpace(srcId)) return _doc.Menu;
            if (srcId == _doc.Id) return _doc.Menu; // self-reference guard
            var src = _tabs.FirstOrDefault(t => t.Document.Id == srcId);
            if (src == null) return _doc.Menu;
            if (src.Document.Menu.MenuSourcePageId == _doc.Id) return _doc.Menu; // direct cycle guard
            return src.Document.Menu;
        }

        /// <summary>True when at least one other tab could serve as a menu source.
        /// Gates the Properties panel's source picker section.</summary>
        private bool HasMenuSourceCandidates =>
            _tabs.Any(t => t.Document.Id != _doc.Id
                           && t.Document.Behavior == LandingPageBehavior.Page
                           && t.Document.Menu.Layout != LandingPageLayout.None
                           && string.IsNullOrWhiteSpace(t.Document.Menu.MenuSourcePageId));

        /// <summary>Candidate tabs for the Properties panel's source picker —
        /// exactly the set that <see cref="HasMenuSourceCandidates"/> gates the
        /// section's visibility on. Chaining is excluded: a tab currently
        /// borrowing a menu can't itself be a source. Only Default-behavior
        /// tabs with a menu are included.</summary>
        private IEnumerable<LandingPageTab> MenuSourceCandidateTabs() =>
            _tabs.Where(t => t.Document.Id != _doc.Id
                             && t.Document.Behavior == LandingPageBehavior.Page
                             && t.Document.Menu.Layout != LandingPageLayout.None
                             && string.IsNullOrWhiteSpace(t.Document.Menu.MenuSourcePageId));

        /// <summary>Friendly display label for a menu source candidate tab —
        /// title only, never the opaque id GUID.</summary>
        private string MenuSourceLabel(LandingPageDocument doc)
        {
            var title = _tabs.FirstOrDefault(t => t.Document.Id == doc.Id)?.Document.Metadata.Title;
            return string.IsNullOrWhiteSpace(title) ? "(untitled page)" : title;
        }

        // -------- Phase 4 — chrome styling helpers for preview --------
        private string BuildMenuInlineStyle()
        {
            var p = EffectiveMenu();
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrWhiteSpace(p.BackgroundColor)) sb.Append($"background-color:{p.BackgroundColor};");
            if (!string.IsNullOrWhiteSpace(p.FontColor))       sb.Append($"color:{p.FontColor};");
            sb.Append($"font-size:{p.FontSizePx}px;");
            if (!string.IsNullOrWhiteSpace(p.FontStyle) && p.FontStyle != "normal") sb.Append($"font-style:{p.FontStyle};");
            sb.Append($"padding:{p.PaddingPx}px;");
            if (p.MarginPx != 0) sb.Append($"margin:{p.MarginPx}px;");
            if (p.Layout == LandingPageLayout.LeftMenu)
                sb.Append($"width:{p.WidthPx}px;flex-shrink:0;");
            if (p.Layout == LandingPageLayout.TopMenu)
                sb.Append($"height:{p.HeightPx}px;flex-shrink:0;");
            return sb.ToString();
        }

        /// <summary>True if the supplied item should receive the .lp-active class — i.e.,
        /// it's a Page-typed link whose target equals the active tab's slug AND
        /// <see cref="LandingPageMenuConfig.ActiveHighlightEnabled"/> is on.</summary>
        private bool IsMenuItemActive(LandingPageMenuItem item)
        {
            if (!EffectiveMenu().ActiveHighlightEnabled) return false;
            if (item.LinkType != MenuLinkType.Page) return false;
            var activeSlug = (_doc.Metadata.Slug ?? "").Trim().Trim('/');
            var target = (item.LinkTarget ?? "").Trim().Trim('/');
            return !string.IsNullOrEmpty(activeSlug) && string.Equals(activeSlug, target, StringComparison.OrdinalIgnoreCase);
        }
    }
}
