/*
 * Imports Microsoft 365 subscription licenses and their per-user assignments from Microsoft Graph
 * into the license tables. The entry point runs four steps in order: create or update license rows
 * from subscribed SKUs, resolve each licensed Graph user to an object-tree node or an external
 * object, reconcile stored assignments against that result, then clean up external objects. The
 * SkuId-to-license-id dictionary built in the first step decides which licenses the later steps
 * touch. Warnings from all steps collect in one shared StringBuilder that is written once to the
 * tenant diagnostics log. RunImportLicenses only queues the import as a background job.
 */
using System.Globalization;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using static Mimerex.API.Common.MSEntraTenant;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Hangfire;
using Hangfire.Server;
using Microsoft.Graph.Models;

namespace Mimerex.API.AM.Service
{
    public class M365LicenseImportService : ServiceBase, IM365LicenseImportService
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IPropertyRepository propertyRepository;
        private readonly IGraphApiService graphApiService;
        private readonly ILicenseRepository licenseRepository;
        private readonly IProductRepository productRepository;
        private readonly ICompanyRepository companyRepository;
        private readonly IProductService productService;
        private readonly ITenantLogService tenantLogService;
        private readonly IObjectRepository objectRepository;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly IMSEntraTenantService msEntraTenantService;
        private readonly ISpecialPersonTypeService specialPersonTypeService;
        private readonly IStringRepository stringRepository;

        /// <summary>
        /// UID used to find the producer company when a product has to be created; if no company
        /// has this UID, GetProductIdAsync throws and the import stops.
        /// </summary>
        private const int MicrosoftCompanyUid = 147;

        /// <summary>
        /// Column positions in the downloaded product CSV. ReadProductMapAsync only reads StringId
        /// and DisplayName; the other positions are not used.
        /// </summary>
        private enum M365ProductsCsvColumns
        {
            DisplayName = 0,
            StringId = 1,
            GIUD = 2,
            ServicePlanName = 3,
            ServicePlanId = 4,
            ServicePlansIncludedFriendlyNames = 5
        }

        public M365LicenseImportService(IHttpClientFactory httpClientFactory,
            IPropertyRepository propertyRepository,
            IGraphApiService graphApiService,
            ILicenseRepository licenseRepository,
            IProductRepository productRepository,
            ICompanyRepository companyRepository,
            IProductService productService,
            ITenantLogService tenantLogService,
            IObjectRepository objectRepository,
            IBackgroundJobService backgroundJobService,
            IMSEntraTenantService mSEntraTenantService,
            ISpecialPersonTypeService specialPersonTypeService,
            IStringRepository stringRepository)
        {
            this.httpClientFactory = httpClientFactory;
            this.propertyRepository = propertyRepository;
            this.graphApiService = graphApiService;
            this.licenseRepository = licenseRepository;
            this.productRepository = productRepository;
            this.companyRepository = companyRepository;
            this.productService = productService;
            this.tenantLogService = tenantLogService;
            this.objectRepository = objectRepository;
            this.backgroundJobService = backgroundJobService;
            this.msEntraTenantService = mSEntraTenantService;
            this.specialPersonTypeService = specialPersonTypeService;
            this.stringRepository = stringRepository;
        }

        /// <summary>
        /// The steps must run in this order: assignment processing needs the license map from the
        /// first step, and reconciliation needs both results. Every step uses the same tenant id.
        /// </summary>
        public async Task ImportLicesesAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            var logs = new System.Text.StringBuilder(1024);
            var applicationType = IWebServiceAuthenticationProvider.ApplicationType.M365Licenses;
            // Uses the first tenant that has the M365Licenses feature. If no tenant has it,
            // tenantId is null and that null is still passed to every Graph call.
            var tenantId = msEntraTenantService.GetByFeature(Feature.M365Licenses).FirstOrDefault()?.AzureTenantId;

            var skuIdToLicHistIdMap = await CreateOrUpdateLicensesAsync(applicationType, tenantId, logs, cancellationToken);
            var licenseToAssignmentInfo = await ProcessAssignmentsAsync(applicationType, tenantId, skuIdToLicHistIdMap, logs, cancellationToken);
            await AssignOrReleaseItemsAsync(skuIdToLicHistIdMap, licenseToAssignmentInfo, cancellationToken);
            await licenseRepository.ExternalObjectTableCleanupAsync(cancellationToken);

            // All warnings and the created/updated summary are written here as one diagnostics
            // entry, so a failure in an earlier step means nothing gets logged.
            tenantLogService.GetDiagnosticsLogger().Info(logs.ToString());
        }

        /// <summary>
        /// Compares stored valid items with the current Graph assignments, one license at a time,
        /// and only for licenses kept in the SkuId map. Two items match when they share a NodeId or
        /// an ExternalObjectId, but only if that id is set on the side used for the comparison.
        /// Example: stored {Node 5, Ext 9} and current {Node 5, Ext 12} release the Ext 9 item,
        /// assign Ext 12, and leave Node 5 alone.
        /// </summary>
        private async Task AssignOrReleaseItemsAsync(Dictionary<Guid, int> skuIdToLicHistIdMap, Dictionary<int, List<tblLicHistItem>> licenseToAssignmentInfo, CancellationToken cancellationToken)
        {
            // The repository context is set to the system person's id before any release or assign
            // call in the loop below.
            licenseRepository.SetContextInfo(specialPersonTypeService.GetSystem().iPersonId);
            foreach (var licenseId in skuIdToLicHistIdMap.Values)
            {
                var previousAssignments = licenseRepository.GetValidItems(licenseId);
                if (!licenseToAssignmentInfo.TryGetValue(licenseId, out var actualAssignments))
                {
                    // A license that no current user holds gets an empty list, so all of its
                    // previously valid items are released.
                    actualAssignments = [];
                }

                var assignmentsToRelease = previousAssignments.Where(p =>
                    !actualAssignments.Any(a => (a.NodeId.HasValue && a.NodeId == p.NodeId) || (a.ExternalObjectId.HasValue && a.ExternalObjectId == p.ExternalObjectId)));

                var assignmentsToDo = actualAssignments.Where(a =>
                    !previousAssignments.Any(p => (p.NodeId.HasValue && p.NodeId == a.NodeId) || (p.ExternalObjectId.HasValue && p.ExternalObjectId == a.ExternalObjectId)));

                foreach (var item in assignmentsToRelease)
                {
                    licenseRepository.Release(item.intLicHistItemId);
                }

                foreach (var item in assignmentsToDo)
                {
                    await licenseRepository.AssignToExistingOrCreateNewAsync(licenseId, item.NodeId, item.ExternalObjectId, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Builds a map from license id to the assignees found in Graph. Each licensed user adds
        /// one item per assigned SKU that is in the map. Each item carries exactly one id: the node
        /// id if the user exists in the object tree, otherwise an external object id, which is
        /// created if needed.
        /// </summary>
        private async Task<Dictionary<int, List<tblLicHistItem>>> ProcessAssignmentsAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, Dictionary<Guid, int> skuIdToLicHistIdMap, System.Text.StringBuilder logs, CancellationToken cancellationToken)
        {
            var licenseToAssignmentInfo = new Dictionary<int, List<tblLicHistItem>>();
            // When anonymization is on, external objects store the Graph user id and a fixed name
            // instead of the user principal name and display name.
            var anonymizeExternalUsers = propertyRepository.Software_Licenses_AnonymizeExternalObjectAssignments.Value;
            // The string loaded here becomes the Name of anonymized external objects.
            var nonProvisionedUserString = await stringRepository.GetByIdAsync(167, cancellationToken);
            foreach (var user in await GetUsersWithLicenseAsync(applicationType, tenantId, cancellationToken))
            {
                var userNodeIds = await objectRepository.GetUserByEmailOrUserNameAsync(user.Mail, user.UserPrincipalName, cancellationToken);
                int? nodeId = null;
                if (userNodeIds.Any())
                {
                    // When several tree objects match the mail or user name, the lowest id wins;
                    // the next check logs a warning about this.
                    nodeId = userNodeIds.Min();
                }

                if (userNodeIds.Count() > 1)
                {
                    logs.AppendLine($"Warning: Found more users with same E-mail '{user.Mail}' or same User name '{user.UserPrincipalName}' in the object tree, Taking ID {nodeId}.");
                }

                int? externalObjectId = null;
                // External objects are only looked up or created for users who are not found in
                // the object tree.
                if (!nodeId.HasValue)
                {
                    var externalObjects = await licenseRepository.GetExternalObjectAsync(user.Id, user.UserPrincipalName, cancellationToken);
                    if (externalObjects.Any())
                    {
                        // If several external objects match, the first one returned is used and a
                        // warning is logged further down.
                        var externalObject = externalObjects.First();
                        externalObjectId = externalObject.Id;
                        var updateNeeded = false;
                        // The object is only written back when its stored id or name differs from
                        // what the current anonymization mode expects. Turning the setting on or
                        // off therefore rewrites existing objects on the next run.
                        if (anonymizeExternalUsers && (externalObject.ExternalId != user.Id || externalObject.Name != nonProvisionedUserString))
                        {
                            externalObject.ExternalId = user.Id;
                            externalObject.Name = nonProvisionedUserString;
                            updateNeeded = true;
                        }
                        else if (!anonymizeExternalUsers && (externalObject.ExternalId != user.UserPrincipalName || externalObject.Name != user.DisplayName))
                        {
                            externalObject.ExternalId = user.UserPrincipalName;
                            externalObject.Name = user.DisplayName;
                            updateNeeded = true;
                        }

                        if (updateNeeded)
                        {
                            await licenseRepository.UpdateExternalObjectAsync(specialPersonTypeService.GetSystem().iPersonId, externalObject, cancellationToken);
                        }
                    }
                    else
                    {
                        var externalObject = new ExternalObject
                        {
                            Name = anonymizeExternalUsers ? nonProvisionedUserString : user.DisplayName,
                            ExternalId = anonymizeExternalUsers ? user.Id : user.UserPrincipalName,
                            ExternalObjectTypeId = 1
                        };
                        // The newly created object is used right away for this user's assignments.
                        int newExternalObjectId = await licenseRepository.CreateExternalObjectAsync(externalObject, cancellationToken);
                        externalObjectId = newExternalObjectId;
                    }

                    if (externalObjects.Count() > 1)
                    {
                        logs.AppendLine($"Warning: Found more external objects with same User name '{user.UserPrincipalName}', taking ID {externalObjectId}.");
                    }
                }

                foreach (var assignedLicense in user.AssignedLicenses)
                {
                    // SKUs left out of the license map in the first step, such as disabled or
                    // non-user SKUs, are dropped here and never assigned.
                    if (!skuIdToLicHistIdMap.TryGetValue(assignedLicense.SkuId.Value, out var licHistId))
                    {
                        Log.Trace("Skipping invalid license SkuId {SkuId}", assignedLicense.SkuId.Value);
                        continue;
                    }

                    if (!licenseToAssignmentInfo.ContainsKey(licHistId))
                    {
                        licenseToAssignmentInfo.Add(licHistId, new List<tblLicHistItem>());
                    }

                    licenseToAssignmentInfo[licHistId].Add(new tblLicHistItem { NodeId = nodeId, ExternalObjectId = externalObjectId });
                }
            }

            return licenseToAssignmentInfo;
        }

        /// <summary>
        /// Goes through the tenant's subscribed SKUs and creates or updates one license row per
        /// usable SKU. It returns SkuId to license id for every SKU it keeps. Per-license warnings
        /// are gathered in a local builder and appended to the shared log after the count summary.
        /// </summary>
        private async Task<Dictionary<Guid, int>> CreateOrUpdateLicensesAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, System.Text.StringBuilder log, CancellationToken cancellationToken)
        {
            int numberOfCreated = 0, numberOfUpdated = 0;
            var skuIdToLicHistIdMap = new Dictionary<Guid, int>();
            var stringBuilder = new System.Text.StringBuilder(1024);
            // The product map is downloaded before any SKU is processed, so a failed download
            // stops the import before any license is changed.
            var productMap = await ReadProductMapAsync();

            foreach (var subscribedSku in await GetSubscribedSkusAsync(applicationType, tenantId, cancellationToken))
            {
                // Only SKUs that apply to users and have both a part number and an id are
                // processed.
                if (subscribedSku == null || subscribedSku.SkuPartNumber == null || !subscribedSku.SkuId.HasValue || subscribedSku.AppliesTo != "User")
                {
                    Log.Trace("Subscription was skipped - appliesTo={AppliesTo}", subscribedSku.AppliesTo);
                    continue;
                }

                // Licenses are matched by SkuPartNumber, the same value that
                // CreateNewLicenseModelAsync stores in UId.
                var license = await licenseRepository.GetByExternalIdAsync(subscribedSku.SkuPartNumber, cancellationToken);

                // An SKU with zero or fewer enabled prepaid units expires its existing license as
                // of today, unless it already has an expiry date. It is then left out of the map,
                // so its assignments are not reconciled. If PrepaidUnits is null, the SKU is not
                // skipped.
                if (subscribedSku.PrepaidUnits != null && subscribedSku.PrepaidUnits.Enabled <= 0)
                {
                    if (license != null && !license.dteDateExpire.HasValue)
                    {
                        license.dteDateExpire = DateTime.UtcNow.Date;
                        licenseRepository.Update(license);
                    }

                    Log.Trace("Skipping SKU {SkuPartNumber} ({SkuId}), Prepaid units, enabled={Enabled}, suspended={Suspended}, warning={Warning}, lockedOut={LockedOut}", subscribedSku.SkuPartNumber, subscribedSku.SkuId, subscribedSku.PrepaidUnits?.Enabled, subscribedSku.PrepaidUnits?.Suspended, subscribedSku.PrepaidUnits?.Warning, subscribedSku.PrepaidUnits?.LockedOut);
                    continue;
                }

                if (license != null)
                {
                    // Only licenses of kind 2 (per user) are imported. An existing license of
                    // another kind is left unchanged and out of the map.
                    if (license.LicKindId != 2)
                    {
                        stringBuilder.AppendLine($"Warning: License with UId '{license.UId}' can't be processed because of its quatity unit (must be 'per user')");
                        continue;
                    }

                    if (license.AutoAssign)
                    {
                        stringBuilder.AppendLine($"Warning: License with Uid '{license.UId}' uses automatic assigning. For proper functioning, turn off this feature for this license.");
                        continue;
                    }

                    // Clears an expiry set by an earlier run, so the license becomes active again
                    // once units are enabled.
                    license.dteDateExpire = null;
                }

                if (license == null)
                {
                    license = await CreateNewLicenseModelAsync(subscribedSku, productMap, cancellationToken);
                }

                // The license count follows the enabled prepaid units and becomes null when Graph
                // reports no prepaid units.
                license.LicenseCount = subscribedSku.PrepaidUnits?.Enabled;

                int licHistId;
                // A new model from CreateNewLicenseModelAsync has id 0, so it goes to Create,
                // while loaded licenses go to Update.
                if (license.intLicHistId > 0)
                {
                    licenseRepository.Update(license);
                    licHistId = license.intLicHistId;
                    ++numberOfUpdated;
                }
                else
                {
                    licHistId = licenseRepository.Create(license);
                    ++numberOfCreated;
                }

                // Add expects each SkuId only once in the Graph result.
                skuIdToLicHistIdMap.Add(subscribedSku.SkuId.Value, licHistId);
            }

            log.AppendLine($"MS365 license import: {numberOfCreated} licenses were created and {numberOfUpdated} updated.");
            if (stringBuilder.Length > 0)
            {
                log.AppendLine(stringBuilder.ToString());
            }

            return skuIdToLicHistIdMap;
        }

        private async Task<IEnumerable<SubscribedSku>> GetSubscribedSkusAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
        {
            var graphUrl = $"https://graph.microsoft.com/v1.0/subscribedSkus";
            // The paginated helper collects all pages of the subscribedSkus collection.
            return await graphApiService.GetGraphPaginatedData<SubscribedSku>(graphUrl, applicationType, tenantId, cancellationToken);
        }

        private async Task<IEnumerable<User>> GetUsersWithLicenseAsync(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
        {
            // $select keeps user payloads to the fields used later. Users whose AssignedLicenses
            // is null or empty are filtered out, because null > 0 evaluates to false.
            var graphUrl = $"https://graph.microsoft.com/v1.0/users?$select=id,userPrincipalName,displayName,mail,assignedLicenses";
            return (await graphApiService.GetGraphPaginatedData<User>(graphUrl, applicationType, tenantId, cancellationToken)).Where(x => x.AssignedLicenses?.Count > 0);
        }

        /// <summary>
        /// The product name comes from the CSV map keyed by SkuPartNumber and falls back to a name
        /// derived from the part number. It is used both as the license name and to find or create
        /// the product.
        /// </summary>
        private async Task<tblLicHist> CreateNewLicenseModelAsync(SubscribedSku subscribedSku, Dictionary<string, string> productMap, CancellationToken cancellationToken)
        {
            if (!productMap.TryGetValue(subscribedSku.SkuPartNumber, out var productName))
            {
                productName = ConvertSkuPartNumberToProductName(subscribedSku.SkuPartNumber);
            }

            var productId = await GetProductIdAsync(productName, cancellationToken);

            // LicKindId 2 and AutoAssign false match the checks in CreateOrUpdateLicensesAsync, so
            // on later runs this license is updated instead of skipped.
            return new tblLicHist()
            {
                txtLicName = productName,
                lintProductId = productId,
                dteDate = DateTime.UtcNow.Date,
                CreatedDate = DateTime.UtcNow,
                LicKindId = 2,
                LicTypeId = 1,
                AutoAssign = false,
                UId = subscribedSku.SkuPartNumber,
                CoverPackPartsWithoutPackageInstalled = true
            };
        }

        /// <summary>
        /// Finds a product by full name and otherwise creates one under the Microsoft producer
        /// company. Each new product is queued for validation.
        /// </summary>
        private async Task<int> GetProductIdAsync(string productName, CancellationToken cancellationToken)
        {
            var productId = await productRepository.GetIdByFullNameAsync(productName, cancellationToken);
            if (productId == null)
            {
                var companyId = await companyRepository.GetIdByUidAsync(MicrosoftCompanyUid, cancellationToken) ?? throw new InvalidOperationException($"Can't find the Microsoft Corporation company (UID: {MicrosoftCompanyUid}");
                var product = new tblProduct
                {
                    txtName = productName,
                    lintProducerCompanyId = companyId,
                    lintProductTypeId = 1,
                    SamTypeId = 1,
                    ProductStateId = 1,
                    bolValid = true,
                    dteTimeStamp = DateTime.UtcNow
                };
                // The new product id is placed in productId, so the single return below serves
                // both the found case and the created case.
                productId = productRepository.Create(product);
                productService.AddToValidationQueueTable(productId.Value);
                Log.Info($"Created a new product '{productName}' with ID: {productId.Value}");
            }

            return productId.Value;
        }

        /// <summary>
        /// Underscores become spaces, and each word is lowercased and then title-cased with the
        /// current culture. Example: "POWER_BI_PRO" becomes "power bi pro" and then "Power Bi Pro".
        /// </summary>
        private string ConvertSkuPartNumberToProductName(string skuPartNumber)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(skuPartNumber.Replace("_", " ").ToLower());
        }

        /// <summary>
        /// Downloads the product CSV from a configured URL and maps each row's StringId to its
        /// DisplayName. An HTTP error status throws through EnsureSuccessStatusCode. The file is
        /// downloaded again on every import.
        /// </summary>
        private async Task<Dictionary<string, string>> ReadProductMapAsync()
        {
            using var httpClient = httpClientFactory.CreateClient();
            var response = await httpClient.GetAsync(propertyRepository.ImportM365Licenses_ProductsUrl.Value);
            response.EnsureSuccessStatusCode();
            using var csvReader = new CsvReader(await response.Content.ReadAsStreamAsync(), System.Text.Encoding.Default);
            csvReader.Separator = ",";
            int i = 1;
            string[] line = csvReader.GetCsvLine();
            var result = new Dictionary<string, string>();
            while (line != null)
            {
                // The counter i skips the header row, and rows with fewer than two fields are
                // ignored. A repeated StringId overwrites the earlier row, so the last occurrence
                // wins. Example: "Name A,SKU_A,..." stores map["SKU_A"] = "Name A".
                if (i > 1 && line != null && line.Length > 1)
                {
                    result[line[(int)M365ProductsCsvColumns.StringId]] = line[(int)M365ProductsCsvColumns.DisplayName];
                }

                line = csvReader.GetCsvLine();
                ++i;
            }

            return result;
        }

        public void RunImportLicenses()
        {
            Log.Trace("");

            // The job runs with no cancellation token and calls the method through the interface,
            // so the background worker resolves its own service instance instead of using this
            // one.
            backgroundJobService.BackgroundJobClient.Enqueue<IM365LicenseImportService>(s => s.ImportLicesesAsync(CancellationToken.None));
        }
    }
}
