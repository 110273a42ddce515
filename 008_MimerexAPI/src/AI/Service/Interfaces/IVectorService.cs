/*
 * Declares embedding and vector calls: one embedding for a text, or several embeddings keyed by
 * int, and the vectors of entities by type and ids. It also gives a vector as a string for an
 * EntityInfo property, and inserts text chunks or updates a vector for one entity, optionally
 * under a given embedding model id.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Azure.AI.OpenAI;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AI.Service.Interfaces
{
    public interface IVectorService
    {
        (float[] vector, bool success) GetEmbedding(string text, string vectorName = null, string entityName = null, int entityId = 0);
        /// <summary>
        /// The sync form names the second tuple item success, while this async form names it
        /// isFake.
        /// </summary>
        Task<(float[] vector, bool isFake)> GetEmbeddingAsync(string text, string vectorName, string entityName, int entityId, CancellationToken cancellationToken);
        Dictionary<int, float[]> GetEmbeddings(string text, string vectorName = null, string entityType = null, int entityId = 0, int modelId = 0);
        Task<Dictionary<int, float[]>> GetEmbeddingsAsync(string text, string vectorName, string entityType, int entityId, int modelId, CancellationToken cancellationToken);
        Task<IEnumerable<EntityVector>> GetEntityVectors(AzureAISearchEntityType entityType, IEnumerable<int> entityIds, CancellationToken cancellationToken = default);
        string GetVector(string text, EntityInfo entityInfo, string propertyName);
        /// <summary>
        /// formatText is an optional string-to-string delegate, and embeddingModelId defaults to 0.
        /// </summary>
        Task<bool> InsertChunksAsync(AzureAISearchEntityType entityType, int id, IEnumerable<string> texts, Func<string, string> formatText = null, int embeddingModelId = 0, CancellationToken cancellationToken = default);
        Task<Dictionary<int, float[]>> UpdateVectorAsync(AzureAISearchEntityType entityType, int id, int serviceId, string text, int embeddingModelId = 0, CancellationToken cancellationToken = default);
    }
}
