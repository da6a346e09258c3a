/*
 * Chooses glob or regular-expression matching; Glob, value zero, is the default.
 */
namespace QualaRix.DataFlow;

public enum FilterType
{
    Glob,
    Regex
}
