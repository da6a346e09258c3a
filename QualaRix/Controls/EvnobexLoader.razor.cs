/*
 * A Blazor component that shows a loading animation while IsLoading is true, either on a WebGL
 * canvas driven by a JavaScript module or as CSS-animated markup. The Page type wraps the
 * animation in a fixed full-screen overlay and the other types render a sized inline container;
 * the style block is appended on every render. After the first visible render the component
 * imports the module and asks the browser about WebGL. If WebGL works, it re-renders so the canvas
 * exists and then calls init on the next pass. Later parameter changes are forwarded to the
 * module, and any JavaScript failure drops the loader to CSS for the rest of its life.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls
{
    /// <summary>
    /// Disposal is asynchronous because releasing the canvas and the imported module both need
    /// JavaScript calls.
    /// </summary>
    public class EvnobexLoader : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Used only to import the loader module once; every later call goes through the module
        /// reference.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Chooses overlay or inline layout and the default size. Changing it after WebGL init
        /// discards the canvas and starts a new one under a new id.
        /// </summary>
        [Parameter]
        public EvnobexLoaderAnimationType AnimationType { get; set; } = EvnobexLoaderAnimationType.Inline;

        /// <summary>
        /// When false, only the style block is rendered. Because the previous value starts as true,
        /// a loader whose first parameters already set false raises OnLoaderEnded on that first
        /// set.
        /// </summary>
        [Parameter]
        public bool IsLoading { get; set; } = true;

        /// <summary>
        /// Picks the CSS markup in RenderLoader and is sent to the module as its enum name string.
        /// Values without a case of their own render the circles.
        /// </summary>
        [Parameter]
        public EvnobexLoaderShape Shape { get; set; }

        /// <summary>
        /// Any CSS colour value. When empty or whitespace, no custom property is set, so the
        /// stylesheet falls back to the primary theme variable and then to its literal colour.
        /// </summary>
        [Parameter]
        public string Color { get; set; } = string.Empty;

        /// <summary>
        /// Appended to the class of the inner loader div or the canvas, not to the outer container.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = string.Empty;

        /// <summary>
        /// Appended after the colour variable in the container's inline style.
        /// </summary>
        [Parameter]
        public string Style { get; set; } = string.Empty;

        [Parameter]
        public EventCallback OnLoaderEnded { get; set; }

        /// <summary>
        /// Zero or negative means use the animation type's default size.
        /// </summary>
        [Parameter]
        public int Size { get; set; } = 0;

        /// <summary>
        /// For example, Size 10 clamps to 20, Size 500 clamps to 300, and Size 0 with Small gives
        /// 48.
        /// </summary>
        private int DisplaySize
        {
            get
            {
                if (Size > 0)
                    return Math.Clamp(Size, 20, 300);

                return AnimationType switch
                {
                    EvnobexLoaderAnimationType.Page => 192,
                    EvnobexLoaderAnimationType.Small => 48,
                    _ => 128 // Inline
                };
            }
        }

        // WebGL support is a property of the browser, so each loader asks its own: the server holds
        // the loaders of every user's browser.
        private bool?          _webGLSupported;
        /// <summary>
        /// Starts true so that an initial IsLoading of false counts as a loading-to-done
        /// transition.
        /// </summary>
        private bool           _prevIsLoading = true;
        /// <summary>
        /// Gives each loader its own element id, so several loaders on one page never address the
        /// same canvas; every module call passes this id.
        /// </summary>
        private string _canvasId = $"evnobex-loader-{Guid.NewGuid():N}";
        /// <summary>
        /// Imported at most once per loader, reused for all calls and disposed in DisposeAsync.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Set only after init completes. It gates the resize, update and dispose calls so none
        /// reach a canvas the module hasn't set up.
        /// </summary>
        private bool _webGLInitialized;
        private bool _needsWebGLInit;         // pending deferred WebGL init
        /// <summary>
        /// These four snapshots hold the values last sent to the module, so OnParametersSetAsync
        /// forwards only what actually changed.
        /// </summary>
        private string _prevColor = string.Empty;
        private EvnobexLoaderShape _prevShape = default;
        private EvnobexLoaderAnimationType _prevAnimationType = default;
        private int _prevSize = 0;
        /// <summary>
        /// An unknown result counts as no support, so the first render always produces CSS markup.
        /// </summary>
        private bool UseWebGL => _webGLSupported == true;

        /// <summary>
        /// Each section of this stylesheet matches one render fragment below by class name. Its
        /// colours read the custom property that GetContainerStyle sets.
        /// </summary>
        private const string LoaderStyles = """
<style>
    /* ── Shared ─────────────────────────────────────────────── */

    .evnobex-loader-overlay {
        position: fixed;
        top: 0;
        left: 0;
        right: 0;
        bottom: 0;
        background-color: rgba(0, 0, 0, 0.3);
        display: flex;
        align-items: center;
        justify-content: center;
        z-index: 9999;
        backdrop-filter: blur(2px);
    }

    .evnobex-loader-container {
        display: inline-flex;
        align-items: center;
        justify-content: center;
    }

    .evnobex-loader {
        width: 100%;
        height: 100%;
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .evnobex-loader-canvas {
        display: block;
    }

    /* ── Circles (CSS fallback) ─────────────────────────────── */

    .evnobex-loader-spinner {
        position: relative;
        width: 100%;
        height: 100%;
        animation: evnobex-loader-rotate 1.2s linear infinite;
        will-change: transform;
    }

    .evnobex-loader-dot {
        position: absolute;
        width: 12%;
        height: 12%;
        background: var(--evnobex-loader-color, var(--evnobex-color-primary, #667eea));
        border-radius: 50%;
        top: 50%;
        left: 50%;
        will-change: opacity;
        /* Percentage-based positioning scales with container size */
        transform: translate(-50%, -50%) rotate(calc(var(--dot-index) * 60deg)) translateY(-317%); /* 38% of the container in dot heights */
        opacity: calc(1.0 - var(--dot-index) * 0.15);
    }

    @keyframes evnobex-loader-rotate {
        0%   { transform: rotate(0deg); }
        100% { transform: rotate(360deg); }
    }

    /* ── Pulsing Ring ──────────────────────────────────────── */

    .evnobex-loader-pulsing-ring {
        position: relative;
        width: 100%;
        height: 100%;
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .evnobex-loader-ring {
        position: absolute;
        border: 3px solid var(--evnobex-loader-color, var(--evnobex-color-primary, #667eea));
        border-radius: 50%;
        width: 20%;
        height: 20%;
        opacity: 0;
        will-change: transform, opacity;
        animation: evnobex-loader-pulse 2.0s cubic-bezier(0.215, 0.61, 0.355, 1) infinite;
        animation-delay: calc(var(--ring-index) * 0.6s);
    }

    @keyframes evnobex-loader-pulse {
        0% {
            transform: scale(0.3) translate3d(0,0,0);
            opacity: 0;
        }
        15% {
            opacity: 1;
        }
        80% {
            opacity: 0;
        }
        100% {
            transform: scale(1.8) translate3d(0,0,0);
            opacity: 0;
        }
    }

    /* ── Bouncing Dots ─────────────────────────────────────── */

    .evnobex-loader-bouncing-dots {
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 16%;
        width: 100%;
        height: 100%;
    }

    .evnobex-loader-bounce-dot {
        width: 20%;
        height: 20%;
        background: var(--evnobex-loader-color, var(--evnobex-color-primary, #667eea));
        border-radius: 50%;
        will-change: transform;
        animation: evnobex-loader-bounce 1.0s cubic-bezier(0.36, 0.07, 0.19, 0.97) infinite;
        animation-delay: calc(var(--bounce-index) * 0.15s);
    }

    @keyframes evnobex-loader-bounce {
        0%, 80%, 100% {
            transform: translateY(0) scale(1) translate3d(0,0,0);
        }
        30% {
            transform: translateY(-80%) scale(1.15) translate3d(0,0,0);
        }
        50% {
            transform: translateY(0) scale(0.9) translate3d(0,0,0);
        }
        65% {
            transform: translateY(-30%) scale(1.05) translate3d(0,0,0);
        }
    }

    /* ── DNA Helix ─────────────────────────────────────────── */

    .evnobex-loader-dna-helix {
        position: relative;
        width: 80%;
        height: 60%;
        perspective: 200px;
    }

    .evnobex-loader-helix-dot {
        position: absolute;
        width: 16%;
        height: 16%;
        border-radius: 50%;
        background: var(--evnobex-loader-color, var(--evnobex-color-primary, #667eea));
        top: 50%;
        will-change: transform, opacity;
        transform: translate3d(0, 0, 0);
    }

    .evnobex-loader-helix-dot.strand-a {
        animation: evnobex-loader-helix-a 1.6s ease-in-out infinite;
    }
    .evnobex-loader-helix-dot.strand-b {
        animation: evnobex-loader-helix-b 1.6s ease-in-out infinite;
    }

    .evnobex-loader-helix-dot:nth-child(1) { left: 5%;  animation-delay: 0s; }
    .evnobex-loader-helix-dot:nth-child(2) { left: 30%; animation-delay: 0.15s; }
    .evnobex-loader-helix-dot:nth-child(3) { left: 55%; animation-delay: 0.3s; }
    .evnobex-loader-helix-dot:nth-child(4) { left: 80%; animation-delay: 0.45s; }
    .evnobex-loader-helix-dot:nth-child(5) { left: 5%;  animation-delay: 0s; }
    .evnobex-loader-helix-dot:nth-child(6) { left: 30%; animation-delay: 0.15s; }
    .evnobex-loader-helix-dot:nth-child(7) { left: 55%; animation-delay: 0.3s; }
    .evnobex-loader-helix-dot:nth-child(8) { left: 80%; animation-delay: 0.45s; }

    @keyframes evnobex-loader-helix-a {
        0%   { transform: translateY(-120%) scale(1.2) translate3d(0,0,0); opacity: 1; }
        25%  { transform: translateY(-50%) scale(0.7) translate3d(0,0,0); opacity: 0.5; }
        50%  { transform: translateY(80%) scale(0.5) translate3d(0,0,0); opacity: 0.3; }
        75%  { transform: translateY(-50%) scale(0.7) translate3d(0,0,0); opacity: 0.5; }
        100% { transform: translateY(-120%) scale(1.2) translate3d(0,0,0); opacity: 1; }
    }

    @keyframes evnobex-loader-helix-b {
        0%   { transform: translateY(80%) scale(0.5) translate3d(0,0,0); opacity: 0.3; }
        25%  { transform: translateY(-50%) scale(0.7) translate3d(0,0,0); opacity: 0.5; }
        50%  { transform: translateY(-120%) scale(1.2) translate3d(0,0,0); opacity: 1; }
        75%  { transform: translateY(-50%) scale(0.7) translate3d(0,0,0); opacity: 0.5; }
        100% { transform: translateY(80%) scale(0.5) translate3d(0,0,0); opacity: 0.3; }
    }

    /* ── Breathing Cube ────────────────────────────────────── */

    .evnobex-loader-breathing-cube {
        width: 60%;
        height: 60%;
        perspective: 300px;
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .evnobex-cube {
        position: relative;
        width: 100%;
        height: 100%;
        transform-style: preserve-3d;
        will-change: transform;
        animation: evnobex-loader-cube-rotate 3.0s ease-in-out infinite;
    }

    .evnobex-cube-face {
        position: absolute;
        width: 100%;
        height: 100%;
        border: 2px solid var(--evnobex-loader-color, var(--evnobex-color-primary, #667eea));
        background: transparent;
        box-sizing: border-box;
    }

    .evnobex-cube-front  { transform: translateZ(calc(50% * 1)); }
    .evnobex-cube-back   { transform: translateZ(calc(50% * -1)) rotateY(180deg); }
    .evnobex-cube-left   { transform: translateX(calc(50% * -1)) rotateY(-90deg); }
    .evnobex-cube-right  { transform: translateX(calc(50% * 1)) rotateY(90deg); }
    .evnobex-cube-top    { transform: translateY(calc(50% * -1)) rotateX(90deg); }
    .evnobex-cube-bottom { transform: translateY(calc(50% * 1)) rotateX(-90deg); }

    @keyframes evnobex-loader-cube-rotate {
        0% {
            transform: rotateX(-20deg) rotateY(0deg) scale(0.85) translate3d(0,0,0);
        }
        25% {
            transform: rotateX(10deg) rotateY(90deg) scale(1) translate3d(0,0,0);
        }
        50% {
            transform: rotateX(-10deg) rotateY(180deg) scale(0.85) translate3d(0,0,0);
        }
        75% {
            transform: rotateX(10deg) rotateY(270deg) scale(1) translate3d(0,0,0);
        }
        100% {
            transform: rotateX(-20deg) rotateY(360deg) scale(0.85) translate3d(0,0,0);
        }
    }
</style>
""";

        /// <summary>
        /// Page and inline branches use different sequence numbers, as do canvas and CSS content,
        /// so the renderer's diff treats a switch between them as a replacement, not an edit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                if (AnimationType == EvnobexLoaderAnimationType.Page)
                {
                    // Full-page overlay
                    builder.OpenElement(0, "div");
                    // The overlay covers the viewport and centres the sized container inside it.
                    builder.AddAttribute(1, "class", "evnobex-loader-overlay");
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "evnobex-loader-container");
                    // For example, DisplaySize 192 with Color "red" gives
                    // "width:192px;height:192px;--evnobex-loader-color: red".
                    builder.AddAttribute(4, "style", $"width:{DisplaySize}px;height:{DisplaySize}px;{GetContainerStyle()}");
                    // UseWebGL stays false until detection, so the canvas appears only from the
                    // re-render that detection requests.
                    if (UseWebGL)
                        builder.AddContent(5, RenderCanvas());
                    else
                        builder.AddContent(6, RenderLoader());
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // Inline and Small layouts skip the overlay and render just the sized
                    // container.
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "evnobex-loader-container");
                    builder.AddAttribute(9, "style", $"width:{DisplaySize}px;height:{DisplaySize}px;{GetContainerStyle()}");
                    if (UseWebGL)
                        builder.AddContent(10, RenderCanvas());
                    else
                        builder.AddContent(11, RenderLoader());
                    builder.CloseElement();
                }
            }

            // Emitted outside the IsLoading check, so the style block stays in the page while the
            // loader is hidden.
            builder.AddMarkupContent(12, LoaderStyles);
        }

        /// <summary>
        /// Raises the end callback first, then forwards changes to the WebGL canvas. The canvas
        /// steps apply only after init has finished; before that, init picks up the current values
        /// itself.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Fires only on a true-to-false transition, so repeated parameter sets with IsLoading
            // false don't raise it again.
            if (_prevIsLoading && !IsLoading)
                await OnLoaderEnded.InvokeAsync();

            _prevIsLoading = IsLoading;

            // AnimationType changes affect CanvasId (used in markup) which changes the DOM.
            // WebGL is initialized on a stale canvas. Handle it directly here rather than
            // waiting for OnAfterRenderAsync — which fires AFTER the canvas is discarded.
            if (_webGLInitialized && AnimationType != _prevAnimationType)
            {
                // Recorded before the dispose call, so a failing call doesn't make every later
                // parameter set repeat this branch.
                _prevAnimationType = AnimationType;

                _prevSize = DisplaySize;

                // These two flags send the next OnAfterRenderAsync to its deferred-init branch. If
                // the loader is hidden by then, init waits until IsLoading is true again.
                _webGLInitialized = false;
                _needsWebGLInit   = true;

                // Dispose old state so the render loop stops cleanly
                if (_jsModule != null)
                {
                    // The module is keyed by canvas id, so the old id must be disposed before it
                    // is replaced below.
                    try { await _jsModule.InvokeVoidAsync("dispose", _canvasId); }
                    catch { /* circuit may have gone */ }
                }

                // CanvasId must change so the new canvas element gets a fresh JS closure
                _canvasId = $"evnobex-loader-{Guid.NewGuid():N}";
                // Resize and update are skipped because the coming init passes the current shape,
                // colour and size.
                return; // OnAfterRenderAsync will re-init on the new canvas
            }

            // Resize: re-mount at new logical canvas size without reinitialising GL context
            if (_webGLInitialized && _jsModule != null && DisplaySize != _prevSize)
            {
                // Recorded before the call, so a failed resize isn't retried on every later
                // parameter set.
                _prevSize = DisplaySize;
                // For example, Size changing from 100 to 200 sends resize with 200, and
                // RenderCanvas gives the canvas 400 by 400 backing pixels.
                try   { await _jsModule.InvokeVoidAsync("resize", _canvasId, DisplaySize); }
                catch { /* circuit may have gone */ }
            }

            // Re-apply changed shape and/or colour without tearing down the GL context
            if (_webGLInitialized && _jsModule != null
                && (Shape != _prevShape || Color != _prevColor))
            {
                // Both are recorded together, so a change to either one sends both current values
                // in a single update.
                _prevShape = Shape;
                _prevColor = Color;
                try   { await _jsModule.InvokeVoidAsync("update", _canvasId, Shape.ToString(), Color); }
                catch { /* circuit may have gone */ }
            }

        }

        /// <summary>
        /// Setup takes two renders: the first renders CSS markup and runs detection, and the
        /// re-render it requests puts the canvas in the DOM so the deferred branch can init it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Nothing is rendered while not loading — nothing to do when hidden.
            if (!IsLoading) return;

            // A single catch covers the import, the detection and both init paths.
            try
            {
                // A loader first rendered hidden returned above; once it shows it is set up here.
                if (firstRender || !_webGLSupported.HasValue)
                {
                    // The module path points into the component library's static content; the
                    // reference is kept for later renders and disposal.
                    if (_jsModule == null)
                        _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                            "import", "./_content/QualaRix/js/evnobexLoader.js");

                    // Skip JS call after first visit — capability doesn't change mid-session.
                    if (!_webGLSupported.HasValue)
                    {
                        // The result is cached in the field, so later renders never repeat the
                        // check.
                        _webGLSupported = await _jsModule.InvokeAsync<bool>("checkWebGLSupport");

                        if (_webGLSupported == true)
                        {
                            // The canvas is only rendered once UseWebGL is true.
                            // Schedule init after re-render so document.getElementById finds the element.
                            _needsWebGLInit = true;
                            // The re-render adds the canvas. On the following pass firstRender is
                            // false and support is known, so control reaches the deferred-init
                            // branch below.
                            StateHasChanged();
                            return;
                        }
                    }

                    // Detection that finds support returns above, so the canvas renders first; init
                    // runs here only for support that was known before it.
                    if (_webGLSupported == true && !_webGLInitialized)
                    {
                        // Snapshots are taken before init, so later parameter changes are compared
                        // against exactly what init received.
                        _prevShape     = Shape;
                        _prevColor     = Color;
                        _prevAnimationType = AnimationType;
                        _prevSize      = DisplaySize;
                        // Shape goes as its enum name and size as logical pixels; the canvas id
                        // ties this call to the element rendered by RenderCanvas.
                        await _jsModule.InvokeVoidAsync("init", _canvasId, Shape.ToString(), Color, DisplaySize);
                        _webGLInitialized = true;
                    }
                }
                else if (_needsWebGLInit && !_webGLInitialized && _jsModule != null)
                {
                    // Second render — canvas element is now in the DOM
                    _needsWebGLInit = false;
                    // Same snapshot as the first-render path, taken for the same reason before
                    // init.
                    _prevShape     = Shape;
                    _prevColor     = Color;
                    _prevAnimationType = AnimationType;
                    _prevSize      = DisplaySize;
                    // Reached after detection's re-render or after an animation-type change
                    // renamed the canvas; both cases leave the flag set for this branch.
                    await _jsModule.InvokeVoidAsync("init", _canvasId, Shape.ToString(), Color, DisplaySize);
                    _webGLInitialized = true;
                }
            }
            catch
            {
                // Any failure in import, detection or init clears the flag, so this loader falls
                // back to CSS animation for the rest of its life. Re-rendering swaps the canvas for
                // the CSS markup.
                _webGLSupported = false;
                // The pending flag is cleared, so no later render retries init after the fallback.
                _needsWebGLInit  = false;
                // The re-render swaps the canvas for CSS markup, because UseWebGL now reads false.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Empty or whitespace-only Color and Style are left out; with both left out, the result is
        /// an empty string.
        /// </summary>
        private string GetContainerStyle()
        {
            // Joined with "; ". For example, Color "red" and Style "margin:4px" give
            // "--evnobex-loader-color: red; margin:4px".
            var styles = new List<string>();

            // Always pass custom color as CSS variable — even with WebGL, so
            // the CSS fallback and canvas-absent environments still work.
            if (!string.IsNullOrWhiteSpace(Color))
                styles.Add($"--evnobex-loader-color: {Color}");

            // Style is added last, so its declarations follow and can override the colour
            // variable.
            if (!string.IsNullOrWhiteSpace(Style))
                styles.Add(Style);

            return string.Join("; ", styles);
        }

        // ── HTML/CSS loader renderer (fallback) ───────────────────────────────
        private RenderFragment RenderLoader() => builder =>
        {
            builder.OpenElement(13, "div");
            // With an empty CssClass the attribute ends in a trailing space, which the browser
            // ignores.
            builder.AddAttribute(14, "class", $"evnobex-loader {CssClass}");
            // Any shape without its own case, including the enum's default value, falls through to
            // the circles.
            switch (Shape)
            {
                case EvnobexLoaderShape.PulsingRing:
                    builder.AddContent(15, RenderPulsingRing());
                    break;
                case EvnobexLoaderShape.BouncingDots:
                    builder.AddContent(16, RenderBouncingDots());
                    break;
                case EvnobexLoaderShape.DnaHelix:
                    builder.AddContent(17, RenderDnaHelix());
                    break;
                case EvnobexLoaderShape.BreathingCube:
                    builder.AddContent(18, RenderBreathingCube());
                    break;
                default:
                    builder.AddContent(19, RenderCircles());
                    break;
            }
            builder.CloseElement();
        };

        private RenderFragment RenderCircles() => builder =>
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "evnobex-loader-spinner");
            // Six dots: the stylesheet rotates each one by index times 60 degrees and lowers its
            // opacity by 0.15 per index. For example, index 5 sits at 300 degrees with opacity
            // 0.25.
            for (int i = 0; i < 6; i++)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "evnobex-loader-dot");
                builder.AddAttribute(24, "style", $"--dot-index: {i};");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment RenderPulsingRing() => builder =>
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "evnobex-loader-pulsing-ring");
            // Three rings, each delayed by index times 0.6 seconds, so they start at 0, 0.6 and
            // 1.2 seconds within the 2-second pulse.
            for (int i = 0; i < 3; i++)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "evnobex-loader-ring");
                builder.AddAttribute(29, "style", $"--ring-index: {i};");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment RenderBouncingDots() => builder =>
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "evnobex-loader-bouncing-dots");
            // Three dots delayed 0, 0.15 and 0.3 seconds, so the bounce moves along the row.
            for (int i = 0; i < 3; i++)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "evnobex-loader-bounce-dot");
                builder.AddAttribute(34, "style", $"--bounce-index: {i};");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment RenderDnaHelix() => builder =>
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "evnobex-loader-dna-helix");
            // Eight dots: the first four form strand A and the last four strand B. The
            // stylesheet's nth-child rules put dots 1 and 5, 2 and 6, and so on at the same
            // position and delay. The two strands' keyframes run opposite each other, which
            // crosses them.
            for (int i = 0; i < 8; i++)
            {
                // The index modulo four gives each strand its own run of 0 to 3.
                var strandClass = i < 4 ? "strand-a" : "strand-b";
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", $"evnobex-loader-helix-dot {strandClass}");
                builder.AddAttribute(39, "style", $"--helix-index: {i % 4};");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment RenderBreathingCube() => builder =>
        {
            // The cube is one static markup block under one sequence number; the stylesheet pushes
            // its six faces out and spins the whole cube.
            builder.AddMarkupContent(40,
                "<div class=\"evnobex-loader-breathing-cube\"><div class=\"evnobex-cube\">" +
                "<div class=\"evnobex-cube-face evnobex-cube-front\"></div>\n" +
                "                <div class=\"evnobex-cube-face evnobex-cube-back\"></div>\n" +
                "                <div class=\"evnobex-cube-face evnobex-cube-left\"></div>\n" +
                "                <div class=\"evnobex-cube-face evnobex-cube-right\"></div>\n" +
                "                <div class=\"evnobex-cube-face evnobex-cube-top\"></div>\n" +
                "                <div class=\"evnobex-cube-face evnobex-cube-bottom\"></div>" +
                "</div></div>");
        };

        // ── WebGL canvas renderer ─────────────────────────────────────────
        private RenderFragment RenderCanvas() => builder =>
        {
            const int SS = 2; // supersampling — render at 2× physical pixels, scale down for AA
            // For example, DisplaySize 128 gives a 256 by 256 backing store shown at 128 CSS
            // pixels.
            int physSize = DisplaySize * SS;
            builder.OpenElement(41, "canvas");
            // This id must match the one passed to init, resize, update and dispose.
            builder.AddAttribute(42, "id", _canvasId);
            builder.AddAttribute(43, "class", $"evnobex-loader-canvas {CssClass}");
            builder.AddAttribute(44, "width", physSize);
            builder.AddAttribute(45, "height", physSize);
            builder.AddAttribute(46, "style", $"width:{DisplaySize}px;height:{DisplaySize}px;");
            builder.CloseElement();
        };

        /// <summary>
        /// Canvas dispose runs only after init has completed, while the module reference is
        /// released whenever it was imported. Failures are swallowed because the browser connection
        /// may already be gone.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Stop the requestAnimationFrame loop and release the GL context
            if (_webGLInitialized && _jsModule is not null)
            {
                try { await _jsModule.InvokeVoidAsync("dispose", _canvasId); }
                catch { /* circuit may have gone away */ }
            }

            if (_jsModule is not null)
            {
                try { await _jsModule.DisposeAsync(); }
                catch { /* ignore — circuit may have gone away */ }
            }
        }
    }
}
