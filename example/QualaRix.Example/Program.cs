using System.Text.Json.Serialization;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Tools;
using Evnobex.Components.Tools.Abstractions;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.SignalR;
using QualaRix.DataFlow;
using QualaRix.Example;
using QualaRix.Example.Components;
using QualaRix.Stubs;
using QualaRix.Stubs.Ai;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<IJavascriptService, EvnobexJavascriptService>();
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });
builder.Services.AddSignalR();
// The banner producer and the image library receive PNGs and pictures from the browser, beyond SignalR's 32 KB default.
builder.Services.Configure<HubOptions>(o => o.MaximumReceiveMessageSize = 32 * 1024 * 1024);
// The stand-in AI vendor (stubs/QualaRix.Stubs) fills the connect card's "OpenAI" slot once a key is pasted.
builder.Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
// The landing-page builder's Clone with AI fetches the page to clone with the HttpClient above and reads it with AngleSharp.
builder.Services.AddScoped<ILandingPageCloneFetcher, LandingPageCloneFetcher>();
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
app.MapStubTiles();
app.MapStubLlm();
// The landing-page builder's example project (a home and an about page), served as a .bptl file for its InitialBptlUrl.
app.MapGet("/landing/sample.bptl", () => Results.File(BptlSerializer.Serialize(new LandingPageProject
{
    Name = "Northwind sample",
    Pages =
    [
        new LandingPageDocument { Metadata = { Title = "Home", Slug = "home" }, Sections = LandingPageTemplates.GetAll().Single(t => t.Id == "business-landing").Sections },
        new LandingPageDocument { Metadata = { Title = "About", Slug = "about" }, Sections = LandingPageTemplates.GetAll().Single(t => t.Id == "minimal").Sections },
    ],
}), "application/octet-stream", "sample.bptl"));
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.MapEvnobexServerMonitorHub(logFilePaths: [ExampleLogFile.FilePath]);
app.MapEvnobexDataFlowHub();

ExampleLogFile.Append("Example started");

app.Run();
