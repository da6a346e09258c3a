using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Evnobex.Components.Theming;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls;

public class EvnobexThemeLoader : ComponentBase, IAsyncDisposable
{
    // --- Services ---

    [Inject] private HttpClient Http { get; set; } = default!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    // --- Parameters ---

    /// <summary>
    /// URL of a theme file to load automatically.
    /// </summary>
    [Parameter] public string? Url { get; set; }

    /// <summary>
    /// Theme file bytes to parse directly.
    /// </summary>
    [Parameter] public byte[]? Data { get; set; }

    /// <summary>
    /// Theme file as base64 string.
    /// </summary>
    [Parameter] public string? Base64Data { get; set; }

    /// <summary>
    /// Hint for which format to parse (overrides auto-detection).
    /// </summary>
    [Parameter] public EvnobexThemeFormat? Format { get; set; }

    /// <summary>
    /// Dictionary of themes to show in a dropdown.
    /// Keys are URLs/paths, values are display names.
    /// </summary>
    [Parameter] public Dictionary<string, string>? Themes { get; set; }

    /// <summary>
    /// Currently selected theme URL/key (two-way bindable).
    /// </summary>
    [Parameter] public string SelectedTheme { get; set; } = "";

    /// <summary>
    /// Called when the selected theme changes.
    /// </summary>
    [Parameter] public EventCallback<string> SelectedThemeChanged { get; set; }

    /// <summary>
    /// Called after a theme has been loaded, with its source URL (or an empty string).
    /// </summary>
    [Parameter] public EventCallback<string> OnThemeChanged { get; set; }

    /// <summary>
    /// Whether the theme dropdown is enabled.
    /// </summary>
    [Parameter] public bool Enabled { get; set; } = true;

    /// <summary>
    /// Placeholder text when no theme is selected.
    /// </summary>
    [Parameter] public string Placeholder { get; set; } = "Select a theme...";

    /// <summary>
    /// Additional CSS class for the dropdown container.
    /// </summary>
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>
    /// Whether to auto-load the theme when Url is set.
    /// </summary>
    [Parameter] public bool AutoLoad { get; set; } = true;

    /// <summary>
    /// Whether the search/filter input is shown in the theme dropdown.
    /// </summary>
    [Parameter] public bool Filterable { get; set; }

    /// <summary>
    /// Whether the theme dropdown is disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Callback when a theme is successfully loaded and applied.
    /// </summary>
    [Parameter] public EventCallback<EvnobexThemeConfig> OnThemeLoaded { get; set; }

    /// <summary>
    /// Callback when an error occurs loading the theme.
    /// </summary>
    [Parameter] public EventCallback<string> OnError { get; set; }

    /// <summary>
    /// Google Fonts URL to load for the theme's font.
    /// When not set, one is built from the theme's font-family.
    /// </summary>
    [Parameter] public string? GoogleFontsUrl { get; set; }

    /// <summary>
    /// Base component sizing style applied to this theme.
    /// Used when the theme itself does not specify one.
    /// </summary>
    [Parameter] public EvnobexComponentBaseStyle? ComponentBaseStyle { get; set; }

    // --- Internal state ---

    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Eight hex characters of a new GUID. This id is passed with every inject and remove call, so
    /// the script can tell this instance's style and font link apart from those of other loaders.
    /// </summary>
    private readonly string _instanceId = Guid.NewGuid().ToString("N")[..8];
    private EvnobexThemeConfig? _currentConfig;
    private bool _isLoading;
    private bool _firstRenderDone;
    private string? _prevUrl;
    private byte[]? _prevData;
    private string? _prevBase64Data;

    // Display names for dropdown
    private List<string> _themeDisplayNames = new();
    /// <summary>
    /// With duplicate display names, the list shows each entry, but this map keeps the last key, so
    /// either entry loads that key.
    /// </summary>
    private Dictionary<string, string> _displayNameToKey = new();
    private string _selectedDisplayName = "";

    /// <summary>
    /// Whether to show the theme select dropdown.
    /// </summary>
    private bool _hasDropdown => Themes != null && Themes.Count > 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_hasDropdown)
        {
            builder.OpenComponent<EvnobexDropdown>(0);
            builder.AddComponentParameter(1, "Items", _themeDisplayNames);
            builder.AddComponentParameter(2, "Value", _selectedDisplayName);
            builder.AddComponentParameter(3, "OnSelectionChanged",
                EventCallback.Factory.Create<string>(this, OnDropdownSelectionChanged));
            builder.AddComponentParameter(4, "Placeholder", Placeholder);
            builder.AddComponentParameter(5, "Filterable", Filterable);
            builder.AddComponentParameter(6, "Disabled", Disabled || _isLoading);
            builder.AddComponentParameter(7, "CssClass", CssClass);
            builder.AddComponentParameter(8, "Enabled", Enabled);
            builder.CloseComponent();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        if (_hasDropdown)
        {
            BuildDropdownLists();
        }

        // Loads wait until the first render, because JS interop is unavailable before it. The
        // first load happens in OnAfterRenderAsync, which also sets the _prev fields so this
        // method does not load the same source again.
        if (!AutoLoad || !_firstRenderDone) return;

        // Only handle viewer mode here (dropdown mode handled in OnAfterRenderAsync)
        if (!_hasDropdown)
        {
            // Only the first changed source loads, in the order Url, Data, Base64Data. Data is
            // compared by reference, so a new array with the same bytes reloads, but an array
            // changed in place does not.
            if (Url != _prevUrl && !string.IsNullOrEmpty(Url))
            {
                _prevUrl = Url;
                await LoadThemeFromUrlAsync(Url);
            }
            else if (Data != _prevData && Data is not null)
            {
                _prevData = Data;
                await LoadThemeFromBytesAsync(Data);
            }
            else if (Base64Data != _prevBase64Data && !string.IsNullOrEmpty(Base64Data))
            {
                // Recorded before decoding, so the same string is not decoded again on later
                // parameter sets.
                _prevBase64Data = Base64Data;
                var data = Convert.FromBase64String(Base64Data);
                await LoadThemeFromBytesAsync(data);
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _firstRenderDone = true;

            if (AutoLoad && !_hasDropdown)
            {
                // Initial load for non-dropdown mode
                if (!string.IsNullOrEmpty(Url))
                {
                    _prevUrl = Url;
                    await LoadThemeFromUrlAsync(Url!);
                    // OnAfterRenderAsync does not re-render on its own, and the dropdown's
                    // disabled state and any parent markup need a refresh.
                    StateHasChanged();
                }
                else if (Data is not null)
                {
                    _prevData = Data;
                    await LoadThemeFromBytesAsync(Data);
                    StateHasChanged();
                }
                else if (!string.IsNullOrEmpty(Base64Data))
                {
                    _prevBase64Data = Base64Data;
                    var data = Convert.FromBase64String(Base64Data);
                    await LoadThemeFromBytesAsync(data);
                    StateHasChanged();
                }
            }
            else if (AutoLoad && _hasDropdown && !string.IsNullOrEmpty(SelectedTheme))
            {
                // In dropdown mode SelectedTheme is loaded as a URL only here. Later changes to it
                // from the parent only update the shown name, and only a dropdown pick loads a
                // theme.
                await LoadThemeFromUrlAsync(SelectedTheme);
                StateHasChanged();
            }
        }
    }

    private void BuildDropdownLists()
    {
        // Rebuilt on every parameter set, so the lists are cleared first to avoid duplicate
        // entries.
        _themeDisplayNames.Clear();
        _displayNameToKey.Clear();

        foreach (var (key, displayName) in Themes!)
        {
            var name = !string.IsNullOrWhiteSpace(displayName) ? displayName : ExtractFilename(key);
            _themeDisplayNames.Add(name);
            _displayNameToKey[name] = key;
        }

        // Find the display name for the current selection
        if (!string.IsNullOrEmpty(SelectedTheme) && Themes.TryGetValue(SelectedTheme, out var dn))
        {
            // When SelectedTheme is not a key of Themes, the previous display name is kept rather
            // than cleared.
            _selectedDisplayName = !string.IsNullOrWhiteSpace(dn) ? dn : ExtractFilename(SelectedTheme);
        }
    }

    private async Task OnDropdownSelectionChanged(string displayName)
    {
        if (!_displayNameToKey.TryGetValue(displayName, out var themeKey))
            return;

        _selectedDisplayName = displayName;
        SelectedTheme = themeKey;

        // The parent is notified before loading, so it sees the new selection even when the load
        // fails.
        await SelectedThemeChanged.InvokeAsync(themeKey);
        await LoadThemeFromUrlAsync(themeKey);
    }

    // --- Theme loading ---

    private async Task LoadThemeFromUrlAsync(string url)
    {
        // Only URL loads set this flag. It disables the dropdown while the fetch runs. Byte loads
        // never set it.
        _isLoading = true;
        try
        {
            var response = await Http.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                await OnError.InvokeAsync($"Failed to fetch theme from {url}: {response.StatusCode}");
                return;
            }

            var data = await response.Content.ReadAsByteArrayAsync();
            await LoadThemeFromBytesAsync(data, url);
        }
        catch (Exception ex)
        {
            await OnError.InvokeAsync($"Error loading theme: {ex.Message}");
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task LoadThemeFromBytesAsync(byte[] data, string? sourceHint = null)
    {
        try
        {
            var config = ParseThemeData(data, sourceHint);
            // A null parse result applies nothing and raises no callback, not even OnError.
            if (config is not null)
            {
                await ApplyThemeAsync(config);
                await OnThemeLoaded.InvokeAsync(config);
                // This is the URL for URL loads, the filename hint for manual byte loads, and an
                // empty string for Data and Base64Data parameters.
                await OnThemeChanged.InvokeAsync(sourceHint ?? "");
            }
        }
        catch (Exception ex)
        {
            await OnError.InvokeAsync($"Error parsing theme: {ex.Message}");
        }
    }

    private EvnobexThemeConfig? ParseThemeData(byte[] data, string? sourceHint)
    {
        return EvnobexThemeParser.Parse(data, sourceHint, Format);
    }

    private async Task ApplyThemeAsync(EvnobexThemeConfig config)
    {
        // Apply component base style override when the theme does not specify one
        var style = ComponentBaseStyle;
        // The parameter wins only when the theme left its style at Default and the parameter is
        // not Default. The theme's own metrics and typography are then replaced by the preset
        // values. The config is changed in place, so OnThemeLoaded receives the changed object.
        if (style.HasValue && config.ComponentBaseStyle == EvnobexComponentBaseStyle.Default &&
            style.Value != EvnobexComponentBaseStyle.Default)
        {
            config.ComponentBaseStyle = style.Value;
            config.Metrics = EvnobexComponentBaseStylePresets.GetMetrics(style.Value);
            config.Typography = EvnobexComponentBaseStylePresets.GetTypography(style.Value);
        }

        // Set before the JS calls, so CurrentConfig shows this theme even if injection then fails.
        _currentConfig = config;

        // Generate CSS with :root selector for global application
        var css = EvnobexThemeCssGenerator.GenerateCss(config, ":root", false);

        var js = await GetJsModule();
        await js.InvokeVoidAsync("injectThemeCss", _instanceId, css);

        // Handle Google Fonts loading
        await ApplyFontAsync(config, js);
    }

    private async Task ApplyFontAsync(EvnobexThemeConfig config, IJSObjectReference js)
    {
        var fontFamily = config.Typography.FontFamily;

        // An explicit GoogleFontsUrl is always used, whatever the theme's font family.
        if (!string.IsNullOrEmpty(GoogleFontsUrl))
        {
            await js.InvokeVoidAsync("injectFontLink", _instanceId, GoogleFontsUrl);
        }
        else if (!string.IsNullOrEmpty(fontFamily) &&
                 !fontFamily.Equals("inherit", StringComparison.OrdinalIgnoreCase) &&
                 !IsSystemFont(fontFamily))
        {
            // Automatically build Google Fonts URL from font-family
            var firstFont = fontFamily.Split(',')[0].Trim().Trim('"').Trim('\'');
            // A stack of "\"Roboto Slab\", Roboto" gives family=Roboto%20Slab with weights 300 to
            // 700. Only the first family is requested.
            var fontUrl = $"https://fonts.googleapis.com/css2?family={Uri.EscapeDataString(firstFont)}:wght@300;400;500;600;700&display=swap";
            await js.InvokeVoidAsync("injectFontLink", _instanceId, fontUrl);
        }
        else
        {
            // Removes any link left by a previous theme when this one needs no web font.
            await js.InvokeVoidAsync("removeFontLink", _instanceId);
        }
    }

    /// <summary>
    /// This is a case-insensitive substring test on the whole stack. "serif" also matches
    /// "sans-serif", a name such as "Courier Prime" counts as a system font, and any listed family
    /// anywhere in the stack skips the automatic font link.
    /// </summary>
    private static bool IsSystemFont(string fontFamily)
    {
        var lower = fontFamily.ToLowerInvariant();
        return lower.Contains("system-ui") ||
               lower.Contains("sans-serif") ||
               lower.Contains("serif") ||
               lower.Contains("monospace") ||
               lower.Contains("cursive") ||
               lower.Contains("fantasy") ||
               lower.Contains("segoe ui") ||
               lower.Contains("arial") ||
               lower.Contains("helvetica") ||
               lower.Contains("times new roman") ||
               lower.Contains("courier") ||
               lower.Contains("verdana") ||
               lower.Contains("georgia") ||
               lower.Contains("tahoma");
    }

    /// <summary>
    /// For an absolute URI the query is ignored, because LocalPath excludes it. A relative path
    /// such as "themes/ocean.json" falls through and gives "ocean".
    /// </summary>
    private static string ExtractFilename(string pathOrUrl)
    {
        try
        {
            if (Uri.TryCreate(pathOrUrl, UriKind.Absolute, out var uri))
            {
                var name = Path.GetFileNameWithoutExtension(uri.LocalPath);
                if (!string.IsNullOrEmpty(name)) return name;
            }
        }
        catch { }

        return Path.GetFileNameWithoutExtension(pathOrUrl);
    }

    private async Task<IJSObjectReference> GetJsModule()
    {
        // Imported once, on first use, and reused by every later call and by DisposeAsync.
        _jsModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/QualaRix/js/evnobexThemeLoader.js");
        return _jsModule;
    }

    /// <summary>
    /// Manually load a theme from URL.
    /// </summary>
    public async Task LoadFromUrlAsync(string url)
    {
        // Called from outside the component's own events, so a re-render is requested explicitly.
        await LoadThemeFromUrlAsync(url);
        StateHasChanged();
    }

    /// <summary>
    /// Manually load a theme from bytes.
    /// </summary>
    public async Task LoadFromBytesAsync(byte[] data, string? filenameHint = null)
    {
        await LoadThemeFromBytesAsync(data, filenameHint);
        StateHasChanged();
    }

    /// <summary>
    /// Manually load a theme from base64.
    /// </summary>
    public async Task LoadFromBase64Async(string base64, string? filenameHint = null)
    {
        var data = Convert.FromBase64String(base64);
        await LoadThemeFromBytesAsync(data, filenameHint);
        StateHasChanged();
    }

    /// <summary>
    /// Apply a theme config directly (useful when the consumer parses the file themselves).
    /// </summary>
    public async Task ApplyConfigAsync(EvnobexThemeConfig config)
    {
        await ApplyThemeAsync(config);
        // OnThemeChanged is not raised here, because there is no source to report.
        await OnThemeLoaded.InvokeAsync(config);
        StateHasChanged();
    }

    /// <summary>
    /// Clear the currently loaded theme and remove injected CSS.
    /// </summary>
    public async Task ClearThemeAsync()
    {
        var js = await GetJsModule();
        await js.InvokeVoidAsync("removeThemeCss", _instanceId);
        await js.InvokeVoidAsync("removeFontLink", _instanceId);
        // The _prev fields and the selection are kept, so parameters that have not changed will
        // not reload the cleared theme.
        _currentConfig = null;
    }

    /// <summary>
    /// The currently loaded theme config, or null if none loaded.
    /// </summary>
    public EvnobexThemeConfig? CurrentConfig => _currentConfig;

    /// <summary>Whether a theme is currently being loaded.</summary>
    public bool IsLoading => _isLoading;

    /// <summary>
    /// Nothing was injected if the module was never imported. Errors are swallowed because JS calls
    /// can fail once the circuit or page is gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_jsModule is not null)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("removeThemeCss", _instanceId);
                await _jsModule.InvokeVoidAsync("removeFontLink", _instanceId);
                await _jsModule.DisposeAsync();
            }
            catch { }
        }
    }
}
