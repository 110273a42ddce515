/*
 * Runs invoice analysis through Azure Document Intelligence, reading the endpoint, key, enabled
 * flag and daily query limit from the property repository. ProcessAsync and TestAsync both pass
 * through CanBeUsed first and then call the client service. After a successful result, each adds
 * one to today's usage counter in the external-service service, the same counter CanBeUsed
 * compares with the limit. TestAsync submits a generated blank PDF to confirm the configuration
 * works.
 */
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.ExternalServices;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Azure;
using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AI.Service
{
    class DocumentIntelligenceService : ServiceBase, IDocumentIntelligenceService
    {
        private readonly IPropertyRepository propertyRepository;
        private readonly IExternalServiceService externalServiceService;
        private readonly ITenantLogService tenantLogService;
        private readonly IDocumentIntelligenceClientService documentIntelligenceClientService;
        /// <summary>
        /// Read from the repository on every access, so configuration changes apply to the next
        /// call.
        /// </summary>
        private string Endpoint => propertyRepository.DocumentIntelligence_EndpointUrl.Value;
        private string Key => propertyRepository.DocumentIntelligence_Key.Value;
        /// <summary>
        /// The Azure prebuilt invoice model; every analysis in this class uses it.
        /// </summary>
        private const string ModelId = "prebuilt-invoice";

        public DocumentIntelligenceService(IPropertyRepository propertyRepository, IExternalServiceService externalServiceService, ITenantLogService tenantLogService, IDocumentIntelligenceClientService documentIntelligenceClientService)
        {
            this.propertyRepository = propertyRepository;
            this.externalServiceService = externalServiceService;
            this.tenantLogService = tenantLogService;
            this.documentIntelligenceClientService = documentIntelligenceClientService;
        }


        public async Task<AnalyzedDocument?> ProcessAsync(BinaryData fileToProcess, CancellationToken cancellationToken = default)
        {
            Log.Info("Process document from binary data");

            if (!CanBeUsed())
            {
                return null;
            }
            AnalyzedDocument? analyzed = null;

            // Exceptions from the client are not caught here and reach the caller, unlike in
            // TestAsync.
            Operation<AnalyzeResult>? operation = await documentIntelligenceClientService.AnalyzeDocumentAsync(Endpoint, Key, ModelId, fileToProcess, cancellationToken);

            // A null operation, or one without a value, leaves analyzed null. Otherwise only the
            // first analyzed document is returned and any further documents in the result are
            // dropped.
            if (operation?.HasCompleted == true && operation.HasValue)
            {
                analyzed = operation.Value.Documents.FirstOrDefault();
            }

            if (analyzed != null)
            {
                // Usage is counted only when a document came back, so empty results do not use up
                // the daily quota.
                externalServiceService.UpdateTodayValue(ExternalServiceType.DocumentIntelligence, nameof(DocumentIntelligence), "AnalyzeDocument", null, 1);
            }

            return analyzed;
        }

        /// <summary>
        /// Metoda posílá test dokument pro ověření, že konfigurace je v pořádku.
        /// </summary>
        public async Task<bool> TestAsync(CancellationToken cancellationToken = default)
        {
            Log.Info("Test Document Intelligence configuration");

            if (!CanBeUsed())
            {
                return false;
            }

            // create empty PDF in memory (valid binary PDF with one blank page)
            using var ms = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the writer is disposed at the end of
            // this block. Disposing the writer also flushes the text into the stream.
            using (var sw = new StreamWriter(ms, leaveOpen: true))
            {
                // Minimal valid PDF structure
                sw.Write("%PDF-1.7\n");
                sw.Write("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                sw.Write("2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
                sw.Write("3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents [] >>\nendobj\n");
                sw.Write("xref\n0 4\n0000000000 65535 f\n0000000010 00000 n\n0000000056 00000 n\n0000000111 00000 n\n");
                sw.Write("trailer\n<< /Size 4 /Root 1 0 R >>\nstartxref\n190\n%%EOF");
                sw.Flush();
            }
            // Rewinds the stream so FromStreamAsync reads the PDF from its start, not from the end
            // where the writer stopped.
            ms.Position = 0;
            var fileToTest = await BinaryData.FromStreamAsync(ms);

            try
            {
                Operation<AnalyzeResult>? operation = await documentIntelligenceClientService.AnalyzeDocumentAsync(Endpoint, Key, ModelId, fileToTest, cancellationToken);

                if (operation?.HasCompleted == true && operation.HasValue)
                {
                    // A successful test counts against the daily quota like a real analysis,
                    // recorded under the operation name "Test".
                    externalServiceService.UpdateTodayValue(ExternalServiceType.DocumentIntelligence, nameof(DocumentIntelligence), "Test", null, 1);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any exception from the analysis call is written to the tenant diagnostics log
                // and reported as false rather than rethrown.
                tenantLogService.GetDiagnosticsLogger().Error(ex, "DocumentIntelligence test failed: " + ex.Message);
                return false;
            }
        }
        
        public bool CanBeUsed()
        {
            // The checks run in order and stop at the first failure, and each one logs its own
            // reason to the tenant diagnostics log.
            if(!propertyRepository.DocumentIntelligence_Enabled.Value)
            {
                tenantLogService.GetDiagnosticsLogger().Error("Document Intelligence service is not enabled.");
                return false;
            }
            // A limit of 0 means unlimited. Otherwise use stops once today's count reaches the
            // limit: with a limit of 100, a count of 100 blocks and 99 allows.
            if (propertyRepository.DocumentIntelligence_MaxQueriesPerDay.Value != 0 && propertyRepository.DocumentIntelligence_MaxQueriesPerDay.Value <= externalServiceService.GetTodayValue(ExternalServiceType.DocumentIntelligence, nameof(DocumentIntelligence)))
            {
                tenantLogService.GetDiagnosticsLogger().Error("Maximum number of queries per day reached.");
                return false;
            }
            // These repeat the client service's checks so that a failure is logged here instead of
            // just producing a null result.
            if (string.IsNullOrWhiteSpace(Key) || string.IsNullOrWhiteSpace(Endpoint) || !Uri.IsWellFormedUriString(Endpoint, UriKind.Absolute))
            {
                tenantLogService.GetDiagnosticsLogger().Error("Document Intelligence service is not set up correctly.");
                return false;
            }
            return true;
        }
    }
}
