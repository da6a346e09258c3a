/*
 * Canvas object holding the appearance and state of a mocked-up form control. ComponentType
 * selects the control, and the shared colour, border and font fields style it.
 */
namespace Evnobex.Components.Tools;

/// <summary>
/// A mock-up of a form control drawn on the canvas.
/// </summary>
public class WebComponentObject : EditorObject
{
    /// <summary>
    /// Matches the "webcomponent" Type string that BptiObject uses.
    /// </summary>
    public override string ObjectType => "webcomponent";
    public WebComponentType ComponentType { get; set; }
    public string Label { get; set; } = "";
    public string Placeholder { get; set; } = "";
    public string Value { get; set; } = "";
    /// <summary>
    /// Colours are stored as CSS hex strings.
    /// </summary>
    public string BackgroundColor { get; set; } = "#ffffff";
    public string BorderColor { get; set; } = "#cccccc";
    public string TextColor { get; set; } = "#333333";
    public string AccentColor { get; set; } = "#3b82f6";
    public double BorderWidth { get; set; } = 1;
    public double BorderRadius { get; set; } = 4;
    public string BorderStyle { get; set; } = "solid";
    public double FontSize { get; set; } = 14;
    /// <summary>Slider and progress value, 0–100.</summary>
    public double Progress { get; set; } = 50;
    public bool IsChecked { get; set; }
    /// <summary>
    /// Option labels for list-style controls; SelectedIndex starts at 0 even while this list is
    /// empty.
    /// </summary>
    public List<string> Options { get; set; } = new();
    public int SelectedIndex { get; set; }
}
