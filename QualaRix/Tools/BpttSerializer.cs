/*
 * Converts banner templates and single-image documents between the editor's in-memory models and
 * the JSON manifest models stored in .bptt and .bpti archives, and also builds the anonymous
 * objects sent to JavaScript for canvas rendering. Loading goes from manifest bytes through
 * DeserializeBptt or DeserializeBpti, then BuildBannerTemplate or BuildEditorDocument, which hand
 * each layer to DeserializeBptiLayer and each object to DeserializeBptiObject. Saving runs the
 * reverse path: BuildBpttDocument or BuildBptiDocument calls SerializeLayerToBpti and
 * SerializeObjectToBpti, then the matching ToBytes method produces UTF-8 JSON. The class holds no
 * mutable state; the only shared values are the format version string and two reusable serializer
 * option sets, one for writing and one for reading. The JavaScript path (SerializeLayersForJs,
 * SerializeObjectForJs, SerializeAdjustments, SerializeLayerEffects, BlendModeToComposite) reads
 * the editor models directly and does not go through the manifest types.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Tools;

/// <summary>
/// Serializes and deserializes .bptt (QualaRix Template) and .bpti (QualaRix Image) ZIP files.
///
/// .bptt structure (ZIP):
///   manifest.json             - BpttDocument metadata (version, shared asset refs, banner list)
///   layers/{uuid}.json        - Individual shared asset layer data (BptiLayer format)
///   assets/{uuid}.{ext}       - Image asset blobs
///   fonts/{filename}           - Font files
///
/// .bpti structure (ZIP):
///   manifest.json             - BptiDocument metadata
///   assets/{uuid}.{ext}       - Raster image blobs
///   fonts/{filename}           - Font files
/// </summary>
public static class BpttSerializer
{
    /// <summary>
    /// Stamped into every BpttDocument and BptiDocument built for saving; none of the load methods
    /// here compare it against the version found in a file.
    /// </summary>
    private const string FormatVersion = "2.0";
    /// <summary>
    /// Write options: camelCase turns CanvasWidth into "canvasWidth", and WhenWritingNull leaves
    /// out null properties, so optional fields are simply absent in the file and come back as null
    /// or their defaults when read. Output is compact because it is stored inside an archive rather
    /// than read by people.
    /// </summary>
    private static readonly JsonSerializerOptions CamelCaseOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false
    };

    /// <summary>
    /// Read options match property names through the same camelCase policy; System.Text.Json
    /// matching is case-sensitive by default, so a manifest with PascalCase keys would leave those
    /// properties at their defaults instead of failing.
    /// </summary>
    private static readonly JsonSerializerOptions CamelCaseReadOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    // ==========================================
    // DESERIALIZATION: .bptt → BannerTemplate
    // ==========================================

    /// <summary>
    /// Deserializes a .bptt manifest.json into a BpttDocument.
    /// </summary>
    public static BpttDocument DeserializeBptt(byte[] data)
    {
        // The whole manifest entry is decoded as UTF-8 text before parsing; malformed JSON makes
        // Deserialize throw a JsonException that reaches the caller.
        var json = System.Text.Encoding.UTF8.GetString(data);
        // The null-forgiving operator only hides the nullable warning: a manifest whose content is
        // the literal null returns null despite the non-nullable return type.
        return JsonSerializer.Deserialize<BpttDocument>(json, CamelCaseReadOptions)!;
    }

    /// <summary>
    /// Builds a complete BannerTemplate from a BpttDocument and its associated layer/asset data.
    /// </summary>
    public static BannerTemplate BuildBannerTemplate(BpttDocument bptt)
    {
        // Shared assets are built before banners because banner layer refs point at shared assets
        // by GUID; the two lists are only linked through those matching ids.
        var template = new BannerTemplate
        {
            SyncEditing = bptt.SyncEditing
        };

        // Load shared assets
        foreach (var assetRef in bptt.SharedAssets)
        {
            // Each shared asset layer goes through the same DeserializeBptiLayer used for .bpti
            // layers, so unknown effects and groups are handled identically in both formats.
            var layer = DeserializeBptiLayer(assetRef.Layer);
            // An id that does not parse gets a fresh random GUID, so it can no longer match any
            // banner ref that named the old string.
            template.SharedAssets.Add(new SharedAsset
            {
                Id = Guid.TryParse(assetRef.Id, out var assetId) ? assetId : Guid.NewGuid(),
                Name = assetRef.Name,
                Layer = layer
            });
        }

        // Load banner formats with layer refs
        foreach (var bannerRef in bptt.Banners)
        {
            // Category is stored as the enum name written by BuildBpttDocument; Enum.TryParse is
            // case-sensitive here, so "Custom" parses while "custom", null or an unrecognized name
            // all fall back to BannerCategory.Custom.
            var banner = new BannerFormat
            {
                Id = Guid.TryParse(bannerRef.Id, out var bannerId) ? bannerId : Guid.NewGuid(),
                Name = bannerRef.Name,
                Width = bannerRef.Width,
                Height = bannerRef.Height,
                Category = Enum.TryParse<BannerCategory>(bannerRef.Category, out var bannerCategory) ? bannerCategory : BannerCategory.Custom,
                BackgroundColor = bannerRef.BackgroundColor,
                IsLocked = bannerRef.IsLocked
            };

            // Refs are added in file order; ZOrder is copied as stored and nothing here re-sorts
            // the list.
            foreach (var layerRef in bannerRef.LayerRefs)
            {
                // The return value is ignored on purpose of the flow: when parsing fails,
                // sharedAssetId is left as Guid.Empty and the ref is still added. The writer emits
                // "N" format (32 hex digits, no hyphens), which Guid.TryParse accepts.
                Guid.TryParse(layerRef.SharedAssetId, out var sharedAssetId);
                var bannerLayerRef = new BannerLayerRef
                {
                    SharedAssetId = sharedAssetId,
                    ZOrder = layerRef.ZOrder,
                    IsDetached = layerRef.IsDetached,
                    OverrideX = layerRef.OverrideX,
                    OverrideY = layerRef.OverrideY,
                    OverrideWidth = layerRef.OverrideWidth,
                    OverrideHeight = layerRef.OverrideHeight,
                    OverrideOpacity = layerRef.OverrideOpacity,
                    OverrideVisible = layerRef.OverrideVisible
                };

                // The detached copy is restored whenever the file has one, without checking
                // IsDetached; the writer only emits it when IsDetached is true.
                if (layerRef.DetachedLayer != null)
                {
                    bannerLayerRef.DetachedLayer = DeserializeBptiLayer(layerRef.DetachedLayer);
                }

                banner.LayerRefs.Add(bannerLayerRef);
            }

            template.Banners.Add(banner);
        }

        return template;
    }

    /// <summary>
    /// Deserializes a .bpti manifest.json into a BptiDocument.
    /// </summary>
    public static BptiDocument DeserializeBpti(byte[] data)
    {
        // Same decoding and null behaviour as DeserializeBptt, targeting the single-document .bpti
        // manifest.
        var json = System.Text.Encoding.UTF8.GetString(data);
        return JsonSerializer.Deserialize<BptiDocument>(json, CamelCaseReadOptions)!;
    }

    /// <summary>
    /// Builds an EditorDocument from a BptiDocument.
    /// </summary>
    public static EditorDocument BuildEditorDocument(BptiDocument bpti)
    {
        // Groups are restored before layers, and layers reference a group only through the GroupId
        // that DeserializeBptiLayer parses from the same string form.
        var doc = new EditorDocument
        {
            CanvasWidth = bpti.CanvasWidth,
            CanvasHeight = bpti.CanvasHeight,
            BackgroundColor = bpti.BackgroundColor
        };

        // Restore groups
        foreach (var g in bpti.Groups)
        {
            // A group id that fails to parse gets a new GUID, while a layer naming that same
            // string gets a null GroupId in DeserializeBptiLayer, so such layers end up outside
            // any group.
            doc.Groups.Add(new EditorLayerGroup
            {
                Id = Guid.TryParse(g.Id, out var gId) ? gId : Guid.NewGuid(),
                Name = g.Name,
                IsVisible = g.IsVisible,
                IsExpanded = g.IsExpanded
            });
        }

        // Layers keep their file order, which is the stacking order the rest of the editor uses.
        foreach (var bptiLayer in bpti.Layers)
        {
            doc.Layers.Add(DeserializeBptiLayer(bptiLayer));
        }

        // Ensure at least one layer exists
        if (doc.Layers.Count == 0)
        {
            // A file with an empty layer list still loads as a document with one default layer, so
            // code downstream never has to handle a layerless document.
            doc.Layers.Add(new EditorLayer { Name = "Layer 1" });
        }

        return doc;
    }

    // ==========================================
    // SERIALIZATION: EditorDocument → .bpti
    // ==========================================

    /// <summary>
    /// Builds a BptiDocument from an EditorDocument for serialization.
    /// </summary>
    public static BptiDocument BuildBptiDocument(EditorDocument doc, string? appVersion = null,
        Dictionary<string, string>? webFonts = null)
    {
        // The web font dictionary is copied into a new instance, so later changes to the caller's
        // dictionary do not alter the document being saved; a null argument becomes an empty
        // dictionary rather than being omitted.
        var bpti = new BptiDocument
        {
            Version = FormatVersion,
            CreatedWithVersion = appVersion,
            CanvasWidth = doc.CanvasWidth,
            CanvasHeight = doc.CanvasHeight,
            BackgroundColor = doc.BackgroundColor,
            WebFonts = webFonts != null ? new Dictionary<string, string>(webFonts) : new(),
        };

        foreach (var g in doc.Groups)
        {
            // Group ids are written in "N" format, 32 hex digits with no hyphens, matching every
            // other id in the file and parsed back by Guid.TryParse on load.
            bpti.Groups.Add(new BptiGroup
            {
                Id = g.Id.ToString("N"),
                Name = g.Name,
                IsVisible = g.IsVisible,
                IsExpanded = g.IsExpanded,
            });
        }

        foreach (var layer in doc.Layers)
        {
            // Every layer, including empty ones, is serialized in document order through the
            // shared layer routine.
            bpti.Layers.Add(SerializeLayerToBpti(layer));
        }

        return bpti;
    }

    /// <summary>
    /// Serializes a BptiDocument to UTF-8 JSON bytes for embedding in ZIP.
    /// </summary>
    public static byte[] SerializeBptiToBytes(BptiDocument bpti)
    {
        // Uses the write options, so null properties are dropped from the output and the JSON is
        // not indented.
        var json = JsonSerializer.Serialize(bpti, CamelCaseOptions);
        return System.Text.Encoding.UTF8.GetBytes(json);
    }

    // ==========================================
    // SERIALIZATION: BannerTemplate → .bptt
    // ==========================================

    /// <summary>
    /// Builds a BpttDocument from a BannerTemplate for serialization.
    /// </summary>
    public static BpttDocument BuildBpttDocument(BannerTemplate template, string? appVersion = null,
        Dictionary<string, string>? webFonts = null)
    {
        // Same version stamp and defensive web font copy as BuildBptiDocument, so both formats
        // carry identical header fields.
        var bptt = new BpttDocument
        {
            Version = FormatVersion,
            CreatedWithVersion = appVersion,
            SyncEditing = template.SyncEditing,
            WebFonts = webFonts != null ? new Dictionary<string, string>(webFonts) : new(),
        };

        foreach (var asset in template.SharedAssets)
        {
            // Shared asset layers use exactly the same layer encoding as a .bpti file, so one
            // layer reader serves both formats.
            bptt.SharedAssets.Add(new BpttSharedAsset
            {
                Id = asset.Id.ToString("N"),
                Name = asset.Name,
                Layer = SerializeLayerToBpti(asset.Layer)
            });
        }

        foreach (var banner in template.Banners)
        {
            // Category is written as its enum name via ToString, which is the form
            // BuildBannerTemplate parses back with Enum.TryParse.
            var bannerRef = new BpttBanner
            {
                Id = banner.Id.ToString("N"),
                Name = banner.Name,
                Width = banner.Width,
                Height = banner.Height,
                Category = banner.Category.ToString(),
                BackgroundColor = banner.BackgroundColor,
                IsLocked = banner.IsLocked
            };

            foreach (var layerRef in banner.LayerRefs)
            {
                // SharedAssetId is always written, even for a detached ref, so the link to its
                // shared asset is kept alongside any detached copy.
                var evnobexLayerRef = new BpttLayerRef
                {
                    SharedAssetId = layerRef.SharedAssetId.ToString("N"),
                    ZOrder = layerRef.ZOrder,
                    IsDetached = layerRef.IsDetached,
                    OverrideX = layerRef.OverrideX,
                    OverrideY = layerRef.OverrideY,
                    OverrideWidth = layerRef.OverrideWidth,
                    OverrideHeight = layerRef.OverrideHeight,
                    OverrideOpacity = layerRef.OverrideOpacity,
                    OverrideVisible = layerRef.OverrideVisible,
                };

                // A DetachedLayer left on a ref that is no longer detached is not written, so
                // after a save and reload that ref has no detached layer at all.
                if (layerRef.IsDetached && layerRef.DetachedLayer != null)
                {
                    evnobexLayerRef.DetachedLayer = SerializeLayerToBpti(layerRef.DetachedLayer);
                }

                bannerRef.LayerRefs.Add(evnobexLayerRef);
            }

            bptt.Banners.Add(bannerRef);
        }

        return bptt;
    }

    /// <summary>
    /// Serializes a BpttDocument to UTF-8 JSON bytes for embedding in ZIP.
    /// </summary>
    public static byte[] SerializeBpttToBytes(BpttDocument bptt)
    {
        var json = JsonSerializer.Serialize(bptt, CamelCaseOptions);
        return System.Text.Encoding.UTF8.GetBytes(json);
    }

    // ==========================================
    // LAYER SERIALIZATION: EditorLayer → BptiLayer
    // ==========================================

    public static BptiLayer SerializeLayerToBpti(EditorLayer layer)
    {
        // Writes the flat Adj* fields as stored and then, below, also derives a Schema 2.0 Effects
        // list from them, so the file carries both forms. PresetOptions is copied into a new
        // dictionary; a null GroupId stays null and is omitted by the write options.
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
            PresetOptions = new Dictionary<string, object>(layer.PresetOptions),
            GroupId = layer.GroupId?.ToString("N"),

            // Mask
            HasMask = layer.HasMask,
            MaskImageId = layer.MaskImageId,
            IsMaskLinked = layer.IsMaskLinked,
            MaskOffsetX = layer.MaskOffsetX,
            MaskOffsetY = layer.MaskOffsetY,

            // Legacy flat adjustment fields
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
            LayerEffects = layer.Effects, // pass through even Enabled == false: the user intent must round-trip identically.
            SmartFilters = layer.SmartFilters
        };

        // Phase 1 Compatibility Layer: "Flatten" legacy properties AND discrete filters back into the new Schema 2.0 Effects list
        if (layer.AdjBrightness != 0 || layer.AdjContrast != 0)
        {
            // Each block below appends an entry only when its flat values differ from neutral:
            // brightness 0 and contrast 0 add nothing, brightness 10 with contrast 0 adds one
            // BrightnessContrast entry holding both values. Entries are always appended in the
            // fixed order of these blocks, followed by any unknown effects.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "BrightnessContrast",
                MinVersion = "1.0",
                Parameters = new Dictionary<string, object>
                {
                    ["brightness"] = layer.AdjBrightness,
                    ["contrast"] = layer.AdjContrast
                }
            });
        }

        if (layer.AdjCyanRed != 0 || layer.AdjMagentaGreen != 0 || layer.AdjYellowBlue != 0)
        {
            // Triggered when any of the three colour balance axes is non-zero; all three values
            // are written so the entry is complete even if only one was changed.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "ColorBalance",
                MinVersion = "1.0",
                Parameters = new Dictionary<string, object>
                {
                    ["cyanRed"] = layer.AdjCyanRed,
                    ["magentaGreen"] = layer.AdjMagentaGreen,
                    ["yellowBlue"] = layer.AdjYellowBlue
                }
            });
        }

        if (layer.AdjHue != 0 || layer.AdjSaturation != 0 || layer.AdjLightness != 0)
        {
            // Same rule for hue, saturation and lightness: one non-zero value writes all three.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "HueSaturation",
                MinVersion = "1.0",
                Parameters = new Dictionary<string, object>
                {
                    ["hue"] = layer.AdjHue,
                    ["saturation"] = layer.AdjSaturation,
                    ["lightness"] = layer.AdjLightness
                }
            });
        }

        if (layer.AdjInvert)
        {
            // Invert has no settings, so the boolean alone decides whether the entry exists and
            // its parameter dictionary stays empty.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "Invert",
                MinVersion = "1.0",
                Parameters = new Dictionary<string, object>()
            });
        }

        if (layer.AdjGrayscale)
        {
            // The grayscale method is only written inside this entry when grayscale is on; with
            // grayscale off the method survives only in the flat field.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "Grayscale",
                MinVersion = "1.0",
                Parameters = new Dictionary<string, object>
                {
                    ["method"] = layer.AdjGrayscaleMethod
                }
            });
        }

        if (layer.AdjCurvesRgb != null || layer.AdjCurvesR != null || layer.AdjCurvesG != null || layer.AdjCurvesB != null)
        {
            // Any non-null channel, even an empty list, triggers the entry; null channels are
            // written as empty lists so all four keys rgb, r, g and b are always present.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "Curves",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["rgb"] = layer.AdjCurvesRgb ?? new List<CurvePoint>(),
                    ["r"] = layer.AdjCurvesR ?? new List<CurvePoint>(),
                    ["g"] = layer.AdjCurvesG ?? new List<CurvePoint>(),
                    ["b"] = layer.AdjCurvesB ?? new List<CurvePoint>()
                }
            });
        }

        if (layer.AdjLevelsInputBlack != 0 || layer.AdjLevelsInputWhite != 255 || Math.Abs(layer.AdjLevelsGamma - 1.0) > 0.001 || layer.AdjLevelsOutputBlack != 0 || layer.AdjLevelsOutputWhite != 255)
        {
            // Neutral levels are input 0 to 255, gamma 1.0, output 0 to 255. Gamma is compared
            // with a 0.001 tolerance, so 1.0004 counts as neutral while 1.002 writes the entry.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "Levels",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["inputBlack"] = layer.AdjLevelsInputBlack,
                    ["inputWhite"] = layer.AdjLevelsInputWhite,
                    ["gamma"] = layer.AdjLevelsGamma,
                    ["outputBlack"] = layer.AdjLevelsOutputBlack,
                    ["outputWhite"] = layer.AdjLevelsOutputWhite
                }
            });
        }

        if (layer.AdjGaussianBlur > 0)
        {
            // Only a positive radius counts; zero or a negative value writes no blur entry.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "GaussianBlur",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["radius"] = layer.AdjGaussianBlur
                }
            });
        }

        if (layer.AdjMotionBlurDistance > 0)
        {
            // The entry depends on distance alone: an angle of 45 with distance 0 adds nothing,
            // and the angle is then kept only in its flat field.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "MotionBlur",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["angle"] = layer.AdjMotionBlurAngle,
                    ["distance"] = layer.AdjMotionBlurDistance
                }
            });
        }

        if (layer.Effects?.HasAnyEnabled == true)
        {
            // Added only when at least one layer effect is enabled; the full object, disabled
            // parts included, is still written through the LayerEffects property above.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "LayerEffects",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["effects"] = layer.Effects
                }
            });
        }

        if (layer.SmartFilters?.Count > 0)
        {
            // With SmartFilters null the comparison null > 0 is false, so a missing list and an
            // empty list both skip this entry.
            bptiLayer.Effects.Add(new BptiEffect
            {
                Name = "SmartFilters",
                MinVersion = "2.0",
                Parameters = new Dictionary<string, object>
                {
                    ["filters"] = layer.SmartFilters
                }
            });
        }

        // Do not silently drop forward-compatible effects an older build opaquely handed back.
        if (layer.UnknownEffects != null)
        {
            // These are the entries DeserializeBptiLayer did not recognize; appending them
            // unchanged keeps them in the file across a load and save by this code.
            bptiLayer.Effects.AddRange(layer.UnknownEffects);
        }

        // Objects are written in ascending ZOrder; OrderBy is stable, so objects sharing a ZOrder
        // keep their list order.
        foreach (var obj in layer.Objects.OrderBy(o => o.ZOrder))
        {
            bptiLayer.Objects.Add(SerializeObjectToBpti(obj));
        }

        return bptiLayer;
    }

    public static EditorLayer DeserializeBptiLayer(BptiLayer bptiLayer)
    {
        // Restores adjustments only from the flat Adj* fields and effects from LayerEffects;
        // entries in the Effects list with known names are ignored on load and rebuilt by
        // SerializeLayerToBpti on the next save. An unrecognized or missing blend mode becomes
        // Normal, preset type None, and an unparsable GroupId null.
        var layer = new EditorLayer
        {
            Name = bptiLayer.Name,
            Opacity = bptiLayer.Opacity,
            IsVisible = bptiLayer.IsVisible,
            IsLocked = bptiLayer.IsLocked,
            BlendMode = Enum.TryParse<BlendMode>(bptiLayer.BlendMode, out var blendMode)
                ? blendMode : BlendMode.Normal,
            PresetType = Enum.TryParse<PresetLayerType>(bptiLayer.PresetType, out var presetType)
                ? presetType : PresetLayerType.None,
            IsAnimating = bptiLayer.IsAnimating,
            PresetTime = bptiLayer.PresetTime,
            PresetOptions = new Dictionary<string, object>(bptiLayer.PresetOptions),
            GroupId = bptiLayer.GroupId != null && Guid.TryParse(bptiLayer.GroupId, out var gid) ? gid : null,

            // Mask
            HasMask = bptiLayer.HasMask,
            MaskImageId = bptiLayer.MaskImageId,
            IsMaskLinked = bptiLayer.IsMaskLinked,
            MaskOffsetX = bptiLayer.MaskOffsetX,
            MaskOffsetY = bptiLayer.MaskOffsetY,

            AdjBrightness = bptiLayer.AdjBrightness,
            AdjContrast = bptiLayer.AdjContrast,
            AdjCyanRed = bptiLayer.AdjCyanRed,
            AdjMagentaGreen = bptiLayer.AdjMagentaGreen,
            AdjYellowBlue = bptiLayer.AdjYellowBlue,
            AdjHue = bptiLayer.AdjHue,
            AdjSaturation = bptiLayer.AdjSaturation,
            AdjLightness = bptiLayer.AdjLightness,
            AdjInvert = bptiLayer.AdjInvert,
            AdjGrayscale = bptiLayer.AdjGrayscale,
            AdjGrayscaleMethod = bptiLayer.AdjGrayscaleMethod,
            AdjCurvesRgb = bptiLayer.AdjCurvesRgb,
            AdjCurvesR = bptiLayer.AdjCurvesR,
            AdjCurvesG = bptiLayer.AdjCurvesG,
            AdjCurvesB = bptiLayer.AdjCurvesB,
            AdjLevelsInputBlack = bptiLayer.AdjLevelsInputBlack,
            AdjLevelsInputWhite = bptiLayer.AdjLevelsInputWhite,
            AdjLevelsGamma = bptiLayer.AdjLevelsGamma,
            AdjLevelsOutputBlack = bptiLayer.AdjLevelsOutputBlack,
            AdjLevelsOutputWhite = bptiLayer.AdjLevelsOutputWhite,
            AdjGaussianBlur = bptiLayer.AdjGaussianBlur,
            AdjMotionBlurAngle = bptiLayer.AdjMotionBlurAngle,
            AdjMotionBlurDistance = bptiLayer.AdjMotionBlurDistance,
            Effects = bptiLayer.LayerEffects,
            SmartFilters = bptiLayer.SmartFilters
        };

        // Preserve any forward-compatibility effects (e.g. "Blur" from a newer build).
        var knownEffects = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BrightnessContrast", "ColorBalance", "HueSaturation", "Invert", "Grayscale",
            "Curves", "Levels", "GaussianBlur", "MotionBlur", "LayerEffects", "SmartFilters"
        };
        // Names are compared case-insensitively, so "levels" is treated as known and not kept,
        // while a name outside the set such as "Blur" is kept with its parameters intact.
        var unknownEffects = bptiLayer.Effects.Where(e => !knownEffects.Contains(e.Name)).ToList();
        if (unknownEffects.Count > 0)
        {
            // Assigned only when something was found, so a layer with no unknown entries keeps
            // whatever UnknownEffects value it was created with.
            layer.UnknownEffects = unknownEffects;
        }

        foreach (var bptiObj in bptiLayer.Objects)
        {
            // DeserializeBptiObject returns null for an unrecognized type string; such objects are
            // left out of the loaded layer and therefore are not written back on the next save.
            var obj = DeserializeBptiObject(bptiObj);
            if (obj != null)
            {
                layer.Objects.Add(obj);
            }
        }

        return layer;
    }

    // ==========================================
    // OBJECT SERIALIZATION: EditorObject → BptiObject
    // ==========================================

    public static BptiObject SerializeObjectToBpti(EditorObject obj)
    {
        // Common geometry and state are copied for every object; the switch below then adds only
        // the fields of the concrete type. Type comes from ObjectType, and DeserializeBptiObject
        // recognizes only "shape", "text", "path", "image" and "webcomponent", so any other value
        // will not reload.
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
            ZOrder = obj.ZOrder,
        };

        // Matching is on the runtime type and the first matching case wins; an object of a type
        // not listed here is written with the common fields only.
        switch (obj)
        {
            case ImageObject img:
                // Crop is assigned directly; when null it is omitted from the file and restored as
                // null.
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

            case ShapeObject shape:
                // ShapeType is stored as the enum name, which DeserializeBptiObject parses back
                // with a Rectangle fallback.
                bptiObj.ShapeType = shape.ShapeType.ToString();
                bptiObj.FillColor = shape.FillColor;
                bptiObj.StrokeColor = shape.StrokeColor;
                bptiObj.StrokeWidth = shape.StrokeWidth;
                bptiObj.StrokeAlignment = shape.StrokeAlignment;
                bptiObj.CornerRadius = shape.CornerRadius;
                bptiObj.LineDash = shape.LineDash;
                bptiObj.ArrowStart = shape.ArrowStart;
                bptiObj.ArrowEnd = shape.ArrowEnd;
                bptiObj.FillImageId = shape.FillImageId;
                bptiObj.FillImageOffsetX = shape.FillImageOffsetX;
                bptiObj.FillImageOffsetY = shape.FillImageOffsetY;
                bptiObj.FillImageScale = shape.FillImageScale;
                bptiObj.FillImageSourceWidth = shape.FillImageSourceWidth;
                bptiObj.FillImageSourceHeight = shape.FillImageSourceHeight;
                break;

            case TextObject text:
                // Text fields are copied as they are; missing ones are filled with defaults on
                // load, not here.
                bptiObj.Text = text.Text;
                bptiObj.FontFamily = text.FontFamily;
                bptiObj.FontSize = text.FontSize;
                bptiObj.FontWeight = text.FontWeight;
                bptiObj.FontStyle = text.FontStyle;
                bptiObj.Color = text.Color;
                bptiObj.TextAlign = text.TextAlign;
                bptiObj.FontUrl = text.FontUrl;
                bptiObj.AttachedPathId = text.AttachedPathId;
                bptiObj.PathTextOffset = text.PathTextOffset;
                bptiObj.PathTextReverse = text.PathTextReverse;
                bptiObj.AutoFitText = text.AutoFitText;
                break;

            case PathObject path:
                // Both the plain point list and the optional bezier nodes are written, so either
                // representation survives a round trip.
                bptiObj.StrokeColor = path.StrokeColor;
                bptiObj.StrokeWidth = path.StrokeWidth;
                bptiObj.Points = path.Points;
                bptiObj.BezierNodes = path.BezierNodes;
                bptiObj.IsClosed = path.IsClosed;
                bptiObj.LineCap = path.LineCap;
                bptiObj.LineJoin = path.LineJoin;
                bptiObj.Hardness = path.Hardness;
                bptiObj.FalloffCurve = path.FalloffCurve;
                break;

            case WebComponentObject component:
                // ComponentType is written as its enum name, parsed back with Label as the
                // fallback.
                bptiObj.ComponentType = component.ComponentType.ToString();
                bptiObj.Label = component.Label;
                bptiObj.Placeholder = component.Placeholder;
                bptiObj.Value = component.Value;
                bptiObj.BackgroundColor = component.BackgroundColor;
                bptiObj.BorderColor = component.BorderColor;
                bptiObj.TextColor = component.TextColor;
                bptiObj.AccentColor = component.AccentColor;
                bptiObj.BorderWidth = component.BorderWidth;
                bptiObj.BorderRadius = component.BorderRadius;
                bptiObj.BorderStyle = component.BorderStyle;
                bptiObj.FontSize = component.FontSize;
                bptiObj.Progress = component.Progress;
                bptiObj.IsChecked = component.IsChecked;
                bptiObj.Options = component.Options;
                bptiObj.SelectedIndex = component.SelectedIndex;
                break;
        }

        return bptiObj;
    }

    public static EditorObject? DeserializeBptiObject(BptiObject bptiObj)
    {
        // The type string must match exactly; the switch is case-sensitive, and a null or unknown
        // type yields null. Fields missing from the file get per-type defaults, for example a text
        // object without fontSize loads at 24 and a shape without arrowEnd loads with "arrow".
        EditorObject? obj = bptiObj.Type switch
        {
            "shape" => new ShapeObject
            {
                ShapeType = Enum.TryParse<ShapeType>(bptiObj.ShapeType, out var st) ? st : ShapeType.Rectangle,
                FillColor = bptiObj.FillColor,
                StrokeColor = bptiObj.StrokeColor ?? "#000",
                StrokeWidth = bptiObj.StrokeWidth ?? 2,
                StrokeAlignment = bptiObj.StrokeAlignment ?? "center",
                CornerRadius = bptiObj.CornerRadius ?? 0,
                LineDash = bptiObj.LineDash ?? "solid",
                ArrowStart = bptiObj.ArrowStart ?? "none",
                ArrowEnd = bptiObj.ArrowEnd ?? "arrow",
                FillImageId = bptiObj.FillImageId,
                FillImageOffsetX = bptiObj.FillImageOffsetX ?? 0,
                FillImageOffsetY = bptiObj.FillImageOffsetY ?? 0,
                FillImageScale = bptiObj.FillImageScale ?? 1.0,
                FillImageSourceWidth = bptiObj.FillImageSourceWidth ?? 0,
                FillImageSourceHeight = bptiObj.FillImageSourceHeight ?? 0,
            },

            "text" => new TextObject
            {
                Text = bptiObj.Text ?? "Text",
                FontFamily = bptiObj.FontFamily ?? "sans-serif",
                FontSize = bptiObj.FontSize ?? 24,
                FontWeight = bptiObj.FontWeight ?? "normal",
                FontStyle = bptiObj.FontStyle ?? "normal",
                Color = bptiObj.Color ?? "#000000",
                TextAlign = bptiObj.TextAlign ?? "left",
                FontUrl = bptiObj.FontUrl,
                AttachedPathId = bptiObj.AttachedPathId,
                PathTextOffset = bptiObj.PathTextOffset ?? 0,
                PathTextReverse = bptiObj.PathTextReverse ?? false,
                AutoFitText = bptiObj.AutoFitText ?? false
            },

            "path" => new PathObject
            {
                StrokeColor = bptiObj.StrokeColor ?? "#000",
                StrokeWidth = bptiObj.StrokeWidth ?? 2,
                Points = bptiObj.Points ?? new(),
                BezierNodes = bptiObj.BezierNodes,
                IsClosed = bptiObj.IsClosed ?? false,
                LineCap = bptiObj.LineCap ?? "round",
                LineJoin = bptiObj.LineJoin ?? "round",
                Hardness = bptiObj.Hardness ?? 100,
                FalloffCurve = bptiObj.FalloffCurve ?? "linear",
            },

            "image" => new ImageObject
            {
                ImageId = bptiObj.ImageId ?? "",
                SourceWidth = bptiObj.SourceWidth ?? 0,
                SourceHeight = bptiObj.SourceHeight ?? 0,
                Crop = bptiObj.Crop,
                Brightness = bptiObj.Brightness ?? 0,
                Contrast = bptiObj.Contrast ?? 0,
                Saturation = bptiObj.Saturation ?? 0,
                FlipH = bptiObj.FlipH ?? false,
                FlipV = bptiObj.FlipV ?? false,
            },

            "webcomponent" => new WebComponentObject
            {
                ComponentType = Enum.TryParse<WebComponentType>(bptiObj.ComponentType, out var ct) ? ct : WebComponentType.Label,
                Label = bptiObj.Label ?? "",
                Placeholder = bptiObj.Placeholder ?? "",
                Value = bptiObj.Value ?? "",
                BackgroundColor = bptiObj.BackgroundColor ?? "#ffffff",
                BorderColor = bptiObj.BorderColor ?? "#cccccc",
                TextColor = bptiObj.TextColor ?? "#333333",
                AccentColor = bptiObj.AccentColor ?? "#3b82f6",
                BorderWidth = bptiObj.BorderWidth ?? 1,
                BorderRadius = bptiObj.BorderRadius ?? 4,
                BorderStyle = bptiObj.BorderStyle ?? "solid",
                FontSize = bptiObj.FontSize ?? 14,
                Progress = bptiObj.Progress ?? 50,
                IsChecked = bptiObj.IsChecked ?? false,
                Options = bptiObj.Options ?? new(),
                SelectedIndex = bptiObj.SelectedIndex ?? 0,
            },

            _ => null
        };

        if (obj != null)
        {
            // The id is replaced only when it parses; otherwise the object keeps the id it got on
            // construction. Common fields are applied after the type-specific initializer, so they
            // are set the same way for every object type.
            if (Guid.TryParse(bptiObj.Id, out var id)) obj.Id = id;
            obj.X = bptiObj.X;
            obj.Y = bptiObj.Y;
            obj.Width = bptiObj.Width;
            obj.Height = bptiObj.Height;
            obj.Rotation = bptiObj.Rotation;
            obj.SkewX = bptiObj.SkewX;
            obj.SkewY = bptiObj.SkewY;
            obj.Opacity = bptiObj.Opacity;
            obj.IsLocked = bptiObj.IsLocked;
            obj.ZOrder = bptiObj.ZOrder;
        }

        return obj;
    }

    // ==========================================
    // DEDUPLICATION: Collect image IDs across layers
    // ==========================================

    /// <summary>
    /// Collects all unique image IDs referenced by objects and masks in a layer.
    /// </summary>
    public static void CollectImageIds(EditorLayer layer, HashSet<string> imageIds, HashSet<string> maskIds)
    {
        // Adds to caller-owned sets, so calling it for several layers with the same sets gathers
        // each id once across all of them. Image objects and image-filled shapes go into imageIds;
        // null or empty ids are skipped.
        foreach (var obj in layer.Objects)
        {
            if (obj is ImageObject img && !string.IsNullOrEmpty(img.ImageId))
            {
                imageIds.Add(img.ImageId);
            }
            if (obj is ShapeObject shape && !string.IsNullOrEmpty(shape.FillImageId))
            {
                imageIds.Add(shape.FillImageId);
            }
        }

        // A mask id is collected only when the mask is switched on, so a layer with a stored
        // MaskImageId but HasMask false contributes nothing to maskIds.
        if (layer.HasMask && !string.IsNullOrEmpty(layer.MaskImageId))
        {
            maskIds.Add(layer.MaskImageId);
        }
    }

    // ==========================================
    // Helper: Layer+Object serialization for JS interop
    // ==========================================

    /// <summary>
    /// Serializes an editor object to a JS-compatible anonymous object. Public so private mode
    /// presenter can reuse the same structure (with animations and primaryColor included separately).
    /// </summary>
    public static object SerializeObjectForJs(EditorObject obj)
    {
        // Builds anonymous objects whose property names become the JSON keys the script receives.
        // Every known type sends isLocked false and dragMode "move" regardless of the stored lock
        // state.
        switch (obj)
        {
            case ImageObject img:
                // Crop is sent as a plain x, y, width, height object, or null when the image has
                // none.
                return new
                {
                    type = "image",
                    id = img.Id.ToString("N"),
                    x = img.X, y = img.Y, width = img.Width, height = img.Height,
                    rotation = img.Rotation, opacity = img.Opacity,
                    skewX = img.SkewX, skewY = img.SkewY,
                    isLocked = false, dragMode = "move",
                    imageId = img.ImageId,
                    brightness = img.Brightness, contrast = img.Contrast, saturation = img.Saturation,
                    flipH = img.FlipH, flipV = img.FlipV,
                    crop = img.Crop != null ? new { x = img.Crop.X, y = img.Crop.Y, width = img.Crop.Width, height = img.Crop.Height } : null
                };
            case ShapeObject shape:
                // The shape type is lowercased, so ShapeType.Rectangle is sent as "rectangle"
                // rather than the enum name used in the file format.
                return new
                {
                    type = "shape",
                    id = shape.Id.ToString("N"),
                    x = shape.X, y = shape.Y, width = shape.Width, height = shape.Height,
                    rotation = shape.Rotation, opacity = shape.Opacity,
                    skewX = shape.SkewX, skewY = shape.SkewY,
                    isLocked = false, dragMode = "move",
                    shapeType = shape.ShapeType.ToString().ToLowerInvariant(),
                    fillColor = shape.FillColor,
                    strokeColor = shape.StrokeColor,
                    strokeWidth = shape.StrokeWidth,
                    strokeAlignment = shape.StrokeAlignment,
                    cornerRadius = shape.CornerRadius,
                    lineDash = shape.LineDash,
                    arrowStart = shape.ArrowStart,
                    arrowEnd = shape.ArrowEnd,
                    fillImageId = shape.FillImageId,
                    fillImageOffsetX = shape.FillImageOffsetX,
                    fillImageOffsetY = shape.FillImageOffsetY,
                    fillImageScale = shape.FillImageScale
                };
            case TextObject text:
                // Font URL, letter spacing, underline and text shadow are sent as fixed values,
                // and the path-attachment fields are not sent at all.
                return new
                {
                    type = "text",
                    id = text.Id.ToString("N"),
                    x = text.X, y = text.Y, width = text.Width, height = text.Height,
                    rotation = text.Rotation, opacity = text.Opacity,
                    skewX = text.SkewX, skewY = text.SkewY,
                    isLocked = false, dragMode = "move",
                    text = text.Text,
                    fontFamily = text.FontFamily,
                    fontSize = text.FontSize,
                    fontWeight = text.FontWeight,
                    fontStyle = text.FontStyle,
                    color = text.Color,
                    textAlign = text.TextAlign,
                    fontUrl = (string?)null,
                    letterSpacing = 0,
                    underline = false,
                    textShadow = (object?)null,
                    autoFitText = text.AutoFitText
                };
            case PathObject path:
                // Points are projected to plain x, y pairs and must not be null, since Select on a
                // null list throws; loaded paths always have a list because DeserializeBptiObject
                // defaults it. Null bezier nodes are sent as null.
                return new
                {
                    type = "path",
                    id = path.Id.ToString("N"),
                    x = path.X, y = path.Y, width = path.Width, height = path.Height,
                    rotation = path.Rotation, opacity = path.Opacity,
                    skewX = path.SkewX, skewY = path.SkewY,
                    isLocked = false, dragMode = "move",
                    points = path.Points.Select(p => new { x = p.X, y = p.Y }).ToArray(),
                    bezierNodes = path.BezierNodes?.Select(n => new
                    {
                        x = n.X, y = n.Y,
                        cp1X = n.Cp1X, cp1Y = n.Cp1Y,
                        cp2X = n.Cp2X, cp2Y = n.Cp2Y,
                        isSmooth = n.IsSmooth
                    }).ToArray(),
                    strokeColor = path.StrokeColor,
                    strokeWidth = path.StrokeWidth,
                    isClosed = path.IsClosed,
                    lineCap = path.LineCap,
                    lineJoin = path.LineJoin,
                    hardness = path.Hardness,
                    falloffCurve = path.FalloffCurve
                };
            case WebComponentObject comp:
                // Unlike the other types this object carries no id; a null Options list is sent as
                // null rather than an empty array.
                return new
                {
                    type = "webcomponent",
                    x = comp.X, y = comp.Y, width = comp.Width, height = comp.Height,
                    rotation = comp.Rotation, opacity = comp.Opacity,
                    skewX = comp.SkewX, skewY = comp.SkewY,
                    isLocked = false, dragMode = "move",
                    componentType = comp.ComponentType.ToString(),
                    label = comp.Label,
                    placeholder = comp.Placeholder,
                    value = comp.Value,
                    backgroundColor = comp.BackgroundColor,
                    borderColor = comp.BorderColor,
                    textColor = comp.TextColor,
                    accentColor = comp.AccentColor,
                    borderWidth = comp.BorderWidth,
                    borderRadius = comp.BorderRadius,
                    borderStyle = comp.BorderStyle,
                    fontSize = comp.FontSize,
                    progress = comp.Progress,
                    isChecked = comp.IsChecked,
                    options = comp.Options?.ToArray(),
                    selectedIndex = comp.SelectedIndex
                };
            default:
                // Any other object type is sent with a minimal shape tagged "unknown", without id,
                // skew or type-specific fields.
                return new
                {
                    type = "unknown",
                    x = obj.X, y = obj.Y, width = obj.Width, height = obj.Height,
                    rotation = obj.Rotation, opacity = obj.Opacity,
                    isLocked = false
                };
        }
    }

    /// <summary>
    /// Serializes layers for JS interop, including integrated adjustments.
    /// </summary>
    public static object[] SerializeLayersForJs(EditorDocument doc)
    {
        // One entry per layer in document order, with objects sorted by ascending ZOrder. hasMask
        // is true only when the flag is on and a mask id exists. AdjustmentsEnabled gates
        // adjustments, effects and smart filters together, and only enabled smart filters are
        // sent; with SmartFilters null the property is null.
        return doc.Layers.Select(layer => new
        {
            isVisible = layer.IsVisible,
            opacity = layer.Opacity,
            blendMode = BlendModeToComposite(layer.BlendMode),
            objects = layer.Objects.OrderBy(o => o.ZOrder)
                .Select(SerializeObjectForJs).ToArray(),
            hasMask = layer.HasMask && !string.IsNullOrEmpty(layer.MaskImageId),
            maskImageId = layer.MaskImageId,
            maskOffsetX = layer.MaskOffsetX,
            maskOffsetY = layer.MaskOffsetY,
            // Master enable toggle: when off the layer renders pixel-identical to having no adjustments at all.
            adjustments = layer.AdjustmentsEnabled && layer.HasAdjustments ? SerializeAdjustments(layer) : null,
            effects = layer.AdjustmentsEnabled && layer.Effects?.HasAnyEnabled == true ? SerializeLayerEffects(layer.Effects) : null,
            smartFilters = layer.AdjustmentsEnabled
                ? layer.SmartFilters?.Where(f => f.Enabled).Select(f => new
                {
                    type = f.Type,
                    parameters = f.Parameters
                }).ToArray()
                : null
        }).ToArray();
    }

    /// <summary>
    /// Maps a BlendMode to a Canvas 2D globalCompositeOperation string.
    /// </summary>
    internal static string BlendModeToComposite(BlendMode mode) => mode switch
    {
        BlendMode.Multiply => "multiply",
        BlendMode.Screen => "screen",
        BlendMode.Overlay => "overlay",
        BlendMode.Darken => "darken",
        BlendMode.Lighten => "lighten",
        BlendMode.ColorDodge => "color-dodge",
        BlendMode.ColorBurn => "color-burn",
        BlendMode.SoftLight => "soft-light",
        BlendMode.HardLight => "hard-light",
        BlendMode.Difference => "difference",
        BlendMode.Exclusion => "exclusion",
        _ => "source-over"
    };

    internal static object SerializeAdjustments(EditorLayer l)
    {
        // Every adjustment value is sent, neutral or not; SerializeLayersForJs calls this only
        // when HasAdjustments is true. Curve channels become arrays of x, y pairs, or null when
        // the channel is null.
        return new
        {
            brightness = l.AdjBrightness,
            contrast = l.AdjContrast,
            cyanRed = l.AdjCyanRed,
            magentaGreen = l.AdjMagentaGreen,
            yellowBlue = l.AdjYellowBlue,
            hue = l.AdjHue,
            saturation = l.AdjSaturation,
            lightness = l.AdjLightness,
            invert = l.AdjInvert,
            grayscale = l.AdjGrayscale,
            grayscaleMethod = l.AdjGrayscaleMethod,
            curvesRgb = l.AdjCurvesRgb?.Select(p => new { x = p.X, y = p.Y }).ToArray(),
            curvesR = l.AdjCurvesR?.Select(p => new { x = p.X, y = p.Y }).ToArray(),
            curvesG = l.AdjCurvesG?.Select(p => new { x = p.X, y = p.Y }).ToArray(),
            curvesB = l.AdjCurvesB?.Select(p => new { x = p.X, y = p.Y }).ToArray(),
            levelsInputBlack = l.AdjLevelsInputBlack,
            levelsInputWhite = l.AdjLevelsInputWhite,
            levelsGamma = l.AdjLevelsGamma,
            levelsOutputBlack = l.AdjLevelsOutputBlack,
            levelsOutputWhite = l.AdjLevelsOutputWhite,
            gaussianBlur = l.AdjGaussianBlur,
            motionBlurAngle = l.AdjMotionBlurAngle,
            motionBlurDistance = l.AdjMotionBlurDistance
        };
    }

    internal static object? SerializeLayerEffects(LayerEffects? fx)
    {
        // Returns null for a missing effects object so this method can be called without a prior
        // check; SerializeLayersForJs already checks before calling.
        if (fx == null) return null;
        // The property pattern fails on null, so each sub-effect is sent only when it exists and
        // is enabled: with a disabled drop shadow and an enabled stroke, dropShadow is null and
        // stroke carries color, width and position.
        return new
        {
            dropShadow = fx.DropShadow is { Enabled: true } shadow
                ? new { color = shadow.Color, offsetX = shadow.OffsetX, offsetY = shadow.OffsetY, blur = shadow.Blur, spread = shadow.Spread }
                : null,
            outerGlow = fx.OuterGlow is { Enabled: true } out0
                ? new { color = out0.Color, size = out0.Size, opacity = out0.Opacity }
                : null,
            innerGlow = fx.InnerGlow is { Enabled: true } in0
                ? new { color = in0.Color, size = in0.Size, opacity = in0.Opacity }
                : null,
            stroke = fx.Stroke is { Enabled: true } stroke
                ? new { color = stroke.Color, width = stroke.Width, position = stroke.Position }
                : null,
            bevel = fx.Bevel is { Enabled: true } bevel
                ? new { depth = bevel.Depth, angle = bevel.Angle, softness = bevel.Softness, highlightColor = bevel.HighlightColor, shadowColor = bevel.ShadowColor }
                : null
        };
    }
}
