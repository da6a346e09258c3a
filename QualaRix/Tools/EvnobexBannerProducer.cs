/*
 * Reverts the most recent AI edit on banner documents. HandleAiUndo pops one undo entry, which is
 * a batch of banner index and JSON snapshot pairs. For each pair it writes the saved text and
 * image fields back onto the matching objects in that banner's resolved document. It then
 * re-renders the active banner, regenerates thumbnails and requests a UI refresh.
 */
#pragma warning disable CA1416

using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Evnobex.Components.Common;

namespace Evnobex.Components.Tools
{
    public partial class EvnobexBannerProducer : EvnobexResponsiveComponentBase, IAsyncDisposable
    {
        public enum AiBannerScope
        {
            ActiveBanner = 0,
            AllSelected = 1,
        }

        public enum AiBannerTarget
        {
            Text = 0,
            Image = 1,
            Both = 2,
        }

        #region AI undo
        async Task HandleAiUndo()
        {
            // An empty stack makes undo a no-op, so no rendering happens either.
            if (_aiUndoStack.Count == 0) return;
            foreach (var item in _aiUndoStack.Pop())
            {
                int bannerIdx = item.Item1;
                string oldJson = item.Item2;
                // An index outside _bannerStates, such as 5 when only 3 banners exist, is skipped
                // instead of throwing.
                if (bannerIdx < 0 || bannerIdx >= _bannerStates.Count) continue;

                using var doc = JsonDocument.Parse(oldJson);
                var oldTexts = new Dictionary<string, string>();
                // A missing id or text becomes an empty string, and a repeated id keeps its last
                // value because the indexer overwrites.
                foreach (var t in doc.RootElement.GetProperty("texts").EnumerateArray())
                    oldTexts[t.GetProperty("id").GetString() ?? ""] = t.GetProperty("text").GetString() ?? "";
                var oldImages = new Dictionary<string, (string imgId, int w, int h, CropRect? crop)>();
                foreach (var im in doc.RootElement.GetProperty("images").EnumerateArray())
                    oldImages[im.GetProperty("id").GetString() ?? ""] =
                        (im.GetProperty("imageId").GetString() ?? "",
                         im.GetProperty("w").GetInt32(),
                         im.GetProperty("h").GetInt32(),
                         im.GetProperty("crop").Deserialize<CropRect>());

                var doc2 = _bannerStates[bannerIdx].ResolvedDocument;
                // Objects are matched by Id.ToString("N"), the 32-digit hex form without hyphens,
                // so snapshot ids must use that format. Objects absent from the snapshot keep
                // their current values.
                foreach (var txt in doc2.Layers.SelectMany(l => l.Objects).OfType<TextObject>())
                    if (oldTexts.TryGetValue(txt.Id.ToString("N"), out var old))
                        txt.Text = old;
                foreach (var img in doc2.Layers.SelectMany(l => l.Objects).OfType<ImageObject>())
                    if (oldImages.TryGetValue(img.Id.ToString("N"), out var old))
                    { img.ImageId = old.imgId; img.SourceWidth = old.w; img.SourceHeight = old.h; img.Crop = old.crop; }
            }
            // Rendering runs once, after every entry is restored, so thumbnails reflect all
            // reverted banners.
            await RenderActiveBanner();
            await GenerateAllThumbnails();
            StateHasChanged();
        }
        #endregion
    }
}
