namespace Evnobex.Components.Tools;

/// <summary>What a menu item points at.</summary>
public enum MenuLinkType
{
    Anchor,
    External,
    Page,
    JavaScript,
}
