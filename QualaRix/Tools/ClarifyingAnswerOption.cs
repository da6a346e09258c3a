namespace Evnobex.Components.Tools;

/// <summary>One selectable answer to a Clone-with-AI clarifying question.</summary>
public sealed record ClarifyingAnswerOption(string Id, string Text);
