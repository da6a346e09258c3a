/*
 * Names four FTP encryption choices, from plain FTP to implicit TLS.
 */
namespace QualaRix.DataFlow;

public enum FtpEncryptionMode
{
    PlainFtp,
    ExplicitTlsIfAvailable,
    ExplicitTlsRequired,
    ImplicitTls
}
