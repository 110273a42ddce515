using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Context;
using Azure.Identity;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HiQPdf.Next;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Search.Query;
using Mimerex.API.AI.Utils;

namespace Mimerex.Service.Services.Implementation;
/// <summary>
/// Extracts and indexes text content from SharePoint documents for knowledge base search functionality.
/// Supports PDF, DOCX, TXT, and MD files. Uses Microsoft Graph API to retrieve documents and their content,
/// storing them with vector embeddings for semantic search capabilities.
/// </summary>
public class SharePointExtractorService : ServiceBase, ISharePointExtractorService
{
    private readonly IAzureAdService azureAdService;
    private readonly IPropertyService propertyService;
    private readonly IMSEntraTenantService mSEntraTenantService;
    private readonly IExternalArticleService externalArticleService;

    public SharePointExtractorService(ILogger<SharePointExtractorService> logger, IAzureAdService azureAdService, IPropertyService propertyService, IMSEntraTenantService mSEntraTenantService,
        IExternalArticleService externalArticleService) : base(logger)
    {
        this.azureAdService = azureAdService;
        this.propertyService = propertyService;
        this.mSEntraTenantService = mSEntraTenantService;
        this.externalArticleService = externalArticleService;
    }

    /// <summary>
    /// Starts the content extraction process. Retrieves SharePoint documents, processes their content,
    /// and stores the text with vector embeddings for semantic search.
    /// </summary>
    public async Task UpdateArticlesAsync(CancellationToken cancellationToken = default)
    {
        var tenants = mSEntraTenantService.GetByFeature(MSEntraTenant.Feature.KbSharePointOnline);
        foreach (var tenant in tenants)
        {
            // Tenants run one after another. This try block has no catch, so an exception from one
            // tenant stops the remaining tenants in this run.
            cancellationToken.ThrowIfCancellationRequested();
            await UpdateTenantArticlesAsync(tenant.AzureTenantId, cancellationToken);
        }
    }

    private async Task UpdateTenantArticlesAsync(string tenantId, CancellationToken cancellationToken = default)
    {
        var stopWatch = Stopwatch.StartNew();
        var client = CreateGraphClient(tenantId);
        try
        {
            // Find knowledge base files in SharePoint
            var files = await SearchFilesAsync(client, propertyService.KnowledgeBase_Sharepoint_Path);
            // A null list means the search failed or no path is configured. Returning here keeps
            // every stored article, because the deletion pass below would otherwise remove them
            // all.
            if (files == null) { return; } // Search failed, keep database unchanged
            
            var fileCount = files.Count;
            var newFileCount = 0;
            var updatedFileCount = 0;
            var updatedContentCount = 0;
            var deletedFileCount = 0;
            // Keyed by FileId so each search hit is matched in constant time. A duplicate FileId
            // in storage makes ToDictionary throw, which ends this tenant's run before any record
            // is changed.
            var articles = externalArticleService.GetAll().ToDictionary(a => a.FileId);
            
            // Loop through each file and check if it needs processing
            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                // Items without an id, name or parent reference cannot form a key and are not
                // processed.
                if (file is { Id: not null, Name: not null, ParentReference: not null })
                {
                    // The key joins drive id and item id with a comma, so drive "d1" with item
                    // "i1" gives "d1,i1". Stored FileId values must use this exact form, or every
                    // file is seen as new and every old record as deleted.
                    string fileId = $"{file.ParentReference?.DriveId},{file?.Id}";
                    bool updateContent = false;
                    int articleId = 0;
                    bool isNew = false;
                    
                    // Check if file exists in database
                    if (articles.TryGetValue(fileId, out var foundArticle))
                    {
                        bool hasChanges = false;
                        articleId = foundArticle.Id;
                        
                        // Update filename if changed
                        if (foundArticle.FileName != file.Name)
                        {
                            foundArticle.FileName = file.Name;
                            hasChanges = true;
                        }
                        
                        // Check if CTag (content tag) changed - this indicates file content was modified
                        if (foundArticle.CTag != file.CTag)
                        {
                            // A different content tag means the file bytes changed, so the text is
                            // extracted again. A rename alone does not do this.
                            foundArticle.CTag = file.CTag;
                            updateContent = true;
                            hasChanges = true;
                        }
                        
                        // Update modification time if changed
                        if (foundArticle.ModifiedTime != file.LastModifiedDateTime)
                        {
                            // When the modification time is missing, the current time is stored
                            // instead.
                            foundArticle.ModifiedTime = file.LastModifiedDateTime ?? DateTimeOffset.UtcNow;
                            updateContent = true;
                            hasChanges = true;
                        }
                        
                        // Update URL if changed
                        if (foundArticle.Url != file.WebUrl)
                        {
                            foundArticle.Url = file.WebUrl;
                            hasChanges = true;
                        }

                        // Save changes to database
                        if (hasChanges)
                        {
                            externalArticleService.Update(foundArticle);
                            updatedFileCount++;
                        }
                    }
                    else // File is new, create record in database
                    {
                        var article = new ExternalArticle
                        {
                            FileId = fileId,
                            FileName = file?.Name,
                            Url = file?.WebUrl,
                            ModifiedTime = file?.LastModifiedDateTime ?? DateTimeOffset.UtcNow,
                            CTag = file?.CTag ?? string.Empty
                        };
                        foundArticle = article;
                        externalArticleService.Create(foundArticle);
                        // The article id is read after Create, so it holds whatever Id Create
                        // leaves on the object. The chunks below are saved under that id.
                        articleId = foundArticle.Id;
                        updateContent = true;
                        isNew = true;
                        newFileCount++;
                    }
                    
                    // Extract text content and save to vector database for search
                    if (updateContent)
                    {
                        var content = await GetDocumentContent(client, file);
                        if (content == null)
                        {
                            // Extraction failed: keep the stored chunks and clear the tag so the
                            // file is processed again on the next run.
                            foundArticle.CTag = string.Empty;
                            externalArticleService.Update(foundArticle);
                        }
                        else
                        {
                            var chuns = ContentChunks.GetChunks(content);
                            await externalArticleService.UpdateChunksAsync(articleId, chuns, cancellationToken);
                            // New files also get content, but they are counted only as new, not as
                            // updated content.
                            if (!isNew) updatedContentCount++;
                        }
                    }
                    
                    // Mark file as processed (remove from deletion list)
                    articles.Remove(fileId);
                }
            }
            
            // Remove files from database that no longer exist in SharePoint
            foreach (var articleToDelete in articles.Values)
            {
                await externalArticleService.DeleteAsync(articleToDelete, cancellationToken);
                deletedFileCount++;
            }
            
                // Log performance metrics
            logger.LogInformation("Tenant {tenantId} processed {FileCount} files. Duration: {duration} seconds, New: {NewFileCount}, Updated: {UpdatedFileCount}, Deleted: {DeletedFileCount}, UpdatedContent: {UpdatedContentCount}", 
                tenantId, fileCount, stopWatch.Elapsed.TotalSeconds, newFileCount, updatedFileCount, deletedFileCount, updatedContentCount);
        }
        finally
        {
            // The client is disposed even when processing throws, so each tenant's credentials end
            // with its own run.
            client?.Dispose();
        }
    }
    #region Graph API
    /// <summary>
    /// Creates a Microsoft Graph client configured with Azure AD authentication
    /// </summary>
    private GraphServiceClient CreateGraphClient(string tenantId)
    {
        // Get Azure AD application settings from configuration
        IWebServiceAuthenticationProvider authService = azureAdService.GetApiAuthProvider();
        // Settings are looked up per tenant, so each tenant gets its own credential and client.
        AadSetting appSetting = authService.GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.SharepointCrawler, tenantId);
        
        // Define Graph API permissions scope (requires .default for client credentials flow)
        string[] scopes = { "https://graph.microsoft.com/.default" };
        
        // Create Azure Identity credential for authentication
        ClientSecretCredential credential = new ClientSecretCredential(
            appSetting.TenantId,
            appSetting.ApplicationId,
            appSetting.Secret);
        
        // Return configured Graph client
        return new GraphServiceClient(credential, scopes);
    }
    /// <summary>
    /// Extracts text content from a document file based on its format
    /// </summary>
    private async Task<string> GetDocumentContent(GraphServiceClient client, Microsoft.Graph.Models.DriveItem file)
    {
        // Missing ids or name yield empty text. The caller still chunks and stores it, which
        // replaces any earlier chunks with the result for empty content.
        if (file?.Id == null || file?.ParentReference?.DriveId == null || string.IsNullOrWhiteSpace(file.Name)) return string.Empty;
        try
        {
            // Download file content from SharePoint via Microsoft Graph
            var stream = await client.Drives[file.ParentReference.DriveId].Items[file.Id].Content.GetAsync();
            if (stream == null) return string.Empty;
            var content = await ExtractTextContentAsync(stream, file.Name);
            return content;
        }
        catch (Exception ex)
        {
            // Download errors are logged and returned as null, so one bad file does not stop
            // the tenant.
            logger.LogError(ex, "Error processing file {FileName}", file.Name);
            return null!;
        }
    }
    /// <summary>
    /// Routes file processing to appropriate text extractor based on file extension
    /// </summary>
    private async Task<string> ExtractTextContentAsync(Stream stream, string fileName)
    {
        try
        {
            // This gives a lower-case extension without the dot, so "Report.PDF" becomes "pdf". A
            // name with no extension gives an empty string and falls to the default branch.
            string fileExtension = Path.GetExtension(fileName).ToLower().Trim('.');
            
            // Convert stream to memory stream for document processing
            using var memoryStream = new MemoryStream();
            // The download stream is copied into memory so the extractors get a seekable stream.
            // OpenXml package reading needs one.
            await stream.CopyToAsync(memoryStream);
            // The position is reset after the copy. Without it, every extractor would start
            // reading at the end and get nothing.
            memoryStream.Position = 0;
            
            // Route to specific extractor based on file type
            string text = fileExtension switch
            {
                "pdf" => ExtractTextFromPdf(memoryStream),
                "docx" => ExtractTextFromDocx(memoryStream),
                "txt" or "md" => await GetTextFromStream(memoryStream),
                _ => string.Empty
            };

            return text;
        }
        catch (Exception exception)
        {
            // Parsing errors are logged and returned as null, so the caller keeps the existing
            // text.
            logger.LogError(exception, "Error extracting text content from file {FileName}", fileName);
            return null!;
        }
    }
    #endregion
    #region File Handlers
    /// <summary>
    /// Extracts plain text from PDF files using HiQPdf
    /// </summary>
    private static string ExtractTextFromPdf(MemoryStream memoryStream)
    {
        PdfToTextConverter converter = new PdfToTextConverter()
        {
            TextLayout = PdfToTextLayout.OriginalLayout
        };
        var text = converter.ConvertToText(memoryStream);
        return text;
    }

    /// <summary>
    /// Extracts text from DOCX files by reading paragraph text from the document body
    /// </summary>
    private static string ExtractTextFromDocx(MemoryStream memoryStream)
    {
        // Open DOCX file and extract text from all paragraphs
        using var wordDoc = WordprocessingDocument.Open(memoryStream, false);
        var body = wordDoc.MainDocumentPart?.Document.Body;
        // A package without a main part or body gives empty text instead of throwing.
        if (body == null) return string.Empty;
        var text = new StringBuilder();

        foreach (var paragraph in body.Descendants<Paragraph>())
        {
            // Each paragraph goes on its own line, so paragraph breaks survive into the chunking
            // step.
            text.AppendLine(paragraph.InnerText);
        }

        return text.ToString();
    }

    /// <summary>
    /// Extracts text from plain text files (TXT, MD) by reading the entire content
    /// </summary>
    private static async Task<string> GetTextFromStream(MemoryStream memoryStream)
    {
        // The reader disposes the memory stream when it is disposed. The caller's using then
        // disposes it again, which MemoryStream allows. A byte order mark, if present, overrides
        // UTF-8.
        using var reader = new StreamReader(memoryStream, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    #endregion
    #region Search
    /// <summary>
    /// Searches for knowledge base files in SharePoint using Graph Search API
    /// </summary>
    private async Task<List<Microsoft.Graph.Models.DriveItem>?> SearchFilesAsync(GraphServiceClient client, string? url)
    {
        // Null rather than an empty list, so the caller keeps the database unchanged instead of
        // deleting everything.
        if (string.IsNullOrWhiteSpace(url)) return null; // No URL configured for knowledge base
        try
        {
            // Get the SharePoint tenant's region (required for Graph Search API)
            var region = await GetSiteCollectionRegionAsync(client, url);
            var files = new List<Microsoft.Graph.Models.DriveItem>();
            int from = 0;
            // "from" advances by the page size, giving offsets 0, 500, 1000 and so on.
            int pageSize = 500; // Graph API maximum
            bool continueSearch;
            
            // Paginate through search results
            do
            {
                // Graph Search API query for knowledge base files
                var requestBody = new QueryPostRequestBody
                {
                    Requests = new List<Microsoft.Graph.Models.SearchRequest>
                    {
                        new Microsoft.Graph.Models.SearchRequest
                        {
                            EntityTypes = new List<Microsoft.Graph.Models.EntityType?> {  Microsoft.Graph.Models.EntityType.DriveItem },
                            Query = new Microsoft.Graph.Models.SearchQuery
                            {
                                QueryString = $"path:{url} AND isDocument=true AND (filetype:docx OR filetype:pdf OR filetype:txt OR filetype:md)"
                            },
                            From = from,
                            Size = pageSize,
                            Region = region
                        }
                    }
                };
                // Paging stops on the first page that adds no DriveItem, including a response with
                // no value.
                continueSearch = await AddFilesAsync(client, requestBody, files);
                from += pageSize; // Move to next page
            } while (continueSearch);
            
            // Return distinct files only (eliminate duplicates)
            return files.DistinctBy(f => f.Id).ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed for url {Url}.", url);
            return null;
        }
    }
    /// <summary>
    /// Executes SharePoint search query and extracts DriveItem objects from results
    /// </summary>
    private static async Task<bool> AddFilesAsync(GraphServiceClient client, QueryPostRequestBody requestBody, List<Microsoft.Graph.Models.DriveItem> files)
    {
        // Execute Graph Search API call
        var response = await client.Search.Query.PostAsQueryPostResponseAsync(requestBody);
        // A null response ends paging rather than failing the search.
        if (response?.Value == null) return false;
        
        bool foundFiles = false;
        // Process search response containers
        foreach (var result in response.Value)
        {
            var containers = result.HitsContainers;
            if (containers == null) continue;
            
            foreach (var container in containers)
            {
                if (container.Hits == null) continue;
                foreach (var hit in container.Hits)
                {
                    // Cast search result resource to DriveItem
                    if (hit.Resource is not Microsoft.Graph.Models.DriveItem file) continue;
                    files.Add(file);
                    foundFiles = true;
                }
            }
        }
        // Returns true only when this page added at least one DriveItem, which is the signal to
        // fetch the next page.
        return foundFiles;
    }    

    /// <summary>
    /// Determines the region/geography for a SharePoint site collection (required by Graph API)
    /// </summary>
    private static async Task<string> GetSiteCollectionRegionAsync(GraphServiceClient client, string url)
    {
        // Probe the search API to discover the correct region
        string region = "EMEA"; // Default region
        try
        {
            // Probe the search API to get region information in error message
            var requestBody = new QueryPostRequestBody
            {
                Requests = new List<Microsoft.Graph.Models.SearchRequest>
                {
                    new Microsoft.Graph.Models.SearchRequest
                    {
                        EntityTypes = new List<Microsoft.Graph.Models.EntityType?> {  Microsoft.Graph.Models.EntityType.DriveItem },
                        Query = new Microsoft.Graph.Models.SearchQuery { QueryString = $"path:{url} AND isDocument=true" },
                        From = 0,
                        Size = 1,
                        Region = region
                    }
                }
            };
            // This probe uses the default region. If the call succeeds, that region is kept.
            var testResult = await client.Search.Query.PostAsQueryPostResponseAsync(requestBody);
        }
        catch (ODataError ex) // Expected - region mismatch error
        {
            // Extract correct region from error message (format: "regions are GB")
            Match regionMatch = Regex.Match(ex.Message, @"regions are\s+([A-Z]+)", RegexOptions.IgnoreCase);
            // The region code is taken from the error text after "regions are". If the text does
            // not match, an empty region is returned and passed to the real search.
            region = regionMatch.Success ? regionMatch.Groups[1].Value : "";
        }
        return region;
    }
    #endregion
}
