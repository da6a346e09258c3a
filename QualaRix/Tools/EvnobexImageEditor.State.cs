using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// Parameters, services and the tool, view and dialog state of the image editor.
/// </summary>
public partial class EvnobexImageEditor
{
    // ── Services and cascaded state ──────────────────────────────────
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }
    [CascadingParameter] public EvnobexCultureState? CultureState { get; set; }

    // ── Parameters ───────────────────────────────────────────────────
    /// <summary>Offers the drawing, shape and gradient tools.</summary>
    [Parameter] public bool EnableDrawingTools { get; set; } = true;
    /// <summary>Offers the text tool (together with the drawing tools).</summary>
    [Parameter] public bool EnableTextTool { get; set; } = true;
    /// <summary>When not empty, only these tools are offered.</summary>
    [Parameter] public EditorTool[] EnabledTools { get; set; } = [];
    [Parameter] public bool EnableLayers { get; set; } = true;
    [Parameter] public bool EnableNew { get; set; } = true;
    [Parameter] public bool EnableImport { get; set; } = true;
    [Parameter] public bool EnableExport { get; set; } = true;
    [Parameter] public bool EnableSave { get; set; } = true;
    [Parameter] public IEnumerable<ExportFormat> AllowedExportFormats { get; set; } =
        [ExportFormat.Png, ExportFormat.Jpeg, ExportFormat.WebP, ExportFormat.Svg];
    /// <summary>Banner sizes of the host, added to or replacing the built-in presets.</summary>
    [Parameter] public List<BannerFormatPreset>? BannerTemplateFormats { get; set; }
    [Parameter] public BannerFormatsMode BannerTemplateFormatsMode { get; set; }
    /// <summary>Pictures the File menu's image library offers.</summary>
    [Parameter] public List<ImageLibraryItem>? ImageLibraryItems { get; set; }

    // ── Document and history ─────────────────────────────────────────
    private UndoRedoStack _undoRedo = new();
    private readonly List<EditorTab> _tabs = new();
    /// <summary>Only grows, so "Untitled N" names are not reused.</summary>
    private int _tabCounter;
    /// <summary>History thumbnails (data URLs) by history state.</summary>
    private readonly Dictionary<int, string> _historyThumbnails = new();

    // ── Tools ────────────────────────────────────────────────────────
    private EditorTool _activeTool = EditorTool.Select;
    /// <summary>_smMove, _smTransform or _smRotate.</summary>
    private string _selectionMode = _smMove;
    private readonly List<int> _selectedLayerIndices = new();
    private string _foregroundColor = "#000000";
    private string _backgroundColor = "#ffffff";
    private string _drawColor = "#000000";
    private string _strokeColor = "#000000";
    private double _drawWidth = 4;
    private int _brushHardness = 100;
    private string _brushFalloffCurve = "linear";
    private double _calligraphyNibAngle = 45;
    private double _calligraphyNibWidth = 0.5;
    private double _cloneOpacity = 1.0;
    private double _sprayRadius = 20;
    private int _sprayDensity = 30;
    private int _sprayGrainSize = 2;
    private readonly List<PathPoint> _currentDrawPoints = new();
    private readonly List<PathPoint> _lassoPoints = new();
    private readonly List<PathPoint> _polyLassoPoints = new();
    private readonly List<BezierNode> _penNodes = new();
    private string _gradientType = "linear";
    /// <summary>0–255.</summary>
    private int _magicWandTolerance = 32;
    private bool _magicWandContiguous = true;
    private WebComponentType _webComponentType = WebComponentType.Input;
    /// <summary>"Layer" or "Group": what a click on an object makes active.</summary>
    private string _autoSelectMode = "Layer";

    /// <summary>The label a new web component of each type starts with.</summary>
    private static readonly Dictionary<WebComponentType, string> _webComponentLabels = new()
    {
        [WebComponentType.Label] = "Label",
        [WebComponentType.Input] = "Input",
        [WebComponentType.Textarea] = "Text area",
        [WebComponentType.Checkbox] = "Checkbox",
        [WebComponentType.Switch] = "Toggle",
        [WebComponentType.Slider] = "Slider",
        [WebComponentType.ProgressBar] = "Progress",
        [WebComponentType.Dropdown] = "Dropdown",
        [WebComponentType.Tab] = "Tabs",
        [WebComponentType.Chip] = "Chip",
        [WebComponentType.DateSelector] = "Date",
        [WebComponentType.TimeSelector] = "Time",
        [WebComponentType.DateRangeSelector] = "Date range",
        [WebComponentType.DateTimeSelector] = "Date and time",
        [WebComponentType.Upload] = "Upload",
        [WebComponentType.Image] = "Image",
        [WebComponentType.Map] = "Map",
        [WebComponentType.Icon] = "Icon",
        [WebComponentType.ColorSelector] = "Colour",
    };

    // ── Drags ────────────────────────────────────────────────────────
    /// <summary>-1 moves the object, 0–7 are the resize handles, 8 rotates, 9 and 10 are line ends.</summary>
    private int _dragHandle = -1;
    private int _pathDragNodeIndex = -1;
    /// <summary>"anchor", "cp1" or "cp2".</summary>
    private string _pathDragTarget = "";
    private int _dragLayerIndex = -1;
    private int _dropTargetIndex = -1;

    // ── View ─────────────────────────────────────────────────────────
    private double _zoom = 1.0;
    private int _gridSize = 20;
    /// <summary>Snapping to guides.</summary>
    private bool _snapEnabled = true;
    private readonly List<EditorGuide> _guides = new();
    private bool _channelR = true, _channelG = true, _channelB = true, _channelA = true;

    // ── Panels ───────────────────────────────────────────────────────
    private int _layerContextMenuIndex = -1;
    private int _maskContextMenuLayerIndex = -1;
    /// <summary>60–500 px.</summary>
    private double _layersHeight = 200;
    /// <summary>"layers" or "channels".</summary>
    private string _layersPanelTab = "layers";
    /// <summary>Open state of each adjustment panel; every key is present from the start.</summary>
    private readonly Dictionary<string, bool> _adjPanels = new()
    {
        [_adjBrightnessContrast] = false,
        [_adjColorBalance] = false,
        [_adjSaturate] = false,
        [_adjInvert] = false,
        [_adjGrayscale] = false,
        [_adjCurves] = false,
        [_adjLevels] = false,
        [_adjBlur] = false,
    };
    private bool _adjAnalysisExpanded, _adjBcExpanded, _adjCbExpanded, _adjSatExpanded;
    /// <summary>"rgb", "r", "g" or "b".</summary>
    private string _curvesChannel = "rgb";
    private double _curvesSvgWidth = 256, _curvesSvgHeight = 256;

    // ── Image analysis ───────────────────────────────────────────────
    private string _analysisAlgorithm = "canny";
    private int _analysisSensitivity = 50;
    private float _analysisSigma = 1.4f;
    private int _analysisLowThreshold = 50;
    private int _analysisHighThreshold = 150;
    private int _analysisThreshold = 128;
    private int _analysisLineWidth = 1;
    private string _analysisColor = "#000000";
    /// <summary>"layer" adds a layer; "mask" replaces the active layer's mask.</summary>
    private string _analysisOutput = "layer";

    // ── Dialogs ──────────────────────────────────────────────────────
    private string _expandContractMode = _ecExpand;
    private int _expandContractPx = 5;
    private double _liquifyBrushSize = 50;
    /// <summary>Percent.</summary>
    private double _liquifyBrushStrength = 50;
    private int _liquifyMeshDensity = 20;
    private int _newWidth = 800, _newHeight = 600;
    private string _newBgColor = "#ffffff";
    private string _newImageName = "";
    private int _resizeAnchorRow = 1, _resizeAnchorCol = 1;

    // ── Banners ──────────────────────────────────────────────────────
    /// <summary>Preset keys "name|width|height" chosen in the New dialog.</summary>
    private readonly HashSet<string> _selectedBannerPresets = new();
    /// <summary>"All" or a <see cref="BannerCategory"/> name.</summary>
    private string _bannerCategoryFilter = "All";
    private string _bannerNewCategoryFilter = "All";
    private string _bannerPresetSearch = "";
    private string _bannerNewSearch = "";
    private readonly Dictionary<Guid, double> _presetSavedSpeeds = new();

    // ── Handler context (the markup binds these handlers inside a panel for the active layer or the selected object) ──
    /// <summary>The active layer's effects, created on first use.</summary>
    private LayerEffects fx => _doc.ActiveLayer.Effects ??= new();
    private EvnobexImageEditor fck => this;
    private WebComponentObject wc => (WebComponentObject)_selectedObject!;
    private TextObject text => (TextObject)_selectedObject!;

    private sealed partial class FilterOpacityHandler
    {
        public SmartFilter filter = default!;
        public EvnobexImageEditor editor = default!;
    }
}
