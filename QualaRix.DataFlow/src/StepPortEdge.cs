namespace QualaRix.DataFlow;

/// <summary>The side of a step that a port sits on, as stored in <see cref="StepPort.Edge"/>.</summary>
public static class StepPortEdge
{
    public const int Top = 0;
    public const int Right = 1;
    public const int Bottom = 2;
    public const int Left = 3;
}
