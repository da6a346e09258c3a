/*
 * Holds the map position of a click, which defaults to (0, 0) until set.
 */
namespace  Evnobex.Components.Controls
{
    public class EvnobexMapClickEventArgs
    {
        public EvnobexLatLng LatLng { get; set; } = new(0, 0);
     }
}
