namespace Evnobex.Services.DocumentExport.PdfModel;

/// <summary>An A4 page (in points, y growing upwards) with 50 pt margins and the drawing on it.</summary>
public class PdfPage
{
    public float Width { get; } = 595.28f;
    public float Height { get; } = 841.89f;
    public float MarginTop { get; } = 50f;
    public float MarginBottom { get; } = 50f;
    public float MarginLeft { get; } = 50f;
    public float MarginRight { get; } = 50f;
    public float ContentWidth => Width - MarginLeft - MarginRight;
    public PdfContentStream ContentStream { get; } = new();
}
