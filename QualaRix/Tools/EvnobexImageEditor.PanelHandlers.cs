// EvnobexImageEditor.PanelHandlers.cs — Part of the code behind for the EvnobexImageEditor Blazor component.
//
// This part holds the AI chat panel fragments, the mobile tool list/grid fragments and the
// small event handlers used by the toolbar, tabs, snap/align menus, history and adjustment panels.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Ai;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    #region AI chat panel
    /// <summary>
    /// The mobile and tablet chat panels share one builder but keep their own visibility flag and
    /// setter, so each opens and closes independently while getting the same keys, prompt and
    /// callbacks.
    /// </summary>
    private RenderFragment MobileAiChatPanel => AiChatPanel(_mobileAiChat, SetMobileAiChat);

    private RenderFragment TabletAiChatPanel => AiChatPanel(_tabletAiChat, SetTabletAiChat);

    private void SetMobileAiChat(bool visible) => _mobileAiChat = visible;

    private void SetTabletAiChat(bool visible) => _tabletAiChat = visible;

    /// <summary>
    /// Builds an EvnobexAiChatPanel with fixed sequence numbers 0–10. Visibility is two-way bound:
    /// the panel gets the current flag, and when it reports a change the callback runs the matching
    /// setter. Because the callback is created with this as receiver, the editor re-renders
    /// afterwards.
    /// </summary>
    private RenderFragment AiChatPanel(bool visible, Action<bool> visibleChanged) => builder =>
    {
        builder.OpenComponent<EvnobexAiChatPanel>(0);
        builder.AddComponentParameter(1, "AiKeys", AiKeys);
        builder.AddComponentParameter(2, "SystemPrompt", AiChatSkillPrimer);
        builder.AddComponentParameter(3, "EnabledCapabilities", AiCapabilities.All);
        // BuildLayerContext is handed over as a delegate rather than called here. The layer images
        // are gathered when the chat panel asks for them, so they reflect the canvas and the
        // layer-context mode at send time, not at render time.
        builder.AddComponentParameter(4, "VisionContextProvider", new Func<Task<List<(byte[], string)>>>(BuildLayerContext));
        builder.AddComponentParameter(5, "OnTextResponse", EventCallback.Factory.Create<string>(this, HandleAiTextResponse));
        builder.AddComponentParameter(6, "OnImageResponse", EventCallback.Factory.Create<AiImage>(this, HandleAiImageResponse));
        builder.AddComponentParameter(7, "ComposerPlaceholder", L("ImageEditor_AiChat_Composer_Placeholder", "Ask the AI about this image… "));
        builder.AddComponentParameter(8, "Visible", visible);
        builder.AddComponentParameter(9, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visibleChanged));
        // The method group is cast to RenderFragment so the chat panel can place the layer-context
        // row among its own composer settings. The row reads _aiLayerContextMode each time it
        // renders.
        builder.AddAttribute(10, "ExtraComposerConfigRows", (RenderFragment)AiLayerContextRow);
        builder.CloseComponent();
    };

    // Extra composer row: which layers are sent to the AI as context.
    private void AiLayerContextRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "evnobex-ai-chat-modelrow-label");
        builder.AddContent(2, L("ImageEditor_AiChat_LayerContext", "Layer context"));
        builder.CloseElement();
        builder.OpenComponent<EvnobexDropdown>(3);
        builder.AddComponentParameter(4, "CssClass", "evnobex-ai-chat-modelrow-dropdown");
        builder.AddComponentParameter(5, "Items", _aiLayerContextOptions);
        // The stored mode is not a string. It is shown through AiLayerContextDisplay and read back
        // through ParseAiLayerContext, so every entry in _aiLayerContextOptions passes through
        // both conversions when picked.
        builder.AddComponentParameter(6, "Value", AiLayerContextDisplay(_aiLayerContextMode));
        // The lambda only writes the field. The EventCallback bound to this component triggers the
        // re-render that updates the shown value.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _aiLayerContextMode = ParseAiLayerContext(v)));
        builder.AddComponentParameter(8, "Width", "100%");
        builder.CloseComponent();
    }
    #endregion

    #region Mobile tools
    /// <summary>
    /// Renders one button per entry in _mobileToolEntries, then a final "More tools" button that
    /// flips the grid flag. Everything sits inside a single wrapper div.
    /// </summary>
    private void MobileToolList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-ie-mobile-tool-list");
        // Each iteration reuses sequence numbers 2–7 and sets no key. When the list re-renders,
        // buttons are matched by position.
        foreach (var entry in _mobileToolEntries)
        {
            builder.OpenElement(2, "button");
            // The active modifier is added only when the entry's tool equals _activeTool.
            // Otherwise the class string keeps a trailing space, for example
            // "evnobex-ie-mobile-tool-item ".
            builder.AddAttribute(3, "class", "evnobex-ie-mobile-tool-item " + (_activeTool == entry.Tool ? "evnobex-ie-mobile-tool-item--active" : ""));
            // The foreach variable is fresh on each iteration, so each button's lambda selects its
            // own entry.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMobileToolEntry(entry)));
            // The icon string is cast to MarkupString, so it is inserted as HTML rather than
            // escaped text.
            builder.AddContent(5, (MarkupString)entry.Icon);
            builder.OpenElement(6, "span");
            builder.AddContent(7, entry.Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The extra button comes after the loop and uses sequence numbers 8–13, which stay
        // distinct from the loop's 2–7.
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "evnobex-ie-mobile-tool-item evnobex-ie-mobile-tool-item--more");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileToolGrid));
        builder.AddMarkupContent(11, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" rx=\"1.5\"></rect>\n                        <rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" rx=\"1.5\"></rect>\n                        <rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" rx=\"1.5\"></rect>\n                        <path d=\"M17.5 14v7M14 17.5h7\"></path></svg>\n                    ");
        builder.OpenElement(12, "span");
        builder.AddContent(13, L("ImageEditor_Mobile_MoreTools", "More tools"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Flips the grid flag, whereas SetMobileToolGrid below assigns it directly from a bool
    /// argument.
    /// </summary>
    private void ToggleMobileToolGrid() => _mobileToolGrid = !_mobileToolGrid;

    private void SetMobileToolGrid(bool visible) => _mobileToolGrid = visible;

    /// <summary>
    /// Renders every entry of _availableTools, not just the shorter mobile entry list. Picks go to
    /// SelectMobileGridTool instead of SelectMobileToolEntry.
    /// </summary>
    private void MobileToolGrid(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "evnobex-ie-mobile-tool-grid");
        foreach (var tool in _availableTools)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "evnobex-ie-mobile-tool-grid-item " + (_activeTool == tool.Tool ? "evnobex-ie-mobile-tool-grid-item--active" : ""));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMobileGridTool(tool)));
            builder.AddContent(5, (MarkupString)tool.Icon);
            builder.OpenElement(6, "span");
            builder.AddContent(7, tool.Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    #endregion

    #region Toolbar colours & element references
    private void OnForegroundColorChanged(ChangeEventArgs e)
    {
        // A null value keeps the previous colour. The draw colour is then copied from the
        // foreground, so a foreground change also changes the colour used for drawing.
        _foregroundColor = e.Value?.ToString() ?? _foregroundColor;
        _drawColor = _foregroundColor;
    }

    private void OnBackgroundColorChanged(ChangeEventArgs e)
    {
        // Only the background field changes here; the draw colour is left untouched.
        _backgroundColor = e.Value?.ToString() ?? _backgroundColor;
    }

    /// <summary>
    /// Each capture method overwrites its field with the reference it receives.
    /// </summary>
    private void CaptureCanvasAreaRef(ElementReference value) => _canvasAreaRef = value;
    private void CaptureTabScrollRef(ElementReference value) => _tabScrollRef = value;
    private void CaptureRulerHRef(ElementReference value) => _rulerHRef = value;
    private void CaptureRulerVRef(ElementReference value) => _rulerVRef = value;
    private void CaptureCanvasRef(ElementReference value) => _canvasRef = value;
    private void CaptureOverlayCanvasRef(ElementReference value) => _overlayCanvasRef = value;
    private void CaptureCurvesSvgRef(ElementReference value) => _curvesSvgRef = value;
    #endregion

    #region Tabs & toasts
    /// <summary>
    /// Escape and Enter both end renaming by clearing _editingTabId. Escape just returns first. Any
    /// other key leaves the tab in edit mode.
    /// </summary>
    private void OnTabRenameKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            _editingTabId = null;
            return;
        }
        if (e.Key == "Enter")
        {
            _editingTabId = null;
        }
    }

    /// <summary>
    /// Has the same effect as Enter or Escape in the key handler, but needs no key.
    /// </summary>
    private void EndTabRename() => _editingTabId = null;

    private void DismissFontLoadFailToast() => _showFontLoadFailToast = false;
    #endregion

    #region Snap / align / distribute / boolean operations
    private void ToggleSnapToPopup() => _showSnapToPopup = !_showSnapToPopup;

    /// <summary>
    /// Returns true for the layer whose Objects list contains the current _selectedObject.
    /// </summary>
    private bool LayerHoldsSelectedObject(EditorLayer l) => l.Objects.Contains(_selectedObject);

    /// <summary>
    /// The first argument picks the column and the second the row, each 0 to 2, as these nine
    /// wrappers show. For example, SnapMiddleRight passes (2, 1) and SnapBottomLeft passes (0, 2).
    /// </summary>
    private Task SnapTopLeft() => SnapObjectTo(0, 0);
    private Task SnapTopCenter() => SnapObjectTo(1, 0);
    private Task SnapTopRight() => SnapObjectTo(2, 0);
    private Task SnapMiddleLeft() => SnapObjectTo(0, 1);
    private Task SnapCenter() => SnapObjectTo(1, 1);
    private Task SnapMiddleRight() => SnapObjectTo(2, 1);
    private Task SnapBottomLeft() => SnapObjectTo(0, 2);
    private Task SnapBottomCenter() => SnapObjectTo(1, 2);
    private Task SnapBottomRight() => SnapObjectTo(2, 2);

    /// <summary>
    /// Each wrapper forwards a single AlignmentType, so menu buttons can bind to a parameterless
    /// handler.
    /// </summary>
    private Task AlignLeft() => AlignObjects(AlignmentType.Left);
    private Task AlignCenterHorizontally() => AlignObjects(AlignmentType.CenterH);
    private Task AlignRight() => AlignObjects(AlignmentType.Right);
    private Task AlignTop() => AlignObjects(AlignmentType.Top);
    private Task AlignCenterVertically() => AlignObjects(AlignmentType.CenterV);
    private Task AlignBottom() => AlignObjects(AlignmentType.Bottom);

    /// <summary>
    /// Horizontal and vertical distribution share DistributeObjects and differ only in the
    /// DistributionType passed.
    /// </summary>
    private Task DistributeHorizontally() => DistributeObjects(DistributionType.Horizontal);
    private Task DistributeVertically() => DistributeObjects(DistributionType.Vertical);

    /// <summary>
    /// The four boolean shape operations all go through ApplyBooleanOperation with a different
    /// BooleanOperation value.
    /// </summary>
    private Task BooleanUnion() => ApplyBooleanOperation(BooleanOperation.Union);
    private Task BooleanDifference() => ApplyBooleanOperation(BooleanOperation.Difference);
    private Task BooleanIntersection() => ApplyBooleanOperation(BooleanOperation.Intersection);
    private Task BooleanExclusion() => ApplyBooleanOperation(BooleanOperation.Exclusion);
    #endregion

    #region History
    private void CloseHistoryPanel() => _showHistory = false;

    /// <summary>
    /// Index 0 is passed to GoToHistoryState, which this handler treats as the first state in the
    /// history.
    /// </summary>
    private Task GoToFirstHistoryState() => GoToHistoryState(0);
    #endregion

    #region Image analysis
    /// <summary>
    /// Each of these three handlers touches only its own flag. The first two flip their flag, and
    /// the dialog close always sets false.
    /// </summary>
    private void ToggleAdjustmentsPanelCollapsed() => _adjustmentsPanelCollapsed = !_adjustmentsPanelCollapsed;
    private void ToggleAnalysisPanel() => _adjAnalysisExpanded = !_adjAnalysisExpanded;
    private void CloseImageAnalysisDialog() => _showImageAnalysisDialog = false;

    /// <summary>
    /// These setters store the value exactly as received, with no range check or clamping, for the
    /// analysis dialog to use.
    /// </summary>
    private void SetAnalysisAlgorithm(string value) => _analysisAlgorithm = value;
    private void SetAnalysisSensitivity(int value) => _analysisSensitivity = value;
    private void SetAnalysisSigma(float value) => _analysisSigma = value;
    private void SetAnalysisLowThreshold(int value) => _analysisLowThreshold = value;
    private void SetAnalysisHighThreshold(int value) => _analysisHighThreshold = value;
    private void SetAnalysisThreshold(int value) => _analysisThreshold = value;
    private void SetAnalysisLineWidth(int value) => _analysisLineWidth = value;
    private void SetAnalysisColor(string value) => _analysisColor = value;
    private void SetAnalysisAntiAlias(int value) => _analysisAntiAlias = value;
    private void SetAnalysisOutput(string value) => _analysisOutput = value;
    #endregion

    #region Layer adjustment panels
    /// <summary>
    /// A null value gives a null string, which TryParse rejects, so the fallback is returned.
    /// Non-integer text such as "12.5" also yields the fallback. Parsing uses the current culture.
    /// </summary>
    private static int ParseIntOr(object? value, int fallback)
        => int.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;

    /// <summary>
    /// Uses the current culture's separators. Under a culture whose decimal mark is a comma, "1.5"
    /// is not read as one and a half.
    /// </summary>
    private static double ParseDoubleOr(object? value, double fallback)
        => double.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;

    /// <summary>
    /// NumberStyles.Any with the invariant culture always treats '.' as the decimal point. It also
    /// accepts exponents, thousands separators and currency symbols, so "1.5" gives 1.5 in every
    /// culture.
    /// </summary>
    private static double ParseInvariantDoubleOr(object? value, double fallback)
        => double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ? parsed : fallback;

    // Brightness / contrast
    private void ToggleBrightnessContrastPanel() => _adjBcExpanded = !_adjBcExpanded;
    /// <summary>
    /// Passes this panel's own adjustment field to the shared CloseAdjustmentPanel, which does the
    /// closing.
    /// </summary>
    private void CloseBrightnessContrastPanel() => CloseAdjustmentPanel(_adjBrightnessContrast);
    /// <summary>
    /// SetLayerAdjustment receives a mutator lambda. An empty or non-numeric slider value is stored
    /// as 0.
    /// </summary>
    private Task OnAdjBrightnessChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjBrightness = ParseIntOr(e.Value, 0));
    private Task OnAdjContrastChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjContrast = ParseIntOr(e.Value, 0));
    /// <summary>
    /// The reset lambda restores the neutral values, which match the parse fallbacks, so an empty
    /// field and a reset both give 0.
    /// </summary>
    private Task ResetBrightnessContrast() => ResetLayerAdjustment(l =>
    {
        l.AdjBrightness = 0;
        l.AdjContrast = 0;
    });

    // Colour balance
    private void ToggleColorBalancePanel() => _adjCbExpanded = !_adjCbExpanded;
    private void CloseColorBalancePanel() => CloseAdjustmentPanel(_adjColorBalance);
    private Task OnAdjCyanRedChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjCyanRed = ParseIntOr(e.Value, 0));
    private Task OnAdjMagentaGreenChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjMagentaGreen = ParseIntOr(e.Value, 0));
    private Task OnAdjYellowBlueChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjYellowBlue = ParseIntOr(e.Value, 0));
    private Task ResetColorBalance() => ResetLayerAdjustment(l =>
    {
        l.AdjCyanRed = 0;
        l.AdjMagentaGreen = 0;
        l.AdjYellowBlue = 0;
    });

    // Hue / saturation / lightness
    private void ToggleSaturatePanel() => _adjSatExpanded = !_adjSatExpanded;
    private void CloseSaturatePanel() => CloseAdjustmentPanel(_adjSaturate);
    private Task OnAdjHueChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjHue = ParseIntOr(e.Value, 0));
    private Task OnAdjSaturationChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjSaturation = ParseIntOr(e.Value, 0));
    private Task OnAdjLightnessChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLightness = ParseIntOr(e.Value, 0));
    private Task ResetSaturate() => ResetLayerAdjustment(l =>
    {
        l.AdjHue = 0;
        l.AdjSaturation = 0;
        l.AdjLightness = 0;
    });

    // Invert
    private void CloseInvertPanel() => CloseAdjustmentPanel(_adjInvert);
    /// <summary>
    /// The value is unboxed as bool, and null becomes false. This requires the checkbox event to
    /// carry a bool or null, since any other boxed type makes the cast throw.
    /// </summary>
    private Task OnAdjInvertChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjInvert = (bool)(e.Value ?? false));

    // Grayscale
    private void CloseGrayscalePanel() => CloseAdjustmentPanel(_adjGrayscale);
    private Task OnAdjGrayscaleChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjGrayscale = (bool)(e.Value ?? false));
    /// <summary>
    /// A missing value is stored as an empty method name rather than null.
    /// </summary>
    private Task OnAdjGrayscaleMethodChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjGrayscaleMethod = e.Value?.ToString() ?? string.Empty);

    // Curves
    private void ToggleCurvesPanel() => _adjCurvesExpanded = !_adjCurvesExpanded;
    private void CloseCurvesPanel() => CloseAdjustmentPanel(_adjCurves);
    /// <summary>
    /// The four channel buttons pass the keys "rgb", "r", "g" and "b" to SetCurvesChannel.
    /// </summary>
    private void SelectCurvesRgb() => SetCurvesChannel("rgb");
    private void SelectCurvesRed() => SetCurvesChannel("r");
    private void SelectCurvesGreen() => SetCurvesChannel("g");
    private void SelectCurvesBlue() => SetCurvesChannel("b");

    // Levels
    private void ToggleLevelsPanel() => _adjLevelsExpanded = !_adjLevelsExpanded;
    private void CloseLevelsPanel() => CloseAdjustmentPanel(_adjLevels);
    /// <summary>
    /// Black points fall back to 0, white points to 255 and gamma to 1, the same values ResetLevels
    /// restores. Clearing the input-white field therefore stores 255. Gamma alone is parsed with
    /// the invariant culture.
    /// </summary>
    private Task OnAdjLevelsInputBlackChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLevelsInputBlack = ParseDoubleOr(e.Value, 0d));
    private Task OnAdjLevelsGammaChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLevelsGamma = ParseInvariantDoubleOr(e.Value, 1d));
    private Task OnAdjLevelsInputWhiteChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLevelsInputWhite = ParseDoubleOr(e.Value, 255d));
    private Task OnAdjLevelsOutputBlackChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLevelsOutputBlack = ParseDoubleOr(e.Value, 0d));
    private Task OnAdjLevelsOutputWhiteChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjLevelsOutputWhite = ParseDoubleOr(e.Value, 255d));
    private Task ResetLevels() => ResetLayerAdjustment(l =>
    {
        l.AdjLevelsInputBlack = 0d;
        l.AdjLevelsInputWhite = 255d;
        l.AdjLevelsGamma = 1d;
        l.AdjLevelsOutputBlack = 0d;
        l.AdjLevelsOutputWhite = 255d;
    });

    // Gaussian + motion blur
    private void ToggleBlurPanel() => _adjBlurExpanded = !_adjBlurExpanded;
    private void CloseBlurPanel() => CloseAdjustmentPanel(_adjBlur);
    /// <summary>
    /// Blur radius and motion distance are parsed invariantly, while the angle below uses the
    /// current culture. Every blur value falls back to 0 when unparseable.
    /// </summary>
    private Task OnAdjGaussianBlurChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjGaussianBlur = ParseInvariantDoubleOr(e.Value, 0d));
    private Task OnAdjMotionBlurDistanceChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjMotionBlurDistance = ParseInvariantDoubleOr(e.Value, 0d));
    private Task OnAdjMotionBlurAngleChanged(ChangeEventArgs e) => SetLayerAdjustment(l => l.AdjMotionBlurAngle = ParseDoubleOr(e.Value, 0d));
    private Task ResetBlur() => ResetLayerAdjustment(l =>
    {
        l.AdjGaussianBlur = 0d;
        l.AdjMotionBlurAngle = 0d;
        l.AdjMotionBlurDistance = 0d;
    });

    // Effects & smart filters
    private void ToggleEffectsPanel() => _adjEffectsExpanded = !_adjEffectsExpanded;
    /// <summary>
    /// Redraws by calling RenderCanvas with false.
    /// </summary>
    private Task RefreshCanvas() => RenderCanvas(false);
    private void ToggleSmartFilters() => _smartFiltersExpanded = !_smartFiltersExpanded;
    /// <summary>
    /// Smart filters are added by name string, here "Sharpen" and "Noise", through the shared
    /// AddSmartFilter.
    /// </summary>
    private Task AddSharpenSmartFilter() => AddSmartFilter("Sharpen");
    private Task AddNoiseSmartFilter() => AddSmartFilter("Noise");
    #endregion
}
