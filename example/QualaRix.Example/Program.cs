using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using QualaRix.Example;
using QualaRix.Example.Components;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<IJavascriptService, EvnobexJavascriptService>();
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });
builder.Services.AddSignalR();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.MapEvnobexServerMonitorHub(logFilePaths: [ExampleLogFile.FilePath]);

ExampleLogFile.Append("Example started");

app.Run();
