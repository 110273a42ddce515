namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The columns that tie a notification template to its service, read and written by the
    /// service XML export and import.
    /// </summary>
    public partial class tEmailTemplate
    {
        public virtual int? liHdSectionId { get; set; }

        public virtual string sNotificationKind { get; set; }

        public virtual bool bActive { get; set; }
    }
}
