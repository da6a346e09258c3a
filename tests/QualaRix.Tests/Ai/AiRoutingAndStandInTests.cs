/*
 * Covers three things outside the rendered panel: the order in which AiKeyResolver takes keys, the
 * PNG and error results of the clients that StandInAiClientFactory builds, and the example app
 * serving its AI page and assets over HTTP. Each resolver call gets a fresh provider from Host,
 * with openai named as the Text provider. Localize returns its fallback, so display strings can be
 * compared as written.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using QualaRix.Stubs.Ai;

namespace QualaRix.Tests.Ai;

public class AiRoutingAndStandInTests : BunitContext
{
    public AiRoutingAndStandInTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// more adds registrations after the defaults, e.g. a server-side text client.
    /// </summary>
    static IServiceProvider Host(Action<IServiceCollection>? more = null)
    {
        var services = new ServiceCollection();
        services.AddEvnobexAi(o => o.UseProviderFor("openai", AiCapability.Text)
            .Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        more?.Invoke(services);
        return services.BuildServiceProvider();
    }

    static string Localize(string key, string fallback) => fallback;

    [Fact]
    public async Task Resolver_takes_the_instance_key_then_the_cascaded_key_then_the_tab_key_and_else_the_server_client()
    {
        var services = Host();
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("k-tab");
        var cascaded = new EvnobexAiVendorKeys { OpenAI = "k-cascaded" };

        // The instance key wins over the cascaded and tab keys, and asking for all capabilities
        // also builds the vision and image clients.
        var r = await AiKeyResolver.ResolveAsync(services, JSInterop.JSRuntime,
            new EvnobexAiVendorKeys { OpenAI = "k-instance" }, cascaded, AiCapabilities.All, Localize);
        Assert.Equal(("k-instance", "openai", "via host"), (r.ResolvedKeys["OpenAI"], r.TextVendor, r.TextSource));
        Assert.NotNull(r.VisionClient);
        Assert.NotNull(r.ImageClient);

        // A whitespace-only instance key counts as none, so the cascaded key is used; asking for
        // Text alone leaves the vision client null.
        r = await AiKeyResolver.ResolveAsync(services, JSInterop.JSRuntime,
            new EvnobexAiVendorKeys { OpenAI = "  " }, cascaded, AiCapabilities.Text, Localize);
        Assert.Equal("k-cascaded", r.ResolvedKeys["OpenAI"]);
        Assert.Null(r.VisionClient);

        // With no instance or cascaded keys passed, the key comes from the tab's sessionStorage.
        r = await AiKeyResolver.ResolveAsync(services, JSInterop.JSRuntime, AiCapabilities.Text, Localize);
        Assert.Equal(("k-tab", "via you"), (r.ResolvedKeys["OpenAI"], r.TextSource));

        // No key anywhere: the slot falls back to a server-registered client, labelled by the provider the host named.
        var server = new StandInTextAiClient("sk-server-key");
        // A separate context with no storage results set up, so the resolver finds no tab key
        // either.
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        r = await AiKeyResolver.ResolveAsync(Host(s => s.AddSingleton<ITextAiClient>(server)), ctx.JSInterop.JSRuntime,
            AiCapabilities.Text | AiCapabilities.Vision, Localize);
        Assert.Same(server, r.TextClient);
        Assert.Equal(("OpenAI (stand-in)", "via server"), (r.TextDisplay, r.TextSource));
        Assert.Null(r.VisionClient);
        Assert.Empty(r.ResolvedKeys);
    }

    [Fact]
    public async Task Stand_in_image_is_a_png_of_the_request_colour_and_every_client_refuses_an_empty_key()
    {
        var factory = new StandInAiClientFactory();
        var image = (await factory.CreateImageGenClient("sk-test-12345").GenerateAsync("Be brief\n\nUser request: a red sunset")).Value!;

        var png = image.Bytes;
        // IHDR's width and height sit 16 and 20 bytes into the file, after the 8-byte signature
        // and the chunk's length and type.
        Assert.Equal((256, 256), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        // IHDR takes 25 bytes from offset 8, so the next chunk's length is at 33, its type at 37
        // and its data at 41; the test expects that chunk to be IDAT.
        var idatLength = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(33));
        Assert.Equal("IDAT", System.Text.Encoding.ASCII.GetString(png, 37, 4));
        using var z = new ZLibStream(new MemoryStream(png, 41, idatLength), CompressionMode.Decompress);
        using var raw = new MemoryStream();
        z.CopyTo(raw);
        // ColourOf is given only the request text, so the preamble before it does not change the
        // colour.
        var (r, g, b) = StandInImageGenAiClient.ColourOf("a red sunset");
        // Each scanline is filter byte 0 followed by 256 RGB triples, so the whole image is one
        // flat colour.
        var row = new byte[] { 0 }.Concat(Enumerable.Repeat(new[] { r, g, b }, 256).SelectMany(p => p));
        Assert.Equal(Enumerable.Repeat(row, 256).SelectMany(x => x), raw.ToArray());
        Assert.NotEqual(StandInImageGenAiClient.ColourOf("a red sunset"), StandInImageGenAiClient.ColourOf("a blue sea"));

        var text = await factory.CreateTextClient("")!.GenerateAsync("hi");
        var vision = await factory.CreateVisionClient("").DescribeAsync(png, "image/png", "what?");
        var gen = await factory.CreateImageGenClient("").GenerateAsync("a cat");
        // An empty key gives every client kind a failed result with Unauthorized rather than an
        // exception.
        Assert.All(new[] { (text.IsSuccess, text.ErrorKind), (vision.IsSuccess, vision.ErrorKind), (gen.IsSuccess, gen.ErrorKind) },
            x => Assert.Equal((false, AiErrorKind.Unauthorized), x));
    }

    [Fact]
    public async Task Example_serves_the_ai_page_its_images_and_the_panel_script_and_stylesheet()
    {
        await using var app = new WebApplicationFactory<Program>();
        var client = app.CreateClient();

        Assert.Contains("AI chat panel", await client.GetStringAsync("/ai"));
        Assert.Contains("export function startPanelResize", await client.GetStringAsync("/_content/QualaRix/js/evnobexAiChatPanel.js"));
        Assert.Contains(".evnobex-ai-chat-shell", await client.GetStringAsync("/_content/QualaRix/css/evnobex-ai.css"));
        // The same size the vision reply reports for the first page image.
        Assert.Equal(2487, (await client.GetByteArrayAsync("/ai/house.png")).Length);
    }
}
