using System;

namespace Evnobex.Components.Ai;

/// <summary>
/// Flags-typed AI capability declaration.
/// </summary>
[Flags]
public enum AiCapabilities
{
    /// <summary>No AI capability required.</summary>
    None = 0,

    /// <summary>Text generation.</summary>
    Text = 1 << 0,

    /// <summary>Image-in / text-out.</summary>
    Vision = 1 << 1,

    /// <summary>Image generation.</summary>
    ImageGen = 1 << 2,

    /// <summary>Convenience: every capability bit set.</summary>
    All = Text | Vision | ImageGen,
}
