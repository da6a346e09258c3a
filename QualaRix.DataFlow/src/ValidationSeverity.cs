/*
 * Classifies validation findings as error, warning or info; Error is value zero.
 */
namespace QualaRix.DataFlow;

public enum ValidationSeverity
{
    Error,
    Warning,
    Info
}
