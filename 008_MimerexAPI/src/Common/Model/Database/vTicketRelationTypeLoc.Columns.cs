namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// The columns of the view dbo.vTicketRelationTypeLoc (a ticket link type with its names in one
    /// language) that the REST API reads.
    /// </summary>
    public partial class vTicketRelationTypeLoc
    {
        public virtual int id { get; set; }

        public virtual string LocalizedBeginName { get; set; }

        public virtual string LocalizedEndName { get; set; }
    }
}
