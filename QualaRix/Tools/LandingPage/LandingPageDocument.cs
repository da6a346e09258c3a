namespace Evnobex.Components.Tools;

/// <summary>One page of a project: its sections, metadata, menu, background, scripts and popup settings.</summary>
public class LandingPageDocument
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public LandingPageMetadata Metadata { get; set; } = new();
    public List<LandingPageSection> Sections { get; set; } = new();
    public LandingPageMenuConfig Menu { get; set; } = new();
    /// <summary>Null until the background is first enabled.</summary>
    public LandingPageBackgroundConfig? Background { get; set; }
    public LandingPageScriptConfig? Scripts { get; set; }
    public LandingPageBehavior Behavior { get; set; } = LandingPageBehavior.Page;
    public string GlobalCss { get; set; } = "";
    public string? ContentThemeId { get; set; }
    public string? ContentThemeCss { get; set; }
    /// <summary>True for a popup page that asks for cookie consent.</summary>
    public bool IsGdpr { get; set; }
    public GdprPopupSettings? Gdpr { get; set; }
    /// <summary>URL of a consent script hosted elsewhere, loaded by the exported page.</summary>
    public string? RemoteGdprUrl { get; set; }

    // Popup pages only.
    public string PopupSizeUnit { get; set; } = "px";
    public double PopupWidth { get; set; } = 600;
    public double PopupHeight { get; set; } = 400;
    public bool PopupWidthAuto { get; set; }
    public bool PopupHeightAuto { get; set; } = true;
    public int PopupBorderWidth { get; set; } = 1;
    public string? PopupBorderColor { get; set; }
    public int PopupBorderRadius { get; set; } = 8;
    public bool PopupIsModal { get; set; } = true;
    public bool PopupHideHeader { get; set; }
}
