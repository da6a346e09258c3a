/*
 * Manages the editor's page tabs and projects: duplicating a page, creating pages or whole
 * projects from templates, replacing the current page, and loading and saving .bptl project files.
 * All of these work on the shared _tabs list and _activeTabId. Code that changes the active tab
 * calls SaveTabState before the switch and RestoreTabState after it, then ends with
 * NotifyDocumentChanged. Copies are made by a JSON round trip and then given fresh GUID ids, with
 * sub-component parent links remapped through a map built for each section. The later part builds
 * export data for popup pages: it switches to each popup tab to capture its rendered HTML through
 * the JS module, and adds modal style and consent settings.
 */
using System.Text;
using System.Text.Json;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Used to resolve an HttpClient at load time; when none is registered, loading from
        /// InitialBptlUrl is skipped.
        /// </summary>
        [Inject]
        private IServiceProvider Services { get; set; } = default!;

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        // ── Duplicate a page ─────────────────────────────────────────────

        private void DuplicateTab(Guid tabId)
        {
            // An unknown id does nothing; no tab is added and no change is signalled.
            var source = _tabs.FirstOrDefault(t => t.Id == tabId);
            if (source == null) return;

            // Deep-copy via JSON, then assign FRESH IDs everywhere so the copy is a fully
            // independent document (sections, sub-components, menu items, document).
            var jsonOpts = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            // Serializing and deserializing with the same options gives a deep copy, so editing
            // the clone cannot change the source document's sections or menu.
            var json = JsonSerializer.Serialize(source.Document, jsonOpts);
            var clone = JsonSerializer.Deserialize<LandingPageDocument>(json, jsonOpts);
            if (clone == null) return;

            clone.Id = Guid.NewGuid().ToString("N");

            // Fresh IDs for menu items.
            foreach (var menuItem in clone.Menu.Items)
                menuItem.Id = Guid.NewGuid().ToString("N");

            // Fresh IDs for sections + sub-components, preserving parent references.
            foreach (var section in clone.Sections)
            {
                section.Id = Guid.NewGuid().ToString("N");

                // The map is built in a first pass over all sub-components so that a child listed
                // before its parent can still be remapped in the second pass. Parent ids that
                // point outside this section are not in the map and stay as they were.
                var idMap = new Dictionary<string, string>();
                foreach (var sub in section.SubComponents)
                {
                    var newId = Guid.NewGuid().ToString("N");
                    idMap[sub.Id] = newId;
                    sub.Id = newId;
                }

                foreach (var sub in section.SubComponents)
                    if (sub.ParentSubComponentId != null && idMap.TryGetValue(sub.ParentSubComponentId, out var mapped))
                        sub.ParentSubComponentId = mapped;
            }

            // Unique title/slug: "Name (Copy)", "Name (Copy 3)", …
            var baseName = string.IsNullOrWhiteSpace(clone.Metadata.Title) ? L("LandingPage_UntitledPage", "Untitled Page") : clone.Metadata.Title;
            // Both title and slug are checked against every open tab, the source included, so
            // duplicating "Home" twice gives "Home (Copy)" and then "Home (Copy 2)".
            clone.Metadata.Title = MakeUniqueDuplicateName(baseName);
            // A blank slug stays blank on the copy rather than getting a "-copy" suffix.
            if (!string.IsNullOrWhiteSpace(clone.Metadata.Slug))
                clone.Metadata.Slug = MakeUniqueDuplicateSlug(clone.Metadata.Slug);

            var newTab = new LandingPageTab { Document = clone };
            // SaveTabState runs while the source tab is still active; RestoreTabState runs only
            // after _activeTabId points at the copy.
            SaveTabState();
            var sourceIndex = _tabs.IndexOf(source);
            // Inserting at sourceIndex + 1 places the copy directly after its original rather than
            // at the end of the strip.
            _tabs.Insert(sourceIndex + 1, newTab);
            _activeTabId = newTab.Id;
            RestoreTabState();
            NotifyDocumentChanged();
        }

        private string MakeUniqueDuplicateName(string baseName)
        {
            // The comparison ignores case, so "home (copy)" on another tab blocks "Home (Copy)".
            // Null titles count as empty strings.
            var taken = _tabs.Select(t => t.Document.Metadata.Title ?? "")
                             .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var candidate = $"{baseName} (Copy)";
            if (!taken.Contains(candidate)) return candidate;

            // Numbers 2 to 999 are tried in order. Example: if "Pricing (Copy)" and "Pricing (Copy
            // 2)" exist, the result is "Pricing (Copy 3)".
            for (var i = 2; i < 1000; i++)
            {
                candidate = $"{baseName} (Copy {i})";
                if (!taken.Contains(candidate)) return candidate;
            }
            // Reached only when all 1000 numbered names are taken; six hex characters of a new
            // GUID make a clash very unlikely, but there is no further check.
            return $"{baseName} (Copy {Guid.NewGuid().ToString("N").Substring(0, 6)})";
        }

        private string MakeUniqueDuplicateSlug(string baseSlug)
        {
            var taken = _tabs.Select(t => t.Document.Metadata.Slug ?? "")
                             .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Same scheme as titles but in slug form. Example: with "about-copy" taken, "about"
            // becomes "about-copy-2". Null slugs count as empty strings, compared without regard
            // to case.
            var candidate = $"{baseSlug}-copy";
            if (!taken.Contains(candidate)) return candidate;

            for (var i = 2; i < 1000; i++)
            {
                candidate = $"{baseSlug}-copy-{i}";
                if (!taken.Contains(candidate)) return candidate;
            }
            return $"{baseSlug}-copy-{Guid.NewGuid().ToString("N").Substring(0, 6)}";
        }

        // ── New page popup ────────────────────────────────────────────────

        private void OpenNewPagePopup()
        {
            // Both choices are reset on every open, so a template or theme picked earlier does not
            // carry over into the next new page.
            _newPageTemplateId = null;
            _newPageThemeId = null;
            _showNewPagePopup = true;
        }

        private void CreateNewPageTab()
        {
            // A template id with no match in _templates is treated like no template: a blank
            // document is created.
            var selectedTemplate = _newPageTemplateId != null
                ? _templates.FirstOrDefault(t => t.Id == _newPageTemplateId)
                : null;

            // Multi-page templates: load all pages at once, ignore NewTab scope
            if (selectedTemplate != null && selectedTemplate.IsMultiPage)
            {
                // A multi-page template replaces the whole project through BuildTabsFromProject
                // instead of adding one tab.
                ApplyMultiPageTemplate(selectedTemplate);
                _showNewPagePopup = false;
                return;
            }

            var doc = new LandingPageDocument();

            if (selectedTemplate != null)
            {
                // Use the full document if available (e.g. cookie bar templates store a ready-made document)
                if (selectedTemplate.Document != null)
                {
                    // The template's document is copied rather than shared, so editing the new
                    // page cannot change the template. Only the document id is replaced here.
                    var jsonOptsDoc = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                    var json = JsonSerializer.Serialize(selectedTemplate.Document, jsonOptsDoc);
                    var copy = JsonSerializer.Deserialize<LandingPageDocument>(json, jsonOptsDoc);
                    if (copy != null)
                    {
                        copy.Id = Guid.NewGuid().ToString("N");
                        doc = copy;
                    }
                }
                else
                {
                    var jsonOpts = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                    // Without a ready-made document, only the sections are deep-copied; Behavior
                    // is assigned directly from the template.
                    var json = JsonSerializer.Serialize(selectedTemplate.Sections, jsonOpts);
                    var sections = JsonSerializer.Deserialize<List<LandingPageSection>>(json, jsonOpts);
                    if (sections != null)
                        doc.Sections.AddRange(sections);
                    doc.Behavior = selectedTemplate.Behavior;
                }
                if (!string.IsNullOrWhiteSpace(selectedTemplate.Name))
                    doc.Metadata.Title = selectedTemplate.Name;
            }

            // A theme picked in the popup overrides any theme id that came with the template
            // document.
            if (_newPageThemeId != null)
                doc.ContentThemeId = _newPageThemeId;

            // The tab starts with the document's own theme and falls back to the component's
            // current ContentTheme when the document has none.
            var tab = new LandingPageTab { Document = doc, ActiveContentTheme = !string.IsNullOrEmpty(doc.ContentThemeId) ? doc.ContentThemeId : ContentTheme };
            SaveTabState();
            _tabs.Add(tab);
            _activeTabId = tab.Id;
            RestoreTabState();

            _showNewPagePopup = false;
            NotifyDocumentChanged();
        }

        private void OverrideCurrentPage()
        {
            // With no template selected, the current page's sections are left alone and only the
            // theme choice below applies.
            if (_newPageTemplateId != null)
            {
                var template = _templates.FirstOrDefault(t => t.Id == _newPageTemplateId);

                // Multi-page templates are always applied at project level
                if (template != null && template.IsMultiPage)
                {
                    ApplyMultiPageTemplate(template);
                    _showNewPagePopup = false;
                    return;
                }

                var sections = new List<LandingPageSection>();
                if (template != null)
                {
                    var jsonOpts = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                    var json = JsonSerializer.Serialize(template.Sections, jsonOpts);
                    sections = JsonSerializer.Deserialize<List<LandingPageSection>>(json, jsonOpts) ?? new();
                }

                // The replacement goes through an undo/redo command and is applied to the current
                // _doc, so applying a template to the page can be undone.
                var cmd = new LpReplaceDocumentCommand(
                    "Apply template",
                    _doc,
                    sections,
                    templateId: _newPageTemplateId,
                    oldTemplateId: null,
                    contentThemeId: null,
                    descriptionResourceKey: "LandingPage_Hist_ApplyTemplate");
                _undoRedo.Execute(cmd, _doc);
            }

            // SelectContentTheme is called after the template command, so the chosen theme is
            // applied on top of the new sections.
            if (_newPageThemeId != null)
                SelectContentTheme(_newPageThemeId);

            // Clear selection since sections may have changed
            _selectedSectionId = null;
            // Ids of previously selected or expanded sections may no longer exist after the
            // replacement, so every selection field is cleared together.
            _selectedSection = null;
            _selectedComponentId = null;
            _expandedSections.Clear();

            _showNewPagePopup = false;
            NotifyDocumentChanged();
        }

        private void ApplyMultiPageTemplate(LandingPageTemplate template)
        {
            var jsonOpts = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            var json = JsonSerializer.Serialize(template.Pages, jsonOpts);
            // A template with no pages yields an empty list and so a project with no pages.
            var docs = JsonSerializer.Deserialize<List<LandingPageDocument>>(json, jsonOpts) ?? new();

            // Re-assign IDs — document level and sections — so they don't clash with existing tabs
            var docIdMap = new Dictionary<string, string>();
            // All document ids are replaced in this first loop, before any menu reference is
            // remapped, so a page can point at a page listed after it.
            foreach (var doc in docs)
            {
                var newDocId = Guid.NewGuid().ToString("N");
                docIdMap[doc.Id] = newDocId;
                doc.Id = newDocId;

                foreach (var sec in doc.Sections)
                {
                    sec.Id = Guid.NewGuid().ToString("N");

                    var idMap = new Dictionary<string, string>();
                    foreach (var sub in sec.SubComponents)
                    {
                        var newId = Guid.NewGuid().ToString("N");
                        idMap[sub.Id] = newId;
                        sub.Id = newId;
                    }
                    foreach (var sub in sec.SubComponents)
                        if (sub.ParentSubComponentId != null && idMap.TryGetValue(sub.ParentSubComponentId, out var mapped))
                            sub.ParentSubComponentId = mapped;

                    // Labels are translated only after the ids have changed; the translation calls
                    // receive the already re-identified section and sub-components.
                    TranslateNewSectionLabel(sec);
                    foreach (var sub in sec.SubComponents)
                        TranslateNewSubComponentLabel(sub);
                }
            }

            // Remap MenuSourcePageId references to the new document IDs
            foreach (var doc in docs)
            {
                var refId = doc.Menu.MenuSourcePageId;
                // References that are empty, or that name a page outside this template, are kept
                // unchanged.
                if (!string.IsNullOrEmpty(refId) && docIdMap.TryGetValue(refId, out var newRefId))
                    doc.Menu.MenuSourcePageId = newRefId;
            }

            var project = new LandingPageProject { Name = template.Name, Pages = docs };

            // Selection is cleared before the tabs are rebuilt, since none of the old section ids
            // survive the rebuild.
            _selectedSectionId = null;
            _selectedSection = null;
            _selectedComponentId = null;
            _expandedSections.Clear();

            BuildTabsFromProject(project);
            NotifyDocumentChanged();
        }

        // ── New empty project ─────────────────────────────────────────────

        private void NewProject()
        {
            // The confirmation dialog is closed first, then the whole project is replaced by one
            // blank page with default settings.
            _showNewProjectConfirm = false;
            var project = new LandingPageProject
            {
                Pages = [new LandingPageDocument()]
            };

            BuildTabsFromProject(project);
            NotifyDocumentChanged();
        }

        private bool IsProjectEmpty()
        {
            // Empty means either no tabs at all, or exactly one tab whose page has no sections and
            // a blank or missing title. Any second tab makes it non-empty.
            if (_tabs.Count == 0) return true;
            if (_tabs.Count > 1) return false;
            var doc = _tabs[0].Document;
            return doc.Sections.Count == 0 && string.IsNullOrWhiteSpace(doc.Metadata?.Title);
        }

        private void OnStartupPopupTemplateSelected(string templateId)
        {
            _showStartupTemplatePopup = false;
            // The popup is hidden before the template is applied, so the editor behind it shows
            // the result.
            ApplyTemplateById(templateId);
        }

        private void OnStartupPopupStartBlank()
        {
            _showStartupTemplatePopup = false;
        }

        private void OnStartupPopupOpenBptl()
        {
            _showStartupTemplatePopup = false;
            OpenBptlFilePicker();
        }

        private void OnStartupPopupCloneWithAi()
        {
            _showStartupTemplatePopup = false;
            OpenCloneWithAi();
        }

        private void OnNewPagePopupCloneWithAi()
        {
            _showNewPagePopup = false;
            // A new tab is created and made active before the clone dialog opens, using whatever
            // template and theme are still selected in the popup.
            CreateNewPageTab();
            OpenCloneWithAi();
        }

        private async Task ScrollTabsLeft()
        {
            // Both scroll methods call the same JS function, differing only in the sign of the 150
            // offset. Nothing happens until the JS module has loaded.
            if (_jsModule != null)
                await _jsModule.InvokeVoidAsync("scrollElement", _tabScrollRef, -150);
        }

        private async Task ScrollTabsRight()
        {
            if (_jsModule != null)
                await _jsModule.InvokeVoidAsync("scrollElement", _tabScrollRef, 150);
        }

        // ── File ops ─────────────────────────────────────────────────────────────────

        private async Task SaveBptl(bool forceDownload = false)
        {
            // On the demo host the demo dialog is shown instead and no serialization happens.
            if (IsDemoFileOpsBlocked("save")) return;
            var project = BuildProjectFromTabs();
            var data = BptlSerializer.Serialize(project);

            // How the save modes combine: Callback with a subscriber invokes the callback only;
            // Callback without a subscriber downloads instead; Download downloads only; Both
            // invokes the callback if subscribed and also downloads. forceDownload adds a download
            // to any mode.
            var doCallback = SaveMode == LandingPageSaveMode.Callback || SaveMode == LandingPageSaveMode.Both;
            bool doDownload = forceDownload || SaveMode == LandingPageSaveMode.Download || SaveMode == LandingPageSaveMode.Both;

            // Only fall back to download when the callback has no subscriber —
            // never download twice in the same save.
            if (SaveMode == LandingPageSaveMode.Callback && !OnSaveBptl.HasDelegate)
                doDownload = true;

            // The callback receives the same serialized bytes that a download would write.
            if (doCallback && OnSaveBptl.HasDelegate)
                await OnSaveBptl.InvokeAsync(data);

            if (doDownload && _jsModule != null)
            {
                // Lowercasing before the replacement matters, because the pattern only allows
                // lowercase letters. Example: project "My Site!" becomes "my-site-.bptl", and a
                // blank name gives "project.bptl".
                var name = (string.IsNullOrWhiteSpace(project.Name) ? "project" : project.Name).ToLowerInvariant();
                var fileName = System.Text.RegularExpressions.Regex.Replace(name, @"[^a-z0-9\-_]", "-") + ".bptl";
                // The bytes go to JS as a base64 string because the JS call passes text, not a raw
                // byte array.
                await _jsModule.InvokeVoidAsync("downloadBytesBase64", Convert.ToBase64String(data), fileName, "application/octet-stream");
            }
        }

        private void OpenBptlFilePicker()
        {
            if (IsDemoFileOpsBlocked("open")) return;
            _showBptlFileInput = true;
        }

        private async Task OnBptlFileUploaded(List<EvnobexUploadFile> files)
        {
            _showBptlFileInput = false;
            // Only the first uploaded file is read; any others are ignored.
            if (files.Count == 0) return;

            var file = files[0];
            // The limit is 52,428,800 bytes (50 MiB); a larger file makes the browser stream throw
            // rather than be truncated.
            using var stream = file.BrowserFile.OpenReadStream(maxAllowedSize: 52_428_800);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);

            var bytes = ms.ToArray();
            // An empty file, or one that does not deserialize, leaves the current project
            // untouched, and the editor says why.
            var project = bytes.Length == 0 ? null : BptlSerializer.DeserializeProject(bytes);
            if (project == null)
            {
                ShowNotification(string.Format(L("LandingPage_OpenNotBptl", "{0} is not a .bptl project; the project is unchanged."), file.Name));
                return;
            }

            BuildTabsFromProject(project);
            NotifyDocumentChanged();
            // StateHasChanged is called explicitly because this runs as an upload event handler
            // and the tabs have been rebuilt.
            StateHasChanged();
        }

        /// <summary>
        /// Fetch a .bptl from <see cref="InitialBptlUrl"/> on startup.
        /// </summary>
        private async Task TryLoadInitialBptlFromUrl()
        {
            if (string.IsNullOrWhiteSpace(InitialBptlUrl)) return;

            var http = Services.GetService<System.Net.Http.HttpClient>();
            if (http == null) return;

            try
            {
                var url = InitialBptlUrl;
                // A relative path is resolved against Navigation.BaseUri, so the URL can be given
                // relative to the app's base path.
                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    url = new Uri(new Uri(Navigation.BaseUri), url).ToString();

                var bytes = await http.GetByteArrayAsync(url);
                // An empty response or an undeserializable file leaves the current project in
                // place without any message.
                if (bytes.Length == 0) return;

                var project = BptlSerializer.DeserializeProject(bytes);
                if (project == null) return;

                BuildTabsFromProject(project);
                NotifyDocumentChanged();
                StateHasChanged();
            }
            catch
            {
                // Ignore bad handoff URLs on the editor page.
            }
        }

        private bool IsDemoFileOpsBlocked(string verb)
        {
            if (!IsDemoHost) return false;
            // Any verb other than "save" gets the message for opening files.
            _demoFileOpsMessage = verb == "save"
                ? "Saving .bptl files is disabled on the public demo. Run QualaRix locally or in your own deployment to save and load projects."
                : "Opening .bptl files is disabled on the public demo. Run QualaRix locally or in your own deployment to save and load projects.";
            _showDemoFileOpsDialog = true;
            // The file menu is closed so the dialog is not shown over an open menu.
            _showFileMenu = false;
            return true;
        }

        private bool IsDemoHost
        {
            get
            {
                try
                {
                    // Only the host part is compared, lowercased, so scheme, port and path do not
                    // matter. A base URI that fails to parse counts as not the demo.
                    var host = new Uri(Navigation.BaseUri).Host.ToLowerInvariant();
                    return host is "demo-site.example" or "www.demo-site.example";
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Parsing uses the invariant culture, so the decimal point is always "."; null or
        /// unparsable text yields 0.
        /// </summary>
        private static decimal ParseDecimal(string value)
            => decimal.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0m;

        /// <summary>
        /// Resolves a page slug against the project BaseUrl.
        /// </summary>
        private string ResolvePageLink(string? slug)
        {
            // A blank slug yields "#", a link that stays on the current page.
            if (string.IsNullOrWhiteSpace(slug)) return "#";

            // Trailing slashes are trimmed so exactly one slash joins the parts. Example: BaseUrl
            // "/site/" and slug "pricing" give "/site/pricing.html"; a blank BaseUrl gives
            // "pricing.html".
            var baseUrl = _project.BaseUrl.TrimEnd('/');
            if (!string.IsNullOrWhiteSpace(baseUrl))
                return baseUrl + "/" + slug + ".html";

            return slug + ".html";
        }

        private LandingPageDocument? FindPopupTargetDoc(string? slug)
        {
            if (string.IsNullOrWhiteSpace(slug)) return null;
            // Only tabs with Popup behavior are considered, the slug must match exactly including
            // case, and the first match wins.
            return _tabs.FirstOrDefault(t =>
                t.Document.Behavior == LandingPageBehavior.Popup &&
                (t.Document.Metadata.Slug ?? "") == slug)?.Document;
        }

        private async Task<List<object>?> CapturePopupSnapshots()
        {
            // With no JS module or no popup pages, an empty list is returned, not null.
            if (_jsModule == null) return new List<object>();

            var popupTabs = _tabs.Where(t => t.Document.Behavior == LandingPageBehavior.Popup).ToList();
            if (popupTabs.Count == 0) return new List<object>();

            var snapshots = new List<object>();
            var originalTabId = _activeTabId;
            try
            {
                foreach (var popTab in popupTabs)
                {
                    // A popup without a slug is given one from its title, or "popup", plus the
                    // document id. This changes the document itself, so the slug persists after
                    // export.
                    if (string.IsNullOrWhiteSpace(popTab.Document.Metadata.Slug))
                        popTab.Document.Metadata.Slug = SlugifyTitle(string.IsNullOrWhiteSpace(popTab.Document.Metadata.Title) ? "popup" : popTab.Document.Metadata.Title, popTab.Document.Id);

                    if (_activeTabId != popTab.Id)
                    {
                        // Each popup must be the active, rendered tab before its HTML can be read,
                        // so the editor switches to it, re-renders and waits for the JS render
                        // signal.
                        SwitchTab(popTab.Id);
                        await InvokeAsync(StateHasChanged);
                        await _jsModule.InvokeVoidAsync("waitForRender");
                    }
                    // A null result skips that popup; the other popups are still captured.
                    var html = await _jsModule.InvokeAsync<string?>("capturePopupContent", _editorId);
                    if (html != null)
                    {
                        // Each snapshot carries the captured HTML with the modal settings; consent
                        // data is added only for GDPR popups and is null otherwise.
                        var d = popTab.Document;
                        var modalStyle = BuildPopupModalStyle(d);
                        snapshots.Add(new
                        {
                            slug          = d.Metadata.Slug ?? "",
                            title         = d.Metadata.Title ?? "",
                            style         = modalStyle,
                            hideHeader    = d.PopupHideHeader,
                            isModal       = d.PopupIsModal,
                            isGdpr        = d.IsGdpr,
                            gdprSnapshot  = d.IsGdpr ? BuildGdprSnapshot(d.Gdpr) : null,
                            html          = html
                        });
                    }
                }
            }
            finally
            {
                // Runs even if a capture call throws, so the user returns to the tab they were on.
                // A failing render wait here is swallowed so it cannot hide the original
                // exception.
                if (_activeTabId != originalTabId)
                {
                    SwitchTab(originalTabId);
                    await InvokeAsync(StateHasChanged);
                    try { await _jsModule.InvokeVoidAsync("waitForRender"); } catch { }
                }
            }

            return snapshots;
        }

        private void OpenPopupPreview(LandingPageDocument doc)
        {
            _popupPreviewDoc = doc;
        }

        private void ClosePopupPreview()
        {
            _popupPreviewDoc = null;
        }

        private object BuildGdprSnapshot(GdprPopupSettings? g)
        {
            if (g == null) return null!;
            // The built-in defaults supply label, description and switch values for any category
            // that the settings leave blank or do not list.
            var defaults = GdprPopupSettings.DefaultCategories().ToDictionary(c => c.Category);
            var categories = new[]
                {
                    GdprConsentCategory.Necessary, GdprConsentCategory.Functional,
                    GdprConsentCategory.Analytics, GdprConsentCategory.Marketing
                }
                .Where(c => c == GdprConsentCategory.Necessary || g.EnabledCategories.HasFlag(c))
                .Select(c =>
                {
                    var cfg = g.Categories.FirstOrDefault(x => x.Category == c);
                    var def = defaults[c];
                    return new
                    {
                        category = c.ToString().ToLowerInvariant(),
                        label = string.IsNullOrWhiteSpace(cfg?.Label) ? def.Label : cfg!.Label,
                        description = string.IsNullOrWhiteSpace(cfg?.Description) ? def.Description : cfg!.Description,
                        defaultEnabled = c == GdprConsentCategory.Necessary || (cfg?.DefaultEnabled ?? def.DefaultEnabled),
                        locked = c == GdprConsentCategory.Necessary || (cfg?.Locked ?? def.Locked)
                    };
                })
                .ToList();

            var frameworks = new[]
                {
                    GdprFrameworkBadge.DataPrivacyFramework, GdprFrameworkBadge.IsoIec27701,
                    GdprFrameworkBadge.IabTcf, GdprFrameworkBadge.IcoUk
                }
                .Where(f => g.Frameworks.HasFlag(f))
                .Select(f => new
                {
                    framework = f.ToString(),
                    label = FrameworkLabel(f),
                    url = g.FrameworkPolicyUrls.TryGetValue(f.ToString(), out var u) ? u : ""
                })
                .ToList();

            return new
            {
                renderLocation  = g.RenderLocation.ToString(),
                externalProvider = g.ExternalProvider.ToString(),
                providerConfigId = g.ProviderConfigId ?? "",
                providerRegion   = g.ProviderRegion ?? "",
                storageKey       = string.IsNullOrWhiteSpace(g.StorageKey) ? "evnobex-consent-v1" : g.StorageKey,
                eventName        = string.IsNullOrWhiteSpace(g.ConsentEventName) ? "evnobex-consent-changed" : g.ConsentEventName,
                showRevisit      = g.ShowRevisitButton,
                acceptAll        = g.AcceptAllLabel ?? "Accept all",
                rejectAll        = g.RejectAllLabel ?? "Reject all",
                customize        = g.CustomizeLabel ?? "Customize",
                save             = g.SavePreferencesLabel ?? "Save preferences",
                categories,
                frameworks
            };
        }

        private static string BuildPopupModalStyle(LandingPageDocument doc)
        {
            // Example: width 600, height set to auto, unit blank, border width 1, radius 8 and no
            // border colour give
            // "width:600px;height:auto;max-width:95vw;max-height:95vh;overflow:auto;border:1px
            // solid" followed by the default colour and "border-radius:8px;".
            var unit = string.IsNullOrWhiteSpace(doc.PopupSizeUnit) ? "px" : doc.PopupSizeUnit;
            var w = doc.PopupWidthAuto  ? "auto" : doc.PopupWidth.ToString(System.Globalization.CultureInfo.InvariantCulture) + unit;
            var h = doc.PopupHeightAuto ? "auto" : doc.PopupHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + unit;
            var bc = string.IsNullOrWhiteSpace(doc.PopupBorderColor) ? "#dee2e6" : doc.PopupBorderColor;
            // The 95vw and 95vh caps keep a large fixed-size popup inside the viewport, with
            // overflow:auto letting its content scroll.
            return $"width:{w};height:{h};" +
                   $"max-width:95vw;max-height:95vh;overflow:auto;" +
                   $"border:{doc.PopupBorderWidth}px solid {bc};" +
                   $"border-radius:{doc.PopupBorderRadius}px;";
        }

        /// <summary>
        /// Enum.TryParse is case-sensitive here, and a numeric string also parses; anything else
        /// returns defaultValue.
        /// </summary>
        private static T ParseEnum<T>(string value, T defaultValue) where T : struct, Enum
            => Enum.TryParse(value, out T result) ? result : defaultValue;

        /// <summary>
        /// Section types not listed here, including any added later, get the plain square icon.
        /// </summary>
        private static string GetSectionIcon(LandingPageSectionType type) => type switch
        {
            LandingPageSectionType.Header       => "⭐",
            LandingPageSectionType.Features     => "✨",
            LandingPageSectionType.Content      => "✏",
            LandingPageSectionType.ImageText    => "🖼",
            LandingPageSectionType.Testimonials => "💬",
            LandingPageSectionType.Pricing      => "💰",
            LandingPageSectionType.Contact      => "✉",
            LandingPageSectionType.Footer       => "━",
            LandingPageSectionType.Carousel     => "🎞",
            LandingPageSectionType.Custom       => "⚙",
            _                                   => "■"
        };
    }
}
