/*
 * Names email services and mail server products as one enum; values run from zero in declaration
 * order, so Custom is the default of any unset field.
 */
namespace QualaRix.DataFlow;

public enum EmailProvider
{
    Custom,
    GmailAppPassword,
    OutlookAppPassword,
    YahooAppPassword,
    ICloudAppPassword,
    ZohoMail,
    FastMail,
    ProtonMailBridge,
    GMX,
    MailDe,
    AzureEntraId,
    ExchangeOnPremise,
    Postfix,
    Dovecot,
    HMailServer,
    Zimbra,
    MDaemon,
    Kerio,
    MailEnable,
    IceWarp,
    AmazonSES,
    AmazonWorkMail,
    SendGrid,
    Mailgun,
    Postmark,
    SparkPost,
    MailjetSMTP,
    Brevo,
    ElasticEmail,
    SocketLabs,
    Mandrill,
    DomeneshopNo,
    OneComMail
}
