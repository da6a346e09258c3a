namespace QualaRix.DataFlow;

/// <summary>
/// One issue raised by <c>DataFlowEngine.ValidateConnections</c>. The <c>ConnectionId</c> points
/// at the offending <see cref="DataFlowConnection"/>; the UI uses it to highlight the link and
/// render a tooltip explaining the mismatch. <c>Code</c> is a stable token (e.g.
/// <c>GROUP_MISMATCH</c>, <c>EXTRA_PRODUCER</c>) that callers can switch on instead of parsing
/// the human-readable <c>Message</c>.
/// </summary>
public record ConnectionValidation(
    string ConnectionId,
    ValidationSeverity Severity,
    string Code,
    string Message);
