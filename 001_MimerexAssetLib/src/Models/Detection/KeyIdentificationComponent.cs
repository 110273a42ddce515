namespace Mimerex.Asset.Lib.Models.Detection;

/// <summary>
/// Classes whose scanned serial numbers (MAC address for network adapters) identify a machine
/// (tblComputerIdClass); the values are the class ids of Class.ClassCode.
/// </summary>
public enum KeyIdentificationComponent
{
    IntComputerIdentification = 5,
    IntDiskIdentification = 8,
    IntNetworkAdapterIdentification = 13,
    IntMonitorIdentification = 17
}
