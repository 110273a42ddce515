using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;

namespace Mimerex.API.AI.Service
{
    /// <summary>
    /// Creates embeddings and stores them in the vector store for each entity.
    /// </summary>
    public interface IVectorService
    {
        /// <returns>
        /// Returns the created embedding and a logical flag indicating 
        /// whether the embedding was inserted into the vector database.
        /// </returns>
        (float[] embedding, bool stored) GetEmbedding(string text, string vectorName = null, string entityName = null, int entityId = 0);

        /// <returns>Dictionary with embeddings with value ModelId</returns>
        Dictionary<int, float[]> GetEmbeddings(string text, string vectorName = null, 
            string entityType = null, int entityId = 0, int modelId = 0);

        /// <summary>
        /// Reads the stored vectors for the given entities in one call.
        /// </summary>
        Task<IEnumerable<EntityVector>> GetEntityVectors(AzureAISearchEntityType entityType,
            IEnumerable<int> entityIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the vector for a single property of the entity as a string.
        /// </summary>
        string GetVector(string text, EntityInfo entityInfo, string propertyName);
        /// <summary>
        /// Splits the entity into chunks; formatText may change each chunk before embedding, and
        /// model id 0 is the default.
        /// </summary>
        Task<bool> InsertChunksAsync(AzureAISearchEntityType entityType, int id, IEnumerable<string> texts,
            Func<string, string> formatText = null, int embeddingModelId = 0, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a vector for each model id; serviceId is passed so the mean vector of the
        /// service can also be kept up to date.
        /// </summary>
        Task<Dictionary<int, float[]>> UpdateVectorAsync(AzureAISearchEntityType entityType, int id, int serviceId,
                    string text, int embeddingModelId = 0, CancellationToken cancellationToken = default);
    }
}
