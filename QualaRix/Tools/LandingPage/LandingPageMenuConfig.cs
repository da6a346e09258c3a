namespace Evnobex.Components.Tools;

/// <summary>A page's menu: its items, where it is shown, and its look.</summary>
public class LandingPageMenuConfig
{
    public List<LandingPageMenuItem> Items { get; set; } = new();
    /// <summary>Id of the page whose menu this page shows; null for its own.</summary>
    public string? MenuSourcePageId { get; set; }
    public LandingPageLayout Layout { get; set; } = LandingPageLayout.None;
    public MenuMobileMode MobileMode { get; set; } = MenuMobileMode.Hamburger;
    /// <summary>Preview width below which the mobile menu is used (320-1400).</summary>
    public int BreakpointPx { get; set; } = 768;
    public int WidthPx { get; set; } = 220;
    public int HeightPx { get; set; } = 56;
    public int PaddingPx { get; set; } = 8;
    public int MarginPx { get; set; }
    public int FontSizePx { get; set; } = 16;
    public int ItemLeftPaddingPx { get; set; }
    public int ActiveLeftPaddingPx { get; set; }
    public string? FontStyle { get; set; }
    public string? FontColor { get; set; }
    public string? BackgroundColor { get; set; }
    /// <summary>"Same tab" or "New tab".</summary>
    public string? LinkTarget { get; set; }
    public string? ActiveFontStyle { get; set; }
    public string? ActiveFontColor { get; set; }
    public string? ActiveBackgroundColor { get; set; }
    public bool Sticky { get; set; }
    public bool HeaderAboveLeftMenu { get; set; }
    /// <summary>Marks the item that links to the shown page.</summary>
    public bool ActiveHighlightEnabled { get; set; } = true;
}
