/*
 * Exercises the dialogue component and its demo, the upload component and its demo, and the MIME
 * checker behind uploads. Dialogue tests close the dialogue in each supported way and record the
 * reason passed to OnClose and the value passed to VisibleChanged. Upload tests feed files through
 * bUnit's InputFile helper, or straight into OnChange for a custom file, and then read error
 * texts, previews and list rows. Reading is asynchronous, so those results are awaited with
 * WaitForAssertion. Loose JS interop lets the components' JS calls complete without per-call
 * setup.
 */
using System.IO.Compression;
using System.Text;
using Bunit;
using Evnobex.Components.Common;
using Evnobex.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using QualaRix.Example.Components.Controls;

namespace QualaRix.Tests.Controls;

public class DialogueUploadTests : BunitContext
{
    /// <summary>
    /// The validator test below identifies these 16 bytes as image/png, and the demo lists the file
    /// with that size.
    /// </summary>
    static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52];

    public DialogueUploadTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    // ── Dialogue ───────────────────────────────────────────────────────────────

    [Fact]
    public void Demo_opens_the_dialogue_and_shows_the_reason_it_was_closed_with()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<DialogueDemo>());

        cut.Find(".evnobex-button").Click();
        Assert.Equal(["Cancel", "OK"], cut.FindAll(".evnobex-dialogue-btn").Select(b => b.TextContent));

        // OK closes the dialogue, and the demo prints the reason it received.
        cut.Find(".evnobex-dialogue-btn-ok").Click();
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));
        Assert.Equal("Ok", cut.Find(".dialogue-demo-result").TextContent);
    }

    [Fact]
    public void Each_way_of_closing_gives_its_reason_and_sets_Visible_false()
    {
        var reasons = new List<EvnobexDialogueCloseReason>();
        var visible = new List<bool>();
        var cut = Render<EvnobexDialogue>(p => p
            .Add(d => d.Visible, true)
            .Add(d => d.VisibleChanged, v => visible.Add(v))
            .Add(d => d.OnClose, r => reasons.Add(r.Reason)));

        // Every close sets Visible to false, so the parameter is rendered true again before the
        // next way of closing is tried.
        void Reopen() => cut.Render(p => p.Add(d => d.Visible, true));
        cut.Find(".evnobex-dialogue-close").Click();
        Reopen();
        cut.Find(".evnobex-dialogue").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Reopen();
        cut.Find(".evnobex-dialogue-backdrop").Click();
        Reopen();
        cut.Find(".evnobex-dialogue-btn-cancel").Click();

        Assert.Equal([EvnobexDialogueCloseReason.Close, EvnobexDialogueCloseReason.Escape,
            EvnobexDialogueCloseReason.Backdrop, EvnobexDialogueCloseReason.Cancel], reasons);
        // Each of the four closes reports false once.
        Assert.Equal([false, false, false, false], visible);
        Assert.Empty(cut.FindAll(".evnobex-dialogue"));
    }

    [Fact]
    public void Backdrop_and_Escape_do_nothing_when_turned_off_and_a_non_modal_dialogue_has_no_backdrop()
    {
        var closed = 0;
        var cut = Render<EvnobexDialogue>(p => p
            .Add(d => d.Visible, true)
            .Add(d => d.CloseOnBackdropClick, false)
            .Add(d => d.CloseOnEscape, false)
            .Add(d => d.OnClose, _ => closed++));

        // Modal is on by default here, so the backdrop exists. With both switches off, neither the
        // click nor Escape raises OnClose.
        cut.Find(".evnobex-dialogue-backdrop").Click();
        cut.Find(".evnobex-dialogue").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal(0, closed);
        Assert.NotNull(cut.Find(".evnobex-dialogue"));

        cut.Render(p => p.Add(d => d.Modal, false));
        Assert.Empty(cut.FindAll(".evnobex-dialogue-backdrop"));
    }

    // ── Upload ─────────────────────────────────────────────────────────────────

    [Fact]
    public void Demo_checks_picked_files_previews_an_image_and_renames_and_removes_rows()
    {
        var cut = Render<EvnobexRoot>(p => p.AddChildContent<UploadDemo>());

        // photo.png passes and notes.txt fails on its extension. fake.png claims image/png, but
        // its content matches no known type, so the header check reports application/octet-stream.
        cut.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromBinary(Png, "photo.png", contentType: "image/png"),
            InputFileContent.CreateFromText("plain text", "notes.txt", contentType: "text/plain"),
            InputFileContent.CreateFromText("plain text", "fake.png", contentType: "image/png"));

        // Errors are listed in the order the files were given.
        cut.WaitForAssertion(() => Assert.Equal(
            ["File type '.txt' is not allowed", "File header indicates type 'application/octet-stream' which is not allowed"],
            cut.FindAll(".upload-demo-images .evnobex-upload-error").Select(e => e.TextContent)));
        Assert.StartsWith("data:image/png;base64,", cut.Find(".evnobex-upload-preview img").GetAttribute("src"));
        Assert.Contains("photo.png (16 bytes)", cut.Find(".upload-demo-images-list").TextContent);

        // Double-clicking the first name opens a rename box. The new name is committed on Enter
        // and keeps the original extension, so "holiday" becomes holiday.png.
        cut.Find(".evnobex-upload-file-name").DoubleClick();
        cut.Find(".evnobex-upload-rename-input").Change("holiday");
        cut.Find(".evnobex-upload-rename-input").KeyUp(new KeyboardEventArgs { Key = "Enter" });
        // The second remove button belongs to notes.txt, leaving the photo and fake rows.
        cut.FindAll(".evnobex-upload-remove-btn")[1].Click();

        Assert.Equal(["holiday.png", "fake.png"], cut.FindAll(".upload-demo-images .evnobex-upload-file-name").Select(e => e.TextContent));
        Assert.Equal(2, cut.FindAll(".upload-demo-images-list li").Count);
    }

    [Fact]
    public void Size_extension_and_claimed_type_are_checked_and_rejected_rows_show_no_progress_bar()
    {
        // MaxFileSize is in bytes and is shown with a B unit in the message.
        var cut = Render<EvnobexUpload>(p => p
            .Add(u => u.AllowedExtensions, [".png", ".pdf"])
            .Add(u => u.AllowedMimeTypes, ["image/png"])
            .Add(u => u.MaxFileSize, 10));

        // Each file breaks exactly one rule: 11 bytes exceed 10, .gif is not listed, and
        // application/pdf is not an allowed MIME type even though .pdf is an allowed extension.
        cut.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromBinary(new byte[11], "large.png", contentType: "image/png"),
            InputFileContent.CreateFromBinary(new byte[5], "a.gif", contentType: "image/gif"),
            InputFileContent.CreateFromBinary(new byte[5], "a.pdf", contentType: "application/pdf"));

        Assert.Equal(["File size exceeds maximum of 10 B", "File type '.gif' is not allowed", "MIME type 'application/pdf' is not allowed"],
            cut.FindAll(".evnobex-upload-error").Select(e => e.TextContent));
        Assert.Empty(cut.FindAll(".evnobex-upload-progress"));
    }

    [Fact]
    public void An_image_is_previewed_from_a_browser_stream_that_cannot_seek()
    {
        var cut = Render<EvnobexUpload>();
        var file = new ForwardOnlyFile("photo.png", "image/png", Png);

        // OnChange is invoked directly on the renderer's dispatcher, so the component receives
        // ForwardOnlyFile, which UploadFiles cannot supply.
        cut.InvokeAsync(() => cut.FindComponent<InputFile>().Instance.OnChange.InvokeAsync(new InputFileChangeEventArgs([file])));

        // The preview must equal the full content in base64, so the image was read in one forward
        // pass.
        cut.WaitForAssertion(() => Assert.Equal(
            "data:image/png;base64," + Convert.ToBase64String(Png), cut.Find(".evnobex-upload-preview img").GetAttribute("src")));
        Assert.Empty(cut.FindAll(".evnobex-upload-error"));
    }

    [Fact]
    public async Task The_header_gives_the_type_keeps_zip_based_claims_contradicts_listed_claims_and_is_unknown_otherwise()
    {
        static Task<string?> Verify(byte[] bytes, string claim) => MimeTypeValidator.VerifyMimeType(new MemoryStream(bytes), claim);
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing is what
        // writes the finished archive into the stream before ToArray.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true)) archive.CreateEntry("word/document.xml");
        var webp = Encoding.ASCII.GetBytes("RIFF\0\0\0\0WEBPVP8 ");
        const string docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        // The header outweighs the claim: bytes detected as PNG but claimed as JPEG still report
        // image/png.
        Assert.Equal("image/png", await Verify(Png, "image/jpeg"));
        Assert.Equal("image/webp", await Verify(webp, "image/webp"));
        // A ZIP header with a ZIP-based Office claim keeps the claim; with an unrelated claim it
        // reports application/zip.
        Assert.Equal(docx, await Verify(zip.ToArray(), docx));
        Assert.Equal("application/zip", await Verify(zip.ToArray(), "image/png"));
        // Unknown content claimed as a listed type yields application/octet-stream, while unknown
        // content with an unlisted claim such as text/csv yields null.
        Assert.Equal("application/octet-stream", await Verify(Encoding.ASCII.GetBytes("hello"), "image/png"));
        Assert.Null(await Verify(Encoding.ASCII.GetBytes("a,b\n1,2"), "text/csv"));
        // The image check ignores case.
        Assert.True(MimeTypeValidator.IsImage("IMAGE/svg+xml"));
        Assert.False(MimeTypeValidator.IsImage("application/pdf"));
    }

    /// <summary>A picked file whose stream, like the browser's, reads forward only.</summary>
    sealed class ForwardOnlyFile(string name, string contentType, byte[] content) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Size => content.Length;
        public string ContentType => contentType;
        /// <summary>
        /// Hands out a new forward-only stream on each call and ignores the size limit and the
        /// cancellation token.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) =>
            new ForwardOnlyStream(content);
    }

    sealed class ForwardOnlyStream(byte[] content) : MemoryStream(content)
    {
        public override bool CanSeek => false;
        public override long Seek(long offset, SeekOrigin loc) => throw new NotSupportedException();
        /// <summary>
        /// Reading Position still works; only setting it throws, as Seek does.
        /// </summary>
        public override long Position { get => base.Position; set => throw new NotSupportedException(); }
    }
}
