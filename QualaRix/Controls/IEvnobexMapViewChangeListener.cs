namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Receives notifications when the map view changes.
    /// </summary>
    internal interface IEvnobexMapViewChangeListener
    {
        /// <summary>
        /// Called each time the map view changes.
        /// </summary>
        void OnViewChanged();
    }
}
