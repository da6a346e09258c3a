namespace Evnobex.Components.Tools;

/// <summary>
/// The style of a web component held by the style copy/paste clipboard.
/// </summary>
public record WebComponentStyle(
    string BackgroundColor = "#ffffff",
    string BorderColor = "#cccccc",
    string TextColor = "#333333",
    string AccentColor = "#3b82f6",
    double BorderWidth = 1,
    double BorderRadius = 4,
    string BorderStyle = "solid",
    double FontSize = 14);
