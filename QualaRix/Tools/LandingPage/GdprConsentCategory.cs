namespace Evnobex.Components.Tools;

/// <summary>Cookie categories a visitor can consent to; combined as flags.</summary>
[Flags]
public enum GdprConsentCategory
{
    Necessary = 1,
    Functional = 2,
    Analytics = 4,
    Marketing = 8,
}
