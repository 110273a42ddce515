using System.Collections.Generic;

namespace Mimerex.API.AI.Model;

/// <summary>
/// Answer to an embedding request: the embeddings and the tokens used, or the service's error.
/// </summary>
public class EmbeddingCreateResponse
{
    /// <summary>An error the service answered with.</summary>
    public class ErrorInfo
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public string Model { get; set; }
    public List<EmbeddingResponse> Data { get; set; }
    public UsageResponse Usage { get; set; }
    public ErrorInfo Error { get; set; }

    /// <summary>True when the service answered with no error.</summary>
    public bool Successful => Error == null;
}
