/*
 * Defines two immutable records. One describes a stored offline map area with its zoom range, tile
 * count, stored size and whether its download finished. The other reports download progress for an
 * area by its id.
 */
namespace Evnobex.Components.Controls;

public record EvnobexOfflineArea(
    string Id,
    string Name,
    string ProviderUrl,
    EvnobexLatLngBounds? Bounds,
    int MinZoom,
    int MaxZoom,
    int TileCount,
    long BytesStored,
    DateTime CreatedAt,
    bool DownloadComplete);

public record EvnobexOfflineDownloadProgress(
    string AreaId,
    int TilesDownloaded,
    int TotalTiles,
    bool Complete,
    string? Error);
