/*
 * Holds the settings for an HTTP API connector as an immutable record derived from
 * ConnectorConfig: URL parts, method, headers and body, plus credential fields grouped by
 * authentication style. Every string defaults to empty rather than null, except the method ("GET")
 * and the three token JSON paths.
 */
using System.Collections.Generic;

namespace QualaRix.DataFlow;

public record ApiConnectorConfig : ConnectorConfig
{
    public string BaseUrl { get; init; } = "";
    public string Endpoint { get; init; } = "";
    public string HttpMethod { get; init; } = "GET";
    public ApiAuthType AuthType { get; init; } = ApiAuthType.None;
    /// <summary>
    /// Each new instance gets its own empty dictionary, but a with-expression copies only the
    /// reference, so the copy and its source share one dictionary; record equality also compares it
    /// by reference, not by contents.
    /// </summary>
    public Dictionary<string, string> Headers { get; init; } = new();
    public string RequestBody { get; init; } = "";

    public string ApiKeyHeader { get; init; } = "";
    public string ApiKeyValue { get; init; } = "";
    public string BearerToken { get; init; } = "";

    // Authorization Code Flow
    public string AuthEndpointUrl { get; init; } = "";
    public string AuthUsername { get; init; } = "";
    public string AuthPassword { get; init; } = "";
    public string AuthTokenJsonPath { get; init; } = "access_token";
    public string AuthRefreshTokenJsonPath { get; init; } = "refresh_token";
    public string AuthExpiresInJsonPath { get; init; } = "expires_in";
    public string RefreshToken { get; init; } = "";

    public string AuthGrantType { get; init; } = "";
    public string RefreshEndpointUrl { get; init; } = "";
    public string BasicUsername { get; init; } = "";
    public string BasicPassword { get; init; } = "";

    // Client Credentials Flow
    public string OAuth2TokenUrl { get; init; } = "";
    public string OAuth2ClientId { get; init; } = "";
    public string OAuth2ClientSecret { get; init; } = "";
    public string OAuth2Scope { get; init; } = "";

    // Refresh Token Flow
    public string OAuth2RefreshTokenUrl { get; init; } = "";
    public string OAuth2RefreshClientId { get; init; } = "";
    public string OAuth2RefreshClientSecret { get; init; } = "";
    public string OAuth2RefreshScope { get; init; } = "";
    public string OAuth2RefreshToken { get; init; } = "";

    /// <summary>
    /// Any use raises a compiler warning that points to the separate bearer, basic and API-key
    /// properties.
    /// </summary>
    [System.Obsolete("Use BearerToken, BasicUsername/BasicPassword, or ApiKeyValue instead")]
    public string AuthValue { get; init; } = "";
}
