using Evnobex.Ai.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Evnobex.Components.Ai;

    /// <summary>
    /// Cascading-dropdown data layer for the three-row AI block.
    /// Pure data — in proxy mode asks the server for the model list
    /// through the <c>evnobexAi.js</c> module, and otherwise (or when that
    /// call fails) falls back to a small hardcoded list per
    /// (vendor, capability).
    /// </summary>
    internal static class AiModelCatalog
    {
        /// <summary>
        /// Get all known models for a given vendor + capability. In proxy
        /// mode tries the server's model list first, then falls back to
        /// <see cref="Fallback"/>.
        /// </summary>
        public static async Task<IReadOnlyList<string>> GetModelsForAsync(
            IServiceProvider services,
            IJSRuntime js,
            string vendor,
            AiCapability capability,
            CancellationToken ct = default)
        {
            // Proxy mode — there is no key in the browser, so ask the
            // server for the model list through the proxy module.
            if (services.GetService<IEvnobexAiProxyMarker>() is not null)
            {
                // Any interop failure or cancellation during the server lookup lands on the
                // hardcoded fallback. A caller's cancellation therefore still returns a list
                // rather than throwing.
                try
                {
                    var module = await js.InvokeAsync<IJSObjectReference>(
                        "import", ct, "./_content/QualaRix.AI/js/evnobexAi.js");
                    try
                    {
                        var resp = await module.InvokeAsync<ProxyModelsResponse?>(
                            "listModels", ct, vendor, capability.ToString());
                        // An empty server list counts as a miss, so the fallback is used instead
                        // of showing no models.
                        if (resp is { Ok: true, Models.Count: > 0 })
                            return resp.Models;
                    }
                    finally { try { await module.DisposeAsync(); } catch { } }
                }
                catch { /* tolerate */ }
            }

            return Fallback(vendor, capability);
        }

        /// <summary>
        /// Hardcoded fallback model lists per (vendor, capability).
        /// Used whenever no server-provided list is available.
        /// </summary>
        public static IReadOnlyList<string> Fallback(string vendor, AiCapability capability)
        {
            // Vendor matching ignores case. The capability has to match exactly.
            switch (vendor.ToLowerInvariant(), capability)
            {
                case ("claude", AiCapability.Text):
                    return new[] { "claude-opus-4-7", "claude-sonnet-4-6", "claude-haiku-4-5" };
                case ("claude", AiCapability.Vision):
                    // Every current Claude model carries vision; mirror the text list.
                    return new[] { "claude-opus-4-7", "claude-sonnet-4-6", "claude-haiku-4-5" };
                case ("openai", AiCapability.Text):
                    return new[] { "gpt-4o", "gpt-4o-mini", "o3-mini" };
                case ("openai", AiCapability.Vision):
                    return new[] { "gpt-4o", "gpt-4o-mini" };
                // ImageGen cases exist only for OpenAI and Gemini, so a Claude image request gets
                // the empty default.
                case ("openai", AiCapability.ImageGen):
                    return new[] { "gpt-image-1" };
                case ("gemini", AiCapability.Text):
                    return new[] { "gemini-2.5-pro", "gemini-2.5-flash" };
                case ("gemini", AiCapability.Vision):
                    return new[] { "gemini-2.5-pro", "gemini-2.5-flash" };
                case ("gemini", AiCapability.ImageGen):
                    return new[] { "gemini-2.5-flash-image" };
                // Unknown vendors or pairs return an empty array, never null.
                default:
                    return Array.Empty<string>();
            }
        }

        /// <summary>
        /// ErrorMessage is deserialized but never read. Only Ok and a non-empty Models decide the
        /// result.
        /// </summary>
        private sealed class ProxyModelsResponse
        {
            public bool Ok { get; set; }
            public List<string> Models { get; set; } = new();
            public string? ErrorMessage { get; set; }
        }
    }
