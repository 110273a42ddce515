namespace Mimerex.API.Common.Model.Database
{
    public partial class TransferConfirmAlertConfig
    {
        /// <summary>
        /// The UTC time of day, in hours, the handover protocol notifications go out (007's
        /// HandoverProtocolsNotificationsTask), as SamAlertConfig keeps its own.
        /// </summary>
        public virtual double SendTimeHour { get; set; }
    }
}
