namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// <c>TransferConfirmAlertConfig.Get()</c> as the web app calls it: the handover alert configuration
/// read through 008's handover protocol service.
/// </summary>
public static class TransferConfirmAlertConfigExtensions
{
    extension(TransferConfirmAlertConfig)
    {
        public static TransferConfirmAlertConfig Get() => Mimerex.API.Internal.HandoverProtocol.GetConfig();
    }
}
