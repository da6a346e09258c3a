namespace Evnobex.Components.Tools;

/// <summary>The argument of the builder's OnSave callback.</summary>
public class LandingPageSaveResult
{
}
