namespace Evnobex.Components.Tools;

/// <summary>How the landing-page builder shows the page: editable, as visitors see it, or as a preview of the export.</summary>
public enum LandingPageMode
{
    Edit,
    View,
    Preview,
}
