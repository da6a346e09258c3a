/*
 * Marks a port as input, output or error; In is value zero.
 */
namespace QualaRix.DataFlow;

public enum PortDirection
{
    In,
    Out,
    Error
}
