/*
 * Carries an optional start and end date together with a resolution, used to filter a bar graph.
 */
namespace Evnobex.Components.Controls
{
    public class EvnobexBarGraphFilterEventArgs
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public EvnobexBarGraphResolution Resolution { get; set; }
    }
}
