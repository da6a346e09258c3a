/*
 * Edits, previews and exports the banners of a multi-banner designer and draws a platform-style
 * frame around the active one. AI edits overwrite the resolved document of the active banner or of
 * every selected banner. The order and download flows each set the exporting flag and render it
 * before exporting. Each selected banner is exported through the JS module as a PNG plus a
 * serialized .bpti document, then handed to the host callbacks or to browser downloads. The frame
 * helpers read the active spec's layout and the active banner's ad copy dictionary and emit markup
 * through Blazor render fragments. Resetting rebuilds the active document from the template and
 * then re-renders the canvas and thumbnails.
 */
using System.Text.Json;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexBannerProducer : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    // ------------------------------------------------------------------
    // Parameters
    // ------------------------------------------------------------------

    /// <summary>CSS width of the root element (e.g. "100%", "1200px").</summary>
    [Parameter] public string Width { get; set; } = "100%";

    /// <summary>CSS height of the root element.</summary>
    [Parameter] public string Height { get; set; } = "85vh";

    /// <summary>Additional CSS class on the root element.</summary>
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>Inline CSS style string for the root element.</summary>
    [Parameter] public string Style { get; set; } = "";

    /// <summary>Allow the banner designer to switch to fullscreen.</summary>
    [Parameter] public bool EnableFullScreen { get; set; } = true;

    /// <summary>Enables image upload in the editor.</summary>
    [Parameter] public bool EnableImageUpload { get; set; } = true;

    /// <summary>Enables text editing in the editor.</summary>
    [Parameter] public bool EnableTextEditing { get; set; } = true;

    /// <summary>Enables color overrides in the editor.</summary>
    [Parameter] public bool EnableColorOverrides { get; set; } = true;

    /// <summary>Enables the "-A / A+" font size controls for the selected text object.</summary>
    [Parameter] public bool EnableFontSizeAdjust { get; set; } = true;

    /// <summary>Enables the AI text and background transform tool.</summary>
    [Parameter] public bool EnableAi { get; set; } = true;

    /// <summary>
    /// Show the "Download" button in the top bar. Set <c>false</c> when the host app provides
    /// its own download/export flow; call <see cref="ExportSelectedBannersAsync"/> from host code instead.
    /// </summary>
    [Parameter] public bool ShowDownloadButton { get; set; } = true;

    /// <summary>
    /// Shows the platform frame controls in the editor sidebar.
    /// </summary>
    [Parameter] public bool EnableSocialMediaFrame { get; set; } = true;

    /// <summary>
    /// Shows platform specific ad copy fields in the editor sidebar. Their current values are
    /// also saved into each banner output.
    /// </summary>
    [Parameter] public bool EnableAdCopyFields { get; set; } = true;

    // ------------------------------------------------------------------
    // State
    // ------------------------------------------------------------------

    private List<ProducerBannerState> _bannerStates = [];

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so the element id differs for each
    /// component instance on a page and needs no escaping in a selector.
    /// </summary>
    private readonly string _inlineLoadInputId = $"evnobex-bp-load-{Guid.NewGuid():N}";

    private AiBannerTarget _aiTarget = AiBannerTarget.Both;
    /// <summary>
    /// Each stack entry is a list of (banner index, snapshot) pairs, so one entry can cover several
    /// banners touched by a single transform.
    /// </summary>
    private readonly Stack<List<(int BannerIndex, string Snapshot)>> _aiUndoStack = [];

    // Web fonts loaded for the canvas; passed along when building exported documents.
    private Dictionary<string, string> _loadedWebFonts = [];

    // ------------------------------------------------------------------
    // AI transform tool
    // ------------------------------------------------------------------

    // Banners the next AI transform applies to: just the active banner, or every selected banner.
    private List<int> GetAiTargetBannerIndices()
    {
        // Yields indices in list order, for example selection flags [true, false, true] give [0,
        // 2]; if nothing is selected the list is empty.
        if (_aiScope == AiBannerScope.AllSelected)
        {
            return _bannerStates
                .Select((s, i) => (s, i))
                .Where(t => t.s.IsSelected)
                .Select(t => t.i)
                .ToList();
        }

        // An active index outside the list, such as -1, gives an empty list, so callers that loop
        // over the result change nothing.
        if (_activeBannerIndex < 0 || _activeBannerIndex >= _bannerStates.Count)
            return [];

        return [_activeBannerIndex];
    }

    // Serializes a banner's text/image combination to a string, used as the snapshot stored
    // alongside an undo entry.
    private string CaptureBannerSnapshot(int idx)
    {
        // An invalid index returns null instead of JSON.
        if (idx < 0 || idx >= _bannerStates.Count) return null;
        var doc = _bannerStates[idx].ResolvedDocument;
        // Only text content and image id, source size and crop are captured, keyed by object id in
        // "N" format. Position, font and color are not part of the snapshot.
        var texts = doc.Layers.SelectMany(l => l.Objects).OfType<TextObject>()
            .Select(t => new { id = t.Id.ToString("N"), text = t.Text }).ToList();
        // Each image entry keeps its id, image id, source width and height and crop; these are the
        // fields that ApplyAiImageToBanner overwrites.
        var images = doc.Layers.SelectMany(l => l.Objects).OfType<ImageObject>()
            .Select(i => new { id = i.Id.ToString("N"), imageId = i.ImageId, w = i.SourceWidth, h = i.SourceHeight, crop = i.Crop }).ToList();
        // The JSON has two arrays, "texts" and "images", whose property names are the lower-case
        // anonymous member names shown above.
        return JsonSerializer.Serialize(new { texts, images });
    }

    /// <summary>
    /// Sets the same text on every text object in every layer, editing the resolved document in
    /// place; nothing is re-rendered here.
    /// </summary>
    private void ApplyAiTextToBanner(int idx, string text)
    {
        if (idx < 0 || idx >= _bannerStates.Count) return;
        foreach (var obj in _bannerStates[idx].ResolvedDocument.Layers.SelectMany(l => l.Objects).OfType<TextObject>())
            obj.Text = text;
    }

    /// <summary>
    /// Points every image object in the banner at the new image; nothing is re-rendered here.
    /// </summary>
    private void ApplyAiImageToBanner(int idx, string imageId, int srcW, int srcH)
    {
        // An invalid index is ignored.
        if (idx < 0 || idx >= _bannerStates.Count) return;
        foreach (var obj in _bannerStates[idx].ResolvedDocument.Layers.SelectMany(l => l.Objects).OfType<ImageObject>())
        {
            obj.ImageId = imageId;
            // Any crop belonging to the previous image is dropped, so the new image is shown
            // uncropped.
            obj.Crop = null;
            // A size of zero or less keeps the old value, for example srcW = 0 leaves SourceWidth
            // unchanged while srcH still applies.
            if (srcW > 0) obj.SourceWidth = srcW;
            if (srcH > 0) obj.SourceHeight = srcH;
        }
    }

    // ------------------------------------------------------------------
    // Orders/exports
    // ------------------------------------------------------------------

    // Only opens the review modal; the export runs in ConfirmOrder once the banners are reviewed.
    private void OnOrderClick()
    {
        // With no banner selected the review modal does not open.
        if (!_bannerStates.Any(b => b.IsSelected)) return;
        _showOrderReview = true;
    }

    private void CloseOrderReview() => _showOrderReview = false;

    /// <summary>
    /// Runs the export after the review, closes the modal and passes the outputs to OnOrder.
    /// </summary>
    private async Task ConfirmOrder()
    {
        _isExporting = true;
        // Renders before the first await so the exporting flag is visible while the export runs.
        StateHasChanged();
        try
        {
            var banners = await ExportSelectedBannersInternal();
            // Reached only if the export returned, so an exception leaves the review open; the
            // finally block still clears the exporting flag.
            _showOrderReview = false;

            var result = new BannerProducerOrderResult { Banners = banners };
            await OnOrder.InvokeAsync(result);
        }
        finally
        {
            _isExporting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Exports the selected banners, sends them to the browser as files and then raises OnExport.
    /// </summary>
    private async Task OnDownloadClick()
    {
        _isExporting = true;
        StateHasChanged();
        try
        {
            var result = await ExportSelectedBannersInternal();

            // With no JS module or no outputs nothing is downloaded, but OnExport below still runs
            // with the empty list.
            if (_jsModule != null && result.Count > 0)
            {
                // One banner downloads as a single PNG named after the banner; two or more are
                // bundled into one "banners.zip".
                if (result.Count == 1)
                {
                    await _jsModule.InvokeVoidAsync("downloadBlob", result[0].PngBytes, $"{result[0].BannerName}.png", "image/png");
                }
                else
                {
                    var entries = result.Select(b => new { fileName = $"{b.BannerName}.png", bytes = b.PngBytes }).ToArray();
                    await _jsModule.InvokeVoidAsync("downloadBannersAsZip", entries, "banners.zip");
                }
            }

            // OnExport is only invoked when the host bound a handler.
            if (OnExport.HasDelegate)
                await OnExport.InvokeAsync(new BannerProducerExportResult { Banners = result });
        }
        finally
        {
            _isExporting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Exports the selected final banners without downloading them. Useful when
    /// <see cref="ShowDownloadButton"/> is <c>false</c> and the host app owns the button/save flow.
    /// </summary>
    public async Task<BannerProducerExportResult> ExportSelectedBannersAsync()
    {
        // Wraps the same internal export used by the download and order flows in the public result
        // type.
        var banners = await ExportSelectedBannersInternal();
        return new BannerProducerExportResult { Banners = banners };
    }

    /// <summary>
    /// Returns one output per selected banner, in list order; with no JS module or no template the
    /// list is empty.
    /// </summary>
    private async Task<List<BannerProducerBannerOutput>> ExportSelectedBannersInternal()
    {
        var outputs = new List<BannerProducerBannerOutput>();
        // Both checks come before the loop, so in either case no banner is exported.
        if (_jsModule == null || _bannerTemplate == null) return outputs;

        foreach (var state in _bannerStates.Where(b => b.IsSelected))
        {
            var doc = state.ResolvedDocument;

            // The layers are serialized for the JS exporter, which draws them on the shared canvas
            // at the banner's width, height and background color and returns the PNG bytes.
            var serializedDoc = BpttSerializer.SerializeLayersForJs(doc);
            var pngBytes = await _jsModule.InvokeAsync<byte[]>(
                "exportBannerAsPng",
                _canvasRef,
                serializedDoc,
                state.Banner.Width,
                state.Banner.Height,
                state.Banner.BackgroundColor
            );

            // Build the native .bpti document with the loaded web fonts; image and mask pixels
            // are attached from the JS cache. A missing image must not fail the whole banner.
            var bpti = BpttSerializer.BuildBptiDocument(doc, null, _loadedWebFonts);

            // The sets merge ids across all layers, so an image used several times is fetched only
            // once.
            var imageIds = new HashSet<string>();
            var maskIds = new HashSet<string>();
            foreach (var layer in doc.Layers)
                BpttSerializer.CollectImageIds(layer, imageIds, maskIds);
            // A failing or null fetch only leaves that image out of the document; the banner is
            // still exported.
            foreach (var imageId in imageIds)
            {
                try
                {
                    var b64 = await _jsModule.InvokeAsync<string>("getImageAsBase64", imageId);
                    if (b64 != null) bpti.Images[imageId] = b64;
                }
                catch { /* image pixels unavailable */ }
            }
            // Masks are fetched through the same JS call as images but stored in their own
            // dictionary.
            foreach (var maskId in maskIds)
            {
                try
                {
                    var b64 = await _jsModule.InvokeAsync<string>("getImageAsBase64", maskId);
                    if (b64 != null) bpti.Masks[maskId] = b64;
                }
                catch { /* mask pixels unavailable */ }
            }

            // Serialized after all pixels are attached, so the bytes include every image and mask
            // that was fetched.
            var bptiBytes = BpttSerializer.SerializeBptiToBytes(bpti);

            // BannerId uses the "N" format like the object ids in snapshots.
            outputs.Add(new BannerProducerBannerOutput
            {
                BannerId = state.Banner.Id.ToString("N"),
                BannerName = state.Banner.Name,
                Width = state.Banner.Width,
                Height = state.Banner.Height,
                BptiBytes = bptiBytes,
                PngBytes = pngBytes,
                SocialProvider = state.SocialSpec?.Provider ?? BannerSocialProvider.None,
                AdCopy = new(state.AdCopy),
            });
        }

        // Empty when no banner is selected.
        return outputs;
    }

    // ------------------------------------------------------------------
    // Fullscreen toggle
    // ------------------------------------------------------------------

    private void ToggleFullscreen() => _isFullscreen = !_isFullscreen;

    // ------------------------------------------------------------------
    // Social-media frame + ad-copy fields
    // ------------------------------------------------------------------

    private async Task ToggleSocialMediaFrame()
    {
        // Flips the frame and records the new value in _prevShowSocialMediaFrame.
        _socialFrameOn = !_socialFrameOn;
        _prevShowSocialMediaFrame = _socialFrameOn;
        // Lets a host with a two-way binding see the new value before the canvas is redrawn.
        if (ShowSocialMediaFrameChanged.HasDelegate)
            await ShowSocialMediaFrameChanged.InvokeAsync(_socialFrameOn);
        await RenderActiveBanner();
        StateHasChanged();
    }

    private void SetAdCopy(string key, ChangeEventArgs e)
    {
        // Input with no active banner is dropped; a null value is stored as an empty string.
        if (_activeState == null) return;
        _activeState.AdCopy[key] = e.Value?.ToString() ?? "";
    }

    private string GetAdCopyValue(string key)
    {
        // An empty key, no active banner or an unknown key all give an empty string.
        if (string.IsNullOrEmpty(key) || _activeState is null) return "";
        return _activeState.AdCopy.TryGetValue(key, out var v) ? v : "";
    }

    // Body text of the frame, shortened to the field's recommended length; the flag tells
    // whether it was shortened.
    private (string Text, bool Clamped) GetFrameBodyPreview()
    {
        // Gives empty text when there is no active spec or the spec names no body field.
        var key = _activeSpec?.PreviewBodyField;
        if (key == null) return ("", false);
        var value = GetAdCopyValue(key);
        if (string.IsNullOrEmpty(value)) return ("", false);
        // The limit comes from the spec field with the same name; if none matches there is no
        // limit and the text is shown in full.
        int? limit = _activeSpec!.Fields.FirstOrDefault(f => f.Name == key)?.RecommendedLength;
        // Example: limit 3 and "Hi there" take "Hi ", trim it to "Hi" and return ("Hi…", true);
        // text at or under the limit is returned unchanged with false.
        if (limit.HasValue && value.Length > limit.Value)
            return (value.Substring(0, limit.Value).TrimEnd() + "…", true);
        return (value, false);
    }

    private string GetFrameHeadlinePreview()
    {
        var key = _activeSpec?.PreviewHeadlineField;
        if (key == null) return "";
        return GetAdCopyValue(key);
    }

    private string GetFramePageName()
    {
        // A null, empty or whitespace page name uses the fallback text instead.
        if (string.IsNullOrWhiteSpace(FramePageName)) return L("BannerProducer_YourBrand", "Your Brand");
        return FramePageName;
    }

    private string GetFrameDisplayLink()
    {
        var link = GetAdCopyValue("display_link");
        // A blank display link falls back to "example.com".
        if (!string.IsNullOrWhiteSpace(link)) return link;
        return "example.com";
    }

    private string GetFrameCtaLabel()
    {
        var cta = GetAdCopyValue("cta");
        // A blank call-to-action uses the fallback label.
        if (!string.IsNullOrWhiteSpace(cta)) return cta;
        return L("BannerProducer_LearnMore", "Learn More");
    }

    private string AvatarStyle()
    {
        // With an avatar URL the URL becomes a background image; with none the style is empty.
        if (!string.IsNullOrWhiteSpace(FrameAvatarUrl)) return "background-image: url('" + FrameAvatarUrl + "');";
        return "";
    }

    // ------------------------------------------------------------------
    // Social frame preview elements
    // ------------------------------------------------------------------

    private RenderFragment RenderFrameTop()
    {
        // The sequence numbers are fixed literals per position, which Blazor's diff uses to match
        // elements between renders.
        return builder =>
        {
            // Without an active spec the fragment renders nothing; only the Feed layout draws
            // anything above the banner.
            if (_activeSpec == null) return;

            if (_activeSpec.Layout == BannerFrameLayout.Feed)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "evnobex-bp-frame-header");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "evnobex-bp-frame-avatar");
                builder.AddAttribute(4, "style", AvatarStyle());
                builder.CloseElement();
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "evnobex-bp-frame-page-meta");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "evnobex-bp-frame-page-name");
                builder.AddContent(9, GetFramePageName());
                builder.CloseElement();
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "evnobex-bp-frame-sponsored");
                builder.AddContent(12, L("BannerProducer_Sponsored", "Sponsored"));
                builder.AddContent(13, " · 🌐");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "evnobex-bp-frame-more");
                builder.AddContent(16, "⋯");
                builder.CloseElement();
                builder.CloseElement();

                // Empty when the spec has no body field or no body text was entered.
                var (bodyText, bodyClamped) = GetFrameBodyPreview();
                // The body block appears only when there is body text; a shortened body gets a
                // trailing "See more" span.
                if (!string.IsNullOrEmpty(bodyText))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "evnobex-bp-frame-body");
                    builder.AddContent(19, bodyText);
                    if (bodyClamped)
                    {
                        builder.OpenElement(20, "span");
                        builder.AddAttribute(21, "class", "evnobex-bp-frame-body-more");
                        builder.AddContent(22, " " + L("BannerProducer_SeeMore", "See more"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        };
    }

    /// <summary>
    /// Draws the strip under the banner for the Feed, Thumbnail and Pin layouts; other layouts
    /// render nothing here.
    /// </summary>
    private RenderFragment RenderFrameBottom()
    {
        return builder =>
        {
            if (_activeSpec == null) return;

            switch (_activeSpec.Layout)
            {
                case BannerFrameLayout.Feed:
                    var headline = GetFrameHeadlinePreview();
                    // The CTA bar shows when a headline exists, and always for Facebook and
                    // LinkedIn, which then show placeholder headline text.
                    if (!string.IsNullOrEmpty(headline) || _activeSpec.Provider is BannerSocialProvider.Facebook or BannerSocialProvider.LinkedIn)
                    {
                        builder.OpenElement(0, "div");
                        builder.AddAttribute(1, "class", "evnobex-bp-frame-cta-bar");
                        builder.OpenElement(2, "div");
                        builder.AddAttribute(3, "class", "evnobex-bp-frame-cta-text");
                        builder.OpenElement(4, "span");
                        builder.AddAttribute(5, "class", "evnobex-bp-frame-cta-domain");
                        builder.AddContent(6, GetFrameDisplayLink());
                        builder.CloseElement();
                        builder.OpenElement(7, "span");
                        builder.AddAttribute(8, "class", "evnobex-bp-frame-cta-headline");
                        builder.AddContent(9, string.IsNullOrEmpty(headline) ? L("BannerProducer_HeadlinePlaceholder", "Your headline appears here") : headline);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(10, "button");
                        builder.AddAttribute(11, "class", "evnobex-bp-frame-cta-button");
                        // The button is disabled because the frame is only a preview.
                        builder.AddAttribute(12, "disabled", true);
                        builder.AddContent(13, GetFrameCtaLabel());
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // The reactions row is drawn for every Feed layout, whether or not the CTA bar
                    // appears.
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "evnobex-bp-frame-reactions");
                    // Inserted as raw markup, so the three spans are not escaped like AddContent
                    // text.
                    builder.AddMarkupContent(16,
                        "<span class=\"evnobex-bp-frame-reaction\">👍 " + L("BannerProducer_Like", "Like") + "</span>" +
                        "<span class=\"evnobex-bp-frame-reaction\">💬 " + L("BannerProducer_Comment", "Comment") + "</span>" +
                        "<span class=\"evnobex-bp-frame-reaction\">↗ " + L("BannerProducer_Share", "Share") + "</span>");
                    builder.CloseElement();
                    break;

                // The video title falls back to placeholder text and the channel falls back to the
                // page name.
                case BannerFrameLayout.Thumbnail:
                    var ytTitle = GetFrameHeadlinePreview();
                    var channel = GetAdCopyValue("channel");
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "evnobex-bp-frame-yt-bottom");
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "evnobex-bp-frame-avatar");
                    builder.AddAttribute(4, "style", AvatarStyle());
                    builder.CloseElement();
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "evnobex-bp-frame-yt-meta");
                    builder.OpenElement(7, "span");
                    builder.AddAttribute(8, "class", "evnobex-bp-frame-yt-title");
                    builder.AddContent(9, string.IsNullOrEmpty(ytTitle) ? L("BannerProducer_VideoTitlePlaceholder", "Your video title") : ytTitle);
                    builder.CloseElement();
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "evnobex-bp-frame-yt-channel");
                    builder.AddContent(12, string.IsNullOrEmpty(channel) ? GetFramePageName() : channel);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                // The pin block appears only when a title or a description exists, and each inner
                // div appears only for a non-empty value.
                case BannerFrameLayout.Pin:
                    var title = GetAdCopyValue("title");
                    var description = GetAdCopyValue("description");
                    if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(description))
                    {
                        builder.OpenElement(0, "div");
                        builder.AddAttribute(1, "class", "evnobex-bp-frame-pin-bottom");
                        if (!string.IsNullOrEmpty(title))
                        {
                            builder.OpenElement(2, "div");
                            builder.AddAttribute(3, "class", "evnobex-bp-frame-pin-title");
                            builder.AddContent(4, title);
                            builder.CloseElement();
                        }
                        if (!string.IsNullOrEmpty(description))
                        {
                            builder.OpenElement(5, "div");
                            builder.AddAttribute(6, "class", "evnobex-bp-frame-pin-desc");
                            builder.AddContent(7, description);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    break;
            }
        };
    }

    /// <summary>
    /// Draws the elements placed over the banner for the Story, Cover and Thumbnail layouts; Feed
    /// and Pin render nothing here.
    /// </summary>
    private RenderFragment RenderFrameOverlay()
    {
        return builder =>
        {
            if (_activeSpec == null) return;

            switch (_activeSpec.Layout)
            {
                case BannerFrameLayout.Story:
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "evnobex-bp-frame-story-top");
                    builder.AddMarkupContent(2,
                        "<span class=\"evnobex-bp-frame-story-segment active\"></span><span class=\"evnobex-bp-frame-story-segment\"></span><span class=\"evnobex-bp-frame-story-segment\"></span>");
                    builder.CloseElement();
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "evnobex-bp-frame-story-header");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "evnobex-bp-frame-avatar");
                    builder.AddAttribute(7, "style", AvatarStyle());
                    builder.CloseElement();
                    builder.OpenElement(8, "span");
                    builder.AddAttribute(9, "class", "evnobex-bp-frame-story-name");
                    builder.AddContent(10, GetFramePageName());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "evnobex-bp-frame-story-footer");
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "evnobex-bp-frame-story-cta");
                    builder.AddContent(15, GetFrameCtaLabel());
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case BannerFrameLayout.Cover:
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "evnobex-bp-frame-cover-profile");
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "evnobex-bp-frame-avatar");
                    builder.AddAttribute(4, "style", AvatarStyle());
                    builder.CloseElement();
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "evnobex-bp-frame-cover-name");
                    builder.AddContent(7, GetFramePageName());
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case BannerFrameLayout.Thumbnail:
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "evnobex-bp-frame-yt-duration");
                    // The duration badge always shows the fixed text "0:30".
                    builder.AddContent(2, "0:30");
                    builder.CloseElement();
                    break;
            }
        };
    }

    // ------------------------------------------------------------------
    // Banner object inspector
    // ------------------------------------------------------------------

    private string GetObjectTypeLabel(EditorObject obj)
    {
        // Types are matched in this order, and any object of another type gets the generic label.
        return obj switch
        {
            TextObject => L("BannerProducer_TextObject", "Text"),
            ImageObject => L("BannerProducer_ImageObject", "Image"),
            ShapeObject => L("BannerProducer_ShapeObject", "Shape"),
            PathObject => L("BannerProducer_PathObject", "Path"),
            _ => L("BannerProducer_Object", "Object")
        };
    }

    // Rebuilds the active banner's document fresh from the template's default layout and
    // clears its ad copy; other banners are not affected.
    private async Task ResetToDefaults()
    {
        // Does nothing until a template is loaded and a banner is active.
        if (!_templateLoaded || _bannerTemplate == null) return;
        var state = _activeState;
        if (state == null) return;

        // The template builds the banner's default document, which goes through the .bpti form
        // into a new editor document that replaces the old one.
        state.ResolvedDocument = BpttSerializer.BuildEditorDocument(BpttSerializer.BuildBptiDocument(_bannerTemplate.BuildDocumentForBanner(state.Banner)));
        state.AdCopy.Clear();
        // The selection and open panels referred to objects of the replaced document, so they are
        // cleared.
        _selectedObject = null;
        _selectedObjectId = null;
        _showUploadInline = false;
        _mobileTextPanelOpen = false;
        _mobileBgPanelOpen = false;
        // Removes the canvas highlight of the old selection; this is skipped when the JS module is
        // not loaded.
        if (_jsModule != null) await _jsModule.InvokeVoidAsync("clearHighlight", _canvasRef);

        // The canvas is redrawn before the thumbnails are regenerated, and both finish before the
        // final render.
        await RenderActiveBanner();
        await GenerateAllThumbnails();
        StateHasChanged();
    }
}
