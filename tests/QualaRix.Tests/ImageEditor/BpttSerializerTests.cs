/*
 * Round-trips .bpti projects and .bptt banner templates through BpttSerializer, always as model to
 * document, document to bytes, bytes to document, document to model, and compares with the
 * originals. It covers object order and ids, layer adjustments, effects and smart filters, effects
 * unknown to this version, and shared or detached banner layers. The last test builds per-banner
 * editor documents from a BannerTemplate and runs BannerAddSharedAssetCommand forward and back.
 */
using System.Text;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.ImageEditor;

/// <summary>.bpti projects and .bptt banner templates written and read back, and the documents banners are built into.</summary>
public class BpttSerializerTests
{
    [Fact]
    public void A_project_round_trips_its_objects_in_ZOrder_with_ids_so_text_stays_on_its_path()
    {
        var doc = new EditorDocument { CanvasWidth = 640, CanvasHeight = 480, BackgroundColor = "transparent" };
        var group = new EditorLayerGroup { Name = "Group 1", IsExpanded = false };
        doc.Groups.Add(group);
        var layer = doc.AddLayer("Art");
        // The layer goes in a collapsed group so that both the group link and IsExpanded false
        // must survive.
        layer.GroupId = group.Id;
        var path = new PathObject
        {
            X = 10, Y = 20, Width = 100, Height = 50, ZOrder = 1,
            BezierNodes = [new() { X = 10, Y = 70 }, new() { X = 110, Y = 20, Cp1X = 60, Cp1Y = 0, IsSmooth = true }]
        };
        // The text refers to its path by id in "N" format, so the round trip has to keep ids for
        // the reference to still resolve.
        var text = new TextObject { Text = "On a curve", AttachedPathId = path.Id.ToString("N"), PathTextOffset = 12, AutoFitText = true, ZOrder = 2 };
        // Width is negative on purpose; it must come back unchanged.
        var shape = new ShapeObject { ShapeType = ShapeType.Arrow, Width = -40, Height = 30, ArrowStart = "arrow", FillImageId = "fill", FillImageScale = 0.5, ZOrder = 0 };
        var widget = new WebComponentObject { ComponentType = WebComponentType.Dropdown, Options = ["a", "b"], SelectedIndex = 1, ZOrder = 3 };
        var image = new ImageObject { ImageId = "img", SourceWidth = 4, SourceHeight = 2, Crop = new CropRect { X = 1, Width = 2, Height = 2 }, FlipV = true, Rotation = 30, Opacity = 0.5, ZOrder = 4 };
        // Added out of ZOrder so the result shows sorting on read: shape 0, path 1, text 2, widget
        // 3, image 4.
        layer.Objects.AddRange([text, image, path, widget, shape]);

        // The version string and font map are passed to BuildBptiDocument; nothing here reads them
        // back.
        var back = BpttSerializer.BuildEditorDocument(BpttSerializer.DeserializeBpti(
            BpttSerializer.SerializeBptiToBytes(BpttSerializer.BuildBptiDocument(doc, "1.2.3", new() { ["Lobster"] = "https://fonts.example/lobster.woff2" }))));

        Assert.Equal((640.0, 480.0, "transparent"), (back.CanvasWidth, back.CanvasHeight, back.BackgroundColor));
        Assert.Equal((group.Id, "Group 1", false), (back.Groups[0].Id, back.Groups[0].Name, back.Groups[0].IsExpanded));
        var objects = back.Layers.Single().Objects;
        Assert.Equal(group.Id, back.Layers[0].GroupId);
        Assert.Equal(["shape", "path", "text", "webcomponent", "image"], objects.Select(o => o.ObjectType));
        Assert.Equal([shape.Id, path.Id, text.Id, widget.Id, image.Id], objects.Select(o => o.Id));

        var backText = (TextObject)objects[2];
        // After sorting the path sits at index 1, and the text still points at its id.
        Assert.Equal(objects[1].Id.ToString("N"), backText.AttachedPathId);
        Assert.Equal((12.0, true), (backText.PathTextOffset, backText.AutoFitText));
        var backPath = (PathObject)objects[1];
        // The second node keeps its first control point and its smooth flag.
        Assert.Equal((60.0, true), (backPath.BezierNodes![1].Cp1X!.Value, backPath.BezierNodes[1].IsSmooth));
        var backShape = (ShapeObject)objects[0];
        Assert.Equal((ShapeType.Arrow, -40.0, "arrow", "fill", 0.5), (backShape.ShapeType, backShape.Width, backShape.ArrowStart, backShape.FillImageId, backShape.FillImageScale));
        var backWidget = (WebComponentObject)objects[3];
        Assert.Equal((WebComponentType.Dropdown, 1), (backWidget.ComponentType, backWidget.SelectedIndex));
        Assert.Equal(["a", "b"], backWidget.Options);
        var backImage = (ImageObject)objects[4];
        Assert.Equal(("img", 2.0, true, 30.0, 0.5), (backImage.ImageId, backImage.Crop!.Width, backImage.FlipV, backImage.Rotation, backImage.Opacity));
    }

    [Fact]
    public void Layer_adjustments_effects_and_filters_round_trip_and_effects_from_a_newer_version_are_written_back()
    {
        var layer = new EditorLayer
        {
            Name = "Photo", Opacity = 0.7, BlendMode = BlendMode.ColorDodge, HasMask = true, MaskImageId = "mask_1", MaskOffsetX = 5,
            AdjBrightness = 20, AdjGrayscale = true, AdjGrayscaleMethod = "average", AdjLevelsGamma = 1.5, AdjGaussianBlur = 3,
            AdjCurvesR = [new() { X = 0, Y = 10 }, new() { X = 255, Y = 240 }],
            Effects = new LayerEffects { Stroke = new StrokeEffect { Enabled = true, Width = 6, Position = "inside", Opacity = 0.4 } },
            SmartFilters = [new SmartFilter { Type = "Vignette", Parameters = { ["strength"] = 35.0 }, Enabled = false }],
        };
        var bpti = BpttSerializer.SerializeLayerToBpti(layer);
        // Each adjustment set on the layer becomes a named effect, in the serializer's fixed
        // order; the gamma value is carried under Levels, and the effects and smart filters come
        // last.
        Assert.Equal(["BrightnessContrast", "Grayscale", "Curves", "Levels", "GaussianBlur", "LayerEffects", "SmartFilters"], bpti.Effects.Select(e => e.Name));

        // A file from a newer build carries an effect this version does not know.
        var json = Encoding.UTF8.GetString(BpttSerializer.SerializeBptiToBytes(new BptiDocument { Layers = [bpti] }))
            .Replace("\"effects\":[", "\"effects\":[{\"name\":\"Halftone\",\"minVersion\":\"3.0\",\"parameters\":{\"dots\":8}},");
        var back = BpttSerializer.BuildEditorDocument(BpttSerializer.DeserializeBpti(Encoding.UTF8.GetBytes(json))).Layers[0];

        Assert.Equal((0.7, BlendMode.ColorDodge, "mask_1", 5.0), (back.Opacity, back.BlendMode, back.MaskImageId, back.MaskOffsetX));
        Assert.Equal((20, true, "average", 1.5, 3.0), (back.AdjBrightness, back.AdjGrayscale, back.AdjGrayscaleMethod, back.AdjLevelsGamma, back.AdjGaussianBlur));
        Assert.Equal(240, back.AdjCurvesR![1].Y);
        Assert.Equal((6.0, "inside", 0.4), (back.Effects!.Stroke!.Width, back.Effects.Stroke.Position, back.Effects.Stroke.Opacity));
        var filter = Assert.Single(back.SmartFilters!);
        // Smart filter parameters come back as JsonElement rather than double, so the value is
        // read with GetDouble.
        Assert.Equal(("Vignette", false, 35.0), (filter.Type, filter.Enabled, ((System.Text.Json.JsonElement)filter.Parameters["strength"]).GetDouble()));
        // The unknown effect is kept in UnknownEffects instead of being dropped.
        Assert.Equal("Halftone", Assert.Single(back.UnknownEffects!).Name);
        Assert.True(back.HasAdjustments);

        // Saving the read layer again writes the unknown effect after the known ones, so it is not
        // lost.
        Assert.Equal("Halftone", BpttSerializer.SerializeLayerToBpti(back).Effects[^1].Name);
    }

    [Fact]
    public void A_banner_template_round_trips_its_shared_assets_banners_and_detached_copies()
    {
        var background = new SharedAsset { Name = "Background", Layer = new EditorLayer { Name = "Background" } };
        var logo = new SharedAsset { Name = "Logo", Layer = new EditorLayer { Name = "Logo", Objects = { new ShapeObject { Width = 10 } } } };
        var detached = new EditorLayer { Name = "Logo", Objects = { new ShapeObject { Width = 99 } } };
        // SyncEditing is false so the test sees a non-default value survive.
        var template = new BannerTemplate { SyncEditing = false, SharedAssets = [background, logo] };
        template.Banners.Add(new BannerFormat
        {
            Name = "Leaderboard", Width = 728, Height = 90, Category = BannerCategory.Display, BackgroundColor = "#123456", IsLocked = true,
            LayerRefs = [new() { SharedAssetId = logo.Id, ZOrder = 1, IsDetached = true, DetachedLayer = detached, OverrideOpacity = 0.5 },
                         new() { SharedAssetId = background.Id, ZOrder = 0 }]
        });

        var bytes = BpttSerializer.SerializeBpttToBytes(BpttSerializer.BuildBpttDocument(template, "1.0.0"));
        var back = BpttSerializer.BuildBannerTemplate(BpttSerializer.DeserializeBptt(bytes));

        Assert.False(back.SyncEditing);
        Assert.Equal([background.Id, logo.Id], back.SharedAssets.Select(a => a.Id));
        var banner = Assert.Single(back.Banners);
        Assert.Equal(("Leaderboard", 728, 90, BannerCategory.Display, "#123456", true),
            (banner.Name, banner.Width, banner.Height, banner.Category, banner.BackgroundColor, banner.IsLocked));
        var logoRef = banner.LayerRefs[0];
        // The detached copy comes back, width 99, not the shared layer.
        Assert.Equal((logo.Id, true, 0.5, 99.0), (logoRef.SharedAssetId, logoRef.IsDetached, logoRef.OverrideOpacity, logoRef.DetachedLayer!.Objects[0].Width));
    }

    [Fact]
    public void A_banner_document_stacks_its_layers_by_ZOrder_with_shared_layers_by_reference_and_detached_copies()
    {
        var background = new SharedAsset { Name = "Background", Layer = new EditorLayer { Name = "Background" } };
        var logo = new SharedAsset { Name = "Logo", Layer = new EditorLayer { Name = "Logo" } };
        var copy = new EditorLayer { Name = "Logo (own)" };
        var template = new BannerTemplate { SharedAssets = [background, logo] };
        var social = new BannerFormat
        {
            Width = 1080, Height = 1080, Category = BannerCategory.Social, BackgroundColor = "#000000",
            LayerRefs = [new() { SharedAssetId = logo.Id, ZOrder = 2 }, new() { SharedAssetId = Guid.NewGuid(), ZOrder = 1 }, new() { SharedAssetId = background.Id, ZOrder = 0 }]
        };
        var display = new BannerFormat
        {
            Width = 728, Height = 90, Category = BannerCategory.Display,
            LayerRefs = [new() { SharedAssetId = background.Id, ZOrder = 0 }, new() { SharedAssetId = logo.Id, ZOrder = 1, IsDetached = true, DetachedLayer = copy }]
        };
        template.Banners.AddRange([social, display]);

        var doc = template.BuildDocumentForBanner(social);
        Assert.Equal((1080.0, 1080.0, "#000000", AppMode.SocialBanner), (doc.CanvasWidth, doc.CanvasHeight, doc.BackgroundColor, doc.AppMode));
        // Layers stack by ascending ZOrder and are the assets' own layer objects.
        Assert.Equal([background.Layer, logo.Layer], doc.Layers);
        // The topmost layer becomes the active one.
        Assert.Same(logo.Layer, doc.ActiveLayer);

        var other = template.BuildDocumentForBanner(display);
        // For a detached ref the document uses the banner's own copy instead of the shared logo.
        Assert.Equal([background.Layer, copy], other.Layers);
        // The banner category picks the mode: Social gives SocialBanner, Display gives
        // DesktopBanner.
        Assert.Equal(AppMode.DesktopBanner, other.AppMode);

        // A new shared asset goes on top of every banner, and undo takes it out again.
        var rebuilt = new List<BannerFormat>();
        var text = new SharedAsset { Name = "Text", Layer = new EditorLayer { Name = "Text" } };
        // The callback records each banner handed to it; after Execute and Undo it has received
        // social twice.
        var add = new BannerAddSharedAssetCommand(template, text, "Add Text", rebuilt.Add);
        add.Execute(doc);
        // The new ref goes one above each banner's highest ZOrder: social's 2 gives 3, display's 1
        // gives 2.
        Assert.Equal([3, 2], template.Banners.Select(b => b.LayerRefs.Single(r => r.SharedAssetId == text.Id).ZOrder));
        Assert.Same(text.Layer, template.BuildDocumentForBanner(social).Layers[^1]);
        // Undo removes the asset from the template and its ref from every banner.
        add.Undo(doc);
        Assert.DoesNotContain(text, template.SharedAssets);
        Assert.All(template.Banners, b => Assert.DoesNotContain(b.LayerRefs, r => r.SharedAssetId == text.Id));
        Assert.Equal([social, social], rebuilt);
    }
}
