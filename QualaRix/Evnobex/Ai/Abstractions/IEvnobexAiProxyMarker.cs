namespace Evnobex.Ai.Abstractions;

/// <summary>
/// Marker service registered by a host that runs an AI proxy. When present, the AI components
/// resolve vendors through the proxy's <c>evnobexAi.js</c> module instead of keys in the browser.
/// </summary>
public interface IEvnobexAiProxyMarker
{
}
