namespace Evnobex.Services.DocumentExport.DocxModel;

/// <summary>A paragraph: its style, alignment, indent, left border, spacing, list numbering and runs.</summary>
public class DocxParagraph
{
    public string? StyleId { get; set; }

    /// <summary>OOXML justification ("center", "right", "both"); null keeps the style's.</summary>
    public string? Alignment { get; set; }
    public int IndentLeftTwips { get; set; }
    public DocxBorder? LeftBorder { get; set; }
    public int SpaceBeforeTwips { get; set; }
    public int SpaceAfterTwips { get; set; }

    /// <summary>The list's numId, 0 for none.</summary>
    public int NumberingId { get; set; }
    public int NumberingLevel { get; set; }
    public List<DocxRun> Runs { get; } = [];

    public DocxRun AddRun(string text)
    {
        var run = new DocxRun { Text = text };
        Runs.Add(run);
        return run;
    }

    public DocxRun AddStyledRun(string text, bool italic, string color)
    {
        var run = AddRun(text);
        run.Italic = italic;
        run.Color = color;
        return run;
    }
}
