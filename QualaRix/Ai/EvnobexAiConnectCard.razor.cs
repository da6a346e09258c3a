/*
 * Renders a form for connecting an AI provider, built by hand with RenderTreeBuilder. During
 * initialization, if an IEvnobexAiProxyMarker service is registered, the component imports a JS
 * module and calls its authStatus function; demo mode replaces the whole form with a notice.
 * Otherwise the vendor buttons open a key page in a new tab. The select, password input and
 * Activate button feed ActivatePastedKeyAsync, which passes the key to the module's activateKey or
 * to AiKeyResolver's session storage write, then raises OnKeyActivated. Both paths share one
 * cached module reference, which DisposeAsync releases.
 */
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Evnobex.Components.Ai;

/// <summary>
/// The "connect your AI provider" form. Vendor buttons at the top open the
/// vendor's key-management page in a new tab. Below is a paste-a-key box that
/// activates the key: through the JS module's <c>activateKey</c> call when a
/// proxy host is present, otherwise by writing it to <c>sessionStorage</c>.
/// In demo mode only a locked-down notice is shown.
/// </summary>
public class EvnobexAiConnectCard : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element this component builds, and also written by hand
    /// into WarningIconMarkup, so raw markup and built elements carry the same attribute name.
    /// Changing it means changing both places.
    /// </summary>
    private const string Scope = "b-uu9lhc9q6s";

    /// <summary>
    /// Only OnInitializedAsync sets this. It is false until authStatus answers, so the first render
    /// can show the normal form and switch to the notice once Demo comes back true.
    /// </summary>
    private bool     _demoMode;
    /// <summary>
    /// Starts on the first option, so Activate works without touching the select.
    /// </summary>
    private string?  _pasteVendor = "Claude";
    /// <summary>
    /// Written back on the input's change event. It is cleared at the start of each activation
    /// attempt.
    /// </summary>
    private string?  _pasteKey = "";
    /// <summary>
    /// GetModuleAsync imports this lazily and DisposeAsync releases it. Initialization and
    /// activation share it.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// Passed to AddContent as a MarkupString, so the SVG renders as markup instead of escaped
    /// text.
    /// </summary>
    private static readonly MarkupString ClaudeIcon = new(
        "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\"><g fill=\"#cc7755\">" +
        "<rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\"/>" +
        "<rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\"/>" +
        "<rect x=\"3\" y=\"11\" width=\"7\" height=\"2\" rx=\"1\"/>" +
        "<rect x=\"14\" y=\"11\" width=\"7\" height=\"2\" rx=\"1\"/>" +
        "<rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(45 12 12)\"/>" +
        "<rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(45 12 12)\"/>" +
        "<rect x=\"11\" y=\"3\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(-45 12 12)\"/>" +
        "<rect x=\"11\" y=\"14\" width=\"2\" height=\"7\" rx=\"1\" transform=\"rotate(-45 12 12)\"/>" +
        "</g></svg>");

    private static readonly MarkupString OpenAiIcon = new(
        "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\">" +
        "<polygon points=\"12,3 20.2,7.5 20.2,16.5 12,21 3.8,16.5 3.8,7.5\" fill=\"none\" stroke=\"#10a37f\" stroke-width=\"2\" stroke-linejoin=\"round\"/>" +
        "<circle cx=\"12\" cy=\"12\" r=\"2.4\" fill=\"#10a37f\"/></svg>");

    private static readonly MarkupString GeminiIcon = new(
        "<svg viewBox=\"0 0 24 24\" aria-hidden=\"true\">" +
        "<path d=\"M12 2 L13.6 10.4 L22 12 L13.6 13.6 L12 22 L10.4 13.6 L2 12 L10.4 10.4 Z\" fill=\"#4285f4\"/></svg>");

    /// <summary>
    /// Inserted with AddMarkupContent, so Scope has to be embedded inside the string. The trailing
    /// space is part of the inserted markup.
    /// </summary>
    private const string WarningIconMarkup =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-uu9lhc9q6s>" +
        "<path d=\"M12 9v4\" b-uu9lhc9q6s></path>" +
        "<path d=\"M12 17h.01\" b-uu9lhc9q6s></path>" +
        "<path d=\"M10.29 3.86 1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\" b-uu9lhc9q6s></path></svg> ";

    /// <summary>Capabilities this card is declared for. Default <see cref="AiCapabilities.Text"/>.</summary>
    [Parameter] public AiCapabilities EnabledCapabilities { get; set; } = AiCapabilities.Text;

    /// <summary>
    /// Both cascading values are optional. L falls back to its literal text when they are absent or
    /// do not resolve a key.
    /// </summary>
    [CascadingParameter] public Evnobex.Components.Common.EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public Evnobex.Components.Common.EvnobexCultureState? CultureState { get; set; }
    [Inject]            private IServiceProvider? Services { get; set; }
    [Inject]            private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The vendor buttons, select, input and Activate button are all disabled while this is true.
    /// The component only reads it.
    /// </summary>
    [Parameter] public bool IsBusy { get; set; }
    /// <summary>
    /// RenderError shows this in both the demo and normal layouts. Null or empty renders nothing.
    /// </summary>
    [Parameter] public string? ErrorMessage { get; set; }

    /// <summary>Fires when a key has been activated and is ready. The component
    /// writes the key first (where appropriate); the callback is a notification.</summary>
    [Parameter] public EventCallback<(string Vendor, string Key)> OnKeyActivated { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff consistently. The demo branch
    /// uses 0–15 and the normal branch 20–77, and the helpers wrap their output in regions so their
    /// own numbering can restart at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Early return: in demo mode no vendor buttons, inputs or Activate button are built.
        if (_demoMode)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-ai-connect evnobex-ai-connect-demo");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "evnobex-ai-connect-demo-header");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6, WarningIconMarkup);
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, Scope);
            builder.AddContent(9, L("EvnobexAiChat_Demo_Heading", "Demo mode"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "evnobex-ai-connect-demo-info");
            builder.AddAttribute(13, Scope);
            builder.AddContent(14, L("EvnobexAiChat_Demo_Info", "This is a public QualaRix demo. AI features are intentionally locked down here — please do not paste personal API keys onto a public site. Install QualaRix in your own app and configure your key in your own Program.cs."));
            builder.CloseElement();

            RenderError(builder, 15);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "evnobex-ai-connect");
        builder.AddAttribute(22, Scope);

        builder.OpenElement(23, "h3");
        builder.AddAttribute(24, "class", "evnobex-ai-connect-heading");
        builder.AddAttribute(25, Scope);
        builder.AddContent(26, L("EvnobexAiChat_Connect_Heading", "Connect an AI provider"));
        builder.CloseElement();

        builder.AddMarkupContent(27, " ");
        builder.OpenElement(28, "p");
        builder.AddAttribute(29, "class", "evnobex-ai-connect-info");
        builder.AddAttribute(30, Scope);
        builder.AddContent(31, L("EvnobexAiChat_Connect_Info", "A personal API key from a provider subscription is required to use AI features. Click a vendor below to open their key-management page in a new tab, then paste the key here. The key is stored in this browser tab only (sessionStorage) and is never sent to QualaRix servers."));
        builder.CloseElement();

        builder.AddMarkupContent(32, " ");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "evnobex-ai-connect-vendors");
        builder.AddAttribute(35, Scope);
        RenderVendorButton(builder, 36, "Claude", "claude", "EvnobexAiChat_Connect_Claude", "Sign in to Anthropic Claude", ClaudeIcon);
        builder.AddMarkupContent(37, " ");
        RenderVendorButton(builder, 38, "OpenAI", "openai", "EvnobexAiChat_Connect_OpenAI", "Sign in to OpenAI ChatGPT", OpenAiIcon);
        builder.AddMarkupContent(39, " ");
        RenderVendorButton(builder, 40, "Gemini", "gemini", "EvnobexAiChat_Connect_Gemini", "Sign in to Google Gemini", GeminiIcon);
        builder.CloseElement();

        builder.AddMarkupContent(41, " ");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "evnobex-ai-connect-divider");
        builder.AddAttribute(44, Scope);
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, Scope);
        builder.AddContent(47, L("EvnobexAiChat_OrPasteKey", "or paste a key"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(48, " ");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "evnobex-ai-connect-paste");
        builder.AddAttribute(51, Scope);

        builder.OpenElement(52, "select");
        builder.AddAttribute(53, "disabled", IsBusy);
        // Hand-written two-way binding. The value is formatted from the field, onchange writes
        // back through CreateBinder, and SetUpdatesAttributeName marks this event as updating
        // value so the renderer does not reapply a stale value.
        builder.AddAttribute(54, "value", BindConverter.FormatValue(_pasteVendor));
        builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, value => _pasteVendor = value, _pasteVendor));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(56, Scope);
        RenderVendorOption(builder, 57, "Claude");
        builder.AddMarkupContent(58, " ");
        RenderVendorOption(builder, 59, "OpenAI");
        builder.AddMarkupContent(60, " ");
        RenderVendorOption(builder, 61, "Gemini");
        builder.CloseElement();

        builder.AddMarkupContent(62, " ");
        builder.OpenElement(63, "input");
        // Password type keeps the pasted key masked on screen.
        builder.AddAttribute(64, "type", "password");
        builder.AddAttribute(65, "placeholder", L("EvnobexAiChat_PasteKey", "Paste API key"));
        builder.AddAttribute(66, "disabled", IsBusy);
        builder.AddAttribute(67, "value", BindConverter.FormatValue(_pasteKey));
        builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, value => _pasteKey = value, _pasteKey));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(69, Scope);
        builder.CloseElement();

        builder.AddMarkupContent(70, " ");
        builder.OpenElement(71, "button");
        builder.AddAttribute(72, "class", "evnobex-ai-connect-activate");
        // The key binds on change, so this enablement updates when the input fires change, not on
        // each keystroke. Blank or whitespace-only keys keep the button disabled.
        builder.AddAttribute(73, "disabled", IsBusy || string.IsNullOrWhiteSpace(_pasteKey));
        builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivatePastedKeyAsync));
        builder.AddAttribute(75, Scope);
        builder.AddContent(76, L("EvnobexAiChat_Activate", "Activate"));
        builder.CloseElement();
        builder.CloseElement();

        RenderError(builder, 77);
        builder.CloseElement();
    }

    private void RenderVendorButton(RenderTreeBuilder builder, int sequence, string vendor, string dataVendor,
                                    string titleKey, string titleFallback, MarkupString icon)
    {
        // The region gives this helper its own sequence space. All three calls can therefore reuse
        // 0–11 inside the distinct outer sequences 36, 38 and 40.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "evnobex-ai-connect-vendor");
        builder.AddAttribute(2, "data-vendor", dataVendor);
        builder.AddAttribute(3, "title", L(titleKey, titleFallback));
        // Captures the display name rather than dataVendor, because OpenVendorKeyPageAsync
        // switches on the display names.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenVendorKeyPageAsync(vendor)));
        builder.AddAttribute(5, "disabled", IsBusy);
        builder.AddAttribute(6, Scope);
        builder.AddContent(7, icon);
        builder.AddMarkupContent(8, " ");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, vendor);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderVendorOption(RenderTreeBuilder builder, int sequence, string vendor)
    {
        // Same region pattern as RenderVendorButton, so the three options at 57, 59 and 61 can
        // share inner numbers 0–3.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", vendor);
        builder.AddAttribute(2, Scope);
        builder.AddContent(3, vendor);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderError(RenderTreeBuilder builder, int sequence)
    {
        // Returning before OpenRegion adds no node at all, so the error block simply disappears
        // when the message is cleared.
        if (string.IsNullOrEmpty(ErrorMessage)) return;
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-ai-connect-error");
        builder.AddAttribute(2, Scope);
        builder.AddContent(3, ErrorMessage);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // Demo status is only checked when the proxy marker service is registered. Without it the
        // module is not imported here, and _demoMode stays false.
        if (Services?.GetService<IEvnobexAiProxyMarker>() is not null)
        {
            try
            {
                var m = await GetModuleAsync();
                // A null status leaves _demoMode false. A non-null one copies its Demo flag, so
                // only Demo being true switches layouts.
                var status = await m.InvokeAsync<ProxyAuthStatusForCard?>("authStatus");
                if (status is not null) _demoMode = status.Demo;
            }
            catch
            {
                // leave _demoMode at its default (false) — render normally
            }
        }
    }

    /// <summary>Looks the key up in <see cref="CultureState"/>, then in
    /// <see cref="EvnobexAppState"/>; returns the fallback string when neither resolves it.</summary>
    private string L(string key, string fallback)
    {
        // A non-null result from CultureState is used even if it equals the key, so
        // EvnobexAppState is only consulted when CultureState is absent or returns null. For
        // example, L("EvnobexAiChat_Activate", "Activate") with neither cascading value resolves
        // to the key itself, which is then replaced by "Activate".
        var resolved = CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? key;
        return resolved != key ? resolved : fallback;
    }

    private async Task OpenVendorKeyPageAsync(string vendor)
    {
        // Unknown vendor names map to null, and the method returns without opening anything.
        var url = vendor switch
        {
            "Claude" => "https://console.anthropic.com/settings/keys",
            "OpenAI" => "https://platform.openai.com/api-keys",
            "Gemini" => "https://aistudio.google.com/apikey",
            _        => null,
        };
        if (url is null) return;
        // Calls the browser's window.open with a _blank target, so the page opens in a new tab.
        await JS.InvokeVoidAsync("open", url, "_blank");
    }

    private async Task ActivatePastedKeyAsync()
    {
        // A whitespace-only key or a missing vendor returns here without clearing the input.
        if (string.IsNullOrWhiteSpace(_pasteKey) || string.IsNullOrWhiteSpace(_pasteVendor)) return;
        // The vendor is copied before any await, so a select change during activation cannot
        // change what is passed on.
        var vendor = _pasteVendor;
        var key = AsciiSanitizer.CleanAscii(_pasteKey);
        // Cleared before any await, so the input empties on the next render even if activation
        // later fails. The key is not kept for a retry.
        _pasteKey = "";
        // If CleanAscii leaves nothing, activation stops here with the box already cleared.
        if (string.IsNullOrEmpty(key)) return;

        // Proxy host: hand the key to the JS module's activateKey function.
        if (Services?.GetService<IEvnobexAiProxyMarker>() is not null)
        {
            try
            {
                var m = await GetModuleAsync();
                // The anonymous object reaches JS as { vendor, key }. If activateKey or the import
                // throws, the method returns and the callback below does not fire.
                await m.InvokeVoidAsync("activateKey",
                    new { vendor, key });
            }
            catch { return; }
        }
        else
        {
            // Standalone host: write the key to sessionStorage.
            await AiKeyResolver.WriteSessionStorageKeyAsync(JS, vendor, key);
        }

        // Reached only after the activateKey call succeeds or after the session storage write.
        // With no handler bound, the key is stored but nobody is notified.
        if (OnKeyActivated.HasDelegate)
            await OnKeyActivated.InvokeAsync((vendor, key));
    }

    private async Task<IJSObjectReference> GetModuleAsync()
    {
        // Imported once, then reused by every later call until DisposeAsync clears it.
        if (_module is null)
            _module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix.AI/js/evnobexAi.js");
        return _module;
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            // Errors from disposal are ignored. The field is nulled, so a second DisposeAsync call
            // does nothing.
            try { await _module.DisposeAsync(); } catch { }
            _module = null;
        }
    }

    /// <summary>
    /// Receives the authStatus result. Only Demo is read, and any other properties in the JS object
    /// are dropped during deserialization.
    /// </summary>
    private sealed class ProxyAuthStatusForCard
    {
        public bool Demo { get; set; }
    }
}
