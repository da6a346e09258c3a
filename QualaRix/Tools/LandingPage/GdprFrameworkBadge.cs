namespace Evnobex.Components.Tools;

/// <summary>Privacy frameworks the consent popup shows a badge for; combined as flags.</summary>
[Flags]
public enum GdprFrameworkBadge
{
    DataPrivacyFramework = 1,
    IsoIec27701 = 2,
    IabTcf = 4,
    IcoUk = 8,
}
