namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>
/// A run of text with one formatting, or a line break (<see cref="IsBreak"/>), or an image
/// (<see cref="ImageRelationshipId"/>). Colours are hex without "#". A "\n" in the text is a line break.
/// </summary>
public class DocxRun
{
    public string Text { get; set; } = "";
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public bool Underline { get; set; }
    public bool Strikethrough { get; set; }
    public bool Superscript { get; set; }
    public bool Subscript { get; set; }
    public bool IsBreak { get; set; }
    public string? Color { get; set; }

    /// <summary>The background colour, written as shading since Word's highlight takes named colours only.</summary>
    public string? HighlightColor { get; set; }
    public string? FontFamily { get; set; }

    /// <summary>The size in half-points, 0 for the style's.</summary>
    public int FontSizeHalfPoints { get; set; }
    public string? HyperlinkUrl { get; set; }
    public string? ImageRelationshipId { get; set; }
    public long ImageWidthEmu { get; set; }
    public long ImageHeightEmu { get; set; }
}
