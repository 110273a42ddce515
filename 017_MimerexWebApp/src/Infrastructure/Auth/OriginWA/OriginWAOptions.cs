namespace Mimerex.WebApp.Infrastructure.Auth.OriginWA;

public sealed class OriginWAOptions
{
    public const string SectionName = "OriginWA";

    public string WaamBaseUrl { get; set; } = string.Empty;
    public string OriginIdentifier { get; set; } = string.Empty;
    public string KeyVaultUri { get; set; } = string.Empty;
    public string OriginSigningKeyName { get; set; } = string.Empty;
    public string WaamPublicKeyPem { get; set; } = string.Empty;
    public string WaamIssuer { get; set; } = string.Empty;

    /// <summary>State JWT validita v sekundach. Doporučeno min 300s (5 min).</summary>
    public int StateJwtLifetimeSeconds { get; set; } = 300;

    /// <summary>
    /// Vrací OriginIdentifier pokud je nastaven jinak host requestu.
    /// Jediný konzistentní identifikátor pro WaamSso a WaamExchange flows.
    /// </summary>
    public string ResolveOriginIdentifier(string requestHost)
        => string.IsNullOrWhiteSpace(OriginIdentifier) ? requestHost : OriginIdentifier;
    /// <summary>True pokud je feature zapnutý (WaamBaseUrl nastaven).</summary>
    public bool IsEnabled =>
        !string.IsNullOrWhiteSpace(WaamBaseUrl) &&
        !string.IsNullOrWhiteSpace(KeyVaultUri) &&
        !string.IsNullOrWhiteSpace(OriginSigningKeyName) &&
        !string.IsNullOrWhiteSpace(WaamPublicKeyPem) &&
        !string.IsNullOrWhiteSpace(WaamIssuer);
}
