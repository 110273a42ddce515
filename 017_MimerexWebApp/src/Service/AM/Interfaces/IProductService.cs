using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.ViewModels.AM;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    /// <summary>
    /// Contract for products, their file and registry rules, and version number conversion.
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Returns an int, taken as the product's id.
        /// </summary>
        int CreateOrUpdate(ProductEditViewModel product);
        ProductModel GetViewModelById(int productId);
        IEnumerable<tblProduct> GetProductInLicensesSuggestion(string suggest, bool usedInLicenses);
        /// <summary>
        /// By default all products are suggested; onlyCertified narrows the list.
        /// </summary>
        IEnumerable<tblProduct> GetProductInInstallationSuggestion(string suggest, bool onlyCertified = false);
        string GetDetectedActivationKey(int productId, int computerId);
        /// <summary>
        /// The publisher id is nullable, so suggestions may ignore it.
        /// </summary>
        IEnumerable<object> SuggestProductProperty(PropertyFieldType formField, string productName, int? publisherId, string query);
        Task<int> GetProductPackageComponentsCountAsync(int productId, CancellationToken cancellationToken = default);
        bool IsAnyProductCustom(List<int> list);

        /// <summary>
        /// Gets amount of file rules that are created manually by user
        /// </summary>
        int GetCustomFileRulesCount();

        /// <summary>
        /// Gets amount of registry rules that are created manually by user
        /// </summary>
        int GetCustomRegRulesCount();

        /// <summary>
        /// Get file rule detail by rule ID
        /// </summary>
        ProductEditRuleViewModel GetProductFileRule(int ruleId);

        /// <summary>
        /// Gets registry rule detail by rule ID
        /// </summary>
        ProductEditRuleViewModel GetProductRegistryRule(int ruleId);

        void CreateOrUpdateRule(ProductEditRuleViewModel model);

        /// <summary>
        /// Enabled state is passed as an int, not a bool.
        /// </summary>
        void ChangeFileRuleEnabled(int ruleId, int isValid);

        void DeleteProductFileRule(int ruleId);

        void ChangeRegistryRuleEnabled(int ruleId, int isValid);

        void DeleteProductRegistryRule(int ruleId);

        (short verHi, short verLo, short verPhys1, short verPhys2)? GetVersionNumbers(long? ver);

        /// <summary>
        /// The isLo flag selects the low or high version pair.
        /// </summary>
        string GetVersionString((int? ms, int? ls) ver, bool isLo);

        (int? ms, int? ls) GetVersionInts(string ver, bool isLo);

        /// <summary>
        /// Looks up the status of several products in one call.
        /// </summary>
        List<ProductStatusModel> GetStatusMultiple(List<int> productIds);
    }
}
