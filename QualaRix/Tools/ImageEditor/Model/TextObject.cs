namespace Evnobex.Components.Tools;

/// <summary>
/// A text box; it can follow a path (<see cref="AttachedPathId"/> is that path's Id in "N" format) or fit its text to the box.
/// </summary>
public class TextObject : EditorObject
{
    public override string ObjectType => "text";
    public string Text { get; set; } = "Text";
    public string FontFamily { get; set; } = "sans-serif";
    public double FontSize { get; set; } = 24;
    public string FontWeight { get; set; } = "normal";
    public string FontStyle { get; set; } = "normal";
    public string? Color { get; set; } = "#000000";
    public string TextAlign { get; set; } = "left";
    /// <summary>Where a web font was loaded from; null for generic families.</summary>
    public string? FontUrl { get; set; }
    public string? AttachedPathId { get; set; }
    public double PathTextOffset { get; set; }
    public bool PathTextReverse { get; set; }
    public bool AutoFitText { get; set; }
}
