using System.Globalization;
using System.Linq;
using System.Reflection;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage
{
    private void ApplyTemplateById(string templateId)
    {
        var template = _templates.FirstOrDefault(t => t.Id == templateId);
        // An unknown template id does nothing. The current document and selection stay unchanged.
        if (template is null)
            return;

        // Multi-page templates use a separate path and skip the cloning and re-keying below.
        if (template.IsMultiPage)
        {
            ApplyMultiPageTemplate(template);
            return;
        }

        var options = new System.Text.Json.JsonSerializerOptions
        {
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
        };
        // Round-tripping through JSON gives a deep copy, so later edits never touch the shared
        // template objects. The same options are used both ways so camel-cased property names map
        // back onto the same members.
        var json = System.Text.Json.JsonSerializer.Serialize(template.Sections, options);
        var sections = System.Text.Json.JsonSerializer.Deserialize<List<LandingPageSection>>(json, options) ?? new();

        // Stamp out fresh GUIDs for every section and sub-component. The templates
        // are shared static data, so without this the second time anyone applies
        // the same template every section would carry the same SectionId /
        // SubComponentId as the previous apply — which causes undo/redo snapshot
        // matching, the property panel, and scroll-to-selected to grab the wrong
        // section (always the first one of that template).
        foreach (var section in sections)
        {
            // The "N" format gives 32 hex digits with no hyphens.
            section.Id = Guid.NewGuid().ToString("N");
            // The map is rebuilt for each section, so parent links are only remapped within the
            // same section. A ParentSubComponentId with no match in this section keeps its old
            // value.
            var subIdMap = new Dictionary<string, string>();
            foreach (var sc in section.SubComponents)
            {
                var newSubId = Guid.NewGuid().ToString("N");
                subIdMap[sc.Id] = newSubId;
                sc.Id = newSubId;
            }
            // This second pass is needed because a child can appear before its parent in the list.
            // Remapping parents inside the first loop would miss any parent that has not been
            // renamed yet.
            foreach (var sc in section.SubComponents)
            {
                if (sc.ParentSubComponentId is not null && subIdMap.TryGetValue(sc.ParentSubComponentId, out var mappedParentId))
                    sc.ParentSubComponentId = mappedParentId;
            }

            // Translate untouched English template placeholder text to the active
            // UI language.
            TranslateNewSectionLabel(section);
            foreach (var sc in section.SubComponents)
            {
                TranslateNewSubComponentLabel(sc);
            }
        }

        var doc = new LandingPageDocument
        {
            Sections = sections,
            Metadata = new LandingPageMetadata { Title = template.Name }
        };

        // Wrap the new document in a fresh project. Single-page apply replaces
        // the current project entirely (Pages = [doc]).
        var applyProject = new LandingPageProject { Name = template.Name, Pages = [doc] };
        // The previous document's ids no longer exist after the apply, so every selection and
        // expansion that refers to them is reset.
        _selectedSectionId = null;
        _selectedSection = null;
        _selectedComponentId = null;
        _expandedSections.Clear();
        // Tabs are rebuilt from the new project before the change notification, so listeners see
        // the new document.
        BuildTabsFromProject(applyProject);
        NotifyDocumentChanged();
    }
    /// <summary>
    /// Handles field value changes from the property panel.
    /// </summary>
    private void OnFieldChanged(LandingPageField field, string value)
    {
        // The value is written before the notification so that listeners see the new value. A field of
        // a section or sub-component becomes an undo step.
        var ownerId = FindSubComponentOwningField(field)?.Id ?? _doc.Sections.FirstOrDefault(s => s.Fields.Contains(field))?.Id;
        if (ownerId != null) RecordFieldEdit(ownerId, field, value);
        else field.Value = value;
        NotifyDocumentChanged();

        // If an Image sub-component's `src` (or equivalent image URL field)
        // just changed, probe the new URL for dimensions in the background
        // and store them on the sub-component so the preview can emit
        // intrinsic width="N" / height="N" on the rendered <img>. User-edited
        // width/height fields on other sub-types aren't affected.
        if (field.Key == "src")
        {
            // A src field that belongs to a section rather than a sub-component finds no owner, so
            // no size probe runs.
            var owner = FindSubComponentOwningField(field);
            // The probe is started and not awaited. Any result or failure is handled inside
            // DetectImageDimensionsAsync, not here.
            if (owner is not null && owner.SubComponentType == "Image")
                _ = DetectImageDimensionsAsync(owner, value);
        }
    }

    /// <summary>
    /// Locates the <see cref="LandingPageSubComponent"/> whose Fields collection
    /// contains the given <see cref="LandingPageField"/> reference. Linear scan —
    /// fast enough for a property change handler since no page has thousands of
    /// sub-components.
    /// </summary>
    private LandingPageSubComponent? FindSubComponentOwningField(LandingPageField field)
    {
        // Only sub-components are searched. Sections' own fields are never matched.
        foreach (var section in _doc.Sections)
            foreach (var sub in section.SubComponents)
                if (sub.Fields.Contains(field))
                    return sub;
        return null;
    }
    /// <summary>
    /// Returns the keys of all fields that should be updated when the given key changes.
    /// </summary>
    private static IEnumerable<string> GetRelatedFieldKeys(string fieldKey) =>
        fieldKey is "heading" or "headingColor"
            ? ["heading", "headingColor"]
            : [fieldKey];

    /// <summary>
    /// Gets the currently selected section or sub-component: its id, label, type,
    /// fields, and whether it is a section.
    /// </summary>
    private (string? Id, string Label, string TypeExtra, List<LandingPageField>? Fields, bool IsSection) GetSelectedEntity()
    {
        if (_selectedComponentId is null)
            return (null, "", "", null, false);

        // Sections are checked before sub-components. For sections, TypeExtra is the enum name of
        // SectionType.
        var section = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        if (section is not null)
        {
            return (section.Id, section.Label, section.SectionType.ToString(), section.Fields, true);
        }

        foreach (var sec in _doc.Sections)
        {
            // The first matching sub-component in document order wins.
            var sc = sec.SubComponents.FirstOrDefault(c => c.Id == _selectedComponentId);
            if (sc is not null)
            {
                return (sc.Id, sc.Label, sc.SubComponentType, sc.Fields, false);
            }
        }

        return (null, "", "", null, false);
    }

    #region Icon Picker
    /// <summary>
    /// Renders a click-to-activate drag slider with an inline numeric readout.
    /// Clicking the readout swaps it for an <c>&lt;input type=number&gt;</c> so
    /// the user can type an exact value — commit on change/blur/Enter, cancel on Escape.
    /// </summary>
    private RenderFragment RenderEditableSliderValue(
        string fieldKey,
        double currentValue,
        double min,
        double max,
        string unit,
        Action<double> onChanged)
    {
        return builder =>
        {
            if (_editingSliderField == fieldKey)
            {
                builder.OpenElement(0, "input");
                builder.AddAttribute(1, "type", "number");
                builder.AddAttribute(2, "class", "evnobex-lp-inline-num");
                builder.AddAttribute(3, "min", min.ToString(System.Globalization.CultureInfo.InvariantCulture));
                builder.AddAttribute(4, "max", max.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // The number is formatted with the "0" pattern, so the box shows the rounded
                // integer. The invariant culture keeps '.' as the decimal separator, which is what
                // an HTML number input expects.
                builder.AddAttribute(5, "value", currentValue.ToString("0", System.Globalization.CultureInfo.InvariantCulture));
                builder.AddAttribute(6, "autofocus", true);
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                {
                    // Input that cannot be parsed commits nothing, but edit mode still closes.
                    if (double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out var parsed))
                    {
                        // Typed values are clamped to the slider range. For example, with min 0
                        // and max 100, typing 150 commits 100. Math.Clamp throws if min is greater
                        // than max.
                        var clamped = Math.Clamp(parsed, min, max);
                        onChanged(clamped);
                    }
                    _editingSliderField = null;
                }));
                builder.AddAttribute(8, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, _ => _editingSliderField = null));
                builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
                {
                    // Escape leaves edit mode without calling onChanged.
                    if (e.Key == "Escape")
                        _editingSliderField = null;
                }));
                builder.CloseElement();
            }
            else
            {
                // The span branch uses sequence numbers 10–14, separate from the input's 0–9, so
                // Blazor's diff treats the two branches as different elements.
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "evnobex-lp-slider-value evnobex-lp-slider-value-clickable");
                builder.AddAttribute(12, "title", "Click to enter exact value");
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, () => _editingSliderField = fieldKey));
                // The readout is rounded for display. For example, 12.6 with unit "px" shows
                // "13px".
                builder.AddContent(14, $"{(int)Math.Round(currentValue)}{unit}");
                builder.CloseElement();
            }
        };
    }

    /// <summary>
    /// Builds (and caches) the flat catalog of icon class names exposed by
    /// <see cref="EvnobexIcons.Bootstrap"/> and <see cref="EvnobexIcons.FontAwesome"/>.
    /// Reflects over their public const string fields — so no icon has to be
    /// registered manually and the catalog stays in sync with the EvnobexIcons
    /// constants automatically.
    /// </summary>
    private static List<(string Category, string Name, string Value)> GetIconCatalog()
    {
        // The catalog is built once per process and then reused from the static cache.
        if (_iconCatalogCache is not null) return _iconCatalogCache;

        var list = new List<(string, string, string)>();

        void Harvest(Type t, string category)
        {
            // Only public const string fields with a non-blank value are collected.
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                // Together with IsInitOnly, this keeps only const fields and skips static readonly
                // ones. GetRawConstantValue works only on literals.
                if (!f.IsLiteral || f.IsInitOnly) continue;
                if (f.FieldType != typeof(string)) continue;
                var value = f.GetRawConstantValue() as string;
                if (string.IsNullOrWhiteSpace(value)) continue;
                list.Add((category, f.Name, value));
            }
        }

        // Bootstrap entries come first, then FontAwesome. A name found in both is kept twice, once
        // per category.
        Harvest(typeof(EvnobexIcons.Bootstrap), "Bootstrap");
        Harvest(typeof(EvnobexIcons.FontAwesome), "FontAwesome");

        _iconCatalogCache = list;
        return list;
    }

    private void OpenIconPicker(LandingPageField field)
    {
        // Field mode and setter mode are mutually exclusive. Each open clears the other target and
        // resets the filter.
        _iconPickerField = field;
        _iconPickerSetter = null;
        _iconPickerFilter = "";
        _showIconPicker = true;
    }

    /// <summary>
    /// Opens the icon picker in "setter" mode: the chosen icon class gets handed
    /// to <paramref name="setter"/> instead of being written into a
    /// LandingPageField value.
    /// </summary>
    private void OpenIconPickerForSetter(Action<string> setter)
    {
        _iconPickerField = null;
        _iconPickerSetter = setter;
        _iconPickerFilter = "";
        _showIconPicker = true;
    }

    private void CloseIconPicker()
    {
        _showIconPicker = false;
        _iconPickerField = null;
        _iconPickerSetter = null;
    }

    private void PickIcon(string cssClass)
    {
        // The field target takes precedence over the setter. The field path goes through
        // OnFieldChanged, which also raises the document-changed notification. Any follow-up for
        // the setter path is left to the setter itself.
        if (_iconPickerField is not null)
            OnFieldChanged(_iconPickerField, cssClass);
        else
            _iconPickerSetter?.Invoke(cssClass);
        // The picker closes after either target has been handled, which clears both targets.
        CloseIconPicker();
    }

    // Inline picker row: Browse button (opens modal) + clear button + tiny status.
    // Used for the sub-component `icon` field instead of a plain EvnobexTextInput.
    private RenderFragment RenderIconPickerField(LandingPageField field) => builder =>
    {
        int seq = 0;
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "evnobex-lp-icon-picker-row");

        builder.OpenElement(seq++, "button");
        builder.AddAttribute(seq++, "type", "button");
        builder.AddAttribute(seq++, "class", "evnobex-lp-icon-picker-btn");
        builder.AddAttribute(seq++, "disabled", ReadOnly);
        builder.AddAttribute(seq++, "title", "Browse icon library");
        builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () => OpenIconPicker(field)));
        builder.OpenComponent<EvnobexIcon>(seq++);
        // An empty or whitespace value shows a placeholder glyph and the "Choose icon" label, and
        // the clear button is left out.
        builder.AddAttribute(seq++, "Icon", string.IsNullOrWhiteSpace(field.Value) ? "bi bi-emoji-smile" : field.Value);
        builder.AddAttribute(seq++, "Size", 16);
        builder.CloseComponent();
        builder.AddContent(seq++, string.IsNullOrWhiteSpace(field.Value) ? " Choose icon" : " Change");
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(field.Value))
        {
            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "type", "button");
            builder.AddAttribute(seq++, "class", "evnobex-lp-icon-picker-clear");
            builder.AddAttribute(seq++, "disabled", ReadOnly);
            builder.AddAttribute(seq++, "title", "Remove icon");
            // Clearing stores an empty string, not null.
            builder.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, () => OnFieldChanged(field, "")));
            builder.AddContent(seq++, "✕");
            builder.CloseElement();
        }

        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "class", "evnobex-lp-icon-picker-cssval");
        builder.AddContent(seq++, string.IsNullOrWhiteSpace(field.Value) ? "(no icon)" : field.Value);
        builder.CloseElement();

        builder.CloseElement();
    };
    #endregion
    /// <summary>
    /// Renders a specialized editor control for a land page field based on its type.
    /// </summary>
    private RenderFragment RenderFieldEditor(LandingPageField field, string entityId) => builder =>
    {
        switch (field.FieldType)
        {
            case LandingPageFieldType.RichText:
                {
                    // WYSIWYG editing is done inline in the preview area (click-to-edit).
                    // Here we show a plain textarea editor for the rich text content.
                    var plainText = StripHtml(field.Value);
                    builder.OpenComponent<EvnobexTextArea>(0);
                    builder.AddAttribute(1, "Value", plainText);
                    builder.AddAttribute(2, "Disabled", ReadOnly);
                    builder.AddAttribute(3, "Placeholder", field.Placeholder ?? "Click in preview to edit");
                    builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) =>
                    {
                        // Wrap with original HTML tag so the .lp-rich-text CSS class persists
                        var wrapped = WrapInOriginalTag(val, field.Value);
                        OnFieldChanged(field, wrapped);
                    }));
                    builder.CloseComponent();
                    break;
                }

            case LandingPageFieldType.PlainText:
                // A PlainText field whose key is "icon" gets the icon picker instead of a text
                // box.
                if (field.Key == "icon")
                {
                    builder.AddContent(0, RenderIconPickerField(field));
                    break;
                }
                builder.OpenComponent<EvnobexTextInput>(0);
                builder.AddAttribute(1, "Value", field.Value);
                builder.AddAttribute(2, "Placeholder", field.Placeholder);
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                builder.CloseComponent();
                break;

            case LandingPageFieldType.TextArea:
                builder.OpenComponent<EvnobexTextArea>(0);
                builder.AddAttribute(1, "Value", field.Value);
                builder.AddAttribute(2, "Placeholder", field.Placeholder);
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                builder.CloseComponent();
                break;

            case LandingPageFieldType.Image:
                builder.OpenComponent<EvnobexTextInput>(0);
                builder.AddAttribute(1, "Value", field.Value);
                builder.AddAttribute(2, "Placeholder", field.Placeholder ?? "Image URL...");
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                builder.CloseComponent();

                // "From Library" picker — avoids dead-link image references when
                // the user remembers they uploaded an asset rather than typing
                // a URL from scratch. Reuses the app-level image library modal
                // (OpenImageLibrary). Unavailable entirely in read-only previews.
                if (!ReadOnly)
                {
                    // The field is captured so the library callback writes into this field even
                    // after the panel re-renders.
                    var capturedField = field;
                    builder.OpenElement(5, "button");
                    builder.AddAttribute(6, "type", "button");
                    builder.AddAttribute(7, "class", "evnobex-lp-img-from-lib-btn");
                    builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, () =>
                    {
                        OpenImageLibrary("prop-field", url =>
                        {
                            OnFieldChanged(capturedField, url);
                            // The library modal calls back outside a normal Blazor event handler,
                            // so a re-render is requested explicitly.
                            StateHasChanged();
                        });
                    }));
                    builder.AddMarkupContent(9, "<svg viewBox=\"0 0 16 16\" width=\"12\" height=\"12\" style=\"margin-right:4px\"><path d=\"M2 3h12v10H2z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\"/><circle cx=\"5.5\" cy=\"6.5\" r=\"1.2\" fill=\"currentColor\"/><path d=\"M2 11l3-3 2 2 3-4 4 5\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.2\" stroke-linejoin=\"round\"/></svg>From Library");
                    builder.CloseElement();

                    // Create / Edit button — opens the image editor for this
                    // entity's image field.
                    builder.OpenElement(13, "button");
                    builder.AddAttribute(14, "type", "button");
                    builder.AddAttribute(15, "class", "evnobex-lp-img-from-lib-btn");
                    builder.AddAttribute(16, "title", string.IsNullOrWhiteSpace(capturedField.Value) ? "Create image…" : "Edit image…");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => OpenImageEditorForEntity(entityId, capturedField.Key)));
                    builder.AddMarkupContent(18, "<svg viewBox=\"0 0 16 16\" width=\"12\" height=\"12\" style=\"margin-right:4px\"><path d=\"M11.5 1.5l3 3-9 9H2.5v-3l9-9z\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\" stroke-linejoin=\"round\"/><path d=\"M9.5 3.5l3 3\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\"/></svg>");
                    builder.AddContent(19, string.IsNullOrWhiteSpace(capturedField.Value) ? "Create" : "Edit");
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(field.Value))
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "evnobex-lp-image-preview");
                    // The URL is attribute-encoded because it is placed into raw markup rather
                    // than set through a component attribute.
                    builder.AddMarkupContent(12, $"<img src=\"{System.Web.HttpUtility.HtmlAttributeEncode(field.Value)}\" alt=\"Preview\" />");
                    builder.CloseElement();
                }
                break;

            case LandingPageFieldType.Link:
                builder.OpenComponent<EvnobexTextInput>(0);
                builder.AddAttribute(1, "Value", field.Value);
                builder.AddAttribute(2, "Placeholder", field.Placeholder ?? "https://...");
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                builder.CloseComponent();
                break;

            case LandingPageFieldType.Color:
                builder.OpenComponent<EvnobexColorSelector>(0);
                builder.AddAttribute(1, "Value", field.Value);
                builder.AddAttribute(2, "ShowAlpha", true);
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                if (_paletteColorList is not null)
                    builder.AddAttribute(5, "PaletteColors", _paletteColorList);
                builder.CloseComponent();
                break;

            case LandingPageFieldType.Number:
                // The slider is used only when a Max is set. Otherwise a free numeric input is
                // used. Min defaults to 0 and Step to 1.
                if (field.Max.HasValue)
                {
                    // A value that does not parse as an integer falls back to Min. For example,
                    // "12.5" or "" shows Min, or 0 when Min is unset.
                    var sliderVal = int.TryParse(field.Value, out var n) ? (double)n : (double)(field.Min ?? 0);
                    builder.OpenComponent<EvnobexSlider>(0);
                    builder.AddAttribute(1, "Min", (double)(field.Min ?? 0));
                    builder.AddAttribute(2, "Max", (double)field.Max.Value);
                    builder.AddAttribute(3, "Step", (double)(field.Step ?? 1));
                    builder.AddAttribute(4, "Value", sliderVal);
                    builder.AddAttribute(5, "Disabled", ReadOnly);
                    builder.AddAttribute(6, "ShowValue", true);
                    builder.AddAttribute(7, "ShowLabels", true);
                    builder.AddAttribute(8, "ValueFormat", "0");
                    builder.AddAttribute(9, "Size", EvnobexComponentSize.Small);
                    builder.AddAttribute(10, "OnValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                        OnFieldChanged(field, ((int)Math.Round(v)).ToString(CultureInfo.InvariantCulture))));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<EvnobexNumericInput>(0);
                    builder.AddAttribute(1, "Value", ParseDecimal(field.Value));
                    builder.AddAttribute(2, "Disabled", ReadOnly);
                    // Decimals are stored in invariant culture, so the separator is always '.'.
                    builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal val) => OnFieldChanged(field, val.ToString(CultureInfo.InvariantCulture))));
                    builder.CloseComponent();
                }
                break;

            case LandingPageFieldType.Dropdown:
                var options = field.DropdownOptions ?? new List<string>();

                // Three-value dropdowns that are exactly the canonical alignment set
                // (Left/Center/Right) render as a 3-button icon group instead — single
                // click target per option with a clear visual indicator of the
                // selected alignment. Other dropdowns (3 items but with different
                // labels) and >3-item dropdowns stay as the standard select.
                if (options.Count == 3
                    && options[0].Equals("Left", StringComparison.OrdinalIgnoreCase)
                    && options[1].Equals("Center", StringComparison.OrdinalIgnoreCase)
                    && options[2].Equals("Right", StringComparison.OrdinalIgnoreCase))
                {
                    builder.AddContent(0, RenderAlignmentIconGroup(field));
                    break;
                }

                builder.OpenComponent<EvnobexDropdown>(0);
                builder.AddAttribute(1, "Items", options);
                builder.AddAttribute(2, "Value", field.Value);
                builder.AddAttribute(3, "Disabled", ReadOnly);
                builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string val) => OnFieldChanged(field, val)));
                builder.CloseComponent();
                break;
        }
    };

    /// <summary>
    /// 3-button alignment icon group for dropdowns whose options are exactly
    /// Left | Center | Right. Each button is a EvnobexButton with an icon glyph
    /// (align-left / align-center / align-right bootstrap icons) and an
    /// "active" treatment when it matches <paramref name="field"/>'s current
    /// value.
    /// </summary>
    private RenderFragment RenderAlignmentIconGroup(LandingPageField field) => builder =>
    {
        var labels = new[] { "Left", "Center", "Right" };
        var icons = new[] { EvnobexIcons.Bootstrap.AlignLeft, EvnobexIcons.Bootstrap.AlignCenter, EvnobexIcons.Bootstrap.AlignRight };
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-lp-align-group");
        builder.AddAttribute(2, "role", "group");
        for (int i = 0; i < labels.Length; i++)
        {
            var label = labels[i];
            var icon = icons[i];
            // The comparison is case-insensitive. A null or unmatched value leaves every button
            // inactive.
            var active = string.Equals(field.Value, label, StringComparison.OrdinalIgnoreCase);
            builder.OpenComponent<EvnobexButton>(10 + i);
            builder.AddAttribute(11, "Variant", active ? EvnobexButtonVariant.Filled : EvnobexButtonVariant.Outlined);
            builder.AddAttribute(12, "Size", EvnobexComponentSize.Small);
            builder.AddAttribute(13, "Icon", icon);
            // EvnobexButton has no title or disabled state; read-only leaves the click without effect.
            builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create(this, () => { if (!ReadOnly) OnFieldChanged(field, label); }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Gets the icon glyph for a sub-component type (used in layout tree).
    /// </summary>
    private string GetSubComponentIcon(string subComponentType) => subComponentType switch
    {
        "FeatureCard" => "⚡",
        "TestimonialCard" => "💬",
        "PricingTier" => "💰",
        "CarouselItem" => "🖼",
        "Button" => "🔗",
        "Text" => "T",
        "Grid" => "▦",
        _ => "📦"
    };

    /// <summary>
    /// Gets the icon text for a palette component.
    /// </summary>
    private static string GetPaletteIcon(LandingPageComponentType type) => type switch
    {
        LandingPageComponentType.Header => "⭐",
        LandingPageComponentType.Features => "✨",
        LandingPageComponentType.Content => "✏",
        LandingPageComponentType.ImageText => "🖼",
        LandingPageComponentType.Testimonials => "💬",
        LandingPageComponentType.Pricing => "💰",
        LandingPageComponentType.Contact => "✉",
        LandingPageComponentType.Footer => "━",
        LandingPageComponentType.Carousel => "🎞",
        LandingPageComponentType.Custom => "⚙",
        LandingPageComponentType.FeatureCard => "⚡",
        LandingPageComponentType.TestimonialCard => "💬",
        LandingPageComponentType.PricingTier => "💰",
        LandingPageComponentType.CarouselItem => "🖼",
        LandingPageComponentType.Button => "🔗",
        LandingPageComponentType.Text => "T",
        LandingPageComponentType.Image => "🖼",
        LandingPageComponentType.Grid => "▦",
        _ => "📦"
    };

    /// <summary>
    /// Returns true if the currently selected section is a valid parent for the given sub-component type.
    /// </summary>
    private bool IsSubComponentDropTarget(LandingPageComponentDescriptor desc)
    {
        // Must have a selected section or sub-component
        if (_selectedComponentId is null)
            return false;

        // validParent: null means works in any section
        if (desc.ValidParentType is null)
            return true;

        // Find the selected section
        var selectedSection = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);

        // If a sub-component is selected, check its parent section
        if (selectedSection is null)
        {
            foreach (var sec in _doc.Sections)
            {
                if (sec.SubComponents.Any(sc => sc.Id == _selectedComponentId))
                {
                    selectedSection = sec;
                    break;
                }
            }
        }

        // A selected id that matches no section and no sub-component is not a valid target.
        if (selectedSection is null)
            return false;

        // Only sections whose type matches the descriptor's ValidParentType accept the element.
        return selectedSection.SectionType == desc.ValidParentType.Value;
    }

    /// <summary>
    /// Adds a new section from the palette (used by click-to-add).
    /// </summary>
    private void AddSectionFromPalette(LandingPageComponentType type)
    {
        if (ReadOnly)
            return;

        // The new order is one more than the current maximum, not the count, so existing gaps are
        // kept. For example, orders 0, 1, 5 give 6, and an empty page gives 0.
        var order = _doc.Sections.Count > 0 ? _doc.Sections.Max(s => s.Order) + 1 : 0;
        var section = LandingPageTemplates.CreateSectionFromType(type, order);

        // Translate untouched English placeholders to the active language.
        TranslateNewSectionLabel(section);
        foreach (var sub in section.SubComponents)
        {
            TranslateNewSubComponentLabel(sub);
        }

        // The insert index is the current count, which always appends the section at the end.
        var cmd = new LpAddSectionCommand(section, _doc.Sections.Count);
        _undoRedo.Execute(cmd, _doc);

        _selectedComponentId = section.Id;
        _selectedSectionId = section.Id;
        _selectedSection = section;
        // The section is expanded in the layout tree only when it has sub-components to show.
        if (section.SubComponents.Count > 0)
            _expandedSections.Add(section.Id);
        NotifyDocumentChanged();
    }

    /// <summary>
    /// Adds a sub-component from the palette to the currently selected section.
    /// </summary>
    private void AddSubComponentFromPalette(LandingPageComponentType type)
    {
        if (ReadOnly)
            return;

        // Find selected section
        var section = _doc.Sections.FirstOrDefault(s => s.Id == _selectedComponentId);
        if (section is null)
        {
            // Check if a sub-component is selected, find its parent
            foreach (var sec in _doc.Sections)
            {
                if (sec.SubComponents.Any(sc => sc.Id == _selectedComponentId))
                {
                    section = sec;
                    break;
                }
            }
        }

        if (section is null)
            return;

        // For example, sub-component orders 0 and 2 give 3. With no sub-components the new one
        // gets 0.
        var maxOrder = section.SubComponents.Count > 0
            ? section.SubComponents.Max(c => c.Order) + 1
            : 0;
        var subComponent = LandingPageTemplates.CreateSubComponentFromType(type, maxOrder);
        TranslateNewSubComponentLabel(subComponent);

        var cmd = new LpAddSubComponentCommand(section.Id, subComponent);
        _undoRedo.Execute(cmd, _doc);

        // The parent section is expanded so the new sub-component is visible once it is selected.
        _expandedSections.Add(section.Id);
        _selectedComponentId = subComponent.Id;
        NotifyDocumentChanged();
    }

    /// <summary>
    /// Handles drop from palette onto a section drop zone.
    /// </summary>
    private void OnPaletteDropOnSection(LandingPageSection targetSection)
    {
        // A section drop always appends at the end, whichever section was the target.
        if (_paletteDragType == "section")
        {
            AddSectionFromPalette(_paletteDragComponentType);
        }
        else if (_paletteDragType == "element")
        {
            _selectedSectionId = targetSection.Id;
            _selectedSection = targetSection;
            // AddSubComponentFromPalette finds its target section from _selectedComponentId, so
            // the selection must point at the drop target before the call.
            _selectedComponentId = targetSection.Id;
            AddSubComponentFromPalette(_paletteDragComponentType);
        }

        // The drag state is cleared on every drop, including unknown drag types. It is also
        // cleared when ReadOnly stops the add, although the selection change above still happens.
        _paletteDragType = null;
    }
}
