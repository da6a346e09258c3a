/*
 * Exercises the text input, text area, numeric input, slider and rating controls with bUnit,
 * checking validation messages, formatting and the values raised through the change callbacks. The
 * constructor puts bUnit's JS interop in loose mode and registers an EvnobexJavascriptService over
 * it. Any JavaScript call a test has not scripted therefore gets a default result. Text area tests
 * script eval and module replies, then assert both on the rendered font labels and on the script
 * text recorded in JSInterop.Invocations. Controls that need the root wrapper are rendered through
 * InRoot.
 */
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.Controls;

public class InputsBTests : BunitContext
{
    /// <summary>
    /// Module path that the tests pass to SetupModule so they can script replies for
    /// textAutoScaleUp and textAutoScaleDown.
    /// </summary>
    private const string JsServiceModule = "./_content/QualaRix/js/evnobexJavascriptService.js";

    public InputsBTests()
    {
        // In loose mode, unplanned JS calls return default values instead of failing the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Registered as an instance: the container would otherwise try to dispose the IAsyncDisposable-only service synchronously.
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
    }

    /// <summary>
    /// Renders any component as child content of EvnobexRoot and returns the root, so Find and
    /// Markup search the whole tree.
    /// </summary>
    private IRenderedComponent<EvnobexRoot> InRoot<T>(Action<ComponentParameterCollectionBuilder<T>> parameters) where T : IComponent
        => Render<EvnobexRoot>(p => p.AddChildContent(parameters));

    // ---- Text input ----

    [Fact]
    public void Text_input_reports_a_bad_email_and_a_password_that_its_confirm_field_does_not_match()
    {
        // Every OnInputValidated report from both controls is collected here in order.
        var results = new List<bool>();
        var email = InRoot<EvnobexTextInput>(c => c
            .Add(x => x.Validation, TextValidation.EmailValidation)
            .Add(x => x.OnInputValidated, v => results.Add(v)));

        // "abc" has no @, so the email message appears; a full address then clears it.
        email.Find("input").Input("abc");
        Assert.Contains("Please enter a valid email address.", email.Find(".evnobex-text-input-validation-message").TextContent);
        email.Find("input").Input("abc@example.org");
        Assert.Empty(email.FindAll(".evnobex-text-input-validation-message"));

        var password = InRoot<EvnobexTextInput>(c => c
            .Add(x => x.Validation, TextValidation.PasswordValidation)
            .Add(x => x.OnInputValidated, v => results.Add(v)));

        // The confirm field is still empty, so the password alone is reported as a mismatch.
        password.FindAll("input")[0].Input("s3cret");
        Assert.Contains("Passwords do not match.", password.Markup);
        // The same text in the confirm field resolves the mismatch.
        password.FindAll("input")[1].Input("s3cret");

        // Reading the four results in order: bad email false, good email true, lone password
        // false, matching confirm true.
        Assert.Equal([false, true, false, true], results);
        Assert.DoesNotContain("invalid", password.FindAll("input")[1].ClassName);
    }

    [Fact]
    public void Length_rules_come_before_the_check_and_blank_text_is_valid_without_a_report()
    {
        var results = new List<bool>();
        var cut = InRoot<EvnobexTextInput>(c => c
            .Add(x => x.Validation, TextValidation.EmailValidation)
            .Add(x => x.MinLength, 8)
            .Add(x => x.OnInputValidated, v => results.Add(v)));

        cut.Find("input").Input("a@b.co");
        Assert.Contains("Minimum 8 characters required.", cut.Markup);

        // Whitespace is still measured by the length rules; only empty text skips them.
        cut.Find("input").Input("   ");
        Assert.Contains("Minimum 8 characters required.", cut.Markup);
        // Empty text clears the message and marks the input valid.
        cut.Find("input").Input("");
        Assert.Empty(cut.FindAll(".evnobex-text-input-validation-message"));
        Assert.Contains("valid", cut.Find("input").ClassList);
        // The two length failures raised no report either, so with these inputs OnInputValidated
        // was never called.
        Assert.Empty(results);
    }

    // ---- Text area ----

    [Fact]
    public void Text_area_counts_characters_and_its_buttons_maximize_autoscale_and_reset_the_font()
    {
        // Every eval returns this array. The module replies 40 for scaling up and 30 for scaling
        // down, and the font label shows whichever was last applied.
        JSInterop.Setup<int[]>("eval", _ => true).SetResult([16, 300, 96]);
        var module = JSInterop.SetupModule(JsServiceModule);
        module.Setup<int>("textAutoScaleUp", _ => true).SetResult(40);
        module.Setup<int>("textAutoScaleDown", _ => true).SetResult(30);
        string? bound = null;
        var cut = InRoot<EvnobexTextArea>(c => c
            .Add(x => x.MaxLength, 10)
            .Add(x => x.ShowFontScaleButtons, true)
            .Add(x => x.ValueChanged, v => bound = v));

        // The counter is typed length over MaxLength, 5 of 10.
        cut.Find("textarea").Input("hello");
        Assert.Equal(("hello", "5 / 10"), (bound, cut.Find(".evnobex-textarea-counter").TextContent));

        // Buttons are, in order, maximize, the autoscale toggle and reset. Maximize takes the 40
        // from textAutoScaleUp.
        cut.FindAll("button")[0].Click();
        Assert.Equal("40px", cut.Find(".evnobex-textarea-font-info").TextContent);
        cut.FindAll("button")[1].Click();
        Assert.Equal(("Autoscale ON", "30px"), (cut.FindAll("button")[1].TextContent, cut.Find(".evnobex-textarea-font-info").TextContent));
        // Reset turns autoscale off, shows 16px and writes 16px back to the element through eval.
        cut.FindAll("button")[2].Click();
        Assert.Equal(("Autoscale OFF", "16px"), (cut.FindAll("button")[1].TextContent, cut.Find(".evnobex-textarea-font-info").TextContent));
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]!).Contains("el.style.fontSize = '16px'"));
    }

    [Fact]
    public void Div_mode_writes_the_start_text_through_js_and_cuts_typed_text_to_max_length()
    {
        // Only scripts that read innerText get "far too long"; other evals fall back to loose
        // defaults.
        JSInterop.Setup<string>("eval", i => ((string)i.Arguments[0]!).Contains("innerText ?? ''")).SetResult("far too long");
        string? bound = null;
        var cut = InRoot<EvnobexTextArea>(c => c
            .Add(x => x.RenderMode, TextAreaRenderMode.Div)
            .Add(x => x.Value, "it's")
            .Add(x => x.MaxLength, 8)
            .Add(x => x.ValueChanged, v => bound = v));

        Assert.Empty(cut.FindAll("textarea"));
        // The start text is written through eval, with the apostrophe escaped as \' inside the
        // single-quoted script string.
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]!).Contains("el.textContent = 'it\\'s'"));

        // The input event carries no text. The component reads "far too long" (12 characters) back
        // through eval, cuts it to 8 as "far too ", counts 8 / 8 and writes the cut text back.
        cut.Find("div[contenteditable]").Input("");
        Assert.Equal(("far too ", "8 / 8"), (bound, cut.Find(".evnobex-textarea-counter").TextContent));
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]!).Contains("el.innerText = 'far too '"));
    }

    [Fact]
    public void Autoscale_keys_shrink_without_using_the_key_as_a_selector_and_deleting_grows_only_to_the_original_size()
    {
        JSInterop.Setup<int[]>("eval", _ => true).SetResult([16, 300, 96]);
        var module = JSInterop.SetupModule(JsServiceModule);
        module.Setup<int>("textAutoScaleDown", _ => true).SetResult(12);
        module.Setup<int>("textAutoScaleUp", _ => true).SetResult(40);
        var cut = InRoot<EvnobexTextArea>(c => c.Add(x => x.ShowFontScaleButtons, true));

        // Button 1 turns autoscale on before any key is sent.
        cut.FindAll("button")[1].Click();
        // A space key shrinks the font to the 12 from textAutoScaleDown. The check below shows the
        // call's second argument is null, so the key text is never passed as a selector.
        cut.Find("textarea").KeyDown(new KeyboardEventArgs { Key = " " });
        Assert.Equal("12px", cut.Find(".evnobex-textarea-font-info").TextContent);
        Assert.All(module.Invocations["textAutoScaleDown"], i => Assert.Null(i.Arguments[1]));

        // Without a maximize, the service's 40 px is capped to the original 16 px and written back.
        cut.Find("textarea").KeyDown(new KeyboardEventArgs { Key = "Backspace" });
        Assert.Equal("16px", cut.Find(".evnobex-textarea-font-info").TextContent);
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]!).Contains("el.style.fontSize = '16px'"));
    }

    // ---- Numeric input ----

    [Fact]
    public void Numeric_input_cuts_typing_to_two_decimals_and_shows_the_culture_formatted_value_when_unfocused()
    {
        decimal bound = 0;
        var cut = InRoot<EvnobexNumericInput>(c => c
            .Add(x => x.Decimals, 2)
            .Add(x => x.ValueChanged, v => bound = v));
        // Switches the culture after render, through the root's CultureState.
        cut.Instance.CultureState.SetCurrentCulture("de-DE");

        cut.Find("input").Focus();
        // Rounding 1234.567 would give 1234.57, so 1234.56 shows that typed digits beyond Decimals
        // are cut off, not rounded.
        cut.Find("input").Input("1234.567");
        Assert.Equal("1234.56", cut.Find("input").GetAttribute("value"));
        // After blur, the bound value is 1234.56 and de-DE formatting puts a period between
        // thousands and a comma before the decimals.
        cut.Find("input").Blur();

        Assert.Equal((1234.56m, "1.234,56"), (bound, cut.Find("input").GetAttribute("value")));
    }

    [Fact]
    public void Currency_and_percentage_show_their_symbols_and_bounds_are_reported()
    {
        var currency = InRoot<EvnobexNumericInput>(c => c
            .Add(x => x.Validation, NumericValidation.Currency)
            .Add(x => x.Value, 1234.5m)
            .Add(x => x.MaxValue, 1000m));
        // The starting 1234.5 is drawn with the symbol and two decimals and is not clamped to
        // MaxValue when rendered.
        Assert.Equal("$ 1,234.50", currency.Find("input").GetAttribute("value"));
        // 1500 exceeds MaxValue, and "12x" does not parse as a number; each gives its own message.
        currency.Find("input").Input("1500");
        Assert.Contains("Value must be at most 1000.", currency.Markup);
        currency.Find("input").Input("12x");
        Assert.Contains("Please enter a valid number.", currency.Markup);

        var percent = InRoot<EvnobexNumericInput>(c => c
            .Add(x => x.Validation, NumericValidation.Percentage)
            .Add(x => x.Value, 12.5m)
            .Add(x => x.ShowFormattedPreview, true));
        // The field puts a space before % while the preview does not.
        Assert.Equal("12.50 %", percent.Find("input").GetAttribute("value"));
        Assert.Contains("12.50%", percent.Find(".evnobex-numeric-input-preview").TextContent);
        // 120 is outside 0 to 100, so the percentage message appears.
        percent.Find("input").Input("120");
        Assert.Contains("Percentage must be between 0 and 100.", percent.Markup);
    }

    [Fact]
    public void Arrow_keys_step_then_round_then_clamp_to_the_bounds()
    {
        var values = new List<decimal>();
        var cut = InRoot<EvnobexNumericInput>(c => c
            .Add(x => x.Value, 9.6m)
            .Add(x => x.Step, 0.25m)
            .Add(x => x.Decimals, 1)
            .Add(x => x.MinValue, 9.5m)
            .Add(x => x.MaxValue, 10m)
            .Add(x => x.ValueChanged, v => values.Add(v)));

        // Each press steps from the previous result, so five presses raise five values, traced in
        // the comment below.
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "ArrowUp" });
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        cut.Find("input").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });

        // 9.85 rounds to 9.9; 10.15 rounds to 10.2 and clamps to 10; 9.75 -> 9.8; 9.55 -> 9.6; 9.35 -> 9.4, clamped to 9.5.
        Assert.Equal([9.9m, 10m, 9.8m, 9.6m, 9.5m], values);
    }

    // ---- Slider ----

    [Fact]
    public void Slider_follows_its_input_and_range_thumbs_keep_the_minimum_gap()
    {
        double single = 0;
        var slider = Render<EvnobexSlider>(p => p.Add(x => x.Value, 30).Add(x => x.ValueChanged, v => single = v));
        // Input 42 updates both the bound value and the value label.
        slider.Find("input").Input("42");
        Assert.Equal((42d, "42"), (single, slider.Find(".evnobex-slider-value").TextContent));

        double low = 20, high = 70;
        var range = Render<EvnobexSlider>(p => p
            .Add(x => x.Range, true)
            .Add(x => x.MinGap, 10)
            .Add(x => x.ValueLow, low).Add(x => x.ValueLowChanged, v => low = v)
            .Add(x => x.ValueHigh, high).Add(x => x.ValueHighChanged, v => high = v));

        // Low is held at high minus the gap, 70 − 10 = 60. High is then held at low plus the gap,
        // 60 + 10 = 70, so it stays at 70.
        range.Find(".evnobex-slider-input-low").Input("90");
        range.Find(".evnobex-slider-input-high").Input("30");

        Assert.Equal((60d, 70d), (low, high));
        Assert.Equal("60", range.Find(".evnobex-slider-input-low").GetAttribute("value"));
        Assert.Equal("70", range.Find(".evnobex-slider-input-high").GetAttribute("value"));
    }

    [Fact]
    public void Range_values_from_the_parent_are_clamped_when_drawn_and_a_disabled_slider_ignores_input()
    {
        // The parent passes low above high.
        var range = Render<EvnobexSlider>(p => p
            .Add(x => x.Range, true)
            .Add(x => x.MinGap, 10)
            .Add(x => x.ValueLow, 80)
            .Add(x => x.ValueHigh, 50));
        // Drawn low becomes high minus the gap, 50 − 10 = 40, and high stays at 50.
        Assert.Equal("40", range.Find(".evnobex-slider-input-low").GetAttribute("value"));
        Assert.Equal("50", range.Find(".evnobex-slider-input-high").GetAttribute("value"));

        var calls = 0;
        // Disabled, so Input 10 raises no ValueChanged.
        var disabled = Render<EvnobexSlider>(p => p.Add(x => x.Disabled, true).Add(x => x.ValueChanged, _ => calls++));
        disabled.Find("input").Input("10");
        Assert.Equal(0, calls);
    }

    // ---- Rating ----

    [Fact]
    public void Rating_takes_half_and_full_stars_and_a_read_only_rating_ignores_clicks()
    {
        double value = 0;
        var half = Render<EvnobexRating>(p => p
            .Add(x => x.Precision, EvnobexRatingPrecision.Half)
            .Add(x => x.ValueChanged, v => value = v));
        // The left half of the fourth star gives 3.5, and its right half gives 4. The label shows
        // the value out of 5.
        half.FindAll(".evnobex-rating-half-left")[3].Click();
        Assert.Equal((3.5, "3.5 / 5"), (value, half.Find(".evnobex-rating-label").TextContent));
        half.FindAll(".evnobex-rating-half-right")[3].Click();
        Assert.Equal(4, value);

        var full = Render<EvnobexRating>(p => p.Add(x => x.ValueChanged, v => value = v));
        // Default full precision: the second star gives 2.
        full.FindAll(".evnobex-rating-star")[1].Click();
        Assert.Equal(2, value);

        // Shares value with the previous control, so after the click it must still read 2 from
        // there, and the label keeps the given 3.
        var readOnly = Render<EvnobexRating>(p => p
            .Add(x => x.ReadOnly, true)
            .Add(x => x.Value, 3)
            .Add(x => x.ValueChanged, v => value = v));
        readOnly.FindAll(".evnobex-rating-star")[4].Click();
        Assert.Equal((2d, "3 / 5"), (value, readOnly.Find(".evnobex-rating-label").TextContent));
    }

    [Fact]
    public void Stars_fill_from_the_value_and_hovering_previews_a_score_until_the_pointer_leaves()
    {
        var cut = Render<EvnobexRating>(p => p.Add(x => x.Value, 3.5).Add(x => x.Precision, EvnobexRatingPrecision.Half));
        // Joins the last class of each star, which holds its fill state.
        string Classes() => string.Join(",", cut.FindAll(".evnobex-rating-star").Select(s => s.ClassList.Last()));
        // 3.5 fills three stars, half-fills the fourth and leaves the fifth empty.
        Assert.Equal("filled,filled,filled,half-filled,empty", Classes());

        // Hovering the left half of the second star previews 1.5, and leaving restores the stored
        // 3.5.
        cut.FindAll(".evnobex-rating-half-left")[1].MouseEnter();
        Assert.Equal("filled,half-filled,empty,empty,empty", Classes());
        cut.FindAll(".evnobex-rating-half-left")[1].MouseLeave();
        Assert.Equal("filled,filled,filled,half-filled,empty", Classes());
    }
}
