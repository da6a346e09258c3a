/*
 * Provides the Theme Builder's editing, export and import actions, all working on the shared
 * `_config` object and reporting each edit through `OnConfigChanged`. The popup shadow is kept as
 * one CSS string and edited by parsing it into layers, changing one field and writing the string
 * back. Component overrides live in a nested dictionary keyed by component name then property,
 * where a `_theme` entry marks a preset-driven set. Exports filter that dictionary by the user's
 * selection, build text or zip bytes, and pass the result to host events and a script download.
 * Imports open a browser file picker that calls back into this component.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using QualaRix.ServerMonitor;
using Evnobex.Components.Controls;
using Evnobex.Components.Common;
using Evnobex.Components.Theming;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Methods, styles methods, export methods, and import methods for the Theme Builder tool.
    /// </summary>
    public partial class EvnobexThemeBuilder
    {
        /// <summary>
        /// One comma-separated layer of a box-shadow value; every field is kept as raw CSS text and
        /// is never parsed as a number.
        /// </summary>
        private sealed record ShadowLayer(string OffsetX, string OffsetY, string Blur, string Color);

        // ========== Styles Tab Methods ==========

        private static List<ShadowLayer> ParseShadowLayers(string shadow)
        {
            // An empty or whitespace input yields an empty list, which callers pad with
            // `EnsureTwoLayers`.
            var layers = new List<ShadowLayer>();
            if (string.IsNullOrWhiteSpace(shadow))
                return layers;

            var trimmed = shadow.Trim();
            var parts = new List<string>();
            int start = 0;
            int parenCount = 0;

            // Splits on commas only at parenthesis depth zero, so commas inside a color function
            // stay in the layer. For example "0 2px 4px rgba(0,0,0,.1), 0 8px 16px #000" becomes
            // "0 2px 4px rgba(0,0,0,.1)" and "0 8px 16px #000".
            for (int i = 0; i < trimmed.Length; i++)
            {
                if (trimmed[i] == '(') parenCount++;
                else if (trimmed[i] == ')') parenCount--;
                else if (trimmed[i] == ',' && parenCount == 0)
                {
                    parts.Add(trimmed.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            // Adds the text after the last top-level comma, or the whole string when it has no
            // comma.
            parts.Add(trimmed.Substring(start).Trim());

            foreach (var part in parts)
            {
                // Skips empty pieces such as the one left by a trailing comma, so they add no
                // layer.
                if (string.IsNullOrWhiteSpace(part)) continue;

                int colorStart = -1;
                string[] colorPrefixes = { "rgba(", "rgb(", "hsla(", "hsl(", "#" };
                // Takes the first prefix in list order that appears anywhere in the layer, not the
                // earliest position. A "rgba(" match therefore wins over a "#" that comes before
                // it.
                foreach (var prefix in colorPrefixes)
                {
                    colorStart = part.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
                    if (colorStart >= 0) break;
                }

                string xy, color;
                if (colorStart >= 0)
                {
                    // Everything before the color is the offset/blur text and everything from the
                    // color onward is the color. For "0 2px 4px #000", `xy` is "0 2px 4px" and
                    // `color` is "#000".
                    xy = part.Substring(0, colorStart).Trim();
                    color = part.Substring(colorStart).Trim();
                }
                else
                {
                    xy = part;
                    // A layer with no recognised color gets this default, so rebuilding the string
                    // always writes a color.
                    color = "rgba(0, 0, 0, 0.1)";
                }

                // Only the first three space-separated tokens are kept, as X, Y and blur; any
                // further tokens are dropped. Missing tokens default to "0", "0px" and "0px".
                var xyParts = xy.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string x = xyParts.Length > 0 ? xyParts[0] : "0";
                string y = xyParts.Length > 1 ? xyParts[1] : "0px";
                string blur = xyParts.Length > 2 ? xyParts[2] : "0px";

                layers.Add(new ShadowLayer(x, y, blur, color));
            }

            return layers;
        }

        /// <summary>
        /// Pads the list in place so that indexes 0 and 1 always exist for the two-layer editor;
        /// lists that already have more layers keep them.
        /// </summary>
        private static void EnsureTwoLayers(List<ShadowLayer> layers)
        {
            while (layers.Count < 2)
                layers.Add(new ShadowLayer("0", "0px", "0px", "rgba(0, 0, 0, 0.1)"));
        }

        /// <summary>
        /// Joins the layers with ", " in list order, so a parse followed by a build keeps every
        /// layer, including any beyond the second.
        /// </summary>
        private static string BuildShadowString(List<ShadowLayer> layers)
        {
            return string.Join(", ", layers.Select(l => $"{l.OffsetX} {l.OffsetY} {l.Blur} {l.Color}"));
        }

        /// <summary>
        /// A null argument keeps that field's current value, so each caller passes only the field
        /// its input edits. A null value from an input event also leaves the field unchanged, while
        /// an empty string is written as given.
        /// </summary>
        private void UpdateShadowPart(int layerIndex, string offsetX = null, string offsetY = null, string blur = null, string color = null)
        {
            // Re-parses the stored string on every edit rather than caching layers, so the string
            // in `_config.Metrics.ShadowPopup` is the only state.
            var layers = ParseShadowLayers(_config.Metrics.ShadowPopup);
            EnsureTwoLayers(layers);

            // `layerIndex` must be below the padded layer count; the editor only passes the
            // indexes it rendered.
            var existing = layers[layerIndex];
            layers[layerIndex] = new ShadowLayer(
                offsetX ?? existing.OffsetX,
                offsetY ?? existing.OffsetY,
                blur ?? existing.Blur,
                color ?? existing.Color);

            _config.Metrics.ShadowPopup = BuildShadowString(layers);
            OnConfigChanged();
        }

        /// <summary>
        /// Re-parses the shadow each time the fragment renders, so its inputs show the value
        /// written by the last `UpdateShadowPart` call.
        /// </summary>
        private RenderFragment RenderShadowLayer(string title, string description, int layerIndex) => builder =>
        {
            var layers = ParseShadowLayers(_config.Metrics.ShadowPopup);
            EnsureTwoLayers(layers);
            var layer = layers[layerIndex];
            // Copies the index into a local that the event lambdas below capture.
            var idx = layerIndex;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-tb-field");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "evnobex-tb-field-label");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "evnobex-tb-hint");
            builder.AddAttribute(7, "style", "margin-top: 0;");
            builder.AddContent(8, description);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "evnobex-tb-field-row");
            builder.AddAttribute(11, "style", "margin-bottom: 4px;");
            // The color picker and the text box that follows both edit the same layer color
            // through `UpdateShadowPart`. An edit in either changes the stored string, and both
            // then show the re-parsed value on the next render.
            builder.OpenComponent<EvnobexColorSelector>(12);
            builder.AddAttribute(13, "Value", layer.Color);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, v => UpdateShadowPart(idx, color: v)));
            builder.AddAttribute(15, "Size", EvnobexComponentSize.Small);
            builder.AddAttribute(16, "ShowPalette", false);
            builder.AddAttribute(17, "ShowAlpha", true);
            builder.AddAttribute(18, "ShowEyeDropper", true);
            builder.AddAttribute(19, "ShowColorInputs", true);
            builder.CloseComponent();
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "class", "evnobex-tb-text-input");
            builder.AddAttribute(23, "value", layer.Color);
            builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateShadowPart(idx, color: e.Value?.ToString())));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "evnobex-tb-shadow-dims");
            // The first optional argument of `UpdateShadowPart` is the X offset, so `v` is passed
            // by position here.
            RenderShadowDimInput(builder, 27, "X offset", layer.OffsetX, v => UpdateShadowPart(idx, v));
            RenderShadowDimInput(builder, 33, "Y offset", layer.OffsetY, v => UpdateShadowPart(idx, offsetY: v));
            RenderShadowDimInput(builder, 39, "Blur", layer.Blur, v => UpdateShadowPart(idx, blur: v));
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Writes one labelled text input starting at sequence number `seq` and uses the sequence
        /// numbers after it for its attributes and children. The `setter` lambda decides which
        /// shadow field the input edits.
        /// </summary>
        private void RenderShadowDimInput(RenderTreeBuilder builder, int seq, string label, string value, Action<string> setter)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "evnobex-tb-shadow-dim");
            builder.OpenElement(seq + 2, "label");
            builder.AddContent(seq + 3, label);
            builder.CloseElement();
            builder.OpenElement(seq + 4, "input");
            builder.AddAttribute(seq + 5, "type", "text");
            builder.AddAttribute(seq + 6, "value", value);
            // If the event carries no value, the value shown when the input rendered is passed
            // instead, so the field is rewritten unchanged rather than cleared.
            builder.AddAttribute(seq + 7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setter(e.Value?.ToString() ?? value)));
            builder.CloseElement();
            builder.CloseElement();
        }

        // ========== Components Tab Methods ==========

        private string GetComponentOverride(string componentName, string property)
        {
            // An explicit override wins. Without one, the property's default from the component
            // registry is used, and an empty string is returned when neither the component nor the
            // property is registered.
            if (_config.ComponentOverrides.TryGetValue(componentName, out var props) &&
                props.TryGetValue(property, out var value))
                return value;

            var componentInfo = EvnobexThemeComponentRegistry.Components.FirstOrDefault(c => c.Name == componentName);
            var defaultProp = componentInfo?.OverridableProperties.FirstOrDefault(p => p.CssProperty == property);
            return defaultProp?.DefaultValue ?? "";
        }

        /// <summary>
        /// Differs from `GetComponentOverride`: a property that only has a registry default counts
        /// as not overridden.
        /// </summary>
        private bool IsExplicitOverride(string componentName, string property)
        {
            return _config.ComponentOverrides.TryGetValue(componentName, out var props) &&
                   props.ContainsKey(property);
        }

        private void SetComponentOverride(string componentName, string property, string value)
        {
            // Creates the inner dictionary on first use. It stays in place even after its last
            // property is removed.
            if (!_config.ComponentOverrides.ContainsKey(componentName))
                _config.ComponentOverrides[componentName] = new Dictionary<string, string>();

            // A blank value deletes the override so the property goes back to its registry
            // default; it is never stored as an empty string.
            if (string.IsNullOrWhiteSpace(value))
                _config.ComponentOverrides[componentName].Remove(property);
            else
                _config.ComponentOverrides[componentName][property] = value;

            OnConfigChanged();
        }

        private void ClearComponentOverrides(string componentName)
        {
            // Drops every override for the component, both preset values and hand-edited ones, and
            // resets its preview to the default arm of `UpdatePreviewTheme`.
            _config.ComponentOverrides.Remove(componentName);
            UpdatePreviewTheme(componentName, null);
            OnConfigChanged();
        }

        /// <summary>
        /// Runs in three steps in this order: remove preset-driven overrides, overwrite the shared
        /// palette, then write fresh preset overrides for each component that has a preset with
        /// this name. Components that only have hand-edited overrides, without `_theme`, keep them
        /// unless a matching preset replaces their whole entry.
        /// </summary>
        private void ApplyBaseTheme(string themeName)
        {
            _baseTheme = themeName;

            // Clear all component-level _theme overrides
            foreach (var key in _config.ComponentOverrides.Keys.ToList())
            {
                // A component whose overrides include `_theme` loses all of its entries,
                // hand-edited ones included, not just the preset values.
                if (_config.ComponentOverrides[key].ContainsKey("_theme"))
                    _config.ComponentOverrides.Remove(key);
            }

            // Apply base color values
            var colors = _config.Colors;
            // Any name other than "Dark" or "Nord" falls to the default palette, including unknown
            // names.
            switch (themeName)
            {
                case "Dark":
                    colors.Primary = "#89b4fa"; colors.Secondary = "#a6adc8"; colors.Success = "#a6e3a1";
                    colors.Danger = "#f38ba8"; colors.Warning = "#f9e2af"; colors.Info = "#94e2d5";
                    colors.BodyBg = "#1e1e2e"; colors.BodyColor = "#cdd6f4"; colors.Background = "#1e1e2e";
                    colors.TextColor = "#cdd6f4"; colors.TextMuted = "#a6adc8"; colors.Border = "#313244";
                    colors.BorderFocus = "#89b4fa"; colors.DisabledBg = "#313244"; colors.TrackBg = "#45475a";
                    colors.HoverBg = "#313244"; colors.SelectedBg = "#45475a"; colors.ActiveBg = "#585b70";
                    colors.PrimaryHover = "#74c7ec"; colors.BgLight = "#181825"; colors.DangerBg = "#45273a";
                    colors.DisabledText = "#585b70"; colors.FocusShadow = "rgba(137,180,250,0.25)";
                    break;
                case "Nord":
                    colors.Primary = "#88c0d0"; colors.Secondary = "#d8dee9"; colors.Success = "#a3be8c";
                    colors.Danger = "#bf616a"; colors.Warning = "#ebcb8b"; colors.Info = "#8fbcbb";
                    colors.BodyBg = "#2e3440"; colors.BodyColor = "#eceff4"; colors.Background = "#2e3440";
                    colors.TextColor = "#eceff4"; colors.TextMuted = "#d8dee9"; colors.Border = "#3b4252";
                    colors.BorderFocus = "#88c0d0"; colors.DisabledBg = "#3b4252"; colors.TrackBg = "#434c5e";
                    colors.HoverBg = "#3b4252"; colors.SelectedBg = "#434c5e"; colors.ActiveBg = "#4c566a";
                    colors.PrimaryHover = "#81a1c1"; colors.BgLight = "#272c36"; colors.DangerBg = "#3d2e33";
                    colors.DisabledText = "#4c566a"; colors.FocusShadow = "rgba(136,192,208,0.25)";
                    break;
                default: // Light
                    colors.Primary = "#0d6efd"; colors.Secondary = "#6c757d"; colors.Success = "#198754";
                    colors.Danger = "#dc3545"; colors.Warning = "#ffc107"; colors.Info = "#0dcaf0";
                    colors.BodyBg = "#ffffff"; colors.BodyColor = "#212529"; colors.Background = "#ffffff";
                    colors.TextColor = "#212529"; colors.TextMuted = "#6c757d"; colors.Border = "#ced4da";
                    colors.BorderFocus = "#80bdff"; colors.DisabledBg = "#e9ecef"; colors.TrackBg = "#e9ecef";
                    colors.HoverBg = "#f0f0f0"; colors.SelectedBg = "#e7f1ff"; colors.ActiveBg = "#d4e4fc";
                    colors.PrimaryHover = "#0b5ed7"; colors.BgLight = "#f8f9fa"; colors.DangerBg = "#fde8ea";
                    colors.DisabledText = "#d3d3d3"; colors.FocusShadow = "rgba(13,110,253,0.25)";
                    break;
            }

            // Apply matching ThemePreset to all components that have one
            foreach (var info in EvnobexThemeComponentRegistry.Components)
            {
                if (info.ThemePresets == null) continue;
                var preset = info.ThemePresets.FirstOrDefault(p => p.Name == themeName);
                if (preset != null)
                {
                    // `_theme` records which preset produced these values, so
                    // `GetActiveThemePreset`, `RestorePreviewState` and the loop above can
                    // recognise the entry later. Preset values are copied in after it.
                    var overrides = new Dictionary<string, string> { ["_theme"] = themeName };
                    foreach (var (k, v) in preset.Values)
                        overrides[k] = v;
                    // Replaces the component's whole override entry, so a hand-edited property
                    // that is not in the preset is lost.
                    _config.ComponentOverrides[info.Name] = overrides;
                    UpdatePreviewTheme(info.Name, themeName);
                }
            }

            OnConfigChanged();
        }

        /// <summary>
        /// Replaces `Metrics` and `Typography` wholesale from the presets for this density. Earlier
        /// edits to them, including the popup shadow string, are discarded.
        /// </summary>
        private void ApplyDensity(EvnobexComponentBaseStyle density)
        {
            _density = density;
            _config.ComponentBaseStyle = density;
            _config.Metrics = EvnobexComponentBaseStylePresets.GetMetrics(density);
            _config.Typography = EvnobexComponentBaseStylePresets.GetTypography(density);
            OnConfigChanged();
        }

        private string GetActiveThemePreset(string componentName, EvnobexThemeComponentInfo info)
        {
            // Returns the `_theme` marker, or an empty string for a component with no overrides or
            // only hand-edited ones. The `info` parameter is not read.
            if (_config.ComponentOverrides.TryGetValue(componentName, out var props) &&
                props.TryGetValue("_theme", out var themeName))
            {
                return themeName;
            }
            return "";
        }

        private void ApplyThemePreset(string componentName, EvnobexThemeComponentInfo info, string presetName)
        {
            // An empty preset name, or a component without presets, clears all of the component's
            // overrides rather than just the preset ones.
            if (string.IsNullOrEmpty(presetName) || info.ThemePresets == null)
            {
                _config.ComponentOverrides.Remove(componentName);
                UpdatePreviewTheme(componentName, null);
                OnConfigChanged();
                return;
            }

            var preset = info.ThemePresets.FirstOrDefault(p => p.Name == presetName);
            // An unknown preset name leaves the config and preview untouched and does not call
            // `OnConfigChanged`.
            if (preset == null) return;

            var overrides = new Dictionary<string, string>
            {
                ["_theme"] = presetName
            };

            foreach (var (key, value) in preset.Values)
                overrides[key] = value;

            // As in `ApplyBaseTheme`, the whole override entry is replaced, so hand-edited
            // properties for this component do not survive switching presets.
            _config.ComponentOverrides[componentName] = overrides;
            UpdatePreviewTheme(componentName, presetName);
            OnConfigChanged();
        }

        /// <summary>
        /// Rebuilds preview-only state from `_config`, for example after the config has been
        /// replaced.
        /// </summary>
        private void RestorePreviewState()
        {
            // Determine the base theme from the background color
            _baseTheme = _config.Colors.Background switch
            {
                "#1e1e2e" => "Dark",
                "#2e3440" => "Nord",
                _ => "Light"
            };

            // Apply current component-level theme overrides to the previews
            foreach (var componentName in new[] { "EvnobexServerMonitor", "EvnobexTerminalClient", "EvnobexImageEditor" })
            {
                string presetName = null;
                if (_config.ComponentOverrides.TryGetValue(componentName, out var overrides) &&
                    overrides.TryGetValue("_theme", out var themeVal))
                {
                    presetName = themeVal;
                }
                else
                {
                    // Fall back to base theme for components without explicit overrides
                    presetName = _baseTheme;
                }
                UpdatePreviewTheme(componentName, presetName);
            }
        }

        /// <summary>
        /// Maps a preset name onto preview fields for the three components with live previews and
        /// ignores every other name. A null or unrecognised preset takes each switch's default arm;
        /// for the server monitor that is `ServerMonitorTheme.Dark`, not `Light`.
        /// </summary>
        private void UpdatePreviewTheme(string componentName, string presetName)
        {
            if (componentName == "EvnobexServerMonitor")
            {
                _previewMonitorTheme = presetName switch
                {
                    "Light" => ServerMonitorTheme.Light,
                    "Nvidia" => ServerMonitorTheme.Nvidia,
                    "AsusRog" => ServerMonitorTheme.AsusRog,
                    "Nord" => ServerMonitorTheme.Nord,
                    _ => ServerMonitorTheme.Dark
                };
            }
            else if (componentName == "EvnobexTerminalClient")
            {
                _previewTerminalThemeClass = presetName switch
                {
                    "Dark" => "evnobex-terminal-theme-dark",
                    "Light" => "evnobex-terminal-theme-light",
                    "Nord" => "evnobex-terminal-theme-nord",
                    "AmigaWorkbench13" => "evnobex-terminal-theme-amiga13",
                    "AmigaWorkbench31" => "evnobex-terminal-theme-amiga31",
                    "MsDos" => "evnobex-terminal-theme-msdos",
                    "Commodore64" => "evnobex-terminal-theme-c64",
                    _ => "evnobex-terminal-theme-mate"
                };
            }
            else if (componentName == "EvnobexImageEditor")
            {
                // The preview style is a CSS custom-property declaration string. The default arm
                // also sets two canvas variables that the "Dark" and "Nord" strings do not set.
                _previewImageEditorStyle = presetName switch
                {
                    "Dark" => "--evnobex-ie-bg:#1e1e2e; --evnobex-ie-text:#cdd6f4; --evnobex-ie-toolbar-bg:#181825; --evnobex-ie-surface:#313244; --evnobex-ie-surface-hover:#45475a; --evnobex-ie-surface-active:#585b70; --evnobex-ie-accent:#89b4fa; --evnobex-ie-accent-hover:#74c7ec; --evnobex-ie-text-muted:#a6adc8; --evnobex-ie-text-dim:#6c7086; --evnobex-ie-error:#f38ba8; --evnobex-ie-tab-bg:#11111b;",
                    "Nord" => "--evnobex-ie-bg:#2e3440; --evnobex-ie-text:#eceff4; --evnobex-ie-toolbar-bg:#272c36; --evnobex-ie-surface:#3b4252; --evnobex-ie-surface-hover:#434c5e; --evnobex-ie-surface-active:#4c566a; --evnobex-ie-accent:#88c0d0; --evnobex-ie-accent-hover:#81a1c1; --evnobex-ie-text-muted:#d8dee9; --evnobex-ie-text-dim:#7b88a1; --evnobex-ie-error:#bf616a; --evnobex-ie-tab-bg:#242933;",
                    _ => "--evnobex-ie-bg:#ffffff; --evnobex-ie-text:#212529; --evnobex-ie-toolbar-bg:#f1f3f5; --evnobex-ie-surface:#dee2e6; --evnobex-ie-surface-hover:#ced4da; --evnobex-ie-surface-active:#adb5bd; --evnobex-ie-accent:#2563eb; --evnobex-ie-accent-hover:#1d4ed8; --evnobex-ie-text-muted:#6c757d; --evnobex-ie-text-dim:#adb5bd; --evnobex-ie-error:#dc3545; --evnobex-ie-tab-bg:#e9ecef; --evnobex-ie-canvas-bg:#e0e0e0; --evnobex-ie-canvas-check:#d5d5d5;"
                };
            }
        }

        // ========== Export Methods ==========

        private void OpenExportDialog(string format)
        {
            // Every export starts with all registered components selected; the format is held
            // until `ConfirmExportWithSelection` runs.
            _showExportMenu = false;
            _pendingExportFormat = format;
            _selectedExportComponents = new HashSet<string>(EvnobexThemeComponentRegistry.Components.Select(c => c.Name));
            _showComponentSelectionDialog = true;
        }

        private void SelectAllExportComponents()
        {
            _selectedExportComponents = new HashSet<string>(EvnobexThemeComponentRegistry.Components.Select(c => c.Name));
        }

        private void DeselectAllExportComponents()
        {
            // Clears the set in place, whereas the select-all path replaces it with a new set.
            _selectedExportComponents.Clear();
        }

        /// <summary>
        /// `HashSet` makes these calls idempotent: checking an already selected name or unchecking
        /// an unselected one changes nothing.
        /// </summary>
        private void ToggleExportComponent(string name, bool isChecked)
        {
            if (isChecked)
                _selectedExportComponents.Add(name);
            else
                _selectedExportComponents.Remove(name);
        }

        /// <summary>
        /// Keeps only the override entries whose component is selected and copies every other
        /// setting as-is. The outer dictionary is new, but each inner dictionary is the same
        /// instance held by `_config`.
        /// </summary>
        private EvnobexThemeConfig GetFilteredConfig()
        {
            return new EvnobexThemeConfig
            {
                ThemeName = _config.ThemeName,
                Framework = _config.Framework,
                ComponentBaseStyle = _config.ComponentBaseStyle,
                Colors = _config.Colors,
                Metrics = _config.Metrics,
                Typography = _config.Typography,
                ComponentOverrides = _config.ComponentOverrides
                    .Where(kvp => _selectedExportComponents.Contains(kvp.Key))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            };
        }

        private async Task ConfirmExportWithSelection()
        {
            // The dialog is closed before the format switch, so an unrecognised
            // `_pendingExportFormat` closes it without exporting anything.
            _showComponentSelectionDialog = false;
            var filteredConfig = GetFilteredConfig();

            switch (_pendingExportFormat)
            {
                case "css":
                    await ExportCss(filteredConfig);
                    break;
                case "scss":
                    await ExportScss(filteredConfig);
                    break;
                case "json":
                    await ExportConfigJson(filteredConfig);
                    break;
            }
        }

        // Fires the export event(s) and/or triggers the default browser download,
        // then shows the post-export dialog regardless of whether a host
        // listener is attached. The legacy OnThemeExported event is the CSS text
        // surface; OnThemeExportedRich fires for every format; the
        // default download is toggled by SuppressExportDownload.
        private async Task EmitExportAsync(EvnobexThemeExport payload, string mimeType)
        {
            // Each host callback is awaited in turn, so a slow or failing handler delays or stops
            // the download and the post-export dialog.
            if (OnThemeExportedRich.HasDelegate)
            {
                await OnThemeExportedRich.InvokeAsync(payload);
            }

            if (payload.Format == EvnobexThemeFormat.Css)
            {
                var legacy = OnThemeExported;
                if (legacy.HasDelegate)
                {
                    await legacy.InvokeAsync(payload.Text ?? string.Empty);
                }
            }

            if (!SuppressExportDownload)
            {
                var module = await GetJsModule();
                // When binary content is present it takes precedence over text and is
                // base64-encoded for the script call; otherwise the text is sent, with null sent
                // as an empty string.
                if (payload.Bytes is { } bytes)
                {
                    await module.InvokeVoidAsync("downloadBase64", payload.Filename, mimeType,
                        Convert.ToBase64String(bytes));
                }
                else
                {
                    await module.InvokeVoidAsync("downloadFile", payload.Filename, mimeType, payload.Text ?? string.Empty);
                }
            }

            _showPostExportDialog = true;
            StateHasChanged();
        }

	    private async Task ExportCss(EvnobexThemeConfig config)
	    {
	        // Generates plain CSS scoped to `:root`, carried as text with no bytes.
	        var css = EvnobexThemeCssGenerator.GenerateCss(config, ":root", false);
	        var payload = new EvnobexThemeExport(
	            EvnobexThemeFormat.Css,
	            SanitizeFilename(config.ThemeName) + ".css",
	            css,
	            null,
	            config);
	        await EmitExportAsync(payload, "text/css");
	    }

	    private async Task ExportScss(EvnobexThemeConfig config)
	    {
	        var files = EvnobexThemeCssGenerator.GenerateScss(config);
	        // The archive is created with `leaveOpen` set to true, so the memory stream remains
	        // usable after the archive is disposed. The archive must be disposed before `ToArray`
	        // so that the complete zip is in the stream.
	        using var memoryStream = new MemoryStream();
	        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
	        {
	            foreach (var (fileName, content) in files)
	            {
	                // Each entry's writer is disposed at the end of its loop iteration, so one
	                // entry stream is closed before the next entry is created.
	                var entry = archive.CreateEntry(fileName);
	                using var writer = new StreamWriter(entry.Open());
	                await writer.WriteAsync(content);
	            }
	        }
	        var payload = new EvnobexThemeExport(
	            EvnobexThemeFormat.ScssZip,
	            SanitizeFilename(config.ThemeName) + "-scss.zip",
	            null,
	            memoryStream.ToArray(),
	            config);
	        await EmitExportAsync(payload, "application/zip");
	    }

	    private async Task ExportConfigJson(EvnobexThemeConfig config)
	    {
	        // Serialises the filtered config as indented JSON, so the file has the same shape a
	        // JSON import reads.
	        var json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
	        var payload = new EvnobexThemeExport(
	            EvnobexThemeFormat.Json,
	            SanitizeFilename(config.ThemeName) + ".json",
	            json,
	            null,
	            config);
	        await EmitExportAsync(payload, "application/json");
	    }

        private async Task PostExportReset()
        {
            // The dialog is hidden before the reset is awaited.
            _showPostExportDialog = false;
            await ResetTheme();
        }

        // ========== Import Methods ==========

        private async Task ImportEvnobexTheme()
        {
            _showImportMenu = false;
            var module = await GetJsModule();
            // One `DotNetObjectReference` is created on first use and reused for every picker. The
            // string argument names the method the script calls back on this component, and the
            // last argument lists the accepted file extensions.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await module.InvokeVoidAsync("triggerFileUpload", _dotNetRef, "OnFileImported", ".json,.css");
        }

        private async Task ImportBootstrapTheme()
        {
            _showImportMenu = false;
            var module = await GetJsModule();
            // Same picker flow as `ImportEvnobexTheme`, with a different callback name and
            // accepted extensions, so each import kind is handled by its own callback.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await module.InvokeVoidAsync("triggerFileUpload", _dotNetRef, "OnBootstrapFileImported", ".scss,.css");
        }

        private async Task ImportTailwindTheme()
        {
            _showImportMenu = false;
            var module = await GetJsModule();
            // Same flow again; the callback name and extension list are the only differences from
            // the other two import methods.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await module.InvokeVoidAsync("triggerFileUpload", _dotNetRef, "OnTailwindFileImported", ".js,.css,.ts");
        }
    }
}
