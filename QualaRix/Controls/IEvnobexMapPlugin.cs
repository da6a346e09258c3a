using System.Threading.Tasks;

namespace Evnobex.Components.Controls
{
    /// <summary>
    /// A plugin that is notified once the map has been initialized.
    /// </summary>
    internal interface IEvnobexMapPlugin
    {
        /// <summary>
        /// Identifies the plugin to the map.
        /// </summary>
        string PluginId { get; }

        /// <summary>
        /// Called after the map has finished initializing.
        /// </summary>
        Task OnMapInitialized();
    }
}
