namespace Evnobex.Licensing;

/// <summary>
/// Result of verifying a license key signature and expiry.
/// Use <see cref="IsValid"/> to gate feature access.
/// </summary>
public class EvnobexLicenseState
{
    /// <summary>True when the signature verified and the license has not expired.</summary>
    public bool IsValid { get; internal set; }

    /// <summary>Human-readable error message when <see cref="IsValid"/> is false.</summary>
    public string? ErrorMessage { get; internal set; }

    /// <summary>Decoded license payload. Null when verification fails.</summary>
    public EvnobexLicense? License { get; internal set; }

    /// <summary>True when the license exists but its expiry date is in the past.</summary>
    public bool IsExpired => License is not null && License.ExpirationDate < DateTime.UtcNow;

    /// <summary>Returns true when the license covers the named product (case-insensitive).</summary>
    public bool HasProduct(string product) =>
        License?.Products.Contains(product, StringComparer.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Leaves ErrorMessage null. IsExpired is read against the current clock, so a state built here
    /// can later report IsExpired while IsValid stays true.
    /// </summary>
    internal static EvnobexLicenseState Valid(EvnobexLicense license) => new() { IsValid = true, License = license };
    /// <summary>
    /// License stays null, so IsExpired is false and HasProduct returns false for every product.
    /// </summary>
    internal static EvnobexLicenseState Invalid(string error) => new() { IsValid = false, ErrorMessage = error };
}
