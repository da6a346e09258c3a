/*
 * Transforms batches of DataFlowItem records between connectors according to a per-connection
 * mapping configuration. Apply dispatches on the configured mode to one of five behaviours: pass
 * items through unchanged, rebuild each item's metadata from field mappings into a JSON body,
 * render an HTML template per item, tag items with attachment metadata, or collapse the whole
 * batch into a single CSV, XML or JSON export item. GetDefaultMode suggests a mode for a source
 * and target connector pair. PatternMatcher separately turns '*' and '?' filename patterns into
 * anchored, case-insensitive regular expressions.
 */
using QualaRix.DataFlow.Connectors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace QualaRix.DataFlow;

public static class MappingEngine
{
    public static DataFlowItem[] Apply(DataFlowItem[] items, ConnectionMappingConfig config)
    {
        // An empty batch returns before dispatch, so FormatExport never produces an export item
        // for zero rows.
        if (items.Length == 0) return items;

        // Unrecognised modes fall back to pass-through. A null Template becomes empty, which
        // ApplyTemplate treats as a no-op. A missing Format becomes the enum's default value,
        // which is exported as JSON unless that value is Csv or Xml.
        return config.Mode switch
        {
            MappingMode.PassThrough => items,
            MappingMode.FieldMap => ApplyFieldMap(items, config.FieldMappings),
            MappingMode.Template => ApplyTemplate(items, config.Template ?? ""),
            MappingMode.Attachment => ApplyAttachment(items, config.AttachmentFilename),
            MappingMode.FormatExport => ApplyFormatExport(items, config.Format.GetValueOrDefault()),
            _ => items
        };
    }

    /// <summary>
    /// Auto-suggests the best mapping mode for a given source→target pair.
    /// </summary>
    public static MappingMode GetDefaultMode(ConnectorType source, ConnectorType target) => (source, target) switch
    {
        // API → Email: render API response into email via template
        (ConnectorType.Api, ConnectorType.Email) => MappingMode.Template,
        (ConnectorType.Api, ConnectorType.Database) => MappingMode.FieldMap,
        (ConnectorType.Api, ConnectorType.AzureFunction) => MappingMode.PassThrough,

        // Database → Email: render rows into email body via template
        (ConnectorType.Database, ConnectorType.Email) => MappingMode.Template,
        (ConnectorType.Database, ConnectorType.Database) => MappingMode.FieldMap,
        (ConnectorType.Database, ConnectorType.Api) => MappingMode.FieldMap,
        (ConnectorType.Database, ConnectorType.File) => MappingMode.FormatExport,
        (ConnectorType.Database, ConnectorType.FtpSftp) => MappingMode.FormatExport,
        (ConnectorType.Database, ConnectorType.AzureEventHub) => MappingMode.FieldMap,

        // File → Email: attach file
        (ConnectorType.File, ConnectorType.Email) => MappingMode.Attachment,
        (ConnectorType.File, ConnectorType.Database) => MappingMode.FieldMap,
        (ConnectorType.File, ConnectorType.Api) => MappingMode.FieldMap,

        // FTP → Email: attach
        (ConnectorType.FtpSftp, ConnectorType.Email) => MappingMode.Attachment,

        // Webhook → Database/File
        (ConnectorType.Webhook, ConnectorType.Database) => MappingMode.FieldMap,
        (ConnectorType.Webhook, ConnectorType.File) => MappingMode.FormatExport,

        // Kafka/EventHub → Database
        (ConnectorType.Kafka, ConnectorType.Database) => MappingMode.FieldMap,
        (ConnectorType.AzureEventHub, ConnectorType.Database) => MappingMode.FieldMap,

        // Function → API callback
        (ConnectorType.AzureFunction, ConnectorType.Api) => MappingMode.PassThrough,

        _ => MappingMode.PassThrough
    };

    private static DataFlowItem[] ApplyFieldMap(DataFlowItem[] items, List<FieldMapping> mappings)
    {
        // An empty mapping list leaves items untouched rather than stripping all of their
        // metadata.
        if (mappings.Count == 0) return items;
        return items.Select(item =>
        {
            // Only mapped fields survive, and source fields absent on an item are skipped rather
            // than written as empty. If two mappings share a TargetField, the later one wins. For
            // example, mappings id→Id (upper) and name→Name applied to {id:"ab", extra:"x"} give
            // {Id:"AB"}.
            var newMeta = new Dictionary<string, string>();
            foreach (var m in mappings)
            {
                if (item.Metadata.TryGetValue(m.SourceField, out var val))
                {
                    newMeta[m.TargetField] = ApplyTransform(val, m.Transform);
                }
            }
            // Content is replaced by the JSON of the new dictionary, and SizeBytes is set from the
            // same byte array so the two stay consistent.
            var json = JsonSerializer.SerializeToUtf8Bytes(newMeta);
            return item with
            {
                Metadata = newMeta,
                Content = json,
                SizeBytes = json.Length,
                ContentType = "application/json"
            };
        }).ToArray();
    }

    private static DataFlowItem[] ApplyTemplate(DataFlowItem[] items, string template)
    {
        if (string.IsNullOrEmpty(template)) return items;
        var result = new List<DataFlowItem>();
        foreach (var item in items)
        {
            // Placeholders are {{key}} with word characters only. Matched values are HTML-encoded,
            // and unknown keys stay literal. For example, "<p>{{name}}</p>" with name "A&B"
            // renders "<p>A&amp;B</p>", while "{{missing}}" is left as is.
            var rendered = System.Text.RegularExpressions.Regex.Replace(
                template, @"\{\{(\w+)\}\}",
                match =>
                {
                    var key = match.Groups[1].Value;
                    return item.Metadata.TryGetValue(key, out var v) ? System.Net.WebUtility.HtmlEncode(v) : match.Value;
                });
            var bytes = Encoding.UTF8.GetBytes(rendered);
            // A new item is built here rather than copied with 'with', so only the properties
            // listed carry over and any others take their defaults. Metadata is the same
            // dictionary instance as the input item's.
            result.Add(new DataFlowItem
            {
                Name = item.Name,
                Content = bytes,
                SizeBytes = bytes.Length,
                ContentType = "text/html",
                SourceTimestamp = item.SourceTimestamp,
                Metadata = item.Metadata
            });
        }
        return result.ToArray();
    }

    private static DataFlowItem[] ApplyAttachment(DataFlowItem[] items, string? filename)
    {
        // Metadata is copied, so the input items' dictionaries are not modified. A null filename
        // falls back to each item's own Name; a configured filename is applied to every item.
        return items.Select(item => item with
        {
            Metadata = new Dictionary<string, string>(item.Metadata)
            {
                ["_attachmentFilename"] = filename ?? item.Name,
                ["_contentType"] = item.ContentType ?? "application/octet-stream"
            }
        }).ToArray();
    }

    private static DataFlowItem[] ApplyFormatExport(DataFlowItem[] items, DataExportFormat format)
    {
        // Only Csv and Xml are handled explicitly, and every other format value produces JSON.
        var (content, contentType) = format switch
        {
            DataExportFormat.Csv => (ToCsv(items), "text/csv"),
            DataExportFormat.Xml => (ToXml(items), "application/xml"),
            _ => (ToJson(items), "application/json")
        };

        return new[]
        {
            new DataFlowItem
            {
                // The name comes from the lower-cased enum name, so Csv gives "export.csv".
                Name = $"export.{format.ToString().ToLower()}",
                Content = content,
                SizeBytes = content.Length,
                ContentType = contentType,
                SourceTimestamp = DateTime.UtcNow,
                Metadata = new Dictionary<string, string>
                {
                    ["_format"] = format.ToString(),
                    ["_itemCount"] = items.Length.ToString()
                }
            }
        };
    }

    /// <summary>
    /// The transform name is matched case-insensitively. A null or unknown transform returns the
    /// value unchanged.
    /// </summary>
    private static string ApplyTransform(string value, string? transform) => transform?.ToLower() switch
    {
        "upper" => value.ToUpperInvariant(),
        "lower" => value.ToLowerInvariant(),
        "trim" => value.Trim(),
        _ => value
    };

    private static byte[] ToCsv(DataFlowItem[] items)
    {
        if (items.Length == 0) return Array.Empty<byte>();
        // The header row is the union of keys across all items, in first-seen order, and items
        // lacking a key get an empty cell. For example, items {a:1} and {b:2} give "a,b", then
        // "1," and ",2".
        var headers = items.SelectMany(i => i.Metadata.Keys).Distinct().ToList();
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", headers.Select(EscapeCsv)));
        foreach (var item in items)
            sb.AppendLine(string.Join(",", headers.Select(h =>
                EscapeCsv(item.Metadata.TryGetValue(h, out var v) ? v : ""))));
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// A field containing a comma, a quote or a newline is wrapped in quotes with inner quotes
    /// doubled, so x"y becomes "x""y".
    /// </summary>
    private static string EscapeCsv(string value) =>
        value.Contains(',') || value.Contains('"') || value.Contains('\n')
            ? $"\"{value.Replace("\"", "\"\"")}\""
            : value;

    /// <summary>
    /// Only the metadata dictionaries are serialised, as an indented JSON array; item content bytes
    /// are not included.
    /// </summary>
    private static byte[] ToJson(DataFlowItem[] items) =>
        JsonSerializer.SerializeToUtf8Bytes(items.Select(i => i.Metadata).ToArray(),
            new JsonSerializerOptions { WriteIndented = true });

    private static byte[] ToXml(DataFlowItem[] items)
    {
        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        sb.AppendLine("<rows>");
        foreach (var item in items)
        {
            sb.AppendLine("  <row>");
            // EncodeLocalName turns arbitrary keys into valid XML element names, and
            // SecurityElement.Escape escapes markup characters in values.
            foreach (var (k, v) in item.Metadata)
                sb.AppendLine($"    <{System.Xml.XmlConvert.EncodeLocalName(k)}>{System.Security.SecurityElement.Escape(v)}</{System.Xml.XmlConvert.EncodeLocalName(k)}>");
            sb.AppendLine("  </row>");
        }
        sb.AppendLine("</rows>");
        return Encoding.UTF8.GetBytes(sb.ToString());
    }
}

/// <summary>Glob/regex filename pattern matcher.</summary>
public static class PatternMatcher
{
    public static bool MatchesGlob(string name, string pattern)
    {
        // A null, empty or "*" pattern matches every name.
        if (string.IsNullOrEmpty(pattern) || pattern == "*") return true;
        // The whole pattern is escaped first, then the escaped * and ? are restored as wildcards.
        // For example, "*.csv" becomes "^.*\.csv$", which also matches "Data.CSV" because of
        // IgnoreCase.
        var regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern)
            .Replace("\\*", ".*")
            .Replace("\\?", ".") + "$";
        return System.Text.RegularExpressions.Regex.IsMatch(name, regex,
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }
}
