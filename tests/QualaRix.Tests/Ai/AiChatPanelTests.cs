/*
 * bUnit tests that drive the /ai example page and its chat panel through clicks and input, reading
 * back the rendered markup and the recorded JS interop calls. JS interop runs loose, so a call
 * with no setup returns its default. For sessionStorage.getItem that default is null, meaning no
 * stored key, until a test sets a result for the key it needs. Storage writes, clipboard writes
 * and calls into the resize module are checked through JSInterop.Invocations.
 */
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using QualaRix.Stubs.Ai;
using AiPage = QualaRix.Example.Components.Pages.Ai;

namespace QualaRix.Tests.Ai;

/// <summary>The /ai example page with the stand-in vendor registered as Program.cs does.</summary>
public class AiChatPanelTests : BunitContext
{
    /// <summary>
    /// The sessionStorage key under which the panel keeps the openai vendor's key.
    /// </summary>
    const string KeyStorage = "evnobex.ai.byok.openai";
    const string SendButton = ".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn";

    public AiChatPanelTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        // Gives the page a web root that holds its two images.
        Services.AddSingleton<IWebHostEnvironment>(new ExampleWebRoot());
    }

    IRenderedComponent<EvnobexRoot> OpenPage()
    {
        // The page renders inside EvnobexRoot, and the first .evnobex-button opens the panel.
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<AiPage>());
        cut.Find(".evnobex-button").Click();
        return cut;
    }

    /// <summary>Opens the panel with a key for the stand-in already in the tab's sessionStorage.</summary>
    IRenderedComponent<EvnobexRoot> OpenWithKey(string key = "sk-test-12345", bool images = false)
    {
        // Set up before opening, so the key is already stored when the panel first renders.
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult(key);
        var cut = OpenPage();
        // Unless images are wanted, both page-image checkboxes are cleared, so prompts go out as
        // text only.
        if (!images)
            for (var i = 0; i < 2; i++) cut.FindAll(".ai-demo-images input")[i].Change(false);
        return cut;
    }

    static void Send(IRenderedComponent<EvnobexRoot> cut, string text)
    {
        cut.Find(".evnobex-ai-chat-input").Input(text);
        cut.Find(SendButton).Click();
    }

    static string LastReply(IRenderedComponent<EvnobexRoot> cut) =>
        cut.FindAll(".evnobex-ai-chat-bubble-ai .evnobex-ai-chat-bubble-text").Last().TextContent;

    [Fact]
    public void Without_a_key_the_connect_card_shows_and_a_pasted_key_is_cleaned_stored_and_opens_the_chat()
    {
        var cut = OpenPage();
        Assert.NotNull(cut.Find(".evnobex-ai-connect"));
        Assert.Empty(cut.FindAll(".evnobex-ai-chat-input"));

        // From now on the tab's storage holds the key the card writes.
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult("sk-abcd1234");
        cut.Find(".evnobex-ai-connect-paste select").Change("OpenAI");
        // The pasted value has outer spaces, a no-break space and curly quotes; the single write
        // below shows all of them removed.
        cut.Find(".evnobex-ai-connect-paste input").Change(" sk-ab\u00A0cd \u201C1234\u201D ");
        cut.Find(".evnobex-ai-connect-activate").Click();

        var write = Assert.Single(JSInterop.Invocations["sessionStorage.setItem"]);
        Assert.Equal([KeyStorage, "sk-abcd1234"], write.Arguments);
        Assert.Empty(cut.FindAll(".evnobex-ai-connect"));
        Assert.Contains("OpenAI (stand-in)", cut.Find(".evnobex-ai-chat-badge").GetAttribute("title"));
    }

    [Fact]
    public void Text_chat_replies_fires_OnTextResponse_and_sends_the_history_with_the_next_prompt()
    {
        var cut = OpenWithKey();
        // Whitespace-only input keeps Send disabled.
        cut.Find(".evnobex-ai-chat-input").Input("   ");
        Assert.True(cut.Find(SendButton).HasAttribute("disabled"));
        Assert.Empty(cut.FindAll(".evnobex-ai-chat-bubble-user"));

        Send(cut, "Hello there");
        // The reply repeats the prompt with its word and character counts. .ai-demo-text mirrors
        // it, which is how the page shows that OnTextResponse fired.
        Assert.Equal("[default model] You asked: \"Hello there\" (2 words, 11 characters). This is the first message of the conversation.",
            LastReply(cut));
        Assert.Equal(LastReply(cut), cut.Find(".ai-demo-text").TextContent);

        Send(cut, "And then?");
        // The second reply counts one earlier prompt and one earlier reply, so the history went
        // out with the new prompt.
        Assert.EndsWith("This is message 2 of the conversation; 1 earlier prompts and 1 replies came with it.", LastReply(cut));
        Assert.Equal(LastReply(cut), cut.Find(".ai-demo-text").TextContent);
    }

    [Fact]
    public void Vision_replies_describe_one_of_the_page_images_and_then_both()
    {
        var cut = OpenWithKey(images: true);
        // Only the first image stays checked for the first prompt.
        cut.FindAll(".ai-demo-images input")[1].Change(false);

        Send(cut, "What is this?");
        // Waits because the vision reply arrives after the render that sent it; 2487 bytes is the
        // size the example serves house.png at.
        cut.WaitForAssertion(() => Assert.Equal(
            "[default model] 1 image for \"What is this?\": 1) image/png, 2487 bytes, 160×120 px.", LastReply(cut)));

        cut.FindAll(".ai-demo-images input")[1].Change(true);
        Send(cut, "And these?");
        cut.WaitForAssertion(() => Assert.Equal(
            "[default model] 2 images for \"And these?\": 1) image/png, 2487 bytes, 160×120 px; 2) image/jpeg, 3852 bytes, 240×150 px.",
            LastReply(cut)));
    }

    [Fact]
    public void Image_mode_shows_the_generated_png_inline_and_fires_OnImageResponse()
    {
        var cut = OpenWithKey();
        // The toggle's last button switches the composer to image generation.
        cut.Find(".evnobex-ai-chat-modetoggle button:last-child").Click();
        Send(cut, "a red sunset");

        Assert.StartsWith("data:image/png;base64,iVBORw0KGgo", cut.Find(".evnobex-ai-chat-bubble-image").GetAttribute("src"));
        Assert.Matches(@"^image/png, \d+ bytes, 256×256 px$", cut.Find(".ai-demo-image").TextContent);
    }

    [Fact]
    public void The_Image_Text_toggle_needs_both_Text_and_ImageGen_enabled()
    {
        JSInterop.Setup<string?>("sessionStorage.getItem", KeyStorage).SetResult("sk-test-12345");
        // The panel is rendered directly, with Text and Vision enabled but not ImageGen.
        var cut = Render<EvnobexRoot>(r => r.AddChildContent<EvnobexAiChatPanel>(p => p
            .Add(c => c.Visible, true).Add(c => c.EnabledCapabilities, AiCapabilities.Text | AiCapabilities.Vision)));

        Assert.NotNull(cut.Find(".evnobex-ai-chat-input"));
        Assert.Empty(cut.FindAll(".evnobex-ai-chat-modetoggle"));
    }

    [Fact]
    public void A_picked_model_goes_with_the_call_is_kept_in_the_session_and_restored_on_reopen()
    {
        var cut = OpenWithKey();
        cut.Find(".evnobex-ai-chat-modelrows .evnobex-dropdown-icon-btn").Click();
        cut.FindAll(".evnobex-dropdown-item").First(i => i.TextContent.Trim() == "gpt-4o-mini").Click();

        // Picking a model writes it once, under a key per vendor and capability.
        var write = Assert.Single(JSInterop.Invocations["sessionStorage.setItem"]);
        Assert.Equal(["evnobex.ai.model.openai.text", "gpt-4o-mini"], write.Arguments);
        Send(cut, "Which model?");
        Assert.StartsWith("[gpt-4o-mini] ", LastReply(cut));

        // Storage now returns that model, so the reopened panel must show it in the picker.
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.model.openai.text").SetResult("gpt-4o-mini");
        cut.Find(".evnobex-ai-chat-close").Click();
        cut.Find(".evnobex-button").Click();
        Assert.Equal("gpt-4o-mini", cut.Find(".evnobex-ai-chat-modelrows .evnobex-dropdown-input").GetAttribute("value"));
    }

    [Fact]
    public async Task A_reply_can_be_copied_the_panel_resized_by_dragging_and_closed()
    {
        var cut = OpenWithKey();
        Send(cut, "Copy me");
        cut.Find(".evnobex-ai-chat-bubble-action").Click();
        Assert.Equal(LastReply(cut), Assert.Single(JSInterop.Invocations["navigator.clipboard.writeText"]).Arguments[0]);

        // The module is set up only now, before the first drag, under the path the panel imports
        // it from.
        var module = JSInterop.SetupModule("./_content/QualaRix/js/evnobexAiChatPanel.js");
        module.SetupVoid("startPanelResize", _ => true);
        var panel = cut.FindComponent<EvnobexAiChatPanel>();
        cut.Find(".evnobex-ai-chat-resize-handle").MouseDown(new MouseEventArgs { ClientX = 900 });
        // The third argument passed to startPanelResize is the pointer's ClientX.
        Assert.Equal(900.0, Assert.Single(module.Invocations["startPanelResize"]).Arguments[2]);
        // Called through InvokeAsync so the re-render runs on the renderer's dispatcher; the shell
        // then carries the new width as inline style.
        await cut.InvokeAsync(() => panel.Instance.OnPanelResized(620));
        Assert.Equal("width: 620px;", cut.Find(".evnobex-ai-chat-shell").GetAttribute("style"));

        // A second drag starts only after the first one has ended.
        cut.Find(".evnobex-ai-chat-resize-handle").MouseDown(new MouseEventArgs { ClientX = 700 });
        Assert.Single(module.Invocations["startPanelResize"]);
        panel.Instance.OnPanelResizeEnd();
        cut.Find(".evnobex-ai-chat-resize-handle").MouseDown(new MouseEventArgs { ClientX = 700 });
        Assert.Equal(2, module.Invocations["startPanelResize"].Count);

        cut.Find(".evnobex-ai-chat-close").Click();
        Assert.Empty(cut.FindAll(".evnobex-ai-chat-shell"));
        // Closing reports Visible as false back to the page.
        Assert.Equal("False", cut.Find(".ai-demo-visible").TextContent);
    }

    [Fact]
    public void A_key_the_vendor_refuses_shows_the_error_bubble_and_the_composer_stays_usable()
    {
        var cut = OpenWithKey("abc");
        Send(cut, "Hello?");

        Assert.Equal("The stand-in vendor refused the API key: 3 characters, at least 8 expected.",
            cut.Find(".evnobex-ai-chat-bubble-error").TextContent);
        // OnTextResponse did not fire, so the page still shows "none".
        Assert.Equal("none", cut.Find(".ai-demo-text").TextContent);
        cut.Find(".evnobex-ai-chat-input").Input("Again");
        Assert.False(cut.Find(SendButton).HasAttribute("disabled"));
    }

    /// <summary>The example's wwwroot, where the page's two images live.</summary>
    sealed class ExampleWebRoot : IWebHostEnvironment
    {
        public ExampleWebRoot()
        {
            // Walks up from the test output folder until it finds a directory containing
            // "example". If the root is reached first, Parent is null and the loop throws.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "example"))) dir = dir.Parent!;
            WebRootPath = Path.Combine(dir.FullName, "example", "QualaRix.Example", "wwwroot");
            WebRootFileProvider = new PhysicalFileProvider(WebRootPath);
        }

        public string WebRootPath { get; set; }
        public IFileProvider WebRootFileProvider { get; set; }
        public string ApplicationName { get; set; } = "QualaRix.Example";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = "";
        public string EnvironmentName { get; set; } = "Development";
    }
}
