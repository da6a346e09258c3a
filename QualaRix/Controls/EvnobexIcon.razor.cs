/*
 * Renders an italic icon element whose classes and inline style come from the parameters, followed
 * by a shared style block. After the first render, and again when a later parameter update changes
 * the icon's family, it loads a JS module on first use and asks it to check the icon library,
 * passing the two stylesheet paths. It caches the family of the last successful check so that
 * updates re-check only when the family differs. The module reference is kept for the component's
 * lifetime and released on async disposal.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text;

namespace Evnobex.Components.Controls;
public class EvnobexIcon : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    private IJSObjectReference? _jsModule;

    [Parameter] 
    public bool Enabled { get; set; } = true;

    // FA veya BI class'ı: "fa-solid fa-user", "bi bi-person"
    [Parameter] 
    public string Icon { get; set; } = "";

    [Parameter] 
    public string CssClass { get; set; } = "";

    [Parameter] 
    public string Style { get; set; } = "";

    // Optional kullanım: sadece font-size
    [Parameter] 
    public int? Size { get; set; }

    [Parameter] 
    public string? Color { get; set; }

    [Parameter] 
    public EventCallback OnClick { get; set; }

    // CSS paths for library detection
    [Parameter] 
    public string BootstrapIconsCssPath { get; set; } = "";

    [Parameter] 
    public string FontAwesomeCssPath { get; set; } = "";

    /// <summary>
    /// Appends size, then color, then the raw Style. For example, Size 16 and Color "red" give
    /// "font-size: 16px; color: red;" once the trailing space is trimmed.
    /// </summary>
    private string ComputedStyle
    {
        get
        {
            var s = new StringBuilder();

            if (Size.HasValue)
                s.Append($"font-size: {Size.Value}px; ");

            if (!string.IsNullOrEmpty(Color))
                s.Append($"color: {Color}; ");

            if (!string.IsNullOrEmpty(Style))
                s.Append(Style);

            return s.ToString().TrimEnd();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Enabled)
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "evnobex-icon " + Icon + " " + CssClass);
            builder.AddAttribute(2, "style", ComputedStyle);
            builder.AddAttribute(3, "aria-hidden", "true");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.CloseElement();
        }

        // This block is emitted even when Enabled is false.
        builder.AddMarkupContent(5, "<style>\n    .evnobex-icon {\n        display: inline-flex;\n        align-items: center;\n        justify-content: center;\n        vertical-align: middle;\n        line-height: 1;\n        color: var(--evnobex-color-text, inherit);\n    }\n</style>");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Setting this lets OnParametersSetAsync run later checks even if this first check
            // fails and leaves _jsModule null.
            _hasRendered = true;
            // Check library on first render
            if (!string.IsNullOrEmpty(Icon))
            {
                await CheckLibrary();
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Re-check library if icon changed
        if ((_jsModule != null || _hasRendered) && !string.IsNullOrEmpty(Icon))
        {
            var iconPrefix = GetIconPrefix(Icon);
            // Families are compared, not full class strings, so moving between two "fa-" icons
            // does not re-check. An unrecognized icon gives null, which matches a null cache and
            // is skipped.
            if (iconPrefix != _lastCheckedPrefix)
            {
                await CheckLibrary();
            }
        }
    }

    private string? _lastCheckedPrefix;

    private bool _hasRendered;

    private async Task CheckLibrary()
    {
        try
        {
            if (_jsModule == null)
            {
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix/js/evnobexIcon.js");
            }

            await _jsModule.InvokeVoidAsync("checkIconLibrary", 
                Icon, BootstrapIconsCssPath, FontAwesomeCssPath);

            // This is reached only when both JS calls succeed, so a failed check keeps the old
            // value and a later update can retry.
            _lastCheckedPrefix = GetIconPrefix(Icon);
        }
        catch
        {
            // Ignore errors - icon might still work if library is loaded
        }
    }

    /// <summary>
    /// Matching is a case-sensitive prefix test: "fa-solid fa-user" yields "fa", "bi bi-person"
    /// yields "bi", and anything else yields null.
    /// </summary>
    private static string? GetIconPrefix(string icon)
    {
        if (icon.StartsWith("bi ") || icon.StartsWith("bi-"))
            return "bi";
        if (icon.StartsWith("fa-") || icon.StartsWith("fa "))
            return "fa";
        return null;
    }

    private async Task HandleClick()
    {
        await OnClick.InvokeAsync();
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        if (_jsModule != null)
        {
            try
            {
                await _jsModule.DisposeAsync();
            }
            catch { }
        }
    }
}
