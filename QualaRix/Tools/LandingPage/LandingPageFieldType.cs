namespace Evnobex.Components.Tools;

/// <summary>The editor a field gets in the property panel.</summary>
public enum LandingPageFieldType
{
    PlainText,
    Text,
    RichText,
    TextArea,
    Image,
    Link,
    Color,
    Number,
    Dropdown,
}
