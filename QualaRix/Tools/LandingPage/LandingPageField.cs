namespace Evnobex.Components.Tools;

/// <summary>A named value of a section or sub-component, with the editor it gets.</summary>
public class LandingPageField
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
    public LandingPageFieldType FieldType { get; set; }
    public string? Placeholder { get; set; }
    public int? Min { get; set; }
    /// <summary>Number fields with a Max get a slider, the others a numeric input.</summary>
    public int? Max { get; set; }
    public int? Step { get; set; }
    public List<string>? DropdownOptions { get; set; }
}
