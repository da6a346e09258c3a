namespace Evnobex.Components.Tools;

/// <summary>
/// A .bpti project file: camel-case JSON with the layers, and the images, masks and web fonts they use (base64 or URL by id or family).
/// </summary>
public class BptiDocument
{
    public string Version { get; set; } = "";
    public string? CreatedWithVersion { get; set; }
    public double CanvasWidth { get; set; }
    public double CanvasHeight { get; set; }
    public string BackgroundColor { get; set; } = "#ffffff";
    public Dictionary<string, string> WebFonts { get; set; } = new();
    public Dictionary<string, string> Images { get; set; } = new();
    public Dictionary<string, string> Masks { get; set; } = new();
    public List<BptiGroup> Groups { get; set; } = new();
    public List<BptiLayer> Layers { get; set; } = new();
}
