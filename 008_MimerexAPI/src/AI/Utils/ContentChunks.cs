using System;
using System.Collections.Generic;
using System.Text;

namespace Mimerex.API.AI.Utils;

/// <summary>
/// Splits article and news text into chunks that are embedded one by one (VectorService.InsertChunksAsync),
/// so a long text stays under the embedding model's token limit and similar-chunk search can point
/// at the relevant part.
/// </summary>
public static class ContentChunks
{
    /// <summary>Upper bound of a chunk's length in characters (well under 8k tokens).</summary>
    public const int MaxChunkLength = 2000;

    /// <summary>Characters of the end of one chunk repeated at the start of the next, so a sentence cut at a border is found from both sides.</summary>
    public const int Overlap = 200;

    /// <summary>
    /// Splits text at whitespace into chunks of at most <paramref name="maxChunkLength"/> characters,
    /// each (but the first) starting with the last whole words (up to <paramref name="overlap"/> characters)
    /// of the previous one. Runs of whitespace become one space. A single word longer than the limit is cut.
    /// Null, empty or whitespace-only text gives no chunks; a short text gives one chunk.
    /// </summary>
    public static List<string> GetChunks(string text, int maxChunkLength = MaxChunkLength, int overlap = Overlap)
    {
        if (maxChunkLength <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxChunkLength));
        overlap = Math.Clamp(overlap, 0, maxChunkLength / 2);

        var chunks = new List<string>();
        if (string.IsNullOrWhiteSpace(text))
            return chunks;

        var words = new List<string>();
        foreach (var word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
            // A word longer than a chunk is cut into pieces of the chunk length.
            for (var i = 0; i < word.Length; i += maxChunkLength)
                words.Add(word.Substring(i, Math.Min(maxChunkLength, word.Length - i)));
        }

        var start = 0;
        while (start < words.Count)
        {
            var sb = new StringBuilder(words[start]);
            var end = start + 1;
            while (end < words.Count && sb.Length + 1 + words[end].Length <= maxChunkLength)
            {
                sb.Append(' ').Append(words[end]);
                end++;
            }
            chunks.Add(sb.ToString());

            if (end >= words.Count)
                break;

            // The next chunk starts with the last words of this one that fit in the overlap,
            // but always moves on by at least one word.
            var next = end;
            var length = 0;
            while (next - 1 > start && length + words[next - 1].Length + 1 <= overlap)
            {
                next--;
                length += words[next].Length + 1;
            }
            start = next;
        }

        return chunks;
    }
}
