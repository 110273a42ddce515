/*
 * Exposes product, product suggestion and custom detection-rule operations, mostly by forwarding
 * to a repository the service creates itself. Saving a product goes through the static Product
 * helper, which returns the id; that id is then pushed into the custom columns before their values
 * are written. Saving a rule checks rights and required fields, converts the version range text
 * into number pairs through the repository, and fills fixed rule flags. It then creates or updates
 * either a file rule or a registry rule, depending on RuleType.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Service.AM
{
    public class ProductService : IProductService
    {
        /// <summary>
        /// Created directly for each service instance instead of being injected; because it is
        /// public and writable, it can be swapped after construction.
        /// </summary>
        public IProductRepository productRepository = new ProductRepository();

        public IEnumerable<tblProduct> GetProductInLicensesSuggestion(string suggest, bool useRights)
        {
            return productRepository.GetProductInLicensesSuggestion(suggest, useRights);
        }

        public IEnumerable<tblProduct> GetProductInInstallationSuggestion(string suggest, bool onlyCertified = false)
        {
            return productRepository.GetProductInInstallationSuggestion(suggest, onlyCertified);
        }

        public string GetDetectedActivationKey(int productId, int computerId)
        {
            // Non-positive ids short-circuit to null without touching the repository, so both 0
            // and -1 yield no key.
            if (productId <= 0 || computerId <= 0)
            {
                return null;
            }

            return productRepository.GetDetectedActivationKey(productId, computerId);
        }

        public ProductModel GetViewModelById(int productId)
        {
            return productRepository.GetViewModelById(productId);
        }

        public IEnumerable<object> SuggestProductProperty(PropertyFieldType fieldType, string productName, int? publisherId, string query)
        {
            // The version, edition and platform cases pass a column name and filter by
            // productName; the name case filters by publisherId instead.
            switch (fieldType)
            {
                case PropertyFieldType.ProductName:
                    return productRepository.SuggestProductName(query, publisherId);

                case PropertyFieldType.Version:
                    return productRepository.SuggestProductProperty(query, "txtVersion", productName);

                case PropertyFieldType.Edition:
                    return productRepository.SuggestProductProperty(query, "txtEdition", productName);

                case PropertyFieldType.Platform:
                    return productRepository.SuggestProductProperty(query, "txtPlatform", productName);

                // Unrecognized field types return null rather than an empty sequence, so callers
                // must handle null.
                default: return null;
            }
        }

        public int CreateOrUpdate(ProductEditViewModel model)
        {
            var product = model.ToDbModel();
            // The id returned by the save is stored on the model first because the custom-column
            // steps below need it.
            model.Id = Product.CreateOrUpdate(product);

            // A CustomCols id of 0 marks columns that belong to a new product, and they adopt the
            // saved id; for example, a product saved as 42 gives CustomCols.Id 42.
            if (model.CustomCols.Id == 0)
            {
                model.CustomCols.Id = model.Id.Value;
            }

            // The product is queued for validation only when the user asked to add it to the
            // software library, it was not already added to the standard set, and the save
            // produced a positive id.
            if (!model.WasAddedToStandard && model.AddToSoftwareLibrary && model.Id.HasValue && model.Id.Value > 0)
            {
                Product.AddCustomProductToValidationQueueTable(model.Id.Value);
            }

            // This runs last so that the column values are written under the id assigned above.
            model.CustomCols.UpdateValues();

            return product.intProductId;
        }

        public async Task<int> GetProductPackageComponentsCountAsync(int productId, CancellationToken cancellationToken = default)
        {
            // Ids of 0 or below return 0 without awaiting the repository.
            if (productId <= 0)
            {
                return 0;
            }

            var result = await productRepository.GetProductPackageComponentsCountAsync(productId, cancellationToken);

            return result;
        }

        public int GetCustomRegRulesCount()
        {
            return productRepository.GetCustomRegRulesCount();
        }

        public int GetCustomFileRulesCount()
        {
            return productRepository.GetCustomFileRulesCount();
        }

        public ProductEditRuleViewModel GetProductFileRule(int ruleId)
        {
            var result = productRepository.GetProductFileRule(ruleId);
            // All four bounds are rendered with isLo false, while registry rules below are
            // returned without this conversion.
            result.FileVersionFrom = productRepository.GetVersionString((result.FileVersionFromMS, result.FileVersionFromLS), false);
            result.FileVersionTo = productRepository.GetVersionString((result.FileVersionToMS, result.FileVersionToLS), false);
            result.ProductVersionFrom = productRepository.GetVersionString((result.ProductVersionFromMS, result.ProductVersionFromLS), false);
            result.ProductVersionTo = productRepository.GetVersionString((result.ProductVersionToMS, result.ProductVersionToLS), false);

            return result;
        }

        public ProductEditRuleViewModel GetProductRegistryRule(int ruleId)
        {
            var result = productRepository.GetProductRegistryRule(ruleId);
            return result;
        }

        public bool IsAnyProductCustom(List<int> list)
        {
            return productRepository.IsAnyProductCustom(list);
        }

        public (short, short, short, short)? GetVersionNumbers(long? ver)
        {
            return productRepository.GetVersionNumbers(ver);
        }

        public string GetVersionString((int? ms, int? ls) ver, bool isLo)
        {
            return productRepository.GetVersionString(ver, isLo);
        }

        public (int? ms, int? ls) GetVersionInts(string ver, bool isLo)
        {
            return productRepository.GetVersionInts(ver, isLo);
        }

        public void CreateOrUpdateRule(ProductEditRuleViewModel model)
        {
            // Rights are checked before any field validation. A user who cannot manage licenses,
            // or who edits a certified product, gets 403 even with an incomplete model.
            if (!License.CanUserManageAny() || Product.IsCertifiedByMIMEREX(model.ProductId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.CannotBeEdited));
            }

            // Field completeness is enforced only when RuleType is non-empty: at least one of the
            // five match fields must be set, and a failure is also reported as 403.
            if (!string.IsNullOrEmpty(model.RuleType)
                && (string.IsNullOrEmpty(model.ProductName)
                && string.IsNullOrEmpty(model.OriginalFileName)
                && string.IsNullOrEmpty(model.Path)
                && string.IsNullOrEmpty(model.ProductVersion)
                && string.IsNullOrEmpty(model.Vendor)
                ))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.FillAtLeastOneFromGrid));
            }


            // Date is the local server time of the save.
            model.Date = DateTime.Now;
            // Lower bounds are parsed with isLo true and upper bounds with isLo false, matching
            // the from and to sides of each range.
            model.SetFileVersion(productRepository.GetVersionInts(model.FileVersionFrom, true), productRepository.GetVersionInts(model.FileVersionTo, false));
            model.SetProductVersion(productRepository.GetVersionInts(model.ProductVersionFrom, true), productRepository.GetVersionInts(model.ProductVersionTo, false));

            //tzn. edit
            if (model.IsEdit)
            {
                // RuleIds must hold the numeric id after its first underscore, so "File_17" gives
                // 17. Without an underscore, indexing [1] throws, and a non-numeric part leaves
                // ruleId at 0.
                string[] tmpRuleId = model.RuleIds.Split("_");
                int ruleId;
                int.TryParse(tmpRuleId[1], out ruleId);
                model.EditingRuleId = ruleId;

                // The comparison is exact and case-sensitive, so any other RuleType, including an
                // empty one, takes the registry branch.
                if (model.RuleType == "File")
                {
                    var tblFileImageToEdit = model.ToTblFileImage();
                    // The UID is the custom file rule count plus one, for example 12 existing
                    // rules give 13. Registry rules below use the custom registry rule count.
                    tblFileImageToEdit.intFileImageUID = GetCustomFileRulesCount() + 1;
                    tblFileImageToEdit.bolProductKey = true;
                    tblFileImageToEdit.intOrder = 0;
                    tblFileImageToEdit.bolValid = true;
                    tblFileImageToEdit.txtCertifiedBy = null;

                    productRepository.UpdateProductFileRule(tblFileImageToEdit);
                }
                else
                {
                    var tblRegImageToEdit = model.ToTblRegImage();
                    // The registry rule gets the same fixed flags as the file branch: product key
                    // on, order 0, valid, and no certifier.
                    tblRegImageToEdit.intRegImageUID = GetCustomRegRulesCount() + 1;
                    tblRegImageToEdit.bolProductKey = true;
                    tblRegImageToEdit.intOrder = 0;
                    tblRegImageToEdit.bolValid = true;
                    tblRegImageToEdit.txtCertifiedBy = null;

                    productRepository.UpdateProductRegistryRule(tblRegImageToEdit);
                }
            }
            //create rule
            else
            {
                // Creation builds the same entity and flags as the edit branch above; only the
                // repository call differs.
                if (model.RuleType == "File")
                {
                    var tblFileImageToEdit = model.ToTblFileImage();
                    tblFileImageToEdit.intFileImageUID = GetCustomFileRulesCount() + 1;
                    tblFileImageToEdit.bolProductKey = true;
                    tblFileImageToEdit.intOrder = 0;
                    tblFileImageToEdit.bolValid = true;
                    tblFileImageToEdit.txtCertifiedBy = null;
                    productRepository.CreateProductFileRule(tblFileImageToEdit);
                }
                else
                {
                    var tblRegImageToEdit = model.ToTblRegImage();
                    tblRegImageToEdit.intRegImageUID = GetCustomRegRulesCount() + 1;
                    tblRegImageToEdit.bolProductKey = true;
                    tblRegImageToEdit.intOrder = 0;
                    tblRegImageToEdit.bolValid = true;
                    tblRegImageToEdit.txtCertifiedBy = null;
                    productRepository.CreateProductRegistryRule(tblRegImageToEdit);
                }
            }
        }

        /// <summary>
        /// isValid is an int flag passed through unchanged, and no range is checked here.
        /// </summary>
        public void ChangeFileRuleEnabled(int ruleId, int isValid)
        {
            productRepository.ChangeFileRuleEnabled(ruleId, isValid);
        }

        public void DeleteProductFileRule(int ruleId)
        {
            productRepository.DeleteProductFileRule(ruleId);
        }

        public void ChangeRegistryRuleEnabled(int ruleId, int isValid)
        {
            productRepository.ChangeRegistryRuleEnabled(ruleId, isValid);
        }

        public void DeleteProductRegistryRule(int ruleId)
        {
            productRepository.DeleteProductRegistryRule(ruleId);
        }

        public List<ProductStatusModel> GetStatusMultiple(List<int> productIds)
        {
            return productRepository.GetStatusMultiple(productIds);
        }
    }
}
