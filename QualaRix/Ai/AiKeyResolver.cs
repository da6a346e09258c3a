using Evnobex.Ai.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Evnobex.Components.Ai;

    /// <summary>
    /// Resolves AI clients for each capability slot the host has surfaced.
    /// Walks the per-instance + cascaded keys looking for a vendor that
    /// supports the slot; falls back to a server-side singleton when one
    /// exists. Returns the resulting clients plus the vendor identity
    /// for each slot so the panel can show "Ready (your Claude) /
    /// vision: Claude / images: Host" etc.
    /// </summary>
    public static class AiKeyResolver
    {
        /// <summary>Known first-party vendor names, in preference order. Used when the host supplies multiple keys and we need a deterministic pick.</summary>
        public static readonly IReadOnlyList<string> KnownVendors = new[] { "Claude", "OpenAI", "Gemini" };

        /// <summary>
        /// Pure resolution result: each capability slot gets a vendor (or null) plus display + source labels.
        /// </summary>
        public sealed record Result(
            ITextAiClient? TextClient,
            string? TextVendor,
            string? TextDisplay,
            string? TextSource,
            IVisionAiClient? VisionClient,
            string? VisionVendor,
            string? VisionDisplay,
            string? VisionSource,
            IImageGenAiClient? ImageClient,
            string? ImageVendor,
            string? ImageDisplay,
            string? ImageSource,
            IReadOnlyDictionary<string, string> ResolvedKeys);

        /// <summary>
        /// Resolve each capability for the panel. Per-instance keys take
        /// precedence over cascaded keys; sessionStorage-stashed user
        /// keys come ahead of server-side host registrations.
        /// </summary>
        public static async Task<Result> ResolveAsync(
            IServiceProvider services,
            IJSRuntime js,
            EvnobexAiVendorKeys? perInstance,
            EvnobexAiVendorKeys? cascaded,
            AiCapabilities want,
            Func<string, string, string> localize)
        {
            // Proxy mode — when the host registered the proxy fayade
            // (EvnobexAiProxyExtensions.AddEvnobexAiProxy), pull active vendors +
            // per-capability committed defaults from the server and bind
            // sigil-only clients for whatever's active. No API keys ever
            // flow through this path; every vendor call routes through
            // the server's IEvnobexAiFayade.
            if (services.GetService<IEvnobexAiProxyMarker>() is not null)
            {
                // Proxy mode returns before any per-instance, cascaded or sessionStorage key is
                // read, so keys passed in are ignored whenever the proxy marker is registered.
                return await ResolveViaProxyAsync(services, js, want, localize);
            }

            // ToDictionary throws on two factories whose ProviderName differs only by case, since
            // the comparer is case-insensitive.
            var factories = services.GetServices<IAiClientFactory>()
                .ToDictionary(f => f.ProviderName, StringComparer.OrdinalIgnoreCase);

            var wantText = want.HasFlag(AiCapabilities.Text);
            var wantVision = want.HasFlag(AiCapabilities.Vision);
            var wantImage = want.HasFlag(AiCapabilities.ImageGen);

            ITextAiClient? text = null;
            IVisionAiClient? vision = null;
            IImageGenAiClient? image = null;
            string? textVendor = null, textDisplay = null, textSource = null;
            string? visionVendor = null, visionDisplay = null, visionSource = null;
            string? imageVendor = null, imageDisplay = null, imageSource = null;
            var resolvedKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Iteration order is KnownVendors order, so for each slot the first vendor with a key
            // whose factory supports it wins. A vendor with no registered factory is skipped even
            // if a key exists for it.
            foreach (var vendor in KnownVendors)
            {
                if (!factories.TryGetValue(vendor, out var factory)) continue;

                string? key = null;
                string? source = null;

                // Whitespace-only keys count as absent at every tier, so they fall through to the
                // next source instead of producing a client.
                var pi = perInstance?.GetKey(vendor);
                if (!string.IsNullOrWhiteSpace(pi))
                {
                    key = pi;
                    // Per-instance and cascaded keys share the same "via host" label, so the panel
                    // cannot tell them apart.
                    source = localize("EvnobexAiChat_KeySource_Host", "via host");
                }
                if (key is null)
                {
                    var cas = cascaded?.GetKey(vendor);
                    if (!string.IsNullOrWhiteSpace(cas))
                    {
                        key = cas;
                        source = localize("EvnobexAiChat_KeySource_Host", "via host");
                    }
                }
                if (key is null)
                {
                    // This JS interop call runs once per vendor that has a factory and no host
                    // key, even if every wanted slot is already filled.
                    var ss = await ReadSessionStorageKeyAsync(js, vendor);
                    if (!string.IsNullOrWhiteSpace(ss))
                    {
                        key = ss;
                        source = localize("EvnobexAiChat_KeySource_You", "via you");
                    }
                }
                // A vendor with no key at any tier is left out of ResolvedKeys and can fill no
                // slot.
                if (key is null) continue;
                // The key is recorded even if this vendor ends up serving no slot, so ResolvedKeys
                // lists every vendor that has a key, not only the vendors in use.
                resolvedKeys[vendor] = key;

                if (wantText && text is null && factory.SupportsText)
                {
                    // A factory may return null. The slot then stays open for a later vendor or
                    // for the server fallback.
                    text = factory.CreateTextClient(key);
                    if (text is not null) { textVendor = factory.ProviderName; textDisplay = factory.DisplayName; textSource = source; }
                }
                if (wantVision && vision is null && factory.SupportsVision)
                {
                    vision = factory.CreateVisionClient(key);
                    if (vision is not null) { visionVendor = factory.ProviderName; visionDisplay = factory.DisplayName; visionSource = source; }
                }
                if (wantImage && image is null && factory.SupportsImageGen)
                {
                    image = factory.CreateImageGenClient(key);
                    if (image is not null) { imageVendor = factory.ProviderName; imageDisplay = factory.DisplayName; imageSource = source; }
                }
            }

            // Server-side singleton fallback for any unsatisfied slot.
            var availability = services.GetService<IAiAvailability>();
            var hostLabel = localize("EvnobexAiChat_HostConfigured", "Host");
            var serverSource = localize("EvnobexAiChat_KeySource_Server", "via server");

            // Runs only for slots no keyed vendor filled. A keyed client therefore always outranks
            // a server-registered one.
            if (wantText && text is null)
            {
                text = services.GetService<ITextAiClient>();
                if (text is not null)
                {
                    var v = availability?.GetProviderFor(AiCapability.Text);
                    // When availability names no provider, or names one with no factory, the
                    // vendor stays null and the display falls back to the generic host label.
                    if (v is not null && factories.TryGetValue(v, out var f)) { textVendor = f.ProviderName; textDisplay = f.DisplayName; }
                    else textDisplay = hostLabel;
                    textSource = serverSource;
                }
            }
            if (wantVision && vision is null)
            {
                vision = services.GetService<IVisionAiClient>();
                if (vision is not null)
                {
                    var v = availability?.GetProviderFor(AiCapability.Vision);
                    if (v is not null && factories.TryGetValue(v, out var f)) { visionVendor = f.ProviderName; visionDisplay = f.DisplayName; }
                    else visionDisplay = hostLabel;
                    visionSource = serverSource;
                }
            }
            if (wantImage && image is null)
            {
                image = services.GetService<IImageGenAiClient>();
                if (image is not null)
                {
                    var v = availability?.GetProviderFor(AiCapability.ImageGen);
                    if (v is not null && factories.TryGetValue(v, out var f)) { imageVendor = f.ProviderName; imageDisplay = f.DisplayName; }
                    else imageDisplay = hostLabel;
                    imageSource = serverSource;
                }
            }

            // A slot that was not wanted, or could not be filled, comes back with null client,
            // vendor, display and source.
            return new Result(text, textVendor, textDisplay, textSource,
                              vision, visionVendor, visionDisplay, visionSource,
                              image, imageVendor, imageDisplay, imageSource,
                              resolvedKeys);
        }

        /// <summary>
        /// Resolve with only the host's configured keys (no per-instance keys).
        /// </summary>
        public static Task<Result> ResolveAsync(
            IServiceProvider services,
            IJSRuntime js,
            AiCapabilities capability,
            Func<string, string, string> L,
            EvnobexAiVendorKeys? config = null)
            => ResolveAsync(services, js, null, config, capability, L);

        /// <summary>
        /// Proxy-mode resolution. Pulls the server's authStatus and
        /// instantiates the matching client-side sigil driver for each
        /// active vendor; the drivers route every call through the
        /// host's EvnobexAiFayade. No keys, no localStorage, no
        /// sessionStorage — committed defaults are server-only.
        /// </summary>
        private static async Task<Result> ResolveViaProxyAsync(
            IServiceProvider services,
            IJSRuntime js,
            AiCapabilities want,
            Func<string, string, string> localize)
        {
            ProxyAuthStatus? status = null;
            try
            {
                // Every failure in the import or the authStatus call is swallowed, so status stays
                // null and the result below comes back empty.
                var module = await js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/QualaRix.AI/js/evnobexAi.js");
                // The module is disposed even when authStatus throws. A disposal failure is
                // ignored so it cannot replace the real result.
                try { status = await module.InvokeAsync<ProxyAuthStatus>("authStatus"); }
                finally { try { await module.DisposeAsync(); } catch { } }
            }
            catch { /* tolerate */ }

            var factories = services.GetServices<IAiClientFactory>()
                .ToDictionary(f => f.ProviderName, StringComparer.OrdinalIgnoreCase);

            // Build a dictionary of pseudo-keys per vendor (just `<proxy>`
            // marker so the BYOK-vs-server label code in the panel chip
            // works the same way; the actual driver doesn't read the key).
            var resolvedKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // This one label is the source for every proxied slot.
            var hostLabel = localize("EvnobexAiChat_KeySource_Proxy", "via proxy");

            // When the proxy is inactive or unreachable, every slot is null and ResolvedKeys is
            // empty.
            if (status is null || !status.Active)
                return new Result(null, null, null, null,
                                  null, null, null, null,
                                  null, null, null, null,
                                  resolvedKeys);

            ITextAiClient? text = null;
            string? textVendor = null, textDisplay = null, textSource = null;
            if (want.HasFlag(AiCapabilities.Text) && !string.IsNullOrEmpty(status.Text))
            {
                // The server's committed vendor only labels the slot. The client itself is
                // whatever ITextAiClient the container holds.
                text = services.GetService<ITextAiClient>();
                if (text is not null)
                {
                    textVendor = status.Text;
                    // An active vendor with no local factory shows its raw server name, for
                    // example "Gemini" when only Claude and OpenAI factories are registered.
                    textDisplay = factories.TryGetValue(status.Text, out var f) ? f.DisplayName : status.Text;
                    textSource = hostLabel;
                }
            }

            IVisionAiClient? vision = null;
            string? visionVendor = null, visionDisplay = null, visionSource = null;
            if (want.HasFlag(AiCapabilities.Vision) && !string.IsNullOrEmpty(status.Vision))
            {
                vision = services.GetService<IVisionAiClient>();
                if (vision is not null)
                {
                    visionVendor = status.Vision;
                    visionDisplay = factories.TryGetValue(status.Vision, out var f) ? f.DisplayName : status.Vision;
                    visionSource = hostLabel;
                }
            }

            IImageGenAiClient? image = null;
            string? imageVendor = null, imageDisplay = null, imageSource = null;
            if (want.HasFlag(AiCapabilities.ImageGen) && !string.IsNullOrEmpty(status.Image))
            {
                image = services.GetService<IImageGenAiClient>();
                if (image is not null)
                {
                    imageVendor = status.Image;
                    imageDisplay = factories.TryGetValue(status.Image, out var f) ? f.DisplayName : status.Image;
                    imageSource = hostLabel;
                }
            }

            // Stuff a <proxy> marker into ResolvedKeys for every active
            // vendor so the panel's per-capability source-chip generator
            // has something to pluck from even though no real key was
            // read client-side.
            if (status.Vendors is not null)
                foreach (var v in status.Vendors) resolvedKeys[v] = "<proxy>";

            return new Result(text, textVendor, textDisplay, textSource,
                              vision, visionVendor, visionDisplay, visionSource,
                              image, imageVendor, imageDisplay, imageSource,
                              resolvedKeys);
        }

        /// <summary>
        /// Filled by JS interop deserialization of the authStatus reply. Text, Vision and Image
        /// name the server's committed vendor per capability. Null or empty means that slot stays
        /// unfilled.
        /// </summary>
        private sealed class ProxyAuthStatus
        {
            public bool Active { get; set; }
            public List<string>? Vendors { get; set; }
            public string? Text { get; set; }
            public string? Vision { get; set; }
            public string? Image { get; set; }
        }

        /// <summary>
        /// The storage key is the lowercased vendor name with the evnobex.ai.byok. prefix, for example
        /// "evnobex.ai.byok.claude" for "Claude". Reads and writes must build it the same way.
        /// </summary>
        public static async Task<string?> ReadSessionStorageKeyAsync(IJSRuntime js, string vendor)
        {
            try { return await js.InvokeAsync<string?>("sessionStorage.getItem", "evnobex.ai.byok." + vendor.ToLowerInvariant()); }
            catch { return null; } // SSR or no sessionStorage available
        }

        /// <summary>
        /// Errors are swallowed, so a failed write is silent and the next read simply returns null.
        /// </summary>
        public static async Task WriteSessionStorageKeyAsync(IJSRuntime js, string vendor, string apiKey)
        {
            try { await js.InvokeVoidAsync("sessionStorage.setItem", "evnobex.ai.byok." + vendor.ToLowerInvariant(), apiKey); }
            catch { /* SSR — ignore */ }
        }
    }
