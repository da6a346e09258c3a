/*
 * After the component's first render, asks the injected JavaScript service to run the function
 * named by InitialWasmFunction from the file at WasmCompiledFile, passing WasmArgs, and then
 * re-renders. This happens once per component instance, because later renders skip it.
 */
using Evnobex.Components.Common;
using Evnobex.Entities;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evnobex.Components.Rendering;
public partial class EvnobexWebassemblyLoader : ComponentBase, IDisposable
{
    [Inject]
    IJavascriptService JavaScriptService { get; set; } = null!;
    [Inject]
    private IJSRuntime JS { get; set; } = null!;
    [Parameter]
    public string WasmCompiledFile { get; set; } = string.Empty;
    [Parameter]
    public string InitialWasmFunction { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty, so the function is called with no arguments unless the parent supplies some.
    /// </summary>
    [Parameter]
    public List<string> WasmArgs { get; set; } = [];
    [Parameter]
    public bool Debug { get; set; }
    private EvnobexStack<EvnobexDebugInfo> _feedbackData = new();
    private object? result;
    protected override async Task OnInitializedAsync()
    {
        base.OnInitialized();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The call waits for the first render, because JavaScript interop in Blazor needs the page
        // rendered.
        if (firstRender)
        {
            await InvokeWasm();
            await InvokeAsync(StateHasChanged);
        }

        base.OnAfterRender(firstRender);
    }
    private async Task InvokeWasm()
    {
        // Without an injected service, nothing is run and the component still re-renders.
        if (JavaScriptService != null)
        {
            JavaScriptService.RunWasmFunction(WasmCompiledFile, InitialWasmFunction, WasmArgs);
        }
    }
    void IDisposable.Dispose()
    {
    }
}
