/*
 * Records software product installations on computers and manages special installations for a
 * product on a computer node. Each public method first checks that the SoftwareAssetManagement
 * module is activated and that the user has the required license rights, then hands the data work
 * to the installation repository. Install works out the target computer from an object's child
 * computers, then either creates an installation record or completes a pending one. Creating a
 * special installation releases the product's commercial license items and sharing on that
 * computer inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service;
using Mimerex.Context.DB;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;

namespace Mimerex.API.AM.Service;

internal class InstallationService : ServiceBase, IInstallationService
{
    private readonly IDbContext dbContext;
    private readonly IInstallationRepository installationRepository;
    private readonly Common.Service.Interfaces.ICurrentPersonService currentPersonService;
    private readonly IObjectRepository objectRepository;
    private readonly ILicenseService licenseService;
    private readonly ILicenseItemRepository licenseItemRepository;
    private readonly Common.Service.Interfaces.IActivationKeyService activationKeyService;

    public InstallationService(IDbContext dbContext, IInstallationRepository installationRepository, Common.Service.Interfaces.ICurrentPersonService currentPersonService,
        IObjectRepository objectRepository, ILicenseService licenseService, ILicenseItemRepository licenseItemRepository, Common.Service.Interfaces.IActivationKeyService activationKeyService)
    {
        this.dbContext = dbContext;
        this.installationRepository = installationRepository;
        this.currentPersonService = currentPersonService;
        this.objectRepository = objectRepository;
        this.licenseService = licenseService;
        this.licenseItemRepository = licenseItemRepository;
        this.activationKeyService = activationKeyService;
    }

    public void Install(int productId, int objectId, string note, int? currentPersonId = null, bool isSample = false)
    {
        Log.Trace("{ProductId} {ObjectId} {CurrentPersonId} {IsSample}", productId, objectId, currentPersonId, isSample);

        if (!isSample)
            CheckModuleActivated();

        // A sample install skips both the activation check and this rights check; otherwise the
        // rights check uses the given person id, or null when none is given.
        if (!licenseService.CanUserManageAnyLicense(currentPersonId) && !isSample)
            throw new UnauthorizedAccessException($"User with ID {currentPersonService.Get()?.iPersonId} does not have permission to manage licenses.");

        // Only the first computer returned under the object is used; if the children include two
        // computers, only the first one listed gets the record.
        int? computerId = objectRepository.GetAllChildrenComputers(objectId.ToString()).FirstOrDefault();
        // An object with no child computer ends the call quietly, with no error and no record.
        if (computerId is null or 0) // nothing want to/can install
            return;

        var installation = installationRepository.GetProductInstallation(productId, computerId.Value);
        // The current person is looked up only when no id was passed in, and only after a target
        // computer has been found.
        currentPersonId ??= currentPersonService.Get().iPersonId;

        if (installation == null)
        {
            installationRepository.Create(productId, computerId.Value, note, currentPersonId.Value);
            return;
        }

        // An existing record without an install date is completed; one that already has a date is
        // left as it is, so repeating the call changes nothing.
        if (!installation.dteInstalled.HasValue)
            installationRepository.Update(installation.intInstHistId, currentPersonId.Value);
    }

    public void Uninstall(IEnumerable<int> installationIds)
    {
        Log.Trace("");

        // Unlike Install, there is no sample bypass: the activation check and the current user's
        // rights are always required.
        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
            throw new UnauthorizedAccessException($"User with ID {currentPersonService.Get()?.iPersonId} does not have permission to manage licenses.");

        installationRepository.Uninstall(installationIds, currentPersonService.Get().iPersonId);
    }

    public void SpecialInstallation(int productId, int objectId, string note, DateTime? validUntil)
    {
        Log.Trace("{ProductId} {ObjectId} {Note} {ValidUntil}", productId, objectId, note, validUntil);

        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
            throw new UnauthorizedAccessException($"User with ID {currentPersonService.Get()?.iPersonId} does not have permission to manage licenses.");

        // This call repeats the activation check and also requires read rights, so the caller
        // needs both manage and read rights.
        var specialInstallation = GetSpecialInstallation(productId, objectId);
        if (specialInstallation != null)
        {
            // Updating an existing special installation leaves license items and sharing as they
            // are; only creating one releases them.
            installationRepository.UpdateSpecialInstallation(productId, objectId, note, validUntil);
        }
        else // create
        {
            // The object id is stored directly as the computer node, unlike Install, which
            // resolves child computers first.
            var newSpecialInstallation = new Common.Model.Database.tblInstTrial
            {
                lintProductId = productId,
                lintComputerNodeId = objectId,
                txtDesc = note,
                ValidUntil = validUntil
            };

            // Releasing the license items, removing sharing and inserting the record share one
            // transaction, and the commit comes last, so an exception before it leaves the work
            // uncommitted.
            using var scope = dbContext.GetScope();
            scope.BeginTransaction();

            // release all commercial licenses of the product assigned to the computer
            var licenseItems = licenseItemRepository.GetByProductFromComputer(objectId, productId);
            foreach (var licenseItem in licenseItems)
                licenseService.Release(licenseItem.intLicHistItemId);

            licenseService.RemoveSharing(productId, objectId);
            installationRepository.SpecialInstallation(newSpecialInstallation);

            scope.CommitTransaction();
        }
    }

    public void RemoveSpecialInstallation(int productId, int objectId)
    {
        Log.Trace("{ProductId} {ObjectId}", productId, objectId);

        CheckModuleActivated();

        if (!licenseService.CanUserManageAnyLicense())
            throw new UnauthorizedAccessException($"User with ID {currentPersonService.Get()?.iPersonId} does not have permission to manage licenses.");

        installationRepository.RemoveSpecialInstallation(productId, objectId);
    }

    public Common.Model.Database.tblInstTrial GetSpecialInstallation(int productId, int objectId)
    {
        Log.Trace("{ProductId} {ObjectId}", productId, objectId);

        CheckModuleActivated();

        if (!licenseService.UserHasRightToReadAnyLicense())
            throw new UnauthorizedAccessException($"User with ID {currentPersonService.Get()?.iPersonId} does not have permission to read licenses.");

        return installationRepository.GetSpecialInstallation(productId, objectId);
    }

    private void CheckModuleActivated()
    {
        Log.Trace("");

        // All public methods depend on this check, so every operation fails while the module is
        // not activated.
        if (!activationKeyService.IsModuleActivated(Global.ModuleInfo.ModuleId.SoftwareAssetManagement))
            throw new UnauthorizedAccessException("SoftwareAssetManagement module is not activated.");
    }
}
