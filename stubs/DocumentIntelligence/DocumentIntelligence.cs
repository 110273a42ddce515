// A stand-in for the Azure.AI.DocumentIntelligence client library, written for this project: the
// client, its result types and the field types the Mimerex invoice processing reads. Azure AI
// services are not reachable from this installation, so an analysis fails the way an unreachable
// service does (RequestFailedException with status 0), and the callers' error paths run.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Azure;

namespace Azure.AI.DocumentIntelligence
{
    public enum DocumentFieldType
    {
        String,
        Date,
        Time,
        PhoneNumber,
        Double,
        Int64,
        SelectionMark,
        CountryRegion,
        Signature,
        List,
        Dictionary,
        Currency,
        Address,
        Boolean,
        SelectionGroup,
    }

    /// <summary>One field the service found in a document.</summary>
    public class DocumentField
    {
        public DocumentFieldType FieldType { get; init; }
        public string Content { get; init; }
        public float? Confidence { get; init; }
        public string ValueString { get; init; }
        public DateTimeOffset? ValueDate { get; init; }
        public double? ValueDouble { get; init; }
        public long? ValueInt64 { get; init; }
        public IReadOnlyList<DocumentField> ValueList { get; init; } = Array.Empty<DocumentField>();
        public IReadOnlyDictionary<string, DocumentField> ValueDictionary { get; init; } = new Dictionary<string, DocumentField>();
    }

    /// <summary>One document the service recognised, with its fields by name.</summary>
    public class AnalyzedDocument
    {
        public string DocumentType { get; init; }
        public float Confidence { get; init; }
        public IReadOnlyDictionary<string, DocumentField> Fields { get; init; } = new Dictionary<string, DocumentField>();
    }

    public class AnalyzeResult
    {
        public string ModelId { get; init; }
        public string Content { get; init; }
        public IReadOnlyList<AnalyzedDocument> Documents { get; init; } = Array.Empty<AnalyzedDocument>();
    }

    /// <summary>The client of the service; every analysis fails as an unreachable service does.</summary>
    public class DocumentIntelligenceClient
    {
        private readonly Uri endpoint;

        public DocumentIntelligenceClient(Uri endpoint, AzureKeyCredential credential)
        {
            this.endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));
        }

        public Task<Operation<AnalyzeResult>> AnalyzeDocumentAsync(WaitUntil waitUntil, string modelId, BinaryData bytesSource, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromException<Operation<AnalyzeResult>>(Unreachable());
        }

        public Operation<AnalyzeResult> AnalyzeDocument(WaitUntil waitUntil, string modelId, BinaryData bytesSource, CancellationToken cancellationToken = default)
            => throw Unreachable();

        private RequestFailedException Unreachable()
            => new(0, $"Azure AI Document Intelligence at {endpoint} cannot be reached from this installation.");
    }
}
