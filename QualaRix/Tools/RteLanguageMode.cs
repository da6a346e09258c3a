namespace Evnobex.Components.Tools;

/// <summary>Whether the rich-text editor keeps content per language, and what a translation does.</summary>
public enum RteLanguageMode
{
    /// <summary>One content, no language controls.</summary>
    None,

    /// <summary>A translation replaces what the editor shows: it switches to the target language.</summary>
    OneShot,

    /// <summary>Content is kept per language; a translation is stored for its language and the editor stays where it is.</summary>
    MultiLanguage,
}
