/*
 * Declares product lookups and suggestions, custom file and registry rules (get, count, create,
 * update, enable and delete), and conversions of version values between numeric and string forms.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.AM;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IProductRepository
{
    IEnumerable<tblProduct> GetProductInLicensesSuggestion(string? suggest, bool useRights);
    /// <summary>
    /// onlyCertified defaults to false.
    /// </summary>
    IEnumerable<tblProduct> GetProductInInstallationSuggestion(string? suggest, bool onlyCertified = false);
    string GetDetectedActivationKey(int productId, int computerId);

    Models.AM.Product.ProductModel GetViewModelById(int productId);
    IEnumerable<dynamic> SuggestProductName(string query, int? companyId);
    IEnumerable<dynamic> SuggestProductProperty(string query, string fieldName, string productName);
    Task<int> GetProductPackageComponentsCountAsync(int productId, CancellationToken cancellationToken = default);

    bool IsAnyProductCustom(List<int> list);

    ProductEditRuleViewModel GetProductFileRule(int ruleId);
    ProductEditRuleViewModel GetProductRegistryRule(int ruleId);
    int GetCustomFileRulesCount();
    int GetCustomRegRulesCount();
    /// <summary>
    /// isValid is an int, not a bool, in both ChangeFileRuleEnabled and ChangeRegistryRuleEnabled.
    /// </summary>
    void ChangeFileRuleEnabled(int ruleId, int isValid);
    void CreateProductFileRule(tblFileImage dbModel);
    void UpdateProductFileRule(tblFileImage dbModel);
    void DeleteProductFileRule(int ruleId);
    void ChangeRegistryRuleEnabled(int ruleId, int isValid);
    void CreateProductRegistryRule(tblRegImage dbModel);
    void UpdateProductRegistryRule(tblRegImage dbModel);
    void DeleteProductRegistryRule(int ruleId);
    (short major, short minor, short build, short revision)? GetVersionNumbers(long? ver);
    /// <summary>
    /// GetVersionNumbers turns a nullable long into a nullable tuple of four shorts;
    /// GetVersionString and GetVersionInts convert between a string and a (lo, hi) pair of nullable
    /// ints, each with an isLo flag.
    /// </summary>
    string GetVersionString((int? lo, int? hi) ver, bool isLo);
    (int? lo, int? hi) GetVersionInts(string ver, bool isLo);
    List<ProductStatusModel> GetStatusMultiple(List<int> productIds);
}
