/*
 * Tests the image library component: picking in single and multiple mode, confirm and cancel,
 * per-image and zip downloads, and the fullscreen and download switches. The constructor mocks the
 * library's script module so every `fetchImageAsBytes` call returns [1, 2, 3]. Downloads are
 * checked through the recorded `downloadBlob` calls. Options are changed between steps by
 * re-rendering the same component with new parameters.
 */
using System.IO.Compression;
using Bunit;
using Evnobex.Components.Tools;

namespace QualaRix.Tests.Banner;

/// <summary>The shared image library: picking, confirming, cancelling, downloads and fullscreen.</summary>
public class ImageLibraryTests : BunitContext
{
    const string Module = "./_content/QualaRix/js/evnobexImageLibrary.js";
    readonly BunitJSModuleInterop _module;
    /// <summary>
    /// Two items share the name "Photo" and the file name photo.jpg, and the last has no name at
    /// all. Together they cover the displayed names, file names taken from the URL and renamed
    /// duplicates in the zip.
    /// </summary>
    readonly List<ImageLibraryItem> _items =
    [
        new() { Name = "Beach", Url = "banner/beach.svg", Width = 800, Height = 600 },
        new() { Name = "Photo", Url = "https://images.example/a/photo.jpg?size=large" },
        new() { Name = "Photo", Url = "https://images.example/b/photo.jpg" },
        new() { Url = "https://images.example/c/city.png" },
    ];

    public ImageLibraryTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        _module = JSInterop.SetupModule(Module);
        _module.Setup<byte[]>("fetchImageAsBytes", _ => true).SetResult([1, 2, 3]);
    }

    /// <summary>
    /// Lists the names of the selected items in page order; an unnamed item gives an empty string.
    /// </summary>
    List<string> Picked(IRenderedComponent<EvnobexImageLibrary> cut) =>
        cut.FindAll(".evnobex-il-item-selected .evnobex-il-item-name").Select(e => e.TextContent).ToList();

    [Fact]
    public void Single_mode_keeps_one_pick_multiple_mode_toggles_and_confirm_hands_over_the_picks_in_order()
    {
        ImageLibrarySelection? chosen = null;
        var cut = Render<EvnobexImageLibrary>(p => p.Add(x => x.Items, _items).Add(x => x.OnImageChosen, s => chosen = s));
        Assert.Equal("0 of 4 selected", cut.Find(".evnobex-il-count").TextContent);
        // With nothing picked, the confirm button is disabled and shows the default "Select" text.
        Assert.True(cut.Find(".evnobex-il-btn-primary").HasAttribute("disabled"));
        Assert.Equal("Select", cut.Find(".evnobex-il-btn-primary").TextContent);

        cut.FindAll(".evnobex-il-item")[0].Click();
        // In single mode the second click replaces the first pick; the unnamed fourth item shows
        // as "".
        cut.FindAll(".evnobex-il-item")[3].Click();
        Assert.Equal([""], Picked(cut));
        // Clicking the picked item again drops it.
        cut.FindAll(".evnobex-il-item")[3].Click();
        Assert.Empty(Picked(cut));

        // The re-render switches to multiple mode and renames the confirm button.
        cut.Render(p => p.Add(x => x.SelectionMode, ImageLibrarySelectionMode.Multiple).Add(x => x.ConfirmButtonText, "Use images"));
        cut.FindAll(".evnobex-il-item")[2].Click();
        cut.FindAll(".evnobex-il-item")[0].Click();
        Assert.Equal("2 of 4 selected", cut.Find(".evnobex-il-count").TextContent);
        cut.Find(".evnobex-il-btn-primary").Click();

        // The selection lists items in the order they were clicked, 2 then 0, not in library
        // order; confirming also clears the picks.
        Assert.Equal([_items[2], _items[0]], chosen!.SelectedItems);
        Assert.Equal("0 of 4 selected", cut.Find(".evnobex-il-count").TextContent);
    }

    [Fact]
    public void Cancel_drops_the_picks_and_an_empty_library_says_so()
    {
        var cancels = 0;
        var cut = Render<EvnobexImageLibrary>(p => p.Add(x => x.Items, _items).Add(x => x.OnCancel, () => cancels++));
        cut.FindAll(".evnobex-il-item")[1].Click();

        // Cancel is found by its text because the footer's button order changes with the download
        // switches.
        cut.FindAll(".evnobex-il-footer .evnobex-il-btn").First(b => b.TextContent == "Cancel").Click();

        Assert.Equal(1, cancels);
        Assert.Empty(Picked(cut));
        // An empty item list replaces the grid with a message.
        cut.Render(p => p.Add(x => x.Items, []));
        Assert.Equal("No images in the library.", cut.Find(".evnobex-il-empty").TextContent);
    }

    [Fact]
    public void Download_saves_each_pick_under_its_name_and_the_zip_holds_them_all_with_distinct_names()
    {
        var cut = Render<EvnobexImageLibrary>(p => p.Add(x => x.Items, _items).Add(x => x.SelectionMode, ImageLibrarySelectionMode.Multiple));
        // Picks items 1 to 3: both Photos and the unnamed city image.
        for (var i = 1; i < 4; i++) cut.FindAll(".evnobex-il-item")[i].Click();

        // The first footer button fetches each pick by URL, then saves it under its item name plus
        // the URL's extension, with the query dropped ("Photo.jpg"), or under the URL's file name
        // when unnamed ("city.png").
        cut.FindAll(".evnobex-il-footer .evnobex-il-btn")[0].Click();
        Assert.Equal(["https://images.example/a/photo.jpg?size=large", "https://images.example/b/photo.jpg", "https://images.example/c/city.png"],
            _module.Invocations["fetchImageAsBytes"].Select(i => i.Arguments[0]));
        Assert.Equal(["Photo.jpg", "Photo.jpg", "city.png"], _module.Invocations["downloadBlob"].Select(i => i.Arguments[1]));

        // The second footer button zips every pick; a repeated name gets a counter, so the second
        // "Photo.jpg" becomes "Photo (2).jpg".
        cut.FindAll(".evnobex-il-footer .evnobex-il-btn")[1].Click();
        var zip = _module.Invocations["downloadBlob"].Last();
        Assert.Equal(["images.zip", "application/zip"], zip.Arguments.Skip(1));
        using var archive = new ZipArchive(new MemoryStream((byte[])zip.Arguments[0]!));
        Assert.Equal(["Photo.jpg", "Photo (2).jpg", "city.png"], archive.Entries.Select(e => e.FullName));
        using var entry = new MemoryStream();
        archive.Entries[2].Open().CopyTo(entry);
        // Each zip entry holds the bytes the mocked fetch returned.
        Assert.Equal(new byte[] { 1, 2, 3 }, entry.ToArray());
    }

    [Fact]
    public void Fullscreen_and_the_download_buttons_follow_their_switches()
    {
        var cut = Render<EvnobexImageLibrary>(p => p.Add(x => x.Items, _items));
        // The first toolbar button toggles the fullscreen class on and off.
        cut.Find(".evnobex-il-toolbar button").Click();
        Assert.Contains("evnobex-il-fullscreen", cut.Find(".evnobex-il").ClassName);
        cut.Find(".evnobex-il-toolbar button").Click();
        Assert.DoesNotContain("evnobex-il-fullscreen", cut.Find(".evnobex-il").ClassName);

        // With all three switches off, the toolbar is empty and the footer keeps only Cancel and
        // the confirm button.
        cut.Render(p => p.Add(x => x.EnableDownload, false).Add(x => x.EnableZipDownload, false).Add(x => x.EnableFullScreen, false));
        Assert.Empty(cut.FindAll(".evnobex-il-toolbar button"));
        Assert.Equal(["Cancel", "Select"], cut.FindAll(".evnobex-il-footer .evnobex-il-btn").Select(b => b.TextContent));
    }
}
