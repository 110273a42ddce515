/*
 * Data access for embedding model records, with sync and async reads of all models or of the
 * active one, lookup by id or name, status changes and per-model entity counts.
 */
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AI.Repository.Interfaces;

internal interface IEmbeddingModelRepository
{
    Task<int> CreateAsync(EmbeddingModel embeddingModel);

    Task DeleteAsync(int id, CancellationToken cancellationToken);

    IEnumerable<EmbeddingModel> GetAll();

    Task<IEnumerable<EmbeddingModel>> GetAllAsync(CancellationToken cancellationToken);

    EmbeddingModel GetActive();

    /// <summary>
    /// Unlike the synchronous GetActive, this async form is nullable, so callers must handle the
    /// case where no model is active.
    /// </summary>
    Task<EmbeddingModel?> GetActiveAsync(CancellationToken cancellationToken);

    Task<EmbeddingModel?> GetByIdAsync(int id, CancellationToken cancellationToken);

    Task<EmbeddingModel> GetByModelNameAsync(string modelName, CancellationToken cancellationToken);

    Task<EmbeddingCounts> GetEntityCountAsync(int modelId, CancellationToken cancellationToken);

    /// <summary>
    /// The status is passed as a plain int rather than as an enum value.
    /// </summary>
    Task SetStatusAsync(int id, int status, CancellationToken cancellationToken);

    Task UpdateAsync(EmbeddingModel embeddingModel);
}
