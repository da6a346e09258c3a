/*
 * Renders a Blazor text input by building its render tree directly. It can also act as a password
 * field with a show/hide button and, under password validation, a second confirm field. Typed text
 * goes through HandleInput into Value, then out to the parent through ValueChanged and
 * OnCharacterEntered, and then into ValidateInput. ValidateInput sets the IsValid and
 * ValidationMessage state that the next render reads for CSS classes and the error line. Messages
 * come through L from the cascaded culture objects, and the culture-change subscription made in
 * OnInitialized is removed in Dispose.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Evnobex.Components.Common;

namespace Evnobex.Components.Controls;

/// <summary>
/// IDisposable is implemented so Dispose can detach the culture-change handler attached in
/// OnInitialized.
/// </summary>
public class EvnobexTextInput : ComponentBase, IDisposable
{
    #region Parameters

    /// <summary>
    /// When false, only the style block is rendered. This differs from Disabled, which still
    /// renders the input but with the HTML disabled attribute.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = string.Empty;

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// With None, only the MinLength and MaxLength checks apply. PasswordValidation also turns on
    /// the visibility toggle and renders the confirm field.
    /// </summary>
    [Parameter]
    public TextValidation Validation { get; set; }

    /// <summary>
    /// Raised on every input event, after ValueChanged and with the same text, but before
    /// validation has updated IsValid.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnCharacterEntered { get; set; }

    [Parameter]
    public EventCallback OnFocusIn { get; set; }

    [Parameter]
    public EventCallback OnFocusOut { get; set; }

    /// <summary>
    /// Raised only by the email and password branches of ValidateInput. Length failures, None and
    /// blank input return earlier without raising it.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnInputValidated { get; set; }

    /// <summary>
    /// When true, renders a password input with a toggle eye button to show/hide the password.
    /// </summary>
    [Parameter]
    public bool IsPassword { get; set; }

    /// <summary>
    /// Minimum number of characters required. If the input has content but is shorter than this value,
    /// validation fails and <see cref="ValidationMessage"/> is set automatically.
    /// </summary>
    [Parameter]
    public int? MinLength { get; set; }

    /// <summary>
    /// Maximum number of characters allowed. Also sets the HTML <c>maxlength</c> attribute,
    /// which prevents the user from typing beyond this limit. If the input has content but
    /// exceeds this value, validation fails and <see cref="ValidationMessage"/> is set automatically.
    /// </summary>
    [Parameter]
    public int? MaxLength { get; set; }

    /// <summary>
    /// Placeholder text shown in the confirm password field. Defaults to "Confirm password...".
    /// </summary>
    [Parameter]
    public string ConfirmPlaceholder { get; set; } = "Confirm password...";

    /// <inheritdoc cref="EvnobexRootComponentBase" />
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    /// <inheritdoc cref="EvnobexCultureState" />
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    #endregion

    #region Internal state

    /// <summary>
    /// Starts true, so the first render uses the "valid" class and shows no message before the user
    /// has typed or left the field.
    /// </summary>
    private bool IsValid { get; set; } = true;
    private string ValidationMessage { get; set; } = string.Empty;
    private bool ShowPassword { get; set; }
    private bool ShowConfirmPassword { get; set; }

    /// <summary>
    /// Held only inside this component and never passed to a callback. ValidateInput uses it solely
    /// for the equality check against Value.
    /// </summary>
    private string ConfirmPassword { get; set; } = string.Empty;

    /// <summary>
    /// Both the toggle button and the extra right padding ("with-icon") depend on this.
    /// </summary>
    private bool HasPasswordToggle => IsPassword || Validation == TextValidation.PasswordValidation;
    /// <summary>
    /// For example, IsPassword true with ShowPassword false gives "password". Clicking the toggle
    /// flips ShowPassword, and the next render swaps the type to "text".
    /// </summary>
    private string InputType => (IsPassword || Validation == TextValidation.PasswordValidation) && !ShowPassword
        ? "password"
        : "text";

    /// <summary>
    /// Tracks its own flag, so the confirm field can be revealed independently of the main field.
    /// </summary>
    private string ConfirmInputType => ShowConfirmPassword ? "text" : "password";

    private static readonly Regex EmailRegex = new Regex(
        @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    #endregion

    #region Culture helper

    /// <summary>
    /// CultureState wins over EvnobexAppState, and the literal fallback is used last. Only a null
    /// translation falls through; an empty string is kept.
    /// </summary>
    private string L(string key, string fallback)
    {
        // For example, if CultureState is cascaded but its T returns null for the key,
        // EvnobexAppState is tried next. If that is also absent or returns null, the English
        // fallback is used.
        return CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;
    }

    /// <summary>
    /// Only EvnobexAppState's CultureChanged is subscribed. Without a cascaded EvnobexAppState, culture
    /// changes do not trigger a re-render.
    /// </summary>
    protected override void OnInitialized()
    {
        // OnInitialized runs once, so an EvnobexAppState cascaded in later is never subscribed.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged()
    {
        // The event may be raised outside the renderer's synchronization context, so
        // StateHasChanged is marshalled through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Detaches the same handler, so the app state no longer references this component or
        // re-renders it after removal.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Runs on every keystroke ("oninput"), not only on change. Its EventCallback has this
    /// component as receiver, so the component re-renders once the handler completes.
    /// </summary>
    private async Task HandleInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, which keeps the length checks from throwing.
        Value = e.Value?.ToString() ?? string.Empty;

        await ValueChanged.InvokeAsync(Value);
        await OnCharacterEntered.InvokeAsync(Value);

        // Validation runs last, so parent callbacks receive the new text before IsValid reflects
        // it.
        await ValidateInput();
    }

    private async Task HandleFocusIn()
    {
        await OnFocusIn.InvokeAsync();
    }

    private async Task HandleFocusOut()
    {
        // Validating before OnFocusOut means the message is already set when the parent's
        // focus-out handler runs.
        await ValidateInput();
        await OnFocusOut.InvokeAsync();
    }

    private async Task HandleConfirmInput(ChangeEventArgs e)
    {
        // Editing the confirm field revalidates the whole component, so the mismatch message
        // clears as soon as either field makes them equal.
        ConfirmPassword = e.Value?.ToString() ?? string.Empty;
        await ValidateInput();
    }

    private async Task HandleConfirmBlur()
    {
        await ValidateInput();
    }

    /// <summary>
    /// No StateHasChanged call is needed because the click EventCallback re-renders this component
    /// after the handler runs.
    /// </summary>
    private void TogglePasswordVisibility()
    {
        ShowPassword = !ShowPassword;
    }

    private void ToggleConfirmPasswordVisibility()
    {
        ShowConfirmPassword = !ShowConfirmPassword;
    }

    #endregion

    #region Validation

    /// <summary>
    /// Stops at the first rule that decides the result, in this order: minimum length, maximum
    /// length, None, blank input, then format. For example, with MinLength 8 and Value "abc",
    /// length 3 &lt; 8 sets the message "Minimum 8 characters required." (the fallback text) and
    /// returns.
    /// </summary>
    private async Task ValidateInput()
    {
        // Length checks run independently of the Validation enum and take priority
        if (!string.IsNullOrEmpty(Value))
        {
            if (MinLength.HasValue && Value.Length < MinLength.Value)
            {
                IsValid = false;
                ValidationMessage = string.Format(L("TextInput_MinLength", "Minimum {0} characters required."), MinLength.Value);
                return;
            }

            // With MaxLength 10 and an 11-character Value, the message becomes "Maximum 10
            // characters allowed."
            if (MaxLength.HasValue && Value.Length > MaxLength.Value)
            {
                IsValid = false;
                ValidationMessage = string.Format(L("TextInput_MaxLength", "Maximum {0} characters allowed."), MaxLength.Value);
                return;
            }
        }

        // This also clears any message left from an earlier failed check.
        if (Validation == TextValidation.None)
        {
            IsValid = true;
            ValidationMessage = string.Empty;
            return;
        }

        // Whitespace-only text such as "   " passes here. However, it can already have failed
        // MinLength above, because that check only skips null or empty text.
        if (string.IsNullOrWhiteSpace(Value))
        {
            IsValid = true;
            ValidationMessage = string.Empty;
            return;
        }

        switch (Validation)
        {
            case TextValidation.EmailValidation:
                // When the regex fails, IsValid becomes false and the localized message is set.
                IsValid = EmailRegex.IsMatch(Value);
                ValidationMessage = IsValid ? string.Empty : L("TextInput_InvalidEmail", "Please enter a valid email address.");
                await OnInputValidated.InvokeAsync(IsValid);
                break;

            case TextValidation.PasswordValidation:
                // String == is an ordinal, case-sensitive comparison, so "Secret1" and "secret1"
                // mismatch. While the confirm field is still empty, any non-blank Value shows the
                // mismatch message.
                IsValid = !string.IsNullOrEmpty(Value) && Value == ConfirmPassword;
                ValidationMessage = IsValid ? string.Empty : L("TextInput_PasswordMismatch", "Passwords do not match.");
                await OnInputValidated.InvokeAsync(IsValid);
                break;

            // Catches any other TextValidation value, treating it as valid.
            default:
                IsValid = true;
                ValidationMessage = string.Empty;
                break;
        }
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Shown while the text is visible, as the control for hiding it again. EyeIcon is shown while
    /// the text is masked.
    /// </summary>
    private const string EyeOffIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">"
        + "<path d=\"M17.94 17.94A10.07 10.07 0 0 1 12 20c-7 0-11-8-11-8a18.45 18.45 0 0 1 5.06-5.94M9.9 4.24A9.12 9.12 0 0 1 12 4c7 0 11 8 11 8a18.5 18.5 0 0 1-2.16 3.19m-6.72-1.07a3 3 0 1 1-4.24-4.24\"></path>\n"
        + "                        <line x1=\"1\" y1=\"1\" x2=\"23\" y2=\"23\"></line></svg>";

    private const string EyeIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">"
        + "<path d=\"M1 12s4-8 11-8 11 8 11 8-4 8-11 8-11-8-11-8z\"></path>\n"
        + "                        <circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>";

    /// <summary>
    /// Uses CSS custom properties with literal fallbacks so the host page can restyle the control.
    /// It is emitted once per component instance.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n"
        + "    .evnobex-text-input-wrapper {\n"
        + "        display: inline-block;\n"
        + "        width: 100%;\n"
        + "    }\n\n"
        + "    .evnobex-text-input-container {\n"
        + "        position: relative;\n"
        + "        width: 100%;\n"
        + "    }\n\n"
        + "    .evnobex-text-input {\n"
        + "        width: 100%;\n"
        + "        box-sizing: border-box;\n"
        + "        padding: var(--evnobex-padding-y, 0.5rem) var(--evnobex-padding-x, 0.75rem);\n"
        + "        font-size: var(--evnobex-font-size-md, 1rem);\n"
        + "        font-family: var(--evnobex-font-family, inherit);\n"
        + "        line-height: 1.5;\n"
        + "        color: var(--evnobex-color-text, #212529);\n"
        + "        border: 1px solid var(--evnobex-color-border, #ced4da);\n"
        + "        border-radius: var(--evnobex-border-radius, 0.25rem);\n"
        + "        background-color: var(--evnobex-color-bg, #fff);\n"
        + "        transition: border-color var(--evnobex-transition-speed, 0.15s) ease-in-out, box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;\n"
        + "    }\n\n"
        + "    .evnobex-text-input.with-icon {\n"
        + "        padding-right: 2.5rem;\n"
        + "    }\n\n"
        + "    .evnobex-text-input:focus {\n"
        + "        outline: 0;\n"
        + "        border-color: var(--evnobex-color-border-focus, #80bdff);\n"
        + "        box-shadow: 0 0 0 var(--evnobex-focus-ring-width, 0.2rem) var(--evnobex-focus-shadow, rgba(0, 123, 255, 0.25));\n"
        + "    }\n\n"
        + "    .evnobex-text-input.invalid {\n"
        + "        border-color: var(--evnobex-color-danger, #dc3545);\n"
        + "    }\n\n"
        + "    .evnobex-text-input.invalid:focus {\n"
        + "        border-color: var(--evnobex-color-danger, #dc3545);\n"
        + "        box-shadow: 0 0 0 var(--evnobex-focus-ring-width, 0.2rem) rgba(220, 53, 69, 0.25);\n"
        + "    }\n\n"
        + "    .evnobex-text-input.valid {\n"
        + "        border-color: var(--evnobex-color-border, #ced4da);\n"
        + "    }\n\n"
        + "    .evnobex-text-input:disabled {\n"
        + "        background-color: var(--evnobex-color-disabled-bg, #e9ecef);\n"
        + "        opacity: 0.6;\n"
        + "        cursor: not-allowed;\n"
        + "    }\n\n"
        + "    .evnobex-password-toggle {\n"
        + "        position: absolute;\n"
        + "        right: 0.5rem;\n"
        + "        top: 50%;\n"
        + "        transform: translateY(-50%);\n"
        + "        background: none;\n"
        + "        border: none;\n"
        + "        cursor: pointer;\n"
        + "        padding: 0.25rem;\n"
        + "        display: flex;\n"
        + "        align-items: center;\n"
        + "        justify-content: center;\n"
        + "        color: var(--evnobex-color-text-muted, #6c757d);\n"
        + "        transition: color var(--evnobex-transition-speed, 0.15s);\n"
        + "    }\n\n"
        + "    .evnobex-password-toggle:hover {\n"
        + "        color: var(--evnobex-color-text, #495057);\n"
        + "    }\n\n"
        + "    .evnobex-password-toggle:focus {\n"
        + "        outline: none;\n"
        + "    }\n\n"
        + "    .evnobex-text-input-validation-message {\n"
        + "        color: var(--evnobex-color-danger, #dc3545);\n"
        + "        font-size: var(--evnobex-font-size-sm, 0.875rem);\n"
        + "        margin-top: 0.25rem;\n"
        + "    }\n"
        + "</style>";

    /// <summary>
    /// Sequence numbers are fixed literals, and each conditional branch has its own. Blazor's diff
    /// matches frames by these numbers, so they must stay constant across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Enabled)
        {
            // Shared by both inputs, so a password mismatch marks the main and confirm fields
            // invalid together.
            string validityClass = IsValid ? "valid" : "invalid";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-text-input-wrapper");

            // Main input with optional visibility toggle
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "evnobex-text-input-container");

            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", InputType);
            // For example, a password field in error with CssClass "wide" gets "evnobex-text-input
            // with-icon invalid wide".
            builder.AddAttribute(6, "class", $"evnobex-text-input {(HasPasswordToggle ? "with-icon" : "")} {validityClass} {CssClass}");
            builder.AddAttribute(7, "style", Style);
            builder.AddAttribute(8, "value", Value);
            builder.AddAttribute(9, "placeholder", Placeholder);
            // Blazor omits a boolean attribute whose value is false, so the input is enabled
            // unless Disabled is true.
            builder.AddAttribute(10, "disabled", Disabled);
            // The cast selects the object overload. A null MaxLength then leaves the maxlength
            // attribute off instead of rendering an empty one.
            builder.AddAttribute(11, "maxlength", (object?)MaxLength);
            builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.AddAttribute(13, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusIn));
            builder.AddAttribute(14, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
            builder.CloseElement();

            if (HasPasswordToggle)
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "evnobex-password-toggle");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
                // A tabindex of -1 keeps the toggle out of keyboard tab order, so tabbing moves
                // between the input fields.
                builder.AddAttribute(19, "tabindex", "-1");
                // Separate sequence numbers for the two icons make the diff replace the markup
                // when ShowPassword flips.
                if (ShowPassword)
                    builder.AddMarkupContent(20, EyeOffIcon);
                else
                    builder.AddMarkupContent(21, EyeIcon);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Confirm password field
            if (Validation == TextValidation.PasswordValidation)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "evnobex-text-input-container mt-2");

                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "type", ConfirmInputType);
                builder.AddAttribute(26, "class", $"evnobex-text-input with-icon {validityClass} {CssClass}");
                builder.AddAttribute(27, "style", Style);
                builder.AddAttribute(28, "value", ConfirmPassword);
                builder.AddAttribute(29, "placeholder", ConfirmPlaceholder);
                builder.AddAttribute(30, "disabled", Disabled);
                builder.AddAttribute(31, "maxlength", (object?)MaxLength);
                builder.AddAttribute(32, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleConfirmInput));
                // Blur on the confirm field revalidates but, unlike the main field, does not raise
                // OnFocusOut.
                builder.AddAttribute(33, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleConfirmBlur));
                builder.CloseElement();

                builder.AddMarkupContent(34, "\n\n            ");

                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "evnobex-password-toggle");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleConfirmPasswordVisibility));
                builder.AddAttribute(39, "tabindex", "-1");
                if (ShowConfirmPassword)
                    builder.AddMarkupContent(40, EyeOffIcon);
                else
                    builder.AddMarkupContent(41, EyeIcon);
                builder.CloseElement();

                builder.CloseElement();
            }

            // A failed check always sets a message. The emptiness test also hides the line if a
            // translation resolved to an empty string.
            if (!IsValid && !string.IsNullOrEmpty(ValidationMessage))
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "evnobex-text-input-validation-message");
                builder.AddContent(44, ValidationMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // This is placed outside the Enabled check, so the style block is rendered even when the
        // input itself is not.
        builder.AddMarkupContent(45, StyleMarkup);
    }

    #endregion
}
