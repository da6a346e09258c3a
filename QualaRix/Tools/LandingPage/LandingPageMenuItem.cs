namespace Evnobex.Components.Tools;

/// <summary>A menu entry. LinkTarget is the anchor, URL, page slug or JavaScript its LinkType calls for.</summary>
public class LandingPageMenuItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Label { get; set; } = "";
    /// <summary>Icon CSS classes, e.g. "bi bi-house".</summary>
    public string? Icon { get; set; }
    public MenuLinkType LinkType { get; set; } = MenuLinkType.Anchor;
    public string? LinkTarget { get; set; }
    /// <summary>The section or sub-component an anchor item is bound to.</summary>
    public string? LinkedComponentId { get; set; }
    public int Order { get; set; }
}
