/*
 * Undoable command that sets the content theme Id and the theme CSS as a pair, and restores the
 * old pair on undo.
 */
namespace Evnobex.Components.Tools;

/// <summary>Sets the page's content theme and its CSS.</summary>
public class LpChangeThemeCommand(string? oldThemeId, string? oldThemeCss, string? newThemeId, string? newThemeCss) : ILandingPageCommand
{
    public string Description => "Change theme";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc)
    {
        // Either value may be null, and nulls are written exactly as given.
        doc.ContentThemeId = newThemeId;
        doc.ContentThemeCss = newThemeCss;
    }

    public void Undo(LandingPageDocument doc)
    {
        doc.ContentThemeId = oldThemeId;
        doc.ContentThemeCss = oldThemeCss;
    }
}
