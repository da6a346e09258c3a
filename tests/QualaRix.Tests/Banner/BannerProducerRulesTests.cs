/*
 * Tests the banner producer component against a template built in code, covering social frame
 * previews per layout, image-library requests and upload rejection. The constructor mocks the
 * producer's script module, and `Template` builds and serializes a template with one detached
 * layer per banner. `Open` renders the producer with fixed parameters plus optional extra ones,
 * and `Copy` types into a property-panel field by its label. The tests read what the component
 * sent to its script from `_bp.Invocations`, so each check follows the calls the component has
 * made so far.
 */
using Bunit;
using Evnobex.Components.Controls;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Forms;

namespace QualaRix.Tests.Banner;

/// <summary>The producer's rules on a template of its own: frame previews per layout, library requests and rejected uploads.</summary>
public class BannerProducerRulesTests : BunitContext
{
    /// <summary>
    /// Records every call to the producer's module: `setProducerObjects` supplies the image
    /// object's id, and `uploadImage` shows which library image was actually accepted.
    /// </summary>
    readonly BunitJSModuleInterop _bp;

    public BannerProducerRulesTests()
    {
        // Loose mode answers unset script calls with defaults instead of failing, so only
        // `uploadImage` needs a set result.
        JSInterop.Mode = JSRuntimeMode.Loose;
        _bp = JSInterop.SetupModule("./_content/QualaRix/js/evnobexBannerProducer.js");
        // Every `uploadImage` call answers [32, 16]; the tests only check whether it was called
        // and with which bytes.
        _bp.Setup<int[]>("uploadImage", _ => true).SetResult([32, 16]);
    }

    /// <summary>One banner per name, each with a picture under a text.</summary>
    static BpttDocument Template(params (string Name, int Width, int Height)[] banners)
    {
        var template = new BannerTemplate();
        foreach (var (name, width, height) in banners)
        {
            // Each banner gets a fresh detached layer, so no object is shared between banners.
            var layer = new EditorLayer();
            // The 10×10 source size is what the library request later reports as its placeholder
            // label and expected size.
            layer.Objects.Add(new ImageObject { ImageId = "pic", SourceWidth = 10, SourceHeight = 10, Width = width, Height = height });
            // The text is inset 10 px on each side, so a 1200-wide banner gets a 1180-wide text
            // box; ZOrder 1 puts it over the picture.
            layer.Objects.Add(new TextObject { Text = "Hello", X = 10, Y = 10, Width = width - 20, Height = 50, ZOrder = 1 });
            var banner = new BannerFormat { Name = name, Width = width, Height = height };
            banner.LayerRefs.Add(new BannerLayerRef { IsDetached = true, DetachedLayer = layer });
            template.Banners.Add(banner);
        }
        var bptt = BpttSerializer.BuildBpttDocument(template);
        // The image data is added after serialization under the same "pic" key the image object
        // points to.
        bptt.Images["pic"] = "data:image/png;base64,iVBORw0KGgo=";
        return bptt;
    }

    /// <summary>
    /// The defaults turn AI off, show the social frame and set the page name "Acme", which the
    /// thumbnail's channel later falls back to; `more` adds per-test parameters after them.
    /// </summary>
    IRenderedComponent<EvnobexBannerProducer> Open(BpttDocument template, Action<ComponentParameterCollectionBuilder<EvnobexBannerProducer>>? more = null) =>
        Render<EvnobexBannerProducer>(p =>
        {
            p.Add(x => x.Template, template).Add(x => x.EnableAi, false).Add(x => x.ShowSocialMediaFrame, true).Add(x => x.FramePageName, "Acme");
            more?.Invoke(p);
        });

    static void Copy(IRenderedComponent<EvnobexBannerProducer> cut, string field, string value)
    {
        // Takes the first property-panel field whose label starts with `field`, then fires an
        // input event on its input or textarea.
        var label = cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-field").First(f => f.QuerySelector("label")!.TextContent.StartsWith(field));
        label.QuerySelector("input, textarea")!.Input(value);
    }

    [Fact]
    public void Each_frame_layout_previews_its_own_fields_and_falls_back_where_they_are_empty()
    {
        // The test edits fields before clicking any banner, so the first banner, "Twitter Post",
        // is the one previewed after opening.
        var cut = Open(Template(("Twitter Post", 1200, 675), ("Pinterest Pin", 1000, 1500), ("YouTube Thumbnail", 1280, 720)));

        // A feed body without a recommended length is shown whole; only Facebook and LinkedIn show the CTA bar without a headline.
        var longPost = string.Join(" ", Enumerable.Repeat("word", 50));
        // Fifty four-letter words joined by spaces make 249 characters, under the post's 280 limit
        // and with no recommended length, so none of it is cut.
        Copy(cut, "Post text", longPost);
        Assert.Equal(longPost, cut.Find(".evnobex-bp-frame-body").TextContent);
        Assert.Empty(cut.FindAll(".evnobex-bp-frame-cta-bar"));
        // Setting a headline makes the CTA bar appear, with "example.com" as the display link and
        // "Learn More" as the button.
        Copy(cut, "Headline", "Big news");
        Assert.Equal(["example.com", "Big news"], cut.FindAll(".evnobex-bp-frame-cta-text span").Select(s => s.TextContent));
        Assert.Equal("Learn More", cut.Find(".evnobex-bp-frame-cta-button").TextContent);

        // The pin footer appears with its title or description.
        cut.FindAll(".evnobex-bp-banner-item")[1].Click();
        // The second banner is the Pinterest pin; its footer stays absent while the title is
        // empty.
        Assert.Empty(cut.FindAll(".evnobex-bp-frame-pin-bottom"));
        Copy(cut, "Title", "Trail boots");
        Assert.Equal("Trail boots", cut.Find(".evnobex-bp-frame-pin-bottom").TextContent);

        // The thumbnail's channel falls back to the page name.
        cut.FindAll(".evnobex-bp-banner-item")[2].Click();
        // Before any edit, the thumbnail shows a placeholder title, the page name "Acme" as its
        // channel and a fixed "0:30" duration.
        Assert.Equal(["Your video title", "Acme"], cut.FindAll(".evnobex-bp-frame-yt-meta span").Select(s => s.TextContent));
        Assert.Equal("0:30", cut.Find(".evnobex-bp-frame-yt-duration").TextContent);
        Copy(cut, "Channel", "Outdoor TV");
        Assert.Equal("Outdoor TV", cut.Find(".evnobex-bp-frame-yt-channel").TextContent);
    }

    [Fact]
    public void Only_the_latest_library_request_is_answered_once_and_a_rejected_upload_changes_nothing()
    {
        // Collects every library request the producer raises, in order.
        var requests = new List<BannerProducerImageRequest>();
        var cut = Open(Template(("Leaderboard", 728, 90)), p => p
            .Add(x => x.EnableImageLibrary, true)
            .Add(x => x.OnImageLibraryRequest, r => requests.Add(r)));
        // Reads the id of the first object sent in the last `setProducerObjects` call; `Template`
        // adds the image before the text, so this is the picture.
        var imageId = System.Text.Json.JsonSerializer.SerializeToElement(_bp.Invocations["setProducerObjects"].Last().Arguments[1])[0].GetProperty("id").GetString()!;
        // Selecting the image opens its property panel, which holds the upload and library
        // buttons.
        cut.InvokeAsync(() => cut.Instance.OnObjectSelected(imageId, "image"));

        // The second full-width button asks for a library image; the first, used below, opens the
        // upload control.
        var browse = () => cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-btn-full")[1].Click();
        browse();
        browse();
        // Each click raises its own request with a fresh id; the expected size comes from the
        // image's 10×10 source.
        Assert.Equal(2, requests.Count);
        Assert.Equal(("10×10", 10, 10), (requests[1].PlaceholderLabel, requests[1].ExpectedWidth, requests[1].ExpectedHeight));
        Assert.NotEqual(requests[0].RequestId, requests[1].RequestId);

        // Answering the older request is ignored, so nothing is uploaded.
        cut.InvokeAsync(() => cut.Instance.SupplyLibraryImage(requests[0].RequestId, [1, 2, 3]));
        Assert.Empty(_bp.Invocations["uploadImage"]);
        // The first answer to the latest request is uploaded; a second answer to the same id is
        // ignored, so only [4, 5, 6] reaches `uploadImage`.
        cut.InvokeAsync(() => cut.Instance.SupplyLibraryImage(requests[1].RequestId, [4, 5, 6]));
        cut.InvokeAsync(() => cut.Instance.SupplyLibraryImage(requests[1].RequestId, [7, 8, 9]));
        Assert.Equal(new byte[] { 4, 5, 6 }, Assert.Single(_bp.Invocations["uploadImage"]).Arguments[1]);

        // The image is selected again before the upload button is clicked.
        cut.InvokeAsync(() => cut.Instance.OnObjectSelected(imageId, "image"));
        cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-btn-full")[0].Click();
        // A text file sent through the inner `InputFile` is rejected by its extension, and the
        // upload count stays at one.
        cut.FindComponent<EvnobexUpload>().FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("text", "notes.txt", contentType: "text/plain"));
        Assert.Equal("File type '.txt' is not allowed", cut.Find(".evnobex-upload-error").TextContent);
        Assert.Single(_bp.Invocations["uploadImage"]);
    }
}
