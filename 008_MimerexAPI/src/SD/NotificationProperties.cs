namespace Mimerex.API.SD;

/// <summary>
/// Placeholders of notification templates; a template names one by its member name, wrapped by
/// TemplateExtensions.Wrap.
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
