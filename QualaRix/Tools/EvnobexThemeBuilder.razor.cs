/*
 * Declares the private state of the theme builder component: JavaScript interop handles, editor
 * and dialog flags, an AI text client, a save debounce timer, a storage key and values for preview
 * controls; only fields are declared, no methods.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Theming;
using Microsoft.Extensions.Configuration;

namespace Evnobex.Components.Tools;

public partial class EvnobexThemeBuilder : EvnobexResponsiveComponentBase, IAsyncDisposable
{
    #region Private Fields
    private ElementReference _containerRef;
    private IJSObjectReference? _jsModule;
    /// <summary>
    /// Lets JavaScript call back into this component instance; it stays null until one is created.
    /// </summary>
    private DotNetObjectReference<EvnobexThemeBuilder>? _dotNetRef;
    private bool _fullScreenListenerAttached;

    private string? _selectedComponent;
    /// <summary>
    /// Bootstrap5 is the starting framework for each new instance.
    /// </summary>
    private EvnobexCssFramework _framework = EvnobexCssFramework.Bootstrap5;
    private bool _editMode;
    private bool _isFullScreen;
    private bool _showExportMenu;
    private bool _showImportMenu;
    private bool _showPostExportDialog;
    private bool _showResetConfirm;
    private bool _showComponentSelectionDialog;
    private bool _showAiDialog;
    private bool _aiBusy;
    private string _activeCategory = "colors";
    private bool _kebabOpen;
    private bool _aiProviderResolved;

    private string? _aiStatus;
    private string? _aiError;

    private ITextAiClient? _aiTextClient;

    private bool _advancedMode;
    private bool _cssUserEditing;
    private bool _cssHighlightDirty;

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the renderer's
    /// synchronization context.
    /// </summary>
    private System.Timers.Timer? _saveDebounce;

    private const string LocalStorageKey = "evnobex_theme_builder_config";

    // Preview control instances
    private bool _previewCheck1;
    /// <summary>
    /// Starts true, unlike the other preview flags, which default to false.
    /// </summary>
    private bool _previewCheckIndeterminate = true;
    private bool _previewSwitch1;

    /// <summary>
    /// Being const, this HTML snippet is shared by all instances.
    /// </summary>
    private const string _rtePreviewContent = "<h3>Preview</h3><p>This is a <strong>rich text editor</strong> with <em>formatting</em> support.</p><ul><li>Bold, italic, underline</li><li>Lists and headings</li></ul>";
    #endregion
}
