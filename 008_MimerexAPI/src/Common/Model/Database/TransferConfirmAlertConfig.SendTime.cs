namespace Mimerex.API.Common.Model.Database
{
    public partial class TransferConfirmAlertConfig
    {
        /// <summary>
        /// The UTC hour the handover protocol notifications go out (007's HandoverProtocolsNotificationsTask),
        /// as SamAlertConfig keeps its own.
        /// </summary>
        public virtual int SendTimeHour { get; set; }
    }
}
