namespace Evnobex.Licensing;

/// <summary>The decoded payload of a licence key: when it expires and which products it covers.</summary>
public class EvnobexLicense
{
    public DateTime ExpirationDate { get; init; }
    public IReadOnlyList<string> Products { get; init; } = [];
}
