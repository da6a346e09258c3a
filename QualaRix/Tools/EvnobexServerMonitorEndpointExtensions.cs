using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Evnobex.Components.Tools
{
    /// <summary>
    /// Extension methods for mapping the EVNOBEX server monitor SignalR hub in the host application.
    /// </summary>
    public static class EvnobexServerMonitorEndpointExtensions
    {
        /// <summary>
        /// Maps the EVNOBEX server monitor SignalR hub to the specified endpoint pattern.
        /// </summary>
        /// <param name="endpoints">The endpoint route builder to register the hub with.</param>
        /// <param name="pattern">The URL pattern for the hub; defaults to "/evnobex-servermonitorhub".</param>
        /// <param name="logFilePaths">The log files the hub tails for this machine.</param>
        /// <returns>An endpoint convention builder for the mapped hub.</returns>
        public static IEndpointConventionBuilder MapEvnobexServerMonitorHub(
            this IEndpointRouteBuilder endpoints,
            string pattern = "/evnobex-servermonitorhub",
            string[]? logFilePaths = null)
        {
            EvnobexServerMonitorHub.LogFilePaths = logFilePaths ?? [];
            return endpoints.MapHub<EvnobexServerMonitorHub>(pattern);
        }
    }
}
