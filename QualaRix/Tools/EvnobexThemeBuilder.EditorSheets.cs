/*
 * Renders the theme builder's editor panels and runs its startup lifecycle. A category key picks
 * the active section, its label, its icon and its editor fragment. Each editor writes into _config
 * and then calls OnConfigChanged, and _collapsedSections records which collapsible groups are
 * closed. OnInitialized chooses the starting config, applies DefaultTheme and generates the CSS.
 * On the first render, OnAfterRenderAsync imports the JS module, loads a theme from ThemeBytes,
 * ThemeUrl or localStorage, injects the override CSS and can enter full screen; when advanced mode
 * is on and _cssHighlightDirty is set, it refreshes the CSS highlighting.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Evnobex.Components.Tools
{
    using System.IO;
    using System.IO.Compression;
    using System.Net.Http.Json;
    using System.Xml.Linq;
    using Evnobex.Components.Theming;
    public partial class EvnobexThemeBuilder : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        // Localize the component label: prefer the CultureState, fall back to
        // EvnobexAppState, fall back to the inline English string.
        private string L(string key, string fallback)
            => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

        // Re-render labels when the user picks a different language mid-session.
        private void OnCultureChanged() => InvokeAsync(StateHasChanged);
        [Inject] private HttpClient Http { get; set; }
        /// <summary>
        /// Read only on the first render: when true, ToggleFullScreen runs after the startup load
        /// and the override CSS injection have finished.
        /// </summary>
        [Parameter] public bool FullScreen { get; set; }
        [Parameter] public EventCallback<bool> FullScreenChanged { get; set; }
        /// <summary>
        /// Second source in L, and the only source of CultureChanged notifications; OnInitialized
        /// subscribes to that event only when this value is present.
        /// </summary>
        [CascadingParameter] public EvnobexRootComponentBase EvnobexAppState { get; set; }
        /// <summary>
        /// First source in L; the component-overrides title in RenderComponentEditors skips it.
        /// </summary>
        [CascadingParameter] public EvnobexCultureState CultureState { get; set; }
        /// <summary>
        /// When non-null, this replaces _config in OnInitialized and turns off the DefaultTheme
        /// application and every startup load path (bytes, URL, localStorage).
        /// </summary>
        [Parameter] public EvnobexThemeConfig InitialTheme { get; set; }
        [Parameter] public EventCallback<string> OnThemeExported { get; set; }
        [Parameter] public string CssClass { get; set; }

        /// <summary>URL of a .bpttheme (JSON) or .bptthemes (ZIP) file to load on startup instead of localStorage.</summary>
        [Parameter] public string ThemeUrl { get; set; }

        /// <summary>
        /// Raw bytes to seed the builder with on startup (same as <see cref="ThemeUrl"/>, but no HTTP fetch).
        /// If <see cref="ThemeBytesFormat"/> is null, the format is sniffed: leading ZIP magic
        /// (<c>PK\x03\x04</c>) means .bptthemes, anything else means .bpttheme JSON.
        /// </summary>
        [Parameter] public byte[] ThemeBytes { get; set; }

        /// <summary>Explicit format hint for <see cref="ThemeBytes"/>; null lets the parser sniff the bytes.</summary>
        [Parameter] public EvnobexThemeFormat? ThemeBytesFormat { get; set; }

        /// <summary>
        /// Rich export event with format, bytes, file extension, and suggested file name.
        /// Existing markup using <see cref="OnThemeExported"/> as a raw string still works;
        /// this is the additive path that exposes everything downstream tooling needs to
        /// save / round-trip a theme.
        /// </summary>
        [Parameter] public EventCallback<EvnobexThemeExport> OnThemeExportedRich { get; set; }

        /// <summary>
        /// Skip the internal browser-side download trigger in <c>ExportAsJson</c> / <c>ExportAsArchive</c>.
        /// Useful when a caller wants to receive the export payload via <see cref="OnThemeExportedRich"/>
        /// without forcing a save dialog. Default false.
        /// </summary>
        [Parameter] public bool SuppressExportDownload { get; set; }

        /// <summary>
        /// Fires when file import (via the Import button or the <see cref="ThemeUrl"/> / <see cref="ThemeBytes"/>
        /// startup path) fails. Receives a (message, detail) tuple.
        /// </summary>
        [Parameter] public EventCallback<(string Message, string Detail)> OnImportFailed { get; set; }
        #region Responsive Modifier

        /// <summary>
        /// Sets this component's modifier prefix to "evnobex-tb", the same prefix used by every CSS
        /// class rendered in this file.
        /// </summary>
        protected override string ResponsiveModifierPrefix => "evnobex-tb";

        #endregion

        #region Editor Sheets

        /// <summary>
        /// _activeCategory keeps the exact key, while _activeSection folds the metrics keys into
        /// one section; for example, "metrics-effects" gives _activeCategory "metrics-effects" and
        /// _activeSection "metrics". Any key that is not listed, including "colors" itself, selects
        /// "colors".
        /// </summary>
        private void OpenEditorSheet(string category)
        {
            _activeCategory = category;
            _activeSection = category switch
            {
                "typography" => "typography",
                "metrics" or "metrics-spacing" or "metrics-effects" or "metrics-radius" => "metrics",
                "component" => "component",
                _ => "colors"
            };
        }

        /// <summary>
        /// For "component", the label reads "&lt;selected name&gt; overrides" when a component is
        /// selected, or a generic label when none is. Any key that is not listed is returned
        /// unchanged as its own label.
        /// </summary>
        private string GetCategoryLabel(string category) => category switch
        {
            "colors" => L("ThemeBuilder_Colors", "Colors"),
            "typography" => L("ThemeBuilder_Typography", "Typography"),
            "metrics" => L("ThemeBuilder_Metrics", "Metrics"),
            "metrics-spacing" => L("ThemeBuilder_Spacing", "Spacing"),
            "metrics-effects" => L("ThemeBuilder_Effects", "Effects"),
            "metrics-radius" => L("ThemeBuilder_BorderRadius", "Border / Radius"),
            "component" => _selectedComponent != null ? _selectedComponent + " " + L("ThemeBuilder_OverridesSuffix", "overrides") : L("ThemeBuilder_Components", "Component styles"),
            _ => category
        };

        /// <summary>
        /// "metrics", "component" and any other key not listed share the default icon. Each
        /// fragment emits one markup frame at sequence 0.
        /// </summary>
        private RenderFragment GetCategoryIcon(string category) => category switch
        {
            "colors" => __builder =>
            {
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><path d=\"M12 2a10 10 0 000 20 2 2 0 002-2v-.5a2 2 0 00-2-2h-1a2 2 0 01-2-2v-1a2 2 0 012-2h6\"></path></svg>");
            },
            "typography" => __builder =>
            {
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"4 7 4 4 20 4 20 7\"></polyline><line x1=\"9\" y1=\"20\" x2=\"15\" y2=\"20\"></line><line x1=\"12\" y1=\"4\" x2=\"12\" y2=\"20\"></line></svg>");
            },
            "metrics-spacing" => __builder =>
            {
                // Grid — represents padding boxes
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect><line x1=\"3\" y1=\"9\" x2=\"21\" y2=\"9\"></line><line x1=\"3\" y1=\"15\" x2=\"21\" y2=\"15\"></line></svg>");
            },
            "metrics-effects" => __builder =>
            {
                // Sun/sparkle — represents shadow/focus glow
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M12 3v3M12 18v3M3 12h3M18 12h3M5.6 5.6l2.1 2.1M16.3 16.3l2.1 2.1M5.6 18.4l2.1-2.1M16.3 7.7l2.1-2.1\"></path><circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>");
            },
            "metrics-radius" => __builder =>
            {
                // Rounded rect — represents corner radius
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"5\"></rect></svg>");
            },
            _ => __builder =>
            {
                __builder.AddMarkupContent(0, "<svg class=\"evnobex-tb-cat-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M12 20h9\"></path><path d=\"M16.5 3.5a2.121 2.121 0 013 3L7 19l-4 1 1-4L16.5 3.5z\"></path></svg>");
            }
        };

        /// <summary>
        /// A key that is not listed falls back to the color editors, the same default that
        /// OpenEditorSheet uses for _activeSection.
        /// </summary>
        private RenderFragment RenderMobileCategoryEditors(string category) => category switch
        {
            "colors" => RenderColorEditors(),
            "typography" => RenderTypographyEditors(),
            "metrics" => RenderMetricsEditors(),
            "metrics-spacing" => RenderSpacingEditors(),
            "metrics-effects" => RenderEffectsEditors(),
            "metrics-radius" => RenderRadiusEditors(),
            "component" => RenderComponentEditors(),
            _ => RenderColorEditors()
        };

        /// <summary>
        /// The plain "metrics" category shows all three metric editors one after another, each
        /// nested fragment with its own sequence number.
        /// </summary>
        private RenderFragment RenderMetricsEditors() => __builder =>
        {
            __builder.AddContent(0, RenderSpacingEditors());
            __builder.AddContent(1, RenderEffectsEditors());
            __builder.AddContent(2, RenderRadiusEditors());
        };

        /// <summary>
        /// The four keys passed here are the entries ToggleSection stores in _collapsedSections;
        /// the titles are passed as plain English, not through L.
        /// </summary>
        private RenderFragment RenderColorEditors() => __builder =>
        {
            __builder.AddContent(0, RenderCollapsibleSection("theme-colors", "Theme Colors", RenderThemeColors));
            __builder.AddContent(1, RenderCollapsibleSection("text-bg", "Text & Background", RenderTextBackground));
            __builder.AddContent(2, RenderCollapsibleSection("borders-focus", "Borders & Focus", RenderBordersFocus));
            __builder.AddContent(3, RenderCollapsibleSection("state-colors", "State Colors", RenderStateColors));
        };

        /// <summary>
        /// Each setter writes the new value into _config.Typography and then calls OnConfigChanged,
        /// so every edit goes through the same change path.
        /// </summary>
        private RenderFragment RenderTypographyEditors() => __builder =>
        {
            __builder.AddContent(0, RenderSectionTitle(L("ThemeBuilder_Typography", "Typography")));
            __builder.AddContent(1, RenderTextInput("Font Family", _config.Typography.FontFamily, v => { _config.Typography.FontFamily = v; OnConfigChanged(); }));
            // The numeric arguments are the slider's minimum, maximum and step; here 0.5 to 1.5 in
            // steps of 0.025 gives 40 slider steps. The string array lists the units offered.
            __builder.AddContent(2, RenderSliderUnitInput("font-sm", "Font Size SM", _config.Typography.FontSizeSm, 0.5, 1.5, 0.025, new[] { "rem", "em", "px" }, v => { _config.Typography.FontSizeSm = v; OnConfigChanged(); }));
            __builder.AddContent(3, RenderSliderUnitInput("font-md", "Font Size MD", _config.Typography.FontSizeMd, 0.6, 1.75, 0.025, new[] { "rem", "em", "px" }, v => { _config.Typography.FontSizeMd = v; OnConfigChanged(); }));
            __builder.AddContent(4, RenderSliderUnitInput("font-lg", "Font Size LG", _config.Typography.FontSizeLg, 0.7, 2.5, 0.025, new[] { "rem", "em", "px" }, v => { _config.Typography.FontSizeLg = v; OnConfigChanged(); }));
            __builder.AddContent(5, RenderFontWeightDropdown("Font Weight Normal", _config.Typography.FontWeightNormal, v => { _config.Typography.FontWeightNormal = v; OnConfigChanged(); }));
            __builder.AddContent(6, RenderFontWeightDropdown("Font Weight Bold", _config.Typography.FontWeightBold, v => { _config.Typography.FontWeightBold = v; OnConfigChanged(); }));
        };

        /// <summary>
        /// Padding X allows up to 3 while Padding Y stops at 2, both in steps of 0.05.
        /// </summary>
        private RenderFragment RenderSpacingEditors() => __builder =>
        {
            __builder.AddContent(0, RenderSectionTitle(L("ThemeBuilder_Spacing", "Spacing")));
            __builder.AddContent(1, RenderSliderUnitInput("metric-pady", "Padding Y (vertical)", _config.Metrics.PaddingY, 0, 2, 0.05, new[] { "rem", "em", "px" }, v => { _config.Metrics.PaddingY = v; OnConfigChanged(); }));
            __builder.AddContent(2, RenderSliderUnitInput("metric-padx", "Padding X (horizontal)", _config.Metrics.PaddingX, 0, 3, 0.05, new[] { "rem", "em", "px" }, v => { _config.Metrics.PaddingX = v; OnConfigChanged(); }));
            // Transition speed takes time units instead of length units; 0 to 1 in steps of 0.05
            // gives 20 steps.
            __builder.AddContent(3, RenderSliderUnitInput("metric-trans", "Transition Speed", _config.Metrics.TransitionSpeed, 0, 1, 0.05, new[] { "s", "ms" }, v => { _config.Metrics.TransitionSpeed = v; OnConfigChanged(); }));
        };

        /// <summary>
        /// The effects panel combines the focus-ring width with two popup-shadow layers.
        /// </summary>
        private RenderFragment RenderEffectsEditors() => __builder =>
        {
            __builder.AddContent(0, RenderSectionTitle(L("ThemeBuilder_Effects", "Effects")));
            __builder.AddContent(1, RenderSliderUnitInput("metric-focus", "Focus Ring Width", _config.Metrics.FocusRingWidth, 0, 1, 0.05, new[] { "rem", "em", "px" }, v => { _config.Metrics.FocusRingWidth = v; OnConfigChanged(); }));
            __builder.AddContent(2, RenderSectionTitle(L("ThemeBuilder_PopupShadow", "Popup Shadow")));
            __builder.AddContent(3, RenderHintParagraph(L("ThemeBuilder_PopupShadowHint", "Box-shadow applied to popups, dropdowns, and date pickers. Two layers combined create depth.")));
            // The last argument selects the shadow layer: 0 for the depth layer and 1 for the
            // ambient layer.
            __builder.AddContent(4, RenderShadowLayer("Primary Shadow (depth)", "Larger offset and blur — main elevation shadow", 0));
            __builder.AddContent(5, RenderShadowLayer("Secondary Shadow (ambient)", "Subtle nearby shadow — softens edges", 1));
        };

        private RenderFragment RenderRadiusEditors() => __builder =>
        {
            __builder.AddContent(0, RenderSectionTitle(L("ThemeBuilder_BorderRadius", "Border / Radius")));
            __builder.AddContent(1, RenderSliderUnitInput("metric-radius", "Border Radius", _config.Metrics.BorderRadius, 0, 2, 0.05, new[] { "rem", "em", "px" }, v => { _config.Metrics.BorderRadius = v; OnConfigChanged(); }));
            // The pill radius uses a plain unit input, so unlike the slider above it has no
            // minimum, maximum or step.
            __builder.AddContent(2, RenderUnitInput("Pill Radius (tracks)", _config.Metrics.BorderRadiusPill, v => { _config.Metrics.BorderRadiusPill = v; OnConfigChanged(); }));
        };

        /// <summary>
        /// The title uses the same class as the header inside RenderCollapsibleSection, so plain
        /// and collapsible titles look alike.
        /// </summary>
        private RenderFragment RenderSectionTitle(string text) => __builder =>
        {
            __builder.OpenElement(0, "h6");
            __builder.AddAttribute(1, "class", "evnobex-tb-section-title");
            __builder.AddContent(2, text);
            __builder.CloseElement();
        };

        private RenderFragment RenderHintParagraph(string text) => __builder =>
        {
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "evnobex-tb-hint");
            __builder.AddContent(2, text);
            __builder.CloseElement();
        };

        /// <summary>
        /// Builds the override editor for the component selected in the preview. No selection and a
        /// selected name missing from the registry both show the same hint and stop.
        /// </summary>
        private RenderFragment RenderComponentEditors() => __builder =>
        {
            var sel = _selectedComponent;
            if (sel == null)
            {
                __builder.AddContent(0, RenderHintParagraph(L("ThemeBuilder_EnableEditHint", "Enable edit mode and click a component in the preview to configure its CSS properties.")));
                return;
            }
            // Matches on the exact Name; if two entries share a name, FirstOrDefault returns the
            // first one registered.
            var componentInfo = EvnobexThemeComponentRegistry.Components.FirstOrDefault(c => c.Name == sel);
            if (componentInfo == null)
            {
                __builder.AddContent(0, RenderHintParagraph(L("ThemeBuilder_EnableEditHint", "Enable edit mode and click a component in the preview to configure its CSS properties.")));
                return;
            }
            // Only EvnobexAppState is consulted here, not CultureState. A null result falls back to
            // the English "<name> Overrides".
            __builder.AddContent(1, RenderSectionTitle(EvnobexAppState?.T("ThemeBuilder_ComponentOverrides", componentInfo.DisplayName) ?? (componentInfo.DisplayName + " Overrides")));
            __builder.AddContent(2, RenderHintParagraph(L("ThemeBuilder_OverridesHint", "Override CSS properties for this component.")));
            // The property pattern rules out both a null array and an empty one before the preset
            // dropdown renders.
            if (componentInfo.ThemePresets is { Length: > 0 })
            {
                __builder.AddContent(3, RenderComponentPresetDropdown(sel, componentInfo));
            }
            // Starting at 10 keeps the loop's sequence numbers clear of the fixed frames 0–3. For
            // example, three properties get 10, 11 and 12, and the clear button takes 13.
            var seq = 10;
            foreach (var prop in componentInfo.OverridableProperties)
            {
                // This local copy is what each setter lambda captures, so each input writes back
                // to its own CSS property.
                var p = prop;
                // The stored override for this component and property becomes the input's initial
                // value.
                var val = GetComponentOverride(sel, p.CssProperty);
                switch (p.Type)
                {
                    case EvnobexOverridePropertyType.Color:
                        __builder.AddContent(seq++, RenderColorInput(p.DisplayLabel, val, v => SetComponentOverride(sel, p.CssProperty, v)));
                        break;
                    case EvnobexOverridePropertyType.ColorAlpha:
                        __builder.AddContent(seq++, RenderColorInput(p.DisplayLabel, val, v => SetComponentOverride(sel, p.CssProperty, v), showAlpha: true));
                        break;
                    case EvnobexOverridePropertyType.Size:
                        __builder.AddContent(seq++, RenderUnitInput(p.DisplayLabel, val, v => SetComponentOverride(sel, p.CssProperty, v)));
                        break;
                    // Any property type without its own case is edited as free text.
                    default:
                        __builder.AddContent(seq++, RenderTextInput(p.DisplayLabel, val, v => SetComponentOverride(sel, p.CssProperty, v)));
                        break;
                }
            }
            __builder.AddContent(seq, RenderClearOverridesButton(sel));
        };

        /// <summary>
        /// A select whose value is the active preset name; changing it calls ApplyThemePreset with
        /// the chosen option's value.
        /// </summary>
        private RenderFragment RenderComponentPresetDropdown(string componentName, EvnobexThemeComponentInfo info) => builder =>
        {
            var activePreset = GetActiveThemePreset(componentName, info);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-tb-field");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "evnobex-tb-field-label");
            builder.AddContent(4, L("ThemeBuilder_Theme", "Theme"));
            builder.CloseElement(); // label
            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "class", "evnobex-tb-text-input");
            builder.AddAttribute(7, "value", activePreset);
            // e.Value?.ToString() passes null through when the event carries no value.
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ApplyThemePreset(componentName, info, e.Value?.ToString())));
            builder.OpenElement(9, "option");
            // The "Custom" option carries an empty value, so choosing it passes "" to
            // ApplyThemePreset.
            builder.AddAttribute(10, "value", "");
            builder.AddContent(11, L("ThemeBuilder_Custom", "Custom"));
            builder.CloseElement(); // option
            // The null-forgiving operator relies on the caller here rendering this dropdown only
            // after the non-empty ThemePresets check.
            foreach (var preset in info.ThemePresets!)
            {
                // Every option reuses sequence numbers 12–14, the usual pattern for content
                // repeated in a render-tree loop.
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "value", preset.Name);
                builder.AddContent(14, preset.DisplayName);
                builder.CloseElement(); // option
            }
            builder.CloseElement(); // select
            builder.CloseElement(); // div
        };

        private RenderFragment RenderClearOverridesButton(string componentName) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "evnobex-tb-btn evnobex-tb-btn-sm mt-2");
            // Clears the stored overrides of the component captured when the button was rendered.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, () => ClearComponentOverrides(componentName)));
            builder.AddContent(3, L("ThemeBuilder_ClearOverrides", "Clear overrides"));
            builder.CloseElement();
        };

        /// <summary>
        /// A new list of localized display strings is built on every read, so a change of culture
        /// shows up on the next render.
        /// </summary>
        private List<string> _aiScopeOptions => new()
        {
            L("ThemeBuilder_AiScope_Colors", "Colors"),
            L("ThemeBuilder_AiScope_Typography", "Typography"),
            L("ThemeBuilder_AiScope_Metrics", "Metrics"),
            L("ThemeBuilder_AiScope_Everything", "Everything")
        };

        /// <summary>
        /// Maps a canonical scope name to its localized label; any other value, including null,
        /// shows as "Everything".
        /// </summary>
        private string AiScopeDisplay(string canonical) => canonical switch
        {
            "Colors" => L("ThemeBuilder_AiScope_Colors", "Colors"),
            "Typography" => L("ThemeBuilder_AiScope_Typography", "Typography"),
            "Metrics" => L("ThemeBuilder_AiScope_Metrics", "Metrics"),
            _ => L("ThemeBuilder_AiScope_Everything", "Everything")
        };

        /// <summary>
        /// Reverses AiScopeDisplay by comparing against the current localized labels; for example,
        /// whatever text the culture returns for ThemeBuilder_AiScope_Metrics maps back to
        /// "Metrics". Text that matches no label falls back to "Everything", and if two labels
        /// translate to the same text, the earlier check wins.
        /// </summary>
        private string ParseAiScope(string display)
        {
            if (display == L("ThemeBuilder_AiScope_Colors", "Colors")) return "Colors";
            if (display == L("ThemeBuilder_AiScope_Typography", "Typography")) return "Typography";
            if (display == L("ThemeBuilder_AiScope_Metrics", "Metrics")) return "Metrics";
            return "Everything";
        }

        #endregion

        #region Lifecycle

        private void ToggleSection(string key)
        {
            // Remove returns false when the key is absent, so one call flips the state: an absent
            // key is added (collapsed) and a present key is removed (expanded). Sections start
            // expanded.
            if (!_collapsedSections.Remove(key))
                _collapsedSections.Add(key);
        }

        /// <summary>Render a collapsible section header + (when expanded) the body content.</summary>
        private RenderFragment RenderCollapsibleSection(string key, string title, RenderFragment content) => builder =>
        {
            // The collapsed state is read at render time, so the re-render after a click picks up
            // the toggled state.
            var collapsed = _collapsedSections.Contains(key);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-tb-collapsible");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "evnobex-tb-section-toggle");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, () => ToggleSection(key)));
            builder.OpenElement(6, "h6");
            builder.AddAttribute(7, "class", "evnobex-tb-section-title");
            builder.AddContent(8, title);
            builder.CloseElement(); // h6
            builder.OpenElement(9, "svg");
            // The extra class marks the chevron as collapsed so CSS can restyle it.
            builder.AddAttribute(10, "class", collapsed ? "evnobex-tb-chevron evnobex-tb-chevron-collapsed" : "evnobex-tb-chevron");
            builder.AddAttribute(11, "width", "12");
            builder.AddAttribute(12, "height", "12");
            builder.AddAttribute(13, "viewBox", "0 0 24 24");
            builder.AddAttribute(14, "fill", "none");
            builder.AddAttribute(15, "stroke", "currentColor");
            builder.AddAttribute(16, "stroke-width", "2");
            builder.AddMarkupContent(17, "<polyline points=\"6 9 12 15 18 9\"/>");
            builder.CloseElement(); // svg
            builder.CloseElement(); // button

            // A collapsed body is left out of the render tree entirely, not just hidden, so its
            // editors are not rendered until the section is expanded again.
            if (!collapsed)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "evnobex-tb-section-body");
                builder.AddContent(20, content);
                builder.CloseElement(); // section-body
            }

            builder.CloseElement(); // collapsible wrapper
        };

        /// <summary>
        /// The order matters: the config source is chosen first, Framework and ComponentBaseStyle
        /// are mirrored from it, the preview state is restored, DefaultTheme may be applied, and
        /// the CSS is generated last.
        /// </summary>
        protected override void OnInitialized()
        {
            // The handler is registered only when the cascading state exists. With no EvnobexAppState,
            // culture changes do not re-render this component.
            if (EvnobexAppState != null)
            {
                EvnobexAppState.CultureChanged += OnCultureChanged;
            }

            if (InitialTheme != null)
            {
                // External config provided (designer mode)
                _config = InitialTheme;
            }

            // _framework and _density are kept in step with the chosen config; the localStorage
            // restore path repeats these assignments.
            _framework = _config.Framework;
            _density = _config.ComponentBaseStyle;

            RestorePreviewState();

            // If a DefaultTheme is supplied, apply it before anything reads _generatedCss.
            if (InitialTheme == null
                && !string.IsNullOrEmpty(DefaultTheme)
                && DefaultTheme != _baseTheme)
            {
                ApplyBaseTheme(DefaultTheme);
            }

            // Generating the CSS after every step above means _generatedCss reflects InitialTheme
            // or DefaultTheme. The dirty flag asks OnAfterRenderAsync to refresh the highlighting.
            _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
            _cssHighlightDirty = true;
        }

        /// <summary>
        /// Uses the same three conditions as OnInitialized, with an ordinal comparison. Blazor also
        /// calls OnParametersSet right after OnInitialized on the first load.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Apply DefaultTheme when it changes after first render.
            // InitialTheme provided overrides this entirely (designer mode owns the state).
            if (InitialTheme == null
                && !string.IsNullOrEmpty(DefaultTheme)
                && !string.Equals(DefaultTheme, _baseTheme, StringComparison.Ordinal))
            {
                ApplyBaseTheme(DefaultTheme);
            }
        }

        /// <summary>
        /// On the first render, exactly one startup source is tried, with ThemeBytes first, then
        /// ThemeUrl, then localStorage, all skipped when InitialTheme is set. The override CSS is
        /// injected after that in every case.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Always load the module; only the localStorage restore path is gated below.
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix/js/evnobexThemeBuilder.js");

                // ThemeBytes / ThemeUrl take priority over localStorage. Only restore
                // from localStorage when the parent didn't pin the initial theme some other way.
                if (InitialTheme == null && ThemeBytes is { Length: > 0 })
                {
                    // An empty byte array fails the Length check and falls through to the URL or
                    // localStorage branches; "bytes" is passed as the third argument.
                    await LoadFromBytesAsync(ThemeBytes, ThemeBytesFormat, "bytes");
                }
                else if (InitialTheme == null && !string.IsNullOrEmpty(ThemeUrl))
                {
                    await LoadFromThemeUrlAsync();
                }
                else if (InitialTheme == null)
                {
                    // A null result means nothing is saved under LocalStorageKey, and the current
                    // config stays as it is.
                    var saved = await _jsModule.InvokeAsync<string>("loadThemeConfig", LocalStorageKey);
                    if (saved != null)
                    {
                        try
                        {
                            // If deserialization throws or returns null, the config from
                            // OnInitialized is kept.
                            var restored = JsonSerializer.Deserialize<EvnobexThemeConfig>(saved);
                            if (restored != null)
                            {
                                // These steps repeat the setup from OnInitialized for the restored
                                // config. StateHasChanged is needed because this runs after the
                                // first render has already been drawn.
                                _config = restored;
                                _framework = _config.Framework;
                                _density = _config.ComponentBaseStyle;
                                RestorePreviewState();
                                _generatedCss = EvnobexThemeCssGenerator.GenerateCss(_config);
                                _cssHighlightDirty = true;
                                StateHasChanged();
                            }
                        }
                        catch { /* ignore corrupt data */ }
                    }
                }
                // Runs whichever load branch was taken, after the config for this render has been
                // settled.
                await InjectComponentOverrideCss();
                if (FullScreen)
                    await ToggleFullScreen();
            }

            // The highlighting is refreshed only in advanced mode, only after the module has
            // loaded, and only when the CSS has changed since the last refresh.
            if (_advancedMode && _cssHighlightDirty && _jsModule != null)
            {
                // The flag is cleared before the JS call, so a failed call is not retried until
                // something marks the CSS dirty again.
                _cssHighlightDirty = false;
                try
                {
                    await _jsModule.InvokeVoidAsync("updateCssHighlight", _cssTextareaId, _cssHighlightId);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the cached module reference, importing the same script path only if the
        /// first-render import has not yet set _jsModule.
        /// </summary>
        private async Task<IJSObjectReference> GetJsModule()
        {
            if (_jsModule == null)
            {
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexThemeBuilder.js");
            }
            return _jsModule;
        }

        #endregion
    }
}
