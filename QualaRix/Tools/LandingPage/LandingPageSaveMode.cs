namespace Evnobex.Components.Tools;

/// <summary>What saving a project does: raise OnSaveBptl, download the .bptl file, or both.</summary>
public enum LandingPageSaveMode
{
    Callback,
    Download,
    Both,
}
