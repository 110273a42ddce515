/*
 * A print report template keyed by the generated id, with page size, margins, orientation, barcode
 * source and page-number settings.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.PrintReportTemplate")]
    public partial class PrintReportTemplate
    {
        /// <summary>
        /// AssetCodeTypeId is a nullable byte, the size Dapper maps to tinyint.
        /// </summary>
        public virtual byte? AssetCodeTypeId { get; set; }

        public virtual int? BarcodeSourcePropKindId { get; set; }

        public virtual string Description { get; set; }

        /// <summary>
        /// Sizes and margins are nullable whole millimetres, so any of them may be left unset.
        /// </summary>
        public virtual int? HeightMm { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual int? MarginBottomMm { get; set; }

        public virtual int? MarginLeftMm { get; set; }

        public virtual int? MarginRightMm { get; set; }

        public virtual int? MarginTopMm { get; set; }

        public virtual DateTime? LastModified { get; set; }

        public virtual int? LastModifiedByPersonId { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// PageOrientation is a bool, so only two orientations fit.
        /// </summary>
        public virtual bool PageOrientation { get; set; }

        public virtual int? PrintReportTemplateTypeId { get; set; }

        /// <summary>
        /// ShowPageNumbers is nullable, giving three states: true, false and unset.
        /// </summary>
        public virtual bool? ShowPageNumbers { get; set; }

        public virtual int? WidthMm { get; set; }
    }
}
