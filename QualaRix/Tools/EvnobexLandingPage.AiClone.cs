/*
 * Edits the sections of the open landing page and runs the "clone with AI" flow, which turns a
 * fetched URL into a new set of sections. Every edit to the document is wrapped in a command and
 * run through _undoRedo.Execute, then NotifyDocumentChanged is called. The confirmation dialogs
 * share one pattern: a Confirm method or change handler stores the pending item and sets a show
 * flag, and the matching Closed handler acts only on the expected reason before clearing that
 * state. The clone flow is a phase machine that OnCloneWithAiClosed moves forward on Ok: Input
 * goes to Fetching, then Analyzing, then Review, then Generating, and the document is replaced at
 * the end. Any step can fall into Error, and _cloneErrorRetryFrom records where a retry should
 * resume. AnalyzeAsync and GenerateAsync signal failure by returning null and may leave a message
 * in _cloneErrorMessage.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Evnobex.Components.Common;
using Evnobex.Components.Tools.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Builds a fresh section from the template factory for the requested type, localises its
    /// labels, appends it through an undoable command, then selects it.
    /// </summary>
    private void AddSection(LandingPageSectionType sectionType)
    {
        // The add menu is closed before the ReadOnly check, so a read-only editor still dismisses
        // the menu without adding anything.
        _showAddMenu = false;
        if (ReadOnly) return;

        // The new Order is one past the highest existing Order, not the section count, so gaps are
        // kept. For example, orders 0, 3, 5 give 6, and an empty document gives 0.
        var insertOrder = _doc.Sections.Count > 0
            ? _doc.Sections.Max(s => s.Order) + 1
            : 0;

        // Any type without its own arm, including values added to the enum later, becomes a custom
        // section.
        LandingPageSection newSection = sectionType switch
        {
            LandingPageSectionType.Header => LandingPageTemplates.CreateHeaderSection(insertOrder),
            LandingPageSectionType.Features => LandingPageTemplates.CreateFeaturesSection(insertOrder),
            LandingPageSectionType.Content => LandingPageTemplates.CreateContentSection(insertOrder, "Content"),
            LandingPageSectionType.ImageText => LandingPageTemplates.CreateImageTextSection(insertOrder),
            LandingPageSectionType.Testimonials => LandingPageTemplates.CreateTestimonialsSection(insertOrder),
            LandingPageSectionType.Pricing => LandingPageTemplates.CreatePricingSection(insertOrder),
            LandingPageSectionType.Contact => LandingPageTemplates.CreateContactSection(insertOrder),
            LandingPageSectionType.Footer => LandingPageTemplates.CreateFooterSection(insertOrder),
            LandingPageSectionType.Custom => LandingPageTemplates.CreateCustomSection(insertOrder),
            LandingPageSectionType.Carousel => LandingPageTemplates.CreateCarouselSection(insertOrder),
            _ => LandingPageTemplates.CreateCustomSection(insertOrder)
        };

        // Translate the newly created section + its subcomponents
        TranslateNewSectionLabel(newSection);
        // Labels are translated before the add command runs, so the section enters the document
        // already localised.
        foreach (var sc in newSection.SubComponents)
            TranslateNewSubComponentLabel(sc);

        // The insert position is the current section count, which is the end of the list, whatever
        // insertOrder holds.
        var cmd = new LpAddSectionCommand(newSection, _doc.Sections.Count);
        _undoRedo.Execute(cmd, _doc);
        _selectedSectionId = newSection.Id;
        _selectedSection = newSection;
        // The component selection is set to the section's own id, so the section itself is
        // selected rather than one of its subcomponents.
        _selectedComponentId = newSection.Id;
        // The section is only expanded when it has subcomponents to show.
        if (newSection.SubComponents.Count > 0) _expandedSections.Add(newSection.Id);
        NotifyDocumentChanged();
    }

    /// <summary>
    /// Nothing is removed yet. The section is stored for the confirmation dialog, and the dialog's
    /// Yes path calls DeleteConfirmed.
    /// </summary>
    private void ConfirmDeleteSection(LandingPageSection section)
    {
        _sectionToDelete = section;
        _showSectionDeleteDialogue = true;
    }

    private void DeleteConfirmed()
    {
        // This returns with no effect when no section is pending, for example if the dialog closes
        // twice.
        if (_sectionToDelete is null) return;
        var cmd = new LpRemoveSectionCommand(_sectionToDelete);
        _undoRedo.Execute(cmd, _doc);
        // The selection is cleared only when the removed section was the selected one. Any other
        // selection survives the delete.
        if (_selectedSectionId == _sectionToDelete.Id)
        {
            _selectedSectionId = null;
            _selectedSection = null;
            _selectedComponentId = null;
        }
        // Order values are renumbered to 0..n-1 in list order after the removal, so they have no
        // gaps again.
        ReorderSections();
        NotifyDocumentChanged();
    }

    /// <summary>
    /// Only Yes deletes. Every close reason clears the pending section and hides the dialog.
    /// </summary>
    private void OnSectionDeleteDialogueClosed(Controls.EvnobexDialogueResult result)
    {
        if (result.Reason == Controls.EvnobexDialogueCloseReason.Yes)
            DeleteConfirmed();
        _sectionToDelete = null;
        _showSectionDeleteDialogue = false;
    }

    private void ToggleSectionVisibility(LandingPageSection section)
    {
        ExecuteToggleVisibility(section);
    }

    private void ToggleAddMenu()
    {
        _showAddMenu = !_showAddMenu;
    }

    /// <summary>
    /// Called from JavaScript after a drag-and-drop, with the dragged section id, the drop-target
    /// id and which side of the target it was dropped on.
    /// </summary>
    [JSInvokable]
    public void OnSectionReordered(string sourceId, string targetId, bool insertBefore)
    {
        var source = _doc.Sections.FirstOrDefault(s => s.Id == sourceId);
        var target = _doc.Sections.FirstOrDefault(s => s.Id == targetId);
        // Ids that match no section, such as a stale drag, are ignored silently.
        if (source is null || target is null) return;

        var fromIndex = _doc.Sections.IndexOf(source);
        var toIndex = _doc.Sections.IndexOf(target);
        // Dropping after the target means the slot after it. If the source sits before the target,
        // taking it out shifts the target down by one. Example with [A,B,C,D]: dragging A after C
        // gives 2+1=3, then 0<3 gives 2, and C is at 1 once A is out, so A lands right after it.
        // Dragging D before B keeps 1.
        if (!insertBefore) toIndex++;
        if (fromIndex < toIndex) toIndex--;

        var cmd = new LpReorderSectionCommand(fromIndex, toIndex, source.Label);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
        // The call comes in from JS, outside the renderer's synchronisation context, so the
        // re-render is sent through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Rewrites every section's Order to match its position in the list.
    /// </summary>
    private void ReorderSections()
    {
        for (var i = 0; i < _doc.Sections.Count; i++)
            _doc.Sections[i].Order = i;
    }

    // ================================
    // SubComponent deletion
    // ================================

    private void ConfirmDeleteSubComponent(string sectionId, LandingPageSubComponent sc)
    {
        // Both the owning section id and the subcomponent are stored, because removal needs both
        // once the dialog is confirmed.
        _subCompToDeleteSectionId = sectionId;
        _subCompToDelete = sc;
        _showSubCompDeleteDialogue = true;
    }

    private void OnSubCompDeleteDialogueClosed(Controls.EvnobexDialogueResult result)
    {
        // Removal needs a Yes and both stored values. Every close reason still clears them and
        // hides the dialog.
        if (result.Reason == Controls.EvnobexDialogueCloseReason.Yes
            && _subCompToDelete is not null
            && _subCompToDeleteSectionId is not null)
        {
            ExecuteRemoveSubComponent(_subCompToDeleteSectionId, _subCompToDelete);
        }
        _subCompToDelete = null;
        _subCompToDeleteSectionId = null;
        _showSubCompDeleteDialogue = false;
    }

    // ================================
    // Background Image (Page mode)
    // ================================

    private void OnBgImageDeleteDialogueClosed(Controls.EvnobexDialogueResult result)
    {
        // Yes clears the page background by setting the URL to an empty string. Every close reason
        // hides the dialog.
        if (result.Reason == Controls.EvnobexDialogueCloseReason.Yes)
        {
            _bgImageUrl = "";
            StateHasChanged();
        }
        _showBgImageDeleteDialogue = false;
    }

    private void OnTemplateSelected(ChangeEventArgs e)
    {
        // An empty or null selection, such as a placeholder option, does nothing.
        var id = e.Value?.ToString();
        if (string.IsNullOrEmpty(id)) return;

        // Ask for confirmation only when there is content that would be replaced
        if (HasUnsavedTemplateContent())
        {
            // The id is kept until OnTemplateConfirmClosed decides between save-and-apply, apply,
            // or nothing.
            _pendingTemplateId = id;
            _showTemplateConfirm = true;
            return;
        }

        ApplyTemplateById(id);
    }

    /// <summary>
    /// Checks every open tab, not just the active one, so content in any tab triggers the
    /// confirmation.
    /// </summary>
    private bool HasUnsavedTemplateContent() => _tabs.Any(t => t.Document.Sections.Count > 0);

    private async Task OnTemplateConfirmClosed(Controls.EvnobexDialogueResult result)
    {
        // The pending id is taken and cleared first, so every exit path, Cancel included, leaves
        // no stale id behind.
        var pending = _pendingTemplateId;
        _pendingTemplateId = null;

        if (string.IsNullOrEmpty(pending)) return;

        if (result.Reason == Controls.EvnobexDialogueCloseReason.Yes)
        {
            // "Save current work & apply template" — save first, then apply
            await SaveBptl(false);
            ApplyTemplateById(pending);
        }
        else if (result.Reason == Controls.EvnobexDialogueCloseReason.No)
        {
            // "Apply template" — no save, apply directly
            ApplyTemplateById(pending);
        }
        // Cancel / Ok: do nothing
    }

    /// <summary>
    /// Opens the clone dialog in a clean Input state, dropping any URL, fetch, analysis, answers or
    /// error left from an earlier run.
    /// </summary>
    private void OpenCloneWithAi()
    {
        // Close any of the three nav menus so the modal is the only thing on screen.
        _showFileMenu = false;
        _showTemplateMenu = false;
        _showHelpMenu = false;

        _cloneWithAiPhase = CloneWithAiPhase.Input;
        _cloneUrl = "";
        _cloneAnalysisResult = null;
        _cloneFetchResult = null;
        _cloneSelectedAnswers.Clear();
        _cloneChosenTemplateId = "";
        _cloneErrorMessage = null;

        // Only non-popup templates can be offered as the target of a cloned page.
        _cloneTemplateChoices = _templates
            .Where(t => t.Behavior != LandingPageBehavior.Popup)
            .Select(t => t.Id)
            .ToList();

        _showCloneWithAiDialog = true;
    }

    /// <summary>
    /// Fired once a key has been supplied from the NoKey phase. The flow goes back to Input so the
    /// user can press Ok again, and the key itself is not used here.
    /// </summary>
    private async Task OnCloneKeyActivated((string Vendor, string Key) _)
    {
        _cloneWithAiPhase = CloneWithAiPhase.Input;
        // Yield one tick before re-rendering the dialog.
        await Task.Yield();
        StateHasChanged();
    }

    /// <summary>
    /// Sink for the Review-phase template dropdown: stores the chosen template id.
    /// </summary>
    private void OnCloneTemplateChanged(string? newId)
    {
        // A cleared dropdown stores "", which matches no template, so AdvanceFromReviewAsync would
        // then report the template as missing.
        _cloneChosenTemplateId = newId ?? "";
    }

    /// <summary>
    /// The dialog closes itself on any button, so every branch that wants it to stay visible sets
    /// _showCloneWithAiDialog back to true.
    /// </summary>
    private async Task OnCloneWithAiClosed(Controls.EvnobexDialogueResult result)
    {
        // Cancel closes regardless of phase. Don't re-open after a cancel.
        if (result.Reason == Controls.EvnobexDialogueCloseReason.Cancel)
        {
            _cloneWithAiPhase = CloneWithAiPhase.Input;
            _showCloneWithAiDialog = false;
            return;
        }

        // Any reason other than Ok leaves the state unchanged.
        if (result.Reason != Controls.EvnobexDialogueCloseReason.Ok)
            return;

        // Ok means "next step", and what it does depends on the current phase.
        switch (_cloneWithAiPhase)
        {
            case CloneWithAiPhase.Input:
                await AdvanceFromInputAsync();
                break;
            case CloneWithAiPhase.Review:
                await AdvanceFromReviewAsync();
                break;
            case CloneWithAiPhase.Error:
                await RetryFromErrorAsync();
                break;
            default:
                // NoKey and the in-flight phases (Fetching / Analyzing / Generating) close
                // only via X — reopen the dialog so the user is still seeing the same content.
                _showCloneWithAiDialog = true;
                break;
        }
    }

    /// <summary>
    /// Validates the URL, resolves an AI client, fetches the page and analyses it. Each stage shows
    /// its own phase, and any failure goes to Error with a retry point of Input or Analyzing.
    /// </summary>
    private async Task AdvanceFromInputAsync()
    {
        _cloneErrorMessage = null;

        // Strip bidi overrides, zero-widths and similar invisible characters before the
        // URL is validated and placed into the analysis prompt.
        _cloneUrl = AsciiSanitizer.StripInvisibles(_cloneUrl);

        // URL validation — only http(s) allowed.
        if (string.IsNullOrWhiteSpace(_cloneUrl)
            || !Uri.TryCreate(_cloneUrl, UriKind.Absolute, out var parsed)
            || parsed.Scheme != "http" && parsed.Scheme != "https")
        {
            _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorBadUrl", "Enter a valid http(s) URL.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Input;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            _showCloneWithAiDialog = true;
            return;
        }

        // The key is resolved before any network fetch, so a missing key costs nothing and shows
        // the NoKey phase instead.
        var resolution = await AiKeyResolver.ResolveAsync(
            Services, JS, capability: AiCapabilities.Text, L: L, config: EvnobexAppState?.AiVendorKeys);
        if (resolution.TextClient is null)
        {
            _cloneWithAiPhase = CloneWithAiPhase.NoKey;
            _showCloneWithAiDialog = true;
            StateHasChanged();
            return;
        }

        _cloneWithAiPhase = CloneWithAiPhase.Fetching;
        _showCloneWithAiDialog = true;
        // This renders the Fetching phase before the fetch is awaited, so progress is visible.
        StateHasChanged();

        if (CloneFetcher is null)
        {
            _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorFetcherMissing", "URL fetcher is not configured on this host.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Input;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        try
        {
            // Any exception from the fetcher is turned into one generic message, and the exception
            // detail is not shown.
            _cloneFetchResult = await CloneFetcher.FetchAsync(_cloneUrl);
        }
        catch
        {
            _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorFetch", "Could not fetch the URL.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Input;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        // This matches both a null result and one with Ok false. The fetcher's own message is
        // preferred when it gives one.
        if (_cloneFetchResult is not { Ok: true })
        {
            _cloneErrorMessage = _cloneFetchResult?.ErrorMessage
                ?? L("LandingPage_CloneWithAi_ErrorFetch", "Could not fetch the URL.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Input;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        _cloneWithAiPhase = CloneWithAiPhase.Analyzing;
        StateHasChanged();

        try
        {
            // The analysis can be retried from Error, because the fetched content stays in
            // _cloneFetchResult.
            _cloneAnalysisResult = await AnalyzeAsync(resolution.TextClient, _cloneFetchResult);
        }
        catch (Exception ex)
        {
            _cloneErrorMessage = ex.Message;
            _cloneErrorRetryFrom = CloneWithAiPhase.Analyzing;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        if (_cloneAnalysisResult is null)
        {
            // AnalyzeAsync may already have stored the AI error, so the generic text is only a
            // fallback.
            if (_cloneErrorMessage is null)
                _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorAnalyze", "The AI could not analyze the page.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Analyzing;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        // Pre-select the model's suggestion in the dropdown if it is one of the offered
        // templates; otherwise fall back to the first choice (or "" when there is none).
        _cloneChosenTemplateId = _cloneTemplateChoices.Contains(_cloneAnalysisResult.SuggestedTemplateId)
            ? _cloneAnalysisResult.SuggestedTemplateId
            : _cloneTemplateChoices.FirstOrDefault() ?? "";
        // Answers are cleared so choices made for an earlier set of questions never carry over to
        // new ones.
        _cloneSelectedAnswers.Clear();
        _cloneWithAiPhase = CloneWithAiPhase.Review;
    }

    /// <summary>
    /// Runs generation for the reviewed analysis and chosen template, gives the result fresh ids,
    /// and replaces the document in one undoable step.
    /// </summary>
    private async Task AdvanceFromReviewAsync()
    {
        if (_cloneAnalysisResult is null || _cloneFetchResult is null) return;

        // Unanswered questions keep the dialog open in Review without an error message.
        if (!AllClarifyingQuestionsAnswered())
        {
            _showCloneWithAiDialog = true;
            return;
        }

        _cloneErrorMessage = null;

        // The template is looked up again by id, because the list may have changed since the
        // choices were built.
        var template = _templates.FirstOrDefault(t => t.Id == _cloneChosenTemplateId);
        if (template is null)
        {
            _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorTemplateMissing", "The chosen template no longer exists.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Review;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        // The key is resolved again, because it may have been removed or changed while the user
        // was reviewing.
        var resolution = await AiKeyResolver.ResolveAsync(
            Services, JS, capability: AiCapabilities.Text, L: L, config: EvnobexAppState?.AiVendorKeys);
        if (resolution.TextClient is null)
        {
            _cloneWithAiPhase = CloneWithAiPhase.NoKey;
            _showCloneWithAiDialog = true;
            return;
        }

        _cloneWithAiPhase = CloneWithAiPhase.Generating;
        _showCloneWithAiDialog = true;
        StateHasChanged();

        List<LandingPageSection>? sections;
        try
        {
            sections = await GenerateAsync(resolution.TextClient, _cloneFetchResult, template, _cloneAnalysisResult, _cloneSelectedAnswers);
        }
        catch (Exception ex)
        {
            _cloneErrorMessage = ex.Message;
            _cloneErrorRetryFrom = CloneWithAiPhase.Generating;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        // An empty array is treated like a failure, so a generated page with no sections never
        // replaces the document.
        if (sections is null || sections.Count == 0)
        {
            if (_cloneErrorMessage is null)
                _cloneErrorMessage = L("LandingPage_CloneWithAi_ErrorGenerate", "The AI could not generate sections.");
            _cloneErrorRetryFrom = CloneWithAiPhase.Generating;
            _cloneWithAiPhase = CloneWithAiPhase.Error;
            return;
        }

        // Give every generated section and subcomponent a fresh id and remap parent links.
        foreach (var section in sections)
        {
            section.Id = Guid.NewGuid().ToString("N");
            var idMap = new Dictionary<string, string>();
            foreach (var sc in section.SubComponents)
            {
                var newId = Guid.NewGuid().ToString("N");
                idMap[sc.Id] = newId;
                sc.Id = newId;
            }
            foreach (var sc in section.SubComponents)
            {
                if (sc.ParentSubComponentId is not null && idMap.TryGetValue(sc.ParentSubComponentId, out var newParentId))
                    sc.ParentSubComponentId = newParentId;
            }
        }

        // The whole replacement is one command, so a single undo brings back the previous
        // document.
        var cmd = new LpReplaceDocumentCommand(
            L("LandingPage_CloneWithAi_UndoDescription", "Clone from URL"),
            _doc, sections, template.Id, null, null, null, null);
        _undoRedo.Execute(cmd, _doc);
        NotifyDocumentChanged();
        // On success the dialog closes and the phase resets, so the next open starts at Input.
        _showCloneWithAiDialog = false;
        _cloneWithAiPhase = CloneWithAiPhase.Input;
    }

    /// <summary>
    /// Resumes at the stage recorded in _cloneErrorRetryFrom, and clears the old message first.
    /// </summary>
    private async Task RetryFromErrorAsync()
    {
        _cloneErrorMessage = null;

        switch (_cloneErrorRetryFrom)
        {
            case CloneWithAiPhase.Input:
                _cloneWithAiPhase = CloneWithAiPhase.Input;
                _showCloneWithAiDialog = true;
                break;
            // Retrying analysis reruns all of AdvanceFromInputAsync, which fetches the URL again
            // before analysing, and it only does so when an earlier fetch result exists.
            case CloneWithAiPhase.Analyzing:
                if (_cloneFetchResult is null)
                {
                    _cloneWithAiPhase = CloneWithAiPhase.Input;
                    _showCloneWithAiDialog = true;
                }
                else
                {
                    await AdvanceFromInputAsync();
                }
                break;
            // Review is restored first, so if answers are found incomplete the user lands back on
            // the review screen.
            case CloneWithAiPhase.Generating:
                _cloneWithAiPhase = CloneWithAiPhase.Review;
                _showCloneWithAiDialog = true;
                await AdvanceFromReviewAsync();
                break;
            default:
                _cloneWithAiPhase = CloneWithAiPhase.Input;
                _showCloneWithAiDialog = true;
                break;
        }
    }

    /// <summary>
    /// Resolve the editor's active UI culture for inclusion in the AI prompts. Falls back
    /// to a fixed default if the culture state is not yet populated (e.g. during boot).
    /// </summary>
    private string ResolveActiveCulture()
    {
        // CultureState is tried first, then the thread UI culture. The invariant culture has an
        // empty name, which falls back to "en-GB".
        var fromState = CultureState?.CurrentCulture;
        if (!string.IsNullOrWhiteSpace(fromState))
            return fromState;

        var ui = System.Globalization.CultureInfo.CurrentUICulture.Name;
        return !string.IsNullOrWhiteSpace(ui) ? ui : "en-GB";
    }

    /// <summary>
    /// Build the catalogue of templates offered to the AI in the analysis prompt. Excludes
    /// popup-behaviour templates — they would never be a "page" answer.
    /// </summary>
    private List<CloneTemplateCatalogEntry> BuildCloneTemplateCatalog()
    {
        // Each entry carries the template's id, name, description and non-empty section labels as
        // a short summary for the model.
        var list = new List<CloneTemplateCatalogEntry>();
        foreach (var tpl in _templates)
        {
            if (tpl.Behavior == LandingPageBehavior.Popup)
                continue;

            var typeNames = tpl.Sections
                .Select(s => s.Label ?? string.Empty)
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();
            list.Add(new CloneTemplateCatalogEntry(
                tpl.Id,
                tpl.Name,
                tpl.Description ?? string.Empty,
                typeNames));
        }
        return list;
    }

    /// <summary>
    /// Stage 2 of the Create-with-AI pipeline: send the URL summary + template catalogue
    /// to the AI and parse a <see cref="CloneWithAiAnalysis" />. Returns null on failure;
    /// AI call errors are stored in <see cref="_cloneErrorMessage" />. Single-shot — the
    /// analysis call does not retry automatically.
    /// </summary>
    private async Task<CloneWithAiAnalysis?> AnalyzeAsync(
        Evnobex.Ai.Abstractions.ITextAiClient textClient,
        LandingPageCloneFetchResult fetch)
    {
        // Builds a strict-JSON prompt from the culture instruction, the template catalogue and the
        // fetched page, then calls the model once and parses and validates its reply.
        var culture = ResolveActiveCulture();
        var catalog = BuildCloneTemplateCatalog();
        var catalogJson = JsonSerializer.Serialize(catalog, _cloneJsonOpts);
        var fetchJson = JsonSerializer.Serialize(fetch, _cloneJsonOpts);

        var promptBuilder = new StringBuilder()
            .AppendLine("You are a landing-page design analyst working inside the QualaRix editor.")
            .AppendLine("Given a URL's extracted content and a catalogue of available templates, choose")
            .AppendLine("the best-fit template and decide whether any short clarifying questions would")
            .AppendLine("meaningfully improve the final page.")
            .AppendLine()
            .AppendLine("Output STRICTLY a single JSON object with this exact shape — no prose, no")
            .AppendLine("markdown, no code fences, nothing outside the braces:")
            .AppendLine()
            .AppendLine("{")
            .AppendLine("  \"suggestedTemplateId\": \"<template id from the catalogue>\",")
            .AppendLine("  \"rationale\": \"<one or two sentences in the target language>\",")
            .AppendLine("  \"clarifyingQuestions\": [")
            .AppendLine("    {")
            .AppendLine("      \"id\": \"<short snake_case ascii id, unique within the array>\",")
            .AppendLine("      \"text\": \"<question in the target language>\",")
            .AppendLine("      \"options\": [")
            .AppendLine("        { \"id\": \"<short snake_case ascii id, unique within this question>\",")
            .AppendLine("          \"text\": \"<answer in the target language>\" }")
            .AppendLine("      ]")
            .AppendLine("    }")
            .AppendLine("  ]")
            .AppendLine("}")
            .AppendLine()
            .AppendLine("Hard rules:")
            .AppendLine("- Emit 0, 1, 2, or 3 clarifying questions. NEVER more than 3. Emit 0 when the")
            .AppendLine("  source page is unambiguous about its purpose, audience, and tone.")
            .AppendLine("- Each question has BETWEEN 2 AND 4 options. Every option must be a complete,")
            .AppendLine("  selectable answer phrased in the target language. Never include \"Other\",")
            .AppendLine("  \"Custom\", \"Free text\", or any catch-all.")
            .AppendLine("- suggestedTemplateId MUST exactly match one of the catalogue ids you are")
            .AppendLine("  given. Do not invent ids.")
            .AppendLine("- Question ids and option ids must use snake_case ASCII and be unique within")
            .AppendLine("  their parent.")
            .AppendLine()
            .AppendLine(CloneWithAiPrompts.BuildLanguageInstruction(culture))
            .AppendLine()
            .AppendLine("--- Templates available (catalogue):")
            .AppendLine(catalogJson)
            .AppendLine()
            .AppendLine("--- Source page (extracted from URL):")
            .AppendLine(fetchJson)
            .AppendLine()
            .Append("--- Output: a single JSON object matching the contract above. No commentary. No code fences.");

        var prompt = promptBuilder.ToString();
        // An over-long prompt returns null without a message, so the caller shows its generic
        // analysis error.
        if (prompt.Length > CloneWithAiMaxPromptChars)
        {
            return null;
        }

        AiResult<string> aiResult;
        try
        {
            aiResult = await textClient.GenerateAsync(prompt, new AiCallOptions(MaxTokens: CloneAnalyzeMaxTokens));
        }
        catch (Exception ex)
        {
            _cloneErrorMessage = ex.Message;
            return null;
        }

        if (!aiResult.IsSuccess)
        {
            // When the AI result has no message, the name of its error kind is shown instead.
            _cloneErrorMessage = aiResult.Message ?? aiResult.ErrorKind.ToString();
            return null;
        }

        if (string.IsNullOrWhiteSpace(aiResult.Value))
            return null;

        // Code fences are removed, then only the brace-delimited block is kept, so prose around
        // the JSON does not break parsing.
        var stripped = CloneWithAiPrompts.StripCodeFences(aiResult.Value!);
        var json = CloneWithAiPrompts.ExtractJsonBlock(stripped, '{', '}');
        CloneWithAiAnalysis? parsed;
        try
        {
            // Malformed JSON gives null with no message, which the caller turns into a generic
            // error.
            parsed = JsonSerializer.Deserialize<CloneWithAiAnalysis>(json, _cloneJsonOpts);
        }
        catch
        {
            return null;
        }
        if (parsed is null) return null;

        // The parsed reply is never returned raw. Validation enforces the question and option
        // limits in code.
        return ValidateAnalysis(parsed);
    }

    /// <summary>
    /// Apply the hard rules in code: drop questions with fewer than 2 valid options,
    /// truncate at 3 questions, and fall back to the first catalogue id when the model
    /// returned an id that is not in the catalogue.
    /// </summary>
    private CloneWithAiAnalysis ValidateAnalysis(CloneWithAiAnalysis raw)
    {
        // A suggestion that is missing or not in _cloneTemplateChoices is replaced by the first
        // choice, or "" when there are none.
        var suggested = raw.SuggestedTemplateId ?? string.Empty;
        if (!_cloneTemplateChoices.Contains(suggested))
            suggested = _cloneTemplateChoices.FirstOrDefault() ?? string.Empty;

        var cleanedQuestions = new List<ClarifyingQuestion>();
        // Only the first three questions are considered before invalid ones are dropped. For
        // example, [blank, q1, q2, q3] keeps only q1 and q2, and q3 is never seen.
        foreach (var q in (raw.ClarifyingQuestions ?? []).Take(3))
        {
            if (string.IsNullOrWhiteSpace(q.Id) || string.IsNullOrWhiteSpace(q.Text))
                continue;

            // Options with a blank id or text are removed, duplicate ids keep their first
            // occurrence (ordinal match), and at most four are kept after de-duplication.
            var cleanedOptions = (q.Options ?? [])
                .Where(o => !string.IsNullOrWhiteSpace(o.Id) && !string.IsNullOrWhiteSpace(o.Text))
                .GroupBy(o => o.Id, StringComparer.Ordinal)
                .Select(g => g.First())
                .Take(4)
                .ToList();

            // Honour the visual shape contract: 2-4 buttons. A question with fewer than 2
            // valid options is unanswerable (a single button is not a choice) and would
            // render as a broken one-option UI.
            if (cleanedOptions.Count < 2)
                continue;

            cleanedQuestions.Add(new ClarifyingQuestion(q.Id, q.Text, cleanedOptions));
        }

        // A null rationale becomes "", so the review screen never gets null.
        return new CloneWithAiAnalysis(suggested, raw.Rationale ?? string.Empty, cleanedQuestions);
    }

    /// <summary>
    /// Stage 3 of the Create-with-AI pipeline: send the analysis + answers + fetched
    /// content + chosen template schema to the AI and parse a brand-new
    /// <see cref="LandingPageSection" /> list. Returns null on failure; AI call errors
    /// are stored in <see cref="_cloneErrorMessage" />. Single-shot — a parse failure
    /// does not silently retry; the user must explicitly hit Retry.
    /// </summary>
    private async Task<List<LandingPageSection>?> GenerateAsync(
        Evnobex.Ai.Abstractions.ITextAiClient textClient,
        LandingPageCloneFetchResult fetch,
        LandingPageTemplate template,
        CloneWithAiAnalysis analysis,
        IReadOnlyDictionary<string, string> answers)
    {
        // Sends the chosen template's sections as the schema, along with the fetched page and the
        // answered questions, and parses the reply as a JSON array of sections.
        var culture = ResolveActiveCulture();
        var templateJson = JsonSerializer.Serialize(template.Sections, _cloneJsonOpts);
        var fetchJson = JsonSerializer.Serialize(fetch, _cloneJsonOpts);

        // Only answered questions are included. If an answer id matches no option, the raw id is
        // sent as the answer text.
        var answersObj = analysis.ClarifyingQuestions
            .Where(q => answers.ContainsKey(q.Id))
            .Select(q =>
            {
                var sel = answers[q.Id];
                return new
                {
                    id = q.Id,
                    question = q.Text,
                    answerId = sel,
                    answerText = q.Options.FirstOrDefault(o => o.Id == sel)?.Text ?? sel,
                };
            })
            .ToList();
        var answersJson = JsonSerializer.Serialize(answersObj, _cloneJsonOpts);

        var promptBuilder = new StringBuilder()
            .AppendLine("You are generating a landing-page document for the QualaRix editor.")
            .AppendLine("You will receive a template schema (the EXACT JSON shape you must mirror),")
            .AppendLine("a structured summary extracted from a source URL, and the user's answers")
            .AppendLine("to the clarifying questions you asked earlier.")
            .AppendLine()
            .AppendLine("Produce a single JSON array of LandingPageSection objects matching the")
            .AppendLine("template's shape. No prose, no markdown, no code fences — only the array.")
            .AppendLine()
            .AppendLine("Hard rules:")
            .AppendLine("- Mirror the schema EXACTLY: same section types, same sub-component types,")
            .AppendLine("  same field keys, same nesting. You may freely change field values.")
            .AppendLine("- All user-visible text (titles, copy, button labels, alt text, link text)")
            .AppendLine("  MUST be written in the target language.")
            .AppendLine("- Field keys, type names, ids, and any structural string stay in English —")
            .AppendLine("  the editor uses them as machine identifiers.")
            .AppendLine("- Drop seed placeholder copy from the schema and fill with content derived")
            .AppendLine("  from the source URL plus the user's answers.")
            .AppendLine("- Generate complete sections — every section must contain at least one")
            .AppendLine("  populated text-bearing field.")
            .AppendLine("- Do not hallucinate brand names, contact info, prices, or factual claims")
            .AppendLine("  that are not present in the source extract.")
            .AppendLine()
            .AppendLine(CloneWithAiPrompts.BuildLanguageInstruction(culture))
            .AppendLine()
            .AppendLine("--- Template schema (return a JSON array of sections matching this exact shape; replace seed values, keep keys/types/ids unchanged):")
            .AppendLine(templateJson)
            .AppendLine()
            .AppendLine("--- Source page (extracted from URL):")
            .AppendLine(fetchJson)
            .AppendLine()
            .AppendLine("--- User's answers to the clarifying questions:")
            .AppendLine(answersJson)
            .AppendLine()
            .Append("--- Output: a single JSON array of LandingPageSection objects. No commentary. No code fences.");

        var prompt = promptBuilder.ToString();
        // As in analysis, an over-long prompt gives null, and the caller falls back to its generic
        // generation error.
        if (prompt.Length > CloneWithAiMaxPromptChars)
        {
            return null;
        }

        AiResult<string> aiResult;
        try
        {
            aiResult = await textClient.GenerateAsync(prompt, new AiCallOptions(MaxTokens: CloneGenerateMaxTokens));
        }
        catch (Exception ex)
        {
            _cloneErrorMessage = ex.Message;
            return null;
        }

        if (!aiResult.IsSuccess)
        {
            _cloneErrorMessage = aiResult.Message ?? aiResult.ErrorKind.ToString();
            return null;
        }

        if (string.IsNullOrWhiteSpace(aiResult.Value))
            return null;

        var stripped = CloneWithAiPrompts.StripCodeFences(aiResult.Value!);
        // Square brackets are used here because this reply must be a JSON array rather than an
        // object.
        var json = CloneWithAiPrompts.ExtractJsonBlock(stripped, '[', ']');

        List<LandingPageSection>? parsed;
        try
        {
            parsed = JsonSerializer.Deserialize<List<LandingPageSection>>(json, _cloneJsonOpts);
        }
        catch
        {
            return null;
        }

        // An empty array is treated as failure, the same way the caller treats it.
        if (parsed is null || parsed.Count == 0) return null;

        return parsed;
    }
}
