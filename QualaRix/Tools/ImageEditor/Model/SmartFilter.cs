namespace Evnobex.Components.Tools;

/// <summary>
/// A non-destructive filter on a layer ("GaussianBlur", "Sharpen", "Noise", "Sepia" or "Vignette") with its parameters.
/// </summary>
public class SmartFilter
{
    public string Type { get; set; } = "";
    public Dictionary<string, object> Parameters { get; set; } = new();
    public bool Enabled { get; set; } = true;
    public double Opacity { get; set; } = 1.0;
    /// <summary>A canvas composite operation.</summary>
    public string BlendMode { get; set; } = "source-over";
}
