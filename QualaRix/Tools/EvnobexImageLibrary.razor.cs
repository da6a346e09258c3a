using System.IO.Compression;
using Evnobex.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Evnobex.Components.Tools;

/// <summary>
/// A grid of the images a host offers, to pick one (or several) and hand the choice back; the picked
/// images can also be downloaded one by one or as a ZIP file.
/// </summary>
public partial class EvnobexImageLibrary : ComponentBase
{
    [CascadingParameter] public EvnobexRootComponentBase? EvnobexAppState { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public List<ImageLibraryItem> Items { get; set; } = new();
    /// <summary>CSS height of the library.</summary>
    [Parameter] public string Height { get; set; } = "400px";
    [Parameter] public ImageLibrarySelectionMode SelectionMode { get; set; }
    [Parameter] public bool EnableDownload { get; set; } = true;
    [Parameter] public bool EnableZipDownload { get; set; } = true;
    [Parameter] public bool EnableFullScreen { get; set; } = true;
    /// <summary>Text of the confirm button; "Select" when not set.</summary>
    [Parameter] public string? ConfirmButtonText { get; set; }
    [Parameter] public EventCallback<ImageLibrarySelection> OnImageChosen { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    private readonly List<ImageLibraryItem> _selected = new();
    private bool _isFullScreen;
    private bool _isDownloading;

    private string L(string key, string fallback) => EvnobexAppState?.T(key) ?? fallback;

    /// <summary>Single mode keeps only the clicked image; multiple mode adds or removes it.</summary>
    private void ToggleItem(ImageLibraryItem item)
    {
        if (_selected.Remove(item)) return;
        if (SelectionMode == ImageLibrarySelectionMode.Single) _selected.Clear();
        _selected.Add(item);
    }

    private async Task Confirm()
    {
        var selection = new ImageLibrarySelection { SelectedItems = new List<ImageLibraryItem>(_selected) };
        _selected.Clear();
        await OnImageChosen.InvokeAsync(selection);
    }

    private async Task Cancel()
    {
        _selected.Clear();
        await OnCancel.InvokeAsync();
    }

    private void ToggleFullScreen() => _isFullScreen = !_isFullScreen;

    private async Task DownloadSelected()
    {
        await WithModule(async module =>
        {
            foreach (var item in _selected.ToList())
            {
                var bytes = await module.InvokeAsync<byte[]>("fetchImageAsBytes", item.Url);
                await module.InvokeVoidAsync("downloadBlob", bytes, FileNameOf(item), "application/octet-stream");
            }
        });
    }

    /// <summary>One ZIP file with the picked images; a repeated file name gets " (2)", " (3)", ... before its extension.</summary>
    private async Task DownloadSelectedAsZip()
    {
        await WithModule(async module =>
        {
            using var zipStream = new MemoryStream();
            using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in _selected.ToList())
                {
                    var bytes = await module.InvokeAsync<byte[]>("fetchImageAsBytes", item.Url);
                    var fileName = FileNameOf(item);
                    var name = fileName;
                    for (var n = 2; !used.Add(name); n++)
                        name = $"{Path.GetFileNameWithoutExtension(fileName)} ({n}){Path.GetExtension(fileName)}";
                    using var entry = zip.CreateEntry(name).Open();
                    entry.Write(bytes);
                }
            }
            await module.InvokeVoidAsync("downloadBlob", zipStream.ToArray(), "images.zip", "application/zip");
        });
    }

    private async Task WithModule(Func<IJSObjectReference, Task> work)
    {
        _isDownloading = true;
        var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/QualaRix/js/evnobexImageLibrary.js");
        try
        {
            await work(module);
        }
        finally
        {
            _isDownloading = false;
            await module.DisposeAsync();
        }
    }

    /// <summary>The item's name (else the URL's file name) with the extension of the URL's file name.</summary>
    private static string FileNameOf(ImageLibraryItem item)
    {
        var path = Uri.TryCreate(item.Url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : item.Url.Split('?', '#')[0];
        var fileName = Path.GetFileName(path);
        var name = string.IsNullOrWhiteSpace(item.Name) ? Path.GetFileNameWithoutExtension(fileName) : item.Name;
        return (string.IsNullOrWhiteSpace(name) ? "image" : name) + Path.GetExtension(fileName);
    }
}
