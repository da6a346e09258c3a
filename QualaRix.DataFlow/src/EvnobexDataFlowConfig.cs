namespace QualaRix.DataFlow
{
    /// <summary>
    /// Configuration for the Data Flow engine.
    /// </summary>
    public class EvnobexDataFlowConfig
    {
        /// <summary>
        /// Display name shown for this engine when no other name is set.
        /// </summary>
        public string FriendlyName { get; set; } = "Local Data Flow";

        public string Domain { get; set; } = "localhost";

        public bool IsEnabled { get; set; } = true;
    }
}
