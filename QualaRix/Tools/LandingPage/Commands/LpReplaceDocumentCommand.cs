namespace Evnobex.Components.Tools;

/// <summary>
/// Replaces all sections of a page (applying a template, cloning a page), and its content theme when
/// one is given. The sections to restore are taken from the document when the command is made.
/// </summary>
public class LpReplaceDocumentCommand : ILandingPageCommand
{
    private readonly List<LandingPageSection> _newSections;
    private readonly List<LandingPageSection> _oldSections;
    private readonly string? _contentThemeId;
    private readonly string? _oldContentThemeId;

    /// <summary>The template ids only name where the sections come from; the document does not keep them.</summary>
    public LpReplaceDocumentCommand(
        string description,
        LandingPageDocument doc,
        List<LandingPageSection> newSections,
        string? templateId,
        string? oldTemplateId,
        string? contentThemeId,
        string? oldContentThemeId = null,
        string? descriptionResourceKey = null)
    {
        Description = description;
        DescriptionKey = descriptionResourceKey;
        _newSections = newSections;
        _oldSections = doc.Sections.ToList();
        _contentThemeId = contentThemeId;
        _oldContentThemeId = oldContentThemeId ?? doc.ContentThemeId;
    }

    public string Description { get; }
    public string? DescriptionKey { get; }
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc)
    {
        doc.Sections.Clear();
        doc.Sections.AddRange(_newSections);
        if (_contentThemeId != null) doc.ContentThemeId = _contentThemeId;
    }

    public void Undo(LandingPageDocument doc)
    {
        doc.Sections.Clear();
        doc.Sections.AddRange(_oldSections);
        if (_contentThemeId != null) doc.ContentThemeId = _oldContentThemeId;
    }
}
