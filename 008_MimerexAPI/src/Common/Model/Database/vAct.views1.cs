namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The vAct columns the act detail shows (the view carries them from tAct).
    /// </summary>
    public partial class vAct
    {
        public virtual DateTime? dAct { get; set; }

        public virtual string sActFrom { get; set; }

        public virtual string sActTo { get; set; }

        public virtual string sActToEmail { get; set; }

        public virtual string sActCc { get; set; }

        public virtual int? liActHdTicketApprovalItemId { get; set; }
    }
}
