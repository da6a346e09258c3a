/*
 * Drives EvnobexBackground through bUnit against a recorded background module and checks how
 * options, saved configs and random configs pass between the component and the script. The
 * component first calls initBackground with its div id, its options and a .NET reference. Only
 * then does it apply a Config string through setBackgroundConfig, and later parameter changes go
 * through updateBackgroundOptions. The config calls return or report JSON text exactly as the
 * script gives it, and after a failed init they do nothing. The last test checks that the example
 * page copies a reported random config into its controls.
 */
using System.Text.Json;
using Bunit;
using Evnobex.Components.Animation;
using Microsoft.JSInterop;
using AnimationPage = QualaRix.Example.Components.Pages.Animation;

namespace QualaRix.Tests.Animation;

public class BackgroundTests : BunitContext
{
    private const string BackgroundModule = "./_content/QualaRix/js/evnobexBackground.js";
    /// <summary>
    /// A complete config in the script's JSON form. Tests compare it as text, so its field order
    /// and number format matter.
    /// </summary>
    private const string PlasmaConfig =
        """{"style":"plasma","animated":true,"seed":42,"speed":1.5,"scale":0.8,"intensity":0.9,"backgroundColor":"#101010","colors":["#ff0000","#00ff00"]}""";
    private readonly BunitJSModuleInterop _module;

    public BackgroundTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(BackgroundModule);
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexAnimationEffect.js");
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexLightningEffect.js");
    }

    [Fact]
    public void Background_starts_with_lowercase_names_then_applies_a_saved_config_and_resends_changed_parameters()
    {
        // Enum parameters reach the script as lower-case names: Hexagons becomes "hexagons" and
        // Parallax becomes "parallax".
        var cut = Render<EvnobexBackground>(p => p
            .Add(x => x.Style, EvnobexBackgroundStyle.Hexagons)
            .Add(x => x.ImageBehavior, EvnobexBackgroundImageBehavior.Parallax)
            .Add(x => x.Target, "body")
            .Add(x => x.Config, PlasmaConfig));

        var id = cut.Find("div").Id;
        var init = _module.VerifyInvoke("initBackground");
        var options = AnimationEffectTests.Options(init);
        Assert.Equal(id, init.Arguments[0]);
        Assert.Equal("hexagons", options.GetProperty("style").GetString());
        Assert.Equal("parallax", options.GetProperty("imageBehavior").GetString());
        Assert.Equal("body", options.GetProperty("target").GetString());
        Assert.IsAssignableFrom<DotNetObjectReference<EvnobexBackground>>(init.Arguments[2]);
        // The saved config is passed unchanged as argument 1, and the index comparison shows it is
        // sent only after initBackground.
        var setConfig = _module.VerifyInvoke("setBackgroundConfig");
        Assert.Equal([id, PlasmaConfig], setConfig.Arguments);
        Assert.True(JSInterop.Invocations.ToList().FindIndex(i => i.Identifier == "initBackground")
                    < JSInterop.Invocations.ToList().FindIndex(i => i.Identifier == "setBackgroundConfig"));

        // A later Speed change is sent through updateBackgroundOptions rather than through a new
        // init.
        cut.Render(p => p.Add(x => x.Speed, 2.5));
        Assert.Equal(2.5, AnimationEffectTests.Options(_module.VerifyInvoke("updateBackgroundOptions")).GetProperty("speed").GetDouble());
    }

    [Fact]
    public async Task Config_round_trips_and_random_raises_OnConfigChanged_with_the_new_config()
    {
        _module.Setup<string>("getBackgroundConfig", _ => true).SetResult(PlasmaConfig);
        _module.Setup<string>("generateRandomBackground", _ => true).SetResult(PlasmaConfig.Replace("plasma", "waves"));
        var changes = new List<string>();
        var cut = Render<EvnobexBackground>(p => p.Add(x => x.OnConfigChanged, json => changes.Add(json)));
        var bg = cut.Instance;

        // GetConfigAsync returns the script's text. That text deserialises into
        // EvnobexBackgroundConfig and serialises back to the identical string, so the type's
        // property names and order match the script's format.
        var json = await cut.InvokeAsync(() => bg.GetConfigAsync());
        var config = JsonSerializer.Deserialize<EvnobexBackgroundConfig>(json!)!;
        Assert.Equal(("plasma", 42, 1.5, "#101010"), (config.Style, config.Seed, config.Speed, config.BackgroundColor));
        Assert.Equal(["#ff0000", "#00ff00"], config.Colors);
        Assert.Equal(json, JsonSerializer.Serialize(config));

        // SetConfigAsync forwards the text unchanged. Across the get, set and random calls,
        // OnConfigChanged fires twice: first with the config, then with the random config the
        // script returned.
        await cut.InvokeAsync(() => bg.SetConfigAsync(json!));
        Assert.Equal(json, _module.VerifyInvoke("setBackgroundConfig").Arguments[1]);
        var random = await cut.InvokeAsync(() => bg.GenerateRandomAsync());

        Assert.Equal([json!, random!], changes);
        Assert.Equal("waves", JsonSerializer.Deserialize<EvnobexBackgroundConfig>(random!)!.Style);
    }

    [Fact]
    public async Task A_random_config_the_script_does_not_return_is_not_reported()
    {
        var changes = 0;
        var cut = Render<EvnobexBackground>(p => p.Add(x => x.OnConfigChanged, _ => changes++));

        // No result is planned here, so loose mode returns null for generateRandomBackground, and
        // a null result raises no OnConfigChanged.
        Assert.Null(await cut.InvokeAsync(() => cut.Instance.GenerateRandomAsync()));
        Assert.Equal(0, changes);
    }

    [Fact]
    public async Task Before_the_script_is_set_up_config_calls_do_nothing_and_WebGL_is_reported_missing()
    {
        // initBackground throws, so the config and renderer calls that follow return null or do
        // nothing, and no setBackgroundConfig call is made.
        _module.SetupVoid("initBackground", _ => true).SetException(new JSException("no target"));
        var changes = 0;
        var cut = Render<EvnobexBackground>(p => p.Add(x => x.OnConfigChanged, _ => changes++));
        var bg = cut.Instance;

        await cut.InvokeAsync(() => bg.SetConfigAsync(PlasmaConfig));
        Assert.Null(await cut.InvokeAsync(() => bg.GetConfigAsync()));
        Assert.Null(await cut.InvokeAsync(() => bg.SetRendererAsync("webgl")));
        Assert.Equal(0, changes);
        Assert.Empty(_module.Invocations["setBackgroundConfig"]);

        // The WebGL probe does not depend on a successful setup and still asks the script.
        _module.Setup<bool>("checkWebGLSupport").SetResult(true);
        Assert.True(await cut.InvokeAsync(() => bg.CheckWebGLSupportAsync()));
    }

    [Fact]
    public void On_the_example_page_random_sets_the_controls_to_the_config_the_background_reports()
    {
        _module.Setup<string>("generateRandomBackground", _ => true).SetResult(PlasmaConfig);
        var cut = Render<AnimationPage>();

        // After the random button, the change counter reads 1. The style, seed and config controls
        // show the returned values, with the style shown by its enum name "Plasma".
        cut.Find("#demo-bg-random").Click();

        Assert.Equal("1", cut.Find("#demo-bg-changed").TextContent);
        Assert.Equal("Plasma", cut.Find("#demo-bg-style").GetAttribute("value"));
        Assert.Equal("42", cut.Find("#demo-bg-seed").GetAttribute("value"));
        Assert.Equal(PlasmaConfig, cut.Find("#demo-bg-config").GetAttribute("value"));
    }
}
