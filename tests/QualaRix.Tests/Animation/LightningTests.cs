/*
 * Checks EvnobexLightningEffect through bUnit against a recorded lightning module. It covers how
 * the Strikes parameter turns into fireLightning calls, how spark and completion callbacks from
 * the script reach the example page, and how renderer calls report what the script actually uses.
 * Firing on the page sends the current options first and then the strike count.
 */
using Bunit;
using Evnobex.Components.Animation;
using Microsoft.JSInterop;
using AnimationPage = QualaRix.Example.Components.Pages.Animation;

namespace QualaRix.Tests.Animation;

public class LightningTests : BunitContext
{
    private const string LightningModule = "./_content/QualaRix/js/evnobexLightningEffect.js";
    private readonly BunitJSModuleInterop _module;

    public LightningTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(LightningModule);
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexAnimationEffect.js");
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexBackground.js");
    }

    [Fact]
    public async Task Fire_on_the_example_page_sends_the_strikes_lists_each_spark_event_and_rearms_on_complete()
    {
        var cut = Render<AnimationPage>();
        var lightning = cut.FindComponent<EvnobexLightningEffect>();
        // The page's count and spark controls feed the effect. Fire sends sparkCount 12 through
        // updateLightningOptions, then fireLightning with 4 strikes as argument 1, and the fire
        // button stays disabled until the script reports completion.
        cut.Find("#demo-lightning-count").Change("4");
        cut.Find("#demo-lightning-sparks").Input("12");

        cut.Find("#demo-lightning-fire").Click();

        var update = AnimationEffectTests.Options(_module.VerifyInvoke("updateLightningOptions"));
        Assert.Equal(12, update.GetProperty("sparkCount").GetInt32());
        Assert.Equal(4, _module.VerifyInvoke("fireLightning").Arguments[1]);
        Assert.True(cut.Find("#demo-lightning-fire").HasAttribute("disabled"));

        // These are the callbacks the script makes. The spark event is logged with its position
        // and spark count. Completion is counted and re-enables the button, so a second click
        // fires again.
        await cut.InvokeAsync(() => lightning.Instance.NotifySparksFired(120.5, 80, 12));
        await cut.InvokeAsync(() => lightning.Instance.NotifyComplete());

        Assert.Equal("OnSparksFired at (120.5, 80) with 12 sparks", cut.Find("#demo-lightning-sparks-log li").TextContent);
        Assert.Equal("1", cut.Find("#demo-lightning-complete").TextContent);
        Assert.False(cut.Find("#demo-lightning-fire").HasAttribute("disabled"));
        cut.Find("#demo-lightning-fire").Click();
        Assert.Equal(2, _module.Invocations["fireLightning"].Count);
    }

    [Fact]
    public void Only_a_new_positive_count_fires_and_zero_rearms_the_same_count()
    {
        var cut = Render<EvnobexLightningEffect>(p => p.Add(x => x.Strikes, 2));
        // initLightning gets the div id, the options and the .NET reference the script uses for
        // callbacks. Strikes 2 at setup fires once.
        var init = _module.VerifyInvoke("initLightning");
        Assert.Equal(cut.Find("div").Id, init.Arguments[0]);
        Assert.IsAssignableFrom<DotNetObjectReference<EvnobexLightningEffect>>(init.Arguments[2]);

        // Repeating 2 fires nothing and 3 fires. 0 and -1 fire nothing, but 0 clears the last
        // count, so the next 3 fires again, giving [2, 3, 3]. updateLightningOptions is expected
        // twice over this sequence.
        cut.Render(p => p.Add(x => x.Strikes, 2));
        cut.Render(p => p.Add(x => x.Strikes, 3));
        cut.Render(p => p.Add(x => x.Strikes, 0));
        cut.Render(p => p.Add(x => x.Strikes, -1));
        cut.Render(p => p.Add(x => x.Strikes, 3));

        Assert.Equal([2, 3, 3], _module.Invocations["fireLightning"].Select(i => (int)i.Arguments[1]!));
        Assert.Equal(2, _module.Invocations["updateLightningOptions"].Count);
    }

    [Fact]
    public async Task Renderer_calls_return_what_the_script_uses_and_a_fallback_is_reported()
    {
        // The script falls back to "canvas". SetRendererAsync returns that instead of the
        // requested "webgl", and OnRendererChanged fires when the script calls
        // NotifyRendererChanged.
        _module.Setup<string>("setLightningRenderer", _ => true).SetResult("canvas");
        var reported = new List<string>();
        var cut = Render<EvnobexLightningEffect>(p => p
            .Add(x => x.Renderer, "webgl")
            .Add(x => x.OnRendererChanged, r => reported.Add(r)));

        Assert.Equal("webgl", AnimationEffectTests.Options(_module.VerifyInvoke("initLightning")).GetProperty("renderer").GetString());
        Assert.Equal("canvas", await cut.InvokeAsync(() => cut.Instance.SetRendererAsync("webgl")));
        await cut.InvokeAsync(() => cut.Instance.NotifyRendererChanged("canvas"));
        Assert.Equal(["canvas"], reported);

        // Disposal tears the effect down through destroyLightning.
        await DisposeComponentsAsync();
        _module.VerifyInvoke("destroyLightning");
    }
}
