/*
 * Renders EvnobexAnimationEffect and the example Animation page with bUnit and checks the calls
 * they make into the effect script, reading each call's options the way the script receives them.
 * All tests share the module recorder set up in the constructor. Results a test needs, such as the
 * WebGL probe or the renderer name, are planned per test, and every other call gets a default
 * answer. The cases cover which init function an effect uses, how options are converted and
 * clamped, when an effect is rebuilt and when it is updated live, when a slide or zoom starts, and
 * that a failed init leaves nothing to start or destroy.
 */
using System.Text.Json;
using Bunit;
using Evnobex.Components.Animation;
using Evnobex.Entities;
using Microsoft.JSInterop;
using AnimationPage = QualaRix.Example.Components.Pages.Animation;

namespace QualaRix.Tests.Animation;

public class AnimationEffectTests : BunitContext
{
    private const string EffectModule = "./_content/QualaRix/js/evnobexAnimationEffect.js";
    /// <summary>
    /// Records every call made through the effect module, so Invocations and VerifyInvoke can read
    /// the calls back by function name.
    /// </summary>
    private readonly BunitJSModuleInterop _module;

    public AnimationEffectTests()
    {
        // Loose mode answers calls that have no matching setup with default values instead of
        // failing, so only the calls a test reads need planned results.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(EffectModule);
        // The example page renders all three components, so the background and lightning modules
        // are set up as well, even though these tests only read the effect module.
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexBackground.js");
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexLightningEffect.js");
    }

    // Options go to the script as the interop serialises them: camelCase.
    internal static JsonElement Options(JSRuntimeInvocation invocation, int index = 1) =>
        JsonSerializer.SerializeToElement(invocation.Arguments[index], new JsonSerializerOptions(JsonSerializerDefaults.Web));

    [Fact]
    public async Task Water_ripple_probes_WebGL_sets_up_the_canvas_with_opacity_and_reports_the_renderer_the_script_uses()
    {
        // WebGL is reported missing and the script answers "canvas". The component still asks for
        // "webgl", so the test can see both facts come back through its callbacks.
        _module.Setup<bool>("checkWebGLSupport").SetResult(false);
        _module.Setup<string>("getAnimationRenderer", _ => true).SetResult("canvas");
        var renderers = new List<string>();
        var noWebGL = 0;

        var cut = Render<EvnobexAnimationEffect>(p => p
            .Add(x => x.Effect, EvnobexEffect.WaterRipple)
            .Add(x => x.Color, "#00ffcc")
            .Add(x => x.Transparency, 0.25)
            .Add(x => x.Renderer, "webgl")
            .Add(x => x.OnWebGLNotSupported, () => noWebGL++)
            .Add(x => x.OnRendererChanged, r => renderers.Add(r)));

        // Argument 0 is the id of the component's div and argument 1 holds the options.
        // Transparency 0.25 arrives as transparency 0.75, which is one minus the parameter.
        // Quality is not set here and arrives as 70.
        var init = _module.VerifyInvoke("initWaterRipple");
        var id = cut.Find("div").Id;
        Assert.Equal(id, init.Arguments[0]);
        var options = Options(init);
        Assert.Equal("#00ffcc", options.GetProperty("color").GetString());
        Assert.Equal(0.75, options.GetProperty("transparency").GetDouble());
        Assert.Equal(70, options.GetProperty("quality").GetInt32());
        Assert.Equal("webgl", options.GetProperty("renderer").GetString());
        Assert.Equal(1, noWebGL);
        Assert.Equal(["canvas"], renderers);

        // Disposing the component must call destroyEffect with the same div id the effect was set
        // up on.
        await DisposeComponentsAsync();
        Assert.Equal(id, _module.VerifyInvoke("destroyEffect").Arguments[0]);
    }

    [Fact]
    public void On_the_example_page_colour_speed_and_quality_set_the_effect_up_again_and_the_angle_moves_the_perspective_live()
    {
        var cut = Render<AnimationPage>();
        Assert.Equal("#ffffff", Options(_module.VerifyInvoke("initWaterRipple")).GetProperty("color").GetString());

        // Each of these three inputs rebuilds the effect. The last initWaterRipple carries all
        // three values, and three destroyEffect calls show that each rebuild tore down the
        // previous effect first.
        cut.Find("#demo-effect-color").Input("#ff0000");
        cut.Find("#demo-effect-speed").Input("7");
        cut.Find("#demo-effect-quality").Input("20");

        var last = Options(_module.Invocations["initWaterRipple"][^1]);
        Assert.Equal("#ff0000", last.GetProperty("color").GetString());
        Assert.Equal(7, last.GetProperty("speed").GetDouble());
        Assert.Equal(20, last.GetProperty("quality").GetInt32());
        Assert.Equal(3, _module.Invocations["destroyEffect"].Count);

        // After switching to Perspective, angle and zoom go through updateOptions without a second
        // initPerspective. Zoom 150 is sent as 100.
        cut.Find("#demo-effect-type").Change("Perspective");
        cut.Find("#demo-effect-angle").Input("40");
        cut.Find("#demo-effect-zoom").Input("150");

        Assert.Single(_module.Invocations["initPerspective"]);
        var update = Options(_module.Invocations["updateOptions"][^1]);
        Assert.Equal(40, update.GetProperty("angle").GetInt32());
        Assert.Equal(100, update.GetProperty("zoom").GetInt32());
    }

    [Fact]
    public async Task Slide_starts_only_on_a_false_to_true_change_and_its_end_raises_OnAnimationEnd()
    {
        var ended = 0;
        var cut = Render<EvnobexAnimationEffect>(p => p
            .Add(x => x.Effect, EvnobexEffect.SlideInLeft)
            .Add(x => x.AnimationStart, false)
            .Add(x => x.OnAnimationEnd, () => ended++));

        // With AnimationStart false at setup, the init options say so and nothing starts yet.
        var init = _module.VerifyInvoke("initSlideInLeft");
        Assert.False(Options(init).GetProperty("animationStart").GetBoolean());
        // Slides carry no zoomFactor. Argument 2 is the .NET reference the script calls back
        // through, here for NotifyAnimationEnd.
        Assert.False(Options(init).TryGetProperty("zoomFactor", out _));
        Assert.IsAssignableFrom<DotNetObjectReference<EvnobexAnimationEffect>>(init.Arguments[2]);
        Assert.Empty(_module.Invocations["startAnimation"]);

        // Setting AnimationStart to true starts the slide once. A later render that keeps it true
        // and changes Speed does not start it again. Only going false and then true starts a
        // second time.
        cut.Render(p => p.Add(x => x.AnimationStart, true));
        cut.Render(p => p.Add(x => x.Speed, 5));
        Assert.Single(_module.Invocations["startAnimation"]);

        cut.Render(p => p.Add(x => x.AnimationStart, false));
        cut.Render(p => p.Add(x => x.AnimationStart, true));
        Assert.Equal(2, _module.Invocations["startAnimation"].Count);

        // NotifyAnimationEnd is the callback the script makes when a slide finishes. Calling it
        // directly raises OnAnimationEnd once.
        await cut.InvokeAsync(() => cut.Instance.NotifyAnimationEnd());
        Assert.Equal(1, ended);
    }

    [Fact]
    public void Zoom_started_at_setup_runs_in_the_script_and_is_not_started_again()
    {
        var cut = Render<EvnobexAnimationEffect>(p => p
            .Add(x => x.Effect, EvnobexEffect.ZoomOut)
            .Add(x => x.ZoomFactor, 60)
            .Add(x => x.AnimationStart, true));

        // AnimationStart was already true at setup, so the zoom starts from its init options:
        // animationStart true and zoomFactor 60.
        var options = Options(_module.VerifyInvoke("initZoomOut"));
        Assert.True(options.GetProperty("animationStart").GetBoolean());
        Assert.Equal(60, options.GetProperty("zoomFactor").GetInt32());

        // A render that keeps AnimationStart true must then make no startAnimation call.
        cut.Render(p => p.Add(x => x.AnimationStart, true));
        Assert.Empty(_module.Invocations["startAnimation"]);
    }

    [Fact]
    public void Refraction_sends_zoom_and_depth_clamped_and_updates_only_when_a_value_changes()
    {
        var cut = Render<EvnobexAnimationEffect>(p => p
            .Add(x => x.Effect, EvnobexEffect.Refraction)
            .Add(x => x.Zoom, 5)
            .Add(x => x.Depth, 150));

        // Before initRefraction, zoom 5 is raised to 10 and depth 150 is lowered to 100.
        var init = Options(_module.VerifyInvoke("initRefraction"));
        Assert.Equal(10, init.GetProperty("zoom").GetInt32());
        Assert.Equal(100, init.GetProperty("depth").GetInt32());

        // A colour change on a running refraction sends no updateOptions.
        cut.Render(p => p.Add(x => x.Color, "red"));
        Assert.Empty(_module.Invocations["updateOptions"]);

        // A change is judged on the parameter, not on the clamped value. Depth 160 still sends
        // 100, the same value sent at setup, and -5 sends 0.
        cut.Render(p => p.Add(x => x.Depth, 160));
        cut.Render(p => p.Add(x => x.Depth, -5));
        Assert.Equal([100, 0], _module.Invocations["updateOptions"].Select(i => Options(i).GetProperty("depth").GetInt32()));
    }

    [Fact]
    public async Task A_failed_setup_leaves_the_effect_inert()
    {
        // Because initZoomIn throws, the component never counts as set up. It does not start, its
        // renderer query returns null, and disposal makes no destroyEffect call.
        _module.SetupVoid("initZoomIn", _ => true).SetException(new JSException("no element"));
        var cut = Render<EvnobexAnimationEffect>(p => p.Add(x => x.Effect, EvnobexEffect.ZoomIn));

        cut.Render(p => p.Add(x => x.AnimationStart, true));
        Assert.Null(await cut.InvokeAsync(() => cut.Instance.GetActiveRendererAsync()));
        await DisposeComponentsAsync();

        Assert.Empty(_module.Invocations["startAnimation"]);
        Assert.Empty(_module.Invocations["destroyEffect"]);
    }
}
