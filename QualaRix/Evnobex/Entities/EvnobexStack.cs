namespace Evnobex.Entities;

/// <summary>A last-in-first-out list; enumeration gives the newest item first.</summary>
public class EvnobexStack<T> : Stack<T>
{
}
