namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Validation applied to a text input.
    /// </summary>
    public enum TextValidation
    {
        /// <summary>
        /// None is the zero value, so text inputs are unvalidated by default.
        /// </summary>
        None,
        EmailValidation,
        PasswordValidation,
    }
}
