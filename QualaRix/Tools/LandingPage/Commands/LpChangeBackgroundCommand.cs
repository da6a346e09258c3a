namespace Evnobex.Components.Tools;

/// <summary>Sets the page background to a copy of a snapshot; null means no background.</summary>
public class LpChangeBackgroundCommand(LandingPageBackgroundConfig? before, LandingPageBackgroundConfig? after) : ILandingPageCommand
{
    public string Description => "Change background";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => doc.Background = after?.Clone();

    public void Undo(LandingPageDocument doc) => doc.Background = before?.Clone();
}
