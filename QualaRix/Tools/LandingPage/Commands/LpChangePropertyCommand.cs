namespace Evnobex.Components.Tools;

/// <summary>Sets a value through a setter; undo sets the old value back.</summary>
public class LpChangePropertyCommand<T> : ILandingPageCommand
{
    private readonly string _propertyName;
    private readonly T _oldValue;
    private readonly T _newValue;
    private readonly Action<T> _setter;

    /// <summary>The getter is not needed: the command only writes.</summary>
    public LpChangePropertyCommand(string propertyName, T oldValue, T newValue, Func<T> getter, Action<T> setter)
    {
        _propertyName = propertyName;
        _oldValue = oldValue;
        _newValue = newValue;
        _setter = setter;
    }

    public string Description => $"Change {_propertyName}";
    public string? DescriptionKey => null;
    public string[]? DescriptionArgs => null;

    public void Execute(LandingPageDocument doc) => _setter(_newValue);

    public void Undo(LandingPageDocument doc) => _setter(_oldValue);
}
