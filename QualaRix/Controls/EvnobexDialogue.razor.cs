/*
 * Renders nothing while Visible is false. When visible, it builds an optional backdrop and the
 * dialog element with a header, the ChildContent body and an optional Cancel/OK footer. Every
 * closing path (the X button, Escape, a backdrop click or a footer button) goes through Close.
 * Close clears Visible, raises VisibleChanged and then raises OnClose with the reason.
 * OnAfterRenderAsync moves focus into the dialog once per opening so keyboard events reach it. The
 * component subscribes to culture changes so the translated button labels refresh, and
 * unsubscribes in Dispose.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Controls;

/// <summary>
/// A dialog shown while Visible (over a backdrop when Modal). The X button, Escape, a backdrop
/// click and the OK / Cancel stripe close it: Visible turns false through VisibleChanged and
/// OnClose gets the reason.
/// </summary>
public class EvnobexDialogue : ComponentBase, IDisposable
{
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public bool Modal { get; set; } = true;

    /// <summary>CSS width of the dialog, e.g. "450px".</summary>
    [Parameter] public string Width { get; set; } = "500px";
    [Parameter] public bool ShowButtonStripe { get; set; } = true;
    [Parameter] public bool ShowCloseButton { get; set; } = true;
    [Parameter] public bool CloseOnBackdropClick { get; set; } = true;
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    [Parameter] public string CssClass { get; set; } = string.Empty;
    [Parameter] public EventCallback<EvnobexDialogueResult> OnClose { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [CascadingParameter]
    public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    [CascadingParameter]
    public EvnobexCultureState? CultureState { get; set; }

    /// <summary>
    /// Captured during render and used only in OnAfterRenderAsync, once the element exists.
    /// </summary>
    private ElementReference _dialogRef;
    /// <summary>
    /// Marks that focus was already given during the current opening, so later renders do not pull
    /// focus back from the dialog's content.
    /// </summary>
    private bool _focused;

    /// <summary>
    /// Looks a key up in the cascaded culture state first, then the app state, and uses the
    /// fallback text when both give null or are absent.
    /// </summary>
    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    protected override void OnInitialized()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Re-renders through InvokeAsync so the call is dispatched to the renderer's context,
    /// whichever thread raised CultureChanged.
    /// </summary>
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An invisible dialog renders no markup at all, so its content components are removed
        // rather than hidden.
        if (!Visible) return;

        // The backdrop is a sibling placed before the dialog, not its parent. Clicks inside the
        // dialog therefore never reach the backdrop handler.
        if (Modal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evnobex-dialogue-backdrop");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
            builder.CloseElement();
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "evnobex-dialogue " + CssClass);
        builder.AddAttribute(5, "style", $"width: {Width};");
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", Modal ? "true" : "false");
        builder.AddAttribute(8, "aria-label", Title);
        // tabindex -1 lets the dialog take focus when it opens, so Escape keydowns reach it.
        builder.AddAttribute(9, "tabindex", "-1");
        builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // Only this element is captured, and OnAfterRenderAsync focuses it.
        builder.AddElementReferenceCapture(11, r => _dialogRef = r);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "evnobex-dialogue-header");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "evnobex-dialogue-title");
        builder.AddContent(16, Title);
        builder.CloseElement();
        if (ShowCloseButton)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "evnobex-dialogue-close");
            builder.AddAttribute(20, "aria-label", L("Dialogue_Close", "Close"));
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(EvnobexDialogueCloseReason.Close)));
            // The close glyph is written as an HTML character reference, so it is added as markup
            // rather than as escaped text.
            builder.AddMarkupContent(22, "&#x2715;");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "evnobex-dialogue-body");
        // A null ChildContent renders an empty body.
        builder.AddContent(25, ChildContent);
        builder.CloseElement();

        // Cancel is rendered before OK, and each button reports its own close reason.
        if (ShowButtonStripe)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "evnobex-dialogue-footer");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "evnobex-dialogue-btn evnobex-dialogue-btn-cancel");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(EvnobexDialogueCloseReason.Cancel)));
            builder.AddContent(32, L("Dialogue_Cancel", "Cancel"));
            builder.CloseElement();
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "evnobex-dialogue-btn evnobex-dialogue-btn-ok");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(EvnobexDialogueCloseReason.Ok)));
            builder.AddContent(37, L("Dialogue_Ok", "OK"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is given only on the first render after opening. Hiding resets _focused so the
        // next opening focuses the dialog again.
        if (Visible && !_focused)
        {
            _focused = true;
            await _dialogRef.FocusAsync();
        }
        else if (!Visible)
        {
            _focused = false;
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        // Escape is ignored when CloseOnEscape is false. Other keys never close the dialog.
        if (e.Key == "Escape" && CloseOnEscape)
            await Close(EvnobexDialogueCloseReason.Escape);
    }

    private async Task HandleBackdropClick()
    {
        if (CloseOnBackdropClick)
            await Close(EvnobexDialogueCloseReason.Backdrop);
    }

    /// <summary>
    /// Visible is set locally first, so the dialog closes even when no parent is bound.
    /// </summary>
    private async Task Close(EvnobexDialogueCloseReason reason)
    {
        // VisibleChanged is raised before OnClose, so a bound parent already sees the dialog as
        // hidden when it handles the result.
        Visible = false;
        await VisibleChanged.InvokeAsync(false);
        await OnClose.InvokeAsync(new EvnobexDialogueResult { Reason = reason });
    }

    public void Dispose()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }
}
