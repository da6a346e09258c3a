using AngleSharp.Dom;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.LandingPage;

/// <summary>
/// Renders <see cref="EvnobexLandingPage"/> inside <see cref="EvnobexRoot"/> with its JS module answered by bUnit, and
/// works it through its markup; what the JS module calls back is invoked on the component as the browser would.
/// </summary>
public abstract class LandingPageTestBase : BunitContext
{
    protected const string ModulePath = "./_content/QualaRix/js/evnobexLandingPage.js";
    protected readonly BunitJSModuleInterop Module;
    /// <summary>The project the editor last reported through ValueChanged, and how often it reported.</summary>
    protected LandingPageProject? Reported;
    protected int Reports;

    protected LandingPageTestBase()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Module = JSInterop.SetupModule(ModulePath);
        Module.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
    }

    /// <summary>How long to wait for the CSS and HTML editors, which save half a second after the last keystroke.</summary>
    protected static readonly TimeSpan Saved = TimeSpan.FromSeconds(5);

    protected IRenderedComponent<EvnobexRoot> Root { get; private set; } = null!;

    /// <summary>The editor as a host places it; with a device class it sits in a responsive layout forced to it.</summary>
    protected IRenderedComponent<EvnobexLandingPage> Editor(LandingPageProject? project = null,
        Action<ComponentParameterCollectionBuilder<EvnobexLandingPage>>? parameters = null, EvnobexDeviceClass? device = null)
    {
        void Page(ComponentParameterCollectionBuilder<EvnobexLandingPage> lp)
        {
            if (project != null) lp.Add(c => c.Value, project);
            lp.Add(c => c.ValueChanged, (LandingPageProject v) => { Reported = v; Reports++; });
            parameters?.Invoke(lp);
        }
        Root = Render<EvnobexRoot>(p => _ = device is { } d
            ? p.AddChildContent<EvnobexResponsiveLayout>(l => l.Add(c => c.Override, d).AddChildContent<EvnobexLandingPage>(Page))
            : p.AddChildContent<EvnobexLandingPage>(Page));
        return Root.FindComponent<EvnobexLandingPage>();
    }

    /// <summary>A one-page project holding the sections of a built-in template.</summary>
    protected static LandingPageProject ProjectOf(string templateId, string name = "Demo") =>
        new() { Name = name, Pages = [new LandingPageDocument { Sections = Template(templateId).Sections }] };

    protected static LandingPageTemplate Template(string id) => LandingPageTemplates.GetAll().Single(t => t.Id == id);

    /// <summary>A keyboard shortcut as the JS module reports it (Ctrl held).</summary>
    protected static Task Key(IRenderedComponent<EvnobexLandingPage> cut, string key, bool shift = false) =>
        cut.InvokeAsync(() => cut.Instance.OnKeyDown(key, true, shift));

    /// <summary>The first button under the selector whose text, title or aria-label is the given one.</summary>
    protected static IElement Button(IRenderedComponent<EvnobexLandingPage> cut, string text, string scope = "") =>
        Named(cut.FindAll($"{scope} button".Trim()), text);

    protected static IElement Button(IElement scope, string text) => Named(scope.QuerySelectorAll("button"), text);

    static IElement Named(IEnumerable<IElement> buttons, string text) =>
        buttons.First(b => b.TextContent.Trim() == text || b.GetAttribute("title") == text || b.GetAttribute("aria-label") == text);

    /// <summary>Opens a menu of the menu bar and clicks one of its entries, waiting for what the entry starts.</summary>
    protected static async Task Menu(IRenderedComponent<EvnobexLandingPage> cut, string menu, string entry)
    {
        Button(cut, menu, ".evnobex-lp-menubar").Click();
        await Button(cut, entry, ".evnobex-lp-menu-dropdown").ClickAsync(new MouseEventArgs());
    }

    /// <summary>The palette entry (section or element) with this label.</summary>
    protected static IElement Palette(IRenderedComponent<EvnobexLandingPage> cut, string label) =>
        cut.FindAll(".evnobex-lp-palette-item").Single(p => p.Children[1].TextContent == label);

    /// <summary>The template card or Templates-menu entry with this name.</summary>
    protected static IElement TemplateEntry(IRenderedComponent<EvnobexLandingPage> cut, string name) =>
        cut.FindAll(".evnobex-lp-template-card, .evnobex-lp-template-item").Single(t => t.QuerySelector(".evnobex-lp-template-name")?.TextContent == name);

    /// <summary>The titles of the page tabs, in order.</summary>
    protected static string[] Tabs(IRenderedComponent<EvnobexLandingPage> cut) => [.. cut.FindAll(".evnobex-lp-tab-title").Select(t => t.TextContent)];

    /// <summary>The ids of the sections the preview shows, in order.</summary>
    protected static string[] Shown(IRenderedComponent<EvnobexLandingPage> cut) =>
        [.. cut.FindAll(".evnobex-lp-viewport-frame [data-section-id]").Select(s => s.GetAttribute("data-section-id")!)];

    protected static IElement Section(IRenderedComponent<EvnobexLandingPage> cut, string id) =>
        cut.Find($".evnobex-lp-viewport-frame [data-section-id='{id}']");

    protected static IElement Element(IRenderedComponent<EvnobexLandingPage> cut, string id) =>
        cut.Find($".evnobex-lp-viewport-frame [data-subcomponent-id='{id}']");

    protected static IElement TreeRow(IRenderedComponent<EvnobexLandingPage> cut, string id) => cut.Find($"[data-tree-id='{id}']");

    /// <summary>Selects an element in the layout tree, unfolding its section first.</summary>
    protected static void SelectInTree(IRenderedComponent<EvnobexLandingPage> cut, LandingPageSection section, LandingPageSubComponent element)
    {
        if (cut.FindAll($"[data-tree-id='{element.Id}']").Count == 0)
            TreeRow(cut, section.Id).QuerySelector(".evnobex-lp-expand-btn")!.Click();
        TreeRow(cut, element.Id).Click();
    }

    /// <summary>Opens a group of the property panel (Content, Link, Style, …) when it is closed.</summary>
    protected static void OpenGroup(IRenderedComponent<EvnobexLandingPage> cut, string title)
    {
        var header = cut.FindAll(".evnobex-lp-props-group-header").First(h => h.TextContent.Trim()[2..] == title);
        if (header.TextContent.Trim().StartsWith('▸')) header.Click();
    }

    /// <summary>The Page Settings tab of the property panel with one of its blocks open.</summary>
    protected static void PageSettings(IRenderedComponent<EvnobexLandingPage> cut, string block)
    {
        Button(cut, "Properties", ".evnobex-lp-panel-tabs").Click();
        Button(cut, "Page Settings", ".evnobex-lp-props-tabs").Click();
        OpenGroup(cut, block);
    }

    /// <summary>The field row of the property panel or page settings with this label.</summary>
    protected static IElement Field(IRenderedComponent<EvnobexLandingPage> cut, string label) =>
        cut.FindAll(".evnobex-lp-field").First(f => f.QuerySelector(".evnobex-lp-field-label")?.FirstChild?.TextContent.Trim() == label);

    /// <summary>Flips the switch of a check row of the panels.</summary>
    protected static void Toggle(IRenderedComponent<EvnobexLandingPage> cut, string label) =>
        cut.FindAll(".evnobex-lp-check-row").First(r => r.QuerySelector(".evnobex-switch-label")?.TextContent == label)
            .QuerySelector(".evnobex-switch-track")!.Click();

    /// <summary>
    /// Sets the value of the dropdown or colour selector inside an element of the editor through the component's
    /// ValueChanged, as its own popup raises it; the component is the one whose event handlers the element holds.
    /// </summary>
    protected static Task Choose(IRenderedComponent<EvnobexLandingPage> cut, IElement scope, string value)
    {
        static IEnumerable<string> Handlers(IEnumerable<IElement> elements) =>
            elements.SelectMany(e => e.Attributes).Where(a => a.Name.StartsWith("blazor:on") && a.Value.Length > 0).Select(a => a.Value);
        var inScope = Handlers(scope.QuerySelectorAll("*")).ToHashSet();
        bool Inside<T>(IRenderedComponent<T> c) where T : IComponent => Handlers(c.FindAll("*")).Any(inScope.Contains);
        if (cut.FindComponents<EvnobexDropdown>().FirstOrDefault(Inside) is { } dropdown)
            return dropdown.InvokeAsync(() => dropdown.Instance.ValueChanged.InvokeAsync(value));
        var colour = cut.FindComponents<EvnobexColorSelector>().First(Inside);
        return colour.InvokeAsync(() => colour.Instance.ValueChanged.InvokeAsync(value));
    }

    protected static string Value(LandingPageSubComponent sc, string key) => sc.Fields.Single(f => f.Key == key).Value;
}
