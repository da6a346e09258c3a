/*
 * Declares a component with a render-mode and an enabled parameter. Its GetSimplifiedRenderMode
 * helper turns the inherited AssignedRenderMode into a short text label.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace Evnobex.Components.Rendering;
public partial class EvnobexBlazorRenderInformation : IDisposable
{
    [Parameter]
    public RenderInfoMode Mode { get; set; }
    [Parameter]
    public bool Enabled { get; set; } = true;
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        base.OnAfterRender(firstRender);
    }
    void IDisposable.Dispose()
    {
    }

    /// <summary>
    /// Returns "Null" when no mode is assigned. Otherwise it returns the text after the last dot of
    /// the mode's ToString, so "A.B.InteractiveServerRenderMode" gives
    /// "InteractiveServerRenderMode". A name with no dot is returned whole.
    /// </summary>
    private string GetSimplifiedRenderMode()
    {
        if (AssignedRenderMode == null)
        {
            return "Null";
        }

        var fullName = AssignedRenderMode.ToString() ?? "";
        var lastDotIndex = fullName.LastIndexOf('.');

        return lastDotIndex >= 0 ? fullName.Substring(lastDotIndex + 1) : fullName;
    }
}
