/*
 * Names two Kafka offset reset choices; Latest, value zero, is the default.
 */
namespace QualaRix.DataFlow;

public enum KafkaOffsetReset
{
    Latest,
    Earliest
}
