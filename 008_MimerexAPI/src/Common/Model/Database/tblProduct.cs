/*
 * Holds a dbo.tblProduct row for Dapper.Contrib, keyed by the generated intProductId, while
 * intProductUID is a separate ordinary column that Insert writes. Among the non-string properties,
 * only dteImportedBegin, dteImportedEnd, ProductRejectedFrom, lintLangId, lintProductCategoryId,
 * nPrice and nStdot can be NULL. Every other int and bool goes in as 0 or false when unset, and
 * dteTimeStamp goes in as DateTime.MinValue.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tblProduct")]
    public partial class tblProduct
    {
        public virtual bool AddToSoftwareLibrary { get; set; }

        public virtual string AlternateApprovedProduct { get; set; }

        public virtual bool bolValid { get; set; }

        /// <summary>
        /// BuyingPrice is text while nPrice is a nullable double, so the two hold prices in
        /// different forms, and nothing here converts between them.
        /// </summary>
        public virtual string BuyingPrice { get; set; }

        public virtual int cPriceTypeId { get; set; }

        public virtual DateTime? dteImportedBegin { get; set; }

        public virtual DateTime? dteImportedEnd { get; set; }

        public virtual DateTime dteTimeStamp { get; set; }

        public virtual string EAsoftwareApproved { get; set; }

        public virtual string EAsoftwareLicenseGroup { get; set; }

        public virtual string EAsoftwareProducer { get; set; }

        public virtual string EAsoftwareSource { get; set; }

        public virtual string FullName { get; set; }

        public virtual string Hashtags { get; set; }

        public virtual int intAmountIT_HW { get; set; }

        public virtual int intInUse { get; set; }

        public virtual int intPcsAll { get; set; }

        public virtual int intPcsBuy { get; set; }

        [Key]
        public virtual int intProductId { get; set; }

        public virtual int intProductUID { get; set; }

        public virtual int intStatusId { get; set; }

        public virtual bool IsCompliant { get; set; }

        public virtual bool IsIT { get; set; }

        public virtual bool lbActive { get; set; }

        public virtual bool lbSam { get; set; }

        public virtual int? lintLangId { get; set; }

        public virtual int lintProducerCompanyId { get; set; }

        /// <summary>
        /// lintProductCategoryId is nullable while lintProductKategorieId is not. They are separate
        /// columns, and an unset lintProductKategorieId goes in as 0.
        /// </summary>
        public virtual int? lintProductCategoryId { get; set; }

        public virtual int lintProductKategorieId { get; set; }

        public virtual int lintProductTypeId { get; set; }

        public virtual int lintProductTypeId2 { get; set; }

        public virtual string MainProductOrGroup { get; set; }

        public virtual int MaxUsers { get; set; }

        /// <summary>
        /// nPrice and nStdot are binary doubles, so a value such as 0.1 is held only approximately;
        /// a NULL in the column leaves them null.
        /// </summary>
        public virtual double? nPrice { get; set; }

        public virtual double? nStdot { get; set; }

        public virtual string PcsLicenseCalculeted { get; set; }

        public virtual string Placement { get; set; }

        /// <summary>
        /// Precedence and Precedence2 are separate non-nullable ints, each 0 when unset.
        /// </summary>
        public virtual int Precedence { get; set; }

        public virtual int Precedence2 { get; set; }

        public virtual int ProductGroupId { get; set; }

        public virtual int ProductStateId { get; set; }

        /// <summary>
        /// The date the product is retired from (status 4), as ProductService.ChangeStatus stores it.
        /// </summary>
        public virtual DateTime? ProductRejectedFrom { get; set; }

        /// <summary>
        /// The approved version (status 3 or 4), as ProductService.ChangeStatus stores it.
        /// </summary>
        public virtual string SupportedVersion { get; set; }

        public virtual int SamTypeId { get; set; }

        public virtual int tPriceTypeId { get; set; }

        public virtual int tProducerCompanyId { get; set; }

        public virtual int TransferId { get; set; }

        public virtual string txtAreaOfActivity { get; set; }

        public virtual string txtCertifiedBy { get; set; }

        public virtual string txtDescription { get; set; }

        /// <summary>
        /// txtDtEol and txtDtMain are strings, not dates, so no date parsing or range check happens
        /// here.
        /// </summary>
        public virtual string txtDtEol { get; set; }

        public virtual string txtDtMain { get; set; }

        public virtual string txtEan { get; set; }

        public virtual string txtEdition { get; set; }

        public virtual string txtKnowledgeBase { get; set; }

        public virtual string txtName { get; set; }

        public virtual string txtPhoto { get; set; }

        public virtual string txtPlatform { get; set; }

        public virtual string txtProductCategory { get; set; }

        public virtual string txtProductType { get; set; }

        /// <summary>
        /// txtVersion is a text column separate from SupportedVersion, and nothing here ties the
        /// two together.
        /// </summary>
        public virtual string txtVersion { get; set; }
    }
}
