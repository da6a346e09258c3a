/*
 * Drives the /banner-producer example page in bUnit, with the producer and image library modules
 * answering as the browser canvas would: the same thumbnail, the same export bytes and the same
 * image size every time. The helpers read back what the component last sent to the canvas, namely
 * the hit-test object list from setProducerObjects and the drawn layers from renderProducerCanvas.
 * Select uses that list to raise OnObjectSelected the way a click on the canvas does. Each test
 * then works as a user would: picking and selecting banners, editing objects, replacing images,
 * previewing ad copy, using the AI assistant, downloading, ordering and switching layouts.
 */
using System.Text.Json;
using Bunit;
using Evnobex.Ai;
using Evnobex.Ai.Abstractions;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Evnobex.Components.Tools;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using QualaRix.Example;
using QualaRix.Stubs.Ai;
using BannerProducerPage = QualaRix.Example.Components.Pages.BannerProducer;

namespace QualaRix.Tests.Banner;

/// <summary>The /banner-producer example page: each job of the producer as a user does it, with the JS module answering as the canvas would.</summary>
public class BannerProducerPageTests : BunitContext
{
    const string ProducerModule = "./_content/QualaRix/js/evnobexBannerProducer.js";
    const string LibraryModule = "./_content/QualaRix/js/evnobexImageLibrary.js";
    /// <summary>
    /// Every thumbnail and image-as-base64 request returns this one data URI, so thumbnails can be
    /// matched by equality.
    /// </summary>
    const string Thumbnail = "data:image/png;base64,iVBORw0KGgo=";
    /// <summary>
    /// Returned for every PNG export and every library fetch. Tests only compare these bytes for
    /// equality.
    /// </summary>
    static readonly byte[] Png = [137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82];
    readonly BunitJSModuleInterop _bp;
    readonly BunitJSModuleInterop _library;

    public BannerProducerPageTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The viewport is reported as 1400 wide. The tablet test changes device through the page's
        // own control.
        JSInterop.SetupModule("./_content/QualaRix/js/evnobexResponsive.js").Setup<int>("getViewportWidth").SetResult(1400);
        _bp = JSInterop.SetupModule(ProducerModule);
        _bp.Setup<string>("renderBannerThumbnail", _ => true).SetResult(Thumbnail);
        _bp.Setup<byte[]>("exportBannerAsPng", _ => true).SetResult(Png);
        // uploadImage answers 640, 480 for every image. In its recorded calls, argument 0 is the
        // new image id and argument 1 the bytes.
        _bp.Setup<int[]>("uploadImage", _ => true).SetResult([640, 480]);
        _bp.Setup<string>("getImageAsBase64", _ => true).SetResult(Thumbnail);
        _library = JSInterop.SetupModule(LibraryModule);
        _library.Setup<byte[]>("fetchImageAsBytes", _ => true).SetResult(Png);
        // Registers the AI services with the IAiClientFactory that answers the AI test's chat
        // messages.
        Services.AddEvnobexAi(o => o.Services.AddSingleton<IAiClientFactory, StandInAiClientFactory>());
        // The page's library pictures, and the Forest file the host-mode test reads, come from the
        // example's wwwroot through ExampleWebRoot.
        Services.AddSingleton<IWebHostEnvironment>(new ExampleWebRoot());
    }

    /// <summary>
    /// Every test renders the page as child content of EvnobexRoot and searches the whole rendered
    /// tree from there.
    /// </summary>
    IRenderedComponent<EvnobexRoot> OpenPage() => Render<EvnobexRoot>(r => r.AddChildContent<BannerProducerPage>());

    static EvnobexBannerProducer Producer(IRenderedComponent<EvnobexRoot> cut) => cut.FindComponent<EvnobexBannerProducer>().Instance;

    /// <summary>The objects the canvas last got for hit testing: id and objectType, in layer order.</summary>
    List<JsonElement> Objects() =>
        JsonSerializer.SerializeToElement(_bp.Invocations["setProducerObjects"].Last().Arguments[1]).EnumerateArray().ToList();

    /// <summary>
    /// Returns the id of the nth object of a type in the layer order the canvas received. ElementAt
    /// throws if there are fewer objects of that type.
    /// </summary>
    string ObjectId(string type, int nth = 0) =>
        Objects().Where(o => o.GetProperty("objectType").GetString() == type).ElementAt(nth).GetProperty("id").GetString()!;

    /// <summary>The objects of the last layers the canvas drew.</summary>
    List<JsonElement> Drawn() => JsonSerializer.SerializeToElement(_bp.Invocations["renderProducerCanvas"].Last().Arguments[1])
        .EnumerateArray().SelectMany(l => l.GetProperty("objects").EnumerateArray()).ToList();

    /// <summary>The crop of the first picture drawn: Null once a replaced picture is drawn whole.</summary>
    JsonValueKind DrawnCrop() => Drawn().First(o => o.GetProperty("type").GetString() == "image").GetProperty("crop").ValueKind;

    /// <summary>
    /// The texts of the last drawn layers in drawing order, across all layers, so index 0 is the
    /// first text drawn.
    /// </summary>
    List<string> DrawnTexts() => Drawn().Where(o => o.GetProperty("type").GetString() == "text").Select(o => o.GetProperty("text").GetString()!).ToList();

    void Select(IRenderedComponent<EvnobexRoot> cut, string type, int nth = 0)
    {
        // Raises the producer's OnObjectSelected with an id taken from the canvas's object list,
        // as a click on the canvas would.
        var id = ObjectId(type, nth);
        cut.InvokeAsync(() => Producer(cut).OnObjectSelected(id, type));
    }

    [Fact]
    public void Loading_the_template_lists_every_banner_selected_with_its_thumbnail_and_draws_the_first_at_its_size()
    {
        var cut = OpenPage();

        // Loading the example template sets the producer up once and registers the photo and then
        // the logo from base64. It lists all six banners selected with the same thumbnail, and
        // draws the first at 1200×630 on #1f2937.
        Assert.Single(_bp.Invocations["initProducer"]);
        Assert.Equal(["photo", "logo"], _bp.Invocations["uploadImageFromBase64"].Select(i => (string)i.Arguments[0]!));
        Assert.Equal(BannerExampleTemplate.Sizes.Select(s => s.Name), cut.FindAll(".evnobex-bp-banner-name").Select(e => e.TextContent));
        Assert.All(cut.FindAll(".evnobex-bp-banner-thumb img"), img => Assert.Equal(Thumbnail, img.GetAttribute("src")));
        Assert.Equal("6 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
        var draw = _bp.Invocations["renderProducerCanvas"].Last().Arguments;
        Assert.Equal([1200, 630, "#1f2937"], draw.Skip(2));
        // Thumbnails fit in 100×200: the wide feed banner is 100 wide, the tall story 200 high.
        var thumbs = _bp.Invocations["renderBannerThumbnail"].Select(i => (i.Arguments[4], i.Arguments[5])).ToList();
        // Arguments 4 and 5 are the thumbnail width and height. 1200×630 scaled by 100/1200 gives
        // 100 by 52.5, sent as 52. 1080×1920 scaled by 100/1080 gives 100 by 177.8, sent as 177,
        // so fractions are dropped.
        Assert.Equal((100, 52), thumbs[0]);
        Assert.Equal((100, 177), thumbs[1]);
        Assert.Empty(cut.FindAll(".evnobex-bp-empty-state"));
    }

    [Fact]
    public void A_template_file_loads_through_the_page_and_a_file_that_is_no_template_leaves_the_producer_empty()
    {
        var cut = OpenPage();
        // A .bptt file built from the same template loads through the upload. The template picker
        // shows "file", the producer is set up a second time and lists six banners.
        var bytes = BpttSerializer.SerializeBpttToBytes(BannerExampleTemplate.Build(new ExampleWebRoot().WebRootPath));

        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(bytes, "spring.bptt"));
        Assert.Equal("file", cut.Find("#bp-template").GetAttribute("value"));
        Assert.Equal(2, _bp.Invocations["initProducer"].Count);
        Assert.Equal(6, cut.FindAll(".evnobex-bp-banner-item").Count);

        // Text that is not a template clears the banner list and shows the empty state instead of
        // keeping the previous template.
        cut.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromText("not json", "broken.bptt"));
        Assert.Empty(cut.FindAll(".evnobex-bp-banner-item"));
        Assert.NotNull(cut.Find(".evnobex-bp-empty-state"));
    }

    [Fact]
    public void Picking_a_banner_draws_it_and_the_switches_and_public_methods_select_banners()
    {
        var cut = OpenPage();

        // Clicking the second banner draws it at 1080×1920 and marks it active.
        cut.FindAll(".evnobex-bp-banner-item")[1].Click();
        Assert.Equal([1080, 1920], _bp.Invocations["renderProducerCanvas"].Last().Arguments.Skip(2).Take(2));
        Assert.Contains("evnobex-bp-banner-active", cut.FindAll(".evnobex-bp-banner-item")[1].ClassName);

        // The third banner's switch deselects it. The count drops to 5 / 6, and the banner stays
        // listed but dimmed.
        cut.FindAll(".evnobex-bp-banner-checkbox .evnobex-switch-track")[2].Click();
        Assert.Equal("5 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
        Assert.Contains("evnobex-bp-banner-dimmed", cut.FindAll(".evnobex-bp-banner-item")[2].ClassName);

        // With 5 of 6 selected, the toolbar switch first selects all and then clears all. With
        // none selected, the download button disappears.
        cut.Find(".evnobex-bp-toolbar-select-switch .evnobex-switch-track").Click();
        Assert.Equal("6 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
        cut.Find(".evnobex-bp-toolbar-select-switch .evnobex-switch-track").Click();
        Assert.Equal("0 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
        Assert.Empty(cut.FindAll(".evnobex-bp-toolbar-right .evnobex-bp-btn-secondary"));

        // The page's first two option buttons call the producer's public select-all and
        // select-none.
        cut.FindAll(".bp-demo-options .evnobex-button")[0].Click();
        Assert.Equal("6 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
        cut.FindAll(".bp-demo-options .evnobex-button")[1].Click();
        Assert.Equal("0 / 6", cut.Find(".evnobex-bp-selection-count").TextContent.Trim());
    }

    [Fact]
    public void Clicking_a_text_or_shape_edits_it_and_each_change_redraws_the_banner_and_the_thumbnails()
    {
        var cut = OpenPage();
        // Selecting the first text opens the Text panel and highlights the same object id on the
        // canvas.
        Select(cut, "text");
        Assert.Equal("Text", cut.Find(".evnobex-bp-property-panel .evnobex-bp-panel-header span").TextContent);
        Assert.Equal(ObjectId("text"), _bp.Invocations["highlightObject"].Last().Arguments[1]);
        var thumbnails = _bp.Invocations["renderBannerThumbnail"].Count;

        // Input followed by Change, as typing and then leaving the field would. Afterwards the
        // first drawn text is the new one, and six more thumbnails have been rendered, one per
        // banner.
        cut.Find(".evnobex-bp-property-panel textarea").Input("Summer Sale");
        cut.Find(".evnobex-bp-property-panel textarea").Change("Summer Sale");
        Assert.Equal("Summer Sale", DrawnTexts()[0]);
        Assert.Equal(thumbnails + 6, _bp.Invocations["renderBannerThumbnail"].Count);

        // The second stepper button raises the font size to 64. Typing 300 is held to 200, which
        // the input then shows.
        cut.FindAll(".evnobex-bp-stepper button")[1].Click();
        Assert.Equal(64, Drawn().First(o => o.GetProperty("type").GetString() == "text").GetProperty("fontSize").GetDouble());
        cut.Find(".evnobex-bp-stepper input").Change("300");
        Assert.Equal("200", cut.Find(".evnobex-bp-stepper input").GetAttribute("value"));
        cut.Find(".evnobex-bp-property-panel input[type=color]").Change("#fde047");
        Assert.Equal("#fde047", Drawn().First(o => o.GetProperty("type").GetString() == "text").GetProperty("color").GetString());

        // Selecting the second shape opens the Shape panel, and its first colour input sets that
        // shape's fillColor.
        Select(cut, "shape", 1);
        Assert.Equal("Shape", cut.Find(".evnobex-bp-property-panel .evnobex-bp-panel-header span").TextContent);
        cut.FindAll(".evnobex-bp-property-panel input[type=color]")[0].Change("#22c55e");
        Assert.Equal("#22c55e", Drawn().Where(o => o.GetProperty("type").GetString() == "shape").ElementAt(1).GetProperty("fillColor").GetString());

        // Deselecting returns the panel to the ad copy editor and clears the canvas highlight.
        cut.InvokeAsync(() => Producer(cut).OnObjectDeselected());
        Assert.Contains("Ad copy", cut.Find(".evnobex-bp-property-panel .evnobex-bp-panel-header").TextContent);
        Assert.NotEmpty(_bp.Invocations["clearHighlight"]);
    }

    [Fact]
    public void An_image_is_replaced_from_the_library_picker_from_the_page_answering_a_request_and_from_disk()
    {
        var cut = OpenPage();
        // Selecting the image opens the Image panel and draws its preview.
        Select(cut, "image");
        Assert.Equal("Image", cut.Find(".evnobex-bp-property-panel .evnobex-bp-panel-header span").TextContent);
        Assert.NotEmpty(_bp.Invocations["drawImagePreview"]);

        // Built-in picker: choose Beach, its bytes are fetched and registered, the object shows them.
        cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-btn-full")[1].Click();
        // Item 0 is Beach. Confirming fetches banner/beach.svg, registers its bytes under a new
        // id, closes the picker and draws the object with that id and no crop.
        cut.FindAll(".evnobex-bp-modal .evnobex-il-item")[0].Click();
        cut.Find(".evnobex-bp-modal .evnobex-il-btn-primary").Click();
        Assert.Equal("banner/beach.svg", _library.Invocations["fetchImageAsBytes"].Single().Arguments[0]);
        var newId = (string)_bp.Invocations["uploadImage"].Last().Arguments[0]!;
        Assert.Equal(Png, _bp.Invocations["uploadImage"].Last().Arguments[1]);
        Assert.Empty(cut.FindAll(".evnobex-bp-modal"));
        Assert.Equal(newId, Drawn().First(o => o.GetProperty("type").GetString() == "image").GetProperty("imageId").GetString());
        Assert.Equal(JsonValueKind.Null, DrawnCrop());

        // The page answers OnImageLibraryRequest with a file of its own.
        cut.Find("#bp-library-mode").Change("host");
        // In host mode the page answers OnImageLibraryRequest. Its pending request shows the size
        // the image object expects, 800×600 on this banner, and choosing Forest uploads that
        // file's bytes read from wwwroot.
        cut.FindAll(".evnobex-bp-banner-item")[1].Click();
        Select(cut, "image");
        cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-btn-full")[1].Click();
        Assert.Contains("expected 800×600", cut.Find("#bp-pending-request").TextContent);
        cut.Find("#bp-pending-request button[data-name='Forest']").Click();
        var forest = File.ReadAllBytes(Path.Combine(new ExampleWebRoot().WebRootPath, "banner", "forest.svg"));
        // The page's answer arrives asynchronously, so the test waits for the upload. The request
        // panel then closes and the picture is drawn whole.
        cut.WaitForAssertion(() => Assert.Equal(forest, _bp.Invocations["uploadImage"].Last().Arguments[1]));
        Assert.Empty(cut.FindAll("#bp-pending-request"));
        Assert.Equal(JsonValueKind.Null, DrawnCrop());

        // From disk, after a refused file.
        cut.FindAll(".evnobex-bp-banner-item")[2].Click();
        Select(cut, "image");
        var uploads = _bp.Invocations["uploadImage"].Count;
        // The first full-width button opens the disk upload. Only one upload is added after both
        // files, and it carries the PNG bytes, so the text file was refused.
        cut.FindAll(".evnobex-bp-property-panel .evnobex-bp-btn-full")[0].Click();
        cut.FindComponent<EvnobexUpload>().FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("notes", "notes.txt"));
        cut.FindComponent<EvnobexUpload>().FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "photo.png", contentType: "image/png"));
        cut.WaitForAssertion(() => Assert.Equal(uploads + 1, _bp.Invocations["uploadImage"].Count));
        Assert.Equal(Png, _bp.Invocations["uploadImage"].Last().Arguments[1]);
        Assert.Equal(JsonValueKind.Null, DrawnCrop());
    }

    [Fact]
    public void The_social_frame_previews_the_ad_copy_entered_within_the_formats_limits()
    {
        var cut = OpenPage();
        // 120 letters plus the 25-character tail make 145 characters against the 2200 limit, which
        // gets the warn class.
        var body = new string('a', 120) + " more words after the cut";

        cut.FindAll(".evnobex-bp-property-panel textarea")[0].Input(body);
        Assert.Equal("145 / 2200", cut.FindAll(".evnobex-bp-char-count")[0].FirstChild!.TextContent.Trim());
        Assert.Contains("evnobex-bp-char-warn", cut.FindAll(".evnobex-bp-char-count")[0].ClassName);
        // The fourth text input takes 20 x's, which reaches its limit, so its counter, the fifth
        // one, gets the max class.
        cut.FindAll(".evnobex-bp-property-panel input[type=text]")[3].Input(new string('x', 20));
        Assert.Contains("evnobex-bp-char-max", cut.FindAll(".evnobex-bp-char-count")[4].ClassName);
        cut.FindAll(".evnobex-bp-property-panel input[type=text]")[0].Input("Spring deals");

        // In the Facebook frame the body is cut after 125 characters, the 120 a's and " more",
        // followed by an ellipsis and " See more". The headline and the 20-character button show
        // in full.
        cut.Find("#bp-frame").Change(true);
        Assert.Contains("evnobex-bp-frame-facebook", cut.Find(".evnobex-bp-stage").ClassName);
        Assert.Equal("Outdoor Co.", cut.Find(".evnobex-bp-frame-page-name").TextContent);
        Assert.Equal(new string('a', 120) + " more…" + " See more", cut.Find(".evnobex-bp-frame-body").TextContent);
        Assert.Equal("example.com", cut.Find(".evnobex-bp-frame-cta-domain").TextContent);
        Assert.Equal("Spring deals", cut.Find(".evnobex-bp-frame-cta-headline").TextContent);
        Assert.Equal(new string('x', 20), cut.Find(".evnobex-bp-frame-cta-button").TextContent);

        // Each banner keeps its own copy; the story shows its call to action over the banner.
        cut.FindAll(".evnobex-bp-banner-item")[1].Click();
        // The story banner has its own copy, so its call to action reads "Learn More" rather than
        // the feed banner's 20 x's.
        Assert.Contains("evnobex-bp-frame-layout-story", cut.Find(".evnobex-bp-stage").ClassName);
        Assert.Equal("Learn More", cut.Find(".evnobex-bp-frame-story-cta").TextContent);
        Assert.Equal("Ad copy · Instagram Story", cut.Find(".evnobex-bp-property-panel .evnobex-bp-panel-header").TextContent.Trim());

        // The toolbar toggle turns the frame off and the page's bound checkbox follows.
        cut.Find(".evnobex-bp-toolbar-right .evnobex-bp-btn-icon-active").Click();
        // Turning the frame off from the toolbar also unchecks the page's bound #bp-frame
        // checkbox.
        Assert.Empty(cut.FindAll(".evnobex-bp-has-frame"));
        Assert.False(cut.Find("#bp-frame").HasAttribute("checked"));
    }

    [Fact]
    public void An_ai_reply_replaces_the_texts_then_the_images_of_all_selected_banners_and_undo_reverts_each_batch()
    {
        // A key stored in session storage for the OpenAI provider lets the chat send.
        JSInterop.Setup<string?>("sessionStorage.getItem", "evnobex.ai.byok.openai").SetResult("sk-test-12345");
        var cut = OpenPage();
        // The sixth banner is deselected, so both AI batches leave it alone.
        cut.FindAll(".evnobex-bp-banner-checkbox .evnobex-switch-track")[5].Click();
        var before = DrawnTexts();

        cut.Find(".evnobex-bp-toolbar-right button[title^='AI assistant']").Click();
        cut.Find(".evnobex-ai-chat-input").Input("Write a headline");
        cut.Find(".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn").Click();
        // The reply replaces the text on every selected banner. The wait ends once all drawn texts
        // are the same string.
        cut.WaitForAssertion(() => Assert.Single(DrawnTexts().Distinct()));
        var reply = DrawnTexts()[0];
        Assert.NotEqual(before[0], reply);
        Assert.False(cut.Find(".evnobex-bp-toolbar-right button[title='Undo last AI change']").HasAttribute("disabled"));

        // The last mode button switches the chat to images. The generated picture is uploaded
        // once, and every drawn image then uses that id, drawn whole.
        cut.Find(".evnobex-ai-chat-modetoggle button:last-child").Click();
        cut.Find(".evnobex-ai-chat-input").Input("a red sunset");
        cut.Find(".evnobex-ai-chat-sendrow .evnobex-ai-chat-btn").Click();
        cut.WaitForAssertion(() => Assert.Single(Drawn().Where(o => o.GetProperty("type").GetString() == "image").Select(o => o.GetProperty("imageId").GetString()).Distinct()));
        var aiImage = (string)_bp.Invocations["uploadImage"].Last().Arguments[0]!;
        Assert.All(Drawn().Where(o => o.GetProperty("type").GetString() == "image"), o => Assert.Equal(aiImage, o.GetProperty("imageId").GetString()));
        Assert.Equal(JsonValueKind.Null, DrawnCrop());

        var undo = cut.Find(".evnobex-bp-toolbar-right button[title='Undo last AI change']");
        // Undo reverts the newest batch first: the images return to photo and logo with their
        // crops, while the texts stay as the reply. A second undo restores the texts and disables
        // the button.
        undo.Click();
        Assert.Equal(["photo", "logo"], Drawn().Where(o => o.GetProperty("type").GetString() == "image").Select(o => o.GetProperty("imageId").GetString()));
        Assert.Equal(JsonValueKind.Object, DrawnCrop());
        Assert.All(DrawnTexts(), t => Assert.Equal(reply, t));
        cut.Find(".evnobex-bp-toolbar-right button[title='Undo last AI change']").Click();
        Assert.Equal(before, DrawnTexts());
        Assert.True(cut.Find(".evnobex-bp-toolbar-right button[title='Undo last AI change']").HasAttribute("disabled"));

        // The unselected rectangle banner kept its own text all along.
        cut.FindAll(".evnobex-bp-banner-item")[5].Click();
        Assert.Equal("Spring Sale", DrawnTexts()[0]);
    }

    [Fact]
    public void A_closed_ai_panel_is_hidden_so_the_toolbar_under_it_takes_clicks()
    {
        var cut = OpenPage();
        cut.Find(".evnobex-bp-toolbar-right button[title^='AI assistant']").Click();
        // After closing, the panel stays in the markup with the hidden class, and the producer's
        // style sets it to display: none. The download button underneath then takes the click.
        cut.Find(".evnobex-bp-ai-chat-panel .evnobex-ai-chat-close").Click();

        Assert.Contains("evnobex-ai-chat-shell-hidden", cut.Find(".evnobex-bp-ai-chat-panel").ClassList);
        Assert.Contains(cut.FindAll("style"), s => s.TextContent.Contains(".evnobex-bp-ai-chat-panel.evnobex-ai-chat-shell-hidden { display: none; }"));
        cut.Find(".evnobex-bp-toolbar-right .evnobex-bp-btn-secondary").Click();
        Assert.Single(_bp.Invocations["downloadBannersAsZip"]);
    }

    [Fact]
    public async Task Download_saves_one_png_or_a_zip_of_the_selected_banners_and_hands_the_outputs_to_the_page()
    {
        var cut = OpenPage();
        // Body copy typed for the first banner appears in that banner's export row as
        // primary_text.
        cut.FindAll(".evnobex-bp-property-panel textarea")[0].Input("Body copy");

        // With all six selected, download zips them as banners.zip, one Name.png per banner in
        // template order. The page receives six export rows, and the last banner's platform reads
        // None.
        cut.Find(".evnobex-bp-toolbar-right .evnobex-bp-btn-secondary").Click();
        var entries = JsonSerializer.SerializeToElement(_bp.Invocations["downloadBannersAsZip"].Single().Arguments[0]).EnumerateArray().ToList();
        Assert.Equal(BannerExampleTemplate.Sizes.Select(s => s.Name + ".png"), entries.Select(e => e.GetProperty("fileName").GetString()));
        Assert.Equal("banners.zip", _bp.Invocations["downloadBannersAsZip"].Single().Arguments[1]);
        var rows = cut.FindAll("#bp-last-export tr[data-banner]");
        Assert.Equal(6, rows.Count);
        Assert.Equal(["Facebook Feed", "1200×630", "Facebook"], rows[0].QuerySelectorAll("td").Take(3).Select(td => td.TextContent));
        Assert.Equal("primary_text: Body copy", rows[0].QuerySelector(".bp-demo-adcopy")!.TextContent);
        Assert.Equal("None", rows[5].QuerySelectorAll("td")[2].TextContent);

        // The .bpti output carries the banner's layers and the pictures the canvas holds.
        var output = (await cut.InvokeAsync(() => Producer(cut).ExportSelectedBannersAsync())).Banners[0];
        var bpti = BpttSerializer.DeserializeBpti(output.BptiBytes);
        Assert.Equal((1200, 630), (bpti.CanvasWidth, bpti.CanvasHeight));
        Assert.Equal(["logo", "photo"], bpti.Images.Keys.Order());
        Assert.Equal(Png, output.PngBytes);

        // The select-all switch now clears all. With only the third banner selected, download
        // saves one PNG through downloadBlob, named after the banner.
        cut.Find("#bp-orientation").Change("Bottom");
        cut.Find(".evnobex-bp-toolbar-select-switch .evnobex-switch-track").Click();
        cut.FindAll(".evnobex-bp-banner-checkbox .evnobex-switch-track")[2].Click();
        cut.Find(".evnobex-bp-toolbar-right .evnobex-bp-btn-secondary").Click();
        Assert.Equal([Png, "LinkedIn Cover.png", "image/png"], _bp.Invocations["downloadBlob"].Single().Arguments);
    }

    [Fact]
    public void Ordering_reviews_the_selected_banners_and_confirming_hands_them_to_the_page()
    {
        var cut = OpenPage();
        // Deselecting the first banner leaves five to review. Confirming closes the modal and
        // hands the page those five in template order, without any download.
        cut.FindAll(".evnobex-bp-banner-checkbox .evnobex-switch-track")[0].Click();

        cut.Find(".evnobex-bp-toolbar-right .evnobex-bp-btn-primary").Click();
        Assert.Equal("You are ordering 5 banner(s):", cut.Find(".evnobex-bp-modal-subtitle").TextContent);
        Assert.Equal(5, cut.FindAll(".evnobex-bp-review-item").Count);
        cut.Find(".evnobex-bp-modal-footer .evnobex-bp-btn-primary").Click();

        Assert.Empty(cut.FindAll(".evnobex-bp-modal"));
        Assert.Equal("1", cut.Find("#bp-order-count").TextContent);
        Assert.Equal(BannerExampleTemplate.Sizes.Skip(1).Select(s => s.Name), cut.FindAll("#bp-last-order tr[data-banner]").Select(r => r.GetAttribute("data-banner")));
        Assert.Empty(_bp.Invocations["downloadBlob"]);
        Assert.Empty(_bp.Invocations["downloadBannersAsZip"]);
    }

    [Fact]
    public void The_host_exports_the_selected_banners_without_a_download()
    {
        var cut = OpenPage();

        // The third option button exports every selected banner for the page: one
        // exportBannerAsPng call each, six rows, and no zip.
        cut.FindAll(".bp-demo-options .evnobex-button")[2].Click();

        Assert.Contains("ExportSelectedBannersAsync", cut.Find("h3 small").TextContent);
        Assert.Equal(6, cut.FindAll("#bp-last-export tr[data-banner]").Count);
        Assert.Equal(6, _bp.Invocations["exportBannerAsPng"].Count);
        Assert.Empty(_bp.Invocations["downloadBannersAsZip"]);
    }

    [Fact]
    public void On_a_tablet_the_file_sheet_resets_the_active_banner_to_the_template_and_clears_its_ad_copy()
    {
        var cut = OpenPage();
        // Switching to Tablet replaces the side panels with the mobile toolbar and its sheets.
        cut.Find("#bp-device").Change("Tablet");
        Assert.NotEmpty(cut.FindAll(".evnobex-bp-mobile-toolbar"));
        Select(cut, "text");
        // The first toolbar button opens the properties sheet. A committed text edit is drawn, and
        // after deselecting, the same sheet edits the ad copy.
        cut.FindAll(".evnobex-bp-mobile-toolbar-btn")[0].Click();
        cut.Find(".evnobex-bp-sheet-body textarea").Input("Edited");
        cut.Find(".evnobex-bp-sheet-body textarea").Change("Edited");
        Assert.Equal("Edited", DrawnTexts()[0]);
        cut.InvokeAsync(() => Producer(cut).OnObjectDeselected());
        cut.Find(".evnobex-bp-sheet-body input[type=text]").Input("Headline");

        // The fourth button opens the file sheet. Reset puts the active banner back to the
        // template text and empties its ad copy fields.
        cut.FindAll(".evnobex-bp-mobile-toolbar-btn")[3].Click();
        cut.FindAll(".evnobex-bp-sheet-body .evnobex-bp-btn-full").First(b => b.TextContent.Contains("Reset")).Click();

        Assert.Equal("Spring Sale", DrawnTexts()[0]);
        cut.FindAll(".evnobex-bp-mobile-toolbar-btn")[0].Click();
        Assert.All(cut.FindAll(".evnobex-bp-sheet-body input[type=text]"), i => Assert.Equal("", i.GetAttribute("value")));
    }

    [Fact]
    public void The_banner_list_goes_below_the_canvas_and_the_producer_fills_the_window_in_fullscreen()
    {
        var cut = OpenPage();
        // By default the banner list is vertical, to the left of the canvas. Orientation Bottom
        // moves it below the canvas as a horizontal list.
        Assert.NotNull(cut.Find(".evnobex-bp-content-left .evnobex-bp-banner-list-vertical"));

        cut.Find("#bp-orientation").Change("Bottom");
        Assert.NotNull(cut.Find(".evnobex-bp-content-bottom .evnobex-bp-banner-list-horizontal"));
        Assert.Empty(cut.FindAll(".evnobex-bp-banner-list-vertical"));

        // The Fullscreen button toggles the fullscreen class on the producer's root element.
        cut.Find(".evnobex-bp-toolbar-right button[title='Fullscreen']").Click();
        Assert.Contains("evnobex-bp-fullscreen", cut.Find(".evnobex-bp").ClassName);
        cut.Find(".evnobex-bp-toolbar-right button[title='Fullscreen']").Click();
        Assert.DoesNotContain("evnobex-bp-fullscreen", cut.Find(".evnobex-bp").ClassName);
    }

    /// <summary>The example's wwwroot, where the page's library pictures live.</summary>
    internal sealed class ExampleWebRoot : IWebHostEnvironment
    {
        /// <summary>
        /// Walks up from the test output folder to the first directory that holds an example
        /// folder, then points the web root at the example app's wwwroot.
        /// </summary>
        public ExampleWebRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "example"))) dir = dir.Parent!;
            WebRootPath = Path.Combine(dir.FullName, "example", "QualaRix.Example", "wwwroot");
            WebRootFileProvider = new PhysicalFileProvider(WebRootPath);
        }

        public string WebRootPath { get; set; }
        public IFileProvider WebRootFileProvider { get; set; }
        public string ApplicationName { get; set; } = "QualaRix.Example";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = "";
        public string EnvironmentName { get; set; } = "Development";
    }
}
