namespace Evnobex.Components.Tools;

/// <summary>
/// The history of a document. State n is the document after the first n commands; state 0 is the document before any of them.
/// </summary>
public class UndoRedoStack
{
    private readonly List<IEditorCommand> _undo = new();
    /// <summary>The next command to redo is last.</summary>
    private readonly List<IEditorCommand> _redo = new();

    /// <summary>The applied commands, oldest first.</summary>
    public IReadOnlyList<IEditorCommand> UndoHistory => _undo;
    /// <summary>The undone commands in the order they would be redone.</summary>
    public IEnumerable<IEditorCommand> RedoHistory => Enumerable.Reverse(_redo);
    public int UndoCount => _undo.Count;

    /// <summary>Runs a command and records it; anything that could be redone is dropped.</summary>
    public void Execute(IEditorCommand command, EditorDocument doc)
    {
        command.Execute(doc);
        Push(command);
    }

    /// <summary>Records a command whose change has already been made.</summary>
    public void Push(IEditorCommand command)
    {
        _undo.Add(command);
        _redo.Clear();
    }

    /// <summary>Undoes the last command and returns it, or null when there is nothing to undo.</summary>
    public IEditorCommand? Undo(EditorDocument doc)
    {
        if (_undo.Count == 0) return null;
        var command = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        command.Undo(doc);
        _redo.Add(command);
        return command;
    }

    /// <summary>Redoes the last undone command and returns it, or null when there is nothing to redo.</summary>
    public IEditorCommand? Redo(EditorDocument doc)
    {
        if (_redo.Count == 0) return null;
        var command = _redo[^1];
        _redo.RemoveAt(_redo.Count - 1);
        command.Execute(doc);
        _undo.Add(command);
        return command;
    }

    /// <summary>Undoes or redoes until the document is in state <paramref name="index"/> (clamped to the history).</summary>
    public void GoToState(int index, EditorDocument doc)
    {
        index = Math.Clamp(index, 0, _undo.Count + _redo.Count);
        while (_undo.Count > index) Undo(doc);
        while (_undo.Count < index) Redo(doc);
    }

    public void Clear()
    {
        _undo.Clear();
        _redo.Clear();
    }
}
