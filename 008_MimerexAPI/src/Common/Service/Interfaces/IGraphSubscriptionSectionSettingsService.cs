/*
 * Reads and writes GraphSubscriptionSectionSettings, looked up by their own id, by section id or
 * by Graph subscription id, or listed when not yet activated. Create and one Update overload take
 * a tHdSection, while the other Update takes the settings. Only GetByIdAsync, GetNotActivatedAsync
 * and DeleteByIdAsync are asynchronous.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IGraphSubscriptionSectionSettingsService
{
    Task<GraphSubscriptionSectionSettings> GetByIdAsync(int id, CancellationToken cancellationToken);
    GraphSubscriptionSectionSettings GetBySectionId(int sectionId);
    GraphSubscriptionSectionSettings GetByGraphSubscriptionId(int graphSubscriptionId);
    Task<IEnumerable<GraphSubscriptionSectionSettings>> GetNotActivatedAsync(CancellationToken cancellationToken);
    void Create(tHdSection section);
    void Update(tHdSection section);
    void Update(GraphSubscriptionSectionSettings settings);
    Task DeleteByIdAsync(int id, CancellationToken cancellationToken);
}
