using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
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
// The stand-in AI vendor (stubs/QualaRix.Stubs) fills the connect card's "OpenAI" slot once a key is pasted.
builder.Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapStubTiles();
app.MapStubLlm();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.MapEvnobexServerMonitorHub(logFilePaths: [ExampleLogFile.FilePath]);

ExampleLogFile.Append("Example started");

app.Run();
