/*
 * Selects normal or anonymous FTP logon; Normal is the zero default.
 */
namespace QualaRix.DataFlow;

public enum FtpLogonType
{
    Normal,
    Anonymous
}
