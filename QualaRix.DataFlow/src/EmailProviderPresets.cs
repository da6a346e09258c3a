/*
 * Holds a fixed table of IMAP and SMTP connection presets for cloud email services, self-hosted
 * mail servers and send-only relay services, and finds one by its EmailProvider value. The table
 * is a static readonly array built once when the class is first used. Get scans it in order on
 * every call, so the array order decides which entry wins if a provider value appears twice. Only
 * the field reference is readonly: the array slots can still be written, and any write changes
 * what every later Get returns.
 */
using System.Linq;

namespace QualaRix.DataFlow;

/// <summary>
/// Pre-configured settings for supported email services and self-hosted servers.
/// </summary>
public static class EmailProviderPresets
{
    public static readonly EmailProviderPreset[] All =
    [
        // ── Cloud Email Providers ──
        new(EmailProvider.GmailAppPassword,   "Gmail (App Password)",         "imap.gmail.com",          993, true,  "smtp.gmail.com",          587, true,  EmailAuthMethod.Password,                  "Requires a Google App Password (not your Google account password)"),
        new(EmailProvider.OutlookAppPassword, "Outlook.com (App Password)",   "outlook.office365.com",    993, true,  "smtp.office365.com",      587, true,  EmailAuthMethod.Password,                  "Requires a Microsoft App Password if 2FA is enabled on the account"),
        new(EmailProvider.YahooAppPassword,   "Yahoo Mail (App Password)",    "imap.mail.yahoo.com",     993, true,  "smtp.mail.yahoo.com",      587, true,  EmailAuthMethod.Password,                  "Generate an App Password in Yahoo Account Security"),
        new(EmailProvider.ICloudAppPassword,  "iCloud Mail (App Password)",   "imap.mail.me.com",        993, true,  "smtp.mail.me.com",         587, true,  EmailAuthMethod.Password,                  "Generate an App-Specific Password at appleid.apple.com"),
        new(EmailProvider.ZohoMail,           "Zoho Mail",                     "imap.zoho.com",            993, true,  "smtp.zoho.com",            587, true,  EmailAuthMethod.Password,                  "Use Zoho email credentials or app-specific password"),
        new(EmailProvider.FastMail,           "Fastmail",                      "imap.fastmail.com",       993, true,  "smtp.fastmail.com",        587, true,  EmailAuthMethod.Password,                  "Use an app password from Fastmail settings"),
        new(EmailProvider.ProtonMailBridge,   "ProtonMail (Bridge)",           "127.0.0.1",               1143, false, "127.0.0.1",               1025, false, EmailAuthMethod.Password,                  "Requires ProtonMail Bridge running locally"),
        new(EmailProvider.GMX,                "GMX Mail",                      "imap.gmx.net",            993, true,  "mail.gmx.net",             587, true,  EmailAuthMethod.Password,                  "Enable IMAP access in GMX settings first"),
        new(EmailProvider.MailDe,             "mail.de",                       "imap.mail.de",            993, true,  "smtp.mail.de",             587, true,  EmailAuthMethod.Password),
        new(EmailProvider.AzureEntraId,      "Microsoft 365 (Azure Entra ID)",  "outlook.office365.com",    993, true,  "smtp.office365.com",       587, true,  EmailAuthMethod.OAuth2ClientCredentials, "Service principal with Mail.ReadWrite and Mail.Send application permissions"),

        // ── Self-Hosted Servers ──
        new(EmailProvider.ExchangeOnPremise,  "Exchange Server (on-premise)",  "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your Exchange server hostname"),
        new(EmailProvider.Postfix,            "Postfix (Dovecot IMAP)",        "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your mail server hostname"),
        new(EmailProvider.Dovecot,            "Dovecot IMAP",                   "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your Dovecot server hostname"),
        new(EmailProvider.HMailServer,        "hMailServer",                    "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your hMailServer hostname"),
        new(EmailProvider.Zimbra,             "Zimbra",                         "",                        7993, true,  "",                         587, true,  EmailAuthMethod.Password,                  "Default Zimbra IMAP proxy port is 7993"),
        new(EmailProvider.MDaemon,            "MDaemon",                        "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your MDaemon server hostname"),
        new(EmailProvider.Kerio,             "Kerio Connect",                  "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your Kerio Connect server hostname"),
        new(EmailProvider.MailEnable,         "MailEnable",                     "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your MailEnable server hostname"),
        new(EmailProvider.IceWarp,            "IceWarp",                        "",                        993, true,  "",                          587, true,  EmailAuthMethod.Password,                  "Enter your IceWarp server hostname"),

        // ── Transactional Email / SMTP-only Providers ──

        new(EmailProvider.AmazonSES,          "Amazon SES",                    "",                         0,   false, "email-smtp.us-east-1.amazonaws.com", 587, true, EmailAuthMethod.Password,     "Use SMTP credentials from AWS SES console (not IAM keys). IMAP not available — SES is send-only."),
        new(EmailProvider.AmazonWorkMail,     "Amazon WorkMail",               "imap.mail.us-east-1.awsapps.com", 993, true, "smtp.mail.us-east-1.awsapps.com", 465, true, EmailAuthMethod.Password, "Replace region (us-east-1) with your WorkMail region"),
        new(EmailProvider.SendGrid,           "SendGrid",                      "",                         0,   false, "smtp.sendgrid.net",            587, true, EmailAuthMethod.Password,     "Username is 'apikey', password is your SendGrid API key. SMTP-only (no IMAP)."),
        new(EmailProvider.Mailgun,            "Mailgun",                       "",                         0,   false, "smtp.mailgun.org",             587, true, EmailAuthMethod.Password,     "Use your Mailgun domain SMTP credentials. SMTP-only (no IMAP)."),
        new(EmailProvider.Postmark,           "Postmark",                      "",                         0,   false, "smtp.postmarkapp.com",         587, true, EmailAuthMethod.Password,     "Use a Postmark server API token as password. SMTP-only (no IMAP)."),
        new(EmailProvider.SparkPost,          "SparkPost",                     "",                         0,   false, "smtp.sparkpostmail.com",       587, true, EmailAuthMethod.Password,     "Use an API key as password, username 'SMTP_Injection'. SMTP-only (no IMAP)."),
        new(EmailProvider.MailjetSMTP,        "Mailjet",                       "",                         0,   false, "in-v3.mailjet.com",            587, true, EmailAuthMethod.Password,     "Use Mailjet API key as username, secret key as password. SMTP-only (no IMAP)."),
        new(EmailProvider.Brevo,              "Brevo (Sendinblue)",            "",                         0,   false, "smtp-relay.brevo.com",         587, true, EmailAuthMethod.Password,     "Use your Brevo SMTP key as password. SMTP-only (no IMAP)."),
        new(EmailProvider.ElasticEmail,       "Elastic Email",                 "",                         0,   false, "smtp.elasticemail.com",        2525, true, EmailAuthMethod.Password,    "Use your Elastic Email API key. SMTP-only (no IMAP)."),
        new(EmailProvider.SocketLabs,         "SocketLabs",                    "",                         0,   false, "smtp.socketlabs.com",          587, true, EmailAuthMethod.Password,     "Use SocketLabs SMTP credentials. SMTP-only (no IMAP)."),
        new(EmailProvider.Mandrill,           "Mandrill (Mailchimp)",          "",                         0,   false, "smtp.mandrillapp.com",         587, true, EmailAuthMethod.Password,     "Username is your Mailchimp account email, password is a Mandrill API key. SMTP-only (no IMAP)."),

        // Nordic providers
        new(EmailProvider.DomeneshopNo,       "Domeneshop.no",                 "imap.domeneshop.no",       993, true,  "smtp.domeneshop.no",           587, true,  EmailAuthMethod.Password,     "Use your Domeneshop email credentials"),
        new(EmailProvider.OneComMail,         "one.com Mail",                  "imap.one.com",             993, true,  "send.one.com",                587, true,  EmailAuthMethod.Password,     "Use your one.com email credentials"),
    ];

    /// <summary>
    /// Runs a linear search over All and returns the first entry whose Provider equals the
    /// argument. A provider value with no entry yields FirstOrDefault's default rather than an
    /// exception, so callers must handle that case before they read hosts or ports. A found entry
    /// may still be incomplete. Self-hosted presets such as Postfix or Zimbra carry empty hosts
    /// that need user input. The Amazon entries hard-code the us-east-1 region, which the WorkMail
    /// note says to replace. Port 0 marks a side with no server; Amazon SES, for example, has no
    /// IMAP.
    /// </summary>
    public static EmailProviderPreset? Get(EmailProvider provider)
        => All.FirstOrDefault(p => p.Provider == provider);
}
