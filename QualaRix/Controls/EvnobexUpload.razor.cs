/*
 * Renders a Blazor upload control in one of two modes: a hidden InputFile opened by a styled
 * button, or a drop zone with a transparent input laid over it. Below it sits a list of the
 * selected files. HandleFilesSelected wraps each browser file, runs ValidateFile, adds every entry
 * to UploadedFiles, and starts ProcessFile without awaiting it. ProcessFile reads the content,
 * checks the header-derived type and builds image previews while it updates Progress. The
 * rendering, rename, accept and remove handlers all share UploadedFiles, and OnFilesUploaded
 * receives that same list. A culture change on the cascaded app state triggers a re-render.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Evnobex.Components.Controls;

/// <summary>
/// IDisposable is implemented so that Dispose can detach the CultureChanged handler attached in
/// OnInitialized.
/// </summary>
public class EvnobexUpload : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// When false, BuildRenderTree skips the whole control, but the style block is still emitted
    /// after it.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    // Button mode properties
    [Parameter]
    public bool ButtonMode { get; set; } = false;

    /// <summary>
    /// When null, EffectiveButtonText falls back to the translated "Upload"; an empty string is not
    /// null, so it is shown as given.
    /// </summary>
    [Parameter]
    public string ButtonText { get; set; } = null!;

    /// <summary>
    /// This and the following button parameters are passed unchanged to EvnobexButton and only
    /// matter when ButtonMode is true.
    /// </summary>
    [Parameter]
    public string ButtonIcon { get; set; } = null!;

    [Parameter]
    public EvnobexButtonIconPosition ButtonIconPosition { get; set; } = EvnobexButtonIconPosition.Left;

    [Parameter]
    public EvnobexButtonVariant ButtonVariant { get; set; } = EvnobexButtonVariant.Filled;

    [Parameter]
    public EvnobexComponentSize ButtonSize { get; set; } = EvnobexComponentSize.Medium;

    [Parameter]
    public string ButtonBaseColor { get; set; } = null!;

    [Parameter]
    public string ButtonFontColor { get; set; } = null!;

    // Custom template
    [Parameter]
    public RenderFragment<EvnobexUploadFile> ItemTemplate { get; set; } = null!;

    /// <summary>
    /// Only consulted when ButtonMode is false; with both off, no file input is rendered at all.
    /// </summary>
    [Parameter]
    public bool ShowDropZone { get; set; } = true;

    /// <summary>
    /// Hides the list only; selected files still accumulate in UploadedFiles and still reach
    /// OnFilesUploaded.
    /// </summary>
    [Parameter]
    public bool ShowUploadedFiles { get; set; } = true;

    /// <summary>
    /// Sets the input's multiple attribute and, in HandleFilesSelected, chooses between all
    /// selected files and only e.File.
    /// </summary>
    [Parameter]
    public bool AllowMultiple { get; set; } = true;

    /// <summary>
    /// Compared case-insensitively with Path.GetExtension output, which keeps the leading dot, so
    /// ".png" matches "photo.PNG" but "png" does not. The same strings are joined into the accept
    /// attribute.
    /// </summary>
    [Parameter]
    public string[] AllowedExtensions { get; set; } = Array.Empty<string>();

    /// <summary>
    /// When true, HandleFilesSelected skips ValidateFile entirely (size included), ProcessFile
    /// skips the header-type check, and the accept attribute becomes "*".
    /// </summary>
    [Parameter]
    public bool AllowAllFiles { get; set; } = false;

    /// <summary>
    /// Checked twice: against the browser's claimed type in ValidateFile and against the
    /// header-derived type in ProcessFile. Empty means no MIME restriction.
    /// </summary>
    [Parameter]
    public string[] AllowedMimeTypes { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Enforced in ValidateFile and also passed as the read limit to OpenReadStream. The default 10
    /// * 1024 * 1024 = 10485760 bytes is shown by FormatFileSize as "10 MB".
    /// </summary>
    [Parameter]
    public long MaxFileSize { get; set; } = 10 * 1024 * 1024; // 10MB default

    /// <summary>
    /// Receives the live UploadedFiles list, including invalid entries and entries whose processing
    /// may still be running.
    /// </summary>
    [Parameter]
    public EventCallback<List<EvnobexUploadFile>> OnFilesUploaded { get; set; }

    [Parameter]
    public string CssClass { get; set; } = string.Empty;

    [Parameter]
    public string Style { get; set; } = string.Empty;

    /// <summary>
    /// Serves as the second translation source and as the CultureChanged event source; every use
    /// checks it for null.
    /// </summary>
    [CascadingParameter]
    public EvnobexRootComponentBase EvnobexAppState { get; set; } = null!;

    [CascadingParameter]
    public EvnobexCultureState CultureState { get; set; } = null!;

    /// <summary>
    /// Each selection appends to this list and never replaces it; only RemoveFile takes entries
    /// out.
    /// </summary>
    private List<EvnobexUploadFile> UploadedFiles { get; set; } = new();
    /// <summary>
    /// A fresh GUID per instance keeps the label's for attribute and the getElementById lookup
    /// pointing at this instance's input when several uploads share a page.
    /// </summary>
    private string InputId { get; set; } = $"evnobex-upload-{Guid.NewGuid()}";
    /// <summary>
    /// The Id of the one file currently shown as a rename input; null means no file is being
    /// renamed.
    /// </summary>
    private Guid? editingFileId;
    /// <summary>
    /// Holds the base name without extension while renaming; SaveFileName appends the stored
    /// extension again.
    /// </summary>
    private string newFileName = string.Empty;

    private string EffectiveButtonText => ButtonText ?? L("Upload", "Upload");
    /// <summary>
    /// The lookup tries CultureState first, then EvnobexAppState, then the fallback. A null translation
    /// from either one falls through to the next.
    /// </summary>
    private string L(string key, string fallback) => CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

    /// <summary>
    /// Emitted as raw markup on every render, after the control, whatever Enabled is.
    /// </summary>
    private const string UploadStyles = """
        <style>
            .evnobex-upload {
                width: 100%;
            }

            .evnobex-upload-drop-zone {
                position: relative;
                border: 2px dashed var(--evnobex-color-border, #cbd5e0);
                border-radius: var(--evnobex-border-radius, 0.5rem);
                padding: 2rem;
                text-align: center;
                transition: all var(--evnobex-transition-speed, 0.3s);
                background-color: var(--evnobex-color-bg-light, #f7fafc);
            }

            .evnobex-upload-drop-zone:hover {
                border-color: var(--evnobex-color-primary, #667eea);
                background-color: var(--evnobex-color-hover-bg, #edf2f7);
            }

            .evnobex-upload-input {
                position: absolute;
                width: 100%;
                height: 100%;
                top: 0;
                left: 0;
                opacity: 0;
                cursor: pointer;
            }

            .evnobex-upload-label {
                cursor: pointer;
                display: block;
            }

            .evnobex-upload-icon {
                font-size: 3rem;
                margin-bottom: 0.5rem;
            }

            .evnobex-upload-text {
                font-size: 1rem;
                color: var(--evnobex-color-text, #4a5568);
                margin-bottom: 0.5rem;
            }

            .evnobex-upload-hint {
                font-size: 0.875rem;
                color: var(--evnobex-color-text-muted, #718096);
            }

            .evnobex-upload-files {
                margin-top: 1.5rem;
            }

            .evnobex-upload-files h4 {
                margin-bottom: 1rem;
                font-size: 1.125rem;
                font-weight: 600;
            }

            .evnobex-upload-file-item {
                display: flex;
                align-items: center;
                gap: 1rem;
                padding: 1rem;
                border: 1px solid var(--evnobex-color-border, #e2e8f0);
                border-radius: 0.375rem;
                margin-bottom: 0.75rem;
                background-color: var(--evnobex-color-bg, white);
            }

            .evnobex-upload-file-item.invalid {
                border-color: var(--evnobex-color-danger, #fc8181);
                background-color: var(--evnobex-color-danger-bg, #fff5f5);
            }

            .evnobex-upload-preview {
                width: 80px;
                height: 80px;
                flex-shrink: 0;
                overflow: hidden;
                border-radius: var(--evnobex-border-radius, 0.25rem);
            }

            .evnobex-upload-preview img {
                width: 100%;
                height: 100%;
                object-fit: cover;
            }

            .evnobex-upload-file-icon {
                font-size: 3rem;
                width: 80px;
                height: 80px;
                display: flex;
                align-items: center;
                justify-content: center;
                flex-shrink: 0;
            }

            .evnobex-upload-file-info {
                flex: 1;
                min-width: 0;
            }

            .evnobex-upload-file-name {
                font-weight: 500;
                margin-bottom: 0.25rem;
                word-break: break-all;
                cursor: pointer;
            }

            .evnobex-upload-file-name:hover {
                color: var(--evnobex-color-primary, #667eea);
            }

            .evnobex-upload-rename-input {
                width: 100%;
                padding: 0.25rem 0.5rem;
                border: 1px solid var(--evnobex-color-primary, #667eea);
                border-radius: var(--evnobex-border-radius, 0.25rem);
                font-size: 1rem;
            }

            .evnobex-upload-file-meta {
                display: flex;
                gap: 1rem;
                font-size: 0.875rem;
                color: var(--evnobex-color-text-muted, #718096);
                flex-wrap: wrap;
            }

            .evnobex-upload-error {
                color: var(--evnobex-color-danger, #e53e3e);
                font-size: 0.875rem;
                margin-top: 0.25rem;
            }

            .evnobex-upload-progress {
                width: 100%;
                height: 4px;
                background-color: var(--evnobex-color-border, #e2e8f0);
                border-radius: 2px;
                overflow: hidden;
                margin-top: 0.5rem;
            }

            .evnobex-upload-progress-bar {
                height: 100%;
                background: linear-gradient(90deg, var(--evnobex-color-primary, #667eea) 0%, var(--evnobex-color-primary-hover, #764ba2) 100%);
                transition: width var(--evnobex-transition-speed, 0.3s);
            }

            .evnobex-upload-file-actions {
                display: flex;
                align-items: center;
                gap: 0.5rem;
                flex-shrink: 0;
            }

            .evnobex-upload-accept-label {
                display: flex;
                align-items: center;
                gap: 0.25rem;
                cursor: pointer;
                font-size: 0.875rem;
                user-select: none;
            }

            .evnobex-upload-accept-label input[type="checkbox"] {
                cursor: pointer;
            }

            .evnobex-upload-rename-btn,
            .evnobex-upload-remove-btn {
                background: none;
                border: 1px solid var(--evnobex-color-border, #cbd5e0);
                padding: 0.375rem 0.75rem;
                border-radius: var(--evnobex-border-radius, 0.25rem);
                cursor: pointer;
                font-size: 1rem;
                transition: all var(--evnobex-transition-speed, 0.2s);
            }

            .evnobex-upload-rename-btn:hover {
                background-color: var(--evnobex-color-hover-bg, #edf2f7);
                border-color: var(--evnobex-color-primary, #667eea);
            }

            .evnobex-upload-remove-btn:hover {
                background-color: var(--evnobex-color-danger-bg, #fff5f5);
                border-color: var(--evnobex-color-danger, #fc8181);
                color: var(--evnobex-color-danger, #e53e3e);
            }
        </style>
        """;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match nodes between
    /// renders; inside the file loop every item reuses the same numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Enabled)
        {
            builder.OpenElement(0, "div");
            // An empty CssClass leaves a trailing space in the class value, which browsers ignore.
            builder.AddAttribute(1, "class", "evnobex-upload " + CssClass);
            builder.AddAttribute(2, "style", Style);

            // ButtonMode wins over ShowDropZone; only one input variant is rendered, and both
            // share InputId and HandleFilesSelected.
            if (ButtonMode)
            {
                // Button mode: a hidden file input opened by a button
                builder.OpenComponent<InputFile>(3);
                builder.AddComponentParameter(4, "id", InputId);
                builder.AddComponentParameter(5, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFilesSelected));
                builder.AddComponentParameter(6, "multiple", AllowMultiple);
                builder.AddComponentParameter(7, "accept", AcceptAttribute);
                // With the input hidden, the picker opens through the button's OnClick, which
                // calls TriggerFileInput to click the element with this InputId.
                builder.AddComponentParameter(8, "style", "display:none");
                builder.CloseComponent();
                builder.AddMarkupContent(9, "\n        ");
                builder.OpenComponent<EvnobexButton>(10);
                builder.AddComponentParameter(11, "Text", EffectiveButtonText);
                builder.AddComponentParameter(12, "Icon", ButtonIcon);
                builder.AddComponentParameter(13, "IconPosition", ButtonIconPosition);
                builder.AddComponentParameter(14, "Variant", ButtonVariant);
                builder.AddComponentParameter(15, "Size", ButtonSize);
                builder.AddComponentParameter(16, "ButtonBaseColor", ButtonBaseColor);
                builder.AddComponentParameter(17, "ButtonFontColor", ButtonFontColor);
                builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, TriggerFileInput));
                builder.CloseComponent();
            }
            else if (ShowDropZone)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "evnobex-upload-drop-zone");
                builder.OpenComponent<InputFile>(21);
                builder.AddComponentParameter(22, "id", InputId);
                builder.AddComponentParameter(23, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFilesSelected));
                builder.AddComponentParameter(24, "multiple", AllowMultiple);
                builder.AddComponentParameter(25, "accept", AcceptAttribute);
                // The evnobex-upload-input class positions the input absolutely over the whole
                // drop zone at zero opacity, so clicks and dropped files land on the native input.
                builder.AddComponentParameter(26, "class", "evnobex-upload-input");
                builder.CloseComponent();
                builder.AddMarkupContent(27, "\n            ");
                builder.OpenElement(28, "label");
                builder.AddAttribute(29, "for", InputId);
                builder.AddAttribute(30, "class", "evnobex-upload-label");
                builder.AddMarkupContent(31, "<div class=\"evnobex-upload-icon\">📁</div>\n                ");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "evnobex-upload-text");
                if (AllowMultiple)
                {
                    builder.OpenElement(34, "span");
                    builder.AddContent(35, L("Upload_ClickToSelectFiles", "Click to select files or drag and drop"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(36, "span");
                    builder.AddContent(37, L("Upload_ClickToSelectFile", "Click to select a file or drag and drop"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The hint appears when AllowAllFiles is set or at least one extension is listed,
                // because AllowedExtensionsText is empty otherwise.
                if (!string.IsNullOrEmpty(AllowedExtensionsText))
                {
                    builder.OpenElement(38, "div");
                    builder.AddAttribute(39, "class", "evnobex-upload-hint");
                    builder.AddContent(40, AllowedExtensionsText);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // The list section, heading included, is omitted while there are no files.
            if (ShowUploadedFiles && UploadedFiles.Any())
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "evnobex-upload-files");
                builder.OpenElement(43, "h4");
                builder.AddContent(44, L("Upload_UploadedFiles", "Uploaded Files"));
                builder.CloseElement();

                foreach (var file in UploadedFiles)
                {
                    // A template replaces the whole default item, including the rename, accept and
                    // remove controls; it receives only the file object.
                    if (ItemTemplate != null)
                    {
                        builder.AddContent(45, ItemTemplate(file));
                        continue;
                    }

                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "evnobex-upload-file-item " + (file.IsValid ? "" : "invalid"));

                    // Images at or above 5 MB, and images whose preview is not built yet, fall
                    // back to the generic file icon.
                    if (file.IsImage && !string.IsNullOrEmpty(file.ImagePreviewUrl))
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "evnobex-upload-preview");
                        builder.OpenElement(50, "img");
                        builder.AddAttribute(51, "src", file.ImagePreviewUrl);
                        builder.AddAttribute(52, "alt", L("Preview", "Preview"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(53, "<div class=\"evnobex-upload-file-icon\">📄</div>");
                    }

                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "evnobex-upload-file-info");
                    // Only the file whose Id matches editingFileId shows an input; all others show
                    // their name, which starts a rename on double-click.
                    if (editingFileId == file.Id)
                    {
                        builder.OpenElement(56, "input");
                        builder.AddAttribute(57, "type", "text");
                        builder.AddAttribute(58, "class", "evnobex-upload-rename-input");
                        // Losing focus saves the name, Enter saves through HandleRenameKeyUp, and
                        // Escape cancels.
                        builder.AddAttribute(59, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveFileName(file)));
                        builder.AddAttribute(60, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => HandleRenameKeyUp(e, file)));
                        builder.AddAttribute(61, "value", BindConverter.FormatValue(newFileName));
                        // The binder writes the input's committed text into newFileName.
                        // SetUpdatesAttributeName marks value as updated by the element, so the
                        // renderer does not overwrite what the user typed.
                        builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => newFileName = value, newFileName));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "evnobex-upload-file-name");
                        builder.AddAttribute(65, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRename(file)));
                        builder.AddContent(66, file.Name);
                        builder.CloseElement();
                    }

                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "evnobex-upload-file-meta");
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, "class", "evnobex-upload-file-size");
                    builder.AddContent(71, FormatFileSize(file.Size));
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\n                                ");
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "evnobex-upload-file-type");
                    builder.AddContent(75, file.Extension);
                    builder.CloseElement();
                    builder.AddMarkupContent(76, "\n                                ");
                    builder.OpenElement(77, "span");
                    builder.AddAttribute(78, "class", "evnobex-upload-file-mime");
                    // The tooltip shows the browser's claimed type and adds a second line for the
                    // header-derived type once ProcessFile has set it.
                    builder.AddAttribute(79, "title", $"Browser: {file.ContentType}" + (file.VerifiedContentType != null ? $"\nVerified: {file.VerifiedContentType}" : ""));
                    builder.AddContent(80, file.ContentType);
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!file.IsValid && !string.IsNullOrEmpty(file.ValidationError))
                    {
                        builder.OpenElement(81, "div");
                        builder.AddAttribute(82, "class", "evnobex-upload-error");
                        builder.AddContent(83, file.ValidationError);
                        builder.CloseElement();
                    }

                    // Invalid, failed and finished files all end with Progress at 100, which
                    // removes the bar.
                    if (file.Progress < 100)
                    {
                        builder.OpenElement(84, "div");
                        builder.AddAttribute(85, "class", "evnobex-upload-progress");
                        builder.OpenElement(86, "div");
                        builder.AddAttribute(87, "class", "evnobex-upload-progress-bar");
                        builder.AddAttribute(88, "style", $"width: {file.Progress}%");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(89, "\n\n                        ");

                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", "evnobex-upload-file-actions");
                    builder.OpenElement(92, "label");
                    builder.AddAttribute(93, "class", "evnobex-upload-accept-label");
                    builder.AddAttribute(94, "title", L("Upload_AcceptTooltip", "Accept this file"));
                    builder.OpenElement(95, "input");
                    builder.AddAttribute(96, "type", "checkbox");
                    builder.AddAttribute(97, "checked", BindConverter.FormatValue(file.IsAccepted));
                    // Writes IsAccepted straight onto the shared file object; no OnFilesUploaded
                    // call follows, so consumers see the change only by reading the list.
                    builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => file.IsAccepted = value, file.IsAccepted));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.AddMarkupContent(99, "\n                                ");
                    builder.OpenElement(100, "span");
                    builder.AddContent(101, L("Upload_Accept", "Accept"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(102, "\n                            ");
                    builder.OpenElement(103, "button");
                    builder.AddAttribute(104, "type", "button");
                    builder.AddAttribute(105, "class", "evnobex-upload-rename-btn");
                    builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRename(file)));
                    builder.AddAttribute(107, "title", L("Upload_RenameTooltip", "Rename file"));
                    builder.AddMarkupContent(108, "\n                                ✏\uFE0F\n                            ");
                    builder.CloseElement();
                    builder.AddMarkupContent(109, "\n                            ");
                    builder.OpenElement(110, "button");
                    builder.AddAttribute(111, "type", "button");
                    builder.AddAttribute(112, "class", "evnobex-upload-remove-btn");
                    builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFile(file)));
                    builder.AddAttribute(114, "title", L("Upload_RemoveTooltip", "Remove file"));
                    builder.AddMarkupContent(115, "\n                                ✕\n                            ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // This sits outside the Enabled check, so the style block is rendered even when the
        // control is disabled.
        builder.AddMarkupContent(116, UploadStyles);
    }

    /// <summary>
    /// The handler is added here and removed in Dispose. Both use the cascaded EvnobexAppState, so that
    /// instance must be the same at both times.
    /// </summary>
    protected override void OnInitialized()
    {
        // Without a cascaded app state no handler is attached, and Dispose's matching null check
        // then has nothing to remove.
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so the event may be raised
    /// from any thread.
    /// </summary>
    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        if (EvnobexAppState != null)
            EvnobexAppState.CultureChanged -= OnCultureChanged;
    }

    /// <summary>
    /// For example, [".png", ".jpg"] gives ".png,.jpg". This only filters the browser's picker;
    /// ValidateFile still checks each file.
    /// </summary>
    private string AcceptAttribute
    {
        get
        {
            if (AllowAllFiles) return "*";
            if (!AllowedExtensions.Any()) return "*";
            return string.Join(",", AllowedExtensions);
        }
    }

    private string AllowedExtensionsText
    {
        get
        {
            // The translated format must keep a {0} placeholder, since string.Format fills it with
            // the comma-separated list, giving for example "Allowed: .png, .jpg".
            if (AllowAllFiles) return L("Upload_AllFilesAllowed", "All files allowed");
            if (!AllowedExtensions.Any()) return "";
            return string.Format(L("Upload_AllowedExtensions", "Allowed: {0}"), string.Join(", ", AllowedExtensions));
        }
    }

    private async Task TriggerFileInput()
    {
        // The script looks the input up by InputId; the optional chaining makes it do nothing when
        // the element is not in the page.
        await JSRuntime.InvokeVoidAsync("eval", $"document.getElementById('{InputId}')?.click()");
    }

    private async Task HandleFilesSelected(InputFileChangeEventArgs e)
    {
        // In single mode only e.File is taken, wrapped in an array so that both modes share the
        // loop below.
        var files = AllowMultiple ? e.GetMultipleFiles() : new[] { e.File };

        foreach (var browserFile in files)
        {
            var uploadFile = new EvnobexUploadFile
            {
                BrowserFile = browserFile,
                OriginalName = browserFile.Name,
                Name = browserFile.Name,
                Extension = Path.GetExtension(browserFile.Name),
                ContentType = browserFile.ContentType,
                Size = browserFile.Size,
                Progress = 0
            };

            // Validate file extension and MIME type first
            if (!AllowAllFiles && !ValidateFile(uploadFile))
            {
                // Still add invalid files to the list so they can be shown with error messages
                uploadFile.Progress = 100;
                // Invalid files are not read; Progress is set to 100 so that no progress bar is
                // drawn beside the error.
                UploadedFiles.Add(uploadFile);
                continue;
            }

            UploadedFiles.Add(uploadFile);
            // The task is discarded: ProcessFile runs until its first await and then finishes on
            // its own. Its catch block turns any exception into a validation error on the entry.
            _ = ProcessFile(uploadFile);
        }

        // Invoked once per selection, with the whole list, while ProcessFile calls may still be
        // running, so some entries can still be below Progress 100.
        await OnFilesUploaded.InvokeAsync(UploadedFiles);
        StateHasChanged();
    }

    /// <summary>
    /// The checks run in order (size, extension, claimed MIME type), and the first failure sets the
    /// error and stops. A 12 MB ".exe" with the 10 MB default therefore reports only the size
    /// error. Path.GetExtension keeps only the last part, so "archive.tar.gz" is checked as ".gz".
    /// </summary>
    private bool ValidateFile(EvnobexUploadFile file)
    {
        // Check file size
        if (file.Size > MaxFileSize)
        {
            file.IsValid = false;
            file.ValidationError = string.Format(L("Upload_FileSizeExceeded", "File size exceeds maximum of {0}"), FormatFileSize(MaxFileSize));
            return false;
        }

        // Check extensions
        if (AllowedExtensions.Any() && !AllowedExtensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
        {
            file.IsValid = false;
            file.ValidationError = string.Format(L("Upload_FileTypeNotAllowed", "File type '{0}' is not allowed"), file.Extension);
            return false;
        }

        // Check MIME types (from browser claim)
        if (AllowedMimeTypes.Any() && !AllowedMimeTypes.Contains(file.ContentType, StringComparer.OrdinalIgnoreCase))
        {
            file.IsValid = false;
            file.ValidationError = string.Format(L("Upload_MimeTypeNotAllowed", "MIME type '{0}' is not allowed"), file.ContentType);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs on a copy of the whole file in memory: verify the header type, reject it if disallowed,
    /// detect images, and build a preview for images under 5 MB. Every path ends with Progress at
    /// 100 and a re-render.
    /// </summary>
    private async Task ProcessFile(EvnobexUploadFile uploadFile)
    {
        try
        {
            // OpenReadStream throws when the file is larger than MaxFileSize. When AllowAllFiles
            // is set, ValidateFile is skipped, so an oversized file only becomes invalid here,
            // through the catch block and its processing-error message.
            // The browser stream cannot seek, so it is read once into memory, which can.
            using var browserStream = uploadFile.BrowserFile.OpenReadStream(MaxFileSize);
            // Copying into a MemoryStream and rewinding it lets the type check read from byte 0
            // and lets the preview step read the content again.
            using var stream = new MemoryStream();
            await browserStream.CopyToAsync(stream);
            stream.Position = 0;

            // Verify MIME type from file header (magic bytes) - this is more secure than browser claim
            uploadFile.VerifiedContentType = await MimeTypeValidator.VerifyMimeType(stream, uploadFile.ContentType);

            // Check MIME types against verified content type
            if (!AllowAllFiles && AllowedMimeTypes.Any() && uploadFile.VerifiedContentType != null &&
                !AllowedMimeTypes.Contains(uploadFile.VerifiedContentType, StringComparer.OrdinalIgnoreCase))
            {
                // Reached only when a verified type exists and is not listed. A null
                // VerifiedContentType skips this check, so only ValidateFile's claimed-type check
                // applies to that file.
                uploadFile.IsValid = false;
                uploadFile.ValidationError = string.Format(L("Upload_FileHeaderMimeNotAllowed", "File header indicates type '{0}' which is not allowed"), uploadFile.VerifiedContentType);
                uploadFile.Progress = 100;
                StateHasChanged();
                return;
            }

            // Use verified content type for image detection, fallback to browser claim
            var mimeType = uploadFile.VerifiedContentType ?? uploadFile.ContentType;
            // The header-derived type takes priority; the browser claim is used only when no
            // verified type was found.
            uploadFile.IsImage = MimeTypeValidator.IsImage(mimeType);

            // Generate preview for images (limit to 5MB to avoid memory issues)
            if (uploadFile.IsImage && uploadFile.Size < 5 * 1024 * 1024)
            {
                // Reset stream position for reading
                stream.Seek(0, SeekOrigin.Begin);

                using var memoryStream = new MemoryStream();
                // Copies in 64 KB chunks so Progress can advance per chunk; files that are not
                // previewed jump straight from 0 to 100.
                var buffer = new byte[64 * 1024];
                long totalRead = 0;
                int bytesRead;

                while ((bytesRead = await stream.ReadAsync(buffer)) > 0)
                {
                    await memoryStream.WriteAsync(buffer, 0, bytesRead);
                    totalRead += bytesRead;
                    // The multiplication is done in long before dividing. With Size 200000, the
                    // first 65536-byte chunk gives 6553600 / 200000 = 32. An empty stream never
                    // enters the loop, so a zero Size is never divided by.
                    uploadFile.Progress = (int)((totalRead * 100) / uploadFile.Size);
                    StateHasChanged();
                }

                // Base64 adds about a third, so a 4 MB image becomes a data URL of roughly 5.3 MB
                // held in the entry.
                var base64 = Convert.ToBase64String(memoryStream.ToArray());
                uploadFile.ImagePreviewUrl = $"data:{mimeType};base64,{base64}";
            }

            uploadFile.Progress = 100;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Covers the OpenReadStream size limit, read failures and validator errors alike,
            // showing the exception message inside the translated format.
            uploadFile.IsValid = false;
            uploadFile.ValidationError = string.Format(L("Upload_ProcessingError", "Error processing file: {0}"), ex.Message);
            uploadFile.Progress = 100;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Prefills the base name, for example "report.final" from "report.final.pdf". Starting a
    /// rename on another file moves editingFileId and drops the unsaved text.
    /// </summary>
    private void StartRename(EvnobexUploadFile file)
    {
        editingFileId = file.Id;
        newFileName = Path.GetFileNameWithoutExtension(file.Name);
        StateHasChanged();
    }

    /// <summary>
    /// A blank or whitespace name leaves Name unchanged. The extension captured at selection is
    /// always re-appended, so typing "summary.txt" for "a.pdf" yields "summary.txt.pdf".
    /// OriginalName is never touched.
    /// </summary>
    private void SaveFileName(EvnobexUploadFile file)
    {
        if (editingFileId == file.Id && !string.IsNullOrWhiteSpace(newFileName))
        {
            file.Name = newFileName + file.Extension;
        }
        editingFileId = null;
        StateHasChanged();
    }

    /// <summary>
    /// Escape clears editingFileId without saving, so Name keeps its previous value; all other keys
    /// are ignored.
    /// </summary>
    private void HandleRenameKeyUp(KeyboardEventArgs e, EvnobexUploadFile file)
    {
        if (e.Key == "Enter")
        {
            SaveFileName(file);
        }
        else if (e.Key == "Escape")
        {
            editingFileId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// List.Remove drops the first entry equal to file, and the updated list is reported through
    /// OnFilesUploaded without awaiting the callback.
    /// </summary>
    private void RemoveFile(EvnobexUploadFile file)
    {
        UploadedFiles.Remove(file);
        OnFilesUploaded.InvokeAsync(UploadedFiles);
        StateHasChanged();
    }

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the unit reaches GB. 1536 gives "1.5 KB"
    /// and 5000000000 gives "4.66 GB". Larger sizes stay in GB, because "0.##" prints at most two
    /// decimals and drops trailing zeros.
    /// </summary>
    private string FormatFileSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB" };
        double len = bytes;
        int order = 0;

        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len = len / 1024;
        }

        return $"{len:0.##} {sizes[order]}";
    }
}
