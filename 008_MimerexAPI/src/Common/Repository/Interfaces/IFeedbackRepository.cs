/*
 * Declares reading all feedback responses and deleting a chosen set of them by response id.
 */
using Mimerex.API.Common.Model.Feedback;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IFeedbackRepository
{
    Task<IEnumerable<FeedbackResponseModel>> GetAllResponsesAsync(CancellationToken cancellationToken);
    Task DeleteResponsesAsync(IEnumerable<int> responseIds, CancellationToken cancellationToken);
}
