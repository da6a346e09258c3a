namespace Evnobex.Components.Charts;

/// <summary>
/// A <see cref="EvnobexChartPie"/> variant with a hollow centre for part-of-whole callouts (utilisation %,
/// completion %, etc.). Sets <see cref="EvnobexChartPie.InnerRadius"/> to <c>0.6</c> by default — tune with
/// the inherited <c>InnerRadius</c> parameter.
/// </summary>
public class EvnobexChartDonut : EvnobexChartPie
{
    /// <summary>
    /// Setting the value in the constructor makes it the default, so an InnerRadius passed as a
    /// parameter still replaces 0.6.
    /// </summary>
    public EvnobexChartDonut()
    {
        InnerRadius = 0.6;
    }
}
