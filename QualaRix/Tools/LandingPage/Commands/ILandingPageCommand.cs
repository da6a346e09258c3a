namespace Evnobex.Components.Tools;

/// <summary>An undoable change to a landing-page document.</summary>
public interface ILandingPageCommand
{
    /// <summary>The English text shown in the history panel.</summary>
    string Description { get; }
    /// <summary>Resource key of a translated description, whose {0}, {1}… take DescriptionArgs.</summary>
    string? DescriptionKey { get; }
    /// <summary>Arguments of the translated description; "comp:Type" and "field:key|Label" are translated too.</summary>
    string[]? DescriptionArgs { get; }
    void Execute(LandingPageDocument doc);
    void Undo(LandingPageDocument doc);
}
