namespace Evnobex.Components.Tools;

/// <summary>
/// The history of one page. State n is the document after the first n commands of History; state 0
/// is the document before any of them.
/// </summary>
public class LpUndoRedoStack
{
    private readonly List<ILandingPageCommand> _commands = new();

    /// <summary>Every recorded command, oldest first, the undone ones included.</summary>
    public IReadOnlyList<ILandingPageCommand> History => _commands;
    /// <summary>How many commands of History are applied.</summary>
    public int CurrentIndex { get; private set; }

    /// <summary>Runs a command and records it; undone commands are dropped.</summary>
    public void Execute(ILandingPageCommand command, LandingPageDocument doc)
    {
        command.Execute(doc);
        Push(command);
    }

    /// <summary>Records a command whose change has already been made.</summary>
    public void Push(ILandingPageCommand command)
    {
        _commands.RemoveRange(CurrentIndex, _commands.Count - CurrentIndex);
        _commands.Add(command);
        CurrentIndex = _commands.Count;
    }

    public void Undo(LandingPageDocument doc)
    {
        if (CurrentIndex == 0) return;
        CurrentIndex--;
        _commands[CurrentIndex].Undo(doc);
    }

    public void Redo(LandingPageDocument doc)
    {
        if (CurrentIndex == _commands.Count) return;
        _commands[CurrentIndex].Execute(doc);
        CurrentIndex++;
    }

    /// <summary>Undoes or redoes until the document is in state <paramref name="index"/> (clamped to the history).</summary>
    public void GoToState(int index, LandingPageDocument doc)
    {
        index = Math.Clamp(index, 0, _commands.Count);
        while (CurrentIndex > index) Undo(doc);
        while (CurrentIndex < index) Redo(doc);
    }
}
