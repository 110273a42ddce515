using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.AI.Utils;

/// <summary>
/// Vector arithmetic for embeddings: cosine similarity, the cosine distance that matches a
/// similarity percentage, and mean or weighted composite vectors.
/// </summary>
public static class Similarity
{
    /// <summary>
    /// Cosine similarity of two vectors of the same length (1 = same direction); 0 when either
    /// vector is zero.
    /// </summary>
    public static double GetCosineSimilarity(float[] a, float[] b)
    {
        if (a.Length != b.Length)
            throw new ArgumentException("Vectors differ in length.");

        double dot = 0, normA = 0, normB = 0;
        for (int i = 0; i < a.Length; i++)
        {
            dot += (double)a[i] * b[i];
            normA += (double)a[i] * a[i];
            normB += (double)b[i] * b[i];
        }
        if (normA == 0 || normB == 0)
            return 0;
        return dot / (Math.Sqrt(normA) * Math.Sqrt(normB));
    }

    /// <summary>
    /// The cosine distance that corresponds to a similarity in percent (similarity = 100 * (1 -
    /// distance)): 80 % gives 0.2.
    /// </summary>
    public static double GetDistance(double similarityPercent)
    {
        return 1 - similarityPercent / 100;
    }

    /// <summary>
    /// Component-wise mean of vectors of the same length.
    /// </summary>
    public static float[] GetMeanVector(IEnumerable<float[]> vectors)
    {
        var list = vectors.ToList();
        if (list.Count == 0)
            throw new ArgumentException("No vectors.", nameof(vectors));

        var mean = new float[list[0].Length];
        foreach (var vector in list)
        {
            if (vector.Length != mean.Length)
                throw new ArgumentException("Vectors differ in length.", nameof(vectors));
            for (int i = 0; i < mean.Length; i++)
                mean[i] += vector[i];
        }
        for (int i = 0; i < mean.Length; i++)
            mean[i] /= list.Count;
        return mean;
    }

    /// <summary>
    /// Weighted mean of vectors of the same length: sum(weight * vector) / sum(weight).
    /// </summary>
    public static float[] GetWeightedComposite(IEnumerable<(float[] Vector, float Weight)> parts)
    {
        var list = parts.ToList();
        if (list.Count == 0)
            throw new ArgumentException("No vectors.", nameof(parts));

        var composite = new float[list[0].Vector.Length];
        float totalWeight = 0;
        foreach (var (vector, weight) in list)
        {
            if (vector.Length != composite.Length)
                throw new ArgumentException("Vectors differ in length.", nameof(parts));
            for (int i = 0; i < composite.Length; i++)
                composite[i] += weight * vector[i];
            totalWeight += weight;
        }
        if (totalWeight != 0)
            for (int i = 0; i < composite.Length; i++)
                composite[i] /= totalWeight;
        return composite;
    }
}
