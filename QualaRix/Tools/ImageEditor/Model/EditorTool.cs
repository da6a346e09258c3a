namespace Evnobex.Components.Tools;

/// <summary>
/// The tools of the image editor's toolbar.
/// </summary>
public enum EditorTool
{
    Select,
    Pan,
    Lasso,
    PolygonalLasso,
    Marquee,
    MagicWand,
    Crop,
    Pencil,
    Eraser,
    PaintBucket,
    EyeDropper,
    ColorPicker,
    CloneStamp,
    Spray,
    Text,
    Pen,
    Calligraphy,
    Rectangle,
    Ellipse,
    Triangle,
    Line,
    Arrow,
    Gradient,
    WebComponent
}
