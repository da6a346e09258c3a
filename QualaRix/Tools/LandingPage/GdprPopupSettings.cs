namespace Evnobex.Components.Tools;

/// <summary>Settings of a consent popup page: its categories, frameworks, placement, provider and button labels.</summary>
public class GdprPopupSettings
{
    public List<GdprCategoryConfig> Categories { get; set; } = new();
    /// <summary>The categories offered to the visitor; Necessary is always offered.</summary>
    public GdprConsentCategory EnabledCategories { get; set; } =
        GdprConsentCategory.Necessary | GdprConsentCategory.Analytics | GdprConsentCategory.Marketing;
    public GdprFrameworkBadge Frameworks { get; set; }
    /// <summary>Policy URL per framework, keyed by the GdprFrameworkBadge name.</summary>
    public Dictionary<string, string> FrameworkPolicyUrls { get; set; } = new();
    public GdprRenderLocation RenderLocation { get; set; } = GdprRenderLocation.BottomBanner;
    public GdprExternalProvider ExternalProvider { get; set; } = GdprExternalProvider.None;
    public string? ProviderConfigId { get; set; }
    public string? ProviderRegion { get; set; }
    /// <summary>Shows a button that reopens the popup after a choice.</summary>
    public bool ShowRevisitButton { get; set; } = true;
    /// <summary>Null labels use the English defaults ("Accept all", …).</summary>
    public string? AcceptAllLabel { get; set; }
    public string? RejectAllLabel { get; set; }
    public string? CustomizeLabel { get; set; }
    public string? SavePreferencesLabel { get; set; }
    /// <summary>Browser storage key of the visitor's choice.</summary>
    public string? StorageKey { get; set; } = "evnobex-consent-v1";
    /// <summary>Name of the DOM event raised when the choice changes.</summary>
    public string? ConsentEventName { get; set; } = "evnobex-consent-changed";

    /// <summary>
    /// One entry per category. Only Necessary is on by default, and it is locked: optional
    /// categories must start off.
    /// </summary>
    public static List<GdprCategoryConfig> DefaultCategories() =>
    [
        new() { Category = GdprConsentCategory.Necessary, Label = "Strictly necessary", DefaultEnabled = true, Locked = true,
                Description = "Needed for the site to work: security, load balancing and remembering your consent choice." },
        new() { Category = GdprConsentCategory.Functional, Label = "Functional",
                Description = "Remember your preferences, such as language and region." },
        new() { Category = GdprConsentCategory.Analytics, Label = "Analytics",
                Description = "Help us understand how visitors use the site, so we can improve it." },
        new() { Category = GdprConsentCategory.Marketing, Label = "Marketing",
                Description = "Used to show you relevant advertising on other sites." },
    ];
}
