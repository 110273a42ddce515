/*
 * Analyzes documents with Azure Document Intelligence using the prebuilt invoice model. Endpoint,
 * key, on/off switch and daily limit come from property settings. Each call first passes
 * CanBeUsed, which checks the switch, the daily count kept by the external-service counter and the
 * connection settings. Successful calls add one to that counter, so they count toward the limit.
 * TestAsync sends a small generated PDF to check the configuration.
 */
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Azure;
using Azure.AI.DocumentIntelligence;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Implementation
{
    internal class DocumentIntelligenceService : ServiceBase, IDocumentIntelligenceService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly IExternalServiceService externalServiceService;
        private readonly ITenantLogService tenantLogService;
        private readonly IDocumentIntelligenceClientService documentIntelligenceClientService;

        /// <summary>
        /// Azure's prebuilt invoice model, so the analysis returns invoice fields.
        /// </summary>
        private const string ModelId = "prebuilt-invoice";

        public DocumentIntelligenceService(IPropertyRepository propertyRepository,
            IExternalServiceService externalServiceService,
            ITenantLogService tenantLogService,
            IDocumentIntelligenceClientService documentIntelligenceClientService
            )
        {
            this.propertyRepository = propertyRepository;
            this.externalServiceService = externalServiceService;
            this.tenantLogService = tenantLogService;
            this.documentIntelligenceClientService = documentIntelligenceClientService;
        }

        /// <summary>
        /// Read from the property repository on every access, not cached here.
        /// </summary>
        private string Endpoint => propertyRepository.DocumentIntelligence_EndpointUrl.Value;
        private string Key => propertyRepository.DocumentIntelligence_Key.Value;

        /// <summary>
        /// Returns the first analyzed document, or null when the service is unusable or returns no
        /// documents. Exceptions from the client are not caught here.
        /// </summary>
        public async Task<AnalyzedDocument> ProcessAsync(BinaryData fileToProcess, CancellationToken cancellationToken = default)
        {
            Log.Info("Process document from binary data");
            if (!CanBeUsed())
            {
                return null;
            }

            AnalyzedDocument? result = null;
            // CanBeUsed has just checked the same endpoint and key rules that the client checks,
            // so the operation is expected not to be null.
            var operation = await documentIntelligenceClientService.AnalyzeDocumentAsync(Endpoint, Key, ModelId, fileToProcess, cancellationToken);
            // The analysis may list several documents, but only the first is used.
            if (operation.HasCompleted && operation.HasValue)
            {
                result = operation.Value.Documents.FirstOrDefault();
            }

            if (result != null)
            {
                // Count the query only if the service responded successfully
                externalServiceService.UpdateTodayValue(ExternalServiceType.DocumentIntelligence, "DocumentIntelligence", "AnalyzeDocument", null, 1);
            }

            return result;
        }

        /// <summary>
        /// Returns true only when analyzing the built-in PDF completes with a value. Exceptions are
        /// logged to the tenant diagnostics log and lead to false.
        /// </summary>
        public async Task<bool> TestAsync(CancellationToken cancellationToken = default)
        {
            Log.Info("Test Document Intelligence configuration");
            if (!CanBeUsed())
            {
                return false;
            }

            // Simple pdf to analyze
            using var ms = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the writer is disposed, and Flush
            // pushes the text into it.
            using (var writer = new StreamWriter(ms, leaveOpen: true))
            {
                writer.Write("%PDF-1.7\n");
                writer.Write("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                writer.Write("2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
                writer.Write("3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents [] >>\nendobj\n");
                writer.Write("xref\n0 4\n0000000000 65535 f\n0000000010 00000 n\n0000000056 00000 n\n0000000111 00000 n\n");
                writer.Write("trailer\n<< /Size 4 /Root 1 0 R >>\nstartxref\n190\n%%EOF");
                writer.Flush();
            }

            // The stream is rewound so that BinaryData reads the PDF from its first byte.
            ms.Position = 0;
            var file = BinaryData.FromStream(ms);

            try
            {
                var operation = await documentIntelligenceClientService.AnalyzeDocumentAsync(Endpoint, Key, ModelId, file, cancellationToken);
                if (operation.HasCompleted
                    && operation.HasValue)
                {
                    // A successful test is counted toward the daily limit, just like a real
                    // analysis.
                    externalServiceService.UpdateTodayValue(ExternalServiceType.DocumentIntelligence, "DocumentIntelligence", "Test", null, 1);
                    return true;
                }
            }
            catch (Exception ex)
            {
                var serviceTenantLog = tenantLogService.GetDiagnosticsLogger();
                serviceTenantLog.Error(ex, $"DocumentIntelligence test failed: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Each failed check writes a specific error to the tenant diagnostics log before returning
        /// false.
        /// </summary>
        public bool CanBeUsed()
        {
            if (!propertyRepository.DocumentIntelligence_Enabled.Value)
            {
                var serviceTenantLog = tenantLogService.GetDiagnosticsLogger();
                serviceTenantLog.Error($"Document Intelligence service is not enabled.");
                return false;
            }

            // A limit of 0 means no daily limit. With a limit of 100 and 100 queries counted
            // today, 100 <= 100 holds, so the call is refused.
            if (propertyRepository.DocumentIntelligence_MaxQueriesPerDay.Value != 0 &&
                propertyRepository.DocumentIntelligence_MaxQueriesPerDay.Value <= externalServiceService.GetTodayValue(ExternalServiceType.DocumentIntelligence, "DocumentIntelligence"))
            {
                var serviceTenantLog = tenantLogService.GetDiagnosticsLogger();
                serviceTenantLog.Error($"Maximum number of queries per day reached.");
                return false;
            }

            // Same rules as in DocumentIntelligenceClientService: the key and endpoint must not be
            // blank, and the endpoint must be an absolute URI.
            if (string.IsNullOrWhiteSpace(Key) ||
                string.IsNullOrWhiteSpace(Endpoint) ||
                !Uri.IsWellFormedUriString(Endpoint, UriKind.Absolute))
            {
                var serviceTenantLog = tenantLogService.GetDiagnosticsLogger();
                serviceTenantLog.Error($"Document Intelligence service is not set up correctly.");
                return false;
            }

            return true;
        }
    }
}
