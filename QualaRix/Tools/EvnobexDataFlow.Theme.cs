/*
 * Declares the DataFlowTheme enum, with four values, next to an empty declaration of the
 * EvnobexDataFlow component class.
 */
using QualaRix.DataFlow;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexDataFlow : ComponentBase
    {
    }

    #region Project

    /// <summary>
    /// Dark comes first, so it equals zero and is the default value of any unassigned
    /// DataFlowTheme.
    /// </summary>
    public enum DataFlowTheme { Dark, Light, Blueprint, Nord }
    #endregion
}
