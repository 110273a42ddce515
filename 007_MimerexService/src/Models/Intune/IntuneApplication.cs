/*
 * Plain nullable data holder for an application's id, display name, version, publisher, platform
 * and device count.
 */
namespace Mimerex.Service.Models.Intune;

internal class IntuneApplication
{
    public string? Id { get; set; }
    public string? DisplayName { get; set; }
    public string? Version { get; set; }
    public int? DeviceCount { get; set; }
    public string? Publisher { get; set; }
    public string? Platform { get; set; }
}
