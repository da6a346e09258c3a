namespace Evnobex.Components.Tools;

/// <summary>The groups of the rich-text editor's toolbar; combine them to choose which are shown.</summary>
[Flags]
public enum RteToolbarGroup
{
    UndoRedo = 1 << 0,
    TextFormat = 1 << 1,
    BlockFormat = 1 << 2,
    Lists = 1 << 3,
    Indentation = 1 << 4,
    FontFamily = 1 << 5,
    FontSize = 1 << 6,
    TextColor = 1 << 7,
    Alignment = 1 << 8,
    Media = 1 << 9,
    CleanFormat = 1 << 10,
    Export = 1 << 11,
    Import = 1 << 12,
    Fullscreen = 1 << 13,
    All = (1 << 14) - 1,
}
