/*
 * Builds software library requests. Scan data is packed as gzip-compressed JSON and stored through
 * the repository as a tSwLibAddUnknown row. CreateUnknownSwReq sends the unknown registry entries,
 * optionally narrowed to given product names. When no products are given, it first compares the
 * remote library's Last-Modified date from an HTTP HEAD request with the stored date and skips if
 * an automatic request is already pending. ReportSwScanIssueAsync packs one object's full scan
 * with the issue text. Both payloads share the scan-info and computer-info sections built here.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.AM.Model.SwLibrary.Mapping;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.Global;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Service;

class SwLibService
    (IPropertyRepository propertyRepository
    , ISwLibRepository swLibRepository, IPersonRepository personRepository, IHttpClientFactory httpClientFactory, IObjectRepository objectRepository) : ServiceBase, ISwLibService
{
    public async Task CreateUnknownSwReq(AddUnknownSwRequest request, CancellationToken cancellationToken)
    {
        // A null request counts as one with no products, which takes the automatic-send path
        // below.
        request ??= new AddUnknownSwRequest();

        // The remote date is fetched before the branch, although only the no-products path uses
        // it.
        DateTime? currentSwLibDate = GetCurrentSwLibDate();

        bool allProductsUnknown = request.Products == null || !request.Products.Any();
        if (allProductsUnknown)
        {
            // Returns when the remote date, moved back 30 days, is still later than the stored
            // library date; a remote file 40 days newer therefore stops the send. A null remote
            // date gives false, so sending goes on.
            if (IsDateNewerThanDb(currentSwLibDate?.AddDays(-30)))
            {
                Log.Warn("SWLIB is older than 30 days");
                return;
            }

            // Only one automatic request may be pending at a time; this check runs only when no
            // products were named.
            if (await swLibRepository.GetAutosendRequestCount(cancellationToken) > 0)
            {
                Log.Warn("Autosend request already exists");
                return;
            }
        }

        var requestData = await MakeSwLibAddUnknownRequestData(request.Products, cancellationToken);
        // No unknown registry entries means no request row is written.
        if (requestData.Length == 0)
            return;

        var request2 = new tSwLibAddUnknown
        {
            dCreated = DateTime.UtcNow,
            liCreatedPersonId = request.FromPersonId ?? personRepository.GetSystem().iPersonId,
            bInform = request.NotifyOnLibUpdate,
            oAttachment = requestData,
            sAttachmentName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bin",
            sEmail = request.ContactEmail ?? swLibRepository.GetSwLibSendContactEmail() ?? string.Empty,
            Comments = request.GetProductInfo(),
        };

        swLibRepository.InsertSwLibAddUnknownRequest(request2);
    }

    private async Task<byte[]> MakeSwLibAddUnknownRequestData(IEnumerable<SwLibProduct> products, CancellationToken cancellationToken)
    {
        Log.Debug("Autosend request created");

        // A null product list passes null names to the repository; otherwise only the product
        // names are passed.
        var unknownRegisters = await swLibRepository.GetUnknownRegisters(products?.Select(p => p.Name), cancellationToken);
        if (unknownRegisters == null || !unknownRegisters.Any())
        {
            return [];
        }

        return MakeBinData(unknownRegisters);
    }

    byte[] MakeBinData(IEnumerable<tblRegUninstall> unknownRegisters)
    {
        // Payload layout: format version 1, scan info, computer info with a timestamp as hostname,
        // and the registry entries under software.registryList.
        var data = new Dictionary<string, object>
        {
            ["formatVersion"] = 1,
            ["scanInfo"] = GetScanInfo(),
            ["computerInfo"] = GetComputerInfo(),
            ["software"] = new Dictionary<string, object>
            {
                { "registryList", unknownRegisters.Select(TransformRegisterToSoftwareEntry).ToArray() }
            }
        };

        var jsonOptions = SwLibrary.GetJsonSerializerOptions();
        return GZipUtil.Compress(JsonSerializer.Serialize(data, jsonOptions));
    }

    object TransformRegisterToSoftwareEntry(tblRegUninstall register)
    {
        var data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // Reflects over every public property of tblRegUninstall; a txt or int prefix is cut off
        // and the rest goes through ToCamelCase, so txtPath gives Path before ToCamelCase.
        var properties = typeof(tblRegUninstall).GetProperties();

        foreach (var property in properties)
        {
            var propertyName = property.Name;

            // Check for "txt" prefix and convert to value of the respective SwLibRegistryEntry property
            string key = null;
            object value = null;
            if (propertyName.StartsWith("txt"))
            {
                key = propertyName.Substring(3);
                value = property.GetValue(register);
            }
            else if (propertyName.StartsWith("int"))
            {
                key = propertyName.Substring(3);
                value = property.GetValue(register);
            }
            else if (propertyName.StartsWith("lint"))
            {
                // lint-prefixed properties are skipped, and the root key id is sent separately in
                // the returned object; properties with other prefixes leave key null and are
                // dropped too.
                continue;
            }

            // Null values and values whose text is empty are left out; because the dictionary
            // ignores case, a later key that differs only in case overwrites an earlier one.
            if (key != null && value != null && !string.IsNullOrEmpty(value.ToString()))
                data[key.ToCamelCase()] = value;
        }

        // path also appears inside data when txtPath is non-empty, since that property carries the
        // txt prefix.
        return new
        {
            rootKeyId = register.lintRootRegKeyId,
            path = register.txtPath,
            data
        };
    }



    Dictionary<string, object> GetScanInfo()
    {
        return new Dictionary<string, object>
        {
            ["date"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["type"] = Model.Detection.Detection.ToAliasString(Model.Detection.Detection.Kind.Software),

            // Definitions about which computer the scan was obtained from
            ["isFullSwScan"] = (bool?)false,
            ["swInclude"] = string.Empty,
            ["swExclude"] = string.Empty,
        };
    }

    Dictionary<string, object> GetComputerInfo(string hostname = null)
    {
        return new Dictionary<string, object>
        {
            // Name determines the hostname of the inventoried computer
            ["hostname"] = hostname ?? DateTime.Now.ToString("yyyyMMdd_HHmmss"),
        };
    }

    /// <summary>
    /// A null given date gives false, and a null stored date gives true; otherwise the result is a
    /// strict later-than comparison.
    /// </summary>
    bool IsDateNewerThanDb(DateTime? fileDate)
    {
        if (fileDate == null)
            return false; // no date is probably bad

        var modulesCacheDate = swLibRepository.GetDatabaseSwLibDate();
        if (modulesCacheDate == null)
            return true;

        return fileDate.Value > modulesCacheDate.Value;
    }

    public DateTime? GetCurrentSwLibDate()
    {
        var url = propertyRepository.SwLib_Url.Value;
        Log.Info("Checking swlib version from: {DownloadUrl}", url);

        // Each call creates a client from the factory and disposes of it after the request.
        using (var httpClient = httpClientFactory.CreateClient())
        {
            // The User-Agent header carries MimerexApi and the executing assembly's product
            // version.
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexApi", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));

            using (var request = new HttpRequestMessage(HttpMethod.Head, url))
            using (var response = httpClient.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Log.Info("HTTP response return with status code: {StatusCode}", (int)response.StatusCode);
                    // A failed status gives null, which CreateUnknownSwReq treats as having no
                    // date.
                    return null;
                }

                var lastModified = response.Content.Headers.LastModified;
                if (lastModified.HasValue)
                {
                    // Taking DateTime from the DateTimeOffset drops the offset and gives a value
                    // of Kind Unspecified.
                    return lastModified.Value.DateTime;
                }

                Log.Info("Unknown web file last modified date");
                return null;
            }
        }
    }
    public DateTime? GetDownloadedDate()
    {
        return swLibRepository.GetDatabaseSwLibDate();
    }

    /// <summary>
    /// Collects an object's registries, registry values, files and OS version and maps them to
    /// DTOs. It then serializes them the same way as MakeBinData, with the node's name as hostname.
    /// </summary>
    private async Task<byte[]> MakeSwLibAddRequestDataAsync(int objectId, CancellationToken cancellationToken)
    {
        var registers = await swLibRepository.GetAllRegistersByObjectIdAsync(objectId, cancellationToken);
        var registerValues = await swLibRepository.GetRegistryValuesByObjectIdAsync(objectId, cancellationToken);
        var fileRows = await swLibRepository.GetAllFilesByObjectIdAsync(objectId, cancellationToken);
        var osVersion = await swLibRepository.GetOsVersionInfoByObjectIdAsync(objectId, cancellationToken);

        var folders = SwScanDataMapper.MapToFoldersDto(fileRows);

        // Extra entries built from registry values are appended after the mapped registries.
        var registries = registers
            .Select(r => SwScanDataMapper.ToDto(r))
            .Concat(SwScanDataMapper.MapExtraRegistries(registerValues))
            .ToArray();

        var node = objectRepository.GetById(objectId);
        // A missing OS version is sent as null; the format version 1 matches the unknown-software
        // payload.
        var scanPayload = new SwScanPayloadDto(1, GetScanInfo(), GetComputerInfo(node.txtName), new SwSoftwareDto(osVersion is null ? null : SwScanDataMapper.ToDto(osVersion), registries, folders));

        var jsonOptions = SwLibrary.GetJsonSerializerOptions();
        return GZipUtil.Compress(JsonSerializer.Serialize(scanPayload, jsonOptions));
    }

    public async Task ReportSwScanIssueAsync(SwScanIssue issue, CancellationToken cancellationToken)
    {
        var requestData = await MakeSwLibAddRequestDataAsync(issue.ObjectId, cancellationToken);
        if (requestData.Length == 0)
            return;

        // Falls back to the system person. Unlike CreateUnknownSwReq, the contact email always
        // comes from the repository setting and bInform is always true.
        var personId = issue.FromPersonId ?? personRepository.GetSystem().iPersonId;

        var node = objectRepository.GetById(issue.ObjectId);
        var user = personRepository.GetById(personId);

        var swLibAddUnknown = new tSwLibAddUnknown
        {
            dCreated = DateTime.UtcNow,
            liCreatedPersonId = personId,
            bInform = true,
            oAttachment = requestData,
            sAttachmentName = $"{node.txtName}_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}" + ".bin",
            sEmail = swLibRepository.GetSwLibSendContactEmail() ?? string.Empty,
            Comments = issue.IssueDescription,
            IsSwScanIssue = true
        };

        swLibRepository.InsertSwLibAddUnknownRequest(swLibAddUnknown);
    }

    public bool HasScan(int objectId) => swLibRepository.HasScan(objectId);
}
