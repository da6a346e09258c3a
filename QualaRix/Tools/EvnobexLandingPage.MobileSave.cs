/*
 * Mobile menu handlers that each clear one visibility flag, _showFileMenu for the file menu or
 * _mobileSavePanelOpen for the save panel, then await a shared save or export routine. Clearing
 * the flag before the await lets the menu close while the longer operation runs.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.NetworkInformation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Evnobex.Components.Controls;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexLandingPage
    {
        private async Task SaveFromMobilePanel()
        {
            _showFileMenu = false;
            await SaveBptl(false);
        }

        /// <summary>
        /// Differs from SaveFromMobilePanel only in passing true to SaveBptl.
        /// </summary>
        private async Task SaveAsFromMobilePanel()
        {
            _showFileMenu = false;
            await SaveBptl(true);
        }

        private async Task ExportHtmlFromMobilePanel()
        {
            _showFileMenu = false;
            await ExportHtml();
        }

        private async Task ExportZipFromMobilePanel()
        {
            _showFileMenu = false;
            await ExportProjectZip();
        }

        private async Task ExportGdprFromMobilePanel()
        {
            _showFileMenu = false;
            await ExportGdprModule();
        }

        /// <summary>
        /// Makes the same SaveBptl(false) call as SaveFromMobilePanel, but closes the separate save
        /// panel instead of the file menu.
        /// </summary>
        private async Task SaveFromMobile()
        {
            _mobileSavePanelOpen = false;
            await SaveBptl(false);
        }

        private async Task ExportFromMobile()
        {
            _mobileSavePanelOpen = false;
            await ExportHtml();
        }
    }
}
