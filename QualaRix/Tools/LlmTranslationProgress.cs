namespace Evnobex.Components.Tools;

/// <summary>How far <see cref="EvnobexLlmTranslator"/> has come: chunks done of all, and the percentage.</summary>
public class LlmTranslationProgress
{
    public float PercentComplete { get; set; }
    public int TotalChunks { get; set; }
    public int CompletedChunks { get; set; }
}
