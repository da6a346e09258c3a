namespace Evnobex.Components.Tools;

/// <summary>
/// Whether the browser loaded a web font, and the URL it came from.
/// </summary>
public class FontLoadResult
{
    public bool Success { get; set; }
    public string? Url { get; set; }
}
