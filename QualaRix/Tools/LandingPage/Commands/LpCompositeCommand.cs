/*
 * Groups commands into one undoable history step. Execute runs them in list order and Undo runs
 * them in reverse, so each command is undone against the state it left behind.
 */
namespace Evnobex.Components.Tools;

/// <summary>Several commands as one history step; undo runs them backwards.</summary>
public class LpCompositeCommand(string description, List<ILandingPageCommand> commands, string descriptionKey) : ILandingPageCommand
{
    public string Description => description;
    public string? DescriptionKey => descriptionKey;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc)
    {
        foreach (var command in commands) command.Execute(doc);
    }

    public void Undo(LandingPageDocument doc)
    {
        // Going backwards matters when later commands depend on earlier ones, such as an edit of
        // an item an earlier command added.
        for (var i = commands.Count - 1; i >= 0; i--) commands[i].Undo(doc);
    }
}
