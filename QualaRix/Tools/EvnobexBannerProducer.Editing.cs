/*
 * Loads a banner template into a canvas editor that is driven through a JS module, keeps one
 * editable document per banner, and applies user and AI edits to them. On first render the JS
 * module is imported; `initProducer` runs once the canvas reference has an id, and templates are
 * loaded only after that. Loading uploads images, masks and fonts to JS, then builds
 * `_bannerStates`, with one copied document per banner. `_activeBannerIndex`, `_selectedObjectId`
 * and `_pendingImageReplace` are shared by the rendering, selection and image-replacement paths.
 * Most edits change an object in place, then call `RenderActiveBanner` and `GenerateAllThumbnails`
 * to redraw the canvas and every thumbnail.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

public partial class EvnobexBannerProducer : Common.EvnobexResponsiveComponentBase, IAsyncDisposable
{
	/// <summary>
	/// Supplies the second translation source for `L` and the `CultureChanged` event, which is
	/// subscribed in `OnInitialized` and unsubscribed in `DisposeAsync`.
	/// </summary>
	[CascadingParameter]
	public Common.EvnobexRootComponentBase? EvnobexAppState { get; set; }

	[CascadingParameter]
	public Common.EvnobexCultureState? CultureState { get; set; }

	protected override string ResponsiveModifierPrefix => "evnobex-bp";

	/// <summary>
	/// Tries the culture state first, then the app state, then the fallback; a null from either `T`
	/// moves on to the next. With no cascaded state at all,
	/// `L("BannerProducer_AiTarget_Text","Banner text")` returns "Banner text".
	/// </summary>
	private string L(string key, string fallback) =>
		CultureState?.T(key) ?? EvnobexAppState?.T(key) ?? fallback;

	/// <summary>
	/// The event can be raised outside the renderer's context, so the re-render is marshalled
	/// through `InvokeAsync`; the task is discarded because the handler is void.
	/// </summary>
	private void OnCultureChanged()
	{
		_ = InvokeAsync(StateHasChanged);
	}

	// Parameters
	[Parameter] public byte[]? TemplateData { get; set; }
	[Parameter] public BannerListOrientation BannerListOrientation { get; set; }
	[Parameter] public bool EnableImageLibrary { get; set; }
	[Parameter] public Evnobex.Ai.Abstractions.EvnobexAiVendorKeys? AiKeys { get; set; }
	/// <summary>
	/// Used only when `TemplateData` is null, both at JS initialisation and in
	/// `OnParametersSetAsync`.
	/// </summary>
	[Parameter] public BpttDocument? Template { get; set; }
	[Parameter] public bool ShowOrderButton { get; set; }
	[Parameter] public string? OrderButtonText { get; set; }
	[Parameter] public string? OrderConfirmationText { get; set; }
	[Parameter] public EventCallback<BannerProducerOrderResult> OnOrder { get; set; }
	/// <summary>
	/// Raised by `RequestImageFromLibrary` only when `ImageLibraryItems` is null or empty; the host
	/// answers by calling `SupplyLibraryImage` with the request's id.
	/// </summary>
	[Parameter] public EventCallback<BannerProducerImageRequest> OnImageLibraryRequest { get; set; }
	[Parameter] public List<ImageLibraryItem>? ImageLibraryItems { get; set; }
	[Parameter] public EventCallback<BannerProducerExportResult> OnExport { get; set; }
	[Parameter] public bool EnableLoadButton { get; set; }

	/// <summary>When true, renders each banner inside a social media chrome (provider-specific).</summary>
	[Parameter] public bool ShowSocialMediaFrame { get; set; }
	[Parameter] public EventCallback<bool> ShowSocialMediaFrameChanged { get; set; }
	/// <summary>Caller-supplied page or business name shown in the frame.</summary>
	[Parameter] public string? FramePageName { get; set; }
	/// <summary>Caller-supplied source for the frame's avatar (image URL or data URL).</summary>
	[Parameter] public string? FrameAvatarUrl { get; set; }

	// Inline file pickup: loads a template file chosen in the file panel.
	private async Task OnInlineTemplateFileSelected(InputFileChangeEventArgs e)
	{
		// With no file, the method returns and the mobile file panel stays open.
		var file = e.File;
		if (file == null) return;

		await using var ms = new MemoryStream();
		// Reads at most 20 MiB (20,971,520 bytes); a larger file makes the read throw, so the
		// panel is not closed.
		await using var stream = file.OpenReadStream(20 * 1024 * 1024);
		await stream.CopyToAsync(ms);
		// Invalid JSON is ignored inside `LoadTemplate`, so a bad file leaves the current template
		// in place.
		await LoadTemplate(ms.ToArray());
		_mobileFilePanelOpen = false;
		StateHasChanged();
	}

	/// <summary>
	/// A new list is built on each read, so the options follow the current culture and match the
	/// strings that `ParseAiTarget` compares against.
	/// </summary>
	private List<string> _aiTargetOptions => new()
	{
		L("BannerProducer_AiTarget_Text","Banner text"),
		L("BannerProducer_AiTarget_Image","Banner image"),
		L("BannerProducer_AiTarget_Both","Text and image"),
	};

	private List<string> _aiScopeOptions => new()
	{
		L("BannerProducer_AiScope_Active","Active banner"),
		L("BannerProducer_AiScope_All","All selected banners"),
	};

	private string AiTargetDisplay(AiBannerTarget t) => t switch
	{
		AiBannerTarget.Text => L("BannerProducer_AiTarget_Text","Banner text"),
		AiBannerTarget.Image => L("BannerProducer_AiTarget_Image","Banner image"),
		_ => L("BannerProducer_AiTarget_Both","Text and image"),
	};

	/// <summary>
	/// Maps the display text back by comparing it with the same localized strings; "Banner image"
	/// gives `Image`, and any unmatched text, such as one from an earlier culture, gives `Both`.
	/// </summary>
	private AiBannerTarget ParseAiTarget(string display) =>
		display == L("BannerProducer_AiTarget_Text","Banner text") ? AiBannerTarget.Text
		: display == L("BannerProducer_AiTarget_Image","Banner image") ? AiBannerTarget.Image
		: AiBannerTarget.Both;

	private string AiScopeDisplay(AiBannerScope s) => s switch
	{
		AiBannerScope.AllSelected => L("BannerProducer_AiScope_All","All selected banners"),
		_ => L("BannerProducer_AiScope_Active","Active banner"),
	};

	/// <summary>
	/// Only the "all selected" text maps to `AllSelected`; anything else falls back to
	/// `ActiveBanner`.
	/// </summary>
	private AiBannerScope ParseAiScope(string display) =>
		display == L("BannerProducer_AiScope_All","All selected banners") ? AiBannerScope.AllSelected
		: AiBannerScope.ActiveBanner;

	// Open the panel seeded at a specific target.
	private void OpenAiPanel(AiBannerTarget target)
	{
		// The AI panel cannot open before a template has loaded.
		if (!_templateLoaded) return;
		_aiTarget = target;
		_showAiChatPanel = true;
	}

	// Close the panel if it's open; otherwise open it targeting text and image.
	private void ToggleAiPanel()
	{
		if (!_templateLoaded) return;
		if (_showAiChatPanel)
		{
			_showAiChatPanel = false;
			return;
		}
		_aiTarget = AiBannerTarget.Both;
		_showAiChatPanel = true;
	}

	/// <summary>
	/// Null when there are no banners or the index is out of range; `RenderActiveBanner` and
	/// `OnObjectSelected` index the list directly instead.
	/// </summary>
	private ProducerBannerState? _activeState =>
		_bannerStates.Count > 0 && _activeBannerIndex >= 0 && _activeBannerIndex < _bannerStates.Count
			? _bannerStates[_activeBannerIndex]
			: null;

	private BannerSocialSpec? _activeSpec => _activeState?.SocialSpec;

	/// <summary>
	/// Chrome is drawn only when the frame toggle is on and the active banner has a social spec
	/// whose layout is not `None`.
	/// </summary>
	private bool _showFrameChrome => _socialFrameOn && _activeSpec != null && _activeSpec.Layout != BannerFrameLayout.None;

	/// <summary>
	/// The class is the lower-cased enum member name after a fixed prefix, and it is empty when the
	/// active banner has no spec.
	/// </summary>
	private string _stageProviderClass => _activeSpec == null ? "" : $"evnobex-bp-frame-{_activeSpec.Provider.ToString().ToLowerInvariant()}";
	private string _stageLayoutClass => _activeSpec == null ? "" : $"evnobex-bp-frame-layout-{_activeSpec.Layout.ToString().ToLowerInvariant()}";

	protected override void OnInitialized()
	{
		if (EvnobexAppState != null)
			EvnobexAppState.CultureChanged += OnCultureChanged;

		// Both fields start from the parameter, so `OnParametersSetAsync` reacts only to later
		// changes from the parent.
		_socialFrameOn = ShowSocialMediaFrame;
		_prevShowSocialMediaFrame = ShowSocialMediaFrame;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// The reference lets the JS side call the `[JSInvokable]` methods; it is created once
			// and disposed in `DisposeAsync`.
			_dotNetRef = DotNetObjectReference.Create(this);
			_jsModule = await JS.InvokeAsync<IJSObjectReference>("import",
				"./_content/QualaRix/js/evnobexBannerProducer.js");
		}

		// This is kept apart from the first-render block because initialisation needs the canvas
		// element's id, so later renders retry until it exists. The flag is set before the awaited
		// call so that a render arriving during the await does not initialise twice. The 800×600
		// size is only a starting size; `RenderActiveBanner` resizes to the banner.
		if (_jsModule != null && !_jsInitialized && _canvasRef.Id != null)
		{
			_jsInitialized = true;
			await _jsModule.InvokeVoidAsync("initProducer", _canvasRef, _overlayCanvasRef, 800, 600, _dotNetRef);
			// A template passed before the JS side was ready is loaded now.
			if (TemplateData != null) await LoadTemplate(TemplateData);
			else if (Template != null) await LoadBpttDocument(Template);
		}

		// The "Current Image" preview shows the selected image object's picture.
		if (_jsModule != null && _selectedObject is ImageObject previewImage)
			await _jsModule.InvokeVoidAsync("drawImagePreview", _imagePreviewCanvasRef, previewImage.ImageId);
	}

	protected override async Task OnParametersSetAsync()
	{
		// Comparing against the previous parameter value means a parent re-render with an
		// unchanged value does not overwrite `_socialFrameOn`.
		if (ShowSocialMediaFrame != _prevShowSocialMediaFrame)
		{
			_prevShowSocialMediaFrame = ShowSocialMediaFrame;
			_socialFrameOn = ShowSocialMediaFrame;
			if (_jsInitialized && _templateLoaded)
				await RenderActiveBanner();
		}

		// Before JS is initialised, loading is left to `OnAfterRenderAsync`.
		if (!_jsInitialized) return;

		// Guarded by `_templateLoaded`, so a `TemplateData` or `Template` passed after the first
		// successful load is not loaded here.
		if (TemplateData != null && !_templateLoaded)
		{
			await LoadTemplate(TemplateData);
		}
		else if (Template != null && !_templateLoaded)
		{
			await LoadBpttDocument(Template);
		}
	}

	private async Task LoadTemplate(byte[] data)
	{
		BpttDocument? bptt;
		// Only `JsonException` is caught; other exceptions from the serializer propagate to the
		// caller.
		try { bptt = BpttSerializer.DeserializeBptt(data); }
		catch (System.Text.Json.JsonException) { return; }
		if (bptt == null) return;
		await LoadBpttDocument(bptt);
	}

	private async Task LoadBpttDocument(BpttDocument bptt)
	{
		// With no module, nothing changes and `_templateLoaded` stays false, so a later parameter
		// pass tries again.
		if (_jsModule == null) return;

		// Load images into JS
		foreach (var (id, data) in bptt.Images)
		{
			// Images and masks go through the same upload call, so they share one id space on the
			// JS side.
			await _jsModule.InvokeVoidAsync("uploadImageFromBase64", id, data);
		}

		// Load masks into JS
		foreach (var (id, data) in bptt.Masks)
		{
			await _jsModule.InvokeVoidAsync("uploadImageFromBase64", id, data);
		}

		// Load web fonts
		foreach (var (name, url) in bptt.WebFonts)
		{
			var loaded = await _jsModule.InvokeAsync<bool>("loadWebFont", name, url);
			// Fonts whose load returns false are not recorded in `_loadedWebFonts`.
			if (loaded) _loadedWebFonts[name] = url;
		}

		// Build banner template
		_bannerTemplate = BpttSerializer.BuildBannerTemplate(bptt);

		// Fresh template: clear any Undo data carried over from a prior one.
		_aiUndoStack.Clear();
		// The undo batches hold banner indices of the previous template, so they cannot apply to
		// the new one.
		_showAiChatPanel = false;

		// Build per-banner states
		_bannerStates.Clear();
		foreach (var banner in _bannerTemplate.Banners)
		{
			// A copy through .bpti, so edits stay with this banner and the template keeps its defaults.
			var doc = BpttSerializer.BuildEditorDocument(BpttSerializer.BuildBptiDocument(_bannerTemplate.BuildDocumentForBanner(banner)));
			// Resolved once per banner at load time; the spec may be null, which turns off the
			// frame chrome for that banner.
			var spec = Services.BannerSocialProviderRegistry.Resolve(banner);
			_bannerStates.Add(new ProducerBannerState
			{
				Banner = banner,
				IsSelected = true,
				ResolvedDocument = doc,
				SocialSpec = spec,
			});
		}

		// Index 0 and the loaded flag are set even when there are no banners; the count check
		// below then skips rendering.
		_activeBannerIndex = 0;
		_templateLoaded = true;

		// Render active banner + generate thumbnails
		if (_bannerStates.Count > 0)
		{
			await RenderActiveBanner();
			await GenerateAllThumbnails();
		}

		StateHasChanged();
	}

	private async Task RenderActiveBanner()
	{
		if (_jsModule == null || _bannerStates.Count == 0) return;

		var state = _bannerStates[_activeBannerIndex];
		var doc = state.ResolvedDocument;

		// Both canvases are sized to the banner document; the `(int)` casts drop any fractional
		// width or height.
		await _jsModule.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, (int)doc.CanvasWidth, (int)doc.CanvasHeight);
		await _jsModule.InvokeVoidAsync("setProducerCanvasSize", _canvasRef, (int)doc.CanvasWidth, (int)doc.CanvasHeight);

		var layers = BpttSerializer.SerializeLayersForJs(doc);

		// A flat list across all layers lets JS hit-test objects. Ids use the "N" format (32 hex
		// digits, no hyphens), which `OnObjectSelected` parses back with `Guid.TryParse`.
		var flatObjects = doc.Layers
			.SelectMany(l => l.Objects)
			.Select(o => new
			{
				id = o.Id.ToString("N"),
				objectType = o.ObjectType,
				x = o.X,
				y = o.Y,
				width = o.Width,
				height = o.Height,
				rotation = o.Rotation,
				zOrder = o.ZOrder
			}).ToArray();

		await _jsModule.InvokeVoidAsync("setProducerObjects", _canvasRef, flatObjects);
		await _jsModule.InvokeVoidAsync("renderProducerCanvas", _canvasRef, layers,
			(int)doc.CanvasWidth, (int)doc.CanvasHeight, state.Banner.BackgroundColor);

		// Re-apply highlight if an object was previously selected on this banner
		if (_selectedObjectId != null)
		{
			await _jsModule.InvokeVoidAsync("highlightObject", _canvasRef, _selectedObjectId, flatObjects);
		}
	}

	/// <summary>
	/// Every banner is re-rendered on each call through the main canvas reference, so the cost
	/// grows with the number of banners.
	/// </summary>
	private async Task GenerateAllThumbnails()
	{
		if (_jsModule == null) return;

		foreach (var state in _bannerStates)
		{
			var layers = BpttSerializer.SerializeLayersForJs(state.ResolvedDocument);

			// Thumbnail dimensions: fit within 100x200 while preserving aspect ratio
			var aspectRatio = (double)state.Banner.Width / Math.Max(state.Banner.Height, 1);
			int thumbWidth, thumbHeight;
			if (aspectRatio >= 1.0)
			{
				// Wide or square: constrain width
				thumbWidth = Math.Min(100, state.Banner.Width);
				// A 1200×628 banner has a ratio of about 1.91, giving a width of 100 and a height
				// of (int)52.3 = 52. Small banners are never scaled up: 50×30 stays 50×30.
				thumbHeight = (int)(thumbWidth / aspectRatio);
			}
			else
			{
				// Tall: constrain height
				thumbHeight = Math.Min(200, state.Banner.Height);
				thumbWidth = (int)(thumbHeight * aspectRatio);
			}
			// Also cap each dimension independently
			if (thumbWidth > 100) { thumbWidth = 100; thumbHeight = (int)(thumbWidth / aspectRatio); }
			if (thumbHeight > 200) { thumbHeight = 200; thumbWidth = (int)(thumbHeight * aspectRatio); }
			// Ensure minimum 1px
			thumbWidth = Math.Max(thumbWidth, 1);
			thumbHeight = Math.Max(thumbHeight, 1);

			var dataUrl = await _jsModule.InvokeAsync<string>("renderBannerThumbnail",
				_canvasRef, layers, state.Banner.Width, state.Banner.Height,
				thumbWidth, thumbHeight, state.Banner.BackgroundColor);
			// Stored per banner; `BuildBannerAiContext` later decodes this data URL.
			state.ThumbnailDataUrl = dataUrl;
		}

		StateHasChanged();
	}

	private async Task SetActiveBanner(int index)
	{
		// Reselecting the current banner does nothing, not even a re-render.
		if (index == _activeBannerIndex || index < 0 || index >= _bannerStates.Count) return;
		_activeBannerIndex = index;
		// The selection refers to objects in the previous banner's document, so it is cleared.
		_selectedObject = null;
		_selectedObjectId = null;
		_showUploadInline = false;

		if (_jsModule != null)
		{
			await _jsModule.InvokeVoidAsync("clearHighlight", _canvasRef);
		}

		await RenderActiveBanner();
		StateHasChanged();
	}

	// =====================
	// Banner selection
	// =====================

	private void ToggleBannerSelection(int index)
	{
		if (index < 0 || index >= _bannerStates.Count) return;
		_bannerStates[index].IsSelected = !_bannerStates[index].IsSelected;
	}

	// Sets the selection of one banner to the given value.
	private void ToggleBannerSelectionSwitch(int index, bool value)
	{
		if (index < 0 || index >= _bannerStates.Count) return;
		_bannerStates[index].IsSelected = value;
	}

	// "Select all" should reflect the real per-state selection — `true` only
	// when every banner state is currently IsSelected.
	private bool AllBannersSelected => _bannerStates.Count > 0 && _bannerStates.All(s => s.IsSelected);

	/// <summary>
	/// Bound to the "select all" switch: true selects every banner and false clears every one.
	/// </summary>
	private void OnToggleSelectAll(bool value)
	{
		if (value)
			SelectAllBanners();
		else
			DeselectAllBanners();
	}

	/// <summary>
	/// Neither this method nor `DeselectAllBanners` calls `StateHasChanged`, so a host calling them
	/// from outside must trigger the render itself.
	/// </summary>
	public void SelectAllBanners()
	{
		foreach (var state in _bannerStates) state.IsSelected = true;
	}

	public void DeselectAllBanners()
	{
		foreach (var state in _bannerStates) state.IsSelected = false;
	}

	// =====================
	// Object events from JS
	// =====================

	[JSInvokable]
	public async Task OnObjectSelected(string objectId, string objectType)
	{
		// The id is stored even when it matches no object, so `_selectedObject` can be null while
		// `_selectedObjectId` is set.
		_selectedObjectId = objectId;
		_showUploadInline = false;

		var doc = _bannerStates[_activeBannerIndex].ResolvedDocument;
		// An unparseable id becomes `Guid.Empty`, which matches no object unless one has that id.
		var guid = Guid.TryParse(objectId, out var parsedGuid) ? parsedGuid : Guid.Empty;
		_selectedObject = doc.Layers
			.SelectMany(l => l.Objects)
			.FirstOrDefault(o => o.Id == guid);

		// Update highlight handles
		if (_jsModule != null)
		{
			var flatObjects = doc.Layers
				.SelectMany(l => l.Objects)
				.Select(o => new
				{
					id = o.Id.ToString("N"),
					objectType = o.ObjectType,
					x = o.X,
					y = o.Y,
					width = o.Width,
					height = o.Height,
					rotation = o.Rotation,
					zOrder = o.ZOrder
				}).ToArray();
			await _jsModule.InvokeVoidAsync("highlightObject", _canvasRef, objectId, flatObjects);
		}

		StateHasChanged();
	}

	[JSInvokable]
	public async Task OnObjectDeselected()
	{
		await DeselectObject();
	}

	[JSInvokable]
	public void OnTextDoubleClick(string objectId)
	{
	}

	private async Task DeselectObject()
	{
		// Clears the selection, the selected object and the inline upload state together; JS then
		// drops its highlight.
		_selectedObject = null;
		_selectedObjectId = null;
		_showUploadInline = false;

		if (_jsModule != null)
		{
			await _jsModule.InvokeVoidAsync("clearHighlight", _canvasRef);
		}

		StateHasChanged();
	}

	// =====================
	// Text editing
	// =====================

	private async Task OnTextChanged()
	{
		// Text fields edit the object in place; this only redraws the canvas and all thumbnails.
		await RenderActiveBanner();
		await GenerateAllThumbnails();
	}

	private async Task AdjustFontSize(TextObject text, int delta)
	{
		// The size stays within 6..200; for example, 198 plus a delta of 5 becomes 200.
		text.FontSize = Math.Clamp(text.FontSize + delta, 6, 200);
		await RenderActiveBanner();
		await GenerateAllThumbnails();
	}

	private async Task SetFontSize(TextObject text, ChangeEventArgs e)
	{
		// Input that does not parse as a number is ignored, with no redraw.
		if (double.TryParse(e.Value?.ToString(), out var val))
		{
			text.FontSize = Math.Clamp(val, 6, 200);
			await RenderActiveBanner();
			await GenerateAllThumbnails();
		}
	}

	private async Task SetTextColor(TextObject text, ChangeEventArgs e)
	{
		// A null value becomes black; the stroke below falls back to "#000", while the fill colour
		// is stored as given, including null.
		text.Color = e.Value?.ToString() ?? "#000000";
		await RenderActiveBanner();
		await GenerateAllThumbnails();
	}

	private async Task SetShapeFillColor(ShapeObject shape, ChangeEventArgs e)
	{
		shape.FillColor = e.Value?.ToString();
		await RenderActiveBanner();
		await GenerateAllThumbnails();
	}

	private async Task SetShapeStrokeColor(ShapeObject shape, ChangeEventArgs e)
	{
		shape.StrokeColor = e.Value?.ToString() ?? "#000";
		await RenderActiveBanner();
		await GenerateAllThumbnails();
	}

	// =====================
	// Image replacement
	// =====================

	private void StartImageUpload(ImageObject imgObj)
	{
		// Records the target and shows the upload control; `OnUploadedFiles` finishes the
		// replacement.
		_pendingImageReplace = imgObj;
		_showUploadInline = true;
	}

	// Look at the banner that's rendered now, find any ImageObject (preferring
	// the currently-selected one), and route it through the library flow.
	private async Task OpenLibraryFromToolbar()
	{
		// Prefers the selected image object, otherwise the first one on the active banner; with
		// neither, nothing happens.
		var img = _selectedObject as ImageObject ?? GetFirstImageObjectOnActiveBanner();
		if (img == null) return;
		await RequestImageFromLibrary(img);
	}

	private ImageObject? GetFirstImageObjectOnActiveBanner()
	{
		var state = _activeState;
		if (state == null) return null;
		return state.ResolvedDocument.Layers
			.SelectMany(l => l.Objects)
			.OfType<ImageObject>()
			.FirstOrDefault();
	}

	private bool HasAnyImageObjectOnActiveBanner() => GetFirstImageObjectOnActiveBanner() != null;

	private async Task OnUploadedFiles(List<Controls.EvnobexUploadFile> files)
	{
		// This needs a pending target. The list still holds earlier picks, so the newest file is used.
		if (_pendingImageReplace == null || _jsModule == null || files.Count == 0) return;

		var file = files[^1];
		// An invalid file returns early and leaves both the pending target and the upload control
		// in place.
		if (file.BrowserFile == null || !file.IsValid) return;

		using var ms = new MemoryStream();
		await using var stream = file.BrowserFile.OpenReadStream(20 * 1024 * 1024);
		await stream.CopyToAsync(ms);
		var bytes = ms.ToArray();

		var newImageId = Guid.NewGuid().ToString("N");
		// A fresh id is used each time. If JS returns fewer than two sizes, the old source size is
		// kept. The crop is reset because it described the previous picture.
		var sizes = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, bytes);

		_pendingImageReplace.ImageId = newImageId;
		_pendingImageReplace.Crop = null;
		if (sizes != null && sizes.Length >= 2)
		{
			_pendingImageReplace.SourceWidth = sizes[0];
			_pendingImageReplace.SourceHeight = sizes[1];
		}

		_showUploadInline = false;
		_pendingImageReplace = null;

		await RenderActiveBanner();
		await GenerateAllThumbnails();
		StateHasChanged();
	}

	private async Task RequestImageFromLibrary(ImageObject imgObj)
	{
		_pendingImageReplace = imgObj;

		// A non-empty item list shows the built-in overlay; otherwise the host is asked through
		// the callback.
		if (ImageLibraryItems != null && ImageLibraryItems.Count > 0)
		{
			// In-component overlay.
			_showImageLibraryOverlay = true;
			StateHasChanged();
			return;
		}

		var request = new BannerProducerImageRequest
		{
			ObjectId = imgObj.Id.ToString("N"),
			PlaceholderLabel = imgObj != null && imgObj.SourceWidth > 0
				? $"{imgObj.SourceWidth}×{imgObj.SourceHeight}"
				: null,
			ExpectedWidth = imgObj.SourceWidth,
			ExpectedHeight = imgObj.SourceHeight
		};
		// Kept so that `SupplyLibraryImage` accepts only the answer to this request.
		_pendingLibraryRequestId = request.RequestId;
		await OnImageLibraryRequest.InvokeAsync(request);
	}

	private async Task OnLibraryImageChosen(ImageLibrarySelection selection)
	{
		_showImageLibraryOverlay = false;
		// The overlay closes before the checks, so an empty selection still closes it.
		if (_pendingImageReplace == null || _jsModule == null || selection.SelectedItems.Count == 0) return;

		var item = selection.SelectedItems[0];

		// Fetch the bytes via the image library JS module and load them into the producer
		var ilModule = await JS.InvokeAsync<IJSObjectReference>("import",
			"./_content/QualaRix/js/evnobexImageLibrary.js");
		try
		{
			// If the fetch or upload throws, `_pendingImageReplace` stays set and the exception
			// propagates after disposal.
			var bytes = await ilModule.InvokeAsync<byte[]>("fetchImageAsBytes", item.Url);
			var newImageId = Guid.NewGuid().ToString("N");
			var sizes = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, bytes);

			_pendingImageReplace.ImageId = newImageId;
			_pendingImageReplace.Crop = null;
			if (sizes != null && sizes.Length >= 2)
			{
				_pendingImageReplace.SourceWidth = sizes[0];
				_pendingImageReplace.SourceHeight = sizes[1];
			}

			_pendingImageReplace = null;
			await RenderActiveBanner();
			await GenerateAllThumbnails();
			StateHasChanged();
		}
		finally
		{
			await ilModule.DisposeAsync();
		}
	}

	private void CloseImageLibraryOverlay()
	{
		_showImageLibraryOverlay = false;
		// Cancelling also drops the pending target, so a later selection cannot replace it.
		_pendingImageReplace = null;
	}

	// =====================
	// AI surface
	// =====================

	// The active banner's thumbnail, decoded from its data URL, as the
	// image attachment for the AI panel. Empty when no usable thumbnail exists.
	private Task<List<(byte[] Bytes, string MimeType)>> BuildBannerAiContext()
	{
		var list = new List<(byte[] Bytes, string MimeType)>();
		// For "data:image/jpeg;base64,AAAA", meta is "data:image/jpeg;base64", so `mimeStart` is
		// 5, `mimeEnd` is 15, and the type is "image/jpeg". Without ';' the type defaults to
		// "image/png".
		var dataUrl = _activeState?.ThumbnailDataUrl;
		if (dataUrl != null && dataUrl.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
		{
			var commaIdx = dataUrl.IndexOf(',');
			if (commaIdx > 0)
			{
				var meta = dataUrl.Substring(0, commaIdx);
				var mimeStart = meta.IndexOf(':') + 1;
				var mimeEnd = meta.IndexOf(';');
				var mimeType = mimeStart <= 0 || mimeEnd <= mimeStart
					? "image/png"
					: meta.Substring(mimeStart, mimeEnd - mimeStart);

				try
				{
					var bytes = Convert.FromBase64String(dataUrl.Substring(commaIdx + 1));
					if (bytes.Length > 0)
					{
						list.Add((bytes, mimeType));
					}
				}
				catch
				{
					// Skip malformed thumbnail data.
				}
			}
		}

		// The work is synchronous; it is wrapped in a task to match the asynchronous signature.
		return Task.FromResult(list);
	}

	// Apply one assistant message as banner-text edits, across every banner the
	// scope selects. Each banner's snapshot is captured before its text changes,
	// so one Undo press reverts the whole batch.
	private async Task HandleAiTextResponse(string text)
	{
		// In image-only mode, text replies are ignored.
		if (_aiTarget == AiBannerTarget.Image)
		{
			return;
		}

		var indices = GetAiTargetBannerIndices();
		var batch = new List<(int BannerIndex, string Snapshot)>();
		foreach (var i in indices)
		{
			var snapshot = CaptureBannerSnapshot(i);
			// A banner whose snapshot is null still gets the text, but it is left out of the undo
			// batch.
			if (snapshot != null) batch.Add((i, snapshot));
			ApplyAiTextToBanner(i, text);
		}
		// An empty batch is not pushed, so Undo is never spent on a no-op.
		if (batch.Count > 0) _aiUndoStack.Push(batch);

		await RenderActiveBanner();
		await GenerateAllThumbnails();
		StateHasChanged();
	}

	// Apply one generated image to every banner the scope selects. The image is
	// uploaded to JS once and shared by all of them.
	private async Task HandleAiImageResponse(Evnobex.Ai.Abstractions.AiImage image)
	{
		if (_aiTarget == AiBannerTarget.Text) return;
		// Nothing is uploaded or changed without image bytes or a JS module.
		if (_jsModule is null || image?.Bytes is not { Length: > 0 }) return;

		var newImageId = Guid.NewGuid().ToString("N");
		var sizes = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, image.Bytes!);
		// Sizes measured by JS take precedence, then the image's own metadata, then 0.
		var w = sizes is { Length: >= 2 } ? sizes[0] : image.Width ?? 0;
		var h = sizes is { Length: >= 2 } ? sizes[1] : image.Height ?? 0;

		var indices = GetAiTargetBannerIndices();
		var batch = new List<(int BannerIndex, string Snapshot)>();
		foreach (var i in indices)
		{
			var snapshot = CaptureBannerSnapshot(i);
			if (snapshot != null) batch.Add((i, snapshot));
			ApplyAiImageToBanner(i, newImageId, w, h);
		}
		if (batch.Count > 0) _aiUndoStack.Push(batch);

		await RenderActiveBanner();
		await GenerateAllThumbnails();
		StateHasChanged();
	}

	public async Task SupplyLibraryImage(string requestId, byte[] imageData)
	{
		// Answers with another request id, or arriving after the target was cleared, are ignored.
		if (_pendingLibraryRequestId != requestId || _pendingImageReplace == null || _jsModule == null) return;

		var newImageId = Guid.NewGuid().ToString("N");
		var sizes = await _jsModule.InvokeAsync<int[]>("uploadImage", newImageId, imageData);

		_pendingImageReplace.ImageId = newImageId;
		_pendingImageReplace.Crop = null;
		if (sizes != null && sizes.Length >= 2)
		{
			_pendingImageReplace.SourceWidth = sizes[0];
			_pendingImageReplace.SourceHeight = sizes[1];
		}

		_pendingImageReplace = null;
		// Clearing both fields makes a repeated answer to the same request a no-op.
		_pendingLibraryRequestId = null;

		await RenderActiveBanner();
		await GenerateAllThumbnails();
		StateHasChanged();
	}

	// =====================
	// Disposal
	// =====================

	public async ValueTask DisposeAsync()
	{
		// Unsubscribing stops the app state from calling into this disposed component.
		if (EvnobexAppState != null)
			EvnobexAppState.CultureChanged -= OnCultureChanged;

		// JS errors during teardown are swallowed so that the .NET reference below is still
		// released.
		if (_jsModule != null && _jsInitialized)
		{
			try { await _jsModule.InvokeVoidAsync("disposeProducer", _canvasRef); } catch { }
			try { await _jsModule.DisposeAsync(); } catch { }
		}
		// Disposed after the JS side is torn down, so JS can no longer call back into this
		// component.
		_dotNetRef?.Dispose();
	}
}
