using System.Text.Json.Serialization;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.SignalR;
using QualaRix.DataFlow;
using QualaRix.Example.Components;
using QualaRix.Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<IJavascriptService, EvnobexJavascriptService>();
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });
builder.Services.AddSignalR();
// Data-flow hub: connector configs keep their concrete type (the designer's client registers the same).
builder.Services.Configure<JsonHubProtocolOptions>(o =>
{
    o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter());
    o.PayloadSerializerOptions.Converters.Add(new ConnectorConfigConverter());
});
// Stand-in worker that answers the designer's connection tests for the service "localhost".
builder.Services.AddHostedService(sp => new DataFlowWorkerStub(
    sp.GetRequiredService<IServer>(), sp.GetRequiredService<IHostApplicationLifetime>(), "/evnobex-dataflowhub", "localhost"));

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.MapEvnobexDataFlowHub();

app.Run();
