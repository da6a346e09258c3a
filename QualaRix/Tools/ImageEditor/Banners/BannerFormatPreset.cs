/*
 * Supplies a fixed catalogue of banner sizes, each pairing a display name with a pixel width,
 * height and category. GetPresets builds a new list of new objects on every call, so a caller can
 * sort, filter or edit what it receives without changing what the next caller gets.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// A named banner size offered when adding banners.
/// </summary>
public class BannerFormatPreset
{
    /// <summary>
    /// Label shown for the preset; it defaults to empty, but every built-in entry sets it.
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Width in pixels; the built-in widths run from 160 (Wide Skyscraper) to 1500 (Cover).
    /// </summary>
    public int Width { get; set; }
    /// <summary>
    /// Height in pixels; the built-in heights run from 50 (Mobile Banner) to 1920 (Story).
    /// </summary>
    public int Height { get; set; }
    /// <summary>
    /// Groups the presets: the first seven built-in entries are Display and the last six are
    /// Social.
    /// </summary>
    public BannerCategory Category { get; set; }

    /// <summary>The built-in sizes, as a new list each time.</summary>
    public static List<BannerFormatPreset> GetPresets() =>
    [
        new() { Name = "Leaderboard", Width = 728, Height = 90, Category = BannerCategory.Display },
        new() { Name = "Medium Rectangle", Width = 300, Height = 250, Category = BannerCategory.Display },
        new() { Name = "Large Rectangle", Width = 336, Height = 280, Category = BannerCategory.Display },
        new() { Name = "Wide Skyscraper", Width = 160, Height = 600, Category = BannerCategory.Display },
        new() { Name = "Half Page", Width = 300, Height = 600, Category = BannerCategory.Display },
        new() { Name = "Billboard", Width = 970, Height = 250, Category = BannerCategory.Display },
        new() { Name = "Mobile Banner", Width = 320, Height = 50, Category = BannerCategory.Display },
        new() { Name = "Square Post", Width = 1080, Height = 1080, Category = BannerCategory.Social },
        new() { Name = "Portrait Post", Width = 1080, Height = 1350, Category = BannerCategory.Social },
        new() { Name = "Story", Width = 1080, Height = 1920, Category = BannerCategory.Social },
        new() { Name = "Link Post", Width = 1200, Height = 630, Category = BannerCategory.Social },
        new() { Name = "Cover", Width = 1500, Height = 500, Category = BannerCategory.Social },
        new() { Name = "Video Thumbnail", Width = 1280, Height = 720, Category = BannerCategory.Social },
    ];
}
