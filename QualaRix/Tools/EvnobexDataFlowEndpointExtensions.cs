/*
 * Registers the DataFlow SignalR hub with ASP.NET Core endpoint routing, so a host can expose it
 * at a URL of its choice with one call during endpoint setup.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Extension methods for mapping the EVNOBEX DataFlow SignalR hub in the host application.
    /// </summary>
    public static class EvnobexDataFlowEndpointExtensions
    {
        /// <summary>
        /// Maps the EVNOBEX DataFlow SignalR hub to the specified endpoint pattern.
        /// </summary>
        /// <param name="endpoints">The endpoint route builder to register the hub with.</param>
        /// <param name="pattern">The URL pattern for the hub; defaults to "/evnobex-dataflowhub".</param>
        /// <returns>An endpoint convention builder for the mapped hub.</returns>
        public static IEndpointConventionBuilder MapEvnobexDataFlowHub(
            this IEndpointRouteBuilder endpoints,
            string pattern = "/evnobex-dataflowhub")
        {
            // Returns the builder from MapHub so the host can chain conventions, such as
            // authorization, onto the hub endpoint.
            return endpoints.MapHub<EvnobexDataFlowHub>(pattern);
        }
    }
}
