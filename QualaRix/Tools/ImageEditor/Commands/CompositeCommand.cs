namespace Evnobex.Components.Tools;

/// <summary>
/// Several commands as one history step: run in order, undone in reverse.
/// </summary>
public class CompositeCommand(string description, List<IEditorCommand> commands) : IEditorCommand
{
    public string Description { get; } = description;
    public List<IEditorCommand> Commands { get; } = commands;

    public void Execute(EditorDocument doc)
    {
        foreach (var command in Commands) command.Execute(doc);
    }

    public void Undo(EditorDocument doc)
    {
        for (int i = Commands.Count - 1; i >= 0; i--) Commands[i].Undo(doc);
    }
}
