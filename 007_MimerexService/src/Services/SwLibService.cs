/*
 * Keeps the local software library current and forwards queued user requests to the library web
 * service. DownloadAndUpdateLibraryAsync is throttled by the in-memory lastTry time. It loads a
 * newer library from a configured file or over HTTP into a MemoryStream, hands it to
 * assetLibService for the upgrade, then registers the download and clears the evaluator image
 * cache. SendSwLibUnknownRegAsync drains the tSwLibAddUnknown queue one row at a time, reading
 * each row under a short Serializable transaction and dispatching it to a scan-issue,
 * unknown-software or new-product handler. Those handlers call swLibWsExternalService and then
 * either delete the row or store it back with dNextTry one day later.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Hangfire;
using Hangfire.SqlServer;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.Context.DB;
using Mimerex.Service.Services.Interfaces;
using System.Transactions;


namespace Mimerex.Service.Services
{
    /// <summary>
    /// The only state shared between calls is lastTry. Progress on queued requests is kept in the
    /// tSwLibAddUnknown rows through swLibRepository.
    /// </summary>
    public class SwLibService : ServiceBase, Interfaces.ISwLibService
    {
        private readonly IDbContext dbContext;
        private readonly IPropertyService propertyService;
        private readonly ISwLibRepository swLibRepository;
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ISwLibWsExternalService swLibWsExternalService;
        private readonly IProductRepository productRepository;
        private readonly IAssetLibService assetLibService;
        private readonly IActivationKeyService activationService;
        private readonly IMimerexTenantService tenantService;
        private readonly Mimerex.API.AM.Service.Interfaces.ISwEvaluatorService swEvaluatorService;
        private readonly Mimerex.API.AM.Service.Interfaces.ISwLibService swLibService;

        /// <summary>
        /// Passed as the license argument to RegisterDownload, AddProduct, GetStandardProductUID
        /// and AddProducts; ReportSwScanIssue takes no license.
        /// </summary>
        private const string FakeAmLicenseString = "Ent100/1023";

        /// <summary>
        /// Time of the last library update attempt, held only in this instance's memory.
        /// DateTime.MinValue lets the first call through, and the value is set before the attempt,
        /// so a failed attempt also waits out the full interval.
        /// </summary>
        private DateTime lastTry = DateTime.MinValue;

        public SwLibService(
            ILogger<SwLibService> logger,
            IDbContext dbContext,
            IPropertyService propertyService,
            ISwLibRepository swLibRepository,
            IDateTimeProvider dateTimeProvider,
            IHttpClientFactory httpClientFactory,
            ISwLibWsExternalService swLibWsExternalService,
            IProductRepository productRepository,
            IAssetLibService assetLibService,
            IMimerexTenantService tenantService,
            IActivationKeyService activationService,
            Mimerex.API.AM.Service.Interfaces.ISwEvaluatorService swEvaluatorService,
            Mimerex.API.AM.Service.Interfaces.ISwLibService swLibService
            ) : base(logger)
        {
            this.dbContext = dbContext;
            this.propertyService = propertyService;
            this.swLibRepository = swLibRepository;
            this.httpClientFactory = httpClientFactory;
            this.swLibWsExternalService = swLibWsExternalService;
            this.productRepository = productRepository;
            this.assetLibService = assetLibService;
            this.dateTimeProvider = dateTimeProvider;
            this.tenantService = tenantService;
            this.activationService = activationService;
            this.swEvaluatorService = swEvaluatorService;
            this.swLibService = swLibService;
        }
        /// <summary>
        /// Returns true only when a newer library was loaded and assetLibService accepted it;
        /// throttling, an up-to-date library and caught exceptions all return false. Example: with
        /// lastTry at 08:00 and an interval of one day, a call at 20:00 returns false at once, and
        /// a call after 08:00 the next day proceeds.
        /// </summary>
        public async Task<bool> DownloadAndUpdateLibraryAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (lastTry.AddDays(AutomaticUpgradeCheckDays()) > DateTime.Now)
                {
                    return false;
                }

                lastTry = DateTime.Now;

                DateTime newLibraryDate = DateTime.MinValue;
                using (var stream = new MemoryStream())
                {
                    // A non-empty configured file path takes precedence, and the internet is used
                    // only when none is set; a missing or not-newer file does not fall back to
                    // downloading.
                    string filePath = swLibRepository.GetDownloadFromFilePath();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        if (!ReadLibraryFromFile(filePath, stream, out newLibraryDate))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Null covers an up-to-date library, a non-200 response and a missing
                        // Last-Modified header, and in each case nothing is upgraded.
                        var dbNewLibraryDate = await DownloadLibraryFromInternet(stream, cancellationToken);
                        if (dbNewLibraryDate == null)
                        {
                            return false;
                        }
                        newLibraryDate = dbNewLibraryDate.Value;
                    }

                    logger.LogInformation("Upgrading SW library.");

                    try
                    {
                        // Awaited inside the using block because the MemoryStream holding the
                        // library is disposed right after it.
                        bool result = await assetLibService.UpgradeSwLibAsync(newLibraryDate, stream, cancellationToken);
                        if (result == false)
                        {
                            return false;
                        }
                    }
                    catch (JsonDecompressOperationFailed ex)
                    {
                        logger.LogError(ex, "Failed to extract JSON archive. The file may be corrupted or in an invalid format.");
                        return false;
                    }
                }

                // Runs only after a successful upgrade. A SwLibWsException is logged inside this
                // call, but other exceptions reach the outer catch, which then returns false even
                // though the library is already upgraded.
                await RegisterDownloadToMimerexSwLibWsAsync(cancellationToken);

                // Reached only after the upgrade and the registration call have both completed
                // without an unhandled exception.
                swEvaluatorService.ClearImageCache();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error: {Message}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills rStream with the downloaded library and returns its date, taken from the
        /// response's Last-Modified header. Returns null when the library is not newer, the status
        /// is not 200 or the header is missing.
        /// </summary>
        private async Task<DateTime?> DownloadLibraryFromInternet(MemoryStream rStream, CancellationToken cancellationToken)
        {
            string downloadUrl = propertyService.SwLib_Url;
            logger.LogInformation("Checking swlib version from: {DownloadUrl}", downloadUrl);

            // This first check uses the date reported by swLibService, so an up-to-date library is
            // detected without any HTTP request.
            var inetLibraryDate = swLibService.GetCurrentSwLibDate();
            if (!IsDateNewerThanDb(inetLibraryDate))
            {
                logger.LogInformation("SwLib is actual, exiting.");
                return null;
            }

            logger.LogInformation("Downloading swlib from: {DownloadUrl}", downloadUrl);
            using var client = httpClientFactory.CreateClient();
            // The user agent carries the product version of the executing assembly.
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));
            using (HttpResponseMessage response = await client.GetAsync(downloadUrl, cancellationToken))
            {
                // Any status other than exactly 200, including other 2xx codes, aborts without
                // reading the body.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    logger.LogError("HTTP response return with status code: {StatusCode}", (int)response.StatusCode);
                    return null;
                }
                // The second check uses the Last-Modified header of the actual response, and this
                // is the date returned. A missing header yields null, which IsDateNewerThanDb
                // treats as not newer.
                inetLibraryDate = LastModifiedDate(response);
                if (!IsDateNewerThanDb(inetLibraryDate))
                {
                    logger.LogInformation("SwLib is actual, exiting.");
                    return null;
                }
                logger.LogInformation("Downloading SwLib file.");

                using (Stream webCabFileStream = await response.Content.ReadAsStreamAsync(cancellationToken))
                {
                    // The stream is new and empty here, so presizing it to Content-Length only
                    // avoids reallocations while copying.
                    if (response.Content.Headers.ContentLength.HasValue)
                    {
                        rStream.Capacity = (int)response.Content.Headers.ContentLength.Value;
                    }
                    await webCabFileStream.CopyToAsync(rStream, cancellationToken);
                }
            }
            logger.LogInformation("Downloaded {CabStreamLength} bytes", rStream.Length);
            return inetLibraryDate;
        }

        /// <summary>
        /// Uses the file's local last-write time as the library date. Returns false, leaving the
        /// stream empty, when the file is missing or not newer than the stored date.
        /// </summary>
        private bool ReadLibraryFromFile(string filePath, MemoryStream stream, out DateTime newLibraryDate)
        {
            newLibraryDate = DateTime.MinValue;

            if (!File.Exists(filePath))
            {
                logger.LogError("File {FilePath} not found.", filePath);
                return false;
            }

            newLibraryDate = File.GetLastWriteTime(filePath);
            if (!IsDateNewerThanDb(newLibraryDate))
            {
                logger.LogInformation("SwLib is actual, exiting.");
                return false;
            }

            long fileLen = new FileInfo(filePath).Length;
            // A zero-length file keeps the default capacity; otherwise the stream is presized to
            // the file length.
            if (fileLen > 0)
            {
                stream.Capacity = (int)fileLen;
            }
            // FileShare.Read lets other readers open the file while it is being copied.
            using var fGUD = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            fGUD.CopyTo(stream);
            return true;
        }

        /// <summary>
        /// A null date is never newer, and with no stored download date any date counts as newer.
        /// Both sides are truncated to whole seconds, so 10:00:00.700 against a stored 10:00:00.200
        /// compares as 10:00:00 to 10:00:00 and is not newer.
        /// </summary>
        private bool IsDateNewerThanDb(DateTime? fileDate)
        {
            if (!fileDate.HasValue)
            {
                return false;
            }

            DateTime? libraryDate = swLibService.GetDownloadedDate();

            if (libraryDate.HasValue)
            {
                DateTime fileDate1 = TruncateToSeconds(fileDate.Value);
                DateTime libraryDate1 = TruncateToSeconds(libraryDate.Value);

                if (fileDate1 <= libraryDate1)
                    return false;
            }

            return true;
        }

        private async Task RegisterDownloadToMimerexSwLibWsAsync(CancellationToken cancellationToken)
        {
            Version? swApVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (swApVersion == null)
            {
                logger.LogWarning("Can't determine application version.");
                return;
            }
            string applicationVersion = $"{swApVersion.Major}.{swApVersion.Minor}.{swApVersion.Build}";

            var swConnection = swLibWsExternalService;

            string licenseId = FakeAmLicenseString;
            string organization;
            // In multitenant mode the current tenant's organization is sent, or an empty string
            // when there is no current tenant; otherwise the activation's organization name is
            // sent.
            if (tenantService.IsMultitenantEnabled)
            {
                organization = tenantService.GetCurrentTenant()?.Organization ?? string.Empty;
            }
            else
            {
                organization = activationService.OrganizationName;
            }

            try
            {
                int updateResult = await swConnection.RegisterDownload(licenseId, organization, applicationVersion, cancellationToken);
                // -3 is treated as success here, as in AddProducts and ReportSwScanIssue; any
                // other code is logged as a failure.
                if (updateResult == -3)
                {
                    logger.LogInformation("SwLib download registered.");
                }
                else
                {
                    logger.LogError("SwLib download register failed. SwLib WS responded with code {responseCode}.", updateResult);
                }
            }
            catch (SwLibWsException ex)
            {
                logger.LogError(ex, "Register download of SwLib failed.");
            }
        }

        /// <summary>
        /// DateTimeOffset.DateTime keeps the header's clock time and drops the offset, giving a
        /// DateTime of Kind Unspecified.
        /// </summary>
        private DateTime? LastModifiedDate(HttpResponseMessage response)
        {
            if (response.Content.Headers.LastModified.HasValue)
            {
                return response.Content.Headers.LastModified.Value.DateTime;
            }
            logger.LogWarning("Unknown web file last modified date");
            return null;
        }

        /// <summary>
        /// Handles queued requests one by one until the repository reports no next id or
        /// cancellation is requested. The token is checked between requests and is also passed into
        /// the individual calls.
        /// </summary>
        public async Task SendSwLibUnknownRegAsync(CancellationToken cancellationToken)
        {
            do
            {
                tSwLibAddUnknown? unknownReg;
                using (var scope = dbContext.GetScope())
                {
                    // The next id and its row are read in one Serializable transaction, which is
                    // committed before any web-service call, so no transaction stays open during
                    // remote work.
                    scope.BeginTransaction(level: System.Data.IsolationLevel.Serializable);
                    int? unknownRegisterRequestId = await swLibRepository.GetNextUnknownRegisterRequestId(cancellationToken);
                    if (unknownRegisterRequestId == null)
                    {
                        // Ends processing when no request is returned; the scope is disposed
                        // without a commit.
                        break;
                    }

                    unknownReg = await swLibRepository.GetSwLibAddUnknownRequestById(unknownRegisterRequestId.Value);
                    scope.CommitTransaction();
                }

                try
                {
                    // Dispatch order is the scan-issue flag first, then a missing or non-positive
                    // liProductId for unknown-software reports, and otherwise a request to add a
                    // standard product.
                    if (unknownReg.IsSwScanIssue)
                    {
                        logger.LogInformation("Processing SW scan issuewith id {UnknownRegId}.", unknownReg.iSwLibAddUnknownId);
                        await ProcessReportSwScanIssueAsync(unknownReg, cancellationToken);
                    }
                    else if (unknownReg.liProductId.GetValueOrDefault() <= 0)
                    {
                        await ProcessOneSwLibUnknownReg(unknownReg, cancellationToken);
                    }
                    else
                    {
                        await ProcessOneSwLibNewProductReq(unknownReg, cancellationToken);
                    }
                }
                catch (SwLibWsException ex)
                {
                    unknownReg.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
                    await swLibRepository.UpdateSwLibAddUnknownRequest(unknownReg);
                    logger.LogError(ex, "Error during SwLib communication");
                }
            } while (cancellationToken.IsCancellationRequested == false);
        }

        /// <summary>
        /// A missing or non-positive iRequestUID means the product request has not been sent yet;
        /// otherwise the earlier request is polled.
        /// </summary>
        private async Task ProcessOneSwLibNewProductReq(tSwLibAddUnknown newProductReq, CancellationToken cancellationToken)
        {
            if (newProductReq.iRequestUID.GetValueOrDefault() <= 0)
            {
                await SendOneSwLibAddStandardProduct(newProductReq, cancellationToken);
            }
            else
            {
                await ProcessSwLibNewProductResponse(newProductReq, cancellationToken);
            }
        }

        private async Task SendOneSwLibAddStandardProduct(tSwLibAddUnknown newProductReq, CancellationToken cancellationToken)
        {
            // A product whose detail cannot be found is still sent, using an empty ProductDetail.
            ProductDetail detail = await swLibRepository.GetProductDetail(newProductReq.liProductId.Value, cancellationToken) ?? new ProductDetail();

            string contactEmail = swLibRepository.GetSwLibSendContactEmail();
            int swLibResponse = await swLibWsExternalService.AddProduct(detail.Name, detail.Producer, detail.Language, detail.Type, FakeAmLicenseString, contactEmail, cancellationToken);

            // dNextTry moves a day ahead on both outcomes, so a successful send is polled no
            // earlier than the next day and a failed one is retried then.
            newProductReq.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
            if (swLibResponse > 0)
            {
                // A positive response is the request UID, and storing it routes later passes to
                // ProcessSwLibNewProductResponse.
                newProductReq.iRequestUID = swLibResponse;
                logger.LogInformation("Request for new product was successfully sended to SwLib");
            }
            else
            {
                logger.LogError("SwLib WS responded with code {responseCode}.", swLibResponse);
            }
            await swLibRepository.UpdateSwLibAddUnknownRequest(newProductReq);
        }

        /// <summary>
        /// Resolves a sent request to a product UID and then to a local product. A positive reply
        /// stores the UID and continues, -1 deletes the request, and 0 (in progress) or any other
        /// code postpones it a day. Once a local product with that UID exists, the request row is
        /// deleted and liProductId is changed to that product's intProductId.
        /// </summary>
        private async Task ProcessSwLibNewProductResponse(tSwLibAddUnknown newProductReq, CancellationToken cancellationToken)
        {
            if (newProductReq.iNewProductUID.GetValueOrDefault() <= 0)
            {
                int swLibResponse = await swLibWsExternalService.GetStandardProductUID((int)newProductReq.iRequestUID, FakeAmLicenseString, cancellationToken);
                if (swLibResponse > 0)
                {
                    newProductReq.iNewProductUID = swLibResponse;
                    // Saved at once, so a later pass skips the web call even if the local product
                    // is not found in this pass.
                    await swLibRepository.UpdateSwLibAddUnknownRequest(newProductReq);
                }
                else if (swLibResponse == -1)
                {
                    await swLibRepository.DeleteSwLibAddUnknownRequest(newProductReq);
                }
                else
                {
                    newProductReq.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
                    await swLibRepository.UpdateSwLibAddUnknownRequest(newProductReq);
                    if (swLibResponse == 0)
                    {
                        logger.LogInformation("SwLib WS responded with code 0 - ticket is in progress");
                    }
                    else
                    {
                        logger.LogError("SwLib WS responded with code {responseCode}.", swLibResponse);
                    }

                    return;
                }
            }

            // With no local product for this UID, the request is retried in a day and keeps the
            // stored UID.
            tblProduct? product = productRepository.GetByProductUID((int)newProductReq.iNewProductUID);
            if (product == null)
            {
                newProductReq.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
                await swLibRepository.UpdateSwLibAddUnknownRequest(newProductReq);
                return;
            }

            // Deleting the request and changing the product id share one transaction, so neither
            // change is kept without the other.
            using (var scope = dbContext.GetScope())
            {
                scope.BeginTransaction();
                await swLibRepository.DeleteSwLibAddUnknownRequest(newProductReq);
                await productRepository.ChangeProductId((int)newProductReq.liProductId, product.intProductId, cancellationToken);
                scope.CommitTransaction();
            }
        }

        private async Task ProcessOneSwLibUnknownReg(tSwLibAddUnknown unknownReg, CancellationToken cancellationToken)
        {
            // A report without an attachment is discarded without contacting the web service.
            if (unknownReg.oAttachment == null)
            {
                await swLibRepository.DeleteSwLibAddUnknownRequest(unknownReg);
                return;
            }

            int swLibResponse = await swLibWsExternalService.AddProducts(unknownReg.sEmail, FakeAmLicenseString, unknownReg.Comments, unknownReg.sAttachmentName, unknownReg.oAttachment, unknownReg.bInform, cancellationToken);
            // On -3 the row is removed; any other code postpones it by one day.
            if (swLibResponse == -3)
            {
                await swLibRepository.DeleteSwLibAddUnknownRequest(unknownReg);
                logger.LogInformation("Send unknown registers to SwLib was successful.");
            }
            else
            {
                unknownReg.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
                await swLibRepository.UpdateSwLibAddUnknownRequest(unknownReg);
                logger.LogError("SwLib WS responded with code {responseCode}.", swLibResponse);
            }
        }

        private async Task ProcessReportSwScanIssueAsync(tSwLibAddUnknown unknownReg, CancellationToken cancellationToken)
        {
            // Unlike the unknown-software path, this path sends the report even when the
            // attachment is null.
            int swLibResponse = await swLibWsExternalService.ReportSwScanIssue(unknownReg.sEmail, unknownReg.Comments, unknownReg.sAttachmentName, unknownReg.oAttachment, unknownReg.bInform, cancellationToken);
            if (swLibResponse == -3)
            {
                await swLibRepository.DeleteSwLibAddUnknownRequest(unknownReg);
                logger.LogInformation("Send SW scan issue to SwLib was successful.");
            }
            else
            {
                unknownReg.dNextTry = dateTimeProvider.UtcNow.AddDays(1);
                await swLibRepository.UpdateSwLibAddUnknownRequest(unknownReg);
                logger.LogError("SwLib WS responded with code {responseCode}.", swLibResponse);
            }
        }

        /// <summary>
        /// Clamped to at least one day, so a stored value of 0 or -5 still gives a one-day
        /// interval.
        /// </summary>
        private int AutomaticUpgradeCheckDays()
        {
            int days = swLibRepository.AutomaticUpgradeCheckDays();
            return Math.Max(1, days);
        }

        /// <summary>
        /// Truncate a DateTime to second precision (removes milliseconds).
        /// Does not modify the original instance.
        /// </summary>
        private static DateTime TruncateToSeconds(DateTime dt)
        {
            // Keeps Kind and drops everything below one second, so 10:00:00.999 becomes 10:00:00.
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Kind);
        }

        /// <summary>
        /// Both flags are read from the repository on every call, with no caching in this class.
        /// </summary>
        public bool IsSearchUnknownSwEnabled()
        {
            logger.LogTrace("");
            return swLibRepository.IsSearchUnknownSwEnabled();
        }

        public bool IsAutomaticUpdateEnabled()
        {
            logger.LogTrace("");
            return swLibRepository.IsAutomaticUpdateEnabled();
        }
    }
}
