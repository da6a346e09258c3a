using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Controls;

/// <summary>
/// Marker on a <see cref="EvnobexMap"/>. Must be placed inside a <see cref="EvnobexMap"/> component.
///
/// Supports these content types:
///   1. Custom icon: set <see cref="IconUrl"/> + <see cref="IconSize"/>.
///   2. Icon font glyph: set <see cref="IconCssClass"/> (and optionally <see cref="IconColor"/>).
///   3. Default marker: omit both.
///
/// Shows a popup on click when <see cref="PopupHtml"/> is set,
/// or rich popup content when <see cref="ChildContent"/> is set.
/// </summary>
public class EvnobexMapMarker : ComponentBase, IDisposable
{
    /// <summary>Marker position as a <see cref="EvnobexLatLng"/> record.</summary>
    [Parameter] public EvnobexLatLng Position { get; set; } = new(0, 0);

    /// <summary>Marker title / accessible name (shown as browser tooltip).</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Allow the user to drag this marker. Default false.</summary>
    [Parameter] public bool Draggable { get; set; }

    /// <summary>
    /// URL or data-URI of a custom marker icon (SVG recommended).
    /// Example: <c>"/icons/pin.svg"</c> or a generated data URI.
    /// </summary>
    [Parameter] public string? IconUrl { get; set; }

    /// <summary>[Width, Height] in pixels of the custom icon.</summary>
    [Parameter] public int[]? IconSize { get; set; }

    /// <summary>
    /// CSS class on the icon element of the marker.
    /// Works with any icon font CSS: <c>bi bi-flag-fill</c>, <c>fa fa-car</c>, <c>material-icons</c>, etc.
    /// </summary>
    [Parameter] public string? IconCssClass { get; set; }

    /// <summary>
    /// Colour of the icon symbol (CSS colour value, e.g. <c>"red"</c>, <c>"#e53935"</c>, <c>"rgb(255,0,0)"</c>).
    /// </summary>
    [Parameter] public string? IconColor { get; set; }

    /// <summary>Font size in pixels for icon content. Default 24.</summary>
    [Parameter] public int IconFontSize { get; set; } = 24;

    /// <summary>
    /// Child content shown in the popup when clicked (rich HTML/Blazor content).
    /// Use this to render Blazor components in the popup.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional HTML content shown in a tooltip on hover.</summary>
    [Parameter] public string? TooltipHtml { get; set; }

    /// <summary>Tooltip fragment shown on hover.</summary>
    [Parameter] public RenderFragment? Tooltip { get; set; }

    /// <summary>
    /// Content shown in a popup when the marker is clicked.
    /// Use <see cref="ChildContent"/> instead when you need Blazor components.
    /// </summary>
    [Parameter] public string? PopupHtml { get; set; }

    /// <summary>Background colour for marker popups.</summary>
    [Parameter] public string? PopupBackgroundColor { get; set; }

    /// <summary>Border colour for marker popups.</summary>
    [Parameter] public string? PopupBorderColor { get; set; }

    /// <summary>Border radius for marker popups.</summary>
    [Parameter] public string? PopupBorderRadius { get; set; }

    /// <summary>Border width for marker popups.</summary>
    [Parameter] public string? PopupBorderWidth { get; set; }

    /// <summary>Maximum popup width for marker popups.</summary>
    [Parameter] public string? PopupMaxWidth { get; set; }

    /// <summary>Fires when the marker is clicked.</summary>
    [Parameter] public EventCallback<EvnobexLatLng> OnClick { get; set; }

    /// <summary>Fires when the marker position changes.</summary>
    [Parameter] public EventCallback<EvnobexLatLng> PositionChanged { get; set; }

    /// <summary>Fires when a drag ends; includes the final dropped position.</summary>
    [Parameter] public EventCallback<EvnobexLatLng> OnMarkerReleased { get; set; }

    /// <summary>Cascading reference to the parent <see cref="EvnobexMap"/>.</summary>
    [CascadingParameter] public EvnobexMap? ParentMap { get; set; }

    /// <summary>
    /// Unique per instance, so markers that share a position or title still get distinct ids; the N
    /// format leaves out hyphens.
    /// </summary>
    internal string MarkerId { get; } = $"evnobex-marker-{Guid.NewGuid():N}";
    /// <summary>
    /// Last Position seen from the parent, used to tell a real parameter change apart from a
    /// re-render that passes the same value.
    /// </summary>
    private EvnobexLatLng _prevPosition = new(0, 0);
    private EvnobexLatLng? _dragPosition;

    /// <summary>
    /// A position set by dragging takes precedence over the Position parameter until the parent
    /// supplies a different Position.
    /// </summary>
    internal EvnobexLatLng EffectivePosition => _dragPosition ?? Position;

    internal void SetDragPosition(EvnobexLatLng pos) => _dragPosition = pos;

    protected override void OnInitialized()
    {
        // Seeded here so the first OnParametersSet does not treat the initial Position as a
        // change.
        _prevPosition = Position;
        // Without a cascading EvnobexMap the marker is never registered and stays off any map.
        ParentMap?.AddMarker(this);
    }

    protected override void OnParametersSet()
    {
        if (Position != _prevPosition)
        {
            // A new Position from the parent overrides any position left by a drag; while the
            // parent keeps passing the same value, the dragged position stays in effect.
            _dragPosition = null;
            _prevPosition = Position;
        }
        // Called on every parameter set, not only when Position changes, so icon, popup and
        // tooltip changes also reach the map.
        ParentMap?.UpdateMarker(this);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Nothing is rendered when ChildContent is null; icon, tooltip and PopupHtml are not part
        // of this render tree.
        if (ChildContent is not null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "evnobex-map-marker-popup-content");
            __builder.AddAttribute(2, "data-marker-id", MarkerId);
            // Hidden in the page and tagged with MarkerId so the popup content can be found by
            // marker; without the id, popups of several markers could not be told apart.
            __builder.AddAttribute(3, "style", "display:none;");
            __builder.AddContent(4, ChildContent);
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Explicit implementation, so Dispose is only reachable through IDisposable; removes the
    /// marker so the map keeps no reference to it.
    /// </summary>
    void IDisposable.Dispose() => ParentMap?.RemoveMarker(this);
}
