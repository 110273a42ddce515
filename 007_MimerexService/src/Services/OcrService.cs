/*
 * Runs text recognition on stored document images through the Azure Computer Vision Read API and
 * writes either the recognised text or an error text back to each document. ProcessNewImagesAsync
 * drives the work. It finds a starting document id, fetches ids in chunks and starts
 * ProcessOneImageAsync for every document of a chunk at once. It then hands each finished result
 * to WriteResultAsync. ProcessOneImageAsync posts the image bytes and, when the service accepts
 * them, GetOcrResultAsync polls the returned address until text is ready. A daily query counter is
 * read before each chunk and raised once per completed task, and the highest processed id is
 * stored as the next run's starting point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Mimerex.Service.Services
{
  // https://docs.microsoft.com/cs-cz/azure/cognitive-services/Computer-vision/Vision-API-How-to-Topics/HowToCallVisionAPI

  class OcrService : ServiceBase, IOcrService
  {
    public const string HttpClientName = "OcrHttpClient";

    private readonly IDocumentRepository documentRepository;
    private readonly IPropertyService propertyService;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IExternalServiceService externalServiceService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    
    /// <summary>
    /// All ids of a chunk are sent together, so this also bounds how many requests run at the same
    /// time.
    /// </summary>
    private const int ChunkSize = 50;

    /// <summary>
    /// Together with DelaySeconds this gives at most 5 polls of 5 seconds each, about 25 seconds,
    /// before a document gets a retry error.
    /// </summary>
    private const int ReadResultRetries = 5;
    /// <summary>
    /// Stored like any other error, but WriteResultAsync does not log it.
    /// </summary>
    private const string UnsupportedErrorText = "Unsupported extension";

    private const int DelaySeconds = 5;

    public OcrService(ILogger<OcrService> logger,
      IDocumentRepository documentRepository,
      IPropertyService propertyService,
      IHttpClientFactory httpClientFactory,
      IExternalServiceService externalServiceService,
      ITenantDiagnosticsLogService tenantDiagnosticsLogService)
      : base(logger)
    {
      this.documentRepository = documentRepository;
      this.propertyService = propertyService;
      this.httpClientFactory = httpClientFactory;
      this.externalServiceService = externalServiceService;
      this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
    }
    
    /// <summary>
    /// ResultErrorText is null when text was recognised and holds the reason otherwise; both values
    /// are written to the document unchanged.
    /// </summary>
    record OcrResult(int DocumentId, string ResultText, string ResultErrorText)
    {
      public static OcrResult MakeErrorResult(int documentId, string errorText)
      {
        return new OcrResult(documentId, string.Empty, errorText);
      }
    }

    /// <summary>
    /// Runs only when a start date is set and the feature is enabled. It returns early once today's
    /// query count has reached the daily maximum. That check is repeated before each chunk, so a run
    /// can go past the maximum by one chunk at most.
    /// </summary>
    public async Task ProcessNewImagesAsync(CancellationToken cancellationToken)
    {
      var fromDate = propertyService.OcrProcessingFromDate;
      if (fromDate is null || !propertyService.AzureComputerVisionEnabled)
      {
        return;
      }

      var maxQueriesPerDay = propertyService.AzureComputerVision_MaxQueriesPerDay;
      if (externalServiceService.GetTodayValue(ExternalServiceType.AzureComputerVision, "Queries") >= maxQueriesPerDay)
      {
        return;
      }

      logger.LogTrace("Starting processing OCR on images");

      // The key and user agent are added as default headers, so every POST and every polling GET
      // below carries them.
      using var httpClient = httpClientFactory.CreateClient(HttpClientName);
      {
        httpClient.DefaultRequestHeaders.UserAgent.Add(
          new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));
        httpClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", propertyService.AzureComputerVisionKey);

        var ocrUrl = MakeAzureOcrUrl("/vision/v3.2/read/analyze");

        var oldestDocumentId = await GetOldestDocumentIdAsync(fromDate.Value, cancellationToken);
        IEnumerable<int> documentsForOcr = await documentRepository.GetActDocumentsWithoutOcrTextAsync(oldestDocumentId, ChunkSize, cancellationToken)
                                           ?? Enumerable.Empty<int>();
        // Starting from the stored id keeps the value saved at the end from moving backwards when
        // a run processes nothing.
        var highestDocumentIdProcessed = oldestDocumentId ?? 0;
        var allDocumentsProcessedSuccessfully = true;

        // Each pass asks again from the same starting id, in chunks of ChunkSize. Documents whose
        // result was written are expected to drop out of the next chunk. This ends when the
        // repository returns nothing or when a chunk had a faulted or cancelled task.
        while (documentsForOcr.Any() && allDocumentsProcessedSuccessfully)
        {
          if (externalServiceService.GetTodayValue(ExternalServiceType.AzureComputerVision, "Queries") >= maxQueriesPerDay)
          {
            break;
          }

          allDocumentsProcessedSuccessfully = true;
          var count = documentsForOcr.Count();
          logger.LogInformation("Attachments to process in this batch: {count}", count);
          var taskList = new List<Task<OcrResult>>(count);

          // Documents are loaded one by one, but each task starts as soon as it is added, so the
          // requests of a chunk overlap.
          foreach (var docId in documentsForOcr)
          {
            var document = await documentRepository.GetByIdAsync(docId, cancellationToken);
            taskList.Add(ProcessOneImageAsync(document, httpClient, ocrUrl, cancellationToken));
          }

          // Results are handled in completion order, and each finished task is removed so that
          // WhenAny waits only on the rest.
          while (taskList.Count != 0)
          {
            var completedTask = await Task.WhenAny(taskList);
            switch (completedTask.Status)
            {
              case TaskStatus.RanToCompletion:
                // Counted for every task that ran to completion, whether its result holds text or
                // an error text.
                externalServiceService.UpdateTodayValue(ExternalServiceType.AzureComputerVision, "Queries", "ImageProcessing", null, 1);
                // CancellationToken.None lets a result that was already obtained be saved even
                // while the run is being cancelled.
                await WriteResultAsync(completedTask.Result, CancellationToken.None);
                if (completedTask.Result.DocumentId > highestDocumentIdProcessed)
                {
                  highestDocumentIdProcessed = completedTask.Result.DocumentId;
                }
                break;
              // A faulted task gets no result written, and the loop stops after this chunk.
              case TaskStatus.Faulted:
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(completedTask.Exception, "Unexpected error during OCR processing");
                allDocumentsProcessedSuccessfully = false;
                break;
              // ProcessOneImageAsync rethrows cancellation, so a cancelled run ends up here.
              case TaskStatus.Canceled:
              default:
                allDocumentsProcessedSuccessfully = false;
                break;
            }
            
            taskList.Remove(completedTask);
          }

          documentsForOcr = await documentRepository.GetActDocumentsWithoutOcrTextAsync(oldestDocumentId, ChunkSize, cancellationToken) 
                            ?? Enumerable.Empty<int>();
        }

        // The start id moves forward only if no task in any chunk faulted or was cancelled;
        // otherwise the next run starts again from the old id.
        if (allDocumentsProcessedSuccessfully)
        {
          propertyService.AzureComputerVision_FromDocumentId = highestDocumentIdProcessed;
        }
      }
    }

    private async Task WriteResultAsync(OcrResult result, CancellationToken cancellationToken)
    {
      // An unsupported extension counts as an expected outcome; every other error text is logged
      // before it is stored.
      if (!string.IsNullOrEmpty(result.ResultErrorText) && result.ResultErrorText != UnsupportedErrorText)
      {
        var errorCode = "";
        try
        {
          // Error texts such as "Response status 400: {...}" carry a JSON body. The span between
          // the outermost braces is parsed and error.code is read from it, and any failure along
          // the way leaves errorCode empty.
          var errorJson = JsonDocument.Parse(Regex.Match(result.ResultErrorText, @"\{.*\}").Value);
          errorJson.RootElement.TryGetProperty("error", out var errorElement);
          errorElement.TryGetProperty("code", out var codeElement);
          errorCode = codeElement.ToString();
        }
        catch (Exception)
        {
        }

        // Rejected image dimensions are logged only at information level; all other errors go to
        // the tenant diagnostics log.
        if (errorCode == "InvalidImageDimension")
        {
          logger.LogInformation("Ocr for document {documentId} failed: {errorText}", result.DocumentId, result.ResultErrorText);
        }
        else
        {
          tenantDiagnosticsLogService.GetDiagnosticsLogger().Error($"Ocr for document {result.DocumentId} failed: {result.ResultErrorText}");
        }
      }

      await documentRepository.UpdateOcrInfoAsync(result.DocumentId, result.ResultText, result.ResultErrorText, cancellationToken);
    }

    private static async Task<OcrResult> ProcessOneImageAsync(tDocument document, HttpClient httpClient, string azureOcrUrl, CancellationToken cancellationToken)
    {
      // Thrown outside the try block, so the task ends as cancelled rather than returning an error
      // result.
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
        // Only the extension of the file name is checked; the bytes are not inspected.
        if (!IsSupportedImage(document.sDocument))
        {
          return OcrResult.MakeErrorResult(document.iDocumentId, UnsupportedErrorText);
        }

        var content = new ByteArrayContent(document.oDocument);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

        var webResponse = await httpClient.PostAsync(azureOcrUrl, content, cancellationToken);
        // 202 Accepted means the read was queued, and the Operation-Location header gives the
        // address to poll.
        if (webResponse.StatusCode == HttpStatusCode.Accepted)
        {
          var operationLocation = webResponse.Headers.GetValues("Operation-Location").FirstOrDefault();
          if (string.IsNullOrEmpty(operationLocation))
          {
            return OcrResult.MakeErrorResult(document.iDocumentId, "Operation location invalid");
          }

          return await GetOcrResultAsync(document.iDocumentId, operationLocation, httpClient, cancellationToken);
        }
        // Any other status becomes an error result holding the numeric code and the body, in the
        // form that WriteResultAsync parses.
        var responseText = await webResponse.Content.ReadAsStringAsync(CancellationToken.None);
        return OcrResult.MakeErrorResult(document.iDocumentId, $"Response status {(int)webResponse.StatusCode}: {responseText}");
      }
      catch (TaskCanceledException)
      {
        throw;
      }
      catch (Exception exception)
      {
        return OcrResult.MakeErrorResult(document.iDocumentId, exception.ToString());
      }
    }

    private static async Task<OcrResult> GetOcrResultAsync(int documentId, string operationLocation, HttpClient httpClient, CancellationToken cancellationToken)
    {
      // Each pass waits before it asks, so even a read that finishes at once costs one delay.
      var retryCounter = 0;
      do
      {
        retryCounter++;
        cancellationToken.ThrowIfCancellationRequested();
        await Task.Delay(TimeSpan.FromSeconds(DelaySeconds), cancellationToken);

        var webResponse = await httpClient.GetAsync(operationLocation, cancellationToken);
        if (webResponse.IsSuccessStatusCode)
        {
          var responseText = await webResponse.Content.ReadAsStringAsync(cancellationToken);
          var ocrResult = JToken.Parse(responseText);
          var readStatus = ocrResult["status"]?.ToObject<string>();
          if ("succeeded".Equals(readStatus, StringComparison.OrdinalIgnoreCase))
          {
            return new OcrResult(documentId, MakeTextFromOcrResponse(ocrResult), null);
          }

          // notStarted and running mean that polling goes on. Any other status, or a missing one,
          // ends with an error holding the whole response.
          if (!"notStarted".Equals(readStatus, StringComparison.OrdinalIgnoreCase)
              && !"running".Equals(readStatus, StringComparison.OrdinalIgnoreCase))
          {
            return OcrResult.MakeErrorResult(documentId, "OCR response fail: " + responseText);
          }
        }
        else
        {
          var responseText = await webResponse.Content.ReadAsStringAsync(cancellationToken);
          return OcrResult.MakeErrorResult(documentId, $"Status code: {(int)webResponse.StatusCode}\r\n{responseText}");
        }
      } while (retryCounter < ReadResultRetries);

      return OcrResult.MakeErrorResult(documentId, "Number of retries exceeded.");
    }

    private static string MakeTextFromOcrResponse(JToken ocrResult)
    {
      // Collects the text of every line on every page in order, one output line per recognised
      // line; if no lines are found the result is an empty string.
      var lines = ocrResult.SelectTokens("$.analyzeResult.readResults[*].lines[*].text");
      var sb = new StringBuilder();

      foreach (var line in lines)
      {
        sb.AppendLine(line.ToObject<string>());
      }

      return sb.ToString();
    }

    private string MakeAzureOcrUrl(string path)
    {
      // Setting Path replaces any path of the configured endpoint and keeps its scheme, host and
      // port.
      var builder = new UriBuilder(propertyService.AzureComputerVisionEndpointUrl)
      {
        Path = path
      };
      return builder.ToString();
    }

    private static readonly string[] supportedExtensions = { ".jpg", ".png", ".bmp", ".tif" };
    private static bool IsSupportedImage(string fileName)
    {
      // The comparison ignores case, so ".JPG" matches ".jpg".
      return supportedExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Uses the stored start id when there is one. Otherwise it asks the repository for the oldest
    /// document without OCR text for fromDate and stores that id, so later runs skip the search.
    /// </summary>
    private async Task<int?> GetOldestDocumentIdAsync(DateTime fromDate, CancellationToken cancellationToken)
    {
      var fromDocumentId = propertyService.AzureComputerVision_FromDocumentId;
      if (fromDocumentId == null)
      {
        fromDocumentId = await documentRepository.FindOldestDocumentIdWithoutOcrTextAsync(fromDate, cancellationToken);
        propertyService.AzureComputerVision_FromDocumentId = fromDocumentId;
      }

      return fromDocumentId;
    }
  }
}
