/*
 * Holds one email connector's settings as an immutable record. The IMAP fields read a folder, with
 * optional subject and sender filters. The SMTP fields send mail, and the OAuth2 fields hold
 * client-credential values. Every property is init-only, so a changed configuration means a new
 * instance, such as one made with a with-expression.
 */
namespace QualaRix.DataFlow;

/// <summary>Reads mail over IMAP (Host/Port) and sends it over SMTP (SmtpHost/SmtpPort).</summary>
public record EmailConnectorConfig : ConnectorConfig
{
    public EmailProvider Provider { get; init; }
    public EmailAuthMethod AuthMethod { get; init; }

    // IMAP
    public string Host { get; init; } = "";
    /// <summary>
    /// Defaults to 993, the usual port for IMAP over implicit TLS, which matches UseSsl being true
    /// by default.
    /// </summary>
    public int Port { get; init; } = 993;
    public bool UseSsl { get; init; } = true;
    public string Username { get; init; } = "";
    public string Password { get; init; } = "";
    public string Folder { get; init; } = "INBOX";
    public string? SubjectFilter { get; init; }
    public string? SenderFilter { get; init; }

    // SMTP
    public string? SmtpHost { get; init; }
    /// <summary>
    /// Defaults to 587, the usual mail submission port, which goes with UseTls being true by
    /// default.
    /// </summary>
    public int SmtpPort { get; init; } = 587;
    public bool UseTls { get; init; } = true;
    public string? SmtpUsername { get; init; }
    public string? SmtpPassword { get; init; }
    public string? FromAddress { get; init; }
    public string? ToAddress { get; init; }
    public string? Subject { get; init; }
    public string? BodyTemplate { get; init; }

    // OAuth2 client credentials
    public string? OAuth2TenantId { get; init; }
    public string? OAuth2ClientId { get; init; }
    public string? OAuth2ClientSecret { get; init; }
    public string? OAuth2Mailbox { get; init; }
}
