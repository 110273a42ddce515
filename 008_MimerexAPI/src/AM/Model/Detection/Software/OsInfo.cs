namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// The operating system as the scanned NT CurrentVersion key names it; stored as a registry
/// entry of its own so the library can recognize the OS like any installed product.
/// </summary>
public class OsInfo
{
    public string RegPath => RegistryEntity.NtCurrentVersionPath;
    public string ProductName { get; }
    public string CurrentVersion { get; }
    public string ProductId { get; }
    public string DigitalProductId { get; }

    public bool IsValid => !string.IsNullOrEmpty(ProductName);

    public OsInfo(DetRegValues regValues)
    {
        ProductName = regValues.Get(RegPath, "ProductName");
        CurrentVersion = regValues.Get(RegPath, "DisplayVersion") ?? regValues.Get(RegPath, "CurrentVersion");
        ProductId = regValues.Get(RegPath, "ProductId");
        DigitalProductId = regValues.Get(RegPath, "DigitalProductId");
    }
}
