using System.Collections.Generic;

namespace Mimerex.API.AI.Model;

/// <summary>
/// One embedding of an embedding request, by the index of its input.
/// </summary>
public class EmbeddingResponse
{
    public int Index { get; set; }
    public List<float> Embedding { get; set; }
}
