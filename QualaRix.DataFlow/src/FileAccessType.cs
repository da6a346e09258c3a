/*
 * Names three ways of reaching files: local, network share or SSH.
 */
namespace QualaRix.DataFlow;

public enum FileAccessType
{
    Local,
    NetworkShare,
    Ssh
}
