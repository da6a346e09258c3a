/*
 * Carries a callback's source address, DNS name, flow id and optional execution snapshot, with
 * strings defaulting to empty.
 */
namespace QualaRix.DataFlow
{
    public class DataFlowCallbackData
    {
        public string SourceIP { get; init; } = "";
        public string SourceDNS { get; init; } = "";
        public FlowExecutionSnapshot? Snapshot { get; init; }
        public string FlowId { get; init; } = "";

        public DataFlowCallbackData() { }
    }
}
