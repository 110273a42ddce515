/*
 * Imports Microsoft 365 licenses from Microsoft Graph into the license tables and reconciles who
 * holds them. RunImportLicenses only enqueues ImportLicesesAsync as a background job. That method
 * first creates or updates one license per usable subscribed SKU, then maps each licensed Graph
 * user to an object-tree user or an external object, and finally diffs those assignments against
 * the stored valid items to release or assign. The SkuId-to-license-id map from the first step is
 * what joins the later steps, so they must run in that order. Warnings gathered in one shared
 * StringBuilder are written to the tenant diagnostics log at the end.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Context;
using System.Net.Http;
using Mimerex.API.Common.Repository;
using Mimerex.API.Utils;
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.AM.Service;
using Mimerex.API.Resources;

namespace Mimerex.API.AM.Service.Implementation;

/// <summary>
/// Holds no state between runs apart from the injected services, so each import rebuilds its maps
/// from scratch.
/// </summary>
public class M365LicenseImportService : ServiceBase, IM365LicenseImportService
{
    private HttpClient httpClient;
    private readonly IPropertyRepository propertyRepository;
    private readonly IGraphApiService graphApiService;
    private readonly ILicenseRepository licenseRepository;
    private readonly IProductRepository productRepository;
    private readonly ICompanyRepository companyRepository;
    private IProductService productService;
    private readonly ITenantLogService tenantLogService;
    private readonly IObjectRepository objectRepository;
    private readonly IBackgroundJobService backgroundJobService;
    private readonly IMSEntraTenantService mSEntraTenantService;
    private readonly ISpecialPersonTypeService specialPersonTypeService;
    
    /// <summary>
    /// UID of the producer company that GetProductIdAsync looks up when it has to create a product;
    /// if no company has this UID, product creation throws.
    /// </summary>
    private const int MicrosoftCompanyUid = 147;
    
    /// <summary>
    /// Member order is the column position in the product CSV, so the cast gives the field index:
    /// DisplayName is 0 and StringId is 1. Only those two columns are read.
    /// </summary>
    private enum M365ProductsCsvColumns
    {
        DisplayName,
        StringId,
        GIUD,
        ServicePlanName,
        ServicePlanId,
        ServicePlansIncludedFriendlyNames
    }
    
    public M365LicenseImportService(HttpClient httpClient, IPropertyRepository propertyRepository,
        IGraphApiService graphApiService, ILicenseRepository licenseRepository,
        IProductRepository productRepository, ICompanyRepository companyRepository,
        IProductService productService, ITenantLogService tenantLogService, IObjectRepository objectRepository,
        IBackgroundJobService backgroundJobService, IMSEntraTenantService mSEntraTenantService,
        ISpecialPersonTypeService specialPersonTypeService)
    {
        this.httpClient = httpClient;
        this.propertyRepository = propertyRepository;
        this.graphApiService = graphApiService;
        this.licenseRepository = licenseRepository;
        this.productRepository = productRepository;
        this.companyRepository = companyRepository;
        this.productService = productService;
        this.tenantLogService = tenantLogService;
        this.objectRepository = objectRepository; 
        this.backgroundJobService = backgroundJobService;
        this.mSEntraTenantService = mSEntraTenantService;
        this.specialPersonTypeService = specialPersonTypeService;
    }

    /// <summary>
    /// Runs the whole import: licenses first, then assignments, then release/assign, then
    /// external-object cleanup. An exception in any step stops the later steps, and the collected
    /// log text is then never written.
    /// </summary>
    public async Task ImportLicesesAsync(CancellationToken cancellationToken)
    {
        Log.Trace(""); // don't need to log request
        StringBuilder logs = new(1024);
        IWebServiceAuthenticationProvider.ApplicationType applicationType = IWebServiceAuthenticationProvider.ApplicationType.M365Licenses;
        // Only the first tenant with the M365Licenses feature is imported. If no tenant has it,
        // tenantId is null and is still passed to both Graph calls.
        string tenantId = mSEntraTenantService.GetByFeature(Feature.M365Licenses).FirstOrDefault()?.AzureTenantId;
        Dictionary<Guid, int> skuIdToLicHistIdMap = await CreateOrUpdateLicensesAsync(applicationType, tenantId, logs, cancellationToken);
        // Needs the map from the previous call, because assigned SKUs missing from it are ignored.
        Dictionary<int, List<tblLicHistItem>> licenseToAssignmentInfo = await ProcessAssignmentsAsync(applicationType, tenantId, skuIdToLicHistIdMap, logs, cancellationToken);
        await AssignOrReleaseItemsAsync(skuIdToLicHistIdMap, licenseToAssignmentInfo, cancellationToken);
        // Runs after assignments are reconciled, so external objects that were just released are
        // already reflected when the cleanup runs.
        await licenseRepository.ExternalObjectTableCleanupAsync(cancellationToken);
        // Logged once at the end so that counts and all warnings appear as a single entry.
        tenantLogService.GetDiagnosticsLogger().Info(logs.ToString()); 
    }

    /// <summary>
    /// Only licenses present in the map are reconciled, so SKUs skipped during license import keep
    /// their stored assignments unchanged. Two items are treated as the same holder when they share
    /// a non-null NodeId or a non-null ExternalObjectId; null never matches null.
    /// </summary>
    private async Task AssignOrReleaseItemsAsync(Dictionary<Guid, int> skuIdToLicHistIdMap, Dictionary<int, List<tblLicHistItem>> licenseToAssignmentInfo, CancellationToken cancellationToken)
    {
        // If we assigning or releasing users automatically, give it system SpecialPersonType embedded context
        licenseRepository.SetContextInfo(specialPersonTypeService.GetSystem().iPersonId);
        
        foreach (int licenseId in skuIdToLicHistIdMap.Values)
        {
            IEnumerable<tblLicHistItem> previousAssignments = licenseRepository.GetValidItems(licenseId);

            // A license that no Graph user holds gets an empty list, so every one of its
            // previously valid items is released.
            if (!licenseToAssignmentInfo.TryGetValue(licenseId, out List<tblLicHistItem> actualAssignments)){
                actualAssignments = new List<tblLicHistItem>();
            }
            
            // Deferred LINQ query, evaluated by the foreach below. Example: stored items {NodeId
            // 5} and {ExternalObjectId 9} against actual {NodeId 5} release only the
            // ExternalObjectId 9 item.
            IEnumerable<tblLicHistItem> toRelease = previousAssignments.Where(p =>
                !actualAssignments.Any(a => {
                    if (a.NodeId != null && a.NodeId == p.NodeId)
                        return true;
                    if (a.ExternalObjectId != null && a.ExternalObjectId == p.ExternalObjectId)
                        return true;
                    return false;
                }));
                
            // The mirror of toRelease: actual holders with no matching stored item. With the
            // example above, nothing is assigned because NodeId 5 already exists.
            IEnumerable<tblLicHistItem> toAssign = actualAssignments.Where(a =>
                !previousAssignments.Any(p => {
                    if (p.NodeId != null && p.NodeId == a.NodeId)
                        return true;
                    if (p.ExternalObjectId != null && p.ExternalObjectId == a.ExternalObjectId)
                        return true;
                    return false;
                }));
                
            // Releases run before assignments, and toAssign is only evaluated after all of them.
            foreach (tblLicHistItem toReleaseItem in toRelease)
            {
                licenseRepository.Release(toReleaseItem.intLicHistItemId);
            }
            
            foreach (tblLicHistItem toAssignItem in toAssign) 
            {
                // Passes whichever identity ProcessAssignmentsAsync resolved; the repository
                // either reuses an existing item or creates a new one.
                await licenseRepository.AssignToExistingOrCreateNewAsync(licenseId, toAssignItem.NodeId, toAssignItem.ExternalObjectId, cancellationToken);
            }
        }
    }
    
    /// <summary>
    /// Builds, for each license id, one item per licensed Graph user whose SKU is in the map. Each
    /// item carries either an object-tree NodeId or an ExternalObjectId, never both, because
    /// external objects are only resolved when no tree user matched.
    /// </summary>
    private async Task<Dictionary<int, List<tblLicHistItem>>> ProcessAssignmentsAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId,
        Dictionary<Guid, int> skuIdToLicHistIdMap, StringBuilder logs, CancellationToken cancellationToken)
    {
        Dictionary<int, List<tblLicHistItem>> licenseToAssignmentInfo = new();
        // Read once per run, so changing the setting takes effect on the next import and rewrites
        // existing external objects then.
        bool anonymizeExternalUsers = propertyRepository.Software_Licenses_AnonymizeExternalObjectAssignments.Value;
        string nonProvisionedUserString = Localization.NonProvisionedUser;
        
        foreach (User user in await GetUsersWithLicenseAsync(applicationType, tenantId, cancellationToken))
        {
            IEnumerable<int> userIds = await objectRepository.GetUserByEmailOrUserNameAsync(user.Mail, user.UserPrincipalName, cancellationToken);
            // When several tree objects match by mail or user name, the lowest id wins. For
            // example, matches {42, 17} give 17 and a warning.
            int? userId = userIds.Any() ? userIds.Min() : null;
            
            if (userIds.Count() > 1)
            {
                logs.AppendLine($"Warning: Found more users with same E-mail '{user.Mail}' or same User name '{user.UserPrincipalName}' in the object tree, Taking ID {userId}.");
            }
            
            int? externalObjectId = null;
            
            if (userId is null)
            {
                // Looks up the external object by Graph id or user principal name, so a record is
                // still found after the anonymize setting switches which of the two is stored as
                // ExternalId.
                IEnumerable<ExternalObject> externalObjects = await licenseRepository.GetExternalObjectAsync(user.Id, user.UserPrincipalName, cancellationToken);
                
                if (externalObjects.Any())
                {
                    // With several matches the first returned is used and a warning is logged
                    // further down.
                    ExternalObject externalObject = externalObjects.First();
                    externalObjectId = externalObject.Id;
                    
                    bool isNameOrExternalIdChanged = false;
                    
                    // Anonymized records store the Graph id and the localized placeholder name;
                    // otherwise they store the principal name and display name. Either way, the
                    // record is only rewritten when a stored value differs.
                    if (anonymizeExternalUsers)
                    {
                        if (externalObject.ExternalId != user.Id || externalObject.Name != nonProvisionedUserString)
                        {
                            externalObject.ExternalId = user.Id;
                            externalObject.Name = nonProvisionedUserString;
                            isNameOrExternalIdChanged = true;
                        }
                    }
                    else
                    {
                        if (externalObject.ExternalId != user.UserPrincipalName || externalObject.Name != user.DisplayName)
                        {
                            externalObject.ExternalId = user.UserPrincipalName;
                            externalObject.Name = user.DisplayName;
                            isNameOrExternalIdChanged = true;
                        }
                    }
                    
                    if (isNameOrExternalIdChanged)
                    {
                        await licenseRepository.UpdateExternalObjectAsync(externalObject, cancellationToken);
                    }
                }
                else
                {
                    // Users unknown to both the tree and the external-object table get a new
                    // GraphUser external object, whose new id is used for the assignment.
                    ExternalObject externalObject = new()
                    {
                        Name = anonymizeExternalUsers ? nonProvisionedUserString : user.DisplayName,
                        ExternalId = anonymizeExternalUsers ? user.Id : user.UserPrincipalName,
                        ExternalObjectTypeId = (int)ExternalObject.ExternalObjectType.GraphUser
                    };

                    int externalObjectIdSQL = await licenseRepository.CreateExternalObjectAsync(externalObject, cancellationToken);
                    externalObjectId = externalObjectIdSQL;
                }
                
                // Count is 0 after a create, so this warns only when the lookup returned
                // duplicates.
                if (externalObjects.Count() > 1)
                {
                    logs.AppendLine($"Warning: Found more external objects with same User name '{user.UserPrincipalName}', taking ID {externalObjectId}.");
                }
            } 

            // AssignedLicenses is non-null and non-empty here, because GetUsersWithLicenseAsync
            // filters out users without licenses.
            foreach (AssignedLicense assignedLicense in user.AssignedLicenses)
            {
                // SKUs missing from the map were skipped during license import (not user-level, no
                // enabled units, wrong kind, auto-assign on), so their assignments are dropped
                // here.
                if (!skuIdToLicHistIdMap.TryGetValue(assignedLicense.SkuId.Value, out int licenseId))
                {
                    Log.Trace("Skipping invalid license SkuId {SkuId}", assignedLicense.SkuId.Value);
                    continue;
                }

                // Lists are created on first use, so licenses with no assigned user have no key at
                // all.
                if (!licenseToAssignmentInfo.ContainsKey(licenseId))
                {
                    licenseToAssignmentInfo.Add(licenseId, new List<tblLicHistItem>());
                }
                
                licenseToAssignmentInfo[licenseId].Add(
                    new tblLicHistItem
                    {
                        NodeId = userId,
                        ExternalObjectId = externalObjectId,
                    }
                );
            }
        }
        
        return licenseToAssignmentInfo;
    }
    
    // Returns mapping of skuId to licenseId
    private async Task<Dictionary<Guid, int>> CreateOrUpdateLicensesAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, StringBuilder log, CancellationToken cancellationToken)
    {
        // Processes each subscribed SKU in one pass: skips unusable ones, expires SKUs with no
        // enabled units, reactivates or creates the license, and sets its count from the enabled
        // prepaid units.
        Dictionary<Guid, int> skuIdToLicHistIdMap = new();
        int created = 0, updated = 0;
        StringBuilder quantityWarnings = new(1024);

        // Downloaded before any SKU is touched, so a failed download throws before anything in the
        // database changes.
        Dictionary<string, string> productMap = await ReadProductMapAsync();
        
        foreach(SubscribedSku subscribedSku in await GetSubscribedSkusAsync(applicationType, tenantId, cancellationToken))
        {
            // Only SKUs that have a part number and an id and apply to "User" are imported; for
            // example, an SKU applying to a company is skipped.
            if (subscribedSku?.SkuPartNumber == null || subscribedSku.SkuId == null || subscribedSku.AppliesTo != "User")
            {
                Log.Trace("Subscription was skipped - appliesTo={AppliesTo}", subscribedSku.AppliesTo);
                continue;
            }

            // The license is found by SkuPartNumber because new licenses store it as their UId.
            tblLicHist licenseModel = await licenseRepository.GetByExternalIdAsync(subscribedSku.SkuPartNumber, cancellationToken);

            // Matches only when PrepaidUnits is non-null and Enabled is zero or less; a null
            // PrepaidUnits falls through and gives a null LicenseCount. The expiry date is set
            // only once, so later runs keep the first expiry date.
            if (subscribedSku.PrepaidUnits is { Enabled: <= 0 })
            {
                // on the M365 site we cannot see licenses with Enabled = 0, so we have to expire them
                if (licenseModel is not null && licenseModel.dteDateExpire is null)
                {
                    licenseModel.dteDateExpire = DateTime.UtcNow.Date;
                    licenseRepository.Update(licenseModel);
                }

                Log.Trace("Skipping SKU {SkuPartNumber} ({SkuId}), Prepaid units, enabled={Enabled}, suspended={Suspended}, warning={Warning}, lockedOut={LockedOut}",
                    subscribedSku.SkuPartNumber, subscribedSku.SkuId, subscribedSku.PrepaidUnits?.Enabled,
                    subscribedSku.PrepaidUnits?.Suspended,
                    subscribedSku.PrepaidUnits?.Warning, subscribedSku.PrepaidUnits?.LockedOut);
                continue;
            }

            if (licenseModel is not null)
            {
                // 2 is the per-user kind that CreateNewLicenseModelAsync also sets; licenses of
                // any other kind are left out of the map, and so are their assignments.
                if (licenseModel.LicKindId != 2)
                {
                    quantityWarnings.AppendLine($"Warning: License with UId '{licenseModel.UId}' can't be processed because of its quatity unit (must be 'per user')");
                    continue;
                }

                // Auto-assigned licenses are skipped so the import does not compete with automatic
                // assignment.
                if (licenseModel.AutoAssign)
                {
                    quantityWarnings.AppendLine($"Warning: License with Uid '{licenseModel.UId}' uses automatic assigning. For proper functioning, turn off this feature for this license.");
                    continue;
                }
                
                // Clears an expiry set by an earlier run, for example when the SKU regains enabled
                // units.
                licenseModel.dteDateExpire = null; 
            }

            if (licenseModel is null)
            {
                licenseModel = await CreateNewLicenseModelAsync(subscribedSku, productMap, cancellationToken);
            }

            // For example, 25 enabled prepaid units give a LicenseCount of 25, replacing any
            // stored value.
            licenseModel.LicenseCount = subscribedSku.PrepaidUnits?.Enabled;
            int licenseId = 0;

            // A model from CreateNewLicenseModelAsync still has id 0, so it is created; loaded
            // models are updated.
            if (licenseModel.intLicHistId > 0)
            {
                licenseRepository.Update(licenseModel);
                licenseId = licenseModel.intLicHistId;
                updated++;
            }
            else
            {
                licenseId = licenseRepository.Create(licenseModel);
                created++;
            }

            // Dictionary.Add throws if the same SkuId arrives twice, which aborts the whole
            // import.
            skuIdToLicHistIdMap.Add(subscribedSku.SkuId.Value, licenseId);
        }
        
        // Counts cover only SKUs that reached the create or update step; skipped and expired SKUs
        // are not counted.
        log.AppendLine($"MS365 license import: {created} licenses were created and {updated} updated.");
        if (quantityWarnings.Length > 0)
        {
            log.AppendLine(quantityWarnings.ToString());
        };
        
        return skuIdToLicHistIdMap;
    }

    private async Task<IEnumerable<SubscribedSku>> GetSubscribedSkusAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId,
        CancellationToken cancellationToken)
    {
        // GET /subscribedSkus
        // Get subscriptions (tenant licenses)
        // IMPORTANT: Returns tenant licenses that are not available to users
        // To test in Graph Explorer you have to have appropriate permission (Consent: Directory.Read.All, Organization.Read.All)
        // https://learn.microsoft.com/en-us/graph/api/subscribedsku-list?view=graph-rest-1.0&tabs=http
        const string requestUri = "https://graph.microsoft.com/v1.0/subscribedSkus";

        // The Graph service collects every page, so the caller receives the full SKU list.
        return await graphApiService.GetGraphPaginatedData<SubscribedSku>(requestUri, applicationType, tenantId, cancellationToken: cancellationToken);
    }

    private async Task<IEnumerable<User>> GetUsersWithLicenseAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
    {
        // GET /users
        // Get users from the tenant, returning only assigned licenses.
        // https://learn.microsoft.com/en-us/graph/api/user-list?view=graph-rest-1.0&tabs=http#example-3-list-users-s-memberof-information , does not work with filtering 'eq null'
        // https://learn.microsoft.com/en-us/graph/api/user-list?view=graph-rest-1.0&tabs=http#example-2-list-users-s-assignedlicenses-information, filter returns only enabled users 
        const string requestUri = "https://graph.microsoft.com/v1.0/users?$select=id,userPrincipalName,displayName,mail,assignedLicenses";

        IEnumerable<User> users = await graphApiService.GetGraphPaginatedData<User>(requestUri, applicationType, tenantId, cancellationToken: cancellationToken);
        // Users whose AssignedLicenses is null or empty are dropped; the null-conditional keeps a
        // null collection from throwing.
        return users.Where(x => x.AssignedLicenses?.Count > 0);
    }

    private async Task<tblLicHist> CreateNewLicenseModelAsync(SubscribedSku subscribedSku, Dictionary<string, string> productMap,
        CancellationToken cancellationToken)
    {
        // find license name and product name
        if (!productMap.TryGetValue(subscribedSku.SkuPartNumber, out string productName))
        {
            // Fallback when the CSV has no entry for the part number: underscores become spaces
            // and the text is title-cased, for example "ABC_DEF" becomes "Abc Def".
            productName = ConvertSkuPartNumberToProductName(subscribedSku.SkuPartNumber);
        }

        // May create a new product as a side effect, even though the license itself is only saved
        // later by the caller.
        int productId = await GetProductIdAsync(productName, cancellationToken);
            
        // Create the license model
        tblLicHist licenseModel = new tblLicHist
        {
            txtLicName = productName,
            lintProductId = productId,
            dteDate = DateTime.UtcNow.Date,
            CreatedDate = DateTime.UtcNow,
            LicKindId = 2, // 2 = per user
            LicTypeId = 1,
            AutoAssign = false,
            UId = subscribedSku.SkuPartNumber,
            CoverPackPartsWithoutPackageInstalled = true
        };
        
        // Returned unsaved, with intLicHistId still 0, which makes the caller create it.
        return licenseModel;
    }

    /// <summary>
    /// Finds a product by full name or creates one under the company with MicrosoftCompanyUid, so
    /// repeated imports reuse the same product for the same name.
    /// </summary>
    private async Task<int> GetProductIdAsync(string productName, CancellationToken cancellationToken)
    {
        int? productId = await productRepository.GetIdByFullNameAsync(productName, cancellationToken);

        // Create the product if it doesn't exist yet
        if (!productId.HasValue)
        {
            // Throws InvalidOperationException when the company is missing, which ends the import
            // before the license is created.
            int producerCompanyId = (await companyRepository.GetIdByUidAsync(MicrosoftCompanyUid, cancellationToken)) ?? throw new InvalidOperationException($"Can't find the Microsoft Corporation company (UID: {MicrosoftCompanyUid}");
            
            tblProduct product = new()
            {
                txtName = productName,
                lintProducerCompanyId = producerCompanyId,
                lintProductTypeId = (int)tblProduct.ProductType.Product,
                SamTypeId = (int)tblProduct.SamType.Full,
                ProductStateId = (int)tblProduct.ProductStateType.Used,
                bolValid = true,
                dteTimeStamp = DateTime.UtcNow
            };

            productId = productRepository.Create(product);
            
            // A newly created product is queued for validation right away, using the id returned
            // by Create.
            productService.AddToValidationQueueTable(productId.Value);

            Log.Info($"Created a new product '{productName}' with ID: {productId.Value}");
        }

        return productId.Value;
    }
    
    private string ConvertSkuPartNumberToProductName(string skuPartNumber)
    {
        // Title casing follows the current culture, so the generated name can differ between
        // server locales.
        return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(skuPartNumber.Replace("_", " ").ToLower());
    }

    /// <summary>
    /// Downloads the product CSV from the configured URL and maps string id to display name.
    /// EnsureSuccessStatusCode throws on a non-success response.
    /// </summary>
    private async Task<Dictionary<string, string>> ReadProductMapAsync()
    {
        HttpResponseMessage response = await httpClient.GetAsync(propertyRepository.ImportM365Licenses_ProductsUrl.Value);
        response.EnsureSuccessStatusCode();

        using (CsvReader csvReader = new(await response.Content.ReadAsStreamAsync(), Encoding.Default)
               {
                   Separator = ","
               }) 
        {
            int lineIndex = 1;
            string[] csvLine = csvReader.GetCsvLine();
            Dictionary<string, string> productMap = new Dictionary<string, string>();
            while (csvLine != null)
            {
                if (lineIndex > 1 && csvLine is not null && csvLine.Length > 1)
                {
                    productMap[csvLine[(int)M365ProductsCsvColumns.StringId]] = csvLine[(int)M365ProductsCsvColumns.DisplayName];
                }
            
                csvLine = csvReader.GetCsvLine();
                lineIndex++;
            }
            
            return productMap;
        }
    }

    /// <summary>
    /// Returns right after queuing; the job resolves IM365LicenseImportService when it runs and
    /// gets CancellationToken.None, so it cannot be cancelled through this call.
    /// </summary>
    public void RunImportLicenses()
    {
        Log.Trace(""); // don't need to log request  
        backgroundJobService.BackgroundJobClient.Enqueue<IM365LicenseImportService>(s => s.ImportLicesesAsync(CancellationToken.None));
    }
}
