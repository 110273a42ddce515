/*
 * Holds one nullable value: the operating system edition text.
 */
namespace Mimerex.Service.Models.Intune;

internal class HwInformation
{
    public string? OperatingSystemEdition { get; set; }
}
