namespace Evnobex.Components.Animation;

/// <summary>
/// Event arguments for a lightning spark.
/// </summary>
public class EvnobexLightningSparkEventArgs
{
    /// <summary>
    /// Position and spark count for a single spark event.
    /// </summary>
    public double X { get; set; }
    public double Y { get; set; }
    public int SparkCount { get; set; }
}
