using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using QualaRix.Example.Components;
using QualaRix.Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<IJavascriptService, EvnobexJavascriptService>();
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });
builder.Services.AddSignalR();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapStubTiles();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
