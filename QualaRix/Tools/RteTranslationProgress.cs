namespace Evnobex.Components.Tools;

/// <summary>How far a translation in the rich-text editor has come, in chunks of the HTML.</summary>
public class RteTranslationProgress
{
    public int TotalChunks { get; set; }
    public int CompletedChunks { get; set; }
    public string TargetLanguage { get; set; } = "";
}
