namespace Evnobex.Components.Tools;

/// <summary>
/// The form-control mock-ups a <see cref="WebComponentObject"/> can draw.
/// </summary>
public enum WebComponentType
{
    Label,
    Input,
    Textarea,
    Checkbox,
    Switch,
    Slider,
    ProgressBar,
    Dropdown,
    Tab,
    Chip,
    DateSelector,
    TimeSelector,
    DateRangeSelector,
    DateTimeSelector,
    Upload,
    Image,
    Map,
    Icon,
    ColorSelector
}
