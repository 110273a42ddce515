using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    /// <summary>
    /// A row of the TransferConfirmType table: how a handover protocol is confirmed (its id is
    /// tblDocument.TransferConfirmTypeId), with its name for the print dialog's list. The enums of
    /// the same name (Mimerex.API.AM.Model.TransferConfirmType, ObjectsPrintModel.TransferConfirmType)
    /// name the same ids in code.
    /// </summary>
    [Table("dbo.TransferConfirmType")]
    public partial class TransferConfirmType
    {
        [ExplicitKey]
        public virtual int id { get; set; }

        public virtual string Name { get; set; }
    }
}
