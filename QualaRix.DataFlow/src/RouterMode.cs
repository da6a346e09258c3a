/*
 * Selects whether a router splits or merges; Split is the zero default.
 */
namespace QualaRix.DataFlow;

public enum RouterMode
{
    Split,
    Merge
}
