/*
 * Converts the editor's in-memory document to a compact JSON project payload and reads such
 * payloads back from files the user picks. BuildBptiBytes walks groups, layers and objects into
 * serializable records, fetching image and mask pixels as base64 from the JavaScript module, then
 * writes camelCase JSON as UTF-8 bytes. To load, a trigger method clicks a hidden file input
 * through JS, and the input's change handler reads the chosen file up to MaxProjectFileSize. The
 * handler then passes raw bytes to LoadBpttFromBytes, or a parsed document to LoadBptiDocument.
 * Read and parse failures end a load without changing anything.
 */
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Tools;

public partial class EvnobexImageEditor : EvnobexResponsiveComponentBase, IAsyncDisposable
{

    /// <summary>
    /// The live document that BuildBptiBytes reads; canvas size, background, groups and layers all
    /// come from here.
    /// </summary>
    private EditorDocument _doc = new();
    /// <summary>
    /// Web fonts keyed by name; saving copies these entries into the file's WebFonts map.
    /// </summary>
    private Dictionary<string, string> _loadedWebFonts = new();
    private static readonly string _evnobexVersion = Assembly.GetExecutingAssembly().GetName().Version!.ToString(3); // major.minor.build

    // ── .bpti save ────────────────────────────────────────────────────────────

    private async Task<byte[]> BuildBptiBytes()
    {
        // WebFonts gets a new dictionary holding the current entries, so later changes to
        // _loadedWebFonts during the awaits below do not alter this snapshot.
        var bpti = new BptiDocument
        {
            Version = BptiFormatVersion,
            CreatedWithVersion = _evnobexVersion,
            CanvasWidth = _doc.CanvasWidth,
            CanvasHeight = _doc.CanvasHeight,
            BackgroundColor = _doc.BackgroundColor,
            WebFonts = new Dictionary<string, string>(_loadedWebFonts)
        };

        // One module reference serves every image and mask fetch that follows.
        var js = await GetJsModule();

        // groups
        foreach (var g in _doc.Groups)
            bpti.Groups.Add(new BptiGroup
            {
                Id = g.Id.ToString("N"),
                Name = g.Name,
                IsVisible = g.IsVisible,
                IsExpanded = g.IsExpanded
            });

        // images — collect from image objects and from fill images on shapes
        var imageIds = new HashSet<string>();
        // The set removes duplicates, so an image used by two objects, or both as an image and as
        // a shape fill, is fetched and stored once.
        foreach (var layer in _doc.Layers)
            foreach (var obj in layer.Objects)
            {
                // The two checks are independent, and objects with a null or empty id add nothing.
                if (obj is ImageObject img && !string.IsNullOrEmpty(img.ImageId)) imageIds.Add(img.ImageId);
                if (obj is ShapeObject shp && !string.IsNullOrEmpty(shp.FillImageId)) imageIds.Add(shp.FillImageId!);
            }

        foreach (var imageId in imageIds)
        {
            // One awaited JS round trip per distinct id, run in sequence; a null result leaves
            // that id out of Images even though objects still reference it.
            var b64 = await js.InvokeAsync<string?>("getImageAsBase64", imageId);
            if (b64 != null) bpti.Images[imageId] = b64;
        }

        // layer masks
        foreach (var layer in _doc.Layers)
        {
            // Mask pixels are saved only when the layer has a mask and a non-empty mask id; they
            // go into the separate Masks map keyed by that id.
            if (layer.HasMask && !string.IsNullOrEmpty(layer.MaskImageId))
            {
                var maskB64 = await js.InvokeAsync<string?>("getImageAsBase64", layer.MaskImageId);
                if (maskB64 != null) bpti.Masks[layer.MaskImageId!] = maskB64;
            }
        }

        // layers
        foreach (var layer in _doc.Layers)
        {
            // The raw adjustment fields are copied here, and the code below also adds the same
            // values as named effect entries, so the file carries both forms. GroupId uses the "N"
            // format, 32 hex digits with no hyphens, the same format the group records use, so
            // references match.
            var bptiLayer = new BptiLayer
            {
                Name = layer.Name,
                Opacity = layer.Opacity,
                IsVisible = layer.IsVisible,
                IsLocked = layer.IsLocked,
                BlendMode = layer.BlendMode.ToString(),
                PresetType = layer.PresetType.ToString(),
                IsAnimating = layer.IsAnimating,
                PresetTime = layer.PresetTime,
                PresetOptions = layer.PresetOptions,
                GroupId = layer.GroupId?.ToString("N"),
                HasMask = layer.HasMask,
                MaskImageId = layer.MaskImageId,
                IsMaskLinked = layer.IsMaskLinked,
                MaskOffsetX = layer.MaskOffsetX,
                MaskOffsetY = layer.MaskOffsetY,
                AdjBrightness = layer.AdjBrightness,
                AdjContrast = layer.AdjContrast,
                AdjCyanRed = layer.AdjCyanRed,
                AdjMagentaGreen = layer.AdjMagentaGreen,
                AdjYellowBlue = layer.AdjYellowBlue,
                AdjHue = layer.AdjHue,
                AdjSaturation = layer.AdjSaturation,
                AdjLightness = layer.AdjLightness,
                AdjInvert = layer.AdjInvert,
                AdjGrayscale = layer.AdjGrayscale,
                AdjGrayscaleMethod = layer.AdjGrayscaleMethod,
                AdjCurvesRgb = layer.AdjCurvesRgb,
                AdjCurvesR = layer.AdjCurvesR,
                AdjCurvesG = layer.AdjCurvesG,
                AdjCurvesB = layer.AdjCurvesB,
                AdjLevelsInputBlack = layer.AdjLevelsInputBlack,
                AdjLevelsInputWhite = layer.AdjLevelsInputWhite,
                AdjLevelsGamma = layer.AdjLevelsGamma,
                AdjLevelsOutputBlack = layer.AdjLevelsOutputBlack,
                AdjLevelsOutputWhite = layer.AdjLevelsOutputWhite,
                AdjGaussianBlur = layer.AdjGaussianBlur,
                AdjMotionBlurAngle = layer.AdjMotionBlurAngle,
                AdjMotionBlurDistance = layer.AdjMotionBlurDistance,
                LayerEffects = layer.Effects,
                SmartFilters = layer.SmartFilters
            };

            // ── build effects list from filled fields ─────────────────────────

            // Brightness/Contrast — only emit if non-default
            if (layer.AdjBrightness != 0 || layer.AdjContrast != 0)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "BrightnessContrast",
                    MinVersion = "1.0",
                    Parameters = new Dictionary<string, object?>
                    {
                        ["brightness"] = layer.AdjBrightness,
                        ["contrast"] = layer.AdjContrast
                    }
                });

            // Emitted when any one channel is nonzero, and then all three are written; for example
            // cyanRed 0, magentaGreen 5, yellowBlue 0 still produces the entry.
            if (layer.AdjCyanRed != 0 || layer.AdjMagentaGreen != 0 || layer.AdjYellowBlue != 0)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "ColorBalance",
                    MinVersion = "1.0",
                    Parameters = new Dictionary<string, object?>
                    {
                        ["cyanRed"] = layer.AdjCyanRed,
                        ["magentaGreen"] = layer.AdjMagentaGreen,
                        ["yellowBlue"] = layer.AdjYellowBlue
                    }
                });

            // Same rule as color balance: any nonzero hue, saturation or lightness writes all
            // three values.
            if (layer.AdjHue != 0 || layer.AdjSaturation != 0 || layer.AdjLightness != 0)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "HueSaturation",
                    MinVersion = "1.0",
                    Parameters = new Dictionary<string, object?>
                    {
                        ["hue"] = layer.AdjHue,
                        ["saturation"] = layer.AdjSaturation,
                        ["lightness"] = layer.AdjLightness
                    }
                });

            // Invert is a plain flag, so its entry has no parameters.
            if (layer.AdjInvert)
                bptiLayer.Effects.Add(new BptiEffect { Name = "Invert", MinVersion = "1.0" });

            // The chosen grayscale method travels with the entry; it is not emitted when grayscale
            // is off.
            if (layer.AdjGrayscale)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "Grayscale",
                    MinVersion = "1.0",
                    Parameters = new Dictionary<string, object?>
                    {
                        ["method"] = layer.AdjGrayscaleMethod
                    }
                });

            // Emitted if any channel has a curve, and null channels are written as empty lists so
            // the entry always holds all four keys. Newer effects carry BptiFormatVersion as
            // MinVersion instead of "1.0".
            if (layer.AdjCurvesRgb != null || layer.AdjCurvesR != null ||
                layer.AdjCurvesG != null || layer.AdjCurvesB != null)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "Curves",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?>
                    {
                        ["rgb"] = layer.AdjCurvesRgb ?? new List<CurvePoint>(),
                        ["r"] = layer.AdjCurvesR ?? new List<CurvePoint>(),
                        ["g"] = layer.AdjCurvesG ?? new List<CurvePoint>(),
                        ["b"] = layer.AdjCurvesB ?? new List<CurvePoint>()
                    }
                });

            // The defaults are input 0–255, gamma 1 and output 0–255. Gamma is compared with a
            // 0.001 tolerance so that rounding noise counts as the default: 1.0004 is skipped and
            // 1.002 is written.
            if (layer.AdjLevelsInputBlack != 0 || layer.AdjLevelsInputWhite != 255 ||
                Math.Abs(layer.AdjLevelsGamma - 1.0) > 0.001 ||
                layer.AdjLevelsOutputBlack != 0 || layer.AdjLevelsOutputWhite != 255)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "Levels",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?>
                    {
                        ["inputBlack"] = layer.AdjLevelsInputBlack,
                        ["inputWhite"] = layer.AdjLevelsInputWhite,
                        ["gamma"] = layer.AdjLevelsGamma,
                        ["outputBlack"] = layer.AdjLevelsOutputBlack,
                        ["outputWhite"] = layer.AdjLevelsOutputWhite
                    }
                });

            // Only a positive radius is written; zero or negative means no blur entry.
            if (layer.AdjGaussianBlur > 0)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "GaussianBlur",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?>
                    {
                        ["radius"] = layer.AdjGaussianBlur
                    }
                });

            // Only distance decides: an angle with zero distance is not written.
            if (layer.AdjMotionBlurDistance > 0)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "MotionBlur",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?>
                    {
                        ["angle"] = layer.AdjMotionBlurAngle,
                        ["distance"] = layer.AdjMotionBlurDistance
                    }
                });

            // The comparison to true also covers a null Effects, which skips the entry the same
            // way as "none enabled".
            if (layer.Effects?.HasAnyEnabled == true)
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "LayerEffects",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?> { ["effects"] = layer.Effects }
                });

            // The property pattern matches only a non-null collection with at least one filter.
            if (layer.SmartFilters is { Count: > 0 })
                bptiLayer.Effects.Add(new BptiEffect
                {
                    Name = "SmartFilters",
                    MinVersion = BptiFormatVersion,
                    Parameters = new Dictionary<string, object?>
                    {
                        ["filters"] = layer.SmartFilters
                    }
                });

            // Forward-compatibility: pass through unknown effects verbatim
            if (layer.UnknownEffects != null)
                bptiLayer.Effects.AddRange(layer.UnknownEffects);

            // objects
            foreach (var obj in layer.Objects)
            {
                // Fields every object type has; the id uses the same hyphen-free "N" format as
                // groups.
                var bptiObj = new BptiObject
                {
                    Type = obj.ObjectType,
                    Id = obj.Id.ToString("N"),
                    X = obj.X,
                    Y = obj.Y,
                    Width = obj.Width,
                    Height = obj.Height,
                    Rotation = obj.Rotation,
                    Opacity = obj.Opacity,
                    SkewX = obj.SkewX,
                    SkewY = obj.SkewY,
                    IsLocked = obj.IsLocked,
                    ZOrder = obj.ZOrder
                };

                // The first case matching the runtime type fills the type-specific fields; an
                // object of any other type keeps only the common fields above.
                switch (obj)
                {
                    // FillImageId here matches an id collected into Images above, whose pixels
                    // were saved under that key.
                    case ShapeObject s:
                        bptiObj.ShapeType = s.ShapeType.ToString();
                        bptiObj.FillColor = s.FillColor;
                        bptiObj.StrokeColor = s.StrokeColor;
                        bptiObj.StrokeWidth = s.StrokeWidth;
                        bptiObj.StrokeAlignment = s.StrokeAlignment;
                        bptiObj.CornerRadius = s.CornerRadius;
                        bptiObj.LineDash = s.LineDash;
                        bptiObj.ArrowStart = s.ArrowStart;
                        bptiObj.ArrowEnd = s.ArrowEnd;
                        bptiObj.FillImageId = s.FillImageId;
                        bptiObj.FillImageOffsetX = s.FillImageOffsetX;
                        bptiObj.FillImageOffsetY = s.FillImageOffsetY;
                        bptiObj.FillImageScale = s.FillImageScale;
                        bptiObj.FillImageSourceWidth = s.FillImageSourceWidth;
                        bptiObj.FillImageSourceHeight = s.FillImageSourceHeight;
                        break;
                    // FontUrl and the path attachment fields are saved as plain values;
                    // AttachedPathId refers to another object by id.
                    case TextObject t:
                        bptiObj.Text = t.Text;
                        bptiObj.FontFamily = t.FontFamily;
                        bptiObj.FontSize = t.FontSize;
                        bptiObj.FontWeight = t.FontWeight;
                        bptiObj.FontStyle = t.FontStyle;
                        bptiObj.Color = t.Color;
                        bptiObj.TextAlign = t.TextAlign;
                        bptiObj.FontUrl = t.FontUrl;
                        bptiObj.AttachedPathId = t.AttachedPathId;
                        bptiObj.PathTextOffset = t.PathTextOffset;
                        bptiObj.PathTextReverse = t.PathTextReverse;
                        bptiObj.AutoFitText = t.AutoFitText;
                        break;
                    // Path geometry is stored both as points and as bezier nodes, plus the stroke
                    // and brush shape fields.
                    case PathObject p:
                        bptiObj.StrokeColor = p.StrokeColor;
                        bptiObj.StrokeWidth = p.StrokeWidth;
                        bptiObj.Points = p.Points;
                        bptiObj.BezierNodes = p.BezierNodes;
                        bptiObj.IsClosed = p.IsClosed;
                        bptiObj.LineCap = p.LineCap;
                        bptiObj.LineJoin = p.LineJoin;
                        bptiObj.Hardness = p.Hardness;
                        bptiObj.FalloffCurve = p.FalloffCurve;
                        break;
                    // ImageId refers to the Images map entry fetched earlier; the crop, color and
                    // flip settings are stored per object.
                    case ImageObject img:
                        bptiObj.ImageId = img.ImageId;
                        bptiObj.SourceWidth = img.SourceWidth;
                        bptiObj.SourceHeight = img.SourceHeight;
                        bptiObj.Crop = img.Crop;
                        bptiObj.Brightness = img.Brightness;
                        bptiObj.Contrast = img.Contrast;
                        bptiObj.Saturation = img.Saturation;
                        bptiObj.FlipH = img.FlipH;
                        bptiObj.FlipV = img.FlipV;
                        break;
                    // ComponentType is written as its enum name, like ShapeType above.
                    case WebComponentObject wc:
                        bptiObj.ComponentType = wc.ComponentType.ToString();
                        bptiObj.Label = wc.Label;
                        bptiObj.Placeholder = wc.Placeholder;
                        bptiObj.Value = wc.Value;
                        bptiObj.BackgroundColor = wc.BackgroundColor;
                        bptiObj.BorderColor = wc.BorderColor;
                        bptiObj.TextColor = wc.TextColor;
                        bptiObj.AccentColor = wc.AccentColor;
                        bptiObj.BorderWidth = wc.BorderWidth;
                        bptiObj.BorderRadius = wc.BorderRadius;
                        bptiObj.BorderStyle = wc.BorderStyle;
                        bptiObj.FontSize = wc.FontSize;
                        bptiObj.Progress = wc.Progress;
                        bptiObj.IsChecked = wc.IsChecked;
                        bptiObj.Options = wc.Options;
                        bptiObj.SelectedIndex = wc.SelectedIndex;
                        break;
                }

                // Objects are added in the layer's list order; ZOrder is saved as a separate
                // field.
                bptiLayer.Objects.Add(bptiObj);
            }

            bpti.Layers.Add(bptiLayer);
        }

        // Compact camelCase output; the load paths deserialize with the same naming policy so
        // property names round-trip.
        var opts = new JsonSerializerOptions { WriteIndented = false, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        var json = System.Text.Json.JsonSerializer.Serialize(bpti, opts);
        // UTF-8 encoding matches the UTF-8 decoding used by both load paths.
        return System.Text.Encoding.UTF8.GetBytes(json);
    }

    /// <summary>
    /// Does nothing unless the file input is rendered; the load itself happens in OnLoadBpti when
    /// the input's change event fires.
    /// </summary>
    private async Task TriggerLoadBpti()
    {
        if (_bptiFileInput?.Element != null)
            await (await GetJsModule()).InvokeVoidAsync("clickElement", _bptiFileInput.Element);
    }

    /// <summary>
    /// Same as TriggerLoadBpti, but for the input handled by OnLoadBptt.
    /// </summary>
    private async Task TriggerLoadBptt()
    {
        if (_bpttFileInput?.Element != null)
            await (await GetJsModule()).InvokeVoidAsync("clickElement", _bpttFileInput.Element);
    }

    /// <summary>
    /// Unlike OnLoadBpti, this keeps the file as raw bytes and gives the whole array to
    /// LoadBpttFromBytes without decoding text.
    /// </summary>
    private async Task OnLoadBptt(InputFileChangeEventArgs e)
    {
        // These fields are set before the file is read, and each load gets a fresh random id, so
        // picking the same file twice yields two ids; _hasFileHandle is false because the file
        // came through an input element.
        _loadedFileName = e.File.Name;
        _loadedFileId = Guid.NewGuid().ToString("N");
        _hasFileHandle = false;
        _documentReady = true;

        var file = e.File;
        if (file == null) return;

        byte[] bytes;
        try
        {
            // The stream enforces MaxProjectFileSize; a larger file makes the read fail with an
            // IOException, caught below, which ends the load.
            await using var stream = file.OpenReadStream(MaxProjectFileSize);
            // Copying into memory gives the whole file as one array for the loader.
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            bytes = ms.ToArray();
        }
        catch (IOException) { return; }
        await LoadBpttFromBytes(bytes);
    }

    private async Task OnLoadBpti(InputFileChangeEventArgs e)
    {
        _loadedFileName = e.File.Name;
        _loadedFileId = Guid.NewGuid().ToString("N");
        _hasFileHandle = false;
        _documentReady = true;

        var file = e.File;
        if (file == null) return;

        string data;
        try
        {
            // Same size limit and IOException handling as OnLoadBptt.
            await using var stream = file.OpenReadStream(MaxProjectFileSize);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            // The payload is decoded as UTF-8 text, matching the encoding BuildBptiBytes writes.
            data = System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
        catch (IOException) { return; }

        BptiDocument? bpti;
        try
        {
            // Any parse exception ends the load silently; a JSON literal null parses without error
            // but yields null, which the next check stops.
            bpti = System.Text.Json.JsonSerializer.Deserialize<BptiDocument>(data,
                new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
        }
        catch { return; }

        if (bpti == null) return;
        await LoadBptiDocument(bpti);
    }

    /// <summary>
    /// Parses an in-memory payload the same way as OnLoadBpti. Here the catch also covers
    /// LoadBptiDocument, so exceptions raised while applying the document are swallowed too; in
    /// OnLoadBpti they propagate to the caller.
    /// </summary>
    private async Task LoadBptiFromBytes(byte[] data)
    {
        try
        {
            var bpti = System.Text.Json.JsonSerializer.Deserialize<BptiDocument>(
                System.Text.Encoding.UTF8.GetString(data),
                new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            if (bpti != null)
                await LoadBptiDocument(bpti);
        }
        catch { /* invalid file */ }
    }
}
