using System.Globalization;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <content xml:lang="en">
/// Provides a sophisticated numeric input component with advanced formatting, validation, and range constraint
/// capabilities for .NET Blazor web applications.
/// </content>
/// <content xml:lang="fr">
/// Fournit un composant de saisie numérique sophistiqué avec formatage avancé, validation et capacités de
/// contrainte de plage pour les applications web .NET Blazor.
/// </content>
namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Keeps two forms of the same number: while focused the field shows raw invariant text
    /// (CurrentInputValue), and otherwise it shows Value formatted for the effective culture. It
    /// subscribes to the app state's culture event, so Dispose must run to release it.
    /// </summary>
    public class EvnobexNumericInput : ComponentBase, IDisposable
    {
        /// <content xml:lang="en">
        /// Gets or sets the numeric value displayed and edited by the input control.
        /// </content>
        [Parameter]
        public decimal Value { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets a callback that is invoked when the numeric value changes.
        /// </content>
        /// <example>
        /// <code>
        /// &lt;EvnobexNumericInput @bind-Value="Amount" /&gt;
        /// @code {
        ///     private decimal Amount { get; set; } = 100.50m;
        /// }
        /// </code>
        /// </example>
        [Parameter]
        public EventCallback<decimal> ValueChanged { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the input control is enabled and can accept user input.
        /// </content>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the numeric input control is disabled and cannot be interacted with.
        /// </content>
        [Parameter]
        public bool Disabled { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets placeholder text displayed in the input field when it is empty.
        /// </content>
        [Parameter]
        public string Placeholder { get; set; } = string.Empty;

        /// <content xml:lang="en">
        /// Gets or sets the minimum allowed value for the numeric input control.
        /// </content>
        [Parameter]
        public decimal? MinValue { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the maximum allowed numeric value for input.
        /// </content>
        [Parameter]
        public decimal? MaxValue { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the number of digits to display after the decimal point.
        /// Null means unconstrained (up to 28 decimal digits).
        /// </content>
        /// <example>
        /// Set to 2 to display currency values with cents, or null for unconstrained input.
        /// </example>
        [Parameter]
        public int? Decimals { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the number of decimal places to display in the formatted value.
        /// </content>
        [Parameter]
        public int? DecimalPlaces { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the label text displayed above the input control.
        /// </content>
        /// <example>
        /// <code>
        /// &lt;EvnobexNumericInput Label="Price" @bind-Value="Price" /&gt;
        /// @code {
        ///     private decimal Price { get; set; } = 99.99m;
        /// }
        /// </code>
        /// </example>
        [Parameter]
        public string Label { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the formatted preview of the numeric value is displayed below the input.
        /// </content>
        [Parameter]
        public bool ShowFormattedPreview { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the character used to separate thousands in large numeric values.
        /// </content>
        /// <example>
        /// Set to comma (,) for standard formatting or period (.) for European-style thousand separators.
        /// </example>
        [Parameter]
        public string ThousandSeparator { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether a range slider is displayed below the numeric input field.
        /// </content>
        [Parameter]
        public bool ShowRangeSlider { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the validation mode that controls whether input must be currency, integer, percentage, or unrestricted decimal.
        /// </content>
        [Parameter]
        public NumericValidation Validation { get; set; } = NumericValidation.Decimal;

        /// <content xml:lang="en">
        /// Gets or sets the text alignment of the input value within the control.
        /// </content>
        [Parameter]
        public NumericTextAlignment TextAlignment { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the step increment used when the user increments or decrements the numeric value.
        /// </content>
        [Parameter]
        public decimal? Step { get; set; } = 1;

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the currency symbol is displayed in the input field when in currency mode.
        /// </content>
        [Parameter]
        public bool ShowCurrencySymbol { get; set; } = true;

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the currency symbol is displayed before the numeric value.
        /// </content>
        [Parameter]
        public bool ShowLeadingSymbol { get; set; } = true;

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the percentage symbol is displayed after the numeric value.
        /// </content>
        [Parameter]
        public bool ShowTrailingSymbol { get; set; } = true;

        /// <content xml:lang="en">
        /// Invoked when the user enters a valid number or moves the range slider.
        /// </content>
        /// <remarks>
        /// This event callback is invoked after the <see cref="ValueChanged"/> callback when the value is updated.
        /// </remarks>
        [Parameter]
        public EventCallback<decimal> OnValueEntered { get; set; }

        /// <content xml:lang="en">
        /// Invoked when the control receives focus.
        /// </content>
        [Parameter]
        public EventCallback OnFocusIn { get; set; }

        /// <content xml:lang="en">
        /// Invoked when the control loses focus.
        /// </content>
        [Parameter]
        public EventCallback OnFocusOut { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets the CSS class to apply to the component for styling purposes.
        /// </content>
        [Parameter]
        public string CssClass { get; set; } = string.Empty;

        /// <content xml:lang="en">
        /// Gets or sets inline CSS styles to apply to the component.
        /// </content>
        [Parameter]
        public string Style { get; set; } = string.Empty;

        /// <content xml:lang="en">
        /// Gets or sets the culture info used for locale-specific behavior in the component.
        /// </content>
        [Parameter]
        public CultureInfo Culture { get; set; }

        /// <content xml:lang="en">Application root state, used for localized strings and culture changes.</content>
        [CascadingParameter]
        public EvnobexRootComponentBase EvnobexAppState { get; set; }

        /// <content xml:lang="en">Culture state for the application, used to determine number formatting.</content>
        [CascadingParameter]
        public EvnobexCultureState CultureState { get; set; }

        /// <content xml:lang="en">
        /// Gets or sets a value indicating whether the current value passed validation.
        /// </content>
        private bool IsValid { get; set; } = true;

        /// <content xml:lang="en">
        /// Gets or sets the validation message shown when the current value is invalid.
        /// </content>
        private string ValidationMessage { get; set; } = string.Empty;

        /// <content xml:lang="en">
        /// Gets or sets the formatted representation of the current value shown in the preview.
        /// </content>
        private string FormattedValue { get; set; } = string.Empty;

        /// <content xml:lang="en">
        /// Gets or sets the raw text currently entered in the input field.
        /// </content>
        private string CurrentInputValue { get; set; } = "0";

        /// <content xml:lang="en">
        /// Gets a localized resource string for the specified key, with fallback to a provided default value if the key
        /// is not found.
        /// </content>
        private string L(string key, string fallback)
        {
            // The culture state is asked first, then the app state. A null from either falls
            // through, and the fallback is used when both are missing or have no entry.
            return CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;
        }

        /// <content xml:lang="en">
        /// Gets the CSS class name used to control the horizontal alignment of the element based on the current text
        /// alignment setting.
        /// </content>
        /// <value>
        /// A CSS class name indicating the selected alignment. Returns "evnobex-align-right" if the text alignment is set
        /// to right; otherwise, returns an empty string.
        /// </value>
        private string AlignmentCssClass => TextAlignment == NumericTextAlignment.Right ? "evnobex-align-right" : string.Empty;

        /// <content xml:lang="en">
        /// Gets the current value as a string suitable for display: the raw input value while the control is focused,
        /// otherwise the value formatted for the effective culture.
        /// </content>
        /// <remarks>
        /// When not focused, the value is formatted with thousand separators and, depending on the validation mode,
        /// a currency or percentage symbol.
        /// </remarks>
        private string DisplayValue => _isFocused ? CurrentInputValue : GetFormattedDisplayValue();

        #region Input value

        // Tracks whether the input has focus, so the raw text is shown while editing.
        private bool _isFocused;

        /// <content xml:lang="en">
        /// Handles the input event for the text box, processing user input and updating the underlying numeric value
        /// accordingly.
        /// </content>
        /// <remarks>
        /// Valid numeric input updates the <see cref="Value"/> property and triggers value change notifications.
        /// Invalid input sets <see cref="IsValid"/> to <see langword="false"/> and provides an appropriate
        /// validation message. <see cref="FormattedValue"/> is updated to reflect the parsed input.
        /// </remarks>
        private async Task HandleInput(ChangeEventArgs e)
        {
            var inputValue = e.Value?.ToString() ?? "0";

            // Enforce decimal constraint while typing: truncate excess fractional digits
            if (Decimals.HasValue && Decimals.Value >= 0)
            {
                // Truncation cuts digits rather than rounding them. With Decimals 2, "12.3456" has
                // its '.' at index 2 and 4 fractional digits, so it becomes "12.34". With Decimals
                // 0, "12.9" becomes "12". Only '.' is looked for, matching the invariant parse
                // below.
                var dotIndex = inputValue.IndexOf('.');
                if (dotIndex >= 0)
                {
                    if (Decimals.Value == 0)
                    {
                        inputValue = inputValue[..dotIndex];
                    }
                    else if (inputValue.Length - dotIndex - 1 > Decimals.Value)
                    {
                        inputValue = inputValue[..(dotIndex + 1 + Decimals.Value)];
                    }
                }
            }

            // The text is stored even when it fails to parse, so the focused field keeps showing
            // exactly what was typed.
            CurrentInputValue = inputValue;

            // Parsing always uses the invariant culture, so '.' is the decimal mark while editing,
            // whatever culture the display uses. NumberStyles.Any also accepts group separators
            // and exponents, so "1,5" parses as 15 and "5E-3" as 0.005.
            if (decimal.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedValue))
            {
                if (Decimals.HasValue && Decimals.Value >= 0)
                {
                    // Rounding also covers values the '.' truncation above cannot see: with
                    // Decimals 2, "5E-3" has no '.', parses to 0.005 and becomes 0.01.
                    parsedValue = decimal.Round(parsedValue, Decimals.Value, MidpointRounding.AwayFromZero);
                }

                Value = parsedValue;
                // ValueChanged runs before OnValueEntered, and validation and formatting run after
                // both, so handlers see the new Value before IsValid is updated.
                await ValueChanged.InvokeAsync(Value);
                await OnValueEntered.InvokeAsync(Value);
                ValidateInput();
                UpdateFormattedValue();
            }
            else if (!string.IsNullOrWhiteSpace(inputValue) && inputValue != "-")
            {
                IsValid = false;
                ValidationMessage = L("NumericInput_InvalidNumber", "Please enter a valid number.");
            }
        }

        /// <content xml:lang="en">
        /// Handles keyboard input events for incrementing or decrementing the numeric value using the up or down arrow
        /// keys.
        /// </content>
        /// <remarks>
        /// The numeric value is incremented or decremented by the configured step size. Rounding is applied based on
        /// the value of the 'Decimals' property if it is set. The value is always constrained to be within the
        /// specified minimum and maximum bounds. Event is ignored for keys other than up or down arrow.
        /// </remarks>
        private void HandleKeyDown(KeyboardEventArgs e)
        {
            // Handle arrow key navigation
            if (e.Key == "ArrowUp")
            {
                // Null Step means 1, and a negative Step reverses the direction of the arrow keys.
                var step = Step ?? 1m;
                // Rounding runs before the bounds are applied, so a bound is never rounded away.
                // Value 9.5, Step 1 and MaxValue 10 give 10.5, clamped to 10. With Step 0.25 and
                // Decimals 1, 1.0 becomes 1.25, rounded to 1.3.
                var newValue = Value + step;

                // Round to allowed decimal precision
                if (Decimals.HasValue && Decimals.Value >= 0)
                {
                    newValue = decimal.Round(newValue, Decimals.Value, MidpointRounding.AwayFromZero);
                }

                // Apply constraints
                if (MinValue.HasValue && newValue < MinValue.Value)
                    newValue = MinValue.Value;
                if (MaxValue.HasValue && newValue > MaxValue.Value)
                    newValue = MaxValue.Value;

                // Arrow keys raise ValueChanged but not OnValueEntered.
                Value = newValue;
                // Keeps the focused field in step with the new value, since DisplayValue shows
                // CurrentInputValue while focused.
                CurrentInputValue = Value.ToString(CultureInfo.InvariantCulture);
                ValueChanged.InvokeAsync(Value);
                ValidateInput();
                UpdateFormattedValue();
            }
            else if (e.Key == "ArrowDown")
            {
                var step = Step ?? 1m;
                // Same order as for ArrowUp: step, round, then clamp to the bounds.
                var newValue = Value - step;

                // Round to allowed decimal precision
                if (Decimals.HasValue && Decimals.Value >= 0)
                {
                    newValue = decimal.Round(newValue, Decimals.Value, MidpointRounding.AwayFromZero);
                }

                // Apply constraints
                if (MinValue.HasValue && newValue < MinValue.Value)
                    newValue = MinValue.Value;
                if (MaxValue.HasValue && newValue > MaxValue.Value)
                    newValue = MaxValue.Value;

                Value = newValue;
                CurrentInputValue = Value.ToString(CultureInfo.InvariantCulture);
                ValueChanged.InvokeAsync(Value);
                ValidateInput();
                UpdateFormattedValue();
            }
        }

        /// <content xml:lang="en">
        /// Handles the FocusIn event to fire a <see cref="OnFocusIn"/> event.
        /// </content>
        private async Task HandleFocusIn()
        {
            // The flag decides what DisplayValue returns. Editing starts from the invariant form,
            // so 1234.5 shows as "1234.5" rather than "1,234.50".
            _isFocused = true;
            // Switch to raw (unformatted) value so the user edits the plain number.
            CurrentInputValue = Value.ToString(CultureInfo.InvariantCulture);
            await OnFocusIn.InvokeAsync();
        }

        /// <content xml:lang="en">
        /// Handles the focus out event to commit the input value and update the component state.
        /// </content>
        /// <remarks>
        /// Parses and applies the input value if it is a valid decimal, rounds it according to the configured
        /// precision, and raises the value changed notification. Validation and formatted value updates are also
        /// performed.
        /// </remarks>
        private async Task HandleFocusOut()
        {
            // Clearing the flag first makes the next render show the formatted text instead of the
            // raw input.
            _isFocused = false;
            // Leftover text that does not parse, such as "-" or "", keeps the previous Value.
            // Validation below then runs on that value and replaces any invalid-number message.
            if (decimal.TryParse(CurrentInputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var committed))
            {
                if (Decimals.HasValue && Decimals.Value >= 0)
                {
                    committed = decimal.Round(committed, Decimals.Value, MidpointRounding.AwayFromZero);
                }

                Value = committed;
                await ValueChanged.InvokeAsync(Value);
            }

            ValidateInput();
            UpdateFormattedValue();
            await OnFocusOut.InvokeAsync();
        }

        #endregion

        /// <summary>
        /// Synchronizes component state when initialization parameters are set.
        /// </summary>
        /// <remarks>This method is called after the component's parameters are set during initialization.
        /// It ensures that the internal state reflects the latest parameter values before rendering.</remarks>
        protected override void OnInitialized()
        {
            // Seeds the raw text so focusing before any typing shows the current value.
            CurrentInputValue = Value.ToString(CultureInfo.InvariantCulture);
            UpdateFormattedValue();

            // Subscribe to culture changes to trigger re-render
            if (EvnobexAppState != null)
            {
                // Cascading values are already set when OnInitialized runs. The subscription is
                // made once here and removed in Dispose.
                EvnobexAppState.CultureChanged += OnCultureChanged;
            }
        }

        /// <summary>
        /// Handles culture changes and triggers a re-render of the component to display updated localized strings.
        /// </summary>
        private void OnCultureChanged()
        {
            // Re-render the component when culture changes to display new resource strings; the
            // formatted preview is refreshed first, as it holds text formatted for the old culture.
            InvokeAsync(() =>
            {
                UpdateFormattedValue();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Unsubscribes from culture change events to prevent memory leaks.
        /// </summary>
        public void Dispose()
        {
            if (EvnobexAppState != null)
            {
                // Without this, the app state would keep a reference to this component after it
                // leaves the page.
                EvnobexAppState.CultureChanged -= OnCultureChanged;
            }
        }

        /// <summary>
        /// Updates the component state after parameters are set.
        /// </summary>
        /// <remarks>This method is called whenever parameters are set on the component. It updates
        /// the formatted value to reflect any changes in the input parameters.</remarks>
        protected override void OnParametersSet()
        {
            // Only the preview text is refreshed. CurrentInputValue and the validation state are
            // left alone, so a parent pushing a new Value while the field has focus does not
            // replace the typed text.
            UpdateFormattedValue();
        }

        /// <summary>
        /// Gets the culture to use for display. Priority: <see cref="Culture"/> parameter > culture state > app state > current culture.
        /// </summary>
        private CultureInfo GetEffectiveCulture()
        {
            // Precedence: the Culture parameter, then the culture state, then the app state, then
            // the thread's current culture.
            if (Culture != null)
            {
                return Culture;
            }

            if (CultureState != null)
            {
                return CultureState.GetCultureInfo();
            }

            if (EvnobexAppState != null)
            {
                return EvnobexAppState.GetCultureInfo();
            }

            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Gets the formatted display value with thousand separators and currency symbols if appropriate.
        /// </summary>
        private string GetFormattedDisplayValue()
        {
            var cultureInfo = GetEffectiveCulture();

            // Format the raw numeric value
            var formatted = FormatWithThousandSeparator(Value, cultureInfo);

            // Apply symbols based on validation type
            if (Validation == NumericValidation.Currency && ShowCurrencySymbol)
            {
                if (ShowLeadingSymbol)
                {
                    // The symbol always goes before the number with a space, whatever the
                    // culture's own currency pattern. When ShowLeadingSymbol is false, the field
                    // shows no currency symbol.
                    formatted = $"{cultureInfo.NumberFormat.CurrencySymbol} {formatted}";
                }
            }

            if (Validation == NumericValidation.Percentage && ShowTrailingSymbol)
            {
                // In the field the raw Value is shown followed by " %", so Value is held in
                // percent units: 12.5 with two places shows "12.50 %".
                formatted = $"{formatted} %";
            }

            return formatted;
        }

        /// <summary>
        /// Formats a decimal value with thousand separators according to the specified culture.
        /// </summary>
        private string FormatWithThousandSeparator(decimal value, CultureInfo cultureInfo)
        {
            var decimals = GetEffectiveDecimalPlaces();
            // A culture's NumberFormat may be read-only and is shared. The clone can take the
            // separator override without throwing and without changing other users of the culture.
            var format = (NumberFormatInfo)cultureInfo.NumberFormat.Clone();

            // Override group separator if API specified one
            if (ThousandSeparator != null)
            {
                // An empty string removes grouping entirely; null keeps the culture's own
                // separator.
                format.NumberGroupSeparator = ThousandSeparator;
                format.CurrencyGroupSeparator = ThousandSeparator;
                format.PercentGroupSeparator = ThousandSeparator;
            }

            return Validation switch
            {
                NumericValidation.Integer => value.ToString("N0", format),
                NumericValidation.Percentage => value.ToString($"N{decimals}", format),
                _ => value.ToString($"N{decimals}", format),
            };
        }

        /// <summary>
        /// Gets the effective decimal places, defaulting based on validation type if not explicitly set.
        /// </summary>
        private int GetEffectiveDecimalPlaces()
        {
            // DecimalPlaces wins over Decimals, and both affect only the display here. Typing is
            // limited by Decimals alone.
            if (DecimalPlaces.HasValue)
                return DecimalPlaces.Value;

            // Fallback to Decimals if DecimalPlaces not set
            if (Decimals.HasValue)
                return Decimals.Value;

            // With neither set: 0 places for Integer, 2 for every other mode.
            return Validation switch
            {
                NumericValidation.Integer => 0,
                _ => 2
            };
        }

        /// <summary>
        /// Updates the <see cref="FormattedValue"/> property based on the current <see cref="Value"/>, the <see cref="Validation"/> mode, the applicable
        /// culture, <see cref="Decimals"/> property, and whether currency or percentage symbols should be displayed.
        /// </summary>
        private void UpdateFormattedValue()
        {
            var cultureInfo = GetEffectiveCulture();
            var decimals = GetEffectiveDecimalPlaces();

            // Cloned for the same reason as in FormatWithThousandSeparator.
            var format = (NumberFormatInfo)cultureInfo.NumberFormat.Clone();

            // Override group separator if API specified one
            if (ThousandSeparator != null)
            {
                format.NumberGroupSeparator = ThousandSeparator;
                format.CurrencyGroupSeparator = ThousandSeparator;
                format.PercentGroupSeparator = ThousandSeparator;
            }

            FormattedValue = Validation switch
            {
                NumericValidation.Currency => ShowCurrencySymbol
                    ? Value.ToString($"C{decimals}", format)
                    : Value.ToString($"N{decimals}", format),
                NumericValidation.Integer => Value.ToString("N0", format),
                NumericValidation.Percentage => (Value / 100m).ToString($"P{decimals}", format),
                NumericValidation.Decimal => Value.ToString($"N{decimals}", format),
                _ => Value.ToString("N2", format)
            };
        }

        /// <content xml:lang="en">
        /// Validates the current input value against the configured minimum, maximum, and type constraints, updating the
        /// validation state and message accordingly.
        /// </content>
        /// <remarks>
        /// Call this method whenever the input value is changed to ensure the value adheres to the specified bounds
        /// and format requirements. The validation results are reflected in the IsValid property, and any relevant
        /// error information is provided in the ValidationMessage property.
        /// </remarks>
        private void ValidateInput()
        {
            // Checks stop at the first failure, so bounds are reported before type rules and only
            // one message is shown.
            if (MinValue.HasValue && Value < MinValue.Value)
            {
                IsValid = false;
                // string.Format writes the bound in the current culture, which need not be the
                // effective display culture. A translated text must keep the {0} placeholder.
                ValidationMessage = string.Format(L("NumericInput_MinValue", "Value must be at least {0}."), MinValue.Value);
                return;
            }

            if (MaxValue.HasValue && Value > MaxValue.Value)
            {
                IsValid = false;
                ValidationMessage = string.Format(L("NumericInput_MaxValue", "Value must be at most {0}."), MaxValue.Value);
                return;
            }

            switch (Validation)
            {
                // Any fractional part fails: 3.0 passes, 2.5 and -2.5 fail.
                case NumericValidation.Integer when Value != decimal.Floor(Value):
                    IsValid = false;
                    ValidationMessage = L("NumericInput_WholeNumber", "Value must be a whole number.");
                    return;
                // This range is checked on Value in percent units, separately from MinValue and
                // MaxValue.
                case NumericValidation.Percentage when Value < 0 || Value > 100:
                    IsValid = false;
                    ValidationMessage = L("NumericInput_PercentageRange", "Percentage must be between 0 and 100.");
                    return;
            }

            IsValid = true;
            ValidationMessage = string.Empty;
        }

        /// <summary>
        /// Gets the current value clamped between <see cref="MinValue"/> and <see cref="MaxValue"/> for the slider.
        /// </summary>
        private decimal ClampedSliderValue
        {
            get
            {
                // The clamp applies only when both bounds exist, which is also the only case in
                // which the slider is rendered.
                if (!MinValue.HasValue || !MaxValue.HasValue)
                    return Value;
                return Math.Max(MinValue.Value, Math.Min(MaxValue.Value, Value));
            }
        }

        /// <summary>
        /// Gets the slider step size, falling back to the <see cref="Step"/> value or a sensible default.
        /// </summary>
        private decimal SliderStep
        {
            get
            {
                // Step defaults to 1, so the fallbacks below apply only when Step is null, zero or
                // negative. With Decimals 3 the step is 0.001.
                if (Step.HasValue && Step.Value > 0)
                    return Step.Value;
                if (Validation == NumericValidation.Integer)
                    return 1m;
                if (Decimals.HasValue)
                    return (decimal)Math.Pow(10, -Decimals.Value);
                return 0.01m;
            }
        }

        /// <summary>
        /// Gets the current slider position as a percentage between MinValue and MaxValue.
        /// </summary>
        private double SliderPercent
        {
            get
            {
                // Without both bounds there is no range, and equal bounds would divide by zero;
                // both cases give 0.
                if (!MinValue.HasValue || !MaxValue.HasValue || MaxValue.Value == MinValue.Value)
                    return 0;
                // MinValue 0, MaxValue 200 and Value 50 give 25. Values outside the bounds pin the
                // fill at 0 or 100.
                var clamped = Math.Max((double)MinValue.Value, Math.Min((double)MaxValue.Value, (double)Value));
                return ((clamped - (double)MinValue.Value) / ((double)MaxValue.Value - (double)MinValue.Value)) * 100;
            }
        }

        /// <summary>
        /// Handles track slider value changes.
        /// </summary>
        private async Task HandleSliderInput(ChangeEventArgs e)
        {
            // The browser reports the range value as invariant text. Text that does not parse is
            // ignored and Value is kept.
            if (!decimal.TryParse(e.Value?.ToString() ?? "0", NumberStyles.Any, CultureInfo.InvariantCulture, out var sliderValue))
                return;

            // Apply rounding based on Decimals or Validation mode
            if (Decimals.HasValue && Decimals.Value >= 0)
                sliderValue = decimal.Round(sliderValue, Decimals.Value, MidpointRounding.AwayFromZero);
            else if (Validation == NumericValidation.Integer)
                sliderValue = decimal.Round(sliderValue, 0, MidpointRounding.AwayFromZero);

            // Apply constraints
            if (MinValue.HasValue)
                sliderValue = Math.Max(sliderValue, MinValue.Value);
            // Bounds are applied after rounding, so the result never leaves the range.
            if (MaxValue.HasValue)
                sliderValue = Math.Min(sliderValue, MaxValue.Value);

            Value = sliderValue;
            // Keeps the text field in step with the slider if the field is focused.
            CurrentInputValue = Value.ToString(CultureInfo.InvariantCulture);

            await ValueChanged.InvokeAsync(Value);
            await OnValueEntered.InvokeAsync(Value);

            ValidateInput();
            UpdateFormattedValue();
        }

        /// <summary>
        /// Renders the label, input field, validation message, optional range slider, formatted preview and styles.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When Enabled is false only the style block is rendered. Disabled instead keeps the
            // field visible and greyed out.
            if (Enabled)
            {
                // Sequence numbers are fixed constants because Blazor's diff matches elements by
                // them. They must stay unique and must not be computed at runtime.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "evnobex-numeric-input-wrapper");

                if (!string.IsNullOrEmpty(Label))
                {
                    builder.OpenElement(2, "label");
                    builder.AddAttribute(3, "class", "evnobex-numeric-input-label");
                    builder.AddContent(4, Label);
                    builder.CloseElement();
                }

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "evnobex-numeric-input-container");
                builder.OpenElement(7, "input");
                builder.AddAttribute(8, "type", "text");
                builder.AddAttribute(9, "inputmode", "decimal");
                builder.AddAttribute(10, "class", $"evnobex-numeric-input {(IsValid ? "valid" : "invalid")} {AlignmentCssClass} {CssClass}");
                builder.AddAttribute(11, "style", Style);
                // While focused this is the raw text; otherwise it is the culture-formatted text
                // with any symbol.
                builder.AddAttribute(12, "value", DisplayValue);
                builder.AddAttribute(13, "placeholder", Placeholder);
                // Blazor omits a boolean attribute whose value is false, so the field is disabled
                // only when Disabled is true.
                builder.AddAttribute(14, "disabled", Disabled);
                builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
                // Like @bind: the next render is compared with the typed text, so cut decimals reach the field.
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(16, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusIn));
                builder.AddAttribute(17, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                builder.CloseElement();
                builder.CloseElement();

                if (!IsValid && !string.IsNullOrEmpty(ValidationMessage))
                {
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "evnobex-numeric-input-validation-message");
                    builder.AddContent(21, ValidationMessage);
                    builder.CloseElement();
                }

                // The slider needs both bounds for its min, max and fill width.
                if (ShowRangeSlider && MinValue.HasValue && MaxValue.HasValue)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "evnobex-numeric-slider-container");
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "evnobex-numeric-slider-track-area");
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "evnobex-numeric-slider-visual");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "evnobex-numeric-slider-fill");
                    // Invariant formatting keeps '.' in the CSS value; a culture using ',' would
                    // produce an invalid width.
                    builder.AddAttribute(30, "style", $"width: {SliderPercent.ToString(CultureInfo.InvariantCulture)}%");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(31, "\n                ");
                    builder.OpenElement(32, "input");
                    builder.AddAttribute(33, "type", "range");
                    builder.AddAttribute(34, "class", "evnobex-numeric-slider-input");
                    builder.AddAttribute(35, "min", MinValue.Value.ToString(CultureInfo.InvariantCulture));
                    builder.AddAttribute(36, "max", MaxValue.Value.ToString(CultureInfo.InvariantCulture));
                    builder.AddAttribute(37, "step", SliderStep.ToString(CultureInfo.InvariantCulture));
                    builder.AddAttribute(38, "value", ClampedSliderValue.ToString(CultureInfo.InvariantCulture));
                    builder.AddAttribute(39, "disabled", Disabled);
                    builder.AddAttribute(40, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSliderInput));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\n            ");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "evnobex-numeric-slider-labels");
                    builder.OpenElement(44, "span");
                    builder.AddContent(45, MinValue.Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\n                ");
                    builder.OpenElement(47, "span");
                    builder.AddContent(48, MaxValue.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (ShowFormattedPreview && !string.IsNullOrEmpty(FormattedValue))
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "evnobex-numeric-input-preview");
                    builder.OpenElement(51, "small");
                    builder.AddContent(52, "Formatted: ");
                    builder.AddContent(53, FormattedValue);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Every instance emits this style block, including instances with Enabled false.
            builder.AddMarkupContent(54, """
            <style>
                .evnobex-numeric-input-wrapper {
                    display: inline-block;
                    width: 100%;
                }

                .evnobex-numeric-input-label {
                    display: block;
                    font-size: var(--evnobex-font-size-sm, 0.875rem);
                    font-weight: 600;
                    color: var(--evnobex-color-text, #212529);
                    margin-bottom: 0.25rem;
                }

                .evnobex-numeric-input-container {
                    width: 100%;
                }

                .evnobex-numeric-input {
                    width: 100%;
                    box-sizing: border-box;
                    padding: var(--evnobex-padding-y, 0.5rem) var(--evnobex-padding-x, 0.75rem);
                    font-size: var(--evnobex-font-size-md, 1rem);
                    line-height: 1.5;
                    color: var(--evnobex-color-text, #212529);
                    border: 1px solid var(--evnobex-color-border, #ced4da);
                    border-radius: var(--evnobex-border-radius, 0.25rem);
                    background-color: var(--evnobex-color-bg, #fff);
                    transition: border-color var(--evnobex-transition-speed, 0.15s) ease-in-out, box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                }

                .evnobex-numeric-input.evnobex-align-right {
                    text-align: right;
                }

                .evnobex-numeric-input:focus {
                    outline: 0;
                    border-color: var(--evnobex-color-border-focus, #80bdff);
                    box-shadow: 0 0 0 0.2rem var(--evnobex-focus-shadow, rgba(0, 123, 255, 0.25));
                }

                .evnobex-numeric-input.invalid {
                    border-color: var(--evnobex-color-danger, #dc3545);
                }

                .evnobex-numeric-input.invalid:focus {
                    border-color: var(--evnobex-color-danger, #dc3545);
                    box-shadow: 0 0 0 0.2rem rgba(220, 53, 69, 0.25);
                }

                .evnobex-numeric-input.valid {
                    border-color: var(--evnobex-color-border, #ced4da);
                }

                .evnobex-numeric-input:disabled {
                    background-color: var(--evnobex-color-disabled-bg, #e9ecef);
                    opacity: 0.6;
                    cursor: not-allowed;
                }

                .evnobex-numeric-input-validation-message {
                    color: var(--evnobex-color-danger, #dc3545);
                    font-size: var(--evnobex-font-size-sm, 0.875rem);
                    margin-top: 0.25rem;
                }

                .evnobex-numeric-input-preview {
                    color: var(--evnobex-color-text-muted, #6c757d);
                    font-size: var(--evnobex-font-size-sm, 0.875rem);
                    margin-top: 0.25rem;
                }

                /* --- Range slider --- */

                .evnobex-numeric-slider-container {
                    position: relative;
                    margin-top: 0.5rem;
                }

                .evnobex-numeric-slider-track-area {
                    position: relative;
                    height: 24px;
                }

                .evnobex-numeric-slider-visual {
                    position: absolute;
                    top: 50%;
                    left: 0;
                    right: 0;
                    height: 6px;
                    background: var(--evnobex-color-border, #dee2e6);
                    border-radius: 3px;
                    transform: translateY(-50%);
                    pointer-events: none;
                }

                .evnobex-numeric-slider-fill {
                    height: 100%;
                    background: var(--evnobex-color-primary, #0d6efd);
                    border-radius: 3px;
                }

                .evnobex-numeric-slider-input {
                    -webkit-appearance: none;
                    appearance: none;
                    position: absolute;
                    top: 0;
                    left: 0;
                    width: 100%;
                    height: 100%;
                    background: transparent;
                    cursor: pointer;
                    margin: 0;
                    padding: 0;
                    z-index: 1;
                }

                .evnobex-numeric-slider-input:disabled {
                    cursor: not-allowed;
                    opacity: 0.6;
                }

                /* Track - invisible (we use the visual overlay instead) */
                .evnobex-numeric-slider-input::-webkit-slider-runnable-track {
                    height: 6px;
                    background: transparent;
                    border-radius: 3px;
                }

                .evnobex-numeric-slider-input::-moz-range-track {
                    height: 6px;
                    background: transparent;
                    border: none;
                    border-radius: 3px;
                }

                /* Thumb - vertically centered on the track line */
                .evnobex-numeric-slider-input::-webkit-slider-thumb {
                    -webkit-appearance: none;
                    appearance: none;
                    width: 18px;
                    height: 18px;
                    background: var(--evnobex-color-bg, #fff);
                    border: 2px solid var(--evnobex-color-primary, #0d6efd);
                    border-radius: 50%;
                    cursor: grab;
                    margin-top: -6px;
                    transition: box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                }

                .evnobex-numeric-slider-input::-moz-range-thumb {
                    width: 18px;
                    height: 18px;
                    background: var(--evnobex-color-bg, #fff);
                    border: 2px solid var(--evnobex-color-primary, #0d6efd);
                    border-radius: 50%;
                    cursor: grab;
                    transition: box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                }

                .evnobex-numeric-slider-input::-webkit-slider-thumb:hover {
                    box-shadow: 0 0 0 4px rgba(13, 110, 253, 0.15);
                }

                .evnobex-numeric-slider-input::-moz-range-thumb:hover {
                    box-shadow: 0 0 0 4px rgba(13, 110, 253, 0.15);
                }

                .evnobex-numeric-slider-input:active::-webkit-slider-thumb {
                    cursor: grabbing;
                    box-shadow: 0 0 0 6px rgba(13, 110, 253, 0.25);
                }

                .evnobex-numeric-slider-input:active::-moz-range-thumb {
                    cursor: grabbing;
                    box-shadow: 0 0 0 6px rgba(13, 110, 253, 0.25);
                }

                .evnobex-numeric-slider-input:focus {
                    outline: none;
                }

                .evnobex-numeric-slider-labels {
                    display: flex;
                    justify-content: space-between;
                    font-size: var(--evnobex-font-size-sm, 0.75rem);
                    color: var(--evnobex-color-text-muted, #6c757d);
                    margin-top: 0.125rem;
                }
            </style>
            """);
        }
    }
}
