namespace Mimerex.API.SD;

/// <summary>
/// Placeholders of the SAM alert notification templates; the alerts name them through nameof.
/// </summary>
public enum NotificationProperties
{
    ComputerProductTable,
    Alert1SentDate,
    Alert2SentDate,
    Alert3SentDate,
    MyAssetURL,
    DetectPeriod,
    ComputerSwManager,
    ComputerSwManagersManager,
    AlertNo
}
