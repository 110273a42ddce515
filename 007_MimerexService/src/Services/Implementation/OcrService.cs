/*
 * Runs OCR on stored document images through the Azure Computer Vision Read API and writes the
 * recognized text or an error back to each document. ProcessNewImagesAsync checks the start date,
 * the enabled flag and the daily query limit, then picks a starting document id and repeatedly
 * fetches batches of up to ChunkSize ids. It starts one ProcessOneImageAsync task per document and
 * stores each finished result through WriteResultAsync. ProcessOneImageAsync posts the image bytes
 * and hands the returned operation URL to GetOcrResultAsync, which polls it until the read
 * succeeds, fails or the tries run out.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Service;
using Mimerex.Global;
using Mimerex.Service.Providers;
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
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

namespace Mimerex.Service.Services.Implementation;

internal class OcrService : ServiceBase, IOcrService
{
	public const string HttpClientName = "OcrHttpClient";

	/// <summary>
	/// Only these extensions are sent to the service, matched case-insensitively; any other file
	/// gets the UnsupportedErrorText result without a request.
	/// </summary>
	private static readonly string[] supportedExtensions = { ".jpg", ".png", ".bmp", ".tif" };
	private readonly IDocumentRepository documentRepository;
	private readonly IPropertyService propertyService;
	private readonly IHttpClientFactory httpClientFactory;
	private readonly IExternalServiceService externalServiceService;
	private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

	private const int ChunkSize = 50;
	/// <summary>
	/// Poll count and DelaySeconds together cap waiting on one image at 5 delays of 5 seconds,
	/// about 25 seconds plus request time, before "Number of retries exceeded".
	/// </summary>
	private const int ReadResultRetries = 5;
	/// <summary>
	/// Also checked in WriteResultAsync, so unsupported files are recorded without being logged as
	/// failures.
	/// </summary>
	private const string UnsupportedErrorText = "Unsupported extension";
	private const int DelaySeconds = 5;

	public OcrService(ILogger<OcrService> logger, IDocumentRepository documentRepository, IPropertyService propertyService, IHttpClientFactory httpClientFactory, IExternalServiceService externalServiceService, ITenantDiagnosticsLogService tenantDiagnosticsLogService) : base(logger)
	{
		this.documentRepository = documentRepository;
		this.propertyService = propertyService;
		this.httpClientFactory = httpClientFactory;
		this.externalServiceService = externalServiceService;
		this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
	}

	public async Task ProcessNewImagesAsync(CancellationToken cancellationToken)
	{
		var fromDate = propertyService.OcrProcessingFromDate;
		if (!fromDate.HasValue || !propertyService.AzureComputerVisionEnabled)
			return;

		var todayQueriesCount = externalServiceService.GetTodayValue(ExternalServiceType.AzureComputerVision, "Queries");
		// The daily limit is checked here and again before each batch; a batch that starts below
		// the limit can still go past it by up to one batch.
		if (todayQueriesCount >= propertyService.AzureComputerVision_MaxQueriesPerDay)
			return;

		logger.LogTrace("Starting processing OCR on images");

		using var httpClient = httpClientFactory.CreateClient(HttpClientName);
		httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("MimerexService", VersionFinder.GetProductVersion(Assembly.GetExecutingAssembly())));
		// Set on the default headers so both the POST and every polling GET carry the key.
		httpClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", propertyService.AzureComputerVisionKey);
		// The path replaces whatever path the configured endpoint has.
		var ocrUrl = MakeAzureOcrUrl("/vision/v3.2/read/analyze");

		var oldestDocumentId = await GetOldestDocumentIdAsync(fromDate.Value, cancellationToken);
		// A null reply from the repository is treated as an empty batch, which ends the loop at
		// once.
		var documentIdsToProcess = await documentRepository.GetActDocumentsWithoutOcrTextAsync(oldestDocumentId, ChunkSize, cancellationToken) ?? Enumerable.Empty<int>();
		// Falls back to 0 when no start id exists; this value is what gets stored at the end if
		// nothing newer completes.
		var highestDocumentIdProcessed = oldestDocumentId ?? 0;
		bool allDocumentsProcessedSuccessfully = true;

		// The same start id is passed on every fetch; the loop ends only when the repository
		// returns no ids or the daily limit is reached.
		while (documentIdsToProcess.Any())
		{
			if (externalServiceService.GetTodayValue(ExternalServiceType.AzureComputerVision, "Queries") >= propertyService.AzureComputerVision_MaxQueriesPerDay)
				break;
			// Reset for each batch, so only the last batch that ran decides whether the stored
			// start id moves forward.
			allDocumentsProcessedSuccessfully = true;
			var count = documentIdsToProcess.Count();
			logger.LogInformation("Attachments to process in this batch: {count}", count);
			var taskList = new List<Task<OcrResult>>(count);

			// Documents load one at a time, but each OCR task starts when created, so a batch can
			// have up to 50 requests in flight together.
			foreach (var id in documentIdsToProcess)
			{
				tDocument document = await documentRepository.GetByIdAsync(id, cancellationToken);
				taskList.Add(ProcessOneImageAsync(document, httpClient, ocrUrl, cancellationToken));
			}

			while (taskList.Count > 0)
			{
				// Results are handled in completion order rather than id order, which is why the
				// highest id is tracked with a comparison.
				Task<OcrResult> completedTask = await Task.WhenAny(taskList);
				switch (completedTask.Status)
				{
					case TaskStatus.RanToCompletion:
						// Counted for every task that ran to completion, including error results
						// such as unsupported extensions that made no request.
						externalServiceService.UpdateTodayValue(ExternalServiceType.AzureComputerVision, "Queries", "ImageProcessing", null, 1);
						// Uses CancellationToken.None so a result already obtained is still
						// written after cancellation has been requested.
						await WriteResultAsync(completedTask.Result, CancellationToken.None);
						if (completedTask.Result.DocumentId > highestDocumentIdProcessed)
							highestDocumentIdProcessed = completedTask.Result.DocumentId;
						break;
					case TaskStatus.Faulted:
						tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(completedTask.Exception, "Unexpected error during OCR processing");
						allDocumentsProcessedSuccessfully = false;
						break;
					// Canceled tasks land here, for example when ProcessOneImageAsync rethrows on
					// cancellation, and mark the batch as not fully successful.
					default:
						allDocumentsProcessedSuccessfully = false;
						break;
				}
				// Removing the finished task stops WhenAny from returning it again.
				taskList.Remove(completedTask);
			}

			documentIdsToProcess = await documentRepository.GetActDocumentsWithoutOcrTextAsync(oldestDocumentId, ChunkSize, cancellationToken) ?? Enumerable.Empty<int>();
		}

		// If no batch ran, the flag is still true and the start id is rewritten with its old value
		// or 0.
		if (allDocumentsProcessedSuccessfully)
			propertyService.AzureComputerVision_FromDocumentId = highestDocumentIdProcessed;
	}

	private async Task WriteResultAsync(OcrResult result, CancellationToken cancellationToken)
	{
		// Unsupported files and successful results skip logging but still reach the update below.
		if (!string.IsNullOrEmpty(result.ResultErrorText) && result.ResultErrorText != UnsupportedErrorText)
		{
			string errorCode = "";
			try
			{
				// The regex takes the text from the first to the last brace on one line, because
				// "." does not match newlines; no match yields an empty string, the parse throws
				// and the code stays empty.
				var errorJson = JsonDocument.Parse(Regex.Match(result.ResultErrorText, @"\{.*\}").Value);
				// If "error" is missing, the next TryGetProperty runs on an undefined element and
				// throws, which the empty catch turns into an empty code.
				errorJson.RootElement.TryGetProperty("error", out JsonElement error);
				error.TryGetProperty("code", out JsonElement code);
				errorCode = code.ToString();
			}
			catch (Exception)
			{
			}

			// Oversized or undersized images are expected, so they go only to the regular log;
			// every other failure goes to the tenant diagnostics log.
			if (errorCode == "InvalidImageDimension")
				logger.LogInformation("Ocr for document {documentId} failed: {errorText}", result.DocumentId, result.ResultErrorText);
			else
				tenantDiagnosticsLogService.GetDiagnosticsLogger().Error($"Ocr for document {result.DocumentId} failed: {result.ResultErrorText}");
		}

		// Error results carry an empty text, so text and error are both written in every case.
		await documentRepository.UpdateOcrInfoAsync(result.DocumentId, result.ResultText, result.ResultErrorText, cancellationToken);
	}

	private static async Task<OcrResult> ProcessOneImageAsync(tDocument document, HttpClient httpClient, string azureOcrUrl, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		try
		{
			if (!IsSupportedImage(document.sDocument))
				return OcrResult.MakeErrorResult(document.iDocumentId, UnsupportedErrorText);

			var postContent = new ByteArrayContent(document.oDocument);
			postContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
			// The raw bytes are sent as application/octet-stream; the service replies 202 Accepted
			// and gives the operation URL in a header.
			var response = await httpClient.PostAsync(azureOcrUrl, postContent, cancellationToken);
			if (response.StatusCode == HttpStatusCode.Accepted)
			{
				// GetValues throws when the header is absent; the general catch below turns that
				// into an error result holding the exception text.
				var location = response.Headers.GetValues("Operation-Location").FirstOrDefault();
				if (string.IsNullOrEmpty(location))
					return OcrResult.MakeErrorResult(document.iDocumentId, "Operation location invalid");

				return await GetOcrResultAsync(document.iDocumentId, location, httpClient, cancellationToken);
			}
			else
			{
				// Any status other than 202, including other 2xx codes, becomes an error result
				// holding the numeric code and the response body.
				return OcrResult.MakeErrorResult(document.iDocumentId, $"Response status {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync(CancellationToken.None)}");
			}
		}
		catch (TaskCanceledException) when (cancellationToken.IsCancellationRequested)
		{
			throw;
		}
		catch (Exception e)
		{
			return OcrResult.MakeErrorResult(document.iDocumentId, e.ToString());
		}
	}

	private static async Task<OcrResult> GetOcrResultAsync(int documentId, string operationLocation, HttpClient httpClient, CancellationToken cancellationToken)
	{
		int retryCounter = 0;
		// Each pass waits first, then polls; "notStarted" and "running" continue the loop, while a
		// missing status or any other value ends it with an error. Example: still "running" on the
		// fifth poll leads to the retries-exceeded result.
		do
		{
			retryCounter++;
			cancellationToken.ThrowIfCancellationRequested();
			await Task.Delay(TimeSpan.FromSeconds(DelaySeconds), cancellationToken);
			var webResponse = await httpClient.GetAsync(operationLocation, cancellationToken);
			if (webResponse.IsSuccessStatusCode)
			{
				var json = await webResponse.Content.ReadAsStringAsync(cancellationToken);

				JToken ocrResult = JToken.Parse(json);
				string status = ocrResult["status"]?.ToObject<string>();
				if ("succeeded".Equals(status, StringComparison.OrdinalIgnoreCase))
				{
					return new OcrResult(documentId, MakeTextFromOcrResponse(ocrResult), null);
				}
				else if (!"notStarted".Equals(status, StringComparison.OrdinalIgnoreCase) && !"running".Equals(status, StringComparison.OrdinalIgnoreCase))
				{
					return OcrResult.MakeErrorResult(documentId, "OCR response fail: " + json);
				}
			}
			else
			{
				// A non-success HTTP status ends polling at once instead of retrying.
				var content = await webResponse.Content.ReadAsStringAsync(cancellationToken);

				return OcrResult.MakeErrorResult(documentId, $"Status code: {(int)webResponse.StatusCode}\r\n{content}");
			}
		}
		while (retryCounter < ReadResultRetries);

		return OcrResult.MakeErrorResult(documentId, "Number of retries exceeded.");
	}

	private static string MakeTextFromOcrResponse(JToken ocrResult)
	{
		// Collects every line's text across all pages in page order, one per output line; a result
		// with no lines gives an empty string.
		var lines = ocrResult.SelectTokens("$.analyzeResult.readResults[*].lines[*].text");
		var resultText = new StringBuilder();
		foreach (var line in lines)
		{
			resultText.AppendLine(line.ToObject<string>());
		}
		return resultText.ToString();
	}

	private string MakeAzureOcrUrl(string path)
	{
		var url = new UriBuilder(propertyService.AzureComputerVisionEndpointUrl) { Path = path };
		return url.ToString();
	}

	/// <summary>
	/// GetExtension includes the dot, so "scan.JPG" matches ".jpg", while ".jpeg" and ".tiff" do
	/// not.
	/// </summary>
	private static bool IsSupportedImage(string fileName) => supportedExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);

	private async Task<int?> GetOldestDocumentIdAsync(DateTime fromDate, CancellationToken cancellationToken)
	{
		// A stored id wins; otherwise the oldest id without OCR text since fromDate is looked up
		// and saved, and a null result is saved too, so the lookup repeats on the next run.
		var documentId = propertyService.AzureComputerVision_FromDocumentId;
		if (!documentId.HasValue)
		{
			documentId = await documentRepository.FindOldestDocumentIdWithoutOcrTextAsync(fromDate, cancellationToken);
			propertyService.AzureComputerVision_FromDocumentId = documentId;
		}

		return documentId;
	}

	private record OcrResult(int DocumentId, string ResultText, string ResultErrorText)
	{
		public static OcrResult MakeErrorResult(int documentId, string errorText) => new(documentId, string.Empty, errorText);
	}
}
