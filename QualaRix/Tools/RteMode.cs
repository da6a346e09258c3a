namespace Evnobex.Components.Tools;

/// <summary>How the rich-text editor shows itself.</summary>
public enum RteMode
{
    /// <summary>Edits in place with Quill's bubble theme: no toolbar of its own, a small one appears over a selection.</summary>
    InPlace,

    /// <summary>A boxed editor with the component's toolbar above it (Quill's snow theme).</summary>
    Widget,
}
