/*
 * Converts data-flow definitions to and from JSON through one shared set of options that indents
 * output, names properties in camelCase, omits null values and writes enums as camelCase strings.
 * Connector configs go through ConnectorConfigConverter, which chooses the concrete config class
 * from the object's "type" property when reading and writes each config by its runtime type.
 * Exports can first pass through StripCredentials, which builds record copies of the flow, its
 * steps, ports and configs with secret fields blanked, nulled or masked. The imported or exported
 * bytes use the same options as the string methods.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using QualaRix.DataFlow.Connectors;

namespace QualaRix.DataFlow;

/// <summary>Serialises and deserialises data-flow definitions to/from JSON.</summary>
public static class FlowSerializer
{
    /// <summary>
    /// Built once and reused by every method here, so Serialize, Deserialize, ExportToBytes and
    /// ImportFromBytes all read and write the same shape.
    /// </summary>
    private static readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            // Serialise enums as camelCase strings.
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase),
            new ConnectorConfigConverter(),
        },
    };

    /// <summary>Serialises a single flow definition to a JSON string.</summary>
    public static string Serialize(DataFlowDefinition flow)
        => JsonSerializer.Serialize(flow, _options);

    /// <summary>Deserialises a single flow definition from a JSON string.</summary>
    public static DataFlowDefinition? Deserialize(string json)
        => JsonSerializer.Deserialize<DataFlowDefinition>(json, _options);

    /// <summary>Deserializes flows from a JSON array, or falls back to a single flow.</summary>
    public static List<DataFlowDefinition> DeserializeList(string json)
    {
        // Leading whitespace is skipped before the check, so "  [ {...} ]" is read as a list while
        // "{...}" takes the single-flow path; a literal JSON null array gives an empty list.
        if (json.TrimStart().StartsWith('['))
            return JsonSerializer.Deserialize<List<DataFlowDefinition>>(json, _options) ?? [];
        // A single object that deserializes to null, such as the text "null", also ends as an
        // empty list instead of a null.
        var single = Deserialize(json);
        return single is not null ? [single] : [];
    }

    /// <summary>Exports a flow as UTF-8 JSON bytes, optionally stripping credentials.</summary>
    public static byte[] ExportToBytes(DataFlowDefinition flow, bool stripCredentials = false)
    {
        // With stripCredentials true the serialized object is a stripped copy, so the passed flow
        // keeps its secrets; with false the flow is written as is.
        var source = stripCredentials ? StripCredentials(flow) : flow;
        // Writes UTF-8 bytes directly instead of building a string first.
        return JsonSerializer.SerializeToUtf8Bytes(source, _options);
    }

    /// <summary>Imports a flow from UTF-8 JSON bytes.</summary>
    public static DataFlowDefinition? ImportFromBytes(byte[] bytes)
        => JsonSerializer.Deserialize<DataFlowDefinition>(bytes, _options);

    /// <summary>Returns a copy of this flow with all passwords and secrets removed.</summary>
    public static DataFlowDefinition StripCredentials(DataFlowDefinition flow)
        => flow with
        {
            Steps = flow.Steps.Select(step => step with
            {
                Ports = step.Ports.Select(p =>
                    p.Config is not null
                        ? p with { Config = StripConnectorCredentials(p.Config) }
                        : p).ToList(),
            }).ToList(),
        };

    /// <summary>Returns a copy of the config with connector-specific credential fields cleared.</summary>
    private static ConnectorConfig StripConnectorCredentials(ConnectorConfig config) =>
        config switch
        {
            EmailConnectorConfig email => email with
                { Password = "", SmtpPassword = null, OAuth2ClientSecret = null },
            FileConnectorConfig file => file with
                { NetworkPassword = null, SshPassword = null, SshPrivateKeyPath = null },
            FtpSftpConnectorConfig ftp => ftp with
                { Password = "", PrivateKeyPath = null },
            DatabaseConnectorConfig db => db with
                { ConnectionString = "***" },
            ApiConnectorConfig api => api with
                { AuthValue = null, BearerToken = null, ApiKeyValue = null, AuthPassword = null,
                  RefreshToken = null, BasicPassword = null, OAuth2ClientSecret = null,
                  OAuth2RefreshClientSecret = null, OAuth2RefreshToken = null },
            FilterConnectorConfig filter => filter,
            RouterConnectorConfig router => router,
            WebhookConnectorConfig webhook => webhook with
                { Secret = null },
            KafkaConnectorConfig kafka => kafka with
                { SecurityProtocol = null },
            AzureEventHubConnectorConfig eventHub => eventHub with
                { ConnectionString = "***" },
            AzureFunctionConnectorConfig function => function with
                { AuthKey = null },
            _ => config,
        };
}

/// <summary>
/// Discriminator-aware converter for <see cref="ConnectorConfig"/>.
/// Reads the <see cref="ConnectorType"/> from the JSON object and deserialises
/// into the correct concrete subclass (e.g. <see cref="EmailConnectorConfig"/>).
/// </summary>
public sealed class ConnectorConfigConverter : JsonConverter<ConnectorConfig>
{
    /// <summary>
    /// Returns null when the object has no "type" property; otherwise deserializes the whole object
    /// as the class matching that type.
    /// </summary>
    public override ConnectorConfig? Read(
        ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parsing the full value moves the reader past the end of the object, as a converter's
        // Read must; the document is disposed when Read returns.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        // The property lookup is case-sensitive, so only a property named exactly "type" is found.
        if (!root.TryGetProperty("type", out var typeElement))
            return null;

        // Case-insensitive parse so "email", "Email", "EMAIL" all resolve.
        var typeStr = typeElement.GetString();
        // A type string that does not parse as a ConnectorType, or a null value, falls through to
        // Email; for example "kafka" gives Kafka, while "unknown" gives Email.
        var type = Enum.TryParse<ConnectorType>(typeStr, ignoreCase: true, out var parsed) ? parsed : ConnectorType.Email;
        // The raw text of the object is deserialized again below with the chosen concrete type.
        var json = root.GetRawText();

        // Build inner options: same settings but WITHOUT this converter to avoid recursion.
        var innerOptions = CreateInnerOptions(options);

        // Enum values with no case of their own go to the last arm and deserialize as the base
        // ConnectorConfig.
        return type switch
        {
            ConnectorType.Email       => JsonSerializer.Deserialize<EmailConnectorConfig>(json, innerOptions),
            ConnectorType.File        => JsonSerializer.Deserialize<FileConnectorConfig>(json, innerOptions),
            ConnectorType.FtpSftp     => JsonSerializer.Deserialize<FtpSftpConnectorConfig>(json, innerOptions),
            ConnectorType.Database    => JsonSerializer.Deserialize<DatabaseConnectorConfig>(json, innerOptions),
            ConnectorType.Api         => JsonSerializer.Deserialize<ApiConnectorConfig>(json, innerOptions),
            ConnectorType.Filter      => JsonSerializer.Deserialize<FilterConnectorConfig>(json, innerOptions),
            ConnectorType.Router      => JsonSerializer.Deserialize<RouterConnectorConfig>(json, innerOptions),
            ConnectorType.Webhook     => JsonSerializer.Deserialize<WebhookConnectorConfig>(json, innerOptions),
            ConnectorType.Kafka       => JsonSerializer.Deserialize<KafkaConnectorConfig>(json, innerOptions),
            ConnectorType.AzureEventHub => JsonSerializer.Deserialize<AzureEventHubConnectorConfig>(json, innerOptions),
            ConnectorType.AzureFunction => JsonSerializer.Deserialize<AzureFunctionConnectorConfig>(json, innerOptions),
            _                         => JsonSerializer.Deserialize<ConnectorConfig>(json, innerOptions),
        };
    }

    public override void Write(
        Utf8JsonWriter writer, ConnectorConfig value, JsonSerializerOptions options)
    {
        // Fresh inner options are built on each write, as on each read.
        var innerOptions = CreateInnerOptions(options);
        // Passing the runtime type makes the serializer write the subclass's properties, not only
        // those declared on ConnectorConfig.
        JsonSerializer.Serialize(writer, value, value.GetType(), innerOptions);
    }

    private static JsonSerializerOptions CreateInnerOptions(JsonSerializerOptions source)
    {
        // Only indentation, naming policy and the null-ignore condition are copied; any other
        // settings on the source options are not carried into the inner options.
        var inner = new JsonSerializerOptions
        {
            WriteIndented = source.WriteIndented,
            PropertyNamingPolicy = source.PropertyNamingPolicy,
            DefaultIgnoreCondition = source.DefaultIgnoreCondition,
        };
        // The remaining converters, such as the camelCase enum converter, are kept so that enums
        // inside configs keep the same string form.
        foreach (var converter in source.Converters)
        {
            // Every ConnectorConfigConverter instance is left out, whichever options object it
            // came from.
            if (converter is not ConnectorConfigConverter)
                inner.Converters.Add(converter);
        }
        return inner;
    }
}
