/*
 * Lists the states a flow execution can be in; Pending is value zero.
 */
namespace QualaRix.DataFlow;

public enum FlowExecutionStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Cancelled
}
