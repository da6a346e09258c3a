/*
 * Lets Blazor components react to a device class cascaded under the name "EvnobexDeviceClass",
 * offering device checks and a CSS modifier class built from an overridable prefix.
 */
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Common;

public abstract class EvnobexResponsiveComponentBase : ComponentBase
{
	[CascadingParameter(Name = "EvnobexDeviceClass")]
	public EvnobexDeviceClass? DeviceClass { get; set; }

	/// <summary>
	/// With nothing cascaded, this falls back to the enum's zero value.
	/// </summary>
	protected EvnobexDeviceClass EffectiveDeviceClass =>
		DeviceClass.GetValueOrDefault();

	protected bool IsDesktop => EffectiveDeviceClass == EvnobexDeviceClass.Desktop;
	protected bool IsTablet  => EffectiveDeviceClass == EvnobexDeviceClass.Tablet;
	protected bool IsMobile  => EffectiveDeviceClass == EvnobexDeviceClass.Mobile;
	/// <summary>
	/// True for any class other than Desktop, including values that are neither Tablet nor Mobile.
	/// </summary>
	protected bool IsTabletOrMobile => !IsDesktop;

	/// <summary>
	/// Subclasses override this to opt in; null keeps ResponsiveClass empty.
	/// </summary>
	protected virtual string? ResponsiveModifierPrefix => null;

	/// <summary>
	/// Desktop and an unset prefix both yield an empty class, e.g. prefix "evnobex-grid" on tablet
	/// gives "evnobex-grid--tablet".
	/// </summary>
	protected string ResponsiveClass => ResponsiveModifierPrefix switch
	{
		{ } p when EffectiveDeviceClass == EvnobexDeviceClass.Mobile => p + "--mobile",
		{ } p when EffectiveDeviceClass == EvnobexDeviceClass.Tablet  => p + "--tablet",
		_ => string.Empty,
	};
}
