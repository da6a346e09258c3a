namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Kind of value a filter column holds, which picks its editor and value slot.
    /// </summary>
    public enum EvnobexFilterDataType
    {
        /// <summary>
        /// String is the zero value, so columns filter by text by default.
        /// </summary>
        String,
        Integer,
        Decimal,
        Date,
        DateRange,
        Boolean,
        Dropdown,
        MultiSelect,
    }
}
