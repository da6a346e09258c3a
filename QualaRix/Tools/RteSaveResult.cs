namespace Evnobex.Components.Tools;

/// <summary>What the rich-text editor's OnSave callback receives.</summary>
public class RteSaveResult
{
}
