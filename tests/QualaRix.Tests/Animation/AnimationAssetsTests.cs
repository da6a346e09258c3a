/*
 * Runs the app in memory through WebApplicationFactory and fetches the three animation scripts and
 * the /animation page over HTTP. Each theory row gives a space-separated list of the functions its
 * component calls. Every name must appear in the served text as an "export function name("
 * declaration, so a renamed or dropped export fails here.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace QualaRix.Tests.Animation;

public class AnimationAssetsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Theory]
    [InlineData("evnobexAnimationEffect.js", "checkWebGLSupport initWaterRipple initSeaWater initRain initZoomIn initZoomOut "
        + "initSlideInTop initSlideInBottom initSlideInLeft initSlideInRight initSlideOutTop initSlideOutBottom initSlideOutLeft "
        + "initSlideOutRight initPerspective initRefraction startAnimation updateOptions getAnimationRenderer destroyEffect")]
    [InlineData("evnobexBackground.js", "initBackground updateBackgroundOptions setBackgroundConfig getBackgroundConfig "
        + "generateRandomBackground getBackgroundRenderer setBackgroundRenderer checkWebGLSupport destroyBackground")]
    [InlineData("evnobexLightningEffect.js", "initLightning updateLightningOptions fireLightning setLightningRenderer "
        + "getLightningRenderer checkWebGLSupport destroyLightning")]
    public async Task Each_module_is_served_and_exports_every_function_its_component_calls(string module, string functions)
    {
        // The scripts are served under /_content/QualaRix/js/. If a file is missing, the request
        // fails and GetStringAsync throws, so the row fails before any name is checked.
        var script = await factory.CreateClient().GetStringAsync("/_content/QualaRix/js/" + module);

        foreach (var name in functions.Split(' '))
            Assert.Contains($"export function {name}(", script);
    }

    [Fact]
    public async Task The_animation_page_is_served()
    {
        Assert.Contains("<h1>Animation</h1>", await factory.CreateClient().GetStringAsync("/animation"));
    }
}
