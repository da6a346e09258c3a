using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;

namespace Evnobex.Components.Tools;

public partial class EvnobexLandingPage : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    // ==================== Parameters ====================

    /// <summary>Edit, View or Preview; use with @bind-Mode.</summary>
    [Parameter] public LandingPageMode Mode { get; set; }

    /// <summary>Offers the template picker when the editor opens on an empty project.</summary>
    [Parameter] public bool EnableTemplateSelector { get; set; }

    /// <summary>Enables saving from the mobile save sheet, as the desktop File menu always does.</summary>
    [Parameter] public bool EnableSave { get; set; } = true;

    /// <summary>Shows the HTML export in the mobile save sheet.</summary>
    [Parameter] public bool EnableExport { get; set; } = true;

    /// <summary>The content theme of pages that have none of their own.</summary>
    [Parameter] public string? ContentTheme { get; set; }

    // ==================== Document state ====================

    /// <summary>Id of the root element; the JS module and the scoped theme CSS find the editor by it.</summary>
    private readonly string _editorId = "evnobex-lp-" + Guid.NewGuid().ToString("N");
    private LandingPageProject _project = new();
    private readonly List<LandingPageTab> _tabs = new();
    /// <summary>The active tab's document and history.</summary>
    private LandingPageDocument _doc = new();
    private LpUndoRedoStack _undoRedo = new();
    private List<LandingPageTemplate> _templates = new();

    // ==================== Editor state ====================

    /// <summary>"properties", "html" or "css".</summary>
    private string _sidebarTab = "properties";
    /// <summary>"components" or "page-settings".</summary>
    private string _propsTab = "components";
    /// <summary>"selected" (the selected section) or "page".</summary>
    private string _htmlEditorMode = "selected";
    private string _htmlEditorContent = "";
    private string _cssEditorContent = "";
    /// <summary>The selector whose CSS the CSS editor shows; empty for page or section CSS.</summary>
    private string _elementSelector = "";
    private string _pickedCssSelector = "";
    /// <summary>"responsive", "desktop", "tablet", "android" or "iphone".</summary>
    private string _deviceMode = "responsive";
    private string _renameDraft = "";
    private string? _activeContentTheme;
    private string? _contentThemeCss;
    private readonly HashSet<string> _expandedSections = new();
    private readonly HashSet<string> _expandedPropsGroups = new();
    private readonly HashSet<string> _expandedCards = new();
    private readonly HashSet<string> _expandedGrids = new();
    private readonly HashSet<string> _expandedGridCells = new();
    private bool _generalSettingsExpanded;
    /// <summary>Mobile layout: the preview is shown instead of the editor.</summary>
    private bool _showPreview;

    // Clone with AI
    private string _cloneUrl = "";
    private string _cloneChosenTemplateId = "";
    private List<string> _cloneTemplateChoices = new();
    /// <summary>Question id → chosen option id.</summary>
    private readonly Dictionary<string, string> _cloneSelectedAnswers = new();

    // Carousels, keyed by section id
    private readonly Dictionary<string, int> _carouselIndex = new();
    private readonly Dictionary<string, bool> _carouselPlayState = new();
    private readonly Dictionary<string, DateTime> _carouselWheelGuard = new();
    private string _carouselNewImageUrl = "";

    // Sliders of the format toolbars
    private double _textWidthSliderValue = 100;
    private double _fontSizeSliderValue = 16;
    private double _buttonFontSizeSliderValue = 16;
    private string _inlineEditFontSize = "16";

    // Section background-image editor, with the values it opened with
    private string _bgImageUrl = "";
    private string _bgColor = "";
    private string _bgSize = "";
    private string _bgRepeat = "";
    private string _bgPosition = "";
    private string _bgOriginalImageUrl = "";
    private string _bgOriginalColor = "";
    private string _bgOriginalSize = "";
    private string _bgOriginalRepeat = "";
    private string _bgOriginalPosition = "";

    // JS editor: textarea ids, their highlight layers, and whether a highlight is stale
    private readonly string _jsTopTextareaId = "evnobex-lp-jstop-" + Guid.NewGuid().ToString("N");
    private readonly string _jsTopHighlightId = "evnobex-lp-jstop-hl-" + Guid.NewGuid().ToString("N");
    private readonly string _jsBottomTextareaId = "evnobex-lp-jsbottom-" + Guid.NewGuid().ToString("N");
    private readonly string _jsBottomHighlightId = "evnobex-lp-jsbottom-hl-" + Guid.NewGuid().ToString("N");
    private bool _jsTopHighlightDirty = true;
    private bool _jsBottomHighlightDirty = true;
    private string _jsEditorNewScriptUrl = "";

    private string _imageEditorPreloadMime = "image/png";
    private string _iconPickerFilter = "";
    private string? _demoFileOpsMessage;

    /// <summary>True while any dialog, popup, picker or editor window is open; keyboard shortcuts wait then.</summary>
    private bool IsAnyDialogOpen() =>
        _showSectionDeleteDialogue || _showSubCompDeleteDialogue || _showBgImageDeleteDialogue
        || _showTemplateConfirm || _showNewProjectConfirm || _showNewPagePopup || _showStartupTemplatePopup
        || _showCloneWithAiDialog || _showDemoFileOpsDialog || _showJsEditor || _showBgImageEditor
        || _showImageEditorPopup || _showImageLibraryPicker || _showIconPicker || _showBptlFileInput
        || _activeHelpTopic != null;

    /// <summary>Sets a field of a sub-component by key, as the property panel does; an unknown key changes nothing.</summary>
    private void UpdateSubComponentField(LandingPageSubComponent sc, string key, string value)
    {
        var field = sc.Fields.FirstOrDefault(f => f.Key == key);
        if (field != null) OnFieldChanged(field, value);
    }

    /// <summary>What the JS module's fetchUrlAsBytes returns.</summary>
    private sealed class FetchedImage
    {
        public byte[]? Bytes { get; set; }
        public string? Mime { get; set; }
    }

    /// <summary>What the JS module's getImageNaturalDimensions returns.</summary>
    private sealed class ImageDimensions
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
