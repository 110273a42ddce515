/*
 * Maps dbo.tDocument for Dapper.Contrib: a document held as bytes in oDocument or as a Url, with
 * sDocument, its content type, OCR text and last error, and nullable ids of the acts, articles,
 * tickets' forms and other rows it can belong to.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tDocument")]
    public partial class tDocument
    {
        public virtual int? AMDocumentId { get; set; }

        public virtual int? AMNoticeId { get; set; }

        public virtual DateTime? Created { get; set; }

        public virtual int? CreatedByPersonId { get; set; }

        public virtual int? EmailSignatureId { get; set; }

        public virtual bool EmbededImage { get; set; }

        public virtual int? HdTicketApprovalItemId { get; set; }

        [Key]
        public virtual int iDocumentId { get; set; }

        public virtual int? liDocumentActId { get; set; }

        public virtual int? liDocumentArticleId { get; set; }

        public virtual int? NewsId { get; set; }

        public virtual int? NewTicketFormTextBlockId { get; set; }

        public virtual int? NodeId { get; set; }

        public virtual string OcrLastError { get; set; }

        public virtual string OcrText { get; set; }

        /// <summary>
        /// oDocument is a byte array mapped whole, so every row loaded through Dapper carries its
        /// full content in memory.
        /// </summary>
        public virtual byte[] oDocument { get; set; }

        public virtual int? PrintReportTemplateId { get; set; }

        public virtual int? RelatedTicketRuleId { get; set; }

        public virtual string sDocument { get; set; }

        public virtual string sDocumentContentType { get; set; }

        public virtual int? SolverInstructionsTicketStateId { get; set; }

        public virtual int? TicketStatusTransitionFormTextBlockId { get; set; }

        public virtual int? TicketTemplateId { get; set; }

        /// <summary>
        /// [Computed] keeps UniqueGUID out of Dapper.Contrib's Insert and Update, so its value only
        /// ever comes from the database on read.
        /// </summary>
        [Computed]
        public virtual Guid UniqueGUID { get; set; }

        public virtual string Url { get; set; }
    }
}
