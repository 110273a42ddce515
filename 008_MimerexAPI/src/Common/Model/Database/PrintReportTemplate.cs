using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.PrintReportTemplate")]
    public partial class PrintReportTemplate
    {
        public virtual byte? AssetCodeTypeId { get; set; }

        public virtual int? BarcodeSourcePropKindId { get; set; }

        public virtual double HeightMm { get; set; }

        [Key]
        public virtual int id { get; set; }

        public virtual double MarginBottomMm { get; set; }

        public virtual double MarginLeftMm { get; set; }

        public virtual double MarginRightMm { get; set; }

        public virtual double MarginTopMm { get; set; }

        public virtual string Name { get; set; }

        public virtual bool PageOrientation { get; set; }

        public virtual int? PrintReportTemplateTypeId { get; set; }

        public virtual bool ShowPageNumbers { get; set; }

        public virtual double WidthMm { get; set; }
    }
}
