/*
 * Keeps stored external articles in step with the documents found in SharePoint, for each Entra
 * tenant that has the knowledge base indexing feature. For each tenant it builds a Graph client
 * from that tenant's app credentials and searches the configured path. It then matches each
 * returned file to a stored article by a key made of drive id and item id. Files that are new, or
 * whose tag or modified time changed, are downloaded, turned into text by file extension, chunked
 * and stored. Articles left without a matching file are deleted afterwards.
 */
using Mimerex.API.AI.Utils;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using Mimerex.Service.Services.Interfaces;
using Azure.Identity;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Diagnostics;
using ExternalArticle = Mimerex.API.Common.Model.Database.ExternalArticle;

namespace Mimerex.Service.Services
{
    public class SharePointExtractorService(
        ILogger<SharePointExtractorService> logger,
        IAzureAdService azureAdService,
        IPropertyService propertyService,
        IMSEntraTenantService mSEntraTenantService,
        IExternalArticleService externalArticleService,
        ISharePointDocumentService sharePointDocumentService)
        : ServiceBase(logger), ISharePointExtractorService
    {
        private readonly IAzureAdService azureAdService = azureAdService;
        private readonly IPropertyService propertyService = propertyService;
        private readonly IMSEntraTenantService mSEntraTenantService = mSEntraTenantService;
        private readonly IExternalArticleService externalArticleService = externalArticleService;
        private readonly ISharePointDocumentService sharePointDocumentService = sharePointDocumentService;

        /// <summary>
        /// Tenants are processed one at a time, and cancellation is checked before each one starts.
        /// </summary>
        public async Task UpdateArticlesAsync(CancellationToken cancellationToken = default)
        {
            // Get MS Entra tenant feature for SharePoint extraction
            var tenantIds = mSEntraTenantService.GetByFeature(MSEntraTenant.Feature.KnowledgeBaseSharepointIndex);
            foreach (var tenantId in tenantIds)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await UpdateTenantArticlesAsync(tenantId.AzureTenantId, cancellationToken);
            }
        }

        /// <summary>
        /// Runs one full sync for a tenant. The Graph client it creates is disposed in the finally
        /// block on every exit path, including the early return after a failed search.
        /// </summary>
        private async Task UpdateTenantArticlesAsync(string tenantId, CancellationToken cancellationToken = default)
        {
            var stopWatch = Stopwatch.StartNew();

            // Now create the graph client
            var graphClient = CreateGraphClient(tenantId);

            try
            {
                List<DriveItem>? files;
                // On a search failure the method returns before the deletion pass, so stored
                // articles are left as they were rather than all being treated as removed.
                try
                {
                    files = await sharePointDocumentService.SearchDocumentsAsync(graphClient, propertyService.KnowledgeBase_Sharepoint_Path, cancellationToken);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to search SharePoint documents for URL {Url}.", propertyService.KnowledgeBase_Sharepoint_Path);
                    return;
                }

                // This counts every returned item, including ones skipped below for missing
                // fields.
                int fileCount = files.Count;
                int newFileCount = 0;
                int updatedFileCount = 0;
                int updatedContentCount = 0;
                int deletedFileCount = 0;
                // The dictionary also tracks which articles have not been seen yet: each matched
                // file removes its entry, and the leftovers are deleted after the loop.
                // ToDictionary throws if two stored articles share a FileId.
                var articles = externalArticleService.GetAll().ToDictionary(article => article.FileId);
                foreach (var file in files)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (file != null && file.Id != null && file.Name != null && file.ParentReference != null)
                    {
                        // The key joins drive id and item id with a comma, for example drive "D1"
                        // and item "I9" give "D1,I9".
                        string fileId = file.ParentReference.DriveId + "," + file.Id;
                        bool hasContentChanged = false;
                        int articleId = 0;
                        bool isNew = false;
                        if (articles.TryGetValue(fileId, out var articleToUpdate))
                        {
                            bool needsSave = false;
                            articleId = articleToUpdate.Id;
                            // A name or URL change only saves metadata, while a tag or
                            // modified-time change also forces text extraction.
                            if (articleToUpdate.FileName != file.Name) { articleToUpdate.FileName = file.Name; needsSave = true; }
                            if (articleToUpdate.CTag != file.CTag) { articleToUpdate.CTag = file.CTag; hasContentChanged = true; needsSave = true; }
                            // When Graph gives no modified time, the stored value is replaced with
                            // the current time, so the comparison differs on every run and the
                            // file is extracted again each time.
                            if (articleToUpdate.ModifiedTime != file.LastModifiedDateTime) { articleToUpdate.ModifiedTime = file.LastModifiedDateTime ?? DateTimeOffset.UtcNow; hasContentChanged = true; needsSave = true; }
                            if (articleToUpdate.Url != file.WebUrl) { articleToUpdate.Url = file.WebUrl; needsSave = true; } 
                            if (needsSave)
                            {
                                externalArticleService.Update(articleToUpdate);
                                updatedFileCount++;
                            }
                        }
                        else
                        {
                            articleToUpdate = new ExternalArticle
                            {
                                FileId = fileId,
                                FileName = file.Name,
                                ModifiedTime = file.LastModifiedDateTime ?? DateTimeOffset.UtcNow,
                                CTag = file.CTag ?? string.Empty,
                                Url = file.WebUrl
                            };
                            // The id is read only after Create, because the chunk update below is
                            // keyed by it.
                            externalArticleService.Create(articleToUpdate);
                            articleId = articleToUpdate.Id;
                            hasContentChanged = true;
                            isNew = true;
                            newFileCount++;
                        }
                        // New articles always reach this point with hasContentChanged set.
                        if (hasContentChanged) 
                        {
                            // GetDocumentContent returns an empty string for an unsupported type
                            // and null on a download or parsing failure.
                            var content = await GetDocumentContent(graphClient, file);
                            if (content == null)
                            {
                                // Extraction failed: keep the stored chunks and clear the tag so the
                                // file is processed again on the next run.
                                articleToUpdate.CTag = string.Empty;
                                externalArticleService.Update(articleToUpdate);
                            }
                            else
                            {
                                // An empty string is not null, so files of an unsupported type
                                // still get UpdateChunksAsync, called with the chunks of empty
                                // text.
                                var chunks = ContentChunks.GetChunks(content);
                                await externalArticleService.UpdateChunksAsync(articleId, chunks, cancellationToken);
                                // New files are counted in newFileCount only, so this counts
                                // content refreshes of existing articles.
                                if (!isNew) updatedContentCount++;
                            }
                        }
                        // Removing the entry marks the article as seen so the deletion pass below
                        // skips it.
                        articles.Remove(fileId);
                    }
                }
                // Remove the rest which means they are deleted
                foreach (var article in articles.Values)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await externalArticleService.DeleteAsync(article, cancellationToken);
                    deletedFileCount++;
                }
                // The duration covers the whole tenant run, from before the search through the
                // deletion pass.
                logger.LogInformation("Tenant {TenantId} processed {FileCount} files. Duration: {Duration} seconds, New: {NewFileCount}, Updated: {UpdatedFileCount}, Deleted: {DeletedFileCount}, UpdatedContent: {UpdatedContentCount}",
                  tenantId, fileCount, stopWatch.Elapsed.TotalSeconds, newFileCount, updatedFileCount, deletedFileCount, updatedContentCount);
            }
            finally
            {
                graphClient?.Dispose();
            }
        }

        /// <summary>
        /// Builds an app-only Graph client from the tenant's client id and secret. The ".default"
        /// scope asks for the permissions already granted to that application rather than for named
        /// scopes.
        /// </summary>
        private GraphServiceClient CreateGraphClient(string tenantId)
        {
            IWebServiceAuthenticationProvider provider = this.azureAdService.GetApiAuthProvider();
            AadSetting settings = provider.GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType.KnowledgeBaseSharePoint, tenantId);


            string[] scopes = ["https://graph.microsoft.com/.default"];
            var credential = new ClientSecretCredential(
                settings.TenantId, settings.ApplicationId, settings.Secret);
            return new GraphServiceClient(credential, scopes);
        }

        /// <summary>
        /// Returns an empty string when the item lacks an id, drive id or name, or when no stream
        /// comes back. It returns null when the download throws, and it passes on the null that
        /// ExtractTextContentAsync gives on extraction errors.
        /// </summary>
        private async Task<string> GetDocumentContent(GraphServiceClient client, DriveItem file)
        {
            if (file?.Id == null || file.ParentReference?.DriveId == null || string.IsNullOrWhiteSpace(file.Name))
            {
                return string.Empty;
            }
            try
            {
                var stream = await client.Drives[file.ParentReference.DriveId].Items[file.Id].Content.GetAsync();

                if (stream == null)
                {
                    return string.Empty;
                }
                var content = await ExtractTextContentAsync(stream, file.Name);
                return content;
            }
            catch (Exception ex)
            {

                // Download errors are logged and returned as null, so one bad file does not stop
                // the tenant sync.
                logger.LogError(ex, "Error processing file {FileName}", file.Name);
                return null!;
            }
        }

        /// <summary>
        /// The extension is lowercased and its dot trimmed, so "Report.PDF" gives "pdf", and a name
        /// with no extension gives "", which falls to the empty-string case.
        /// </summary>
        private async Task<string> ExtractTextContentAsync(Stream stream, string fileName)
        {
            try
            {
                // Get file extension to determine processing type
                var fileExtension = Path.GetExtension(fileName).ToLower().Trim('.');

                // Create a new stream from the downloaded content for processing
                using var memoryStream = new MemoryStream();
                // The download is buffered fully in memory so the parsers get a seekable stream
                // that starts at position zero.
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0; // Reset position to start

                // Extend content type checks based on file extension
                return fileExtension switch
                {
                    "pdf" => ExtractTextFromPdf(memoryStream),
                    "docx" => ExtractTextFromDocx(memoryStream),
                    "txt" or "md" => await GetTextFromStream(memoryStream),
                    _ => string.Empty
                };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error extracting text content from file {FileName}", fileName);
                // Returning null rather than an empty string lets the caller tell a failed
                // extraction from an unsupported type.
                return null!;
            }
        }

        private static string ExtractTextFromPdf(MemoryStream memoryStream)
        {
            // Raw layout extracts the PDF's text without keeping its visual layout.
            var converter = new HiQPdf.Next.PdfToTextConverter()
            {
                TextLayout = HiQPdf.Next.PdfToTextLayout.Raw
            };

            return converter.ConvertToText(memoryStream);
        }

        private static string ExtractTextFromDocx(MemoryStream memoryStream)
        {
            // The package is opened read-only over the buffered stream.
            using var wordDoc = WordprocessingDocument.Open(memoryStream, false);
            var body = wordDoc.MainDocumentPart?.Document.Body;
            if (body == null)
            {
                return string.Empty;
            }
            var textBuilder = new System.Text.StringBuilder();

            // Extract text from paragraphs
            foreach (var paragraph in body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
            {
                textBuilder.AppendLine(paragraph.InnerText);
            }

            return textBuilder.ToString();
        }

        /// <summary>
        /// Asynchronously reads the text content from a stream.
        /// </summary>
        private static async Task<string> GetTextFromStream(MemoryStream memoryStream)
        {
            // Text is decoded as UTF-8 unless a byte order mark says otherwise, since StreamReader
            // detects marks by default.
            using var reader = new StreamReader(memoryStream, System.Text.Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
    }
}
