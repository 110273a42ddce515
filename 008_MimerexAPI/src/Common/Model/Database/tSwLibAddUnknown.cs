/*
 * Maps dbo.tSwLibAddUnknown for Dapper.Contrib: a record with creation and next-try dates,
 * optional product and request ids, and a byte array attachment with its name.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tSwLibAddUnknown")]
    public partial class tSwLibAddUnknown
    {
        public virtual bool bInform { get; set; }

        public virtual string Comments { get; set; }

        public virtual DateTime dCreated { get; set; }

        public virtual DateTime dNextTry { get; set; }

        public virtual int? iNewProductUID { get; set; }

        public virtual int? iRequestUID { get; set; }

        public virtual bool IsSwScanIssue { get; set; }

        [Key]
        public virtual Exception iSwLibAddUnknownId { get; set; }

        public virtual int liCreatedPersonId { get; set; }

        public virtual int? liProductId { get; set; }

        /// <summary>
        /// The byte array is sent as binary data, and null stores no attachment; sAttachmentName is
        /// a separate column that nothing here keeps in step with it.
        /// </summary>
        public virtual byte[] oAttachment { get; set; }

        public virtual string sAttachmentName { get; set; }

        public virtual string sEmail { get; set; }
    }
}
