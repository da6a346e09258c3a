/*
 * A Blazor component for editing a chart color palette. The user can start from a built-in palette
 * or a custom one, change how many colors it has, edit each swatch's hex value and label, and set
 * the palette's name and category. The result can be exported as JSON and copied to the clipboard.
 * Editing state lives in private fields. Each edit goes through a handler that updates those
 * fields and calls Emit, which clears any exported JSON and sends the parent a fresh copy of the
 * palette. The render tree is built by hand from that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evnobex.Components.Charts;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

// ── EvnobexChartColorGenerator ──────────────────────────────────────────────────

public class EvnobexChartColorGenerator : ComponentBase
{
    /// <summary>
    /// Shows the current choice in the base dropdown. Edits that can change the colors set it to
    /// "Custom".
    /// </summary>
    private string _selectedBase = "Default";
    private string _name = "Default";
    /// <summary>
    /// SetCount compares against this value to ignore requests that would not change the count.
    /// </summary>
    private int _count = 8;
    private EvnobexChartPaletteCategory _category;
    private List<EvnobexChartPaletteColor> _colors = new();
    /// <summary>
    /// An empty string means nothing has been exported, so the textarea is hidden.
    /// </summary>
    private string _exportedJson = "";
    /// <summary>
    /// Controls the "Copied!" indicator, which CopyJson sets and then clears.
    /// </summary>
    private bool _copied;

    /// <summary>
    /// Built once per type: every built-in palette name, with "Custom" appended as the last entry.
    /// </summary>
    private static readonly List<string> _baseOptions =
        EvnobexChartPalette.BuiltIns.Select(p => p.Name).Append("Custom").ToList();

    /// <summary>
    /// The enum names as strings for the category dropdown. The category callback parses them back
    /// with Enum.Parse.
    /// </summary>
    private static readonly List<string> _categoryOptions =
        Enum.GetNames<EvnobexChartPaletteCategory>().ToList();

    [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <summary>
    /// Falls back to the given text when there is no cascading app state or when T returns null.
    /// </summary>
    private string L(string key, string fallback) => EvnobexAppState?.T(key) ?? fallback;

    [Parameter] public EvnobexChartPalette? InitialPalette { get; set; }
    [Parameter] public EventCallback<EvnobexChartPalette> OnPaletteChanged { get; set; }

    protected override void OnInitialized()
    {
        // The seed's colors are rebuilt into a new list, so later edits replace entries in this
        // list and not the seed's.
        var seed = InitialPalette ?? EvnobexChartPalette.Default;
        // A built-in is matched by name only. Any other name puts the dropdown on "Custom".
        _selectedBase = EvnobexChartPalette.BuiltIns.Any(p => p.Name == seed.Name) ? seed.Name : "Custom";
        _name = seed.Name;
        _category = seed.Category;
        _colors = seed.Colors.Select(c => new EvnobexChartPaletteColor(c.Hex, c.Label)).ToList();
        // The count is at least 1 even when the seed has no colors.
        _count = Math.Max(1, _colors.Count);
    }

    /// <summary>
    /// Choosing "Custom", or a name no built-in has, only updates the dropdown. The colors stay as
    /// they are and nothing is emitted.
    /// </summary>
    private void OnBaseSelected(string name)
    {
        _selectedBase = name;
        if (name == "Custom") return;

        var palette = EvnobexChartPalette.BuiltIns.FirstOrDefault(p => p.Name == name);
        if (palette is null) return;

        _name = palette.Name;
        _category = palette.Category;
        _colors = palette.Colors.Select(c => new EvnobexChartPaletteColor(c.Hex, c.Label)).ToList();
        // The count is taken from the built-in's own color list, so it is not clamped here.
        _count = _colors.Count;
        Emit();
    }

    /// <summary>
    /// Clamps the request to 1..64 first, so 0 becomes 1 and 70 becomes 64.
    /// </summary>
    private void SetCount(int count)
    {
        count = Math.Max(1, Math.Min(64, count));
        if (count == _count) return;
        _count = count;

        if (_colors.Count > count)
        {
            // Shrinking keeps the first entries and drops the rest.
            _colors = _colors.Take(count).ToList();
        }
        else
        {
            // Pad by cycling through the existing colors
            var source = _colors.Count > 0 ? _colors.ToList() : EvnobexChartPalette.Default.Colors;
            // The source is snapshotted with ToList so indexing isn't affected by the adds below.
            // If the list is empty, Default's colors are used instead.
            while (_colors.Count < count)
            {
                // With colors A, B, C and a count of 7, positions 3 to 6 take source[0], [1], [2],
                // [0], giving A, B, C, A.
                var seed = source[_colors.Count % source.Count];
                _colors.Add(new EvnobexChartPaletteColor(seed.Hex, seed.Label));
            }
        }

        _selectedBase = "Custom"; // count changed → no longer matches a built-in
        Emit();
    }

    /// <summary>
    /// An out-of-range index is ignored. The entry is replaced with a new color that keeps its
    /// label.
    /// </summary>
    private void UpdateColor(int index, string hex)
    {
        if (index < 0 || index >= _colors.Count) return;
        _colors[index] = new EvnobexChartPaletteColor(hex, _colors[index].Label);
        _selectedBase = "Custom";
        Emit();
    }

    private void UpdateLabel(int index, string label)
    {
        if (index < 0 || index >= _colors.Count) return;
        // A blank or whitespace label is stored as null. The swatch input renders null as an empty
        // string.
        _colors[index] = new EvnobexChartPaletteColor(_colors[index].Hex, string.IsNullOrWhiteSpace(label) ? null : label);
        Emit();
    }

    /// <summary>
    /// Copies every color, so the palette handed out is not tied to later edits of _colors.
    /// </summary>
    private EvnobexChartPalette CurrentPalette() => new()
    {
        Name = _name,
        Category = _category,
        Colors = _colors.Select(c => new EvnobexChartPaletteColor(c.Hex, c.Label)).ToList(),
    };

    private void Emit()
    {
        // Any edit makes an earlier export stale, so the JSON and the copied flag are reset.
        _exportedJson = "";
        _copied = false;
        if (OnPaletteChanged.HasDelegate)
            OnPaletteChanged.InvokeAsync(CurrentPalette());
    }

    /// <summary>
    /// Setting _exportedJson to a non-empty value makes the read-only textarea appear on the next
    /// render.
    /// </summary>
    private void ExportJson()
    {
        _exportedJson = CurrentPalette().ToJson();
        _copied = false;
    }

    private async Task CopyJson()
    {
        // Exports first if nothing has been exported yet, so Copy works without pressing Export.
        if (string.IsNullOrEmpty(_exportedJson)) ExportJson();
        // If the clipboard call throws, the empty catch swallows it. _copied stays false and no
        // indicator appears.
        try
        {
            // Calls the browser's navigator.clipboard.writeText through JS interop.
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", _exportedJson);
            _copied = true;
            // Explicit re-renders are needed because the state changes in the middle of the
            // handler. The indicator shows for about 2 seconds and is then hidden again.
            StateHasChanged();
            await Task.Delay(2000);
            _copied = false;
            StateHasChanged();
        }
        catch { }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer's diff can match elements
    /// between renders. The swatch loop reuses 51 to 61 on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "evnobex-chart-color-generator");

        // ── Config row ──
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "evnobex-ccg-toolbar");

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "evnobex-ccg-field");
        __builder.OpenElement(6, "label");
        __builder.AddAttribute(7, "class", "form-label");
        __builder.AddContent(8, L("ChartColorGenerator_BasePalette", "Base palette"));
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n            ");
        __builder.OpenComponent<EvnobexDropdown>(10);
        __builder.AddComponentParameter(11, "Items", _baseOptions);
        __builder.AddComponentParameter(12, "Value", _selectedBase);
        // Picking a base palette goes through OnBaseSelected, which copies that built-in's colors.
        __builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, OnBaseSelected));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\n        ");

        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "evnobex-ccg-field");
        __builder.OpenElement(17, "label");
        __builder.AddAttribute(18, "class", "form-label");
        __builder.AddContent(19, L("ChartColorGenerator_Count", "Color count"));
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\n            ");
        __builder.OpenComponent<EvnobexNumericInput>(21);
        __builder.AddComponentParameter(22, "Value", (decimal)_count);
        // The decimal is cast to int, which truncates (3.7 becomes 3). SetCount then clamps the
        // result.
        __builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal v) => SetCount((int)v)));
        __builder.AddComponentParameter(24, "Validation", NumericValidation.Integer);
        __builder.AddComponentParameter(25, "Step", (decimal?)1m);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\n        ");

        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "evnobex-ccg-field");
        __builder.OpenElement(29, "label");
        __builder.AddAttribute(30, "class", "form-label");
        __builder.AddContent(31, L("ChartColorGenerator_PaletteName", "Palette name"));
        __builder.CloseElement();
        __builder.AddMarkupContent(32, "\n            ");
        __builder.OpenComponent<EvnobexTextInput>(33);
        __builder.AddComponentParameter(34, "Placeholder", "My Palette");
        __builder.AddComponentParameter(35, "Value", _name);
        // Renaming emits the change but leaves the base dropdown's value unchanged.
        __builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => { _name = __value; Emit(); }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(37, "\n        ");

        __builder.OpenElement(38, "div");
        __builder.AddAttribute(39, "class", "evnobex-ccg-field");
        __builder.OpenElement(40, "label");
        __builder.AddAttribute(41, "class", "form-label");
        __builder.AddContent(42, L("ChartColorGenerator_Category", "Category"));
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\n            ");
        __builder.OpenComponent<EvnobexDropdown>(44);
        __builder.AddComponentParameter(45, "Items", _categoryOptions);
        __builder.AddComponentParameter(46, "Value", _category.ToString());
        // The dropdown offers only names from _categoryOptions, so each value it sends parses back
        // to an enum member.
        __builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { _category = Enum.Parse<EvnobexChartPaletteCategory>(v); Emit(); }));
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.AddMarkupContent(48, "\n\n    ");

        // ── Swatches ──
        __builder.OpenElement(49, "div");
        __builder.AddAttribute(50, "class", "evnobex-ccg-swatches");
        for (int i = 0; i < _colors.Count; i++)
        {
            // Copies the loop variable so each lambda captures its own index rather than the final
            // value of i.
            var index = i;
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "evnobex-ccg-swatch");
            __builder.OpenComponent<EvnobexColorSelector>(53);
            __builder.AddComponentParameter(54, "Value", _colors[index].Hex);
            __builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => UpdateColor(index, v)));
            __builder.AddComponentParameter(56, "Size", EvnobexComponentSize.Small);
            __builder.CloseComponent();
            __builder.AddMarkupContent(57, "\n                ");
            __builder.OpenComponent<EvnobexTextInput>(58);
            __builder.AddComponentParameter(59, "Value", _colors[index].Label ?? "");
            __builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => UpdateLabel(index, v)));
            __builder.AddComponentParameter(61, "Placeholder", L("ChartColorGenerator_LabelPlaceholder", "Label"));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(62, "\n\n    ");

        // ── JSON export ──
        __builder.OpenElement(63, "div");
        __builder.AddAttribute(64, "class", "evnobex-ccg-export");
        __builder.OpenElement(65, "div");
        __builder.AddAttribute(66, "class", "evnobex-ccg-export-actions");
        __builder.OpenComponent<EvnobexButton>(67);
        __builder.AddComponentParameter(68, "Text", L("ChartColorGenerator_Export", "Export JSON"));
        __builder.AddComponentParameter(69, "Size", EvnobexComponentSize.Small);
        __builder.AddComponentParameter(70, "Variant", EvnobexButtonVariant.Filled);
        __builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create(this, ExportJson));
        __builder.CloseComponent();
        __builder.AddMarkupContent(72, "\n            ");
        __builder.OpenComponent<EvnobexButton>(73);
        __builder.AddComponentParameter(74, "Text", L("ChartColorGenerator_Copy", "Copy"));
        __builder.AddComponentParameter(75, "Size", EvnobexComponentSize.Small);
        __builder.AddComponentParameter(76, "Variant", EvnobexButtonVariant.Outlined);
        __builder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create(this, CopyJson));
        __builder.CloseComponent();
        // Shown only while _copied is true, which lasts from a successful copy until CopyJson
        // clears it.
        if (_copied)
        {
            __builder.OpenElement(78, "span");
            __builder.AddAttribute(79, "class", "evnobex-ccg-copied");
            __builder.AddContent(80, L("ChartColorGenerator_Copied", "Copied!"));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // The textarea is rendered only after an export and disappears again on the next Emit.
        if (!string.IsNullOrEmpty(_exportedJson))
        {
            __builder.OpenElement(81, "textarea");
            __builder.AddAttribute(82, "class", "evnobex-ccg-json");
            __builder.AddAttribute(83, "rows", "10");
            __builder.AddAttribute(84, "readonly");
            __builder.AddContent(85, _exportedJson);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.AddMarkupContent(86, "\n\n");
        // The style block is emitted as raw markup after the root element on every render.
        __builder.AddMarkupContent(87, Styles);
    }

    /// <summary>
    /// Every rule targets classes with the evnobex-chart-color-generator or evnobex-ccg- prefix.
    /// Theme values come from CSS variables, each with a fallback default.
    /// </summary>
    private const string Styles = """
<style>
    .evnobex-chart-color-generator {
        background: var(--evnobex-color-bg, #fff);
        color: var(--evnobex-color-text, #212529);
        border: 1px solid var(--evnobex-color-border, #ced4da);
        border-radius: var(--evnobex-border-radius, 0.5rem);
        padding: 1rem;
    }

    .evnobex-ccg-toolbar {
        display: grid;
        grid-template-columns: repeat(auto-fit, minmax(min(200px, 100%), 1fr));
        gap: 0.75rem 1rem;
        margin-bottom: 1rem;
    }

    .evnobex-ccg-field {
        display: flex;
        flex-direction: column;
        gap: 0.25rem;
    }

    .evnobex-ccg-swatches {
        display: grid;
        grid-template-columns: repeat(auto-fill, minmax(min(180px, 100%), 1fr));
        gap: 0.5rem 0.75rem;
        padding: 0.75rem;
        background: var(--evnobex-color-bg-light, #f8f9fa);
        border-radius: var(--evnobex-border-radius, 0.5rem);
    }

    .evnobex-ccg-swatch {
        display: flex;
        align-items: center;
        gap: 0.5rem;
    }

    .evnobex-ccg-export {
        margin-top: 1rem;
        display: flex;
        flex-direction: column;
        gap: 0.5rem;
    }

    .evnobex-ccg-export-actions {
        display: flex;
        align-items: center;
        gap: 0.5rem;
    }

    .evnobex-ccg-copied {
        font-size: 0.82rem;
        color: var(--evnobex-color-primary, #2E7D32);
    }

    .evnobex-ccg-json {
        width: 100%;
        font-family: ui-monospace, SFMono-Regular, Menlo, Consolas, monospace;
        font-size: 0.78rem;
        padding: 0.5rem 0.75rem;
        border: 1px solid var(--evnobex-color-border, #ced4da);
        border-radius: var(--evnobex-border-radius, 0.5rem);
        background: var(--evnobex-color-bg, #fff);
        color: var(--evnobex-color-text, #212529);
        resize: vertical;
    }
</style>
""";
}
