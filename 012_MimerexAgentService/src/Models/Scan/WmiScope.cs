/*
 * WMI namespace paths the scans query: wmi, cimv2, TPM and volume encryption.
 */
namespace Mimerex.AgentService.Models.Scan;

public static class WmiScope
{
    public const string Wmi = @"root\wmi";
    public const string Cimv2 = @"root\cimv2";
    public const string MicrosoftTpm = @"root\cimv2\Security\MicrosoftTpm";
    public const string MicrosoftVolumeEncryption = @"root\cimv2\Security\MicrosoftVolumeEncryption";
}
