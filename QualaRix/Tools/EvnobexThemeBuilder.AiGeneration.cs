/*
 * Handles theme import and AI-assisted theme generation for the theme builder. Browser-invoked
 * handlers parse file text into `_config`, sync `_framework` and `_density`, and finish through
 * `ApplyImportedConfig`. The AI path first resolves a text client in `OpenAiDialog`, trying keys
 * from the app state, then session-stored keys, then a DI-registered client. `RunAiGeneration`
 * then prompts it, cuts a JSON object out of the reply and copies string fields into the config
 * sections by reflection. URL and byte loaders share `EvnobexThemeParser` and report failures
 * through `OnImportFailed`, and `DisposeAsync` releases the JS module, the timer and the .NET
 * reference.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Theming;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexThemeBuilder : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Used as a service locator, so any number of `IAiClientFactory` registrations and an
        /// optional `ITextAiClient` can be looked up each time the AI dialog opens.
        /// </summary>
        [Inject]
        private IServiceProvider Services { get; set; } = default!;

        /// <summary>
        /// Used directly for the sessionStorage key read; module calls go through `_jsModule` /
        /// `GetJsModule` instead.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Called from browser script with a picked file's name and text; the extension chooses the
        /// parser. A name ending in neither .json nor .css replaces nothing but still reaches
        /// `ApplyImportedConfig`.
        /// </summary>
        [JSInvokable]
        public void OnFileImported(string filename, string content)
        {
            try
            {
                if (filename.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    var parsed = JsonSerializer.Deserialize<EvnobexThemeConfig>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (parsed != null)
                    {
                        _config = parsed;
                        // Keeps the separate `_framework` and `_density` fields in step with the
                        // newly loaded config.
                        _framework = _config.Framework;
                        _density = _config.ComponentBaseStyle;
                    }
                    else if (OnImportFailed.HasDelegate)
                    {
                        // Fire-and-forget report; the source is "file:" plus the name, and
                        // returning here skips the refresh.
                        _ = OnImportFailed.InvokeAsync(("file:" + filename, "JSON payload was empty or null."));
                        return;
                    }
                }
                else if (filename.EndsWith(".css", StringComparison.OrdinalIgnoreCase))
                {
                    _config = EvnobexThemeCssGenerator.ParseCssToConfig(content);
                    _framework = _config.Framework;
                    _density = _config.ComponentBaseStyle;
                }
            }
            catch (Exception ex)
            {
                // Parsing throws before `_config` is assigned, so on failure the previous config
                // stays in place and no refresh runs.
                if (OnImportFailed.HasDelegate)
                    _ = OnImportFailed.InvokeAsync(("file:" + filename, ex.Message));
                return;
            }

            // Reached only on success, or for the unhandled cases noted above.
            ApplyImportedConfig();
        }

        /// <summary>
        /// Bootstrap SCSS import; the framework is forced to Bootstrap on both the field and the
        /// config, whatever the parser set.
        /// </summary>
        [JSInvokable]
        public void OnBootstrapFileImported(string filename, string content)
        {
            try
            {
                _config = EvnobexThemeCssGenerator.ParseBootstrapScss(content);
                _framework = EvnobexCssFramework.Bootstrap;
                _config.Framework = EvnobexCssFramework.Bootstrap;
                _density = _config.ComponentBaseStyle;
            }
            catch (Exception ex)
            {
                if (OnImportFailed.HasDelegate)
                    _ = OnImportFailed.InvokeAsync(("file:" + filename, ex.Message));
                return;
            }

            ApplyImportedConfig();
        }

        /// <summary>
        /// Same flow as the Bootstrap import, forcing Tailwind instead.
        /// </summary>
        [JSInvokable]
        public void OnTailwindFileImported(string filename, string content)
        {
            try
            {
                _config = EvnobexThemeCssGenerator.ParseTailwindConfig(content);
                _framework = EvnobexCssFramework.Tailwind;
                _config.Framework = EvnobexCssFramework.Tailwind;
                _density = _config.ComponentBaseStyle;
            }
            catch (Exception ex)
            {
                if (OnImportFailed.HasDelegate)
                    _ = OnImportFailed.InvokeAsync(("file:" + filename, ex.Message));
                return;
            }

            ApplyImportedConfig();
        }

        /// <summary>
        /// Shared tail of the JS-invoked imports. `StateHasChanged` is needed because calls
        /// arriving through JS interop are not Blazor UI events and do not trigger a render on
        /// their own.
        /// </summary>
        private void ApplyImportedConfig()
        {
            RestorePreviewState();
            _cssUserEditing = false;
            OnConfigChanged();
            StateHasChanged();
        }

        /// <summary>
        /// The confirm flag is cleared before awaiting the reset, so the prompt is hidden when the
        /// reset re-renders.
        /// </summary>
        private async Task ConfirmReset()
        {
            _showResetConfirm = false;
            await ResetTheme();
        }

        /// <summary>
        /// Rebuilds a default config and regenerates the :root CSS synchronously before the awaits.
        /// It then clears the stored config under `LocalStorageKey` and re-injects the override
        /// CSS. A JS failure in these awaits propagates to the caller after the in-memory reset has
        /// already happened.
        /// </summary>
        private async Task ResetTheme()
        {
            _config = new EvnobexThemeConfig();
            _framework = _config.Framework;
            _density = _config.ComponentBaseStyle;
            RestorePreviewState();
            _selectedComponent = null;
            _cssUserEditing = false;
            _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config, ":root", includeRootSelector: true);
            _cssHighlightDirty = true;
            var browserResetModule = await GetJsModule();
            await browserResetModule.InvokeVoidAsync("clearThemeConfig", LocalStorageKey);
            await InjectComponentOverrideCss();
            StateHasChanged();
        }

        /// <summary>
        /// Clears earlier messages and re-resolves the client on every open, so keys added since
        /// the last open are picked up; `_aiProviderResolved` records whether any client was found.
        /// </summary>
        private async Task OpenAiDialog()
        {
            _aiError = null;
            _aiStatus = null;
            _aiTextClient = await ResolveTextAiClientAsync();
            _aiProviderResolved = _aiTextClient is not null;
            _showAiDialog = true;
        }

        private void CloseAiDialog()
        {
            // Closing is ignored while a generation is running, so the busy state stays visible.
            if (_aiBusy) return;
            _showAiDialog = false;
        }

        /// <summary>
        /// Iterates over all registered <see cref="IAiClientFactory"/> implementations that
        /// support text. For each, checks (a) the centralized
        /// <c>EvnobexAppState.AiVendorKeys</c> scoped service first, then (b) the
        /// browser sessionStorage BYOK key for that provider.
        /// </summary>
        private async Task<ITextAiClient?> ResolveTextAiClientAsync()
        {
            // Only text-capable factories are tried; `GetServices` yields them in registration
            // order, which decides which provider wins when several have keys.
            var factories = Services.GetServices<IAiClientFactory>()
                .Where(f => f.SupportsText).ToList();

            // Centralized scoped pool wins.
            foreach (var factory in factories)
            {
                // The null-conditional chain turns a missing app state or key pool into a null
                // key, which is skipped.
                var key = EvnobexAppState?.AiVendorKeys?.GetKey(factory.ProviderName);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    var c = factory.CreateTextClient(key);
                    // A factory that returns no client for a key lets the search continue with the
                    // next factory.
                    if (c is not null) return c;
                }
            }

            // Fallback: sessionStorage BYOK key per provider.
            foreach (var factory in factories)
            {
                // Each lookup is a separate awaited JS round trip, made only if no app-state key
                // produced a client.
                var key = await ReadAiVendorKeyFromSessionAsync(factory.ProviderName);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    var c = factory.CreateTextClient(key);
                    if (c is not null) return c;
                }
            }

            // Last resort: a DI-registered ITextAiClient.
            return Services.GetService<ITextAiClient>();
        }

        /// <summary>
        /// Reads sessionStorage under "evnobex.ai.byok." plus the lowercased vendor; for vendor
        /// "Foo" the key is "evnobex.ai.byok.foo". Any interop exception is treated as no key.
        /// </summary>
        private async Task<string?> ReadAiVendorKeyFromSessionAsync(string vendor)
        {
            try
            {
                return await JSRuntime.InvokeAsync<string?>(
                    "sessionStorage.getItem", "evnobex.ai.byok." + vendor.ToLowerInvariant());
            }
            catch
            {
                return null;
            }
        }

        private async Task RunAiGeneration()
        {
            // No-op when busy, when no client is resolved or when the prompt is blank.
            if (_aiBusy || _aiTextClient is null || string.IsNullOrWhiteSpace(_aiPrompt)) return;

            _aiBusy = true;
            _aiError = null;
            _aiStatus = L("ThemeBuilder_AiStatusWorking", "Calling AI…");
            // Renders the busy status before the await, so the UI shows "working" while the call
            // is in flight.
            StateHasChanged();

            try
            {
                var systemPrompt = BuildAiSystemPrompt(_aiScope);
                // The trimmed user text is appended after the schema instructions in a single
                // payload.
                var fullPayload = systemPrompt + "\n\nUser description: " + _aiPrompt.Trim();

                var result = await _aiTextClient.GenerateAsync(fullPayload);
                if (!result.IsSuccess || string.IsNullOrWhiteSpace(result.Value))
                {
                    // Prefers the provider's own message and falls back to a localized generic
                    // error.
                    _aiError = result.Message ?? L("ThemeBuilder_AiErrorGeneric", "AI did not return a response.");
                    return;
                }

                var jsonElement = ExtractJsonObject(result.Value);
                if (!jsonElement.HasValue)
                {
                    _aiError = L("ThemeBuilder_AiErrorNoJson", "AI response did not contain valid JSON.");
                    return;
                }

                int applied = ApplyAiThemeJson(jsonElement.Value, _aiScope);
                // Valid JSON that matches no known field counts as a failure, so the dialog stays
                // open.
                if (applied == 0)
                {
                    _aiError = L("ThemeBuilder_AiErrorEmpty", "AI response did not contain any recognized theme fields.");
                    return;
                }

                // Only here does the config change propagate and the dialog close; every error
                // path leaves it open showing `_aiError`.
                _aiStatus = string.Format(L("ThemeBuilder_AiStatusApplied", "Applied {0} field(s) from AI."), applied);
                OnConfigChanged();
                _showAiDialog = false;
            }
            catch (Exception ex)
            {
                _aiError = ex.Message;
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions above, so the
                // dialog never stays locked.
                _aiBusy = false;
                StateHasChanged();
            }
        }

        private static string BuildAiSystemPrompt(string scope)
        {
            // Any scope string other than the three names asks for all sections;
            // `ApplyAiThemeJson` applies all three only for the exact value "Everything".
            var scopeRule = scope switch
            {
                "Colors" => "Return ONLY the \"Colors\" section.",
                "Typography" => "Return ONLY the \"Typography\" section.",
                "Metrics" => "Return ONLY the \"Metrics\" section.",
                _ => "Return ALL three sections: \"Colors\", \"Typography\", and \"Metrics\"."
            };

            // In this verbatim interpolated string, doubled braces and quotes emit literal { } and
            // "; the field names must match the config property names written by
            // `ApplySectionFromJson`.
            return
$@"You are a UI theme designer for the QualaRix component library.
Generate a partial theme configuration matching the user's description.

Respond with ONLY a JSON object (no markdown fencing, no commentary, no prose).
The JSON must match this schema (omit sections not requested):

{{
  ""Colors"": {{
    ""Primary"": ""#hex"", ""PrimaryHover"": ""#hex"", ""Secondary"": ""#hex"",
    ""Success"": ""#hex"", ""Danger"": ""#hex"", ""Warning"": ""#hex"", ""Info"": ""#hex"",
    ""TextColor"": ""#hex"", ""TextMuted"": ""#hex"", ""Background"": ""#hex"",
    ""BodyBg"": ""#hex"", ""BodyColor"": ""#hex"", ""BgLight"": ""#hex"",
    ""Border"": ""#hex"", ""BorderFocus"": ""#hex"", ""FocusShadow"": ""rgba(...)"",
    ""HoverBg"": ""#hex"", ""SelectedBg"": ""#hex"", ""ActiveBg"": ""#hex"",
    ""DisabledBg"": ""#hex"", ""DisabledText"": ""#hex"", ""TrackBg"": ""#hex"",
    ""DangerBg"": ""#hex""
  }},
  ""Typography"": {{
    ""FontFamily"": ""string"", ""FontSizeSm"": ""0.8rem"", ""FontSizeMd"": ""0.9rem"",
    ""FontSizeLg"": ""1.05rem"", ""FontWeightNormal"": ""400"", ""FontWeightBold"": ""600""
  }},
  ""Metrics"": {{
    ""BorderRadius"": ""0.25rem"", ""BorderRadiusPill"": ""9999px"",
    ""TransitionSpeed"": ""0.15s"", ""FocusRingWidth"": ""0.2rem"",
    ""PaddingY"": ""0.5rem"", ""PaddingX"": ""0.75rem"",
    ""ShadowPopup"": ""0 4px 16px rgba(0,0,0,0.12), 0 2px 4px rgba(0,0,0,0.08)""
  }}
}}

Rules:
- All color values must be valid CSS colors (hex or rgba()).
- All size values must include CSS units (rem, em, px, s, ms).
- Font weight values must be numeric strings between ""100"" and ""900"".
- Only include fields you intend to set; unset fields keep their previous value.

Scope rule for this request: {scopeRule}";
        }

        /// <summary>
        /// Takes the span from the first '{' to the last '}' to tolerate prose or code fences
        /// around the JSON. "```json\n{\"Colors\":{}}\n```" yields {"Colors":{}}.
        /// </summary>
        private static JsonElement? ExtractJsonObject(string text)
        {
            var start = text.IndexOf('{');
            var end = text.LastIndexOf('}');
            // No brace, or a last '}' before the first '{', means no candidate object.
            if (start < 0 || end <= start) return null;
            var jsonText = text.Substring(start, end - start + 1);
            try
            {
                using var doc = JsonDocument.Parse(jsonText);
                // Clone is required because the `JsonDocument` is disposed when the using scope
                // ends.
                return doc.RootElement.Clone();
            }
            catch
            {
                return null;
            }
        }

        private int ApplyAiThemeJson(JsonElement? rootOrNull, string scope)
        {
            if (!rootOrNull.HasValue) return 0;
            var root = rootOrNull.Value;

            // Scope is matched exactly and case-sensitively; "colors" enables no section.
            bool applyColors = scope is "Colors" or "Everything";
            bool applyTypo   = scope is "Typography" or "Everything";
            bool applyMetrics = scope is "Metrics" or "Everything";

            int applied = 0;

            // A section that is missing or not a JSON object is skipped silently and adds 0.
            if (applyColors && root.TryGetProperty("Colors", out var colors) && colors.ValueKind == JsonValueKind.Object)
                applied += ApplySectionFromJson(_config.Colors, colors);

            if (applyTypo && root.TryGetProperty("Typography", out var typo) && typo.ValueKind == JsonValueKind.Object)
                applied += ApplySectionFromJson(_config.Typography, typo);

            if (applyMetrics && root.TryGetProperty("Metrics", out var metrics) && metrics.ValueKind == JsonValueKind.Object)
                applied += ApplySectionFromJson(_config.Metrics, metrics);

            return applied;
        }

        /// <summary>
        /// Sets public properties whose names match the JSON keys exactly, as `GetProperty` is
        /// case-sensitive. Only writable string properties receive non-blank string values, and
        /// values are not validated. For {"Primary":"#112233","Bogus":"x","FontWeightBold":600} the
        /// number is skipped, as is any key with no property, giving 1 if Primary exists.
        /// </summary>
        private static int ApplySectionFromJson(object target, JsonElement section)
        {
            var targetType = target.GetType();
            int count = 0;
            foreach (var prop in section.EnumerateObject())
            {
                if (prop.Value.ValueKind != JsonValueKind.String) continue;
                var pi = targetType.GetProperty(prop.Name);
                if (pi is null || !pi.CanWrite || pi.PropertyType != typeof(string)) continue;
                var val = prop.Value.GetString();
                if (string.IsNullOrWhiteSpace(val)) continue;
                pi.SetValue(target, val);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Fetches `ThemeUrl` and labels failures "url:" plus the URL. A 404 reports "HTTP 404 Not
        /// Found", and the URL is passed to the parser with the bytes. Unlike the file handlers, it
        /// neither clears `_cssUserEditing` nor calls `StateHasChanged`.
        /// </summary>
        private async Task LoadFromThemeUrlAsync()
        {
            if (string.IsNullOrEmpty(ThemeUrl)) return;
            var source = "url:" + ThemeUrl;
            try
            {
                var resp = await Http.GetAsync(ThemeUrl);
                if (!resp.IsSuccessStatusCode)
                {
                    if (OnImportFailed.HasDelegate)
                        await OnImportFailed.InvokeAsync((source, $"HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}"));
                    return;
                }
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var parsed = EvnobexThemeParser.Parse(bytes, ThemeUrl);
                if (parsed is null)
                {
                    if (OnImportFailed.HasDelegate)
                        await OnImportFailed.InvokeAsync((source, "Theme URL contents could not be parsed."));
                    return;
                }
                _config = parsed;
                _framework = _config.Framework;
                _density = _config.ComponentBaseStyle;
                RestorePreviewState();
                OnConfigChanged();
            }
            catch (Exception ex)
            {
                if (OnImportFailed.HasDelegate)
                    await OnImportFailed.InvokeAsync((source, ex.Message));
            }
        }

        /// <summary>
        /// Same flow for bytes already in hand, with no URL and an optional format hint for the
        /// parser.
        /// </summary>
        private async Task LoadFromBytesAsync(byte[] bytes, EvnobexThemeFormat? formatHint, string source)
        {
            try
            {
                var parsed = EvnobexThemeParser.Parse(bytes, null, formatHint);
                if (parsed is null)
                {
                    if (OnImportFailed.HasDelegate)
                        await OnImportFailed.InvokeAsync((source, "Theme bytes could not be parsed."));
                    return;
                }
                _config = parsed;
                _framework = _config.Framework;
                _density = _config.ComponentBaseStyle;
                RestorePreviewState();
                OnConfigChanged();
            }
            catch (Exception ex)
            {
                if (OnImportFailed.HasDelegate)
                    await OnImportFailed.InvokeAsync((source, ex.Message));
            }
        }

        /// <summary>
        /// Each invalid file-name character becomes '_', then spaces become '-' and the result is
        /// lowercased. "My/Theme Dark" becomes "my_theme-dark"; the invalid set is
        /// platform-dependent.
        /// </summary>
        private static string SanitizeFilename(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray())
                .Replace(' ', '-').ToLowerInvariant();
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribes the culture handler so the app state holds no reference to this
            // component after disposal.
            if (EvnobexAppState is not null)
            {
                EvnobexAppState.CultureChanged -= OnCultureChanged;
            }
            // Stops the debounce timer before disposing it, so no pending save fires during
            // teardown.
            _saveDebounce?.Stop();
            _saveDebounce?.Dispose();
            if (_jsModule != null)
            {
                try
                {
                    // Tells the module to drop its state for `_componentId` before the module
                    // itself is disposed. Interop errors, such as a disconnected circuit, are
                    // swallowed so disposal can finish.
                    await _jsModule.InvokeVoidAsync("dispose", _componentId);
                    await _jsModule.DisposeAsync();
                }
                catch { }
            }
            // Released last, after the JS side has been told to dispose.
            _dotNetRef?.Dispose();
        }
    }
}
