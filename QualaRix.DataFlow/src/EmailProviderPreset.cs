namespace QualaRix.DataFlow
{
    /// <summary>
    /// Preset IMAP + SMTP configurations for providers that have well-known endpoints.
    /// </summary>
    public record EmailProviderPreset(
        EmailProvider Provider,
        string DisplayName,
        string ImapHost,
        int ImapPort,
        bool ImapUseSsl,
        string SmtpHost,
        int SmtpPort,
        bool SmtpUseTls,
        EmailAuthMethod DefaultAuth,
        string? AuthNote = null);
}
