namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Validation applied to a numeric input.
    /// </summary>
    public enum NumericValidation
    {
        /// <summary>
        /// Generic is the zero value, so numeric inputs are unvalidated by default.
        /// </summary>
        Generic,
        Integer,
        Decimal,
        Currency,
        Percentage,
    }
}
