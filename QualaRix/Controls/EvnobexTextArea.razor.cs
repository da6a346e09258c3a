/*
 * Renders a multi-line text input as either a native textarea or a contenteditable div, with an
 * optional character counter, transparent styling, direction-based auto-sizing and a font-scaling
 * toolbar. Edits flow from DOM events into Value, then out through ValueChanged and OnTextChanged,
 * then into ApplyAutoScale when an AutoScale direction is set. The toolbar buttons, and each
 * keydown while autoscale is on, first pin the element to fixed pixel dimensions with
 * EnsureElementFixedForFontScaling. They then ask the injected IJavascriptService to grow or
 * shrink the font and record any positive result in _currentFontSize for the toolbar label. DOM
 * work runs as eval'd JavaScript that finds the element through the `_bl_` attribute Blazor puts
 * on captured element references, so it only works after a render has captured _elementRef.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Evnobex.Components.Common;
using Evnobex.Services.Interfaces;
namespace Evnobex.Components.Controls
{
    public class EvnobexTextArea : ComponentBase, IDisposable
    {
        /// <summary>
        /// Captured by whichever branch renders; its Id is spliced into every JavaScript query, so
        /// calls made before the first render find no element and do nothing.
        /// </summary>
        private ElementReference _elementRef;
        /// <summary>
        /// Autoscale toggle state: while true, keydown handlers resize the font and the toolbar
        /// button shows the active class; HandleResetFont clears it.
        /// </summary>
        private bool _fontScaleAutoActive = false;
        /// <summary>
        /// Set by HandleMaximizeFont and cleared by HandleResetFont; it switches
        /// AutoscaleUpMaxFontSize from the original size to MaxFontSize.
        /// </summary>
        private bool _maximizeFontWasUsed = false;
        /// <summary>
        /// Last font size in pixels recorded by a scaling operation; it stays 0 until
        /// EnsureElementFixedForFontScaling first runs, so the size label is hidden until then.
        /// </summary>
        private int _currentFontSize;
        /// <summary>
        /// Guards the original-size capture so only the first fixing call records it; later calls
        /// would otherwise store an already scaled size as the original.
        /// </summary>
        private bool _elementInitialized = false;

        /// <summary>
        /// Cascaded app state, used as the second translation source and as the source of
        /// culture-change notifications.
        /// </summary>
        [CascadingParameter]
        public EvnobexRootComponentBase? EvnobexAppState { get; set; }
        [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

        /// <summary>
        /// Lookup order is CultureState, then EvnobexAppState, then the literal; a null from either
        /// T call falls through, so with no cascaded state at all L("TextArea_On", "ON") returns
        /// "ON".
        /// </summary>
        private string L(string key, string fallback) =>
            CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

        /// <summary>
        /// Sequence numbers are fixed per call site so the diff can match frames between renders;
        /// when editing, keep them unique and in source order within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With Enabled false nothing but the style block below is emitted.
            if (Enabled)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "evnobex-textarea-wrapper");

                if (RenderMode == TextAreaRenderMode.Textarea)
                {
                    builder.OpenElement(2, "textarea");
                    builder.AddAttribute(3, "class", "evnobex-textarea " + AutoScaleCssClass + " " + TransparentCssClass + " " + CssClass);
                    builder.AddAttribute(4, "style", Style);
                    builder.AddAttribute(5, "rows", Rows);
                    // The cast selects the object overload, so a null MaxLength passes a null
                    // value and the attribute is left out instead of rendering an empty limit.
                    builder.AddAttribute(6, "maxlength", (object?)MaxLength);
                    builder.AddAttribute(7, "placeholder", Placeholder);
                    builder.AddAttribute(8, "disabled", Disabled);
                    // Textarea edits arrive with the new text in ChangeEventArgs.Value; the div
                    // branch reads the DOM instead.
                    builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
                    builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleInputKeyDown));
                    builder.AddAttribute(11, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusIn));
                    builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                    builder.AddElementReferenceCapture(13, reference => _elementRef = reference);
                    builder.AddContent(14, Value);
                    builder.CloseElement();
                }
                else
                {
                    // The div has no rendered child content, so its text comes only from
                    // OnAfterRenderAsync, the user's typing and the maxlength trim in
                    // HandleDivInput.
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "evnobex-textarea evnobex-textarea-div " + AutoScaleCssClass + " " + TransparentCssClass + " " + CssClass);
                    builder.AddAttribute(17, "style", DivStyle);
                    // Disabled turns editing off on the div; the native disabled attribute is not
                    // used here.
                    builder.AddAttribute(18, "contenteditable", !Disabled);
                    builder.AddAttribute(19, "data-placeholder", Placeholder);
                    builder.AddAttribute(20, "role", "textbox");
                    builder.AddAttribute(21, "aria-multiline", "true");
                    // Lowercased because bool.ToString gives "True" and the style rules match only
                    // [aria-disabled="true"].
                    builder.AddAttribute(22, "aria-disabled", Disabled.ToString().ToLowerInvariant());
                    builder.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDivInput));
                    builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDivKeyDown));
                    builder.AddAttribute(25, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusIn));
                    builder.AddAttribute(26, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                    builder.AddElementReferenceCapture(27, reference => _elementRef = reference);
                    builder.CloseElement();
                }

                // The toolbar is hidden while disabled, so no font operation can start on a
                // disabled control.
                if (ShowFontScaleButtons && !Disabled)
                {
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "evnobex-textarea-font-toolbar");

                    builder.OpenElement(30, "button");
                    builder.AddAttribute(31, "type", "button");
                    builder.AddAttribute(32, "class", "evnobex-textarea-font-btn");
                    builder.AddAttribute(33, "title", L("TextArea_MaximizeFontTooltip", "Scale font up to fill the container boundaries"));
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMaximizeFont));
                    // Stops the click from bubbling to ancestor handlers.
                    builder.AddEventStopPropagationAttribute(35, "onclick", true);
                    builder.AddContent(36, L("TextArea_MaximizeFont", "Maximize font"));
                    builder.CloseElement();
                    builder.AddMarkupContent(37, "\n            ");

                    builder.OpenElement(38, "button");
                    builder.AddAttribute(39, "type", "button");
                    // The active class mirrors _fontScaleAutoActive, which the label below also
                    // shows as ON or OFF.
                    builder.AddAttribute(40, "class", "evnobex-textarea-font-btn " + (_fontScaleAutoActive ? "active" : ""));
                    builder.AddAttribute(41, "title", L("TextArea_AutoscaleTooltip", "Automatically scale font down when text exceeds boundaries"));
                    builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleToggleAutoscale));
                    builder.AddEventStopPropagationAttribute(43, "onclick", true);
                    builder.AddContent(44, L("TextArea_Autoscale", "Autoscale"));
                    builder.AddContent(45, " ");
                    builder.AddContent(46, _fontScaleAutoActive ? L("TextArea_On", "ON") : L("TextArea_Off", "OFF"));
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\n            ");

                    builder.OpenElement(48, "button");
                    builder.AddAttribute(49, "type", "button");
                    builder.AddAttribute(50, "class", "evnobex-textarea-font-btn");
                    builder.AddAttribute(51, "title", L("TextArea_ResetFontTooltip", "Reset font size to original"));
                    builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleResetFont));
                    builder.AddEventStopPropagationAttribute(53, "onclick", true);
                    builder.AddContent(54, L("TextArea_ResetFont", "Reset font"));
                    builder.CloseElement();

                    // The pixel label appears only once a scaling operation has recorded a size.
                    if (_currentFontSize > 0)
                    {
                        builder.OpenElement(55, "span");
                        builder.AddAttribute(56, "class", "evnobex-textarea-font-info");
                        builder.AddContent(57, _currentFontSize);
                        builder.AddContent(58, "px");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                // Example: MaxLength 10 with a 12-character Value shows "12 / 10" with the
                // over-limit class.
                if (MaxLength.HasValue)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "evnobex-textarea-counter " + (IsOverLimit ? "over-limit" : ""));
                    builder.AddContent(61, CurrentLength);
                    builder.AddContent(62, " / ");
                    builder.AddContent(63, MaxLength.Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Emitted on every render of every instance, including when Enabled is false, so the
            // rules are present wherever the control is placed.
            builder.AddMarkupContent(64, """
                <style>
                    .evnobex-textarea-wrapper {
                        display: inline-block;
                        width: 100%;
                    }

                    .evnobex-textarea {
                        width: 100%;
                        padding: var(--evnobex-padding-y, 0.5rem) var(--evnobex-padding-x, 0.75rem);
                        font-size: var(--evnobex-font-size-md, 1rem);
                        font-family: inherit;
                        line-height: 1.5;
                        border: 1px solid var(--evnobex-color-border, #ced4da);
                        border-radius: var(--evnobex-border-radius, 0.25rem);
                        background-color: var(--evnobex-color-bg, #fff);
                        transition: border-color var(--evnobex-transition-speed, 0.15s) ease-in-out, box-shadow var(--evnobex-transition-speed, 0.15s) ease-in-out;
                        resize: vertical;
                        box-sizing: border-box;
                    }

                    .evnobex-textarea:focus {
                        outline: 0;
                        border-color: var(--evnobex-color-border-focus, #80bdff);
                        box-shadow: 0 0 0 0.2rem var(--evnobex-focus-shadow, rgba(0, 123, 255, 0.25));
                    }

                    .evnobex-textarea:disabled,
                    .evnobex-textarea-div[aria-disabled="true"] {
                        background-color: var(--evnobex-color-disabled-bg, #e9ecef);
                        opacity: 0.6;
                        cursor: not-allowed;
                    }

                    /* Div mode specifics */
                    .evnobex-textarea-div {
                        min-height: calc(1.5em * 3 + 1rem);
                        overflow: auto;
                        white-space: pre-wrap;
                        word-wrap: break-word;
                    }

                    /* Force all children inside the div to inherit the container font-size.
                       Browsers create child elements (spans, divs) inside contenteditable
                       that can carry their own inline font-size, causing partial scaling. */
                    .evnobex-textarea-div * {
                        font-size: inherit !important;
                    }

                    .evnobex-textarea-div:empty::before {
                        content: attr(data-placeholder);
                        color: var(--evnobex-color-text-muted, #6c757d);
                        pointer-events: none;
                    }

                    /* Auto-scale modes */
                    .evnobex-textarea.auto-scale-vertical {
                        resize: none;
                        overflow-y: hidden;
                    }

                    .evnobex-textarea.auto-scale-horizontal {
                        resize: none;
                        overflow-x: hidden;
                        white-space: nowrap;
                    }

                    .evnobex-textarea.auto-scale-both {
                        resize: none;
                        overflow: hidden;
                        white-space: nowrap;
                    }

                    /* Div auto-scale modes */
                    .evnobex-textarea-div.auto-scale-vertical {
                        overflow-y: hidden;
                    }

                    .evnobex-textarea-div.auto-scale-horizontal {
                        white-space: nowrap;
                        overflow-x: hidden;
                    }

                    .evnobex-textarea-div.auto-scale-both {
                        white-space: nowrap;
                        overflow: hidden;
                    }

                    /* Transparent mode — frame-less, background-less text area */
                    .evnobex-textarea-transparent {
                        background: transparent;
                        border: none;
                        box-shadow: none;
                        outline: none;
                        resize: none;
                    }

                    .evnobex-textarea-transparent:focus {
                        border: none;
                        box-shadow: none;
                        outline: none;
                    }

                    .evnobex-textarea-transparent:disabled,
                    .evnobex-textarea-div.evnobex-textarea-transparent[aria-disabled="true"] {
                        background: transparent;
                    }

                    /* Character counter */
                    .evnobex-textarea-counter {
                        text-align: right;
                        font-size: var(--evnobex-font-size-sm, 0.75rem);
                        color: var(--evnobex-color-text-muted, #6c757d);
                        margin-top: 0.25rem;
                    }

                    .evnobex-textarea-counter.over-limit {
                        color: var(--evnobex-color-danger, #dc3545);
                        font-weight: 600;
                    }

                    /* Font scale toolbar */
                    .evnobex-textarea-font-toolbar {
                        display: flex;
                        align-items: center;
                        gap: 0.375rem;
                        margin-top: 0.375rem;
                    }

                    .evnobex-textarea-font-btn {
                        padding: 0.25rem 0.625rem;
                        font-size: var(--evnobex-font-size-sm, 0.8rem);
                        border: 1px solid var(--evnobex-color-border, #ced4da);
                        border-radius: var(--evnobex-border-radius, 0.25rem);
                        background-color: #fff;
                        color: #495057;
                        cursor: pointer;
                        transition: all var(--evnobex-transition-speed, 0.15s) ease-in-out;
                        white-space: nowrap;
                    }

                    .evnobex-textarea-font-btn:hover {
                        background-color: #e9ecef;
                        border-color: var(--evnobex-color-border-focus, #80bdff);
                    }

                    .evnobex-textarea-font-btn.active {
                        background-color: var(--evnobex-color-primary, #0d6efd);
                        color: #fff;
                        border-color: var(--evnobex-color-primary, #0d6efd);
                    }

                    .evnobex-textarea-font-btn.active:hover {
                        background-color: #0b5ed7;
                        border-color: #0a58ca;
                    }

                    .evnobex-textarea-font-info {
                        font-size: var(--evnobex-font-size-sm, 0.75rem);
                        color: var(--evnobex-color-text-muted, #6c757d);
                        margin-left: 0.25rem;
                    }
                </style>
                """);
        }

        /// <summary>
        /// Subscribes only if the app state was cascaded by initialization; Dispose removes the
        /// same handler under the same check.
        /// </summary>
        protected override void OnInitialized()
        {
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged += OnCultureChanged;
        }

        /// <summary>
        /// InvokeAsync moves the re-render onto the renderer's synchronization context, since the
        /// event may be raised from elsewhere.
        /// </summary>
        private void OnCultureChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Unsubscribes so the app state no longer holds this component through the event.
        /// </summary>
        public void Dispose()
        {
            if (EvnobexAppState != null)
                EvnobexAppState.CultureChanged -= OnCultureChanged;
        }

        /// <summary>
        /// When false the control renders no input, toolbar or counter.
        /// </summary>
        [Parameter] public bool Enabled { get; set; } = true;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>Current text value (two-way bindable).</summary>
        [Parameter] public string Value { get; set; } = string.Empty;

        /// <summary>Callback when value changes.</summary>
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>Placeholder text.</summary>
        [Parameter] public string Placeholder { get; set; } = string.Empty;

        /// <summary>Disabled state.</summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>Rendering mode: native &lt;textarea&gt; or contenteditable &lt;div&gt;.</summary>
        [Parameter] public TextAreaRenderMode RenderMode { get; set; } = TextAreaRenderMode.Textarea;

        /// <summary>Auto-scale direction.</summary>
        [Parameter] public TextAreaAutoScale AutoScale { get; set; } = TextAreaAutoScale.None;

        /// <summary>Maximum character count (null = unlimited).</summary>
        [Parameter] public int? MaxLength { get; set; }

        /// <summary>CSS class for the text area.</summary>
        [Parameter] public string CssClass { get; set; } = string.Empty;

        /// <summary>Inline styles.</summary>
        [Parameter] public string Style { get; set; } = string.Empty;

        /// <summary>Number of visible rows (textarea mode only).</summary>
        [Parameter] public int Rows { get; set; } = 3;

        /// <summary>Show font scale buttons for fitting text inside/outside the container.</summary>
        [Parameter] public bool ShowFontScaleButtons { get; set; } = false;

        /// <summary>Maximum font size in pixels when maximizing (default 120).</summary>
        [Parameter] public int MaxFontSize { get; set; } = 120;

        /// <summary>Minimum font size in pixels for autoscale-down (0 = use original font size as minimum).</summary>
        [Parameter] public int MinFontSize { get; set; } = 0;

        /// <summary>Make the text area completely frame-less and background-less (transparent).</summary>
        [Parameter] public bool Transparent { get; set; } = false;

        /// <summary>Callback when the text area receives focus.</summary>
        [Parameter] public EventCallback OnFocusIn { get; set; }

        /// <summary>Callback when the text area loses focus.</summary>
        [Parameter] public EventCallback OnFocusOut { get; set; }

        /// <summary>Callback when the text changes (alias for ValueChanged, provides convenience).</summary>
        [Parameter] public EventCallback<string> OnTextChanged { get; set; }

        [Inject] private IJavascriptService JavaScriptService { get; set; } = default!;

        /// <summary>
        /// A null Value counts as length 0.
        /// </summary>
        private int CurrentLength => Value?.Length ?? 0;
        /// <summary>
        /// True only when a limit is set and exceeded: 10 characters against MaxLength 10 is not
        /// over, 11 is.
        /// </summary>
        private bool IsOverLimit => MaxLength.HasValue && CurrentLength > MaxLength.Value;
        /// <summary>
        /// Default of 16 until EnsureElementFixedForFontScaling reads the computed size from the
        /// element.
        /// </summary>
        private int _originalFontSize = 16;
        /// <summary>
        /// With MinFontSize 0 and an original 16px, autoscale-down stops at 16, so text never
        /// shrinks below where it started; MinFontSize 10 allows shrinking to 10.
        /// </summary>
        private int EffectiveMinFontSize => MinFontSize <= 0 ? _originalFontSize : MinFontSize;
        /// <summary>Max font size for autoscale-up: original size initially, MaxFontSize after maximize was used.</summary>
        private int AutoscaleUpMaxFontSize => _maximizeFontWasUsed ? MaxFontSize : _originalFontSize;

        /// <summary>
        /// Empty when not transparent, leaving only an extra space in the class string.
        /// </summary>
        private string TransparentCssClass => Transparent ? "evnobex-textarea-transparent" : "";

        /// <summary>
        /// None, and any other value, adds no class, so the default resize and overflow rules
        /// apply.
        /// </summary>
        private string AutoScaleCssClass => AutoScale switch
        {
            TextAreaAutoScale.Vertical => "auto-scale-vertical",
            TextAreaAutoScale.Horizontal => "auto-scale-horizontal",
            TextAreaAutoScale.Both => "auto-scale-both",
            _ => ""
        };

        /// <summary>
        /// Div mode emulates Rows with a min-height; example: Rows 3 and Style "color:red" gives
        /// "min-height: calc(1.5em * 3 + 1rem); color:red".
        /// </summary>
        private string DivStyle => $"min-height: calc(1.5em * {Rows} + 1rem)"
            + (string.IsNullOrEmpty(Style) ? "" : "; " + Style);

        /// <summary>
        /// Runs only on the first render, in div mode, with non-empty text; the value is escaped
        /// into a JavaScript literal and written as textContent.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && RenderMode == TextAreaRenderMode.Div && !string.IsNullOrEmpty(Value))
            {
                // Set initial text content for div mode
                await JSRuntime.InvokeVoidAsync("eval",
                    $"(function(){{ var el = document.querySelector('[_bl_{_elementRef.Id}]'); if(el) el.textContent = {EscapeJsString(Value)}; }})()");
            }
        }

        /// <summary>
        /// Ensures the element has fixed pixel dimensions before font-size modifications.
        /// Must be called once before the first font scale operation to prevent
        /// the textarea from growing when font-size increases.
        /// </summary>
        private async Task EnsureElementFixedForFontScaling()
        {
            // Reads the computed font size, width and height, writes them as inline pixel values
            // only where no px value is set, then locks height and max width, hides overflow and
            // disables resize; it returns [fontSize, width, height], or [0,0,0] when the element
            // is not found.
            int[]? dims = await JSRuntime.InvokeAsync<int[]>("eval", $@"(function(){{
                var el = document.querySelector('[_bl_{_elementRef.Id}]');
                if(!el) return [0,0,0];
                var cs = window.getComputedStyle(el);
                var fs = parseInt(cs.fontSize) || 16;
                var w = Math.round(parseFloat(cs.width)) || el.clientWidth;
                var h = Math.round(parseFloat(cs.height)) || el.clientHeight;
                if(!el.style.fontSize || el.style.fontSize.indexOf('px') === -1)
                    el.style.fontSize = fs + 'px';
                if(!el.style.width || el.style.width.indexOf('px') === -1)
                    el.style.width = w + 'px';
                if(!el.style.height || el.style.height.indexOf('px') === -1)
                    el.style.height = h + 'px';
                el.style.minHeight = h + 'px';
                el.style.maxHeight = h + 'px';
                el.style.maxWidth = w + 'px';
                el.style.overflow = 'hidden';
                el.style.resize = 'none';
                return [fs, w, h];
            }})()");

            // Records the original size on the first call only; a 0 from a missing element falls
            // back to 16, and the flag below is set even then.
            if (dims is { Length: >= 1 } && !_elementInitialized)
            {
                _originalFontSize = dims[0] > 0 ? dims[0] : 16;
                _currentFontSize = _originalFontSize;
            }
            _elementInitialized = true;
        }

        /// <summary>
        /// Order matters: Value is updated first so both callbacks and the later auto-size call see
        /// the new text.
        /// </summary>
        private async Task HandleInput(ChangeEventArgs e)
        {
            Value = e.Value?.ToString() ?? string.Empty;
            await ValueChanged.InvokeAsync(Value);
            await OnTextChanged.InvokeAsync(Value);

            if (AutoScale != TextAreaAutoScale.None)
                await ApplyAutoScale();
        }

        /// <summary>
        /// Keydown fires before the key's edit is applied; it does nothing unless the autoscale
        /// toggle is on.
        /// </summary>
        private async Task HandleInputKeyDown(KeyboardEventArgs e)
        {
            if (_fontScaleAutoActive && JavaScriptService != null)
            {
                await EnsureElementFixedForFontScaling();
                await AutoscaleOnKeyDown(e.Key);
            }
        }

        /// <summary>
        /// The event payload is ignored; innerText is read from the element, and a missing element
        /// yields an empty string.
        /// </summary>
        private async Task HandleDivInput(EventArgs e)
        {
            string? text = await JSRuntime.InvokeAsync<string>("eval",
                $"document.querySelector('[_bl_{_elementRef.Id}]')?.innerText ?? ''");

            // Enforce maxlength for div mode
            if (MaxLength.HasValue && text.Length > MaxLength.Value)
            {
                // Example: MaxLength 10 and 12 typed characters keep the first 10; the trimmed
                // text is written back and a collapsed range at the end puts the caret after the
                // last character.
                text = text.Substring(0, MaxLength.Value);
                await JSRuntime.InvokeVoidAsync("eval",
                    $"(function(){{ var el = document.querySelector('[_bl_{_elementRef.Id}]'); if(el){{ el.innerText = {EscapeJsString(text)}; var r = document.createRange(); r.selectNodeContents(el); r.collapse(false); var s = window.getSelection(); s.removeAllRanges(); s.addRange(r); }} }})()");
            }

            // Value is set only after trimming, so callbacks never receive more than MaxLength
            // characters from div input.
            Value = text;
            await ValueChanged.InvokeAsync(Value);
            await OnTextChanged.InvokeAsync(Value);

            if (AutoScale != TextAreaAutoScale.None)
                await ApplyAutoScale();
        }

        /// <summary>
        /// Same as the textarea path, plus removal of inline font sizes that the browser adds to
        /// child elements while editing.
        /// </summary>
        private async Task HandleDivKeyDown(KeyboardEventArgs e)
        {
            if (_fontScaleAutoActive && JavaScriptService != null)
            {
                await EnsureElementFixedForFontScaling();
                await AutoscaleOnKeyDown(e.Key);
                await StripChildFontSizes();
            }
        }

        /// <summary>
        /// Deleting keys grow the font toward AutoscaleUpMaxFontSize and every other key shrinks it
        /// toward EffectiveMinFontSize; a non-positive result leaves _currentFontSize unchanged.
        /// </summary>
        private async Task AutoscaleOnKeyDown(string key)
        {
            if (JavaScriptService == null) return;
            if (key is "Backspace" or "Delete")
            {
                // Example: without a prior maximize the ceiling is the original size, say 16;
                // after maximize it is MaxFontSize, 120 by default.
                int newSize = await JavaScriptService.TextAutoScaleUp(
                    _elementRef, selector: null, maxFontSize: AutoscaleUpMaxFontSize, waitForOverflowChange: true);
                if (newSize > 0)
                {
                    // Cap to the level-specific max so a previous maximize doesn't block
                    // autoscale-up after the user returns to the original font size.
                    if (newSize > AutoscaleUpMaxFontSize)
                    {
                        newSize = AutoscaleUpMaxFontSize;
                        // Writes the capped size back so the element's inline font size matches
                        // the recorded value.
                        await JSRuntime.InvokeVoidAsync("eval",
                            $"(function(){{ var el = document.querySelector('[_bl_{_elementRef.Id}]'); if(el) el.style.fontSize = '{newSize}px'; }})()");
                    }
                    _currentFontSize = newSize;
                }
            }
            else
            {
                // No cap is applied on the way down; the minimum is passed to the service.
                int newSize = await JavaScriptService.TextAutoScaleDown(
                    _elementRef, selector: null, minFontSize: EffectiveMinFontSize, waitForTextChange: false);
                if (newSize > 0)
                    _currentFontSize = newSize;
            }
        }

        /// <summary>
        /// Forwards the focus event to the parent callback.
        /// </summary>
        private async Task HandleFocusIn()
        {
            await OnFocusIn.InvokeAsync();
        }

        /// <summary>
        /// Forwards the blur event to the parent callback.
        /// </summary>
        private async Task HandleFocusOut()
        {
            await OnFocusOut.InvokeAsync();
        }

        /// <summary>
        /// Sequence: set the maximize flag, pin dimensions, strip child sizes, grow up to
        /// MaxFontSize, then strip again after the size change.
        /// </summary>
        private async Task HandleMaximizeFont()
        {
            if (JavaScriptService == null) return;
            // Mark that maximize has been used so autoscale-up can exceed the original size
            _maximizeFontWasUsed = true;
            // Fix element dimensions BEFORE font increase — stabilises scrollWidth/scrollHeight
            await EnsureElementFixedForFontScaling();
            // Removes child sizes before scaling so the whole content is measured at one size.
            await StripChildFontSizes();
            // Scale up from the current (original) font size.
            int newSize = await JavaScriptService.TextAutoScaleUp(
                _elementRef, selector: null, maxFontSize: MaxFontSize, waitForOverflowChange: true);
            if (newSize > 0)
            {
                _currentFontSize = newSize;
                await StripChildFontSizes();
            }
        }

        /// <summary>
        /// Turning the toggle off only flips the flag; the font stays at its current size until
        /// HandleResetFont.
        /// </summary>
        private async Task HandleToggleAutoscale()
        {
            _fontScaleAutoActive = !_fontScaleAutoActive;
            if (_fontScaleAutoActive && JavaScriptService != null)
            {
                // Fix element dimensions BEFORE autoscale
                await EnsureElementFixedForFontScaling();
                // Pins dimensions and clears child sizes before the first shrink so the fit is
                // measured against fixed boundaries.
                await StripChildFontSizes();
                // Autoscale down to fit text within the current element boundaries.
                int newSize = await JavaScriptService.TextAutoScaleDown(
                    _elementRef, selector: null, minFontSize: EffectiveMinFontSize, waitForTextChange: false);
                if (newSize > 0)
                {
                    _currentFontSize = newSize;
                    await StripChildFontSizes();
                }
            }
        }

        /// <summary>
        /// Restores the recorded original size and clears both mode flags; the pixel width and
        /// height locks and _elementInitialized stay as they are, so the original size is not
        /// re-measured.
        /// </summary>
        private async Task HandleResetFont()
        {
            _fontScaleAutoActive = false;
            _maximizeFontWasUsed = false;
            _currentFontSize = _originalFontSize;
            await JSRuntime.InvokeVoidAsync("eval",
                $"(function(){{ var el = document.querySelector('[_bl_{_elementRef.Id}]'); if(el) el.style.fontSize = '{_originalFontSize}px'; }})()");
            // Strip child font sizes so reset works cleanly after a maximize
            await StripChildFontSizes();
        }

        /// <summary>
        /// Resizes the element to its content: setting height or width to auto first lets it shrink
        /// as well as grow before the scroll size is read back.
        /// </summary>
        private async Task ApplyAutoScale()
        {
            string selector = "document.querySelector('[_bl_" + _elementRef.Id + "]')";
            string? js = AutoScale switch
            {
                TextAreaAutoScale.Vertical => @"(function(){ var el = " + selector + @"; if(el){ el.style.height = 'auto'; el.style.height = el.scrollHeight + 'px'; } })()",
                TextAreaAutoScale.Horizontal => @"(function(){ var el = " + selector + @"; if(el){ el.style.width = 'auto'; el.style.width = Math.max(el.scrollWidth, el.clientWidth) + 'px'; } })()",
                TextAreaAutoScale.Both => @"(function(){ var el = " + selector + @"; if(el){ el.style.height = 'auto'; el.style.height = el.scrollHeight + 'px'; el.style.width = 'auto'; el.style.width = Math.max(el.scrollWidth, el.clientWidth) + 'px'; } })()",
                _ => null
            };
            // None yields null and no JavaScript call is made.
            if (!string.IsNullOrEmpty(js))
                await JSRuntime.InvokeVoidAsync("eval", js);
        }

        /// <summary>
        /// Removes inline font-size from all child elements to ensure
        /// font scaling applies uniformly to the whole content.
        /// </summary>
        private async Task StripChildFontSizes()
        {
            // A native textarea has no child elements, so only div mode needs this.
            if (RenderMode != TextAreaRenderMode.Div) return;
            await JSRuntime.InvokeVoidAsync("eval", $@"(function(){{
                var el = document.querySelector('[_bl_{_elementRef.Id}]');
                if(!el) return;
                var children = el.querySelectorAll('*');
                for(var i = 0; i < children.length; i++){{
                    children[i].style.removeProperty('font-size');
                }}
            }})()");
        }

        /// <summary>
        /// Backslashes are escaped first so the backslashes added by later replacements are not
        /// doubled; example: it's becomes 'it\'s' and a\b becomes 'a\\b'.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "'";
        }
    }
}
