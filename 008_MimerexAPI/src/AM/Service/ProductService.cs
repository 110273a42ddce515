/*
 * Manages software products in the software asset management module: create and update,
 * certification checks, package components, deletion, status changes and replacement by a
 * certified product. Each public method first calls CheckModuleActivated, which throws when the
 * module is not activated. The write operations also require that the user can manage any license.
 * A product whose txtCertifiedBy holds the certification marker keeps its core properties on
 * update and cannot be deleted, replaced or given package-component changes. Delete and
 * ReplaceWithCertified run their steps in one connection-scope transaction, and package-component
 * changes are followed by a refresh of license product coverage.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

internal class ProductService : ServiceBase, IProductService
{
    private readonly IDbContext dbContext;
    private readonly IProductRepository productRepository;
    private readonly ILicenseService licenseService;
    private readonly ICurrentPersonService currentPersonService;
    private readonly IDbMaintenanceRepository dbMaintenanceRepository;
    private readonly IActivationKeyService activationKeyService;

    private static readonly object serviceLock = new();

    public ProductService(
        IDbContext dbContext,
        IProductRepository productRepository,
        ILicenseService licenseService,
        IDbMaintenanceRepository dbMaintenanceRepository,
        ICurrentPersonService currentPersonService,
        IActivationKeyService activationKeyService
    )
    {
        this.dbContext = dbContext;
        this.productRepository = productRepository;
        this.currentPersonService = currentPersonService;
        this.licenseService = licenseService;
        this.dbMaintenanceRepository = dbMaintenanceRepository;
        this.activationKeyService = activationKeyService;
    }

    public int CreateOrUpdate(tblProduct product)
    {
        Log.Trace(product?.txtName);

        CheckModuleActivated();

        // The permission check comes before input validation, so a user without permission gets
        // UnauthorizedAccessException even for invalid input.
        if (
            !licenseService.CanUserManageAnyLicense()
        )
        {
            throw new UnauthorizedAccessException($"User {currentPersonService.Get()?.iPersonId} does not have permission to create/edit product.");
        }

        if (string.IsNullOrEmpty(product.txtName))
        {
            throw new InvalidPropertyException("Property txtName is required.");
        }
        // Every text field is limited to 255 characters; null optional fields pass, because a null
        // Length compared with 255 is false.
        if (product.txtName?.Length > 255)
        {
            throw new InvalidPropertyException("Property txtName - string is longer than 255 characters.");
        }
        if (product.txtVersion?.Length > 255)
        {
            throw new InvalidPropertyException("Property txtVersion - string is longer than 255 characters.");
        }
        if (product.txtEdition?.Length > 255)
        {
            throw new InvalidPropertyException("Property txtEdition - string is longer than 255 characters.");
        }
        if (product.txtDescription?.Length > 255)
        {
            throw new InvalidPropertyException("Property txtDescription - string is longer than 255 characters.");
        }
        if (product.txtPlatform?.Length > 255)
        {
            throw new InvalidPropertyException("Property txtPlatform - string is longer than 255 characters.");
        }
        // The product's own id is passed together with the identifying fields (name, version,
        // edition, platform, language) to the repository's uniqueness check.
        bool isUnique = productRepository.CheckUnique(product.intProductId, product.txtName, product.txtVersion, product.txtEdition, product.txtPlatform, product.lintLangId);

        if (!isUnique)
        {
            throw new ProductIsNotUniqueException("Product with same properties already exists.");
        }


        // An id of 0 means a new product: the timestamp, valid flag, state 1 and a fresh UID are
        // set here, and the id comes from the repository's Create.
        if (product.intProductId == 0)
        {
            product.dteTimeStamp = DateTime.UtcNow;
            product.bolValid = true;
            product.ProductStateId = 1;
            product.intProductUID = productRepository.GetNewUID();

            return productRepository.Create(product);
        }
        else
        {
            // The stored row is reloaded and edited instead of saving the incoming object, so only
            // the fields assigned below can change.
            tblProduct dbProduct = GetById(product.intProductId);

            // Update the allowed product properties if it is user made product
            if (!IsCertifiedByMIMEREX(dbProduct))
            {
                dbProduct.lintProducerCompanyId = product.lintProducerCompanyId;
                dbProduct.txtName = product.txtName;
                dbProduct.txtVersion = product.txtVersion;
                dbProduct.txtEdition = product.txtEdition;
                dbProduct.txtPlatform = product.txtPlatform;
                dbProduct.lintProductTypeId = product.lintProductTypeId;
                dbProduct.lintLangId = product.lintLangId;
                dbProduct.txtDescription = product.txtDescription;
                dbProduct.lintProductCategoryId = product.lintProductCategoryId;
                // The timestamp is refreshed only when the core fields are written, not for
                // updates that change only the shared fields below.
                dbProduct.dteTimeStamp = DateTime.UtcNow;
            }

            // Update globally shared properties
            dbProduct.SamTypeId = product.SamTypeId;
            dbProduct.nPrice = product.nPrice;
            dbProduct.AlternateApprovedProduct = product.AlternateApprovedProduct;

            productRepository.Update(dbProduct);

            // An update keeps the same id, so the incoming id is returned.
            return product.intProductId;
        }
    }

    /// <summary>
    /// Gets product by Id
    /// </summary>
    /// <param name="productId">Product identificator</param>
    /// <returns>Product</returns>
    public tblProduct GetById(int productId)
    {
        Log.Trace(productId);

        CheckModuleActivated();

        return productRepository.GetById(productId);
    }

    // check if product has been certified by MIMEREX
    public bool IsCertifiedByMIMEREX(int productId)
    {
        Log.Trace(productId);

        CheckModuleActivated();

        // Id 0 counts as not certified without a database lookup.
        if (productId == 0)
        {
            return false;
        }
        tblProduct product = GetById(productId);

        return IsCertifiedByMIMEREX(product);
    }

    private bool IsCertifiedByMIMEREX(tblProduct product)
    {
        // Certification is an exact comparison with this marker; any other value, including null,
        // means a user-made product.
        return product.txtCertifiedBy == "__ALC__";
    }

    public void AddToValidationQueueTable(int productId)
    {
        Log.Trace(productId);

        CheckModuleActivated();

        // The validation queue entry records the current person as the requester.
        productRepository.AddCustomProductToValidationQueueTable(productId, currentPersonService.Get().iPersonId);
    }

    public void RemovePackageComponent(int productId, int componentId, int? personId = null)
    {
        Log.Trace("{ProductId} {ComponentId} {PersonId}", productId, componentId, personId);

        CheckModuleActivated();

        // Zero ids are rejected before any lookup or permission check.
        if (productId == 0 || componentId == 0)
        {
            throw new ArgumentException($"Parameter productId and componentId must be greater than 0");
        }

        // The certification check runs before the permission check, so for a certified product the
        // caller gets the certification error whatever their rights.
        if (IsCertifiedByMIMEREX(productId))
        {
            throw new UnauthorizedAccessException($"Product with ID {productId} is certified by MIMEREX and cannot be modified.");
        }

        // Check user permissions
        if (!licenseService.CanUserManageAnyLicense(personId))
        {
            throw new UnauthorizedAccessException($"User with ID {personId} does not have sufficient permission to manage products.");
        }

        productRepository.RemovePackageComponent(productId, componentId);
        // Coverage is refreshed after the removal so that license coverage reflects the package's
        // new contents.
        dbMaintenanceRepository.AmRefreshLicProductCoverage();
    }
    public void AddPackageComponent(int productId, int componentId, int? personId = null)
    {
        Log.Trace("{ProductId} {ComponentId} {PersonId}", productId, componentId, personId);

        CheckModuleActivated();

        if (productId == 0 || componentId == 0)
        {
            throw new ArgumentException($"Parameter productId and componentId must be greater than 0");
        }

        if (IsCertifiedByMIMEREX(productId))
        {
            throw new UnauthorizedAccessException($"Product with ID {productId} is certified by MIMEREX and cannot be modified.");
        }

        // Check user permissions
        if (!licenseService.CanUserManageAnyLicense(personId))
        {
            throw new UnauthorizedAccessException($"User with ID {personId} does not have sufficient permission to manage products.");
        }

        //Prevent from adding duplicates
        if (!productRepository.PackageComponentAlreadyExists(productId, componentId))
        {
            tblProduct product = GetById(productId) ??
                throw new ArgumentException($"Product with ID {productId} does not exist.");

            // lintProductPackId holds the package (productId) and lintProductId the component;
            // validity and certification are copied from the package product, and the timestamp
            // uses local time.
            tblProductPack productPack = new tblProductPack()
            {
                lintProductPackId = productId,
                lintProductId = componentId,
                dteTimeStamp = DateTime.Now,
                bolValid = product.bolValid,
                txtCertifiedBy = product.txtCertifiedBy
            };

            productRepository.AddPackageComponent(productPack);

            dbMaintenanceRepository.AmRefreshLicProductCoverage();
        }
    }

    public void Delete(int productId)
    {
        Log.Trace(productId);

        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
        {
            throw new UnauthorizedAccessException($"User {currentPersonService.Get()?.iPersonId} does not have permission to delete product.");
        }

        if (IsCertifiedByMIMEREX(productId))
        {
            throw new UnauthorizedAccessException($"Product with ID {productId} is certified by MIMEREX and cannot be deleted.");
        }

        // License rows for the product are deleted before the product itself, in one transaction;
        // any failure in the block is rethrown as InvalidOperationException with the original as
        // its inner exception.
        try
        {
            using IConnectionScope sc = dbContext.GetScope();

            sc.BeginTransaction();

            licenseService.DeleteByProductId(productId);

            productRepository.Delete(productId);

            sc.CommitTransaction();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Product with ID {productId} cannot be deleted, because it's linked to another entity (license, installation)", ex);
        }
    }

    public void ChangeStatus(int productId, int status, string approvedVersion, DateTime? willBeRetired)
    {
        Log.Trace("{ProductId} {Status} {ApprovedVersion} {WillBeRetired}", productId, status, approvedVersion, willBeRetired);

        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
        {
            throw new UnauthorizedAccessException($"User {currentPersonService.Get()?.iPersonId} does not have permission to edit product.");
        }

        // Only statuses 1 to 6 are accepted.
        if (status != 1 &&
            status != 2 &&
            status != 3 &&
            status != 4 &&
            status != 5 &&
            status != 6)
        {
            throw new ArgumentException($"Parameter {nameof(status)} = {status} is not valid.");
        }

        if (GetById(productId) == null)
        {
            throw new ArgumentException($"Product with ID {productId} was not found.");
        }

        // The approved version is kept only for statuses 3 and 4, and the retirement date only for
        // 4; for example, status 3 with a retirement date stores the version but a null date.
        if (status != 4 && status != 3)
        {
            approvedVersion = null;
        }

        if (status != 4)
        {
            willBeRetired = null;
        }

        productRepository.ChangeStatus(productId, status, approvedVersion, willBeRetired, currentPersonService.Get().iPersonId);
    }

    public void ReplaceWithCertified(int productId, int newProductId)
    {
        Log.Trace("{ProductId} {NewProductId}", productId, newProductId);

        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
        {
            throw new UnauthorizedAccessException($"User {currentPersonService?.Get()?.iPersonId} does not have permission to edit product.");
        }

        // The old product must be user-made and the new one certified; because
        // IsCertifiedByMIMEREX(0) is false, a newProductId of 0 is rejected as not certified.
        if (IsCertifiedByMIMEREX(productId))
        {
            throw new ArgumentException($"Product with ID {productId} is already certified.");
        }

        if (!IsCertifiedByMIMEREX(newProductId))
        {
            throw new ArgumentException($"Product with new product ID {newProductId} is not certified.");
        }

        using IConnectionScope sc = dbContext.GetScope();
        {
            // The repository's replacement runs before the old product is deleted, and both steps
            // share this transaction.
            sc.BeginTransaction();
            {
                productRepository.ReplaceWithCertified(productId, newProductId);
                productRepository.Delete(productId);
            }
            sc.CommitTransaction();
        }

    }

    private void CheckModuleActivated()
    {
        Log.Trace("");

        // A missing activation is reported as UnauthorizedAccessException, the same type the
        // permission checks use.
        if (!activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SoftwareAssetManagement))
        {
            throw new UnauthorizedAccessException("SoftwareAssetManagement module is not activated.");
        }
    }
}
