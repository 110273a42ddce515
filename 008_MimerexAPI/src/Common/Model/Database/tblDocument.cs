/*
 * Holds a dbo.tblDocument row for Dapper.Contrib. Its key is the lower-case id, which Insert omits
 * and whose generated value it returns; Update and Delete match rows on it. Apart from the key,
 * DocumentFolderId and TransferConfirmTypeId, every int property is nullable and can be stored as
 * NULL, while those two go in as 0 when unset.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblDocument")]
    public partial class tblDocument
    {
        public virtual DateTime CreatedDate { get; set; }

        public virtual int DocumentFolderId { get; set; }

        public virtual DateTime? dteRemoved { get; set; }

        public virtual int? GiverFlags { get; set; }

        public virtual string HtmlText { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual string IdNumber { get; set; }

        public virtual DateTime? IssuedDate { get; set; }

        public virtual int? liCreatedPersonId { get; set; }

        public virtual int? lintDestNodeId { get; set; }

        public virtual int? lintDocumentKindId { get; set; }

        public virtual int? lintResellerCompanyId { get; set; }

        public virtual int? lintSrcNodeId { get; set; }

        public virtual int? liRemovedPersonId { get; set; }

        public virtual string Name { get; set; }

        public virtual int? ReceiverFlags { get; set; }

        public virtual string SignComputer { get; set; }

        public virtual DateTime? SignDate { get; set; }

        public virtual string SignedBy { get; set; }

        public virtual int? SignPersonId { get; set; }

        /// <summary>
        /// SummaryProtocol is a plain bool, so if it is left unset it is written as false.
        /// </summary>
        public virtual bool SummaryProtocol { get; set; }

        public virtual int TransferConfirmTypeId { get; set; }

        public virtual string txtIdNumber2 { get; set; }

        public virtual string txtMemo { get; set; }
    }
}
