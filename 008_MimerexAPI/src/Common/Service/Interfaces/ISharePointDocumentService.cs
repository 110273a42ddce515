/*
 * Uses a Microsoft Graph client supplied by the caller to search drive items at a SharePoint URL
 * and to check read access to a document there.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Collections.Generic;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ISharePointDocumentService
{

    Task<List<DriveItem>> SearchDocumentsAsync(GraphServiceClient client, string url, CancellationToken cancellationToken);
    Task<bool> HasDocumentReadAccessAsync(GraphServiceClient client, string url, CancellationToken cancellationToken);

}
