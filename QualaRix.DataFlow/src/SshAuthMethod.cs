/*
 * Names three SSH authentication choices; DefaultKey, value zero, is the default.
 */
namespace QualaRix.DataFlow;

public enum SshAuthMethod
{
    DefaultKey,
    PrivateKey,
    Password
}
