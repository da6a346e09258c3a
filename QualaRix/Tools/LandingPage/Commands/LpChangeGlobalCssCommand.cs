/*
 * Undoable command that swaps the page's whole global CSS text between a stored old version and a
 * stored new version.
 */
namespace Evnobex.Components.Tools;

/// <summary>Replaces the page's global CSS.</summary>
public class LpChangeGlobalCssCommand(string oldCss, string newCss) : ILandingPageCommand
{
    public string Description => "Change page CSS";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    /// <summary>
    /// The whole text is replaced rather than patched, so the command must hold the complete
    /// previous CSS for undo.
    /// </summary>
    public void Execute(LandingPageDocument doc) => doc.GlobalCss = newCss;

    public void Undo(LandingPageDocument doc) => doc.GlobalCss = oldCss;
}
