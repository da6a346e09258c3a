using System.Reflection;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Tools;
using Evnobex.Services;
using Evnobex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace QualaRix.Tests.LandingPage;

/// <summary>
/// Renders <see cref="EvnobexLandingPage"/> inside <see cref="EvnobexRoot"/> with its JS module answered by bUnit. The
/// editor's markup comes later, so the tests reach its handlers and section renderers the way the markup will: by name.
/// </summary>
public abstract class LandingPageTestBase : BunitContext
{
    protected const string ModulePath = "./_content/QualaRix/js/evnobexLandingPage.js";
    protected readonly BunitJSModuleInterop Module;
    /// <summary>The project the editor last reported through ValueChanged.</summary>
    protected LandingPageProject? Reported;

    protected LandingPageTestBase()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Module = JSInterop.SetupModule(ModulePath);
        Module.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<IJavascriptService>(new EvnobexJavascriptService(JSInterop.JSRuntime));
    }

    protected IRenderedComponent<EvnobexRoot> Root { get; private set; } = null!;

    protected IRenderedComponent<EvnobexLandingPage> Editor(LandingPageProject? project = null,
        Action<ComponentParameterCollectionBuilder<EvnobexLandingPage>>? parameters = null)
    {
        Root = Render<EvnobexRoot>(p => p.AddChildContent<EvnobexLandingPage>(lp =>
        {
            if (project != null) lp.Add(c => c.Value, project);
            lp.Add(c => c.ValueChanged, (LandingPageProject v) => Reported = v);
            parameters?.Invoke(lp);
        }));
        return Root.FindComponent<EvnobexLandingPage>();
    }

    /// <summary>A one-page project holding the sections of a built-in template.</summary>
    protected static LandingPageProject ProjectOf(string templateId, string name = "Demo") =>
        new() { Name = name, Pages = [new LandingPageDocument { Sections = LandingPageTemplates.GetAll().Single(t => t.Id == templateId).Sections }] };

    /// <summary>Runs a member of the editor on its dispatcher and awaits it when it returns a task.</summary>
    protected static async Task<object?> Call(IRenderedComponent<EvnobexLandingPage> cut, string name, params object?[] args)
    {
        var method = typeof(EvnobexLandingPage).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Single(m => m.Name == name && m.GetParameters().Length == args.Length
                && m.GetParameters().Zip(args).All(pa => pa.Second == null || pa.First.ParameterType.IsInstanceOfType(pa.Second)));
        object? result = null;
        await cut.InvokeAsync(async () =>
        {
            result = method.Invoke(method.IsStatic ? null : cut.Instance, args);
            if (result is Task task)
            {
                await task;
                result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result")!.GetValue(task) : null;
            }
        });
        return result;
    }

    protected static T Get<T>(IRenderedComponent<EvnobexLandingPage> cut, string member)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        var field = typeof(EvnobexLandingPage).GetField(member, flags);
        return (T)(field != null ? field.GetValue(cut.Instance) : typeof(EvnobexLandingPage).GetProperty(member, flags)!.GetValue(cut.Instance))!;
    }

    protected static void Set(IRenderedComponent<EvnobexLandingPage> cut, string field, object? value) =>
        typeof(EvnobexLandingPage).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(cut.Instance, value);

    protected static LandingPageDocument Doc(IRenderedComponent<EvnobexLandingPage> cut) => Get<LandingPageDocument>(cut, "_doc");

    protected static LpUndoRedoStack History(IRenderedComponent<EvnobexLandingPage> cut) => Get<LpUndoRedoStack>(cut, "_undoRedo");

    /// <summary>Renders one of the editor's RenderFragment members, e.g. RenderSection(section).</summary>
    protected async Task<IRenderedComponent<IComponent>> Fragment(IRenderedComponent<EvnobexLandingPage> cut, string member, params object?[] args)
    {
        var fragment = args.Length == 0 && typeof(EvnobexLandingPage).GetProperty(member, BindingFlags.Instance | BindingFlags.NonPublic) != null
            ? Get<RenderFragment>(cut, member)
            : (RenderFragment)(await Call(cut, member, args))!;
        return Render(fragment);
    }

    protected static string Value(LandingPageSubComponent sc, string key) => sc.Fields.Single(f => f.Key == key).Value;
}
