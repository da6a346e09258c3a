/*
 * Undoable command that sets a section's CSS class string and its custom CSS together, so a single
 * undo restores both.
 */
namespace Evnobex.Components.Tools;

/// <summary>Sets a section's CSS classes and custom CSS.</summary>
public class LpChangeSectionCssCommand(string sectionId, string oldCssClass, string newCssClass, string oldCustomCss, string newCustomCss) : ILandingPageCommand
{
    public string Description => "Change section CSS";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => Set(doc, newCssClass, newCustomCss);

    public void Undo(LandingPageDocument doc) => Set(doc, oldCssClass, oldCustomCss);

    private void Set(LandingPageDocument doc, string cssClass, string customCss)
    {
        // The section is looked up on every call; if it is missing, both values stay unchanged.
        var section = LpCommandHelpers.FindSection(doc, sectionId);
        if (section == null) return;
        section.CssClass = cssClass;
        section.CustomCss = customCss;
    }
}
