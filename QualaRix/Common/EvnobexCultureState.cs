using System.ComponentModel;
using System.Globalization;
using System.Resources;
using Evnobex.Components.Controls;

namespace Evnobex.Components.Common;

public sealed class EvnobexCultureState : INotifyPropertyChanged
{
	static readonly ResourceManager _resourceManager = new(
		"Evnobex.Components.Common.Resources.EvnobexTranslations",
		typeof(EvnobexCultureState).Assembly);

	string _currentCulture = "en-US";
	string? _cultureCodeOverride;

	public string CurrentCulture => _currentCulture;

	string? _decimalSeparatorOverride;

	public string? DecimalSeparatorOverride
	{
		get => _decimalSeparatorOverride;
		set
		{
			if (_decimalSeparatorOverride == value)
				return;
			_decimalSeparatorOverride = value;
			RaisePropertyChanged(nameof(DecimalSeparatorOverride));
			CultureChanged?.Invoke();
		}
	}

	string? _thousandsSeparatorOverride;

	public string? ThousandsSeparatorOverride
	{
		get => _thousandsSeparatorOverride;
		set
		{
			if (_thousandsSeparatorOverride == value)
				return;
			_thousandsSeparatorOverride = value;
			RaisePropertyChanged(nameof(ThousandsSeparatorOverride));
			CultureChanged?.Invoke();
		}
	}

	/// <summary>Whether the culture has been explicitly locked via <see cref="SetCultureCodeOverride"/>.</summary>
	public bool IsCultureLocked => !string.IsNullOrEmpty(_cultureCodeOverride);

	/// <summary>
	/// Raised when what <see cref="GetCultureInfo"/> formats with changes: the culture, or a decimal or
	/// thousands separator override.
	/// </summary>
	public event Action? CultureChanged;
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// When a non-empty cultureCode is provided, it is stored as an override and
	/// takes precedence over all future <see cref="SetCurrentCulture"/> calls.
	/// </summary>
	public void SetCultureCodeOverride(string? cultureCode)
	{
		if (_cultureCodeOverride == cultureCode)
			return;
		_cultureCodeOverride = cultureCode;
		// An unsupported or empty code is still stored, so it can lock the culture without
		// changing it; clearing the override does not restore an earlier culture.
		if (!string.IsNullOrEmpty(cultureCode) && EvnobexCulture.IsSupported(cultureCode))
			SetCurrentCultureInternal(cultureCode);
	}

	public void SetCurrentCulture(string? culture)
	{
		if (IsCultureLocked)
			return;
		SetCurrentCultureInternal(culture);
	}

	void SetCurrentCultureInternal(string? culture)
	{
		if (_currentCulture == culture)
			return;
		// Null is stored as-is, so CurrentCulture can become null; GetCultureInfo then throws
		// inside its try and falls back to InvariantCulture.
		_currentCulture = culture!;
		RaisePropertyChanged(nameof(CurrentCulture));
		CultureChanged?.Invoke();
	}

	/// <summary>
	/// Returns a CultureInfo for formatting (dates/numbers).
	/// Falls back to InvariantCulture if the culture code is not available.
	/// </summary>
	public CultureInfo GetCultureInfo()
	{
		try
		{
			var culture = CultureInfo.GetCultureInfo(_currentCulture);
			// Without overrides the shared cached instance is returned, avoiding a clone on every
			// call.
			if (string.IsNullOrEmpty(DecimalSeparatorOverride) && string.IsNullOrEmpty(ThousandsSeparatorOverride))
				return culture;

			// Cultures from CultureInfo.GetCultureInfo are cached and read-only, so separators are
			// only changed on a clone.
			var clone = (CultureInfo)culture.Clone();
			if (!string.IsNullOrEmpty(DecimalSeparatorOverride))
			{
				clone.NumberFormat.NumberDecimalSeparator = DecimalSeparatorOverride;
				clone.NumberFormat.CurrencyDecimalSeparator = DecimalSeparatorOverride;
			}
			if (!string.IsNullOrEmpty(ThousandsSeparatorOverride))
			{
				clone.NumberFormat.NumberGroupSeparator = ThousandsSeparatorOverride;
				clone.NumberFormat.CurrencyGroupSeparator = ThousandsSeparatorOverride;
			}
			return clone;
		}
		catch
		{
			// Any failure, including an unknown or null culture code, yields InvariantCulture so
			// formatting never throws.
			return CultureInfo.InvariantCulture;
		}
	}

	public string T(string key)
	{
		// A missing resource or lookup failure returns the key itself, so untranslated text shows
		// the key rather than failing.
		try { return _resourceManager.GetString(key, GetCultureInfo()) ?? key; }
		catch { return key; }
	}

	public string T(string key, params object[] args)
	{
		try
		{
			var fmt = _resourceManager.GetString(key, GetCultureInfo());
			// A format string that needs more arguments than given throws and also falls back to
			// the key.
			return fmt is null ? key : string.Format(GetCultureInfo(), fmt, args);
		}
		catch { return key; }
	}

	void RaisePropertyChanged(string propertyName)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
