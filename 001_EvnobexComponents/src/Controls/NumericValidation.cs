namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Validation applied to a numeric input.
    /// </summary>
    public enum NumericValidation
    {
        /// <summary>
        /// None is the zero value, so numeric inputs are unvalidated by default.
        /// </summary>
        None,
        Integer,
        Decimal,
        Currency,
        Percentage,
    }
}
