using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Ai.Abstractions;

namespace Evnobex.Components.Ai;

/// <summary>
/// Drop-in "AI Chat" slide-in panel with built-in provider auto-routing,
/// per-capability model dropdowns, optional image-context attachments
/// (host owns the image extraction) and a resizable shell.
///
/// When no provider can be resolved for any capability, the inline AI
/// connect card is shown instead of the chat.
/// </summary>
public class EvnobexAiChatPanel : ComponentBase, IAsyncDisposable
{
    // ------------------------------------------------------------------
    // Cascading-from-host parameters
    // ------------------------------------------------------------------
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState?      CultureState { get; set; }

    // ------------------------------------------------------------------
    // Parameters
    // ------------------------------------------------------------------
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>Host-supplied per-panel provider pins.</summary>
    [Parameter] public EvnobexAiVendorKeys? AiKeys { get; set; }

    /// <summary>
    /// Supplies the system prompt for each AI turn. Composed
    /// with the user prompt at submit time.
    /// </summary>
    [Parameter] public string SystemPrompt { get; set; } = "";

    /// <summary>
    /// The host-declared capability set, e.g. <c>Text | Vision | ImageGen</c>.
    /// Gates visual display: which reply-mode tabs (Text / Image) render,
    /// whether vision tasks use the vision client, etc. Capabilities not
    /// here fall through to "I can't do that" style messages.
    /// </summary>
    [Parameter] public AiCapabilities EnabledCapabilities { get; set; } = AiCapabilities.Text;

    /// <summary>
    /// Fired when a text reply lands. Host typically parses it and patches
    /// the editor / inputs / displays.
    /// </summary>
    [Parameter] public EventCallback<string> OnTextResponse { get; set; }

    /// <summary>Fired when an image reply lands (when reply mode = Image).</summary>
    [Parameter] public EventCallback<AiImage> OnImageResponse { get; set; }

    /// <summary>
    /// Optional image bytes to attach as vision context. Called at submit
    /// time. If non-null, the panel uses the vision client; if the resulting
    /// list is empty / null, the panel uses the text client.
    /// The panel does NOT ask the user which images are relevant; the host
    /// decides what to attach.
    ///
    /// Each tuple is (bytes, mime).
    /// </summary>
    [Parameter]
    public Func<Task<List<(byte[] Bytes, string Mime)>?>>? VisionContextProvider { get; set; }

    /// <summary>
    /// Optional content rendered INSIDE the chat bubble right below each
    /// assistant message. Host uses this to surface cell-write Apply buttons,
    /// JSON-patch previews, etc. Receives the assistant message's text so the
    /// host can re-parse for actions.
    /// </summary>
    [Parameter] public RenderFragment<string>? AiBubbleActions { get; set; }

    /// <summary>Panel title. Default: the localized "AI Chat".</summary>
    [Parameter] public string? PanelTitle { get; set; }

    /// <summary>Input placeholder. Default: "Ask the AI…".</summary>
    [Parameter] public string? ComposerPlaceholder { get; set; }

    /// <summary>Extra CSS class on the outer panel.</summary>
    [Parameter] public string? PanelClass { get; set; }

    /// <summary>
    /// When true, the panel stays rendered (hidden) after it has been shown
    /// once, and re-opening skips re-routing while a client is still cached.
    /// </summary>
    [Parameter] public bool PersistStateWhenHidden { get; set; }

    /// <summary>
    /// Optional markup rendered in the composer's tool row, below the
    /// configuration rows and right before the input - use for app-specific
    /// one-shot pickers like a tool selector ("use tool: None / Draw
    /// Chart / Web Scraper"). Leave null for the default composer.
    ///
    /// The host owns the picker's state and is responsible for
    /// resetting it (e.g. set back to "None") in its
    /// OnTextResponse handler once the assistant has finished the
    /// tool step - that's how one-shot is enforced.
    ///
    /// Chat plumbing (routing, send button, message list, error
    /// display) all stays in this panel - only the rendered toolbar
    /// is custom.
    /// </summary>
    [Parameter] public RenderFragment? ExtraComposerToolrow { get; set; }

    /// <summary>Extra rows rendered in the collapsible configuration
    /// region, after the model dropdowns.
    /// </summary>
    [Parameter] public RenderFragment? ExtraComposerConfigRows { get; set; }

    // ------------------------------------------------------------------
    // Internal state
    // ------------------------------------------------------------------
    bool _wasVisible;
    /// <summary>
    /// This is never reset, so in persist mode the shell stays in the tree for the rest of this
    /// instance's lifetime.
    /// </summary>
    bool _hasBeenShown;
    string _aiChatInput = "";
    /// <summary>
    /// Role is one of "user", "assistant" or "error". BubbleClassFor and the action row both branch
    /// on it.
    /// </summary>
    private sealed record AiChatMessage(string Role, string? Text, byte[]? ImageBytes, string? ImageMime, DateTime At);
    List<AiChatMessage> _aiChatMessages = new();
    bool _aiChatBusy;
    string? _aiChatError;

    enum AiReplyMode { Text, Image }

    ElementReference _aiChatScrollRef;

    // ---- panel-resize state (header drag handle) --------------------
    ElementReference _shellRef;
    /// <summary>
    /// Null means no inline width, so the stylesheet's width applies.
    /// </summary>
    int? _panelWidth;
    bool _resizing;
    IJSObjectReference? _resizeModule;
    DotNetObjectReference<EvnobexAiChatPanel>? _resizeRef;

    [Inject] NavigationManager NavigationManager { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] IServiceProvider Services { get; set; } = default!;

    // ------------------------------------------------------------------
    // Routing state
    // ------------------------------------------------------------------
    ITextAiClient?   _aiTextClient;
    IVisionAiClient? _aiVisionClient;
    IImageGenAiClient? _aiImageClient;

    /// <summary>
    /// These stay null for a capability that did not route, which hides its badge.
    /// </summary>
    string? _aiTextProviderName;
    string? _aiVisionProviderName;
    string? _aiImageProviderName;
    string? _aiTextProviderSource;
    string? _aiVisionProviderSource;
    string? _aiImageProviderSource;

    // Raw vendor names where a client was built - used for both
    // model catalog lookups (GetModelsForAsync) and sessionStorage keys
    // (evnobex.ai.model.{vendor}.{capability}).
    string? _textVendorName;
    string? _visionVendorName;
    string? _imageVendorName;

    // Per-capability model override. Empty/null = use the provider's default
    // model (passed as AiModel=null on the request). Restored from
    // sessionStorage on every (re-)route.
    string? _textModel;
    string? _visionModel;
    string? _imageModel;

    // Per-capability model lists - populated on (re-)route from the catalog.
    // Drives the toolbar dropdowns; hidden entirely when empty.
    List<string> _textModels   = new();
    List<string> _visionModels = new();
    List<string> _imageModels  = new();

    /// <summary>
    /// Keys resolved during the last <see cref="RouteCapabilities"/> call,
    /// keyed by vendor name (case-insensitive).
    /// </summary>
    readonly Dictionary<string, string> _aiResolvedKeys = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>True when AT LEAST ONE capability has a client available.</summary>
    bool _aiAnyProviderActive => _aiTextClient is not null || _aiVisionClient is not null || _aiImageClient is not null;

    /// <summary>
    /// Inline style attribute for the panel shell - the persisted drag
    /// width when the user has resized, otherwise none (so the CSS
    /// default applies).
    /// </summary>
    string? ShellInlineStyle => _panelWidth is int w ? $"width: {w}px;" : null;

    AiReplyMode _aiReplyMode = AiReplyMode.Text;
    bool _aiConfigCollapsed;

    /// <summary>
    /// This is added as a bare attribute to every element emitted here, including the raw polyline
    /// markup. New elements need it too, or scoped styles will not reach them.
    /// </summary>
    const string CssScope = "b-ddym2runw0";

    // ------------------------------------------------------------------
    // Lifecycle
    // ------------------------------------------------------------------
    protected override async Task OnParametersSetAsync()
    {
        // Work happens only on the hidden-to-visible transition. Parameter updates while the panel
        // is already open do not re-route or clear the last error.
        if (Visible && !_wasVisible)
        {
            _wasVisible = true;
            _hasBeenShown = true;
            _aiChatError = null;

            // Preserve-when-hidden mode: skip the routing round-trip when a
            // client is already cached from a prior visit. The probe round
            // trips for each vendor are measurably slow, and the instance's
            // state (messages, busy flag, provider names, ...) is already
            // still alive - re-probing produces the same answer.
            //
            // Transient mode (the default) deliberately does NOT take this
            // fast path: by contract every open is a fresh session, so the
            // clients must be re-probed for liveness each
            // time even if a previous open set them. Otherwise a provider
            // going away mid-session would never be noticed until something
            // else triggers a re-route.
            //
            // If the cached client got lost somehow, fall through and re-route
            // - same behaviour as transient mode.
            if (!PersistStateWhenHidden
                || (_aiTextClient is null && _aiVisionClient is null && _aiImageClient is null))
            {
                await RouteCapabilities();
            }
        }
        else if (!Visible && _wasVisible)
        {
            // Don't dispose state - the instance keeps its messages while hidden.
            _wasVisible = false;
        }
    }

    // ------------------------------------------------------------------
    // Rendering
    // ------------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // In persist mode, once the panel has been shown the shell keeps rendering while hidden,
        // with the hidden class added, so messages and the DOM survive. In the default mode
        // nothing renders while hidden.
        if (!Visible && !(PersistStateWhenHidden && _hasBeenShown)) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"evnobex-ai-chat-shell {PanelClass} {(Visible ? "" : "evnobex-ai-chat-shell-hidden")}");
        builder.AddAttribute(2, "style", ShellInlineStyle);
        builder.AddAttribute(3, CssScope);
        // The shell element is captured for the resize script, which is given this element when a
        // drag starts.
        builder.AddElementReferenceCapture(4, r => _shellRef = r);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "evnobex-ai-chat-resize-handle");
        builder.AddAttribute(7, "title", L("EvnobexAiChat_Resize", "Drag to resize"));
        builder.AddAttribute(8, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, StartResize));
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");

        RenderHeader(builder);

        // The connect card replaces the whole chat while no capability has a client. It gets the
        // busy and error state so a failed re-route is visible on the card.
        if (!_aiAnyProviderActive)
        {
            // Sequence numbers 50 to 54 sit between the header's range (11 to 49) and the message
            // list, which starts at 55.
            builder.OpenComponent<EvnobexAiConnectCard>(50);
            builder.AddComponentParameter(51, "EnabledCapabilities", EnabledCapabilities);
            builder.AddComponentParameter(52, "IsBusy", _aiChatBusy);
            builder.AddComponentParameter(53, "ErrorMessage", _aiChatError);
            builder.AddComponentParameter(54, "OnKeyActivated",
                EventCallback.Factory.Create<(string, string)>(this, OnConnectCardKeyActivated));
            builder.CloseComponent();
        }
        else
        {
            RenderMessages(builder);
            RenderComposer(builder);
        }

        builder.CloseElement();
    }

    void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "evnobex-ai-chat-header");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "evnobex-ai-chat-title");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, PanelTitle ?? L("EvnobexAiChat_PanelTitle", "AI Chat"));
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "evnobex-ai-chat-badges");
        builder.AddAttribute(21, CssScope);
        // Each badge takes seven sequence numbers (seq through seq+6), so the three badges start
        // at 22, 29 and 36, and the header continues at 43. Sequence numbers must stay fixed per
        // call site for diffing, so keep this spacing if a badge gains an attribute.
        RenderProviderBadge(builder, 22, _aiTextProviderName, _aiTextProviderSource,
            "EvnobexAiChat_Provider_Text", "Text", _textVendorName);
        RenderProviderBadge(builder, 29, _aiVisionProviderName, _aiVisionProviderSource,
            "EvnobexAiChat_Provider_Vision", "Vision", _visionVendorName);
        RenderProviderBadge(builder, 36, _aiImageProviderName, _aiImageProviderSource,
            "EvnobexAiChat_Provider_Image", "Image", _imageVendorName);
        builder.CloseElement();
        builder.AddMarkupContent(43, " ");

        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "evnobex-ai-chat-close");
        builder.AddAttribute(46, "title", L("EvnobexAiChat_Close", "Close"));
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
        builder.AddAttribute(48, CssScope);
        builder.AddMarkupContent(49, "×");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers seq through seq+6, and callers space their calls by 7. Renders nothing
    /// when providerName is null, so a capability that did not route shows no badge.
    /// </summary>
    void RenderProviderBadge(RenderTreeBuilder builder, int seq, string? providerName, string? providerSource,
        string labelKey, string labelFallback, string? vendor)
    {
        if (providerName is null) return;

        builder.OpenElement(seq, "span");
        builder.AddAttribute(seq + 1, "class", "evnobex-ai-chat-badge");
        builder.AddAttribute(seq + 2, "title", providerName + " — " + providerSource);
        builder.AddAttribute(seq + 3, CssScope);
        builder.AddContent(seq + 4, L(labelKey, labelFallback));
        builder.AddMarkupContent(seq + 5, ": ");
        builder.AddContent(seq + 6, VendorIcon(vendor));
        builder.CloseElement();
    }

    void RenderMessages(RenderTreeBuilder builder)
    {
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "evnobex-ai-chat-messages");
        builder.AddAttribute(57, CssScope);
        builder.AddElementReferenceCapture(58, r => _aiChatScrollRef = r);

        // Sequence numbers repeat on each iteration. They identify the call site, not the message.
        foreach (var msg in _aiChatMessages)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", BubbleClassFor(msg));
            builder.AddAttribute(61, CssScope);

            if (!string.IsNullOrEmpty(msg.Text))
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "evnobex-ai-chat-bubble-text");
                builder.AddAttribute(64, CssScope);
                builder.AddContent(65, msg.Text);
                builder.CloseElement();
            }

            // The image renders only when bytes are present, and it is inlined as a base64 data
            // URL built from the stored MIME type.
            if (msg.ImageBytes is { Length: > 0 })
            {
                builder.OpenElement(66, "img");
                builder.AddAttribute(67, "class", "evnobex-ai-chat-bubble-image");
                builder.AddAttribute(68, "src", $"data:{msg.ImageMime};base64,{Convert.ToBase64String(msg.ImageBytes)}");
                builder.AddAttribute(69, "alt", "AI generated image");
                builder.AddAttribute(70, CssScope);
                builder.CloseElement();
            }

            // Copy and host actions appear only on assistant text. Image replies have no text, so
            // they get neither.
            if (msg.Role == "assistant" && !string.IsNullOrEmpty(msg.Text))
            {
                // A local copy captures the non-null text for both the copy lambda and the host
                // fragment.
                var text = msg.Text;
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "evnobex-ai-chat-bubble-actions");
                builder.AddAttribute(73, CssScope);

                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "class", "evnobex-ai-chat-bubble-action");
                builder.AddAttribute(76, "title", L("EvnobexAiChat_Copy", "Copy"));
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyTextAsync(text)));
                builder.AddAttribute(78, CssScope);
                builder.AddContent(79, L("EvnobexAiChat_Copy", "Copy"));
                builder.CloseElement();

                if (AiBubbleActions is not null)
                    builder.AddContent(80, AiBubbleActions(text));

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // A placeholder bubble stays visible while a call is in flight, and it disappears when the
        // finally block clears the busy flag.
        if (_aiChatBusy)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "evnobex-ai-chat-bubble-ai");
            builder.AddAttribute(83, "style", "opacity:0.7;");
            builder.AddAttribute(84, CssScope);
            builder.AddContent(85, L("EvnobexAiChat_Working", "Thinking…"));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    void RenderComposer(RenderTreeBuilder builder)
    {
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "evnobex-ai-chat-composer");
        builder.AddAttribute(88, CssScope);

        // The toggle and config region render only when there is a model list or host config to
        // show.
        var hasModelRows = _textModels.Count > 0 || _visionModels.Count > 0 || _imageModels.Count > 0;
        if (hasModelRows || ExtraComposerConfigRows is not null)
        {
            builder.OpenElement(89, "button");
            builder.AddAttribute(90, "type", "button");
            builder.AddAttribute(91, "class", "evnobex-ai-chat-config-toggle");
            builder.AddAttribute(92, "title", L("EvnobexAiChat_Config_Toggle", "Show/hide configuration"));
            builder.AddAttribute(93, "aria-expanded", !_aiConfigCollapsed);
            builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _aiConfigCollapsed = !_aiConfigCollapsed;
            }));
            builder.AddAttribute(95, CssScope);

            builder.OpenElement(96, "svg");
            builder.AddAttribute(97, "class", "evnobex-ai-chat-config-chevron " + (_aiConfigCollapsed ? "collapsed" : ""));
            builder.AddAttribute(98, "viewBox", "0 0 24 24");
            builder.AddAttribute(99, "fill", "none");
            builder.AddAttribute(100, "stroke", "currentColor");
            builder.AddAttribute(101, "stroke-width", "2");
            builder.AddAttribute(102, "width", "14");
            builder.AddAttribute(103, "height", "14");
            builder.AddAttribute(104, "aria-hidden", "true");
            builder.AddAttribute(105, CssScope);
            // The raw markup bypasses the builder, so the scope attribute is written into the
            // string by hand.
            builder.AddMarkupContent(106, $"<polyline points=\"6 9 12 15 18 9\" {CssScope}></polyline>");
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");

            builder.OpenElement(108, "span");
            builder.AddAttribute(109, CssScope);
            builder.AddContent(110, L("EvnobexAiChat_Config_Heading", "Configuration"));
            builder.CloseElement();

            builder.CloseElement();

            if (!_aiConfigCollapsed)
            {
                builder.OpenElement(111, "div");
                builder.AddAttribute(112, "class", "evnobex-ai-chat-modelrows");
                builder.AddAttribute(113, CssScope);

                // RenderModelRow takes thirteen sequence numbers (seq through seq+12), so the rows
                // start at 114, 127 and 140, and the extra config rows start at 153. Widen all of
                // them together if a row grows.
                if (_textModels.Count > 0)
                    RenderModelRow(builder, 114, "EvnobexAiChat_Provider_Text", "Text",
                        _textModels, _textModel, AiCapability.Text);
                if (_visionModels.Count > 0)
                    RenderModelRow(builder, 127, "EvnobexAiChat_Provider_Vision", "Vision",
                        _visionModels, _visionModel, AiCapability.Vision);
                if (_imageModels.Count > 0)
                    RenderModelRow(builder, 140, "EvnobexAiChat_Provider_Image", "Image",
                        _imageModels, _imageModel, AiCapability.ImageGen);

                builder.AddContent(153, ExtraComposerConfigRows);
                builder.CloseElement();
            }
        }

        // The Text/Image toggle appears only when the host enables both Text and ImageGen and both
        // clients resolved. Otherwise the reply mode is not user-selectable.
        var showModeToggle = EnabledCapabilities.HasFlag(AiCapabilities.Text)
            && EnabledCapabilities.HasFlag(AiCapabilities.ImageGen)
            && _aiTextClient is not null && _aiImageClient is not null;

        if (ExtraComposerToolrow is not null || showModeToggle)
        {
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "evnobex-ai-chat-toolrow");
            builder.AddAttribute(156, CssScope);
            builder.AddContent(157, ExtraComposerToolrow);

            if (showModeToggle)
            {
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "evnobex-ai-chat-segment evnobex-ai-chat-modetoggle");
                builder.AddAttribute(160, CssScope);

                builder.OpenElement(161, "button");
                builder.AddAttribute(162, "class", "evnobex-ai-chat-btn " + (_aiReplyMode == AiReplyMode.Text ? "evnobex-ai-chat-btn-primary" : ""));
                builder.AddAttribute(163, "disabled", _aiChatBusy);
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _aiReplyMode = AiReplyMode.Text;
                }));
                builder.AddAttribute(165, CssScope);
                builder.AddContent(166, L("EvnobexAiChat_ReplyMode_Text", "Text"));
                builder.CloseElement();
                builder.AddMarkupContent(167, " ");

                builder.OpenElement(168, "button");
                builder.AddAttribute(169, "class", "evnobex-ai-chat-btn " + (_aiReplyMode == AiReplyMode.Image ? "evnobex-ai-chat-btn-primary" : ""));
                builder.AddAttribute(170, "disabled", _aiChatBusy || _aiImageClient is null);
                builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _aiReplyMode = AiReplyMode.Image;
                }));
                builder.AddAttribute(172, CssScope);
                builder.AddContent(173, L("EvnobexAiChat_ReplyMode_Image", "Image"));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(174, "textarea");
        builder.AddAttribute(175, "class", "evnobex-ai-chat-input");
        builder.AddAttribute(176, "rows", "2");
        builder.AddAttribute(177, "placeholder", ComposerPlaceholder ?? L("EvnobexAiChat_Composer_Placeholder_Default", "Ask the AI…"));
        builder.AddAttribute(178, "disabled", _aiChatBusy);
        builder.AddAttribute(179, "value", BindConverter.FormatValue(_aiChatInput));
        builder.AddAttribute(180, "oninput", EventCallback.Factory.CreateBinder(this,
            value => _aiChatInput = value ?? "", _aiChatInput));
        // Together with the binder above, this makes every keystroke update _aiChatInput. The Send
        // button's disabled state depends on that value, so it tracks typing without waiting for
        // blur.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(181, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(182, " ");

        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "evnobex-ai-chat-sendrow");
        builder.AddAttribute(185, CssScope);

        if (IsDemoHost())
        {
            builder.OpenElement(186, "span");
            builder.AddAttribute(187, "class", "evnobex-ai-chat-demo-notice");
            builder.AddAttribute(188, "title", L("EvnobexAiChat_DemoLockedTooltip",
                "AI sending is disabled on the public demo to prevent abuse of demo API keys. Run the component in your own app to use AI."));
            builder.AddAttribute(189, CssScope);
            builder.AddContent(190, L("EvnobexAiChat_DemoLocked", "Demo mode — AI sending disabled"));
            builder.CloseElement();
        }

        builder.OpenElement(191, "button");
        builder.AddAttribute(192, "class", "evnobex-ai-chat-btn evnobex-ai-chat-btn-primary");
        // Send is disabled on the demo host, while busy, or when the input is only whitespace.
        builder.AddAttribute(193, "disabled", IsDemoHost() || _aiChatBusy || string.IsNullOrWhiteSpace(_aiChatInput));
        builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendChatMessage));
        builder.AddAttribute(195, CssScope);
        builder.AddContent(196, L("EvnobexAiChat_Send", "Send"));
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers seq through seq+12, and callers space their calls by 13.
    /// </summary>
    void RenderModelRow(RenderTreeBuilder builder, int seq, string labelKey, string labelFallback,
        List<string> models, string? model, AiCapability capability)
    {
        builder.OpenElement(seq, "label");
        builder.AddAttribute(seq + 1, "class", "evnobex-ai-chat-modelrow-label");
        builder.AddAttribute(seq + 2, CssScope);
        builder.AddContent(seq + 3, L(labelKey, labelFallback));
        builder.CloseElement();
        builder.AddMarkupContent(seq + 4, " ");

        builder.OpenComponent<EvnobexDropdown>(seq + 5);
        builder.AddComponentParameter(seq + 6, "CssClass", "evnobex-ai-chat-modelrow-dropdown");
        builder.AddComponentParameter(seq + 7, "Items", models);
        // A null model is passed as an empty string, so the dropdown shows the "Use default"
        // placeholder.
        builder.AddComponentParameter(seq + 8, "Value", model ?? "");
        builder.AddComponentParameter(seq + 9, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => OnModelPicked(capability, v)));
        builder.AddComponentParameter(seq + 10, "Placeholder", L("EvnobexAiChat_Model_UseDefault", "Use default"));
        builder.AddComponentParameter(seq + 11, "Disabled", _aiChatBusy);
        builder.AddComponentParameter(seq + 12, "Width", "100%");
        builder.CloseComponent();
    }

    // ------------------------------------------------------------------
    // Lookup helpers
    // ------------------------------------------------------------------
    /// <summary>
    /// Look up a <c>EvnobexAiChat_*</c> i18n key with the same fallback chain
    /// the consumer's other components use: local <see cref="CultureState"/>
    /// (delegate-based panel pattern) → ambient <see cref="EvnobexAppState"/>
    /// (base-class pattern) → the supplied fallback. The fallback is also
    /// returned if the resolved value happens to equal the key itself
    /// (in which case the host never registered the entry).
    /// </summary>
    string L(string key, string fallback)
    {
        // The local culture state wins over the app state. A null result from one falls through to
        // the other.
        var resolved = CultureState?.T(key) ?? EvnobexAppState?.T(key);
        // A translation equal to its own key counts as missing, and so does a null from both
        // sources.
        return resolved is not null && resolved != key ? resolved : fallback;
    }

    async Task HandleClose()
    {
        // The panel never sets Visible itself. Without a VisibleChanged binding, the close button
        // does nothing.
        if (VisibleChanged.HasDelegate)
            await VisibleChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Bubble CSS class based on the message role: user, error, or
    /// (anything else) AI.
    /// </summary>
    static string BubbleClassFor(AiChatMessage msg) => msg.Role switch
    {
        "user"  => "evnobex-ai-chat-bubble-user",
        "error" => "evnobex-ai-chat-bubble-error",
        _       => "evnobex-ai-chat-bubble-ai",
    };

    // ------------------------------------------------------------------
    // Routing
    // ------------------------------------------------------------------

    /// <summary>
    /// Resolves a client per capability, restores the per-capability model
    /// picks and loads the model lists for the dropdowns.
    /// </summary>
    async Task RouteCapabilities()
    {
        // The lists are reset before any await and refilled only when a vendor resolves. Without
        // this, a capability that stops resolving would keep showing the previous vendor's models.
        _textModels   = new();
        _visionModels = new();
        _imageModels  = new();

        // The localizer is passed in so the resolver's display and source texts use the same
        // fallback chain.
        var r = await AiKeyResolver.ResolveAsync(
            Services, JS, AiKeys,
            EvnobexAppState?.AiVendorKeys, EnabledCapabilities,
            L);

        _aiTextClient      = r.TextClient;
        _textVendorName    = r.TextVendor;
        _aiTextProviderName   = r.TextDisplay;
        _aiTextProviderSource = r.TextSource;

        _aiVisionClient      = r.VisionClient;
        _visionVendorName    = r.VisionVendor;
        _aiVisionProviderName   = r.VisionDisplay;
        _aiVisionProviderSource = r.VisionSource;

        _aiImageClient      = r.ImageClient;
        _imageVendorName    = r.ImageVendor;
        _aiImageProviderName   = r.ImageDisplay;
        _aiImageProviderSource = r.ImageSource;

        // The key table is rebuilt, not merged, so keys from an earlier route that no longer
        // resolve are removed.
        _aiResolvedKeys.Clear();
        foreach (var kv in r.ResolvedKeys)
            _aiResolvedKeys[kv.Key] = kv.Value;

        // Restore the user's last-picked model from sessionStorage, one
        // capability at a time, keyed by the active vendor for that
        // capability. Missing values just produce a null default.
        _textModel   = _textVendorName   is { } tv ? await ReadSessionStorageModel(tv, AiCapability.Text)     : null;
        _visionModel = _visionVendorName is { } vv ? await ReadSessionStorageModel(vv, AiCapability.Vision)   : null;
        _imageModel  = _imageVendorName  is { } iv ? await ReadSessionStorageModel(iv, AiCapability.ImageGen) : null;

        // Per-capability dropdown lists (empty when unavailable - rows hide).
        if (_textVendorName is { } dtv)
            _textModels = (await AiModelCatalog.GetModelsForAsync(
                Services, JS, dtv, AiCapability.Text)).ToList();
        if (_visionVendorName is { } dvv)
            _visionModels = (await AiModelCatalog.GetModelsForAsync(
                Services, JS, dvv, AiCapability.Vision)).ToList();
        if (_imageVendorName is { } div)
            _imageModels = (await AiModelCatalog.GetModelsForAsync(
                Services, JS, div, AiCapability.ImageGen)).ToList();

        // The Image reply mode is dropped when no image client remains. Otherwise Send would stay
        // in Image mode with the toggle hidden and would only ever produce the no-capability
        // error.
        if (_aiReplyMode == AiReplyMode.Image && _aiImageClient is null)
            _aiReplyMode = AiReplyMode.Text;
    }

    /// <summary>
    /// Called after the user connects a key from the connect card -
    /// re-routes so the new key is picked up.
    /// </summary>
    async Task OnConnectCardKeyActivated((string Vendor, string Key) _)
    {
        _aiChatError = null;
        await RouteCapabilities();
        StateHasChanged();
    }

    // ------------------------------------------------------------------
    // Model override (per capability) + sessionStorage
    // ------------------------------------------------------------------

    /// <summary>sessionStorage key for a vendor + capability pair, e.g.
    /// <c>evnobex.ai.model.claude.text</c> / <c>evnobex.ai.model.openai.imagegen</c>.</summary>
    static string ModelStorageKey(string vendor, AiCapability capability) =>
        $"evnobex.ai.model.{vendor.ToLowerInvariant()}.{capability.ToString().ToLowerInvariant()}";

    async Task<string?> ReadSessionStorageModel(string vendor, AiCapability capability)
    {
        try
        {
            // Any JS failure, such as storage being unavailable, reads as null, which means the
            // provider's default model.
            return await JS.InvokeAsync<string?>("sessionStorage.getItem",
                ModelStorageKey(vendor, capability));
        }
        catch { return null; }
    }

    async Task WriteSessionStorageModel(string vendor, AiCapability capability, string? model)
    {
        try
        {
            // A blank pick removes the key instead of storing an empty string, so the next route
            // restores null, meaning the default model.
            if (string.IsNullOrWhiteSpace(model))
                await JS.InvokeVoidAsync("sessionStorage.removeItem",
                    ModelStorageKey(vendor, capability));
            else
                await JS.InvokeVoidAsync("sessionStorage.setItem",
                    ModelStorageKey(vendor, capability), model);
        }
        catch { /* JS unavailable in some test contexts; silently ignore */ }
    }

    async Task OnModelPicked(AiCapability capability, string value)
    {
        // The "Use default" placeholder arrives as an empty value and becomes null, which means
        // AiModel=null on the request.
        var model = string.IsNullOrWhiteSpace(value) ? null : value;
        var vendor = capability switch
        {
            AiCapability.Text     => _textVendorName,
            AiCapability.Vision   => _visionVendorName,
            AiCapability.ImageGen => _imageVendorName,
            _ => null,
        };
        if (vendor is null) return;   // dropdown hidden in that case anyway

        switch (capability)
        {
            case AiCapability.Text:     _textModel   = model; break;
            case AiCapability.Vision:   _visionModel = model; break;
            case AiCapability.ImageGen: _imageModel  = model; break;
        }
        // The in-memory model is set before the storage write, so the next send uses the new pick
        // even if storage fails.
        await WriteSessionStorageModel(vendor, capability, model);
    }

    async Task CopyTextAsync(string text)
    {
        try { await JS.InvokeVoidAsync("navigator.clipboard.writeText", text); }
        catch { /* clipboard API unavailable in insecure contexts; ignored */ }
    }

    // ------------------------------------------------------------------
    // Send
    // ------------------------------------------------------------------
    async Task SendChatMessage()
    {
        // Busy is checked here and set before the first await, so a second click during a call is
        // ignored instead of sending twice.
        if (string.IsNullOrWhiteSpace(_aiChatInput) || _aiChatBusy) return;

        var prompt = _aiChatInput.Trim();
        // The input is cleared and the user bubble added before the provider call, so both show at
        // once and a failed call still leaves the prompt in the history.
        _aiChatInput = "";
        _aiChatMessages.Add(new AiChatMessage("user", prompt, null, null, DateTime.UtcNow));

        _aiChatBusy = true;
        // Render now, so the user bubble and the "Thinking…" placeholder appear before the
        // provider call starts awaiting.
        StateHasChanged();

        try
        {
            // Image mode never calls VisionContextProvider, so attached image context applies only
            // to text replies.
            if (_aiReplyMode == AiReplyMode.Image)
            {
                if (_aiImageClient is null)
                {
                    AppendChatError(L("EvnobexAiChat_NoCapability",
                        "This provider doesn't support that mode."));
                    return;
                }

                var fullPrompt = ComposeFullPrompt(prompt);
                var imgResult = await _aiImageClient.GenerateAsync(fullPrompt,
                    new AiCallOptions(AiModel: _imageModel));
                // A success result with no image is treated as a failure.
                if (!imgResult.IsSuccess || imgResult.Value is null)
                {
                    // When the provider gives no message, the name of the error kind is shown
                    // instead.
                    AppendChatError(imgResult.Message ?? imgResult.ErrorKind.ToString());
                    return;
                }
                _aiChatMessages.Add(new AiChatMessage("assistant", null,
                    imgResult.Value.Bytes, imgResult.Value.MimeType, DateTime.UtcNow));
                if (OnImageResponse.HasDelegate)
                    await OnImageResponse.InvokeAsync(imgResult.Value);
            }
            else
            {
                // Vision branch (when the provider opted in to vision and the host
                // asked us to attach image context).
                List<(byte[] Bytes, string Mime)>? visionContext = null;
                // Vision is attempted only when the host supplies a context provider, a vision
                // client resolved, and Vision is enabled. The host's provider is called on every
                // text-mode send that meets these conditions.
                if (VisionContextProvider is not null && _aiVisionClient is not null
                    && EnabledCapabilities.HasFlag(AiCapabilities.Vision))
                {
                    visionContext = await VisionContextProvider();
                }

                string? aiText;
                // A null or empty list from the host falls back to the text client, as the
                // parameter contract promises.
                if (visionContext is not null && visionContext.Count > 0)
                {
                    var fullPrompt = ComposeFullPrompt(prompt);
                    var opts = new AiCallOptions(AiModel: _visionModel);
                    if (visionContext.Count == 1)
                    {
                        var (bytes, mime) = visionContext[0];
                        // The null-forgiving operator holds because visionContext is only non-null
                        // when _aiVisionClient was non-null in the check above.
                        var visionResult = await _aiVisionClient!.DescribeAsync(bytes, mime, fullPrompt, opts);
                        if (!visionResult.IsSuccess)
                        {
                            AppendChatError(visionResult.Message ?? visionResult.ErrorKind.ToString());
                            return;
                        }
                        aiText = visionResult.Value;
                    }
                    else
                    {
                        // One image goes through DescribeAsync. Two or more go through
                        // DescribeManyAsync, with each byte array wrapped as ReadOnlyMemory.
                        var images = visionContext.Select(c => ((ReadOnlyMemory<byte>)c.Bytes, c.Mime)).ToList();
                        var visionResult = await _aiVisionClient!.DescribeManyAsync(images, fullPrompt, opts);
                        if (!visionResult.IsSuccess)
                        {
                            AppendChatError(visionResult.Message ?? visionResult.ErrorKind.ToString());
                            return;
                        }
                        aiText = visionResult.Value;
                    }
                }
                else
                {
                    if (_aiTextClient is null)
                    {
                        AppendChatError(L("EvnobexAiChat_NoCapability",
                            "This provider doesn't support that mode."));
                        return;
                    }
                    var fullPrompt = ComposeFullPrompt(prompt);
                    var textResult = await _aiTextClient.GenerateAsync(fullPrompt,
                        new AiCallOptions(AiModel: _textModel));
                    if (!textResult.IsSuccess)
                    {
                        AppendChatError(textResult.Message ?? textResult.ErrorKind.ToString());
                        return;
                    }
                    aiText = textResult.Value;
                }

                // An empty reply becomes an error bubble, and OnTextResponse does not fire for it.
                if (string.IsNullOrEmpty(aiText))
                {
                    AppendChatError(L("EvnobexAiChat_EmptyResponse", "Empty response."));
                    return;
                }
                _aiChatMessages.Add(new AiChatMessage("assistant", aiText, null, null, DateTime.UtcNow));
                // The host callback runs after the assistant bubble is added. If the handler
                // throws, the reply stays in the history and the exception text is shown as an
                // error bubble after it.
                if (OnTextResponse.HasDelegate)
                    await OnTextResponse.InvokeAsync(aiText);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from VisionContextProvider or a host callback, ends up
            // as an error bubble instead of escaping the click handler.
            AppendChatError(ex.Message);
        }
        finally
        {
            // This also runs on every early return inside the try, so each error path re-enables
            // the composer and triggers a render.
            _aiChatBusy = false;
            StateHasChanged();
        }
    }

    string ComposeFullPrompt(string userPrompt)
    {
        // Earlier user and assistant text turns go along, e.g. "Conversation so far:\nUser: hi\n
        // Assistant: hello\n\nUser request: and you?". The last message is this prompt itself.
        var turns = _aiChatMessages.Take(_aiChatMessages.Count - 1)
            .Where(m => m.Role != "error" && !string.IsNullOrEmpty(m.Text))
            .Select(m => (m.Role == "user" ? "User: " : "Assistant: ") + m.Text).ToList();
        if (turns.Count > 0)
            return (string.IsNullOrEmpty(SystemPrompt) ? "" : SystemPrompt + "\n\n")
                + "Conversation so far:\n" + string.Join("\n", turns) + "\n\nUser request: " + userPrompt;
        // For example, SystemPrompt "Be brief" with prompt "hi" gives "Be brief\n\nUser request:
        // hi". An empty SystemPrompt sends the prompt alone.
        return string.IsNullOrEmpty(SystemPrompt)
            ? userPrompt
            : SystemPrompt + "\n\nUser request: " + userPrompt;
    }

    void AppendChatError(string message)
    {
        // Errors are stored as chat messages with the "error" role, so they stay in the history
        // and are styled by BubbleClassFor.
        _aiChatMessages.Add(new AiChatMessage("error", message, null, null, DateTime.UtcNow));
    }

    // ------------------------------------------------------------------
    // Vendor brand icons (tiny, inline - small enough that no extra file)
    // ------------------------------------------------------------------
    static RenderFragment VendorIcon(string? vendor) => __builder =>
    {
        // A null, empty or unrecognised vendor renders no icon, and the badge shows only its
        // label.
        if (string.IsNullOrEmpty(vendor)) return;
        // The vendor match ignores case.
        switch (vendor.ToLowerInvariant())
        {
            case "claude":
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-ai-chat-vendor-icon evnobex-ai-chat-vendor-claude\" viewBox=\"0 0 24 24\" width=\"12\" height=\"12\" aria-hidden=\"true\"><g fill=\"#cc7755\"><rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\"/><rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\"/><rect x=\"3\" y=\"11\" width=\"7\" height=\"2\" rx=\"1\"/><rect x=\"14\" y=\"11\" width=\"7\" height=\"2\" rx=\"1\"/><rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(45 12 12)\"/><rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(45 12 12)\"/><rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(-45 12 12)\"/><rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(-45 12 12)\"/></g></svg>");
                break;
            case "openai":
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-ai-chat-vendor-icon evnobex-ai-chat-vendor-openai\" viewBox=\"0 0 24 24\" width=\"12\" height=\"12\" aria-hidden=\"true\"><polygon points=\"12,3 20.2,7.5 20.2,16.5 12,21 3.8,16.5 3.8,7.5\" fill=\"none\" stroke=\"#10a37f\" stroke-width=\"2\" stroke-linejoin=\"round\"/><circle cx=\"12\" cy=\"12\" r=\"2.4\" fill=\"#10a37f\"/></svg>");
                break;
            case "gemini":
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-ai-chat-vendor-icon evnobex-ai-chat-vendor-gemini\" viewBox=\"0 0 24 24\" width=\"12\" height=\"12\" aria-hidden=\"true\"><path d=\"M12 2 L13.6 10.4 L22 12 L13.6 13.6 L12 22 L10.4 13.6 L2 12 L10.4 10.4 Z\" fill=\"#4285f4\"/></svg>");
                break;
        }
    };

    async Task StartResize(MouseEventArgs e)
    {
        // The flag blocks a second drag from starting until the JS side calls OnPanelResizeEnd.
        if (_resizing) return;
        _resizing = true;

        // The module and the .NET reference are created on the first drag and reused afterwards.
        // Both are released in DisposeAsync.
        _resizeModule ??= await JS.InvokeAsync<IJSObjectReference>("import",
            "./_content/QualaRix/js/evnobexAiChatPanel.js");
        _resizeRef ??= DotNetObjectReference.Create(this);

        // The drag's starting pointer X is passed along with the shell element, so the JS side can
        // work out widths from the shell element.
        await _resizeModule.InvokeVoidAsync("startPanelResize", _shellRef, _resizeRef, e.ClientX);
    }

    [JSInvokable]
    public void OnPanelResized(int newWidth)
    {
        // The width lives only in this instance. A new instance starts again at the CSS default.
        _panelWidth = newWidth;
        // This is called from JS, so the render goes through InvokeAsync onto the component's
        // dispatcher. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnPanelResizeEnd()
    {
        _resizing = false;
    }
    /// <summary>
    /// True when running on the public demo site. AI sending is
    /// hard-disabled there to prevent abuse of demo API keys - callers run
    /// the component in their own app to test real integration.
    /// </summary>
    bool IsDemoHost()
    {
        try
        {
            // Any failure to parse the base URI counts as not a demo host, so sending stays
            // enabled.
            var uri = new Uri(NavigationManager.BaseUri);
            var host = uri.Host.ToLowerInvariant();
            // This is a substring match, so any host containing either name counts, including
            // subdomains.
            return host.Contains("demo-host.example") || host.Contains("product-site.example");
        }
        catch { return false; }
    }

    public async ValueTask DisposeAsync()
    {
        // The .NET reference is released first. Disposing the module can throw once the circuit is
        // gone, so that failure is swallowed.
        _resizeRef?.Dispose();
        if (_resizeModule is not null)
        {
            try { await _resizeModule.DisposeAsync(); }
            catch { /* circuit/renderer gone - module dispose is best-effort */ }
        }
    }
}
