/*
 * Maps software products between the tblProduct database entity and the product edit form. It also
 * turns one product edit rule form into either a file image row or a registry image row. Apart
 * from three small helpers, Mapperly generates every method from the MapProperty attributes, which
 * pair prefixed column names with form names. The helpers convert the certifier text and the
 * operating-system category to and from bools. Each mapping from a form builds a new entity, and
 * every target marked ignored keeps the value a new entity holds.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.AM;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class ProductMapper
    {
        #region Mapping - tblProduct => ProductEditViewModel

        /// <summary>
        /// Reading a product fills the form. Certified records only whether a certifier is named,
        /// and the category becomes the OperatingSystem flag. AddToSoftwareLibrary and SamTypeId,
        /// as Audit, are copied straight from their columns.
        /// </summary>
        [MapProperty(nameof(tblProduct.txtCertifiedBy), nameof(ProductEditViewModel.Certified), Use = nameof(IsCertified))]
        [MapProperty(nameof(tblProduct.intProductId), nameof(ProductEditViewModel.Id))]
        [MapProperty(nameof(tblProduct.lintProducerCompanyId), nameof(ProductEditViewModel.PublisherId))]
        [MapProperty(nameof(tblProduct.txtName), nameof(ProductEditViewModel.Name))]
        [MapProperty(nameof(tblProduct.txtVersion), nameof(ProductEditViewModel.Version))]
        [MapProperty(nameof(tblProduct.txtEdition), nameof(ProductEditViewModel.Edition))]
        [MapProperty(nameof(tblProduct.txtPlatform), nameof(ProductEditViewModel.Platform))]
        [MapProperty(nameof(tblProduct.AddToSoftwareLibrary), nameof(ProductEditViewModel.AddToSoftwareLibrary))]
        [MapProperty(nameof(tblProduct.SamTypeId), nameof(ProductEditViewModel.Audit))]
        [MapProperty(nameof(tblProduct.nPrice), nameof(ProductEditViewModel.PricePerUnit))]
        [MapProperty(nameof(tblProduct.AlternateApprovedProduct), nameof(ProductEditViewModel.AlterantiveSoftware))]
        [MapProperty(nameof(tblProduct.lintProductTypeId), nameof(ProductEditViewModel.Licensing))]
        [MapProperty(nameof(tblProduct.lintLangId), nameof(ProductEditViewModel.Language))]
        [MapProperty(nameof(tblProduct.txtDescription), nameof(ProductEditViewModel.Description))]
        [MapProperty(nameof(tblProduct.lintProductCategoryId), nameof(ProductEditViewModel.OperatingSystem), Use = nameof(IsOperatingSystem))]
        public static partial ProductEditViewModel ToProductEditViewModel(this tblProduct source);

        /// <summary>
        /// Null and empty text both give false; for example, a certifier of "QA" gives true while
        /// null or "" gives false.
        /// </summary>
        private static bool IsCertified(string certifiedBy)
        => !string.IsNullOrEmpty(certifiedBy);

        /// <summary>
        /// A null category and any category other than 1 both give false, so the form cannot tell
        /// those cases apart.
        /// </summary>
        private static bool IsOperatingSystem(int? categoryId)
        => categoryId == 1; // 1 = Operating System =>viz tabulka tblProductCategory

        #endregion Mapping - tblProduct => ProductEditViewModel

        #region Mapping - ProductEditViewModel => tblProduct

        /// <summary>
        /// Writing a product back builds a new tblProduct from the form. txtCertifiedBy is ignored,
        /// so Certified is not written. AddToSoftwareLibrary is read into the form but ignored here
        /// as well. Those two and the stock, price type, status, import and other listed columns
        /// keep a new entity's defaults. The publisher id goes to lintProducerCompanyId, while
        /// tProducerCompanyId is left unset.
        /// </summary>
        [MapProperty(nameof(ProductEditViewModel.Id), nameof(tblProduct.intProductId))]
        [MapProperty(nameof(ProductEditViewModel.PublisherId), nameof(tblProduct.lintProducerCompanyId))]
        [MapProperty(nameof(ProductEditViewModel.Name), nameof(tblProduct.txtName))]
        [MapProperty(nameof(ProductEditViewModel.Version), nameof(tblProduct.txtVersion))]
        [MapProperty(nameof(ProductEditViewModel.Edition), nameof(tblProduct.txtEdition))]
        [MapProperty(nameof(ProductEditViewModel.Platform), nameof(tblProduct.txtPlatform))]
        [MapProperty(nameof(ProductEditViewModel.PricePerUnit), nameof(tblProduct.nPrice))]
        [MapProperty(nameof(ProductEditViewModel.OperatingSystem), nameof(tblProduct.lintProductCategoryId), Use = nameof(ConvertToCategory))]
        [MapProperty(nameof(ProductEditViewModel.Licensing), nameof(tblProduct.lintProductTypeId))]
        [MapProperty(nameof(ProductEditViewModel.Audit), nameof(tblProduct.SamTypeId))]
        [MapProperty(nameof(ProductEditViewModel.AlterantiveSoftware), nameof(tblProduct.AlternateApprovedProduct))]
        [MapProperty(nameof(ProductEditViewModel.Language), nameof(tblProduct.lintLangId))]
        [MapProperty(nameof(ProductEditViewModel.Description), nameof(tblProduct.txtDescription))]
        [MapperIgnoreTarget(nameof(tblProduct.AddToSoftwareLibrary))]
        [MapperIgnoreTarget(nameof(tblProduct.txtDtMain))]
        [MapperIgnoreTarget(nameof(tblProduct.txtDtEol))]
        [MapperIgnoreTarget(nameof(tblProduct.intInUse))]
        [MapperIgnoreTarget(nameof(tblProduct.intPcsAll))]
        [MapperIgnoreTarget(nameof(tblProduct.intPcsBuy))]
        [MapperIgnoreTarget(nameof(tblProduct.tProducerCompanyId))]
        [MapperIgnoreTarget(nameof(tblProduct.txtProductCategory))]
        [MapperIgnoreTarget(nameof(tblProduct.txtProductType))]
        [MapperIgnoreTarget(nameof(tblProduct.lintProductTypeId2))]
        [MapperIgnoreTarget(nameof(tblProduct.lintProductKategorieId))]
        [MapperIgnoreTarget(nameof(tblProduct.nStdot))]
        [MapperIgnoreTarget(nameof(tblProduct.txtPhoto))]
        [MapperIgnoreTarget(nameof(tblProduct.txtAreaOfActivity))]
        [MapperIgnoreTarget(nameof(tblProduct.lbSam))]
        [MapperIgnoreTarget(nameof(tblProduct.txtCertifiedBy))]
        [MapperIgnoreTarget(nameof(tblProduct.tPriceTypeId))]
        [MapperIgnoreTarget(nameof(tblProduct.cPriceTypeId))]
        [MapperIgnoreTarget(nameof(tblProduct.IsIT))]
        [MapperIgnoreTarget(nameof(tblProduct.BuyingPrice))]
        [MapperIgnoreTarget(nameof(tblProduct.intAmountIT_HW))]
        [MapperIgnoreTarget(nameof(tblProduct.txtEan))]
        [MapperIgnoreTarget(nameof(tblProduct.intStatusId))]
        [MapperIgnoreTarget(nameof(tblProduct.lbActive))]
        [MapperIgnoreTarget(nameof(tblProduct.IsCompliant))]
        [MapperIgnoreTarget(nameof(tblProduct.Placement))]
        [MapperIgnoreTarget(nameof(tblProduct.dteImportedBegin))]
        [MapperIgnoreTarget(nameof(tblProduct.dteImportedEnd))]
        [MapperIgnoreTarget(nameof(tblProduct.MaxUsers))]
        [MapperIgnoreTarget(nameof(tblProduct.PcsLicenseCalculeted))]
        [MapperIgnoreTarget(nameof(tblProduct.Precedence))]
        [MapperIgnoreTarget(nameof(tblProduct.Precedence2))]
        [MapperIgnoreTarget(nameof(tblProduct.MainProductOrGroup))]
        [MapperIgnoreTarget(nameof(tblProduct.Hashtags))]
        [MapperIgnoreTarget(nameof(tblProduct.ProductGroupId))]
        [MapperIgnoreTarget(nameof(tblProduct.TransferId))]
        [MapperIgnoreTarget(nameof(tblProduct.EAsoftwareSource))]
        [MapperIgnoreTarget(nameof(tblProduct.EAsoftwareApproved))]
        [MapperIgnoreTarget(nameof(tblProduct.EAsoftwareLicenseGroup))]
        [MapperIgnoreTarget(nameof(tblProduct.EAsoftwareProducer))]
        [MapperIgnoreTarget(nameof(tblProduct.txtKnowledgeBase))]
        public static partial tblProduct ToTblProduct(this ProductEditViewModel source);

        /// <summary>
        /// True gives category 1 and false gives null, so only the operating-system case survives a
        /// round trip. For example, a product read with category 5 gets OperatingSystem false and
        /// comes back with a null category.
        /// </summary>
        private static int? ConvertToCategory(bool isOs)
            => isOs ? 1 : (int?)null;

        #endregion Mapping - ProductEditViewModel => tblProduct

        #region Mapping - ProductEditRuleViewModel => tblFileImage
        /// <summary>
        /// A rule form fills a file image row. The From and To bounds of the file and product
        /// versions go to the Lo and Hi columns, each split into LS and MS parts; for example,
        /// FileVersionFromMS 2 and FileVersionToMS 5 give intFileVersionMSLo 2 and
        /// intFileVersionMSHi 5. EditingRuleId becomes the row id, Date the timestamp, Vendor the
        /// company name and FileSize intSize. The device, path, hash and other ignored columns stay
        /// at new-entity values.
        /// </summary>
        [MapProperty(nameof(ProductEditRuleViewModel.Date), nameof(tblFileImage.dteTimeStamp))]
        [MapProperty(nameof(ProductEditRuleViewModel.EditingRuleId), nameof(tblFileImage.intFileImageId))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileVersionToLS), nameof(tblFileImage.intFileVersionLSHi))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileVersionFromLS), nameof(tblFileImage.intFileVersionLSLo))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileVersionToMS), nameof(tblFileImage.intFileVersionMSHi))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileVersionFromMS), nameof(tblFileImage.intFileVersionMSLo))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersionToLS), nameof(tblFileImage.intProductVersionLSHi))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersionFromLS), nameof(tblFileImage.intProductVersionLSLo))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersionToMS), nameof(tblFileImage.intProductVersionMSHi))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersionFromMS), nameof(tblFileImage.intProductVersionMSLo))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileSize), nameof(tblFileImage.intSize))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductId), nameof(tblFileImage.lintProductId))]
        [MapProperty(nameof(ProductEditRuleViewModel.Comments), nameof(tblFileImage.txtComments))]
        [MapProperty(nameof(ProductEditRuleViewModel.Vendor), nameof(tblFileImage.txtCompanyName))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileExtension), nameof(tblFileImage.txtExt))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileDescription), nameof(tblFileImage.txtFileDescription))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileVersion), nameof(tblFileImage.txtFileVersion))]
        [MapProperty(nameof(ProductEditRuleViewModel.FileName), nameof(tblFileImage.txtName))]
        [MapProperty(nameof(ProductEditRuleViewModel.OriginalFileName), nameof(tblFileImage.txtOriginalFilename))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductName), nameof(tblFileImage.txtProductName))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersion), nameof(tblFileImage.txtProductVersion))]
        [MapperIgnoreTarget(nameof(tblFileImage.intFileImageId2))]
        [MapperIgnoreTarget(nameof(tblFileImage.intDays))]
        [MapperIgnoreTarget(nameof(tblFileImage.intFilesCount))]
        [MapperIgnoreTarget(nameof(tblFileImage.lintSkippedId))]
        [MapperIgnoreTarget(nameof(tblFileImage.lintUseTypeId))]
        [MapperIgnoreTarget(nameof(tblFileImage.MD5))]
        [MapperIgnoreTarget(nameof(tblFileImage.NidParentProduct))]
        [MapperIgnoreTarget(nameof(tblFileImage.FileId))]
        [MapperIgnoreTarget(nameof(tblFileImage.bIgnore))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtDeviceName))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtHostName))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtLastUser))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtNodeStatus))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtPath))]
        [MapperIgnoreTarget(nameof(tblFileImage.txtSource))]
        public static partial tblFileImage ToTblFileImage(this ProductEditRuleViewModel source);
        #endregion

        #region Mapping - ProductEditRuleViewModel => tblRegImage
        /// <summary>
        /// The same form fills a registry image row with far fewer columns. ProductName and
        /// ProductVersion become the display name and version, Vendor the publisher, and Path
        /// txtPath. None of these attributes route the version bounds or the file fields anywhere.
        /// As in the file image mapping, EditingRuleId becomes the row id, so the same rule id
        /// lands in whichever of the two tables the result is written to.
        /// </summary>
        [MapProperty(nameof(ProductEditRuleViewModel.Date), nameof(tblRegImage.dteTimeStamp))]
        [MapProperty(nameof(ProductEditRuleViewModel.EditingRuleId), nameof(tblRegImage.intRegImageId))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductId), nameof(tblRegImage.lintProductId))]
        [MapProperty(nameof(ProductEditRuleViewModel.Comments), nameof(tblRegImage.txtComments))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductName), nameof(tblRegImage.txtDisplayName))]
        [MapProperty(nameof(ProductEditRuleViewModel.ProductVersion), nameof(tblRegImage.txtDisplayVersion))]
        [MapProperty(nameof(ProductEditRuleViewModel.Path), nameof(tblRegImage.txtPath))]
        [MapProperty(nameof(ProductEditRuleViewModel.Vendor), nameof(tblRegImage.txtPublisher))]
        [MapperIgnoreTarget(nameof(tblRegImage.intDays))]
        [MapperIgnoreTarget(nameof(tblRegImage.lintRegKeyTypeId))]
        [MapperIgnoreTarget(nameof(tblRegImage.lintUseTypeId))]
        [MapperIgnoreTarget(nameof(tblRegImage.nOccurance))]
        [MapperIgnoreTarget(nameof(tblRegImage.NidParentProduct))]
        [MapperIgnoreTarget(nameof(tblRegImage.txtDeviceName))]
        [MapperIgnoreTarget(nameof(tblRegImage.txtHostName))]
        [MapperIgnoreTarget(nameof(tblRegImage.txtLastUser))]
        [MapperIgnoreTarget(nameof(tblRegImage.txtNodeStatus))]
        [MapperIgnoreTarget(nameof(tblRegImage.txtSource))]
        public static partial tblRegImage ToTblRegImage(this ProductEditRuleViewModel source);
        #endregion
    }
}
