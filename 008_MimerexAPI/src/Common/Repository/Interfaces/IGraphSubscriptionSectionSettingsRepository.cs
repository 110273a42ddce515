/*
 * Declares storage for per-section Graph subscription settings, reachable by their own id, by
 * section id or by Graph subscription id. Create and Update return nothing, so callers get no new
 * id back.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces;


public interface IGraphSubscriptionSectionSettingsRepository
{
    Task<GraphSubscriptionSectionSettings> GetByIdAsync(int id, CancellationToken cancellationToken);
    GraphSubscriptionSectionSettings GetBySectionId(int sectionId);
    GraphSubscriptionSectionSettings GetByGraphSubscriptionId(int graphSubscriptionId);
    Task<IEnumerable<GraphSubscriptionSectionSettings>> GetNotActivatedAsync(CancellationToken cancellationToken);
    void Create(GraphSubscriptionSectionSettings sectionSettings);
    Task DeleteByIdAsync(int id, CancellationToken cancellationToken);
    void DeleteBySectionId(int sectionId);
    void Update(GraphSubscriptionSectionSettings sectionSettings);
}
