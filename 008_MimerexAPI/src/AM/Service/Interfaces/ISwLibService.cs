/*
 * Declares software library operations. It submits unknown software requests and scan issue
 * reports asynchronously, reads the current library date and the download date, both nullable, and
 * checks whether an object has a scan.
 */
using Mimerex.API.AM.Model.SwLibrary;
using Mimerex.API.AM.Model.SwLibrary.Mapping;
using Mimerex.API.AM.Repository.Interfaces;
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

namespace Mimerex.API.AM.Service.Interfaces;

public interface ISwLibService
{
    Task CreateUnknownSwReq(AddUnknownSwRequest request, CancellationToken cancellationToken);

    DateTime? GetCurrentSwLibDate();

    DateTime? GetDownloadedDate();

    Task ReportSwScanIssueAsync(SwScanIssue issue, CancellationToken cancellationToken);

    bool HasScan(int objectId);
}
