/*
 * One chunk of text with its embedding vector as floats, keyed by item, chunk and model id.
 */
namespace Mimerex.API.Common.Model;

public class TextChunk
{
    public int Id { get; set; }
    public int ChunkId { get; set; }
    public int ModelId { get; set; }
    public string? Content { get; set; }
    public float[]? Vector { get; set; }
}
