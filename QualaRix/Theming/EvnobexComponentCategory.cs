namespace Evnobex.Components.Theming;

/// <summary>The group a themable component is listed under.</summary>
public enum EvnobexComponentCategory
{
    Inputs,
    Selection,
    DateInput,
    Progress,
    Image,
    Layout,
    Tools,
    AI,
    Charts
}
