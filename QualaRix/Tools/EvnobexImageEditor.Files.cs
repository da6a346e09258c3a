using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// Opening and saving .bpti projects and .bptt banner templates.
/// </summary>
public partial class EvnobexImageEditor
{
    /// <summary>The banner template as a .bptt file, with the images and masks its layers use.</summary>
    private async Task<byte[]> BuildBpttBytes()
    {
        var bptt = BpttSerializer.BuildBpttDocument(_bannerTemplate!, _evnobexVersion, _loadedWebFonts);
        var imageIds = new HashSet<string>();
        var maskIds = new HashSet<string>();
        foreach (var asset in _bannerTemplate!.SharedAssets)
            BpttSerializer.CollectImageIds(asset.Layer, imageIds, maskIds);
        foreach (var layerRef in _bannerTemplate.Banners.SelectMany(b => b.LayerRefs))
        {
            if (layerRef.IsDetached && layerRef.DetachedLayer != null)
                BpttSerializer.CollectImageIds(layerRef.DetachedLayer, imageIds, maskIds);
        }

        var js = await GetJsModule();
        foreach (var id in imageIds)
        {
            if (await js.InvokeAsync<string?>("getImageAsBase64", id) is { } b64) bptt.Images[id] = b64;
        }
        foreach (var id in maskIds)
        {
            if (await js.InvokeAsync<string?>("getImageAsBase64", id) is { } b64) bptt.Masks[id] = b64;
        }
        return BpttSerializer.SerializeBpttToBytes(bptt);
    }

    /// <summary>Opens a project: its images, masks and fonts go to the browser, its layers become the document.</summary>
    private async Task LoadBptiDocument(BptiDocument bpti)
    {
        await UploadFileAssets(bpti.Images, bpti.Masks, bpti.WebFonts);
        _bannerTemplate = null;
        _doc = BpttSerializer.BuildEditorDocument(bpti);
        _doc.ActiveLayerIndex = _doc.Layers.Count - 1;
        await ShowLoadedDocument();
    }

    /// <summary>Opens a banner template on its first banner. A file that cannot be read changes nothing.</summary>
    private async Task LoadBpttFromBytes(byte[] data)
    {
        BannerTemplate template;
        BpttDocument? bptt;
        try
        {
            bptt = BpttSerializer.DeserializeBptt(data);
            if (bptt == null) return;
            template = BpttSerializer.BuildBannerTemplate(bptt);
        }
        catch (Exception) { return; }

        await UploadFileAssets(bptt.Images, bptt.Masks, bptt.WebFonts);
        _bannerTemplate = template;
        _bannerTemplate.ActiveBannerIndex = 0;
        if (_bannerTemplate.ActiveBanner is { } first)
            RebuildBannerDocument(first);
        await ShowLoadedDocument();
        if (_jsInitialized) await UpdateActiveBannerThumbnail();
    }

    private async Task UploadFileAssets(Dictionary<string, string> images, Dictionary<string, string> masks, Dictionary<string, string> webFonts)
    {
        var js = await GetJsModule();
        foreach (var (id, b64) in images) await js.InvokeVoidAsync("uploadImageFromBase64", id, b64);
        foreach (var (id, b64) in masks) await js.InvokeVoidAsync("uploadImageFromBase64", id, b64);
        foreach (var (family, url) in webFonts) _loadedWebFonts[family] = url;
    }

    /// <summary>Puts a newly opened document in the active tab with a fresh history and shows it.</summary>
    private async Task ShowLoadedDocument()
    {
        _undoRedo = new UndoRedoStack();
        var tab = _tabs.FirstOrDefault(t => t.Id == _activeTabId);
        if (tab != null)
        {
            tab.Document = _doc;
            tab.UndoRedo = _undoRedo;
        }
        _selectedObject = null;
        _activeSelectionPolygon = null;
        _selectedLayerIndices.Clear();
        _historyThumbnails.Clear();
        _documentReady = true;

        // Effects this version does not know are kept and saved again; the names are shown as a warning.
        var unknown = _doc.Layers.Concat(_bannerTemplate?.SharedAssets.Select(a => a.Layer) ?? [])
            .SelectMany(l => l.UnknownEffects ?? []).Select(e => e.Name).Distinct().ToList();
        _unknownEffectsWarning = unknown.Count > 0 ? string.Join(", ", unknown) : null;

        if (_jsInitialized)
        {
            var js = await GetJsModule();
            await js.InvokeVoidAsync("stopMarchingAnts");
            await js.InvokeVoidAsync("resize", _canvasRef, _overlayCanvasRef, (int)_doc.CanvasWidth, (int)_doc.CanvasHeight);
            await ReSyncAllPresetLayers();
            await RenderCanvas();
        }
        else
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Ramer–Douglas–Peucker: keeps the end points and every point farther than <paramref name="tolerance"/> from the
    /// line between the points kept around it.
    /// </summary>
    private static List<PathPoint> SimplifyPath(List<PathPoint> points, double tolerance)
    {
        if (points.Count < 3) return points.ToList();
        var keep = new bool[points.Count];
        keep[0] = keep[^1] = true;
        var spans = new Stack<(int Start, int End)>();
        spans.Push((0, points.Count - 1));
        while (spans.Count > 0)
        {
            var (start, end) = spans.Pop();
            double maxDist = 0;
            int index = -1;
            for (int i = start + 1; i < end; i++)
            {
                double d = DistanceToSegment(points[i], points[start], points[end]);
                if (d > maxDist) { maxDist = d; index = i; }
            }
            if (index >= 0 && maxDist > tolerance)
            {
                keep[index] = true;
                spans.Push((start, index));
                spans.Push((index, end));
            }
        }
        return points.Where((_, i) => keep[i]).ToList();
    }

    private static double DistanceToSegment(PathPoint p, PathPoint a, PathPoint b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len2 = dx * dx + dy * dy;
        double t = len2 == 0 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2, 0, 1);
        double qx = a.X + t * dx - p.X, qy = a.Y + t * dy - p.Y;
        return Math.Sqrt(qx * qx + qy * qy);
    }
}
