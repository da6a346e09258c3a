using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evnobex.Components.Tools;

/// <summary>
/// Reads and writes .bptl (QualaRix landing-page project) files.
///
/// .bptl structure (ZIP):
///   project.json              - the LandingPageProject, camelCase JSON
/// </summary>
public static class BptlSerializer
{
    private const string ProjectEntry = "project.json";

    /// <summary>
    /// Null properties are left out when writing; on reading they keep each class's default, which
    /// is null for every nullable model property.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static byte[] Serialize(LandingPageProject project)
    {
        using var ms = new MemoryStream();
        // The archive must be disposed before ToArray: its directory is written on dispose.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            var entry = zip.CreateEntry(ProjectEntry, CompressionLevel.Optimal);
            using var stream = entry.Open();
            JsonSerializer.Serialize(stream, project, Options);
        }
        return ms.ToArray();
    }

    /// <summary>The project in a .bptl file, or null when the bytes are not one.</summary>
    public static LandingPageProject? DeserializeProject(byte[] data)
    {
        try
        {
            using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
            var entry = zip.GetEntry(ProjectEntry);
            if (entry == null) return null;
            using var stream = entry.Open();
            return JsonSerializer.Deserialize<LandingPageProject>(stream, Options);
        }
        catch (Exception ex) when (ex is InvalidDataException or JsonException or NotSupportedException)
        {
            return null;
        }
    }
}
