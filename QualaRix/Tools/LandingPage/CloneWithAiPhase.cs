namespace Evnobex.Components.Tools;

/// <summary>The step the Clone-with-AI dialog is on. Input is the zero value, so a new dialog starts there.</summary>
public enum CloneWithAiPhase
{
    Input,
    NoKey,
    Fetching,
    Analyzing,
    Review,
    Generating,
    Error,
}
